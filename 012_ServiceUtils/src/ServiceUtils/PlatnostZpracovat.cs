namespace ServiceUtils
{
    /// <summary>
    /// What ArchivZprac.ZpracujPlatnost decides for a change whose validity has a date range: send it
    /// now, take it out of the buffer (mark it processed without sending), or keep it for a later run.
    /// </summary>
    public enum PlatnostZpracovat
    {
        Zpracovat,
        OdebratZBufferu,
        Ponechat
    }
}
