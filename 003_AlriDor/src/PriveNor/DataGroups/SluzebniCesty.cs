/*
 * Reads SluzebniCesty data, then fills in two columns after the base read, but only when they are
 * requested or searched on. An empty CilZeme is replaced with the value from SlcCisZemi.TUZEMSKO.
 * VozNazev is copied from the first header row that SlcHlavicka.Select returns for the row's
 * EvCislo.
 */
using System.Data;
using AlriDor.Data;

using AlriDor.Sluzebky;

namespace AlriDor.PriveNor.DataGroups
{
    internal class SluzebniCesty : DataRead
    {


        #region CONSTRUCTORS 

        public SluzebniCesty(APIType aAPIType) : base(aAPIType)
        {
        }
        #endregion

        #region PUBLIC PROPERTIES

        public override string ItemGroup => "SluzebniCesty";
        #endregion

        #region OVERRIDED METHODS
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // true is passed here whatever aIgnoreSQLSearchCondition the caller supplied.
            DataTable dt = base.GetData(true);

            // The column is touched only if it is read or used in the search condition; otherwise
            // the base result is left alone.
            if (ReadItems.Exists(x => x.ItemName == "CilZeme") || SearchCondition.ItemList.Exists(x => x.ItemName == "CilZeme"))
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Only null or empty values are replaced; a filled country stays as read.
                    if (string.IsNullOrEmpty(GetNullOrData.GetString(row["CilZeme"], true)))
                        row["CilZeme"] = SlcCisZemi.TUZEMSKO();
                }
            }
            
            if (ReadItems.Exists(x => x.ItemName == "VozNazev") || SearchCondition.ItemList.Exists(x => x.ItemName == "VozNazev"))
            {
                foreach (DataRow row in dt.Rows)
                {
                    // A null EvCislo becomes 0 and is still looked up. A row with no header found
                    // keeps its VozNazev unchanged.
                    int evCislo = GetNullOrData.GetInt32(row["EvCislo"], 0);
                    DataTableSlcHlavicka hlavicka = SlcHlavicka.Select("sluz_cesty", evCislo);

                    if (hlavicka == null || PB.DataStore.DataStore.RowCount(hlavicka) == 0)
                        continue;

                    row["VozNazev"] = hlavicka.Rows[0]["voz_nazev"];
                }
            }


            return dt;
        }

        #endregion
    }
}
