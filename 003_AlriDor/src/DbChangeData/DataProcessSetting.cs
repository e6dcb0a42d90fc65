namespace AlriDor.DbChangeData
{
    /// <summary>
    /// Parametry pro zpracování vstupních dat o změnách v databázi dbarch.
    /// </summary>
    public class DataProcessSetting
    {
        /// <summary>
        /// Pomocí DataProcessSetting lze upravit data.
        /// V případě, že ReplaceTimerData je true, nahrazuji se záznamy w tabulce timer_data záznamem adekvátním k tabulce timer_data.
        /// </summary>
        public bool ReplaceTimerData { get; set; }
        /// <summary>
        /// Pokud je true, vynechají se záznamy prac_pom o vložení a o změně pole datum_ukonc.
        /// </summary>
        public bool SetDismissDateToValidFrom { get; set; }
    }
}
