namespace AlriDor.Zpravy
{
    /// <summary>
    /// Kódy číselníků systému zpráv (CilAdresy, VztahNadrizenosti) pojmenované pro větvení v kódu.
    /// </summary>
    public static class SystemZprav
    {
        public enum CilAdresy : short
        {
            Portal = 0,
            Email = 1,
            Telefon = 2,
            Disk = 3,
            Ftp = 4,
            Osobni_email = 5
        }

        public enum VztahNadrizenosti : short
        {
            Zadny_nadrizeny = 0,
            Vsichni_nadrizeni = 1,
            Primi_nadrizeni = 2
        }
    }
}
