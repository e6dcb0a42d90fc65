/*
 * Reads and writes the workfl_body rows of one request, keyed by id_poz. Instance readers use the
 * id given to the constructor or passed in, and static members take it as an argument. Every read
 * except the lookup inside DeletePodlePozadavku skips rows whose archiv is 'a', so NULL or any
 * other value counts as live. Insert stores one row from a Str_workfl_body, NaplnStrukturu fills
 * one back, SavePolozku rewrites one named column, and DeletePodlePozadavku removes the request's
 * rows one at a time from values it reads first.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace AlriDor.Pozadavky
{
    [Author("AB", "1.7.2009")]
    [DataObject()]
    public class workfl_body
    {
        /// <summary>
        /// Request id used by GetObdobiOd and GetDatumOd; the parameterless constructor leaves it
        /// at 0, so those two then look up id_poz 0.
        /// </summary>
        private int _id_poz;

        public workfl_body(int id_poz)
        {
            _id_poz = id_poz;
        }

        public workfl_body() {}

        public DateTime? GetObdobiOd()
        {
            // Returns obdobi of the request's live row as a nullable date; the archiv test keeps
            // archived versions out of the result.
            string sql = "Select obdobi from workfl_body where id_poz=@id_poz and (archiv<>'a' or archiv is null)";
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, _id_poz)
            };
            return SqlPrikaz.ExecuteScalar<DateTime?>(sql, ref param);
        }

        public DateTime? GetDatumOd()
        {
            // Same lookup as GetObdobiOd, but for datum_od, with the same archiv filter.
            string sql = "Select datum_od from workfl_body where id_poz=@id_poz and (archiv<>'a' or archiv is null)";
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, _id_poz)
            };
            return SqlPrikaz.ExecuteScalar<DateTime?>(sql, ref param);
        }

        #region Insert
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static Int32 Insert(Str_workfl_body str)
        {
            // pul_den is passed through InputChecker.AlphaNum, with 1 and the field name, before
            // it is bound, so the stored value is whatever that check hands back.
            str.pul_den = Security.InputChecker.AlphaNum(str.pul_den, 1, "str.pul_den");
            // The id column is left as the {0} slot; InsertWithSerial gets the table and column
            // names for it, and its Int32 result is what Insert returns. doba, tabulka, duvod and
            // the b_ columns are not written here.
            string sql = "insert into workfl_body (id, id_poz, verze, datum_od, datum_do, pul_den, vyridit_do, obdobi, datum, zapsal) values ({0}, @id_poz, @verze, @datum_od, @datum_do, @pul_den, @vyridit_do, @obdobi, @datum, @zapsal)";
            var param = new ParametryPrikazu
            {
                new VelmeZoInt32("id_poz", str.id_poz),
                new VelmeZoInt32("verze", str.verze),
                new VelmeZoDatum("datum_od", str.datum_od),
                new VelmeZoDatum("datum_do", str.datum_do),
                new VelmeZoString("pul_den", str.pul_den),
                new VelmeZoDatum("vyridit_do", str.vyridit_do),
                new VelmeZoDatum("obdobi", str.obdobi),
                new VelmeZoDatum("datum", str.datum),
                new VelmeZoOsCislo("zapsal", str.zapsal)
            };
            return SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, param);
        }
        #endregion

        public Str_workfl_body NaplnStrukturu(int id_poz)
        {
            Str_workfl_body str = new Str_workfl_body();
            // id_poz goes into the text through ValueToString rather than as a parameter. Only the
            // first returned row is read.
            string sql = "Select id, verze, datum_od, datum_do, pul_den, doba, id_vazba, tabulka, obdobi, datum, zapsal, b_druh, b_castka, b_dodavatel, b_objednavka, vyridit_do  from workfl_body where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and (archiv<>'a' or archiv is null)";
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(sql, null))
            {
                // With no live row the reader yields nothing and a fresh Str_workfl_body comes
                // back, with its id_poz still unset.
                if (reader.Read())
                {
                    str.id = GetNullOrData.GetInt32(reader, 0, 0);
                    str.id_poz = id_poz;
                    str.verze = GetNullOrData.GetInt32(reader, 1, 0);
                    str.datum_od = GetNullOrData.GetDateTime(reader, 2);
                    str.datum_do = GetNullOrData.GetDateTime(reader, 3);
                    str.pul_den = GetNullOrData.GetString(reader, 4);
                    // pul_den is trimmed only when present, so a NULL column stays null instead of
                    // throwing on Trim.
                    if (str.pul_den != null) { str.pul_den = str.pul_den.Trim(); }
                    str.doba = GetNullOrData.GetInt32(reader, 5, 0);
                    str.id_vazba = GetNullOrData.GetInt32(reader, 6, 0);
                    str.tabulka = GetNullOrData.GetString(reader, 7, "", true);
                    // obdobi must be non-null: .Value on a NULL column throws
                    // InvalidOperationException, so any row read here needs a period.
                    str.obdobi = GetNullOrData.GetDateTime(reader, 8).Value;
                    // A NULL datum becomes DateTime.MinValue through default(DateTime); vyridit_do
                    // below gets the same value through GetValueOrDefault.
                    str.datum = GetNullOrData.GetDateTime(reader, 9, default(DateTime));
                    str.zapsal = GetNullOrData.GetDecimal(reader, 10, decimal.Zero);
                    str.b_druh = GetNullOrData.GetInt32(reader, 11, 0);
                    str.b_castka = GetNullOrData.GetDecimal(reader, 12, decimal.Zero);
                    str.b_dodavatel = GetNullOrData.GetString(reader, 13, "");
                    str.b_objednavka = GetNullOrData.GetString(reader, 14, "");
                    str.vyridit_do = GetNullOrData.GetDateTime(reader, 15).GetValueOrDefault();
                }
            }
            return str;
        }

        public static string GetDuvod(int id_poz)
        {
            // Returns duvod of the live row, with "" passed as the fallback for the scalar call.
            return SqlPrikaz.ExecuteScalarString("Select duvod from workfl_body where id_poz=" + SqlPrikaz.ValueToString(id_poz)+ " and (archiv<>'a' or archiv is null)", "", true);
        }

        public static void DeletePodlePozadavku(int idPoz)
        {
            // All matching rows are buffered before any delete, so the reader is closed while the
            // deletes run. Archived rows are included because this select has no archiv test.
            var tuples = new List<object>();
            string sql = "select id, datum_od, datum_do, verze, pul_den, doba, titul from workfl_body where id_poz=@id_poz";
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, idPoz)
            };
            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(sql, param))
            {
                while (reader.Read())
                {
                    tuples.Add(new Tuple<int, DateTime?, DateTime?, int, string, int?, string>(
                        GetNullOrData.GetInt32(reader, 0, 0),
                        GetNullOrData.GetDateTime(reader, 1),
                        GetNullOrData.GetDateTime(reader, 2),
                        GetNullOrData.GetInt32(reader, 3, 0),
                        GetNullOrData.GetString(reader, 4),
                        GetNullOrData.GetInt32(reader, 5),
                        GetNullOrData.GetString(reader, 6)));
                }
            }
            foreach (Tuple<int, DateTime?, DateTime?, int, string, int?, string> item in tuples)
            {
                ParametryPrikazu deleteParam = new ParametryPrikazu
                {
                    new VelmeZo("id_poz", System.Data.DbType.Int32, idPoz),
                    new VelmeZo("id", System.Data.DbType.Int32, item.Item1),
                    new VelmeZo("datum_od", System.Data.DbType.Date, item.Item2),
                    new VelmeZo("datum_do", System.Data.DbType.Date, item.Item3),
                    new VelmeZo("verze", System.Data.DbType.Int32, item.Item4),
                    new VelmeZo("pul_den", System.Data.DbType.String, item.Item5),
                    new VelmeZo("doba", System.Data.DbType.Int32, item.Item6),
                    new VelmeZo("titul", System.Data.DbType.String, item.Item7)
                };
                // Each delete matches id_poz together with datum_od, datum_do, verze, pul_den,
                // doba and titul taken from the row read above.
                SqlPrikaz.ExecuteNonQuery(
                    "delete from workfl_body where id_poz=@id_poz and datum_od=@datum_od and datum_do=@datum_do and verze=@verze and pul_den=@pul_den and doba=@doba and titul=@titul",
                    true,
                    deleteParam);
            }
        }

        public static void SavePolozku(int idPoz, string polozka, string value)
        {
            // The column name is spliced into the SQL text, so it must look like an identifier.
            // For example, "popis_1" passes, while "1x" or "a;b" throws ArgumentException.
            if (string.IsNullOrEmpty(polozka) || !Regex.IsMatch(polozka, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Invalid column name.", nameof(polozka));
            }
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZoInt32("id_poz", idPoz),
                new VelmeZoString("popis2", value)
            };
            // Writes the value to every row of the request, archived ones included, because the
            // where clause tests only id_poz.
            SqlPrikaz.ExecuteNonQuery(
                 $"update workfl_body set {polozka}=@popis2 where id_poz=@id_poz",
                 true,
                 param);
            return;
        }


    }
}
