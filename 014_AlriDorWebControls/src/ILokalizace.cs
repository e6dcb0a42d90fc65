namespace AlriDor.WebControls
{
    /// <summary>
    /// Marks a control that translates its own texts, so WebControlHelper.ZmenaTextu skips it and its children.
    /// </summary>
    public interface ILokalizace
    {
    }
}
