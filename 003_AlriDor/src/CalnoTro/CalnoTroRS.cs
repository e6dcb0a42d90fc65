/*
 * Declares the RuntimeChangedHandler delegate and ShutDownType, whose three members are numbered
 * explicitly.
 */
namespace AlriDor.CalnoTro
{
    public delegate void RuntimeChangedHandler(object sender, RuntimeEventArgs e);

    public enum ShutDownType
    {
        ZmenaSouboruNeboAdresaru = 0,
        ZmenaWebConfig = 1,
        RecyklaceProcesu = 2,
    }
}
