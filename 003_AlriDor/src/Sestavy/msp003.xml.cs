/*
 * Supplies the pick lists for report filters: cost centers, divisions, center groups and a single
 * whole-company entry, each as a DataTable keyed by a column named cislo. The plain variants load
 * whole code lists from the Cis* classes and rename their first column to cislo. The *Popisech
 * variants first call _odfiltrovanaStredPodlePravAPouzitivPopisech to get centers that appear in
 * workplace attributes within the date range and that pass row rights. They then return only the
 * centers, divisions or groups tied to that list, with cely_nazev as "number - name" text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor;

namespace AlriDor.Sestavy {
    /// <summary>
    /// Seznamy středisek, divizí, skupin středisek a podniku pro výběry sestav
    /// </summary>
    [System.ComponentModel.DataObject]
    public class SjednotNazvySloupcuNadrizenych {
        /// <summary>
        /// Two-argument form for data-bound callers; it passes RadkovePrava as false.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Strediska(DateTime DatOd, DateTime DatDo) {
            return Strediska(DatOd, DatDo, false);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Strediska(DateTime DatOd, DateTime DatDo, bool RadkovePrava) {
            // The flag is set on CisStredisko before VsechnaStrediska runs, so it applies to the
            // loaded list.
            CisStredisko cisStredisko = new CisStredisko();
            cisStredisko.RadkovePrava = RadkovePrava;
            TDataTable table = cisStredisko.VsechnaStrediska(DatOd, DatDo);
            // Renaming the first column to cislo gives this list the same key column name as the
            // other lists.
            table.Columns[0].ColumnName = "cislo";
            return table;
        }

        /// <summary>
        /// Returns centers with text keys, restricted to those from the attribute-based helper. The
        /// dates are used only by that helper.
        /// </summary>
        public DataTable StrediskaVPopisech(DateTime DatOd, DateTime DatDo, bool RadkovePrava) {
            DataTable table = new DataTable();
            table.Columns.Add("cislo", typeof(string));
            table.Columns.Add("nazev", typeof(string));
            table.Columns.Add("cely_nazev", typeof(string));

            List<string> strediska = _odfiltrovanaStredPodlePravAPouzitivPopisech(DatOd, DatDo);
            // With no allowed centers, the empty table with its columns is returned, and no query
            // with an empty IN list is run.
            if (strediska.Count == 0) {
                return table;
            }

            AlriDor.Prava.RadkovePrava rp = Globals.RadkovePrava;
            ParametryPrikazu parametry = new ParametryPrikazu();
            // The whole center list is bound as one parameter to the IN (@stred) clause.
            parametry.Add(new VelmeZo("stred", DbType.String, strediska));
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select str, nazev from stred where str in (@stred)", parametry)) {
                while (dr.Read()) {
                    string cislo = GetNullOrData.GetString(dr, 0, "").Trim();
                    // Each returned center is checked against row rights again, and a center
                    // failing rp.Stredisko is left out.
                    if (rp.Stredisko(cislo)) {
                        string nazev = GetNullOrData.GetString(dr, 1, "").Trim();
                        DataRow row = table.Rows.Add();
                        row["cislo"] = cislo;
                        row["nazev"] = nazev;
                        // cely_nazev joins the trimmed number and name; for example, "120" and
                        // "Sklad" give "120 - Sklad".
                        row["cely_nazev"] = cislo + " - " + nazev;
                    }
                }
            }
            return table;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Divize(DateTime DatOd, DateTime DatDo) {
            // The dates are accepted but unused, and the whole division list is returned.
            CisDivize cisDivize = new CisDivize();
            DataTable table = cisDivize.VsechnyDivize();
            table.Columns[0].ColumnName = "cislo";
            return table;
        }

        /// <summary>
        /// Returns divisions owning at least one center that is in the helper's list and valid in
        /// the range. A null plati_od or plati_do leaves that side open. distinct keeps a division
        /// once even when several of its centers match.
        /// </summary>
        public DataTable DivizeInPopisech(DateTime DatOd, DateTime DatDo) {
            DataTable table = new DataTable();
            table.Columns.Add("cislo", typeof(int));
            table.Columns.Add("naz_divize", typeof(string));
            table.Columns.Add("cely_nazev", typeof(string));

            List<string> strediska = _odfiltrovanaStredPodlePravAPouzitivPopisech(DatOd, DatDo);
            if (strediska.Count == 0) {
                return table;
            }

            string sql = "select distinct D.cis_divize, D.naz_divize from divize D, stred S" +
                " where D.cis_divize=S.cis_divize" +
                " and (S.plati_od<=@datdo or S.plati_od is null)" +
                " and (S.plati_do>=@datod or S.plati_do is null)" +
                " and S.str in (@stred) order by 1";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("datod", DbType.Date, DatOd));
            parametry.Add(new VelmeZo("datdo", DbType.Date, DatDo));
            parametry.Add(new VelmeZo("stred", DbType.String, strediska));
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, parametry)) {
                while (dr.Read()) {
                    DataRow row = table.Rows.Add();
                    // Number and name are read with the plain reader getters here, and the key
                    // column is an int.
                    int cislo = dr.GetInt32(0);
                    string nazev = dr.GetString(1);
                    row["cislo"] = cislo;
                    row["naz_divize"] = nazev;
                    row["cely_nazev"] = cislo.ToString() + " - " + nazev;
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Collects distinct trimmed values of workplace attribute 1 where both the attribute's and
        /// the workplace's validity overlap datum_od to datum_do, with null bounds counting as
        /// unbounded. Empty values and centers rejected by rp.Stredisko are dropped. An empty
        /// result makes each calling list return an empty table.
        /// </summary>
        private List<string> _odfiltrovanaStredPodlePravAPouzitivPopisech(DateTime datum_od, DateTime datum_do) {
            AlriDor.Prava.RadkovePrava rp = Globals.RadkovePrava;
            List<string> strediska = new List<string>();
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("datum_od", DbType.Date, datum_od));
            parametry.Add(new VelmeZo("datum_do", DbType.Date, datum_do));
            string sql = "select distinct A.hodnota from prac_mist_atrib A, prac_mist P " +
                "  where P.id_pracmist = A.id_pracmist " +
                "  and(A.platnost_od <= @datum_do or A.platnost_od is null) " +
                "  and(A.platnost_do >= @datum_od or A.platnost_do is null) " +
                "  and(P.datum_od <= @datum_do or P.datum_od is null) " +
                "  and(P.datum_do >= @datum_od or P.datum_do is null) " +
                "  and A.cis_atributu = 1";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, parametry)) {
                while (dr.Read()) {
                    string stredisko = GetNullOrData.GetString(dr, 0, "").Trim();
                    if (!string.IsNullOrEmpty(stredisko) && rp.Stredisko(stredisko)) {
                        strediska.Add(stredisko);
                    }
                }
            }
            return strediska;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable SkupinyStredisek(DateTime DatOd, DateTime DatDo) {
            // The dates are unused; the whole group list is returned, with its first column
            // renamed to cislo.
            CisSkupStred cisSkupStred = new CisSkupStred();
            DataTable table = cisSkupStred.VsechnySkupiny();
            table.Columns[0].ColumnName = "cislo";
            return table;
        }

        /// <summary>
        /// Returns center groups tied to a center from the helper's list and valid in the range,
        /// using the same date rules as DivizeInPopisech.
        /// </summary>
        public DataTable SkupinyStredInPopisech(DateTime DatOd, DateTime DatDo) {
            DataTable table = new DataTable();
            table.Columns.Add("cislo", typeof(int));
            table.Columns.Add("skup_nazev", typeof(string));
            table.Columns.Add("cely_nazev", typeof(string));

            List<string> strediska = _odfiltrovanaStredPodlePravAPouzitivPopisech(DatOd, DatDo);
            if (strediska.Count == 0) {
                return table;
            }

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("datod", DbType.Date, DatOd));
            parametry.Add(new VelmeZo("datdo", DbType.Date, DatDo));
            parametry.Add(new VelmeZo("stred", DbType.String, strediska));
            string sql = "select distinct SK.skup_str, SK.skup_nazev from skup_stred SK, stred S" +
                " where SK.skup_str=S.skup_str" +
                " and (S.plati_od<=@datdo or S.plati_od is null)" +
                " and (S.plati_do>=@datod or S.plati_do is null)" +
                " and (S.str in(@stred))  order by 1";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, parametry)) {
                while (dr.Read()) {
                    DataRow row = table.Rows.Add();
                    // A null group number is read as 0, and a null name as empty text.
                    int cislo = GetNullOrData.GetInt32(dr, 0, 0);
                    string nazev = GetNullOrData.GetString(dr, 1, "").Trim();
                    row["cislo"] = cislo;
                    row["skup_nazev"] = nazev;
                    row["cely_nazev"] = cislo.ToString() + " - " + nazev;
                }
                dr.Close();
            }
            return table;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Podnik(DateTime DatOd, DateTime DatDo) {
            DataTable table = new DataTable();
            table.Columns.Add("cislo", typeof(int));
            table.Columns.Add("cely_nazev", typeof(string));
            DataRow row = table.Rows.Add();
            row["cely_nazev"] = "[%Celá firma%]";
            return table;
        }
    }
}
