/*
 * Records overtime moved between weeks for one employee and work relation in the table
 * dch_zu_tydny. Each row has a receiving week, a giving week and a duration stored as whole
 * minutes. An instance made with an employee number and relation number acts as a gateway.
 * Transakce and DbInsert write rows, DbDelete removes them, Zustatek nets one week's balance, and
 * GetTransakce and GetTransakceVObdobi read rows back. Each row read becomes a new instance of the
 * same class. Every query is limited to the instance's OsCislo and CisloPom.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Dochazka.D4
{
    public class ZkracenyUvazekTydenniPrevodyD4
    {

        public int Id { get; private set; }
        public decimal OsCislo { get; private set; }
        public short CisloPom { get; private set; }
        public DateTime? TydenPrijem { get; private set; }

        /// <summary>
        /// For example, a week starting 3 June gives "03.06. - 09.06.". A null week gives " - ".
        /// </summary>
        public String TydenPrijemShort => (TydenPrijem?.ToString("dd.MM.") ?? string.Empty) + " - " +
                                          (TydenPrijem?.AddDays(6)
                                              .ToString("dd.MM.") ?? string.Empty);

        public DateTime? TydenVydej { get; private set; }

        public String TydenVydejShort => (TydenVydej?.ToString("dd.MM.") ?? string.Empty) + " - " +
                                         (TydenVydej?.AddDays(6)
                                             .ToString("dd.MM.") ?? string.Empty);

        /// <summary>
        /// Vrací čas ve formátu HH:MM</summary>
        public string Cas => Doba.FormatTotalHours();

        public string Uzivatel { get; private set; }

        public DateTime CasZmeny { get; private set; }
        public TimeSpan Doba { get; private set; } = TimeSpan.Zero;

        /// <summary>
        /// Only the identity is set here. The other properties are filled by the reader methods.
        /// </summary>
        public ZkracenyUvazekTydenniPrevodyD4(decimal os_cislo, short cislo_pom)
        {
            OsCislo = os_cislo;
            CisloPom = cislo_pom;
        }

        /// <summary>
        /// Metoda, kter provede příjem nebo výdej nebo i příjem i výdej.</summary>
        /// <param name="tyden_prijem">Datum, která se bude ukládat jako datum týdne příjmu přesčasu</param>
        /// <param name="tyden_vydej">Datum, která se bude ukládat jako datum týdne výdeje přesčasu</param>
        /// <param name="doba">Doba, kterou převádíme do dalších týdnů</param>
        public void Transakce(DateTime? tyden_prijem, DateTime? tyden_vydej, TimeSpan doba)
        {
            if (!tyden_prijem.HasValue && !tyden_vydej.HasValue)
            {
                // Either week may be null, but at least one must be given.
                throw new ArgumentException("Musí být zadán alespoň jeden z parametrů tyden_prijem nebo tyden_vydej.");
            }
            // A zero duration writes nothing. A negative duration is passed through unchanged.
            if (doba != TimeSpan.Zero)
            {
                DbInsert(tyden_prijem, tyden_vydej, doba);
            }
        }


        /// <summary>
        /// Metoda, která vrací zůstatek celého převeděného času podle zadaného týdne
        /// </summary>
        /// <param name="tyden">Týden pro který se hledá stav převedeného přesčasu</param>
        /// <returns>vrací zůstatek</returns>
        public TimeSpan Zustatek(DateTime tyden)
        {
            // COALESCE turns a week with no rows into 0. Example: receipts of 120 and 30 minutes
            // with one giving of 60 minutes leave a balance of 90 minutes. Weeks match only on an
            // exact date, so the date passed must be the same week date that was stored.
            string cmd = "select " +
                        $"COALESCE((select sum(doba) from dch_zu_tydny where os_cislo={OsCislo} and cislo_pom={CisloPom} and tyden_prijem={tyden.DateTimeToString()}), 0)" +
                        " - " +
                        $"COALESCE((select sum(doba) from dch_zu_tydny where os_cislo={OsCislo} and cislo_pom={CisloPom} and tyden_vydej ={tyden.DateTimeToString()}), 0)";
            return TimeSpan.FromMinutes(SqlPrikaz.ExecuteScalar<int>(cmd));
        }

        /// <summary>
        /// Metoda, která vrací seznam transakcí daného týdne
        /// </summary>
        /// <param name="tyden">Týden pro který se hledají transakce převedeného přesčasu</param>
        /// <param name="typ">"p" - jen příjmy, "o" - jen výdeje, jinak obojí</param>
        /// <returns>vrací seznam transakcí</returns>
        public List<ZkracenyUvazekTydenniPrevodyD4> GetTransakce(DateTime tyden, String typ = "")
        {

            var pretransakce = new List<ZkracenyUvazekTydenniPrevodyD4>();
            var str = "select doba, tyden_vydej, tyden_prijem, uzivatel, cas_zmeny, id from dch_zu_tydny " +
                      $" where os_cislo={OsCislo} and cislo_pom={CisloPom}";
            // The typ "p" matches the receiving week and "o" the giving week. Any other value,
            // including the default empty string, matches rows where the date is in either column.
            if (typ == "p")
            {
                str += " and tyden_prijem=" + tyden.DateTimeToString() + " ";
            }
            else if (typ == "o")
            {
                str += " and tyden_vydej=" + tyden.DateTimeToString() + " ";
            }
            else
            {
                str += " and (tyden_vydej=" + tyden.DateTimeToString() + "  " +
                       "or tyden_prijem=" + tyden.DateTimeToString() + ") ";
            }
            str += " order by cas_zmeny";

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(str))
            {
                while (rdr.Read())
                {
                    var transakce = new ZkracenyUvazekTydenniPrevodyD4(OsCislo, CisloPom);
                    // Id comes from column 5 and defaults to 0 when null. A null week column stays
                    // null.
                    transakce.Id = GetNullOrData.GetInt32(rdr, 5, 0);
                    transakce.Doba = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdr, 0, 0));
                    transakce.TydenVydej = GetNullOrData.GetDateTime(rdr, 1);
                    transakce.TydenPrijem = GetNullOrData.GetDateTime(rdr, 2);
                    transakce.Uzivatel = GetNullOrData.GetString(rdr, 3, "").Trim();
                    transakce.CasZmeny = GetNullOrData.GetDateTimeFromString15(rdr, 4, DateTime.MinValue);

                    pretransakce.Add(transakce);
                }
            }
            return pretransakce;
        }

        /// <summary>
        /// Metoda, která vrací seznam transakcí v týdnech daného měsíce
        /// </summary>
        /// <param name="obdobi">Měsíc, pro jehož týdny se hledají transakce převedeného přesčasu</param>
        /// <returns>vrací seznam transakcí</returns>
        public List<ZkracenyUvazekTydenniPrevodyD4> GetTransakceVObdobi(DateTime obdobi)
        {
            // The date range runs from the start of the first week to the end of the last week
            // that GetAllWeeksForMonth returns for the month. A row matches if either week column
            // falls in that range.
            var tydny = DateTimeExtensions.GetAllWeeksForMonth(obdobi);
            var pretransakce = new List<ZkracenyUvazekTydenniPrevodyD4>();

            // This query does not select id, so rows read here keep Id at 0. Such rows cannot be
            // passed to DbDelete.
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select doba, tyden_vydej, tyden_prijem, uzivatel, cas_zmeny  from dch_zu_tydny " +
                $" where os_cislo={OsCislo} and cislo_pom={CisloPom}" +
                $" and (tyden_vydej between {tydny.First().Start.DateTimeToString()} and {tydny.Last().End.DateTimeToString()} " +
                $" or tyden_prijem between {tydny.First().Start.DateTimeToString()} and {tydny.Last().End.DateTimeToString()}   )" +
                $" order by cas_zmeny "))
            {
                while (rdr.Read())
                {
                    var transakce = new ZkracenyUvazekTydenniPrevodyD4(OsCislo, CisloPom);
                    transakce.Doba = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdr, 0, 0));
                    transakce.TydenVydej = GetNullOrData.GetDateTime(rdr, 1);
                    transakce.TydenPrijem = GetNullOrData.GetDateTime(rdr, 2);
                    transakce.Uzivatel = GetNullOrData.GetString(rdr, 3, "").Trim();
                    transakce.CasZmeny = GetNullOrData.GetDateTimeFromString15(rdr, 4, DateTime.MinValue);

                    pretransakce.Add(transakce);
                }
            }
            return pretransakce;
        }

        /// <summary>
        /// Metoda, která zapíše do databáze transakci.
        /// </summary>
        /// <param name="tyden_prijem">tyden_prijem</param>
        /// <param name="tyden_vydej">tyden_vydej</param>
        /// <param name="doba">doba</param>
        public void DbInsert(DateTime? tyden_prijem, DateTime? tyden_vydej, TimeSpan doba)
        {
            // The doubled braces leave a literal {0} in the SQL. It is passed to InsertWithSerial
            // together with the table name and id column. The (Int32) cast drops fractional
            // minutes, so 90.5 minutes is stored as 90. Quotes in the user name are doubled so the
            // string literal stays intact.
            SqlPrikaz.InsertWithSerial("INSERT INTO dch_zu_tydny (id, os_cislo, cislo_pom, tyden_prijem, tyden_vydej, doba, uzivatel, cas_zmeny)" +
                                       $" VALUES ({{0}},{OsCislo},{CisloPom}, {tyden_prijem.DateTimeToString()}, " +
                                       $" {tyden_vydej.DateTimeToString()}, {(Int32) doba.TotalMinutes}, '{Globals.User?.ToString().Replace("'", "''")}', '{DateTime.Now.DateTimeToString15()}' )",
                                        "dch_zu_tydny", "id");
        }


        public void DbDelete(int id)
        {
            // The delete also matches on OsCislo and CisloPom. An id belonging to another employee
            // or relation therefore deletes nothing.
            SqlPrikaz.ExecuteNonQuery($"DELETE FROM dch_zu_tydny WHERE os_cislo={OsCislo} AND cislo_pom={CisloPom} AND id={id}");
        }
    }
}
