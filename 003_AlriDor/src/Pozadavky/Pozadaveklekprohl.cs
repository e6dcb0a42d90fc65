/*
 * Handles a medical examination request within the workflow: it loads the request's detail into a
 * one-row DataTable, creates the request, adds new body versions and builds the text of
 * notification mails. Both Insert and the parameterless CreateBody end in _ulozitProhlRizika. That
 * method copies the employee's current workplace risk attributes (PozadavekLekProhlRizika.ZPPM)
 * and planned examinations (PozadavekLekProhProhlidkyPlan.ZPlanu) into workfl_zazn rows keyed by
 * the request id. Each nested class reads that stored snapshot through ZTela when its request id
 * is positive, and otherwise reads live data. A saved request therefore shows the values captured
 * when the snapshot was written. The employee concerned comes from the koho_osc value read through
 * KohoOscDbHodnota, not from the header's os_cislo.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Pozadavky
{
    public class Pozadaveklekprohl : PozadavekZpracovaniAbstract
    {
        public const string PrefixSession = "ZadostOlekprohl_";
        public Pozadaveklekprohl() { }
        public Pozadaveklekprohl(int id_poz) : base(id_poz) { }

        /// <summary>
        /// ID práva prohlížení požadavku.
        /// </summary>
        public override int? IdPravaProhlizeni => 567;

        /// <summary>
        /// ID práva editace požadavku.
        /// </summary>
        public override int? IdPravaEditace => 568;

        public override int pocFazi()
        {
            return 0;
        }

        public override bool ZamecUvedenJindeNezWorkfl_hl => true;

        /// <summary>
        /// Vrátí OS číslo pracovníka z pole koho_osc.
        /// </summary>
        public decimal? OsCisloPR(int id_poz)
        {
            // Takes the request id as an argument, so BuildPozadavekText can look up any request,
            // not only the one held in IdPoz.
            return KohoOscDbHodnota(id_poz);
        }

        public override decimal? OsCisloPR()
        {
            // Reads the same koho_osc value, but for this instance's own IdPoz.
            return KohoOscDbHodnota(IdPoz);
        }

        public string GetPopisek(bool zkraceny)
        {
            // The result does not depend on zkraceny. Both forms return the same bracketed
            // resource key.
            return "[%Lékařská prohlídka%]";
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // The bracketed key has the same form that the mail code passes through
            // ReadGlobalResource.ZmenaTextu. When the request has no koho_osc value,
            // GetValueOrDefault passes 0 as the personal number.
            return "[%Lékařská prohlídka%] " + Funkce.Pracovnik.OsCisloCeleJmeno(OsCisloPR(id_poz).GetValueOrDefault());
        }

        /// <summary>
        /// Returns a table with at most one row: the request's header, its non-archived body and
        /// process data. Only the first reader row is used, so when several non-archived body or
        /// process rows match, whichever row the database returns first wins. An unknown id gives
        /// an empty table.
        /// </summary>
        public static DataTable Retrieve(int id_poz)
        {
            var ws = new WorkflowStavy(id_poz, false);
            var ret = new DataTable();
            ret.Columns.Add("id_poz", typeof(int));
            ret.Columns.Add("os_cislo", typeof(decimal));
            ret.Columns.Add("koho_osc", typeof(decimal));
            ret.Columns.Add("typ", typeof(string));
            ret.Columns.Add("agenda", typeof(string));
            ret.Columns.Add("verze", typeof(string));
            ret.Columns.Add("poznamka", typeof(string));
            ret.Columns.Add("faze", typeof(int));
            ret.Columns.Add("stav", typeof(string));
            ret.Columns.Add("vyriz_uzivatel", typeof(string));
            ret.Columns.Add("vyriz_datum", typeof(DateTime));
            ret.Columns.Add("datum", typeof(DateTime));
            ret.Columns.Add("vyridit_do", typeof(DateTime));
            ret.Columns.Add("obdobi", typeof(DateTime));
            ret.Columns.Add("sys_stav", typeof(string));
            // Header, body (alias A), process rows and pracovnici are joined on os_cislo. A header
            // whose os_cislo has no pracovnici row therefore yields no row. Body and process rows
            // with archiv 'a' are excluded, while NULL archiv counts as active.
            string prikaz = @"select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze, A.popis,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze,  A.obdobi,workfl_proc.sys_stav, A.id  from workfl_hl, workfl_body A, workfl_proc,pracovnici B  where (A.archiv<>'a' OR A.archiv IS NULL) and workfl_hl.id_poz=A.id_poz  and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=@id_poz and workfl_hl.os_cislo=B.os_cislo ";
            ParametryPrikazu prms = new ParametryPrikazu {
               new VelmeZo("id_poz", DbType.Int32, id_poz)
            };
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz, prms);
                if (dr.Read())
                {
                    // A NULL personal number becomes 0 here, not DBNull.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0M);
                    var r = ret.Rows.Add();
                    // A NULL state becomes an empty string. The trimmed code is later passed,
                    // together with the phase, to GetStavText.
                    var stav_text = GetNullOrData.GetString(dr, 6, "").Trim();
                    r["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                    r["os_cislo"] = os_cislo;
                    r["typ"] = GetNullOrData.GetDbString(dr, 2);
                    r["agenda"] = GetNullOrData.GetDbString(dr, 3);
                    r["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                    r["poznamka"] = GetNullOrData.GetDbString(dr, 5);
                    r["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 7);
                    // Ordinal 8 is workfl_proc.zapsal and ordinal 7 is workfl_proc.datum. Both
                    // vyriz columns therefore describe the process row that was read, not the
                    // body.
                    r["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno((decimal)GetNullOrData.GetDecimal(dr, 8));
                    r["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 9);
                    // A NULL phase becomes 0. That same value fills the faze column and selects
                    // the state text.
                    int faze = GetNullOrData.GetInt32(dr, 10, 0);
                    r["faze"] = faze;
                    r["stav"] = ws.GetStavText(stav_text, faze);
                    r["obdobi"] = GetNullOrData.GetDbDateTime(dr, 11);
                    r["sys_stav"] = GetNullOrData.GetDbString(dr, 12);
                    // koho_osc is not part of the query. It is read separately from the
                    // per-request stored values.
                    r["koho_osc"] = workfl_hodnoty.GetDecimal(id_poz, "koho_osc");
                }
            }
            catch (Exception e)
            {
                // The original exception is kept as InnerException.
                throw new Exception("Při načítání detailu požadavku závazek, došlo k chybě: ", e);
            }
            return ret;
        }

        /// <summary>
        /// Adds a new body version instead of editing the existing one. The new row gets verze =
        /// max(verze) + 1, with 0 as the fallback, so versions 1 and 2 lead to verze 3. obdobi and
        /// obdobi_do both get DateTime.Now.Date.PrvniDen(), so the period starts and ends on the
        /// same date.
        /// </summary>
        public void Update(int id_poz, DateTime? vyridit_do, string duvod)
        {
            // The text goes through InputChecker.Text first. A non-null result is then cut to at
            // most 999 characters.
            duvod = AlriDor.Security.InputChecker.Text(duvod, "duvod");
            if (duvod != null) duvod = duvod.Left(999);
            // All statements share one transaction. Any exception rolls back and is rethrown to
            // the caller.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    var d_od = DateTime.Now.Date.PrvniDen();
                    var d_do = d_od;
                    int verze;
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    verze = verze + 1;
                    // Tady potřebujeme ještě znát ID aktivního těla pozadavku (tedy aktivní verzi)
                    var activeVerId = SqlPrikaz.ExecuteScalarInt32($"select id from workfl_body where id_poz={id_poz} and (archiv is null or archiv<>'')").Value;
                    ParametryPrikazu dataParams;
                    dataParams = new ParametryPrikazu();
                    dataParams.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    dataParams.Add(new VelmeZo("id", DbType.Int32, activeVerId));
                    // Every body row except activeVerId is marked archiv='a'. The row found as
                    // active is left untouched.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, dataParams);
                    string prikaz;
                    // The {0} slot holds the id. InsertWithSerial receives the table name and the
                    // key column name for it.
                    prikaz = "insert into workfl_body (id, id_poz, verze,  duvod, vyridit_do, obdobi, obdobi_do, datum, zapsal) " +
                    "values({0},@id_poz,@verze,@duvod,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";
                    dataParams = new ParametryPrikazu();
                    dataParams.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    dataParams.Add(new VelmeZo("verze", DbType.Int32, verze));
                    dataParams.Add(new VelmeZo("duvod", DbType.String, duvod));
                    dataParams.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
                    dataParams.Add(new VelmeZo("obdobi", DbType.Date, d_od));
                    dataParams.Add(new VelmeZo("obdobi_do", DbType.Date, d_do));
                    dataParams.Add(new VelmeZo("dnes", DbType.Date, DateTime.Today.Date));
                    // zapsal records the personal number of the current user.
                    dataParams.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
                    SqlPrikaz.InsertWithSerial(prikaz, "workfl_body", "id", true, dataParams);
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// id_poz is passed by ref, so the caller receives the id assigned when the header is
        /// created. Stav, Adresat and Duvod are set on the instance before CreateHlavicku. IdPoz
        /// exists only after the header is created, and the body, the snapshot and Start all use
        /// it.
        /// </summary>
        public void Insert(ref int id_poz, decimal? koho_osc, short? koho_cislo_pom, DateTime? vyridit_do, string poznamka, decimal adresat, string novy_stav, string duvod)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // A null or empty novy_stav keeps whatever Stav already holds.
                    if (!string.IsNullOrEmpty(novy_stav))
                        Stav = novy_stav;
                    Adresat = adresat;
                    Duvod = duvod;
                    CreateHlavicku();
                    id_poz = IdPoz;
                    CreateBody(koho_osc, koho_cislo_pom, poznamka, vyridit_do);
                    _ulozitProhlRizika();
                    Start();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        public override void CreateBody()
        {
            // After the common body, writes the same risk and plan snapshot that Insert writes.
            CreateBodyCommon();
            _ulozitProhlRizika();
        }

        private void _ulozitProhlRizika()
        {
            // A request without koho_osc gives personal number 0, which is passed to both readers.
            // Both readers use today's date.
            var os_cislo = KohoOscDbHodnota(IdPoz).GetValueOrDefault();
            var rizika = new PozadavekLekProhlRizika(IdPoz, os_cislo, DateTime.Now.Date);
            // Each live risk row becomes one ppm_rizika record under IdPoz.
            rizika.ZPPM().AsEnumerable().ToList().ForEach(r =>
            {
                rizika.Insert(IdPoz, r["vlastnost"].ToString(), r["hodnota"].ToString(), r["vlastnost1"].ToString(), r["hodnota1"].ToString());
            });
            var plan = new PozadavekLekProhProhlidkyPlan(IdPoz, os_cislo, DateTime.Now.Date);
            plan.ZPlanu().AsEnumerable().ToList().ForEach(r =>
            {
                string prohlidka = r["prohlidka"].ToString();
                string typ = r["typ"].ToString();
                // The as casts turn DBNull dates into null.
                DateTime? termin = r["termin"] as DateTime?;
                DateTime? dat_nasl = r["dat_nasl"] as DateTime?;
                string zdroj = r["zdroj"].ToString();
                // The direct (int) cast has no DBNull handling, unlike the dates above.
                int perioda = (int)r["perioda"];
                plan.Insert(IdPoz, prohlidka, typ, zdroj, termin, dat_nasl,perioda);
            });

        }

        public override short? CisloPomPR()
        {
            return KohoCisloPomDbHodnota(IdPoz);
        }

        /// <summary>
        /// Builds the mail body and, through the ref parameter, the subject. The subject starts
        /// with the bracketed prefix. When the process state is 'diskuse', a discussion marker
        /// follows. For VyzvaAdresatovi, the call to action follows together with the description
        /// of the phase being processed. Otherwise the new state text follows.
        /// </summary>
        protected override Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string prefix = "[%Žádost o absolvování lékařské prohlídky%]";
            Email.TMailBody res = new Email.TMailBody(Obecne.ReadGlobalResource.ZmenaTextu(prefix), poz.Hlavicka.os_cislo);
            var m = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            // tmpFaze is built from FazePosl and supplies the event line. workflFazeZprac is built
            // from FazeZprac and supplies the call-to-action subject.
            var tmpFaze = new workfl_faze(m.IdMaster, m.FazePosl);
            var workflFazeZprac = new workfl_faze(m.IdMaster, m.FazeZprac);
            subject = Obecne.ReadGlobalResource.ZmenaTextu("[%KS Portál%]: " + prefix);
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                res.Udalost = Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                    subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + workflFazeZprac.Popis;
                else
                    subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                res.Udalost = tmpFaze.Popis + "/ " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            // The detail line is filled only when the request has a koho_osc value. Otherwise it
            // stays empty.
            decimal? koho_os_cislo = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            string text2 = "";
            if (koho_os_cislo.HasValue)
            {
                 text2 += Obecne.ReadGlobalResource.ZmenaTextu("[%Týká se zaměstnance%]") + " " + Funkce.Pracovnik.OsCisloPrijmeniJmeno(koho_os_cislo.Value);
            }
            res.Detail = text2;
            // The reason comes from the process row, with null mapped to an empty string.
            string Duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
            if (string.IsNullOrEmpty(Duvod))
                Duvod = "";
            res.Duvod = Duvod;
            res.PoznamkaT = Obecne.ReadGlobalResource.ZmenaTextu("[%Poznámka%]");
            // The note comes from the body row. It replaces res.Poznamka only when it is not blank
            // after trimming.
            string Poznamka = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            if (!string.IsNullOrWhiteSpace(Poznamka))
                res.Poznamka =Poznamka;
            // A non-empty note gets ". " appended, so "fasting" becomes "fasting. ".
            if (!string.IsNullOrEmpty(res.Poznamka))
                res.Poznamka += ". ";
            return res;
        }

        /// <summary>
        /// Planned examinations for one employee at a given date. They come either from the live
        /// plan or from the request's stored workfl_zazn rows under key "prohlidky". The class also
        /// writes such rows.
        /// </summary>
        public class PozadavekLekProhProhlidkyPlan
        {
            public PozadavekLekProhProhlidkyPlan(int id_poz, decimal os_cislo, DateTime datum)
            {
                _id_poz = id_poz;
                _os_cislo = os_cislo;
                _datum = datum;
            }

            /// <summary>
            /// Datová tabulka odpovídá metodě AlriDor.LekarskaEvidence.PlanCelkLekProhl.PozadovaneAll().
            /// </summary>
            public DataTable ZPlanu()
            {
                string err = string.Empty;
                // Errors come back through err rather than as exceptions. A non-empty err is
                // turned into a NoticeException.
                var pozadovane = new LekarskaEvidence.PlanCelkLekProhl().PozadovaneAll(string.Empty, _os_cislo, null, string.Empty, ref err, true, string.Empty, _datum);
                if (!string.IsNullOrEmpty(err))
                {
                    throw new Exceptions.NoticeException("Chyba při načítání plánovaných prohlídek: " + err);
                }
                // This sorts only the DefaultView. The Rows loops below and the returned table's
                // Rows keep their original order.
                pozadovane.DefaultView.Sort = "termin asc";
                
                {
                    // Keeps the first row for each pr_cislo and removes the later ones. After a
                    // removal, count and j are decreased so the row that moved into slot j is
                    // checked too. For pr_cislo 1,2,1,1: at i=0 the row at j=2 is removed twice,
                    // leaving 1,2.
                    var count = pozadovane.Rows.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // Convert.ToInt32 throws on DBNull, so every row needs a pr_cislo.
                        var prac_cislo = Convert.ToInt32(pozadovane.Rows[i]["pr_cislo"]);
                        for (int j = i + 1; j < count; j++)
                        {
                            var prac_cislo2 = Convert.ToInt32(pozadovane.Rows[j]["pr_cislo"]);
                            if (prac_cislo == prac_cislo2)
                            {
                                pozadovane.Rows.RemoveAt(j);
                                count--;
                                j--;
                            }
                        }
                    }
                }

                // Maps type abbreviations to their display text. An abbreviation without a match
                // keeps its original value.
                var prohlTypy = LekarskaEvidence.LekProhlidky.TypLekProhl("ALL").AsEnumerable()
                                       .Select(aa => new { Zkratka = aa.Field<string>("zkratka"), text = aa.Field<string>("text") }).ToList();
                foreach (DataRow item in pozadovane.Rows)
                {
                    // Rows with a NULL typ are left unchanged.
                    if (item["typ"] != DBNull.Value)
                    {
                        var typ = Convert.ToString(item["typ"]);
                        var typP = prohlTypy.Where(aa => aa.Zkratka == typ).Select(aa => aa.text).FirstOrDefault();
                        if (typP != null)
                        {
                            item["typ"] = typP;
                        }

                    }
                }

                return pozadovane;
            }

            private int _id_poz;
            private decimal _os_cislo;
            private DateTime _datum;
            /// <summary>
            /// The workfl_zazn key shared by ZTela and Insert.
            /// </summary>
            private const string _klicProhlidky = "prohlidky";

            /// <summary>
            /// Reads the stored plan rows. datum2 maps to termin, datum3 to dat_nasl, string1 to
            /// prohlidka, string2 to typ, string3 to zdroj and celcislo1 to perioda, matching what
            /// Insert writes.
            /// </summary>
            public DataTable ZTela()
            {
                var dataTab = new DataTable();
                dataTab.Columns.Add("prohlidka", typeof(string));
                dataTab.Columns.Add("typ", typeof(string));
                dataTab.Columns.Add("perioda", typeof(int));
                dataTab.Columns.Add("zdroj", typeof(string));
                dataTab.Columns.Add("termin", typeof(DateTime));
                dataTab.Columns.Add("dat_nasl", typeof(DateTime));
                
                string prikaz = @"
                select datum2, datum3, string1, string2, string3, celcislo1  from workfl_zazn
                where id_poz=@id_poz and klic=@klic
                   ";
                ParametryPrikazu dataParams = new ParametryPrikazu
                {
                    new VelmeZoInt32 ("id_poz", _id_poz),
                    new VelmeZoString ("klic", _klicProhlidky)
                };
                using (var dr = SqlPrikaz.ExecuteReader(prikaz, dataParams))
                {
                    while (dr.Read())
                    {                        
                        var r = dataTab.Rows.Add();
                        r["termin"] = GetNullOrData.GetDbDateTime(dr, 0);
                        r["dat_nasl"] = GetNullOrData.GetDbDateTime(dr, 1);
                        r["prohlidka"] = GetNullOrData.GetDbString(dr, 2);
                        r["typ"] = GetNullOrData.GetDbString(dr, 3);
                        r["zdroj"] = GetNullOrData.GetDbString(dr, 4);
                        r["perioda"] = GetNullOrData.GetDbInt32(dr, 5);
                    }
                }

                return dataTab;
            }

            /// <summary>
            /// Právě pokud je zadáno číslo žádosti, v ostatních případech se jedná o sestavu z plánu.
            /// </summary>
            public DataTable Planovane()
            {
                // An id of 0 or less means no saved request exists, so the live plan is read
                // instead.
                if (_id_poz > 0)
                    return ZTela();
                else
                    return ZPlanu();

            }

            /// <summary>
            /// Writes one plan row. The {0} id slot is passed to InsertWithSerial together with the
            /// table name and the key column name.
            /// </summary>
            internal void Insert(int idPoz, string prohlidka, string typ, string zdroj, DateTime? termin, DateTime? dat_nasl, int? perioda)
            {
                string prikaz = @"
                    insert into workfl_zazn (id, id_poz, klic, string1, string2, string3, datum2, datum3, celcislo1)
                    values ({0}, @id_poz, @klic, @string1, @string2, @string3, @datum2, @datum3, @celcislo1)   
                ";
                ParametryPrikazu dataParams = new ParametryPrikazu
                {
                    new VelmeZoInt32 ("id_poz", idPoz),
                    new VelmeZoString ("klic", _klicProhlidky),
                    new VelmeZoString ("string1", prohlidka),
                    new VelmeZoString ("string2", typ),
                    new VelmeZoString ("string3", zdroj),
                    new VelmeZoDatum ("datum2", termin),
                    new VelmeZoDatum ("datum3", dat_nasl),
                    new VelmeZoInt32 ("celcislo1", perioda),
                };
                SqlPrikaz.InsertWithSerial(prikaz, "workfl_zazn" , "id", true, dataParams);
            }
        }

        /// <summary>
        /// Workplace attributes of one employee's positions. They come either live or from the
        /// request's stored workfl_zazn rows under key "ppm_rizika". The class also writes such
        /// rows.
        /// </summary>
        public class PozadavekLekProhlRizika
        {
            private const string _klicRizikaPPM = "ppm_rizika";
            private int _id_poz;
            private decimal _os_cislo;
            private DateTime _datum;
            public PozadavekLekProhlRizika(int id_poz, decimal os_cislo, DateTime datum)
            {
                _id_poz = id_poz;
                _os_cislo = os_cislo;
                _datum = datum;
            }

            /// <summary>
            /// Rozlišuje po selectu z database nebo aktualni pro planv
            /// </summary>
            public DataTable PopisyPracMis()
            {
                // Chooses between stored and live data the same way as Planovane.
                if (_id_poz > 0)
                    return ZTela();
                else
                    return ZPPM();
            }

            public DataTable ZTela()
            {
                DataTable tabulka = new DataTable();
                tabulka.Columns.Add("vlastnost", typeof(string));
                tabulka.Columns.Add("hodnota", typeof(string));
                tabulka.Columns.Add("vlastnost1", typeof(string));
                tabulka.Columns.Add("hodnota1", typeof(string));

                // Reads the stored risk rows. NULL columns become empty strings.
                string prikaz = @"select string1, string2, string3, string4 from workfl_zazn where id_poz=@id_poz and klic=@klic ";
                ParametryPrikazu dataParams = new ParametryPrikazu { 
                    new VelmeZoInt32("id_poz", _id_poz),
                    new VelmeZoString("klic", _klicRizikaPPM)
                };
                using (var dr = SqlPrikaz.ExecuteReader(prikaz, dataParams))
                {
                    while (dr.Read())
                    {
                        DataRow radek = tabulka.Rows.Add();
                        radek["vlastnost"] = GetNullOrData.GetString(dr, 0, string.Empty);
                        radek["hodnota"] = GetNullOrData.GetString(dr, 1, string.Empty);
                        radek["vlastnost1"] = GetNullOrData.GetString(dr, 2, string.Empty);
                        radek["hodnota1"] = GetNullOrData.GetString(dr, 3, string.Empty);
                    }
                }
                return tabulka;
            }

            public DataTable ZPPM()
            {
                DataTable tabulka = new DataTable();
                tabulka.Columns.Add("vlastnost", typeof(string));
                tabulka.Columns.Add("hodnota", typeof(string));
                tabulka.Columns.Add("vlastnost1", typeof(string));
                tabulka.Columns.Add("hodnota1", typeof(string));

                var dnes = DateTime.Now.Date;
                // Collects the positions the employee holds today that have an IdPracmista greater
                // than 0. When there are none, an empty table is returned.
                var id_pracmis = Funkce.Prac_pom.GetPomery(_os_cislo, dnes).Where(aa => aa.IdPracmista > 0).Select(aa => aa.IdPracmista).ToList();
                if (id_pracmis != null && id_pracmis.Count > 0)
                {
                    // Only attributes numbered 51, 76 and 77 are requested for those positions.
                    var atributy = new PracovniMista.PracMistAtrib(id_pracmis, new List<short> { 51, 76, 77 }, null, dnes, null, false);

                    foreach (var ppm in atributy.AtributyList)
                    {
                        // Only attributes whose PropojenoS is null get a row of their own.
                        if (ppm.PropojenoS == null)
                        {
                            var radek = tabulka.Rows.Add();
                            radek["vlastnost"] = ppm.Nazev;
                            if (ppm.HodnotaText != null)
                            {
                                radek["hodnota"] = ppm.HodnotaText;
                                // For attribute 76, the text is looked up in CisRizik. A found
                                // name replaces it, otherwise the raw text stays.
                                if (ppm.Cislo == 76 && !string.IsNullOrEmpty(ppm.HodnotaText))
                                {
                                    var nazev = new Ciselniky.CisRizik().Nazev(ppm.HodnotaText);
                                    if (nazev != null)
                                        radek["hodnota"] = nazev;
                                }
                            }
                            // Only the first attached attribute fills the second name/value pair.
                            var atr2 = ppm?.pripojeneAtributy ?? new List<PracovniMista.StrPracmistoVlastnost>();
                            if (atr2.Count > 0)
                            {
                                radek["vlastnost1"] = atr2[0].Nazev;
                                radek["hodnota1"] = atr2[0].HodnotaText;
                            }
                        }
                    }
                }
                return tabulka;
            }

            /// <summary>
            /// Writes one ppm_rizika row. The row is stored under this instance's _id_poz.
            /// </summary>
            public void Insert(int id_poz, string vlastnost, string hodnota, string vlastnost1, string hodnota1)
            {
                string prikaz = @"insert into workfl_zazn (id, string1, string2, string3, string4, id_poz, klic) 
                                                                              values ({0}, @string1, @string2, @string3, @string4, @id_poz, @klic) ";
                ParametryPrikazu dataParams = new ParametryPrikazu { 
                    new VelmeZoString("string1", vlastnost),
                    new VelmeZoString("string2", hodnota),
                    new VelmeZoString("string3", vlastnost1),
                    new VelmeZoString("string4", hodnota1),
                    new VelmeZoInt32("id_poz", _id_poz),
                    new VelmeZoString("klic", _klicRizikaPPM)
                };
                SqlPrikaz.InsertWithSerial(prikaz, "workfl_zazn", "id", true, dataParams);
            }
        }
    }
}
