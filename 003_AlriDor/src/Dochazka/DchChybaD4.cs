/*
 * Models one attendance error record for a person (os_cislo) and employment (cislo_pom). It also
 * stores, reads and counts these records in the dch_chyby table. An instance carries a date, an
 * optional end date, duration and time, and an error type whose integer value becomes cislo_chyby.
 * TextChyby returns text loaded from the database when there is any, and otherwise builds a
 * message from the error number. DbDelete, Retrieve and the string-based count work on the range
 * from PrvniDen to PosledniDen of obdobi. The array-based count ignores the table and recomputes
 * errors through a new DochazkaD4.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Dochazka{

    public class DchChybaD4{
        public DateTime Datum { get; set; }
        public DateTime? DatumDo { get; set; }
        public TimeSpan? Doba { get; set; }
        public DateTime? Cas { get; set; }

        public PruchodZobrazeniD4.PruchodD4TypChyby Chyba { get; set; }
        /// <summary>
        /// The enum value cast to int; this number is what gets stored as cislo_chyby, matched in
        /// the switch below and compared in the counting methods.
        /// </summary>
        public int CisloChyby { get { return (int)Chyba; } }
        public string DbTextChyby { get; set; }
        public string TextChyby{
            get{
                // A non-empty stored text always wins, so rows read back by Retrieve show their
                // saved message rather than a regenerated one.
                if(!string.IsNullOrEmpty(DbTextChyby)){
                    return DbTextChyby;
                }
                switch(CisloChyby){
                    case 1:
                        return WebControlHelperProxy.ZmenaTextu("[%Dva stejné průchody po sobě%]: " + Datum.ToString("d"));
                    case 2:
                        return WebControlHelperProxy.ZmenaTextu("[%Vykázáno více než 20 hodin%]: " + Datum.ToString("d"));
                    case 3:
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpaný nařízený přesčas%]: " + Datum.ToString("d"));
                    case 4:
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpaný roční limit přesčasů%]");
                    case 5:
                        return WebControlHelperProxy.ZmenaTextu("[%Bez výkazu%]: " + Datum.ToString("d"));
                    case 6:
                        // Unlike the other cases, this goes through ReadGlobalResource with the
                        // argument 12, which fills the {0} placeholder in the resource text.
                        return ReadGlobalResource.ZmenaTextu("[%Vykázáno více než {0} hodin%]: " + Datum.ToString("d"), 12);
                    case 7:
                        return WebControlHelperProxy.ZmenaTextu("[%Nenaplněn měsíční fond%]");
                    case 8:
                        // Example: Datum 22:00 one day and DatumDo 06:00 the next differ in date,
                        // so the end keeps the "d.M. HH:mm" form and the text reads "start - end =
                        // " plus the 8-hour span from FormatTotalHours. On the same date the end
                        // shows only "HH:mm".
                        string od8 = Datum.ToString("d.M. HH:mm");
                        if(DatumDo.HasValue){
                            string getFormat = Datum.Date == DatumDo.Value.Date ? "HH:mm" : "d.M. HH:mm";
                            od8 += " - " + DatumDo.Value.ToString(getFormat) + " = " + (DatumDo.Value - Datum).FormatTotalHours();
                        }
                        return WebControlHelperProxy.ZmenaTextu("[%Mezism. volno%] 11 [%hodin%]: " + od8);
                    case 9:
                        string od = Datum.ToString("d.M. HH:mm");
                        if(DatumDo.HasValue){
                            // Case 9 always prints the end with its date and appends Doba only
                            // when it is set and strictly positive.
                            string getFormat = "d.M. HH:mm";
                            od += " - " + DatumDo.Value.ToString(getFormat);
                            if(Doba.HasValue){
                                if(Doba.Value.TotalHours > 0){
                                    od += " = " + Doba.Value.FormatTotalHours();
                                }
                            }
                        }
                        return WebControlHelperProxy.ZmenaTextu("[%Týdenní volno%] 35 [%hodin%]: " + od);
                    case 10:
                        // Requires Doba and DatumDo to be set; Nullable.Value throws
                        // InvalidOperationException when either is null.
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpán týdenní limit přesčasů o%] " + Doba.Value.FormatTotalHours() + " " + WebControlHelperProxy.ZmenaTextu("[%v týdnu%]") + " " + Datum.ToString("dd.MM") + "-" + DatumDo.Value.ToString("dd.MM") + " ");
                    case 11:
                        return WebControlHelperProxy.ZmenaTextu("[%Nesouhlasí půldenní výkaz%]: " + Datum.ToString("d"));
                    case 12:
                        return WebControlHelperProxy.ZmenaTextu("[%Nesouhlasí se skutečně odpracovanou dobou%]: " + Datum.ToString("d"));
                    case 13:
                        return WebControlHelperProxy.ZmenaTextu("[%Nevyplněna poznámka%]: " + Datum.ToString("d"));
                    case 14:
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpané riziko%]: " + Datum.ToString("d"));
                    case 15:
                        return WebControlHelperProxy.ZmenaTextu("[%Nesplněn počet příloh%]: " + Datum.ToString("d"));
                    case 16:
                        return WebControlHelperProxy.ZmenaTextu("[%Neukončený poslední interval%]: " + Datum.ToString("d.M. HH:mm"));
                    case 17:
                        // Abs makes a negative Doba print as a positive amount; Doba must be set
                        // here and in case 18.
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpán limit DPP%]: " + Doba.Value.Abs().FormatTotalHours());
                    case 18:
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpán limit DPČ%]: " + Doba.Value.Abs().FormatTotalHours());
                    case 10001:
                        return WebControlHelperProxy.ZmenaTextu("[%Přečerpaný denní fond s absencí%]: " + Datum.ToString("d"));
                }
                // Any number without a case, including enum values outside the switch, yields this
                // fixed fallback text.
                return "nespecifikována";
            }
        }


        /// <summary>
        /// Writes one row with the given person keys and this instance's date, time, number and
        /// current TextChyby. Any exception is caught and discarded, so the caller gets no signal
        /// when the insert fails.
        /// </summary>
        public void DbInsert(decimal os_cislo, short cislo_pom){
            try{
                string cas = null;
                // Cas is stored as a string in the DateTimeToString15 form and stays null when
                // absent; Retrieve converts it back with String15ToDateTime.
                if(Cas.HasValue)
                    cas = F_DateTime.DateTimeToString15(Cas.Value);
                string sqlInsert = "insert into dch_chyby(os_cislo, cislo_pom, datum, cas, cislo_chyby, text_chyby) " +
                    " values(@os_cislo, @cislo_pom, @datum, @cas, @cislo_chyby, @text_chyby)";
                ParametryPrikazu parameters = new ParametryPrikazu{
                    new VelmeZoOsCislo(os_cislo),
                    new VelmeZoCisloPom(cislo_pom),
                    new VelmeZoDatum(Datum),
                    new VelmeZo("cas", System.Data.DbType.String, cas),
                    new VelmeZo("cislo_chyby", System.Data.DbType.Int32, CisloChyby),
                    new VelmeZo("text_chyby", System.Data.DbType.String, TextChyby)
                };
                SqlPrikaz.ExecuteNonQuery(sqlInsert, D4.DochazkaD4.ArchivujGenerovaneZaznamy, parameters);
            }catch{}
        }

        /// <summary>
        /// Deletes every row for the person and employment whose datum lies between PrvniDen and
        /// PosledniDen of obdobi, both ends inclusive. Exceptions propagate here, unlike in
        /// DbInsert.
        /// </summary>
        public static void DbDelete(decimal os_cislo, short cislo_pom, DateTime obdobi){
            string sqlDelete = "delete from dch_chyby where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @od and @do ";
            ParametryPrikazu parameters = new ParametryPrikazu{
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("od", obdobi.PrvniDen()),
                new VelmeZoDatum("do", obdobi.PosledniDen())
            };
            SqlPrikaz.ExecuteNonQuery(sqlDelete, D4.DochazkaD4.ArchivujGenerovaneZaznamy, parameters);
        }

        /// <summary>
        /// Reads the same inclusive date range that DbDelete clears and returns one instance per
        /// row, in reader order. The result is an empty list when there are no rows.
        /// </summary>
        public static List<DchChybaD4> Retrieve(decimal os_cislo, short cislo_pom, DateTime obdobi){
            string sqlSelect = "select datum, cas, cislo_chyby, text_chyby " +
                " from dch_chyby " + DbPlatforma.NoLockUse + " where os_cislo = @os_cislo " +
                " and cislo_pom = @cislo_pom " +
                " and datum between @od and @do";
            List <DchChybaD4> lst = new List<DchChybaD4>();
            ParametryPrikazu parameters = new ParametryPrikazu{
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("od", obdobi.PrvniDen()),
                new VelmeZoDatum("do", obdobi.PosledniDen())
            };
            using(IDataReader dr = SqlPrikaz.ExecuteReader(sqlSelect, parameters)){
                while(dr.Read()){
                    DchChybaD4 ch = new DchChybaD4();
                    // The cast to DateTime expects datum to be non-null in every row.
                    ch.Datum = (DateTime)GetNullOrData.GetDateTime(dr, 0);
                    string cas = GetNullOrData.GetString(dr, 1);
                    // A null or empty cas leaves Cas null, mirroring how DbInsert writes a missing
                    // time.
                    if(!string.IsNullOrEmpty(cas))
                        ch.Cas = F_DateTime.String15ToDateTime(cas);
                    // The stored integer is cast to the enum without validation, so unknown
                    // numbers survive as raw values.
                    PruchodZobrazeniD4.PruchodD4TypChyby typChyby = (PruchodZobrazeniD4.PruchodD4TypChyby)GetNullOrData.GetInt32(dr, 2);
                    ch.Chyba = typChyby;
                    ch.DbTextChyby = GetNullOrData.GetString(dr, 3);
                    lst.Add(ch);
                }
            }
            return lst;
        }

        /// <summary>
        /// True when none of the listed error numbers occurs among freshly computed errors; an
        /// empty array gives a count of 0 and therefore true.
        /// </summary>
        public static bool OK(decimal os_cislo, short cislo_pom, DateTime obdobi, string[] chyby){
            return ChybaWarningPocet(os_cislo, cislo_pom, obdobi, chyby) == 0;
        }

        /// <summary>
        /// Counts stored rows with cislo_chyby above 10000 through the string overload of _pocet.
        /// </summary>
        private static int VarovaniPocet(decimal os_cislo, short cislo_pom, DateTime obdobi){
            return _pocet(os_cislo, cislo_pom, obdobi, "V");
        }

        /// <summary>
        /// Counts stored rows with cislo_chyby below 10000; a number of exactly 10000 falls into
        /// neither this count nor VarovaniPocet.
        /// </summary>
        private static int ChybaPocet(decimal os_cislo, short cislo_pom, DateTime obdobi){
            return _pocet(os_cislo, cislo_pom, obdobi, "CH");
        }

        private static int ChybaWarningPocet(decimal os_cislo, short cislo_pom, DateTime obdobi, string[] chyby){
            return _pocet(os_cislo, cislo_pom, obdobi, chyby);
        }

        /// <summary>
        /// Builds a DochazkaD4 for the period and runs loading, Prepare, DataPoDnechFill and
        /// PrescasySumyVypocet in this sequence before taking GetChyby. The dch_chyby table is not
        /// read.
        /// </summary>
        private static int _pocet(decimal os_cislo, short cislo_pom, DateTime obdobi, string[] chyby){
            D4.DochazkaD4 doch = new D4.DochazkaD4(os_cislo, cislo_pom, obdobi);
            doch.LoadParametrsZamData(true, false);
            doch.Prepare();
            doch.DataPoDnechFill();
            doch.PrescasySumyVypocet();
            var lst_chyby = doch.GetChyby();
            int pocet = 0;
            // Each entry is parsed with Convert.ToInt32, so a non-numeric string throws
            // FormatException and a repeated entry is counted again. Example: {"1","8"} against
            // computed errors 1, 1, 8 and 5 gives 2 + 1 = 3.
            chyby.ToList().ForEach(aa =>{
                pocet += lst_chyby.Where(bb => bb.CisloChyby == Convert.ToInt32(aa)).Count();
            });
            return pocet;
        }

        private static int _pocet(decimal os_cislo, short cislo_pom, DateTime obdobi, string typ){
            string oper = string.Empty;
            // Only "V" and "CH" are accepted; they choose the comparison operator spliced into the
            // SQL, and any other value, including null, throws ArgumentException.
            if(typ == "V")
                oper = ">";
            else if(typ == "CH")
                oper = "<";
            else
                throw new ArgumentException("Neplatná hodnota argumentu typ: " + (typ == null ? "null" : typ));
            string sql = "select count(*) from dch_chyby " +
                " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @dat_od and @dat_do" +
                " and cislo_chyby" + oper + "10000 ";
            ParametryPrikazu parameters = new ParametryPrikazu{
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("dat_od", obdobi.PrvniDen()),
                new VelmeZoDatum("dat_do", obdobi.PosledniDen())
            };
            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref parameters);
        }
    }
}
