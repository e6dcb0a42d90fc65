using System;
using System.Linq;
using System.Web;
using System.Data;
using AlriDor.Data;
using System.ComponentModel;

namespace AlriDor.Ciselniky
{
    [AuthorAttribute("AB", "2010-12-09")]
    [DataObject]
    public class CisBanky : CisBase
    {
        /// <summary>
        /// Always returns an empty string. Bank names are available only through VsechnyBanky.
        /// </summary>
        public override string Nazev(string cislo)
        {
            return "";
        }

        /// <summary>
        /// Select - náčte všechny banky
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable VsechnyBanky(bool prazdnyRadek)
        {
            System.Data.DataTable tabulka = new System.Data.DataTable();
            tabulka.Columns.Add("cislo", typeof(string));
            tabulka.Columns.Add("nazev", typeof(string));
            tabulka.Columns.Add("celynazev", typeof(string));

            // Banks are people with type 'ba'. distinct removes duplicate name and code pairs, but
            // one code with two different names still gives two rows.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select distinct nazev, c_pole1 from osoby_typ, osoby " +
            " where typ='ba' " +
            " and osoby_typ.id_osoby=osoby.id_osoby"))
            {
                // The empty row is added before the data so that it ends up first in the list.
                if (prazdnyRadek)
                {
                    tabulka.Rows.Add();
                }

                while (dr.Read())
                {
                    // The columns are read by position, with 0 as the name and 1 as the code,
                    // which matches the order in the select.
                    string nazev = GetNullOrData.GetString(dr, 0, "").Trim();
                    string cislo = GetNullOrData.GetString(dr, 1, "").Trim();

                    DataRow row = tabulka.Rows.Add();
                    row["cislo"] = cislo;
                    row["nazev"] = nazev;
                    row["celynazev"] = cislo + "-" + nazev;
                }
                dr.Close();
            }
            return tabulka;
        }
    }
}
