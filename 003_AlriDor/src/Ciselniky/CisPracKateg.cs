/*
 * Looks up work categories in p_kateg. The Nazev overloads and CelyNazev return a category name
 * for its number, and DruhMzdy returns the druh_mzdy value. Seznam builds a cislo/nazev/cely_nazev
 * table, marked through the DataObject attributes for use as a data source. A missing category
 * gives an empty string from Nazev.
 */
using System;
using System.ComponentModel;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
    [DataObject()]
    public class CisPracKateg
    {
        [Obsolete("Číslo pracovní kategorite je typu 'short'.")]
        public static string Nazev(string cislo)
        {
            // Null or empty input returns "" without querying; otherwise the number is compared as
            // a quoted text literal with apostrophes doubled.
            if (String.IsNullOrEmpty(cislo))
                return "";

            object obj = SqlPrikaz.ExecuteScalar("select naz_kat from p_kateg where cis_kat = '" + cislo.Replace("'", "''") + "'");
            if (obj == null)
                return String.Empty;
            else
                return obj.ToString();
        }

        public static string Nazev(short aCisKateg)
        {
            object obj = SqlPrikaz.ExecuteScalar("SELECT naz_kat FROM p_kateg WHERE cis_kat = " + aCisKateg.ToString());
            if (obj == null)
                return String.Empty;
            else
                return obj.ToString();
        }

        public static string CelyNazev(string cislo)
        {
            // Uses the string overload, so "3" with no match gives "3 - ".
            return cislo + " - " + Nazev(cislo);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static System.Data.DataTable Seznam(bool pridatPrazdnyRadek)
        {
            System.Data.DataTable dt = new System.Data.DataTable();

            dt.Columns.Add("cislo", typeof(short));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));

            // The optional empty row comes before any data. The data rows follow in whatever order
            // the query returns them, because no ORDER BY is given.
            if (pridatPrazdnyRadek)
                dt.Rows.Add();

            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader("SELECT cis_kat, naz_kat FROM p_kateg"))
            {
                while (dr.Read())
                {
                    System.Data.DataRow newRow = dt.NewRow();
                    // A null cis_kat is read with 0 passed as the default.
                    Nullable<short> cislo = GetNullOrData.GetInt16(dr, "cis_kat", (short)0);
                    // The name is wrapped in [% %] before ZmenaTextu, the same form this code uses
                    // for other texts passed to it.
                    string nazev = Obecne.ReadGlobalResource.ZmenaTextu("[%" + GetNullOrData.GetString(dr, "naz_kat", "",true) + "%]");
                    newRow["cislo"] = cislo;
                    newRow["nazev"] = nazev;
                    newRow["cely_nazev"] = cislo.ToString() + " - " + nazev;
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        public static string DruhMzdy(int cis_kateg)
        {
            ParametryPrikazu pm = new ParametryPrikazu 
            {
                new VelmeZo("kateg",System.Data.DbType.Int32,cis_kateg)
            };
            // The category goes in as an Int32 parameter, and the result is trimmed.
            return SqlPrikaz.ExecuteScalar<string>("select druh_mzdy  from p_kateg where cis_kat =@kateg", "", ref pm).Trim();
        }
    }
}
