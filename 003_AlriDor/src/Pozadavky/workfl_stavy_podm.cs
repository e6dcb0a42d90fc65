/*
 * Saves and loads rows of the workfl_stavy_podm table. Each row is a condition tied to one state
 * record (id_stavy), with an order (poradi), expression, validation, action, addressee, message
 * and next phase. Both Insert overloads end in the one that builds a parameterised insert and
 * passes it to SqlPrikaz.InsertWithSerial along with the table and key column names. Retrieve
 * reads every row for one id_stavy, sorted by poradi, into the same Str_workfl_stavy_podm type
 * that Insert takes.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Pozadavky
{
    [Author("XY", "2016-07-15")]
    public class workfl_stavy_podm
    {
        public static void Insert(Str_workfl_stavy_podm str)
        {
            // The write time comes from the current clock as a string, so str.cas is never used.
            string datum = F_DateTime.DateTimeToString17(DateTime.Now);
            // Any zapsal value supplied by the caller is replaced with the current user.
            str.zapsal = Globals.OsCisloAktUser;

            // The id value is left as the {0} placeholder, not as a parameter. InsertWithSerial
            // gets "workfl_stavy_podm" and "id" for it.
            const string SQL =
@"insert into workfl_stavy_podm (id,id_master, faze, id_stavy, poradi, vyraz, validace, akce, adresat, next_faze, cas, zapsal, oznam, sys_stav) " +
" values({0}, @id_master, @faze, @id_stavy, @poradi, @vyraz, @validace, @akce, @adresat, @next_faze, @cas, @zapsal, @oznam, @sys_stav)";

            // Each parameter name must match an @ placeholder in SQL. zapsal goes in as Decimal to
            // match its decimal property.
            ParametryPrikazu pars = new ParametryPrikazu()
            {
                new VelmeZo("id_master", DbType.Int32, str.id_master),
                new VelmeZo("faze", DbType.Int32, str.faze),
                new VelmeZo("id_stavy", DbType.Int32, str.id_stavy),
                new VelmeZo("poradi", DbType.Int32, str.poradi),
                new VelmeZo("vyraz", DbType.String, str.vyraz),
                new VelmeZo("validace", DbType.String, str.validace),
                new VelmeZo("akce", DbType.String, str.akce),
                new VelmeZo("adresat", DbType.String, str.adresat),
                new VelmeZo("next_faze", DbType.Int32, str.next_faze),
                new VelmeZo("cas", DbType.String, datum),
                new VelmeZo("zapsal", DbType.Decimal, str.zapsal),
                new VelmeZo("oznam", DbType.String, str.oznam),
                new VelmeZo("sys_stav", DbType.String, str.sys_stav)
            };

            SqlPrikaz.InsertWithSerial(SQL, "workfl_stavy_podm", "id", true, pars);
        }
        /// <summary>
        /// Note the argument order: next_faze comes before adresat, unlike the column order in the
        /// insert. The cas and zapsal set here are overwritten or ignored by the overload above.
        /// </summary>
        public static void Insert(int id_master, short faze, int id_stavy, short poradi, string vyraz, string validace, string akce, short next_faze, string adresat, string oznam, string sys_stav)
        {
            Insert(new Str_workfl_stavy_podm
                        {
                            id_master = id_master,
                            faze = faze,
                            id_stavy = id_stavy,
                            poradi = poradi,
                            vyraz = vyraz,
                            validace = validace,
                            akce = akce,
                            next_faze = next_faze,
                            adresat = adresat,
                            oznam = oznam,
                            sys_stav = sys_stav,
                            cas = DateTime.Now,
                            zapsal = Globals.OsCisloAktUser
                        });
        }

        public static List<Str_workfl_stavy_podm> Retrieve(int id_stavy)
        {
            List<Str_workfl_stavy_podm> pole = new List<Str_workfl_stavy_podm>();

            // id_stavy is written into the text through ValueToString, not bound as a parameter.
            // The id_stavy column is not selected, so reader indexes run 0 to 10 over the listed
            // columns only.
            string sqlprikaz =
"select id, id_master, faze, poradi, vyraz, validace, akce, next_faze, adresat, oznam" +
", sys_stav" +
" from workfl_stavy_podm " +
" where id_stavy=" + SqlPrikaz.ValueToString(id_stavy) +
" order by poradi ";

            // The using block disposes the reader. If no rows match, the result is an empty list.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlprikaz, null))
            {
                while (dr.Read())
                {
                    Str_workfl_stavy_podm stru = new Str_workfl_stavy_podm();
                    // A NULL in a numeric column becomes 0.
                    stru.id = GetNullOrData.GetInt32(dr, 0, 0);
                    stru.id_master = GetNullOrData.GetInt32(dr, 1, 0);
                    stru.faze = GetNullOrData.GetInt16(dr, 2, 0);
                    // Copied from the argument, because this column is not in the select list.
                    stru.id_stavy = id_stavy;
                    stru.poradi = GetNullOrData.GetInt16(dr, 3, 0);
                    // A NULL in a text column becomes an empty string.
                    stru.vyraz = GetNullOrData.GetString(dr, 4, "", true);
                    stru.validace = GetNullOrData.GetString(dr, 5, "", true);
                    stru.akce = GetNullOrData.GetString(dr, 6, "", true);
                    stru.next_faze = GetNullOrData.GetInt16(dr, 7, 0);
                    stru.adresat = GetNullOrData.GetString(dr, 8, "", true);
                    stru.oznam = GetNullOrData.GetString(dr, 9, "", true);
                    // sys_stav uses the overload that has no explicit default value.
                    stru.sys_stav = GetNullOrData.GetString(dr, 10, true);

                    pole.Add(stru);
                }
            }

            return pole;
        }

    }

    /// <summary>
    /// Retrieve never fills cas or zapsal, so they keep their default values. Insert never reads
    /// id.
    /// </summary>
    [Serializable]
    public class Str_workfl_stavy_podm
    {
        public int id { get; set; }
        public int id_master { get; set; }
        public int faze { get; set; }
        public int id_stavy { get; set; }
        public short poradi { get; set; }
        public string vyraz { get; set; }
        public string validace { get; set; }
        public string akce { get; set; }
        public short next_faze { get; set; }
        public string adresat { get; set; }
        public string oznam { get; set; }
        public string sys_stav { get; set; }
        public DateTime cas { get; set; }
        public decimal zapsal { get; set; }
    }
}
