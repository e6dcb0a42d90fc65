namespace AlriDor.BackgroundTasks
{
    /// <summary>
    /// Stav úlohy v ulohy_na_pozadi.stav (InsertTask zapisuje 1)
    /// </summary>
    public enum BGTaskStatus : short
    {
        None = 0,
        Inserted = 1,
        ProcessedError = 9,
        /// <summary>Týž stav chyby zpracování pod názvem, kterým jej čte aplikační server</summary>
        Chyba = ProcessedError
    }

    /// <summary>
    /// Kdo úlohu vložil (ulohy_na_pozadi.zdroj)
    /// </summary>
    public enum Source
    {
        PeltaTix,
        ASServer
    }

    /// <summary>
    /// Databázová platforma, pro kterou se sestavují přihlašovací parametry zpracujícího programu
    /// </summary>
    public enum DbPlatform
    {
        None,
        SqlClient
    }
}
