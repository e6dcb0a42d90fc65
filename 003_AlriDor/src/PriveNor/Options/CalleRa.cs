namespace AlriDor.PriveNor.Options
{
    /// <summary>
    /// Names of the Options (the Name of each Option class) that data groups list in AllowedOptionsForGetData
    /// and read with Options.GetOption.
    /// </summary>
    public static class CalleRa
    {
        public const string DatumDo = "DatumDo";
        public const string DatumOd = "DatumOd";
        public const string IdPozadavku = "IdPozadavku";
        public const string ObdobiDo = "ObdobiDo";
        public const string ObdobiOd = "ObdobiOd";
        public const string OsCisla = "OsCisla";
        public const string PozadavkyOsCisloZpr = "PozadavkyOsCisloZpr";
        public const string PozadavkyRozsah = "PozadavkyRozsah";
        public const string PozadavkyStavy = "PozadavkyStavy";
        public const string PozadavkySysStavy = "PozadavkySysStavy";
        public const string PozadavkyZadatel = "PozadavkyZadatel";
        public const string Puvodni = "Puvodni";
    }
}
