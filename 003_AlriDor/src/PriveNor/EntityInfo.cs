namespace AlriDor.PriveNor
{
    #region Entity base class
    /// <summary>
    /// Odvozenina
    /// </summary>
    public abstract class EntityInfo
    {
    }
    #endregion
}
