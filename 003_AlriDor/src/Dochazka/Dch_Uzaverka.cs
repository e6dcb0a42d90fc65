/*
 * Closes monthly attendance periods for each company (id_podniku) and reports which period is
 * currently open. The open period is the latest month in dch_uzaverka plus one month. It is cached
 * per company in a dictionary under "Cache_Obdobi_podniku", and the insert and delete paths remove
 * that entry. UzaverkaProved runs a closing inside one transaction: _kontrola rejects months
 * already closed, and _telo passes each relation from PomeryProUzaverku to UzavriJednohoZamce and
 * then recalculates absences for the next month. KonecUzaverky then writes backups, prunes
 * terminal photos and records the closed month. Further helpers build company lists for the
 * closing, undo and processing screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// All members are static. The only shared state is the dch_uzaverka table and the cached
    /// dictionary of periods, so any write to dch_uzaverka must also remove "Cache_Obdobi_podniku",
    /// or GetAktObdobi keeps returning the old month.
    /// </summary>
    [Author("JN", "2009-12-10")]
    public class Dch_Uzaverka
    {
        /// <summary>
        /// Funkce vrátí aktuální období docházky
        /// </summary>
        public static DateTime GetAktObdobi(int id_podniku)
        {
            // Starting empty makes a missing cache entry behave like a cache with no companies.
            // When the entry exists, the cached dictionary itself is used and then extended in
            // place.
            Dictionary<int, DateTime> dicPodniky = new Dictionary<int, DateTime>();
            object oDicPodniky = CacheInfo.GetItemFromCache("Cache_Obdobi_podniku");
            if (oDicPodniky != null) dicPodniky = (Dictionary<int, DateTime>)oDicPodniky;
            // A cache hit returns without reading the database, so a closing made elsewhere is
            // only seen once the entry is removed.
            if (dicPodniky.ContainsKey(id_podniku)) return dicPodniky[id_podniku];

            // A company with no closed month gets default(DateTime) back. That value is not
            // shifted and is cached unchanged. Example: if the last closed month is March, April
            // is returned and stored for this company.
            DateTime obdobi = _getMaxUzavrene(id_podniku);
            // načtení aktuálního období z DB

            if (obdobi > new DateTime()) obdobi = obdobi.AddMonths(1);  // poslední uzavřené období +1 měsíc,
                                                                        // když žádné není uzavřené, bere se aktuální

            dicPodniky.Add(id_podniku, obdobi);
            // The whole dictionary is stored again under the shared key, so entries for other
            // companies survive.
            CacheInfo.AddItemToCache("Cache_Obdobi_podniku", dicPodniky);
            return obdobi;
        }

        /// <summary>
        /// Same lookup as the overload above, using the same key and dictionary, but the entry is
        /// stored with an expiry of minutes and normal priority. Whichever overload writes last
        /// decides how the shared entry expires.
        /// </summary>
        public static DateTime GetAktObdobi(int id_podniku, double minutes)
        {
            Dictionary<int, DateTime> dicPodniky = new Dictionary<int, DateTime>();
            object oDicPodniky = CacheInfo.GetItemFromCache("Cache_Obdobi_podniku");
            if (oDicPodniky != null) dicPodniky = (Dictionary<int, DateTime>)oDicPodniky;
            if (dicPodniky.ContainsKey(id_podniku)) return dicPodniky[id_podniku];

            DateTime obdobi = _getMaxUzavrene(id_podniku);
            // načtení aktuálního období z DB

            if (obdobi > new DateTime()) obdobi = obdobi.AddMonths(1);  // poslední uzavřené období +1 měsíc,
                                                                        // když žádné není uzavřené, bere se aktuální

            dicPodniky.Add(id_podniku, obdobi);
            CacheInfo.AddItemToCache("Cache_Obdobi_podniku", dicPodniky, minutes, System.Web.Caching.CacheItemPriority.Normal);
            return obdobi;

        }

        /// <summary>
        /// Resolves the employee's company first. A negative id means no company was found, and the
        /// result is then PrvniDen of today's date. When the company has no closed month yet, the
        /// default value is replaced by Globals.AktObdobi.
        /// </summary>
        public static DateTime GetAktObdobi(decimal os_cislo)
        {
            DateTime obdobi;
            int id_podniku = ViceIco.GetIdPodnikuZamestnance(os_cislo);
            if (id_podniku < 0)
            {
                DateTime myNow = DateTime.Now;
                return myNow.Date.PrvniDen();
            }
            obdobi = GetAktObdobi(id_podniku);

            if (obdobi == new DateTime()) obdobi = Globals.AktObdobi;

            return obdobi;
        }


        /// <summary>
        /// A company with no closed month yields default(DateTime) here, because this overload
        /// makes no Globals.AktObdobi substitution. The minutes value goes both to the company
        /// lookup and to the period cache.
        /// </summary>
        public static DateTime GetAktObdobi(decimal os_cislo, double minutes)
        {
            int id_podniku = ViceIco.GetIdPodnikuZamestnance(os_cislo, minutes);
            if (id_podniku < 0)
            {
                return DateTime.Now.Date.PrvniDen();
            }
            return GetAktObdobi(id_podniku, minutes);
        }




        /// <summary>
        /// Funkce vrací další období daného vstupního období
        /// </summary>
        public static DateTime GetNaslObdobi(DateTime obdobi)
        {
            // Plain month step. AddMonths keeps the day and clamps it to the length of the target
            // month, so passing the first day of a month gives the first day of the next.
            return obdobi.AddMonths(1);
        }


        /// <summary>
        /// Funkce zjistí poslední uzavřené období v tabulce dch_uzaverka.
        /// </summary>
        private static DateTime _getMaxUzavrene(int id_podniku)
        {
            ParametryPrikazu cmdParams = new ParametryPrikazu { new VelmeZoIdPodniku(id_podniku) };
            // Takes the maximum over the company's rows. The default(DateTime) fallback passed to
            // ExecuteScalar serves callers as the marker for nothing closed.
            return SqlPrikaz.ExecuteScalar<DateTime>("select max(obdobi) from dch_uzaverka where id_podniku=@id_podniku", new DateTime(), ref cmdParams);
        }



        /// <summary>
        /// Funkce uloží nově aktivní období do tabulky dch_uzaverka.
        /// </summary>
        private static void _uzaverkaZapis(DateTime obdobi, int id_podniku)
        {
            // The insert runs first. Then every cache entry whose key starts with
            // CisDchModelyPd.CachePrefix is dropped, so model data read later reflects the new
            // closing.
            DbInsert(obdobi, id_podniku);
            CacheInfo.RemoveItemStartWithFromCache(CisDchModelyPd.CachePrefix);
        }

        /// <summary>
        /// Records a closed month with a 15-character timestamp string of the current time and the
        /// current user's personal number. The period cache is removed right after the insert, so
        /// the next GetAktObdobi call recomputes from the table.
        /// </summary>
        public static void DbInsert(DateTime obdobi, int id_podniku)
        {
            ParametryPrikazu cmdParams = new ParametryPrikazu { new VelmeZoDatum("obdobi", obdobi),
                                                                      new VelmeZo("datum_cas", System.Data.DbType.String, F_DateTime.DateTimeToString15(DateTime.Now)),
                                                                       new VelmeZoIdPodniku(id_podniku),
                                                                        new VelmeZo("zapsal",System.Data.DbType.Decimal, Globals.OsCisloAktUser ) };
            SqlPrikaz.ExecuteNonQuery("insert into dch_uzaverka(obdobi,datum_cas,id_podniku, zapsal)  values(@obdobi, @datum_cas, @id_podniku, @zapsal)", ref cmdParams, true);
            CacheInfo.RemoveItemFromCache("Cache_Obdobi_podniku");
        }



        /// <summary>
        /// Uzávěrka docházky
        /// </summary>
        public static bool UzaverkaProved(DateTime obdobi, int id_podniku)
        {
            // Everything up to Commit runs in one transaction. When _kontrola fails, the method
            // returns false before _telo or KonecUzaverky have written anything.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The next month is computed before the check because both _telo and
                    // KonecUzaverky need it.
                    DateTime novyObd = GetNaslObdobi(obdobi);
                    if (!_kontrola(obdobi, id_podniku))
                    {
                        return false;
                    }

                    // Relations are processed and absences recalculated before KonecUzaverky
                    // inserts the dch_uzaverka row. This way the open period only advances after
                    // the whole body succeeded.
                    _telo(id_podniku, obdobi, novyObd);
                    KonecUzaverky(obdobi, novyObd, id_podniku);

                    SqlPrikaz.Commit();
                }
                catch (PracdnySvatkyException ex)
                {
                    // Both known exception types are rolled back and re-raised as a
                    // NoticeException carrying only the message. Any other exception is rolled
                    // back and rethrown unchanged.
                    SqlPrikaz.Rollback();
                    throw new NoticeException(ex.Message);
                }
                catch (NoticeException ex)
                {
                    SqlPrikaz.Rollback();
                    throw new NoticeException(ex.Message);
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }

            }

            // Runs after the commit and outside the transaction, and only when D4 attendance is
            // on, the platform is SQLCLIENT and PresunPruchoduDoZtabulky is "a". If a procedure
            // fails here, the closing stays committed.
            if (ParametryDochazky.DochazkaD4 && Globals.DbPlatformaString == "SQLCLIENT" && Parametry.ParametrCti("PresunPruchoduDoZtabulky") == "a")
            {
                try
                {
                    // pro MS SQL SERVER používáme uložené procedury. Projdou rychleji.
                    ParametryPrikazu cmdParams = new ParametryPrikazu { new VelmeZo("id_podniku", DbType.Int32, id_podniku) };
                    SqlPrikaz.ExecuteStoredProcNonQuery("sp_dch_casy_to_z", cmdParams);
                    SqlPrikaz.ExecuteStoredProcNonQuery("sp_hr_pruchody_to_z", cmdParams);
                }
                catch(Exception e)
                {
                    // Wraps the stored procedure error in a message about missing execute rights
                    // and keeps the original as the inner exception.
                    throw new Exception("Při přesunu záznamů do tabulek dch_casy_z a hr_pruchody_z došlo k chybě. Mohlo by být způsobeno nepřiřazením práva grant execute databázovému uživateli kterým se KS portá připojuje do databáze.", e);
                }
            }
            // Reached once the commit succeeded and, where configured, both procedures ran.
            return true;
        }

        /// <summary>
        /// Recalculates the duration of whole-day ('c') and half-day ('p') absence rows of one
        /// relation between dat_od and dat_do. The bounds are passed as 17-character strings
        /// because cas is compared as text.
        /// </summary>
        public static void PrepocetPriZmeneUvazku(decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do)
        {
            string sqlSel = "select C.id, C.doba,zpusob, C.cas "
                          + "  from dch_kody K, v_dch_casy C "
                          + " where K.zpusob IN('c', 'p') "
                          + " and K.vyr_kod=C.kod "
                          // typ kódu pro započtení na vrub nároku
                          + " and C.operace='w' and C.doba IS NOT NULL "
                          + " and C.os_cislo=@os_cislo"
                          + " and C.cislo_pom=@cislo_pom"
                          + " and C.cas between @cas_od and @cas_do";
            ParametryPrikazu cmdParams = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("cas_od", DbType.String, F_DateTime.DateTimeToString17(dat_od)),
                new VelmeZo("cas_do", DbType.String, F_DateTime.DateTimeToString17(dat_do))
            };
            using (IDataReader dtrKody = SqlPrikaz.ExecuteReader(sqlSel, cmdParams))
            {
                while (dtrKody.Read())
                {
                    String doba = GetNullOrData.GetString(dtrKody, 1);
                    // Rows with an empty or blank duration are skipped, so only rows that already
                    // have a stored duration are corrected.
                    if (String.IsNullOrEmpty(doba) || doba.Trim() == "") continue;
                    int id = dtrKody.GetInt32(0, 0);
                    string zpusob = GetNullOrData.GetString(dtrKody, 2);
                    string cas = GetNullOrData.GetString(dtrKody, 3);
                    // The day is parsed from the same cas column that is also passed on as raw
                    // text, because the update matches the row by its exact cas string.
                    DateTime den = dtrKody.GetDateTimeFromString15(3);
                    if (zpusob != null) zpusob = zpusob.Trim();
                    _zpracPrepocet(os_cislo, cislo_pom, den, dat_od, id, zpusob, cas, doba);
                }
                dtrKody.Close();
            }
        }

        private static void _zpracPrepocet(decimal os_cislo, short cislo_pom, DateTime den,
                                                  DateTime dat_od, int id, string zpusob, string cas, string doba)
        {
            // Reads the planned fund for that single day. When it is positive, doba is rewritten
            // to the whole fund for 'c' or half of it for 'p'. Example: a Prhod of 7.5 gives 450
            // minutes, so a 'p' row expects 225. A stored 4:00 (240) is then updated, while 3:45
            // is left alone.
            StrPracdnySvatky pracSv = PracdnySvatky.Get(os_cislo, cislo_pom, den, den, dat_od);
            // Days with a zero or negative planned fund are skipped, so absence rows on days off
            // keep their duration.
            if (pracSv.Prhod > 0)
            {
                // Skips rows whose cas could not be turned into a day.
                if (den > new DateTime())
                {
                    int minuty = 0;
                    // The cast truncates: a fund of 7.99 hours gives 479 minutes, not 480.
                    int prhodMinuty = (int)(Convert.ToDecimal(pracSv.Prhod) * 60);
                    int? doba_min = Cas_na_min.Get(doba);
                    if (zpusob == "c") // celodenní absence
                    {
                        minuty = prhodMinuty;
                    }
                    else if (zpusob == "p") // má půldenní absence
                    {
                        minuty = prhodMinuty / 2;
                    }
                    // A null parsed duration never equals minuty, so a doba that Cas_na_min.Get
                    // cannot parse is always overwritten.
                    if (minuty != doba_min)
                    {
                        ParametryPrikazu cmdParams = new ParametryPrikazu
                        {
                            new VelmeZo("doba", DbType.String, Cas_na_min.GetCasString(minuty)),
                            new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                            new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                            new VelmeZo("id", DbType.Int32, id),
                            new VelmeZo("cas", DbType.String, cas)
                        };
                        SqlPrikaz.ExecuteNonQuery("update dch_casy set doba=@doba"
                          + " where os_cislo=@os_cislo"
                          + " and cislo_pom=@cislo_pom"
                          + " and id=@id"
                          + " and cas=@cas", true, cmdParams);
                    }
                }
            }
        }




        // přepočet absencí při změně úvazku vše na pod.
        public static void PrepocetPriZmeneUvazku(int id_podniku, DateTime dat_od, DateTime dat_do)
        {
            // Company-wide form of the recalculation, with the same absence filter. It reads the
            // rows of every employee whose pracovnici.id_podniku matches, and each row brings its
            // own os_cislo and cislo_pom. _telo calls it for the whole month being opened.
            string sqlSel = "select C.os_cislo, C.cislo_pom, C.id, C.doba,zpusob, C.cas "
                          + "  from dch_kody, v_dch_casy C, pracovnici A "
                          + " where dch_kody.zpusob IN('c', 'p') "
                          + " and vyr_kod=C.kod "
                          + " and C.operace='w' and C.doba IS NOT NULL "
                          + " and C.os_cislo=A.os_cislo "
                          + " and A.id_podniku=@id_podniku"
                          + " and cas between @cas_od and @cas_do";
            ParametryPrikazu cmdParams = new ParametryPrikazu
            {
                new VelmeZoIdPodniku(id_podniku),
                new VelmeZo("cas_od", DbType.String, F_DateTime.DateTimeToString17(dat_od)),
                new VelmeZo("cas_do", DbType.String, F_DateTime.DateTimeToString17(dat_do))
            };
            using (IDataReader dtrKody = SqlPrikaz.ExecuteReader(sqlSel, cmdParams))
            {
                while (dtrKody.Read())
                {
                    String doba = GetNullOrData.GetString(dtrKody, 3);
                    if (String.IsNullOrEmpty(doba) || doba.Trim() == "") continue;

                    // A null personal number or relation number becomes zero and is passed on as
                    // such.
                    decimal os_cislo = dtrKody.GetDecimal(0, decimal.Zero);
                    short cislo_pom = dtrKody.GetInt16(1, 0);
                    int id = dtrKody.GetInt32(2, 0);
                    string zpusob = GetNullOrData.GetString(dtrKody, 4);
                    string cas = GetNullOrData.GetString(dtrKody, 5);
                    // Column 5 is cas here, so the day and the raw text both come from it, as in
                    // the per-relation form.
                    DateTime den = dtrKody.GetDateTimeFromString15(5);
                    if (zpusob != null) zpusob = zpusob.Trim();
                    _zpracPrepocet(os_cislo, cislo_pom, den, dat_od, id, zpusob, cas, doba);
                }
                dtrKody.Close();
            }
        }


        /// <summary>
        /// Odstraní fotografie z průchodů v zadaném rozmezí
        /// </summary>
        public static void OdstranFotografie(DateTime datum_od, DateTime datum_do)
        {
            // Removes the terminal photos attached to attendance rows between the two dates. All
            // id pairs are read first, so the deletes and updates run only after the reader is
            // disposed.
            List<Tuple<int, int>> idFotoPlusIdAbsence = new List<Tuple<int, int>>();
            string sqlCten = @"select id_foto, id from v_dch_casy where cas between @cas_od and @cas_do and id_foto is not null ";
            ParametryPrikazu cmdParamsCten = new ParametryPrikazu
            {   
                new VelmeZo("cas_od", DbType.String,  F_DateTime.DateTimeToString17(datum_od)),
                new VelmeZo("cas_do", DbType.String,  F_DateTime.DateTimeToString17(datum_do))
            };
            using (IDataReader dtr = SqlPrikaz.ExecuteReader(sqlCten, cmdParamsCten))
            {
                while(dtr.Read())
                {
                    int id_foto = dtr.GetInt32(0,0);
                    int id = dtr.GetInt32(1, 0);
                    // Item1 is the photo id in the blob tables and Item2 is the id of the
                    // attendance row in dch_casy.
                    var p = Tuple.Create(id_foto, id);
                    idFotoPlusIdAbsence.Add(p);
                }
            }

            foreach(var p in idFotoPlusIdAbsence)
            {
                ParametryPrikazu cmdParams = new ParametryPrikazu
                {   new VelmeZo("id", DbType.Int32, p.Item1)   };
                // The photo id is deleted from both blob tables, the first delete limited to the
                // fixed pouziti value. Then the row's id_foto is cleared, so no attendance row
                // still refers to a removed photo.
                SqlPrikaz.ExecuteNonQuery("delete from info_blob where id=@id and pouziti="+ 64.ToString(), true, cmdParams);
                SqlPrikaz.ExecuteNonQuery("delete from info_blob2 where id=@id", true, cmdParams);
                
                cmdParams = new ParametryPrikazu
                {   new VelmeZo("id", DbType.Int32, p.Item2)   };
                SqlPrikaz.ExecuteNonQuery("update dch_casy set id_foto=null where id=@id", true, cmdParams);
            }
        }

        /// <summary>
        /// Jádro uzávěrky.
        /// </summary>
        private static void _telo(int id_podniku, DateTime uzavir_obdobi, DateTime nasl_obdobi)
        {
            bool d4 = ParametryDochazky.DochazkaD4;
            DateTime nasl_konec = nasl_obdobi.PosledniDen();

            // Each relation is closed on its own. A failure in any one is raised as a
            // NoticeException by UzavriJednohoZamce and aborts the whole closing through the
            // rollback in UzaverkaProved.
            foreach (OSC_POMER pp in PomeryProUzaverku(id_podniku, uzavir_obdobi))
            {
                UzavriJednohoZamce(pp, uzavir_obdobi, nasl_obdobi);
            }
            // After all relations are done, absences of the whole company are recalculated from
            // the first to the last day of the next month.
            PrepocetPriZmeneUvazku(id_podniku, nasl_obdobi, nasl_konec);
        }

        /// <summary>
        /// Implementuje uzavření zámce při uzávěrce
        /// </summary>
        public static void UzavriJednohoZamce(OSC_POMER pp, DateTime uzavir_obdobi, DateTime nasl_obdobi)
        {
            DateTime nasl_konec = nasl_obdobi.PosledniDen();
            try
            {
                // pokud je povolena 2 karta, mohu provádět uzávěrku za oba poměry
                // protoze na konci měsíce nemusí existovat platny prac pomer
                // pokud do uzaverky nechci zahrnovat oba poměry, tak
                // je potřeba udělat potlačení zpracování u prac_pom
                if (!ParametryDochazky.PO_POMERECH)
                {// podminka skoci i u d4

                    // Without per-relation processing, only the relation that is valid on the
                    // first day of the closed month is handled. Any other relation of the same
                    // person returns with no changes.
                    if (Prac_pom.Platny_Pomer(pp.Os_cislo, uzavir_obdobi) != pp.Cislo_pom) // kdysi to bylo konec obdobi
                    {
                        return;
                    }
                }

                if (ParametryDochazky.DochazkaD4)
                {
                    // For D4, the next month's request is first ensured with the last argument 2.
                    // A DochazkaD4 for the next month then loads employee data, prepares, fills
                    // the daily data and stores its error list, in that order.
                    Pozadavekdochazka.TestAndCreate(pp.Os_cislo, (short)pp.Cislo_pom, nasl_obdobi, 2);

                    D4.DochazkaD4 dochazka = new D4.DochazkaD4(pp.Os_cislo, (short)pp.Cislo_pom, nasl_obdobi);
                    dochazka.LoadParametrsZamData(true, false);
                    dochazka.Prepare();
                    dochazka.DataPoDnechFill();
                    dochazka.GetAndSaveChyby();

                }
                else
                {
                  
                    Pozadavekdochazka.TestAndCreate(pp.Os_cislo, (short)pp.Cislo_pom, nasl_obdobi, 0);

                    // For classic attendance, the employee structure is filled for the closed
                    // month. The global transfer parameters are taken first and then overridden
                    // per employee, both by ref into zam and parPrenosu.
                    DochazkaFunkce clsFunkce = new DochazkaFunkce();
                    StrZam zam = new StrZam();
                    clsFunkce.NaplnStrukturuStrZam(uzavir_obdobi, pp.Os_cislo, (short)pp.Cislo_pom, ref zam);
                    StrParDochazkyPrenos parPrenosu = Globals.ParDochazky.ParametryPrenosu;  // beru gloabální nastavení
                    ParametryDochazky.GetParametryPrenosuZam(uzavir_obdobi, ref zam, ref parPrenosu);   // přebírám parametry za pracovníka
                    // Transfers run only when the exit date is on or after the next month's first
                    // day, or when there is no exit date. An employee leaving within the closed
                    // month gets no carry-over.
                    if (zam.Datum_vystupu >= nasl_obdobi || !zam.Datum_vystupu.HasValue)
                    {
                        PrevodPrescasu(uzavir_obdobi, nasl_obdobi, pp.Os_cislo, (short)pp.Cislo_pom, ref zam);
                        PrevodPraceSv(uzavir_obdobi, nasl_obdobi, pp.Os_cislo, (short)pp.Cislo_pom, ref zam);
                    }
                }
            }
            catch(PracdnySvatkyException ex)
            {
                // Every failure is re-raised as a NoticeException naming os_cislo and cislo_pom.
                // The PracdnySvatkyException case asks for the relation to be fixed and drops the
                // inner exception; the other two cases keep it.
                throw new NoticeException(
                    string.Format("Při zpracování uzávěrky pro os. číslo {0} and číslo poměru {1} došlo k chybě při zjišťování plánovaného " +
                        "fondu:{2}. Prosím opravit v pracovních poměrech." , pp.Os_cislo, pp.Cislo_pom, ex.Message));
            }
            catch (NoticeException ex)
            {
                throw new NoticeException(string.Format("Při zpracování uzávěrky pro os. číslo {0} a číslo poměru {1} došlo k chybě:{2}",
                     pp.Os_cislo, pp.Cislo_pom, ex.Message), ex);
            }
            catch (Exception ex)
            {
                throw new NoticeException(
                    string.Format("Při zpracování uzávěrky pro os. číslo {0} a číslo poměru {1} došlo k chybě: {2}" , pp.Os_cislo, pp.Cislo_pom, ex.Message), ex);
            }
        }


        /// <summary>
        /// Dokončí proceduru uzávěrky
        /// </summary>
        public static void KonecUzaverky(DateTime obdobi, DateTime new_obdobi, int id_podniku)
        {
            // Backups are written first and the dch_uzaverka row last, so the open period advances
            // only after the backups and photo pruning succeeded.
            _zalohy(obdobi, new_obdobi, id_podniku);
            if (ParametryDochazky.TerminalFoto)
            {
                // The photo window is measured from today, not from the closed month: it covers
                // rows from 60 days ago up to 30 days ago.
                OdstranFotografie(DateTime.Now.Date.AddDays(-60), DateTime.Now.Date.AddDays(-30));
            }
            _zapisObdobi(obdobi, id_podniku);
        }



        /// <summary>
        /// Převede práci ve svátek z uzavíraného období do následujícího
        /// </summary>
        private static void PrevodPraceSv(DateTime uzavir_obdobi, DateTime nasl_obdobi, decimal os_cislo, short cislo_pom, ref StrZam zam)
        {
            // Only the two carry-over modes move holiday work. Every other mode returns without
            // deleting anything.
            if (zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetANaKonciVyrObdobiProplacet ||
                 zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                // In the mode that pays out at the end of the balancing period, nothing is moved
                // when the closed month ends that period.
                if (zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetANaKonciVyrObdobiProplacet &&
                    new PrescasyVyrovavaciObdobi(ref zam, uzavir_obdobi).IsKonecVO(uzavir_obdobi))
                {
                    return;
                }

                // Existing holiday-work transfers in the next month are deleted before inserting,
                // so repeating a closing does not duplicate them.
                Prtl_prescasy.DeleteOdprSv(os_cislo, cislo_pom, nasl_obdobi);
                DataTable dt = RozdeleniPrescasu.GetPraceSvProPrevod(uzavir_obdobi, os_cislo, cislo_pom);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string inc_dec = "+";
                    int doba = Convert.ToInt32(dt.Rows[i]["doba"]);
                    string prac_str = Convert.ToString(dt.Rows[i]["prac_str"]);
                    DateTime datum = Convert.ToDateTime(dt.Rows[i]["datum"]);
                    // Minutes are stored as an offset from default(DateTime): 90 minutes becomes
                    // 01:30 on that first day. Each row is inserted with "+" and a zero decimal
                    // amount.
                    DateTime doba_cas = new DateTime();
                    doba_cas = doba_cas.AddMinutes(doba);
                    decimal doba_dec = decimal.Zero;
                    Prtl_prescasy.InsertOdprSv(os_cislo, cislo_pom, datum, prac_str, inc_dec, doba_cas, doba_dec, nasl_obdobi);
                }
            }
        }

        /// <summary>
        /// Lists relations that overlap the month obd and pass the attendance-card condition,
        /// ordered by os_cislo. The range ends on the last day of obd unless dat_do is given, and a
        /// null id_podniku means all companies.
        /// </summary>
        public static List<OSC_POMER> PomeryProUzaverku(int? id_podniku, DateTime obd, DateTime? dat_do = null)
        {
            DateTime dtOd = obd.PosledniDen();
            if (dat_do != null)
            {
                dtOd = dat_do.Value.Date;
            }

            List<OSC_POMER> pomery = new List<OSC_POMER>();

            Dny_Mimo dny_mimo = null;
            // Dny_Mimo is built only when the flag is on. The read-loop condition short-circuits
            // on the same flag, so the null instance is never used.
            if (ParametryDochazky.NEZPRAC_MIMOEV)
            {
                dny_mimo = new Dny_Mimo(obd, dtOd);
            }

            // When processing per relation, the card flag is checked on prac_pom (alias B);
            // otherwise it is checked on pracovnici (alias A). The condition goes through
            // DochazkaFunkce.Dch_vse_podminka.
            string pom = "";
            if (ParametryDochazky.PO_POMERECH)
            {
                pom = "B";
            }
            else
            {
                pom = "A";
            }
            ParametryPrikazu cmdParams = new ParametryPrikazu();
            cmdParams.Add(new VelmeZo("obd", DbType.Date, obd));
            cmdParams.Add(new VelmeZo("posl", DbType.Date, dtOd));


            // Both the person and the relation must have started by the end of the range and must
            // not have ended before obd. Example: a relation that ends on the 10th of obd is still
            // included.
            string sqlPom = "select A.os_cislo, B.cislo_pom, B.datum_nastupu, B.datum_ukonc from pracovnici A, prac_pom B "
                                + " where A.datum_nastupu<=@posl" + DochazkaFunkce.Dch_vse_podminka(" and " + pom + ".doch_karta='a' ") // parametry posl
                                + " and (A.datum_vystupu>=@obd or A.datum_vystupu IS NULL) "
                                + " and B.datum_nastupu<=@posl "
                                + " and (B.datum_ukonc>=@obd or B.datum_ukonc IS NULL) ";
            if (id_podniku != null)
            {
                sqlPom += " and A.id_podniku=@idPodniku ";
                cmdParams.Add(new VelmeZo("idPodniku", DbType.Int32, id_podniku));
            }
            sqlPom += " and A.os_cislo=B.os_cislo "
                        + " order by A.os_cislo";
            using (IDataReader pomery_rs = SqlPrikaz.ExecuteReader(sqlPom, ref cmdParams))
            {
                while (pomery_rs.Read())
                {
                    decimal os_cislo = Convert.ToDecimal(pomery_rs["os_cislo"]);
                    short cislo_pom = pomery_rs.GetInt16(1, 0);
                    // When NEZPRAC_MIMOEV is set, a relation is dropped if all of its days in the
                    // range are outside evidence.
                    if (!ParametryDochazky.NEZPRAC_MIMOEV || !dny_mimo.VsechnyDnyVMimoevidenci(os_cislo, cislo_pom))
                    {
                        OSC_POMER pp = new OSC_POMER();
                        pp.Os_cislo = os_cislo;
                        pp.Cislo_pom = cislo_pom;

                        // A null start date becomes default(DateTime), while the end date is
                        // stored as GetNullOrData returns it.
                        pp.DatumNastupu = pomery_rs.GetDateTime(2, new DateTime());
                        pp.DatumUkonc = GetNullOrData.GetDateTime(pomery_rs, 3);
                        pomery.Add(pp);
                    }
                }

                pomery_rs.Close();
            }

            return pomery;
        }

        /// <summary>
        /// Zápis záloh do tabulek
        /// </summary>
        private static void _zalohy(DateTime uzavir_obdobi, DateTime nasl_obdobi, int id_podniku)
        {
            // Backups for the closed month are deleted and written again from the current model
            // data, so a rerun replaces them instead of adding to them.
            CisDchModelyPd.DbDeleteZal(uzavir_obdobi);
            CisDchModelyPd.DbInsertZaloha(CisDchModelyPd.DbSelect(uzavir_obdobi, null, false), uzavir_obdobi);
            CisDchModelyPd.InsertStareZalohy();

            if (ParametryDochazky.DochazkaD4)
            {
                // For D4, the clean report rows of the closed month for this company are also
                // moved.
                new DchCistyVykazZalD4().MoveRowsHere(id_podniku, uzavir_obdobi, uzavir_obdobi);
            }

        }


        /// <summary>
        /// Funkce provede převod přesčasů pro zadaný úvazek za období.
        /// </summary>
        /// <param name="uzavir_obdobi">uzavírané období</param>
        /// <param name="nasl_obdobi">následující období</param>
        public static void PrevodPrescasu(DateTime uzavir_obdobi, DateTime nasl_obdobi, decimal os_cislo, short cislo_pom, ref StrZam zam)
        {
            // The next month's overtime transfers are deleted first, even when a later check
            // returns early, so a repeated closing never leaves old transfers behind.
            Prtl_prescasy.DeletePrescasy(os_cislo, cislo_pom, nasl_obdobi);
            int maxHodin = -1;
            int prevHodin = 0;
            if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet ||
                zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrevest ||
                zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit)
            {
                // In the carry-over modes, a relation that ended before the first day of the
                // closed month is not carried over.
                if (zam.PracPom.Datum_ukonc < uzavir_obdobi) return;//  pokud je ukončen do tohoto období nelze ho převádet
                PrescasyVyrovavaciObdobi vypocitanaVO = new PrescasyVyrovavaciObdobi(ref zam, uzavir_obdobi);
                // For the customer checked by Zakaznik.IsCurrent, nothing is carried when a
                // balancing period ends in December.
                if (Zakaznik.IsCurrent("TELREVIA"))    // u posledního měsíce se neproplácí a ani nepřevádí
                {
                    if (vypocitanaVO.IsKonecVO(uzavir_obdobi) && uzavir_obdobi.Month == 12) return;
                }
                else
                {
                    // For everyone else, nothing is carried at the end of a balancing period in
                    // two cases: when the period unit is monthly, or when the transfer date from
                    // IsKonecVO is the last day of the closed month.
                    if (vypocitanaVO.IsKonecVO(uzavir_obdobi, out DateTime dprevodu))
                    {
                        if (vypocitanaVO.Jednotka == VYROVNAVACI_OBDOBI_TYP.MESICNI) return; //u delky v období se vždy zůstává je zahazován v uzav. obd.
                        if (uzavir_obdobi.PosledniDen() == dprevodu) return;// u data převodu zahazování probíhá normálně
                    }
                }
            }




            if (Zakaznik.IsCurrent("TELREVIA"))
            {
                // The model id comes from the first row of the employee's models for the closed
                // month.
                int idModelu = Convert.ToInt32(ModelyPdZam.DbSelect(uzavir_obdobi, os_cislo, cislo_pom).Rows[0]["id"]);
                // For that customer, March and September closings of employees whose model id is
                // not 5 get a cap of 480 on what is carried.
                if ((uzavir_obdobi.Date.Month == 3 || uzavir_obdobi.Date.Month == 9) && idModelu != 5)
                {
                    maxHodin = 480;
                }
            }
            // konečně po změnách je vážně potřebný stav, když je zadáno
            // dolimitovani nebo když někdo nechce nebo nemá práva zpracovávat přesčasy
            if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas ||
                    zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekZahod ||
                    zam.ParametryDochazky.CoSHodinamiNadFond == CoSHodinamiNadFond.PonechanoWindows ||
                    zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.BezPrescasu)
            {
                // These modes carry nothing, and neither does leaving hours over the fund in
                // place. All of them end here, after the deletion at the start.
                return;
            }


            // A relation for which the typ_kal lookup yields the default -1 carries nothing.
            if (SqlPrikaz.ExecuteScalarInt32("select typ_kal from prac_pom where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString(), -1) == -1)
            {
                return;
            }
            // Reads the daily overtime of the closed month using the closing source marker. The
            // loop below replaces hodiny with the unpaid part. Example: hodiny 600 and proplatit
            // 120 leave 480 to carry.
            DataTable tblPrescasy = RozdeleniPrescasu.GetPrescasyPodnech(PrescasyZdrojVolani.Uzaverka, uzavir_obdobi, os_cislo, cislo_pom);



            for (int i = 0; i < tblPrescasy.Rows.Count; i++)
            {
                Int64 vPrescasy = 0;
                Int64 vProplatit = 0;

               // Null values count as zero, so a row that has only proplatit ends up with a
               // negative remainder.
               if (tblPrescasy.Rows[i]["hodiny"] != DBNull.Value)
                {
                    vPrescasy = Convert.ToInt32(tblPrescasy.Rows[i]["hodiny"]);
                }
                if (tblPrescasy.Rows[i]["proplatit"] != DBNull.Value)
                {
                    vProplatit = Convert.ToInt32(tblPrescasy.Rows[i]["proplatit"]);
                }
                Int64 nevyplaceno = vPrescasy - vProplatit;
                tblPrescasy.Rows[i]["hodiny"] = nevyplaceno;
            }


            // zaokrouhlení až po proplacení, protože odečítaná data jsou v tblPrescasy v bez zaokrouhlení
            Prescasy.ZaokrouhliPrescasy(PrescasyZdrojVolani.Uzaverka, ref tblPrescasy, os_cislo, cislo_pom, uzavir_obdobi, "hodiny");

            // In this mode, carrying happens only when the total is not positive: a positive sum
            // after rounding returns without inserting. Example: rows of -60 and +30 sum to -30,
            // so both rows are carried.
            if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych && tblPrescasy.Rows.Count > 0)
            {
                if (tblPrescasy.AsEnumerable().Sum(a => a.Field<Int64?>("hodiny") ?? 0) > 0) return;
            }

            for (int i = 0; i < tblPrescasy.Rows.Count; i++)
            {
                // nejdříve jsou ošetřeny přesčasy, týden se vůbec nebere v úvahu
                if (tblPrescasy.Rows[i]["hodiny"] != DBNull.Value || tblPrescasy.Rows[i]["minuty"] != DBNull.Value)
                {
                    // Rows without a date are skipped. Each insert carries the row's day and its
                    // work unit, which may be null.
                    if (tblPrescasy.Rows[i]["datum"] != DBNull.Value)
                    {
                        int hodiny = Convert.ToInt32(tblPrescasy.Rows[i]["hodiny"]);
                        DateTime datum = Convert.ToDateTime(tblPrescasy.Rows[i]["datum"]);
                        string prac_str = null;
                        if (tblPrescasy.Rows[i]["prac_str"] != DBNull.Value)
                        {
                            prac_str = Convert.ToString(tblPrescasy.Rows[i]["prac_str"]);
                        }
                        // to horní je maximum, které může být nejdříve převedeno do dalšího období
                        if (maxHodin > -1)
                        {
                            // je to horní mez převodu přesčasů do dalšího měsíce
                            //		horní mez zaměstnavatele
                            if (prevHodin + hodiny >= maxHodin)
                            {
                                // Once the running total reaches the cap, this row is cut to what
                                // remains, inserted, and all later rows are dropped. Example:
                                // prevHodin 400, hodiny 100 and a cap of 480 give 80 inserted, and
                                // the method returns.
                                if (prevHodin + hodiny > maxHodin)
                                {
                                    hodiny = maxHodin - prevHodin;
                                }
                                Prtl_prescasy.InsertPrescasy(os_cislo, cislo_pom, hodiny, prac_str, datum, nasl_obdobi);
                                return;
                            }
                            else
                            {
                                prevHodin += hodiny;
                            }
                        }
                        // Without a cap (maxHodin -1), every dated row is inserted in full. Under
                        // the cap, rows are inserted while the running total stays below it.
                        Prtl_prescasy.InsertPrescasy(os_cislo, cislo_pom, hodiny, prac_str, datum, nasl_obdobi);
                    }
                }
            }

        }   // prevod

        /// <summary>
        /// Lists the current open period of each company, used to choose what to close.
        /// </summary>
        public static DataTable PodnikyProUzaverku()
        {
            return _podnikyProUzaverku();
        }

        public static DataTable PodnikyProZruseniUzaverky()
        {
            // Undo lists show the latest closed month instead of the open one.
            return _podnikyProUzaverku(true);
        }

        public static DataTable PodnikyProZruseniUzaverky(bool min_obd)
        {
            return _podnikyProUzaverku(min_obd);
        }

        /// <summary>
        /// Vrátí DataTable s názvy IČO pro uiezávěrku
        /// </summary>
        private static DataTable _podnikyProUzaverku(Boolean min_obdobi = false)
        {
            // Builds one row per valid company with its name, a period and whether the current
            // user may access it. With min_obdobi, the period is the latest closed month, which is
            // default(DateTime) when none exists; otherwise it is the open month.
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("nazev", typeof(String));
            dt.Columns.Add("obdobi", typeof(DateTime));
            dt.Columns.Add("pristup", typeof(Boolean));

            int[] platnePodniky = ViceIco.PlatnePodniky();
            List<int> podnikyPristupnych = ViceIco.GetPodnikyPristupnych();

            foreach (int id_podniku in platnePodniky)
            {
                DataRow row = dt.Rows.Add();
                row["id"] = id_podniku;
                row["nazev"] = CisPodniky.Nazev(id_podniku);
                if (min_obdobi)
                {
                    row["obdobi"] = _getMaxUzavrene(id_podniku);
                }
                else
                {
                    row["obdobi"] = GetAktObdobi(id_podniku);
                }

                Boolean pristup = false;

                if (podnikyPristupnych.Contains(id_podniku))
                {
                    pristup = true;
                }

                row["pristup"] = pristup;
            }

            return dt;
        }   // _podnikyProUzaverku


        /// <summary>
        /// Vrátí DataTable s názvy IČO pro zpracování docházky
        /// </summary>
        public static DataTable PodnikyProZpracovani(DateTime obdobi)
        {
            // Same shape as the closing list plus obdobi_ok. That flag is true only when the
            // company's open period equals obdobi exactly, including the day.
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("nazev", typeof(String));
            dt.Columns.Add("obdobi", typeof(DateTime));
            dt.Columns.Add("pristup", typeof(Boolean));
            dt.Columns.Add("obdobi_ok", typeof(Boolean));
            int[] platnePodniky = ViceIco.PlatnePodniky();
            List<int> podnikyPristupnych = ViceIco.GetPodnikyPristupnych();

            foreach (int id_podniku in platnePodniky)
            {
                DateTime datumObdobi = GetAktObdobi(id_podniku);

                DataRow row = dt.Rows.Add();
                row["id"] = id_podniku;
                row["nazev"] = CisPodniky.Nazev(id_podniku);
                row["obdobi"] = datumObdobi;
                Boolean pristup = false;
                Boolean obdobiOK = false;
                if (podnikyPristupnych.Contains(id_podniku)) pristup = true;
                row["pristup"] = pristup;
                if (datumObdobi == obdobi) obdobiOK = true;
                row["obdobi_ok"] = obdobiOK;
            }

            return dt;
        }



        /// <summary>
        /// Smaže záznam o uzávěrce pro zadané období a zadané IČO.
        /// </summary>
        public static void Delete(DateTime ad_datum, int id_podniku)
        {
            // Removes the closing row for that month and company. Model backups are deleted by
            // date alone, so that delete runs only when several companies are not in use.
            ParametryPrikazu cmdParams = new ParametryPrikazu { new VelmeZoDatum("obdobi", ad_datum),
                                                                    new VelmeZoIdPodniku(id_podniku) };
            SqlPrikaz.ExecuteNonQuery("delete from dch_uzaverka where obdobi=@obdobi and id_podniku=@id_podniku", ref cmdParams, true);
            if (!Globals.IsViceIco)
            {
                SqlPrikaz.ExecuteNonQuery("delete from dch_modely_zal where datum=@obdobi", ref cmdParams, true);
            }

            if(ParametryDochazky.DochazkaD4)
            {
                // For D4, report rows for this company and month are moved into the table behind
                // DchCistyVykazD4.
                new DchCistyVykazD4().MoveRowsHere(id_podniku, ad_datum, ad_datum);
            }

            // Both caches are cleared, so the open period and the model data are recomputed on
            // their next read.
            CacheInfo.RemoveItemStartWithFromCache(CisDchModelyPd.CachePrefix);

            CacheInfo.RemoveItemFromCache("Cache_Obdobi_podniku");
        }

        /// <summary>
        /// Provede kontrolu zda uzavírané období není již uzavřené.
        /// </summary>
        private static bool _kontrola(DateTime obdobi, int id_podniku)
        {
            // Refuses a month that is not after the latest closed one. Example: with March as the
            // latest closed month, closing March or February gives false and April gives true. Any
            // later month also passes, since gaps are not checked.
            DateTime maxUzavreneObd = _getMaxUzavrene(id_podniku);
            if (maxUzavreneObd != new DateTime() && maxUzavreneObd >= obdobi)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Uloží uzavřené obodobí do evidence.
        /// </summary>
        private static void _zapisObdobi(DateTime obdobi, int id_podniku)
        {
            // KonecUzaverky writes through _uzaverkaZapis, which inserts the row and clears the
            // model caches. The insert itself, DbInsert, also clears the period cache.
            _uzaverkaZapis(obdobi, id_podniku);
        }

    }

}
