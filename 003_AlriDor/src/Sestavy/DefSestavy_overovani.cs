/*
 * Pivots verification workflow values into one Table row per request. The query returns one row
 * per stored key, and DataBind spreads each key into the column of the same name. The first reader
 * row seen for an id_poz creates the Table row and sets datum; later rows only fill further
 * columns through _vlozHodnotu.
 */
using System;
using System.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Data;

namespace AlriDor.Sestavy
{
    [Author("AB", "2013-06-20")]
    [System.ComponentModel.DataObject]
    public class DefSestavy_overovani : SestavaParent
    {
        #region public methods

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(DateTime datum_od, DateTime datum_do)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = datum_od;
            args.DatumDo = datum_do.PosledniDen();
            return Retrieve(args);
        }

        #endregion

        protected override DataTable DataBind(RetrieveArgs args)
        {
            int id_poz = 0;

            // Only the nine listed keys are read, and each has a same-named column in GetSloupce,
            // which _vlozHodnotu relies on when it writes by key.
            using (var dr = SqlPrikaz.ExecuteReader("select a.id_poz,c.klic, c.hodnota, b.datum " +
                                                    " from workfl_hl a, workfl_body b,workfl_hodnoty c " +
                                                    " where a.typ='overovani' " +
                                                    " and a.id_poz=b.id_poz " +
                                                    " and b.datum between " + SqlPrikaz.ValueToString(args.DatumOd) + " and " + SqlPrikaz.ValueToString(args.DatumDo) +
                                                    " and a.id_poz=c.id_poz " +
                                                    " and c.klic in('os_cislo', 'reference_1','reference_2','vysledek_3','nalezen_4','insolvence_5','exekuce_5', 'obchod_konflikt_7','zivnost_konflikt_7')"))
            {
                while (dr.Read())
                {
                    id_poz = GetNullOrData.GetInt32(dr, 0, 0);
                    string klic = GetNullOrData.GetString(dr, 1, "").Trim();
                    string hodnota = GetNullOrData.GetString(dr, 2, "").Trim();
                    DateTime datum_zmeny = GetNullOrData.GetDateTime(dr, 3, default(DateTime));                    
                    
                    // Example: reader rows (5, os_cislo, 12) and (5, reference_1, ok) give one
                    // Table row with id_poz 5, os_cislo 12, the looked-up name in jmeno and
                    // reference_1 set to ok. Its datum is the date of the first of those reader
                    // rows.
                    var rows = Table.Select("id_poz=" + id_poz);
                    if (rows.Length == 0)
                    {
                        DataRow dr_table = Table.Rows.Add();
                        dr_table["id_poz"] = id_poz;
                        dr_table["datum"] = datum_zmeny;
                        _vlozHodnotu(ref dr_table, klic, hodnota);
                    }
                    else
                    {
                        _vlozHodnotu(ref rows[0], klic, hodnota);
                    }
                }

                dr.Close();
            }
 
            return Table;
        }

        /// <summary>
        /// Writes the value into the column named by the key. For os_cislo it also converts the
        /// text to a number and stores the result of Pracovnik.PrijmeniJmeno in jmeno, so a
        /// non-numeric os_cislo value makes Convert.ToDecimal throw.
        /// </summary>
        private void _vlozHodnotu(ref DataRow row, string as_klic, string as_hodnota)
        {
            row[as_klic] = as_hodnota;
            if (as_klic == "os_cislo")
                row["jmeno"] = Pracovnik.PrijmeniJmeno(Convert.ToDecimal(as_hodnota));
        }
        
        /// <summary>
        /// Declares the request id, employee, date and the pivoted key columns that DataBind fills
        /// by name.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce ss = new SestavaSloupce();

            ss.Add("id_poz", typeof(decimal));
            ss.Add("os_cislo", typeof(decimal));
            ss.Add("prijmeni", typeof(string));
            ss.Add("jmeno", typeof(string));
            ss.Add("datum", typeof(DateTime));
            ss.Add("reference_1", typeof(string));
            ss.Add("reference_2", typeof(string));
            ss.Add("vysledek_3", typeof(string));
            ss.Add("nalezen_4", typeof(string));
            ss.Add("insolvence_5", typeof(string));
            ss.Add("exekuce_5", typeof(string));
            ss.Add("obchod_konflikt_7", typeof(string));
            ss.Add("zivnost_konflikt_7", typeof(string));

            return ss;
        }
    }
}
