namespace AlriDor.ISDS
{
    //Typy služby ISDS
    public enum ISDSServiceType
    {
        /// <summary>
        /// No explicit values, so order defines the numbers; add new members only at the end.
        /// </summary>
        DmOperation, DmInfo, DbSearch, DbAccess, ISDSStat
    }

    //Způsob jakým se přihlašujeme na ISDS
    //(password = jméno a heslo z tabulky uziv_isds_IC;
    // cert = použije se certifikát z tabulky uziv_isds_IC;
    // hostCert = použije se důvěryhodný certifikát, ten se čte z intranetové tabulky;
    // userCertificate = přihlašovací certifikát daného uživatele, čte se z intranetové tabulky)
    public enum LoginType
    {
        /// <summary>
        /// Implicit numbering; reordering would change what any stored number means.
        /// </summary>
        Password, Cert, HostCert, UserCert
    }

    //Nastavení služby. CZebox = zkušební služba, Prod = produkční služba
    public enum PortalType
    {
        /// <summary>
        /// Order matters if the value is stored numerically.
        /// </summary>
        CZebox, Prod
    }
}
