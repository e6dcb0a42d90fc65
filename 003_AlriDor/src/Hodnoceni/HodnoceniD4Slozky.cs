namespace AlriDor.Hodnoceni
{
    using System.Data.OleDb;
    using System.Web.UI.WebControls;

    //hlavni struktura pro praci s cili, jeden cil
    public struct StructCile
    {
        //insert do tabulky host_hodn_cile
        public int idHodnoceni;
        /// <summary>
        /// Null target id means the goal is not stored yet.
        /// </summary>
        public int? idCil;
        public int vahaCile;
        //insert do tabulky host_plneni_ukol
        public short staEdt;
        public string nazevCile;
        public decimal hodnotaCilova;
        public decimal hodnotaDosazena;
        public string ocekVystup;
        public string poznamkaCile;
    }

    //hlavni struktura pro praci s kompetencemi, jedna kompetence
    public struct StructKomp
    {
        //insert do tabulky host_hodn_kompet
        public int idHodnoceni;
        public string pozadavek;
        public int bodyPoz;
        public int bodyObd;
        //insert do tabulky host_hodn_skupiny
        public short staEdt;
        public decimal osCislo;
        public string poznamkaKompetence;
    }
}
