namespace AlriDor.DbChangeData
{
    /// <summary>
    /// Druh změny řádku, jak jej dbarch.druh_zmeny ukládá (jeden znak)
    /// </summary>
    public enum KindOfChange
    {
        Insert = 'I',
        Update = 'U',
        Delete = 'D'
    }
}
