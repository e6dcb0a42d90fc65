/*
 * Lists personal numbers in use: every os_cislo in pracovnici and, when parameter Pouzita_OsCisla
 * is "a", also every pouzite_os_cislo in pouzita_os_cisla. UNION merges the two lists and drops
 * duplicates, and the single result column is renamed PouziteOsCislo.
 */
using System.Data;
using AlriDor.Funkce;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PouzitaOsobniCisla : DataRead
    {
        public PouzitaOsobniCisla(APIType aAPIType) : base(aAPIType)
        { }

        private bool _rp_PouzitaOsCisla;

        public override string ItemGroup
        {
            get { return "PouzitaOsobniCisla"; }
        }

        protected override void InitialSettings()
        {
            // Any parameter value other than "a" leaves pouzita_os_cisla out of the query.
            this._rp_PouzitaOsCisla = Parametr_cti.Get("Pouzita_OsCisla") == "a";
        }
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            string sqlGetOsCisla = "SELECT os_cislo FROM pracovnici";

            if (this._rp_PouzitaOsCisla)
            {
                sqlGetOsCisla += " UNION SELECT pouzite_os_cislo FROM pouzita_os_cisla";
            }

            DataTable tabPouziteOsCisla = SqlPrikaz.ExecuteCommand(sqlGetOsCisla);
            tabPouziteOsCisla.Columns[0].ColumnName = "PouziteOsCislo";

            return tabPouziteOsCisla;
        }
    }
}
