/*
 * Reads pending change rows from the dbarch table, filters and reshapes each one according to the
 * table it came from, passes it to a downstream handler, and records the outcome back in the
 * database. The batch entry points Zprac, Zprac_Clarity, Zprac_RalnoRia and F_AllContracts each
 * call _init first, which sets the shared database object and the static configuration fields that
 * the audit and dbarch helpers rely on. Every run streams dbarch rows in id order. For each row it
 * trims the columns, maps druh_zmeny to an ExportItemStav and builds an ExportOsCislo.
 * Table-specific rules then either skip the row, leaving it to be read again on a later run, mark
 * it finished with "1", mark it deferred with "2", or let it go on to the handler. Validity
 * windows are decided by ZpracujPlatnost, and any failure writes an exception line to MiroRix.log
 * and rethrows, which ends the run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using BelnoTro;
using AlriDor;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Funkce;
using ServiceUtils.ServiceSource.MIVARIX_RalnoRia;
using ServiceUtils.ServiceSource.DravaLio;

namespace ServiceUtils
{
    /// <summary>
    ///	<B>Archiv zpracování</B>
    ///	<P>Tato třída zpracovává databázovou tabulku DBArch, která přednastaveně zaznamenává všechny změny ve specifických tabulkách. Následně je zvolen rozdílný způsob, jakým je jednotlivý záznam zpracován v pomocných databázových tabulkách ve vazbě na parent aplikaci.</P>
    /// </summary>
    public class ArchivZprac
    {
        #region Fields

        /// <summary>
        /// Directory prefix that ZapisAudit joins directly to "MiroRix.log", so it needs its own
        /// trailing separator. It stays empty until _init runs, and a missing setting also leaves
        /// the file in the working directory, because a null string concatenates as empty.
        /// </summary>
        static private string _logPath  = "";
        /// <summary>
        /// Comma-separated list of day-of-month numbers, for example "1,15". Only
        /// InsertDBArch_OKbaseNarokNaDovolenou reads it, after the Zprac_RalnoRia loop.
        /// </summary>
        static private string _narokNaDovSynchro = "";
        /// <summary>
        /// True only when the setting is exactly the lower-case text "true". Any other value,
        /// including "True" or a missing key, disables the marker inserts.
        /// </summary>
        static private bool _narokNaDovTransfer = false;

        #endregion

        #region Delegates

        /// <summary>
        /// Signature of the sink that Zapis forwards to when ExportArgs carries a LogDelegate.
        /// Without one, Zapis writes to service.log instead.
        /// </summary>
        public delegate void LogEventDelegate(string message, EventLogEntryType type);

        #endregion
        #region Public Methods

        /// <summary>
        /// Must run before any query or audit write in a run. Each entry point calls it again, so
        /// configuration changes are picked up on the next run without a restart.
        /// </summary>
        static private void _init(ExportArgs a)
        {
            // Stores the database object created for the "mzdy" parameter in AlriDor.Globals.Db
            // before any SqlPrikaz call in the run.
            AlriDor.Globals.Db = DatabasePodleParam.Create("mzdy");
            _logPath = ConfigurationManager.AppSettings["logPath"];
            _narokNaDovSynchro = ConfigurationManager.AppSettings["OKbase_NarokNaDovSynchro"];
            _narokNaDovTransfer = ConfigurationManager.AppSettings["OKbase_NarokNaDovTransfer"] == "true";
        }

        /// <summary>
        /// Připraví záznam do souboru MiroRix.log o zpracovaném zázanmu
        /// </summary>
        /// <param name="aZaznamID"></param>
        /// <param name="aData"></param>
        /// <param name="aZpracovano"></param>
        /// <param name="aPozn"></param>
        /// <returns></returns>
        static private string PrepareAuditRecordDbarch(long aZaznamID, ExportOsCislo aData, string aZpracovano, string aPozn)
        {
            // Builds one pipe-separated audit line. For example, id 42, state Aktualizovat, table
            // prac_pom, column datum_ukonc, condition "os_cislo=7 and cislo_pom=1", status null
            // and note "Start" give "ID: 42 | dbarch | Aktualizovat | Tab: prac_pom |
            // datum_ukonc_Old: … | datum_ukonc_New: … | os_cislo=7 and cislo_pom=1 | Zpracovano:
            // | Start | ". A null column name leaves only "_Old"/"_New".
            return "ID: " + aZaznamID.ToString() + " | dbarch | " +
                aData.Stav.ToString() + " | Tab: " + aData.Tabulka + " | " +
                aData.Polozky.Sloupec + "_Old: " + aData.Polozky.Stare + " | " +
                aData.Polozky.Sloupec + "_New: " + aData.Polozky.Nove + " | " +
                aData.Podminka + " | Zpracovano: " + aZpracovano + " | " + aPozn + " | ";
        }
        /// <summary>
        /// Prepends the current local date and time to the message and appends it as one line to
        /// MiroRix.log under _logPath. The file is opened in append mode and closed on every call,
        /// so no handle is kept between writes.
        /// </summary>
        public static void ZapisAudit(string mess)
        {
            string auditMess = DateTime.Now.ToString() + " | " + mess;
                StreamWriter auditFile = new StreamWriter(_logPath + "MiroRix.log", true);
                auditFile.WriteLine(auditMess);
                auditFile.Close();
        }

        // zápis záznamu pro audit
        static public void ZapisAuditDbarch(long aZaznamID, ExportOsCislo aData, string aZpracovano, string aPozn)
        {
            // Start and End lines for the same dbarch id bracket each handler call. A Start
            // without a matching End therefore shows where a run stopped.
            string mess = PrepareAuditRecordDbarch(aZaznamID, aData, aZpracovano, aPozn);
            ZapisAudit(mess);
        }

        /// <summary>
        /// Prefers the caller's delegate. Otherwise it appends a tab-separated line of timestamp,
        /// entry type and message to service.log, a relative path that resolves against the process
        /// working directory.
        /// </summary>
        public static void Zapis(LogEventDelegate del, EventLogEntryType typ, string mess)
        {
            if (del != null)
                del(mess, typ);
            else
            {
                TextWriter logw = new StreamWriter("service.log", true);
                logw.WriteLine(DateTime.Now.ToString() + "\t" + typ.ToString() + "\t" + mess);
                logw.Close();
            }
        }
        /// <summary>
        /// Main dbarch pass. It picks up rows never processed or deferred with "2", applies the
        /// per-table rules below, and sends the survivors to CoreZprac.ZpracujZaznam. A row's
        /// zpracovano value decides whether later runs see it again: rows left untouched or set to
        /// "2" are selected again, and rows set to "1" are not. The first handler error throws, so
        /// the rows after it wait for the next run.
        /// </summary>
        static public void Zprac(object sender, ExportArgs args)
        {
            // Created once per run and reused for every stred row. Each centre overwrites its
            // fields and assigns the same instance to data.platnost.
            Platnost platnost = new Platnost();
            // Starts at -1 so that an exception raised before the first row is read is still
            // logged with an id.
            Nullable<long> lIDZaznamu = -1;

            #region _init

            _init(args);

            #endregion

            #region Pole

            // Column names are already quoted and comma-separated, because they are inserted
            // directly into the SQL IN (...) lists of the main query.
            string poleTabulkaPracovnici =
                "'titul', 'prijmeni', 'jmeno', 'titul_za', 'rodne_cislo'";

            string poleTabulkaPrac_pom =
                "'id_pracmist', 'datum_nastupu', 'datum_ukonc', 'datum_skut_nast', 'zk_doba', " +
                "'druh_pom', 'doba_uvazku', 'prac_str'";

            string poleTabulkaPrac_mist =
                "'naz_pracmist', 'datum_od', 'datum_do'";

            string poleTabulkaStred =
                "'nazev', 'skup_str', 'plati_do'";

            #endregion
            IDataReader reader = null;
            try
            {
                #region ZajistiPrvotniAktualizaciCle

                // Runs only while today is before the fixed cutoff in the condition. It makes sure
                // the e_param row ksps_date exists, inserting today's date when it is missing,
                // because the stred branch later parses that value with DateTime.Parse.
                if (DateTime.Today < new DateTime(2020, 5, 15))
                {
                    String str = AlriDor.Data.SqlPrikaz.ExecuteScalarString(
                        "SELECT hodnota FROM e_param WHERE syskod = 1 AND polozka = 'ksps_date'", true);
                    if (String.IsNullOrEmpty(str))
                    {
                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
                            "INSERT INTO e_param(polozka,hodnota,syskod,skupina) " +
                            "VALUES('ksps_date', " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Today) + ", 1, 13)", true, null);
                    }
                    else
                    {
                        // The parsed value is not kept. A stored text that is not a date throws
                        // here, goes to the catch block and aborts the run before any row is read.
                        DateTime.Parse(str);
                    }
                }

                #endregion 

                #region Programová část

                // Selects rows with zapis = 0, zpracovano null or "2", and an I/U/D change on the
                // listed tables and columns. Rows are ordered by id so that changes reach the
                // handler in the order they were recorded. Columns are read partly by position (id
                // at 0, cislo_pom at 2), so this column order must stay as written.
                reader = AlriDor.Data.SqlPrikaz.ExecuteReader(
                    "" +
                    "SELECT " +
                        "id, " +
                        "os_cislo, " +
                        "cislo_pom, " +
                        "tabulka, " +
                        "sloupec, " +
                        "druh_zmeny, " +
                        "old_hodnota, " +
                        "new_hodnota, " +
                        "podminka, " +
                        "datum_zmeny, " +
                        "cas_zmeny, " +
                        "zpracovano, " +
                        "v_obdobi " +
                    "FROM dbarch " +
                    "WHERE " +
                        "zapis = 0 AND (zpracovano IS NULL OR zpracovano = '2') AND " +
                        "druh_zmeny IN('I', 'U', 'D') AND " +
                        "( " +
                            "(tabulka = 'pracovnici' AND (sloupec IN(" + poleTabulkaPracovnici + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'prac_pom' AND (sloupec IN(" + poleTabulkaPrac_pom + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'cis_druh_pom') OR " +
                            "(tabulka = 'univ_cisel' AND podminka LIKE '%id=22 %') OR " +
                            "(tabulka = 'prac_mist' AND (sloupec IN(" + poleTabulkaPrac_mist + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'systemizace') OR " +
                            "(tabulka = 'absence') OR " +
                            "(tabulka = 'prac_mist_atrib' AND (sloupec <> 'pripojit' OR sloupec IS NULL) AND (podminka LIKE '%cis_atributu=1 %' OR podminka LIKE '%cis_atributu=60 %')) OR " +
                            "(tabulka = 'stred' AND (sloupec = 'nazev' OR sloupec = 'skup_str')) OR " +
                            "(tabulka = 'stred' AND (sloupec IN(" + poleTabulkaStred + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'prac_postup') OR " +            // změny ve vývoji platů - přidání / úprava / smazání
                            "(tabulka = 'skup_stred' AND sloupec = 'ident_prenos') " +    // změna skupiny ve středisku
                        ") " +
                    "ORDER BY id", null);

                while (reader.Read())
                {
                    // Defaults to finished. The prac_pom date rules and ZpracujPlatnost may switch
                    // it to "2", which keeps the row in this query's result on later runs.
                    string zpracovano = "1";
                    Nullable<decimal> os_cislo;
                    Nullable<short> cislo_pom;
                    string tabulka, sloupec, druh_zmeny, old_hodnota, new_hodnota, podminka, cas_zmeny;
                    DateTime datum_zmeny;
                    string polZpracovano;
                    DateTime vObdobi;

                    #region CteniRad

                    {
                        // The id is read as a 32-bit value and widened to long. A null id stays
                        // null, and the .Value accesses further down throw on it.
                        int? t1 = AlriDor.Data.GetNullOrData.GetInt32(reader, 0);
                        lIDZaznamu = t1 == null ? (long?)null : t1.Value;
                    }
                    os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
                    cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, 2);
                    tabulka = AlriDor.Data.GetNullOrData.GetString(reader, "tabulka");
                    sloupec = AlriDor.Data.GetNullOrData.GetString(reader, "sloupec");
                    druh_zmeny = AlriDor.Data.GetNullOrData.GetString(reader, "druh_zmeny");
                    old_hodnota = AlriDor.Data.GetNullOrData.GetString(reader, "old_hodnota");
                    new_hodnota = AlriDor.Data.GetNullOrData.GetString(reader, "new_hodnota");
                    podminka = AlriDor.Data.GetNullOrData.GetString(reader, "podminka");
                    // The cast throws when datum_zmeny is null, so every selected row needs a
                    // change date.
                    datum_zmeny = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(reader, "datum_zmeny");
                    cas_zmeny = AlriDor.Data.GetNullOrData.GetString(reader, "cas_zmeny", "");
                    polZpracovano = AlriDor.Data.GetNullOrData.GetString(reader, "zpracovano");
                    // A null v_obdobi becomes DateTime.MinValue. The test platnost_od <
                    // aData.VObdobi in Zprac_BudZmeny is then never true for that row.
                    vObdobi = AlriDor.Data.GetNullOrData.GetDateTime(reader, "v_obdobi", DateTime.MinValue);

                    #endregion

                    #region odstranění mezer z řetězců

                    // Trimming lets the exact comparisons below, such as tabulka == "prac_pom" or
                    // sloupec == "datum_ukonc", match even when stored values carry padding.
                    if (tabulka != null) tabulka = tabulka.Trim();
                    if (sloupec != null) sloupec = sloupec.Trim();
                    if (old_hodnota != null) old_hodnota = old_hodnota.Trim();
                    if (new_hodnota != null) new_hodnota = new_hodnota.Trim();
                    if (cas_zmeny != null) cas_zmeny = cas_zmeny.Trim();
                    if (podminka != null) podminka = podminka.Trim();

                    #endregion

                    // odstranění podmínek v systemizaci které se týkají starého modulu systemizace (platné)
                    if (tabulka == "systemizace" && podminka.Length > 0)
                    {
                        // Removes the validity terms from the stored condition through
                        // ZdrojZprac.Podminka_OdstranPlatnost, using its default column set.
                        podminka = ZdrojZprac.Podminka_OdstranPlatnost(podminka);
                    }

                    // odstranění podmínek v atributech které se týkají starého modulu systemizace (platné)
                    if (tabulka == "prac_mist_atrib" && podminka.Length > 0)
                    {
                        // Attribute rows use platnost_od/platnost_do as their validity columns.
                        // Those terms are removed so the condition keeps only the key parts.
                        string[] columns = new string[] { "platnost_od", "platnost_do" };
                        podminka = ZdrojZprac.Podminka_OdstranPlatnost(podminka, columns);
                    }
                    #region Stav

                    // Maps druh_zmeny to a state: "D" becomes Smazat, "I" becomes Pridat, and
                    // everything else (the query only admits "U") becomes Aktualizovat. The first
                    // assignment is always overwritten.
                    ExportItemStav stav = ExportItemStav.Pridat;

                    stav = ExportItemStav.Aktualizovat;
                    if (druh_zmeny == "D")
                    {
                        stav = ExportItemStav.Smazat;
                    }
                    else if (druh_zmeny == "I")
                        stav = ExportItemStav.Pridat;

                    #endregion

                    #region ExportOsCislo

                    // Vyznam and Sloupec both carry the changed column name. Stare and Nove carry
                    // the trimmed old and new values.
                    ExportOsCislo data = new ExportOsCislo();
                    data.OsCislo = os_cislo;
                    data.Cislo_pom = cislo_pom;
                    data.Tabulka = tabulka;
                    data.Stav = stav;
                    data.Podminka = podminka;
                    data.VObdobi = vObdobi;
                    data.Polozky = new ExportOsCisloItem();
                    {
                        data.Polozky.Stare = old_hodnota;
                        data.Polozky.Nove = new_hodnota;
                        data.Polozky.Vyznam = sloupec;
                        data.Polozky.Sloupec = sloupec;
                    }

                    #endregion ExportOsCislo
                    #region Zmenit Podminku

                    // For pracovnici and prac_pom, the stored condition is replaced by a key built
                    // from the row's own numbers. For example, os_cislo 1234 and cislo_pom 1 give
                    // "os_cislo=1234 and cislo_pom=1".
                    if (tabulka == "pracovnici")
                        data.Podminka = "os_cislo=" + os_cislo;

                    if (tabulka == "prac_pom")
                        data.Podminka = "os_cislo=" + os_cislo + " and cislo_pom=" + cislo_pom;

                    #endregion

                    #region Pro prac_pom - mimo SCI

                    if (tabulka == "prac_pom")
                    {
                        // When the employment relation no longer exists and the change is not a
                        // delete, the row is audited, marked "1" with an inner audit note, and
                        // skipped. A delete of a missing relation still goes on to the handler.
                        // Both .Value calls require os_cislo and cislo_pom to be present.
                        if (!ZdrojZprac.IsPracPom(os_cislo.Value, cislo_pom.Value) && data.Stav != ExportItemStav.Smazat)
                        {
                            ZapisAuditDbarch(lIDZaznamu.Value, data, polZpracovano, "Start");	
                            DbarchSetZprac(lIDZaznamu, "1");
                            MiroRix.InnerAudit(lIDZaznamu.Value, "Pracovní poměr (" + os_cislo + "/" + cislo_pom + ") již není v databázi.");
                            ZapisAuditDbarch(lIDZaznamu.Value, data, "1", "End");
                            continue;
                        }
                        // Date rules apply only when a start or end date changed, or when the
                        // relation was inserted. Changes to other columns go straight on with
                        // zpracovano "1".
                        if (sloupec == "datum_ukonc" || sloupec == "datum_nastupu" || druh_zmeny == "I")
                        {
                            BelnoTro.PracovniPomer pp = new BelnoTro.PracovniPomer();

                            // Current start and end dates are read from the live relation through
                            // BelnoTro.PracovniPomer, not from the old or new values stored in
                            // dbarch.
                            Nullable<DateTime> datum_ukonc = pp.DatumUkonceniPracPom((int)os_cislo.Value, cislo_pom.Value);
                            Nullable<DateTime> datum_nastupu = pp.DatumNastupuPracPom((int)os_cislo.Value, cislo_pom.Value);

                            DateTime today = DateTime.Today.Date;

                            // u pracovnich pomeru u ktereho je vyplneno datum ukonceni resp. u shodné aktualizace 
                            // datumu ukonceni se zánmen provede až v den ukonceni
                            if (datum_ukonc.HasValue)
                            {
                                // Any relation with an end date is provisionally deferred. Once
                                // the end date has passed, the row is finished with "1". If it had
                                // been deferred before, it is also turned into a delete. For
                                // example, with an end date yesterday and polZpracovano "2", the
                                // relation is sent as Smazat and closed.
                                zpracovano = "2";
                                today = today.Date;
                                if (today > datum_ukonc)
                                {
                                    if (polZpracovano == "2")
                                        data.Stav = ExportItemStav.Smazat;
                                    else
                                    {
                                        // ponechat puvodni stav samotneho dbarch
                                    }
                                    zpracovano = "1";
                                }
                            }
                            // pri nastaveni datumu ukoncení prac. pomeru v budoucnu a pri aktualizaci na platnost
                            // nesmi dojit ke zpracování prvotní zmeny v dbarch
                            if (polZpracovano == "2" && !datum_ukonc.HasValue)
                            {
                                // A previously deferred row with no end date is released once its
                                // start date is reached, and it is sent as an update. A null start
                                // date compares false here, so such a row is not released by this
                                // step.
                                if (datum_nastupu <= today)
                                {
                                    zpracovano = "1";
                                    data.Stav = ExportItemStav.Aktualizovat;
                                }
                            }
                            // zapsání nebo aktualizace prac. pomeru v budoucnosu
                            if (datum_nastupu > today)
                                zpracovano = "2";
                            // preskocit všechny prac. pomery v budoucnosti nebo s plánovaným datumem ukončení
                            if ((datum_ukonc >= today) || (datum_nastupu > today))
                            {
                                // Already-deferred rows are skipped without marking while the end
                                // date is today or later, or the start is still in the future. For
                                // example, with a start date tomorrow, the first run processes the
                                // row and stores "2". The next run skips it. Once the start date
                                // arrives, the step above sets "1" and sends an update.
                                if (polZpracovano == "2")
                                    continue;
                            }
                        }
                    }

                    #endregion

                    #region Pro prac_mist

                    // Keeps only the first space-separated token containing "id_pracmist=". For
                    // example, "id_pracmist=15 AND x=1" becomes "id_pracmist=15". Both
                    // data.Podminka and the local copy are replaced.
                    if (tabulka == "prac_mist")
                    {
                        string[] list = data.Podminka.Split(' ');
                        string podminkaString = "";
                        foreach (string str in list)
                        {
                            if (str.Contains("id_pracmist="))
                            {
                                podminkaString = str;
                                break;
                            }
                        }
                        data.Podminka = podminkaString;
                        podminka = podminkaString;
                        // Work places with systemovy_typ 0 are marked finished and never sent. A
                        // missing row yields the default -1, and the row then continues.
                        if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT systemovy_typ FROM prac_mist WHERE " + podminka, -1) == 0)
                        {
                            DbarchSetZprac(lIDZaznamu, "1");
                            continue;
                        }
                    }

                    #endregion

                    #region Pro prac_postup

                    // Rebuilds the condition from the tokens naming os_cislo, cislo_pom or
                    // platnost_od, joined with AND. For example, "os_cislo=5 AND cislo_pom=1 AND
                    // platnost_od='x' AND y=2" becomes "os_cislo=5 AND cislo_pom=1 AND
                    // platnost_od='x'". Tokens are split on single spaces, so a value containing a
                    // space is cut.
                    if (tabulka == "prac_postup") 
                    {
                        string[] list = data.Podminka.Split(' ');
                        string podminkaString = "";
                        foreach (string str in list)
                        {
                            if (str.Contains("os_cislo=") || 
                                str.Contains("cislo_pom=") || 
                                str.Contains("platnost_od="))
                            {
                                if (podminkaString.Length > 0)
                                    podminkaString += " AND ";
                                podminkaString += str;
                            }
                        }
                        data.Podminka = podminkaString;
                        podminka = podminkaString;

                        // Zprac_BudZmeny marks the dbarch row itself and throws on handler errors,
                        // so the loop goes straight to the next row.
                        Zprac_BudZmeny(data, lIDZaznamu.Value, polZpracovano);
                        continue;
                    }

                    #endregion
                    #region Pro tabulku systemizace               

                    // Without a valid systemization, or without typ_polozky in the condition, the
                    // row is skipped unmarked and read again on the next run. A parsed typ other
                    // than 1 is marked finished. A typ that does not parse passes through.
                    if (tabulka == "systemizace")
                    {
                        Nullable<int> idSystemizace = ZdrojZprac.IdPlatneSystemizace();
                        if (!idSystemizace.HasValue)
                            continue;

                        string str = string.Empty;
                        if (!ZdrojZprac.GetValueFromDbarchCondition(podminka, "typ_polozky", out str))
                            continue;

                        short typ = 0;
                        if (short.TryParse(str, out typ) && typ != 1)
                        {
                            DbarchSetZprac(lIDZaznamu, "1");
                            continue;
                        }

                        Nullable<DateTime> datum_platnosti_od;
                        Nullable<DateTime> datum_platnosti_do;
                        DateTime today = DateTime.Today.Date;

                        // Rows that ZdrojZprac.JeNavrhSystemizace reports for this condition are
                        // left unmarked and are not processed in this run.
                        if (ZdrojZprac.JeNavrhSystemizace(podminka))
                        {
                            continue;
                        }

                        // When no systemization data is found for the condition, the row is closed
                        // with "1" after an inner audit note explaining why it was not sent.
                        if (!ZdrojZprac.PlatnostSystemizace(out datum_platnosti_od, out datum_platnosti_do, podminka))
                        {
                            MiroRix.InnerAudit(lIDZaznamu.Value, "V databázi nebyly nalezeny informace o systemizaci, změna nebude zpracována: " + podminka);
                            DbarchSetZprac(lIDZaznamu, "1");
                            continue;
                        }

                        // A change dated after the systemization's end date is closed without
                        // sending. A null end date means the systemization is open, and the test
                        // is skipped.
                        if (datum_platnosti_do.HasValue && datum_zmeny > datum_platnosti_do)
                        {
                            MiroRix.InnerAudit(lIDZaznamu.Value, "Změna v uzavřené systemizaci nebude zpracována: " + podminka);
                            DbarchSetZprac(lIDZaznamu, "1");
                            continue;
                        }
                        // Once the systemization is in force, ids in the condition are swapped for
                        // the current ones. Only when that changes the text are the tree ids
                        // replaced as well and the new condition audited.
                        if (datum_platnosti_od <= today)
                        {

                            string podminkaString;
                           
                            podminkaString = ZdrojZprac.ZmenaPodminky_IDSystemizaceAktualni(podminka);

                            if (podminkaString != data.Podminka)
                            {
                                podminkaString = ZdrojZprac.ZmenaPodminky_IDStromuAktualni(podminkaString);
                                data.Podminka = podminkaString;
                                podminka = podminkaString;
                                MiroRix.InnerAudit(lIDZaznamu.Value, "Byla provedena náhrada v podmínce tabulky <systemizace>: " + podminkaString);
                            }
                        }

                        // now - neuplne platne zaznamy
                        if (ZdrojZprac.PlatnostSystemizace(out datum_platnosti_od, out datum_platnosti_do, podminka))
                        {
                            // The validity check runs again on the possibly rewritten condition. A
                            // start date in the future leaves the row unmarked. When no data is
                            // found, non-deletes are closed with "1", while deletes carry on
                            // because they may lack a start date.
                            if (datum_platnosti_od > today)
                                continue;
                        }
                        else
                        {
                            if (druh_zmeny != "D") //U mazani nemusí být nastaven datum od u systemizace
                            {
                                DbarchSetZprac(lIDZaznamu, "1");
                                continue;
                            }
                        }

                        // For inserts and updates, the record's own validity window decides
                        // through ZpracujPlatnost. A record without validity is forced to removal
                        // with "1". Ponechat skips, OdebratZBufferu only marks, and Zpracovat
                        // still requires ZdrojZprac.PlatnaSystemizace, otherwise the row is only
                        // marked.
                        if (druh_zmeny != "D")
                        {
                            //now - platne zaznamy v systemizaci
                            bool maPlatnost = ZdrojZprac.PlatnostZaznamuSystemizace(out datum_platnosti_od, out datum_platnosti_do, podminka);
                            // data.Stav is passed by reference, so an ended window can turn an
                            // update into Smazat before the handler sees it.
                            short r1 = ZpracujPlatnost(datum_platnosti_od, datum_platnosti_do, polZpracovano, ref data.Stav, out zpracovano);
                            if (!maPlatnost) // u těchto záznamů je povolena operace "D" - mazani ale nejsou platné
                            {
                                zpracovano = "1";
                                r1 = (short)PlatnostZpracovat.OdebratZBufferu;
                            }
                            if (r1 == (short)PlatnostZpracovat.Ponechat)
                                continue;
                            if (r1 == (short)PlatnostZpracovat.OdebratZBufferu)
                            {
                                DbarchSetZprac(lIDZaznamu, zpracovano);
                                continue;
                            }
                            else if (r1 == (short)PlatnostZpracovat.Zpracovat)
                            {// u zrusene systemizace (datum do je mensi nez datum od) je mozne nastavit otevřenou systemizaci
                                // v tomto pripade by se zaznam z systemizace neměl projevit v CLY
                                if (!ZdrojZprac.PlatnaSystemizace(podminka))
                                {
                                    DbarchSetZprac(lIDZaznamu, zpracovano); 
                                    continue;
                                }
                            }
                        }
                    }
                    #endregion
                    #region Pro prac_mist_atrib

                    // Same validity handling as systemizace, taken from
                    // ZdrojZprac.PlatnostAtributu, but a Zpracovat result goes straight on with no
                    // further systemization check. Deletes skip the check entirely.
                    if (tabulka == "prac_mist_atrib")
                    {
                        if (druh_zmeny != "D") //U mazani nemusí být nastaven datum od u systemizace
                        {
                            Nullable<DateTime> datum_platnosti_od;
                            Nullable<DateTime> datum_platnosti_do;
                            bool maPlatnost = ZdrojZprac.PlatnostAtributu(out datum_platnosti_od, out datum_platnosti_do, podminka);
                            short r1 = ZpracujPlatnost(datum_platnosti_od, datum_platnosti_do, polZpracovano, ref data.Stav, out zpracovano);
                            if (!maPlatnost) // u těchto záznamů je povolena operace "D" - mazani ale nejsou platné
                            {
                                zpracovano = "1";
                                r1 = (short)PlatnostZpracovat.OdebratZBufferu;
                            }
                            if (r1 == (short)PlatnostZpracovat.Ponechat)
                                continue;
                            if (r1 == (short)PlatnostZpracovat.OdebratZBufferu)
                            {
                                DbarchSetZprac(lIDZaznamu, zpracovano);
                                continue;
                            }
                        }
                    }
                    #endregion 

                    #region absence

                    // Rebuilds the absence key from the tokens for os_cislo, cislo_pom, kod,
                    // c_dokladu and dat_od, joined with AND, in the same way as the prac_postup
                    // branch.
                    if (tabulka == "absence")
                    {
                        // forsunout předčasně ===================
                        string[] list = data.Podminka.Split(' ');
                        string podminkaString = "";
                        foreach (string str in list)
                        {
                            if (str.Contains("os_cislo=") ||
                                str.Contains("cislo_pom=") ||
                                str.Contains("kod=") ||
                                str.Contains("c_dokladu=") ||
                                str.Contains("dat_od="))
                            {
                                if (podminkaString.Length > 0)
                                    podminkaString += " AND ";
                                podminkaString += str;
                            }
                        }
                        data.Podminka = podminkaString;
                        podminka = podminkaString;
                        // forsunout předčasně ===================

                        // zpracovat pouze mimoévy stav
                        if (!MimoevStav(podminka) && druh_zmeny != "D")
                        {
                            // Non-delete absences rejected by MimoevStav are marked with the
                            // current zpracovano, which is "1" here, and are never sent.
                            DbarchSetZprac(lIDZaznamu, zpracovano);
                            continue; // zpracovat jinde - prozatim nechat v dbarch
                        }
                        else
                        {
                            Nullable<DateTime> platnost_od = null;
                            Nullable<DateTime> platnost_do = null;
                            DateTime today = DateTime.Today.Date;

                            // Fills the validity range for the matched absence through
                            // ZdrojZprac.MimoStav. Both values start null, so any value it does
                            // not set counts as an open bound in ZpracujPlatnost.
                            ZdrojZprac.MimoStav(podminka, ref platnost_od, ref platnost_do);

                            // zpracovat a zaroven nastavit jakym zpusobem se ma záznam uložit do zdrojové databáze.
                            // neplatný zápis by mohl přijít tehdy kdy do datumu neplatnosti mohla být splněna podmínka.
                            short r1 = ZpracujPlatnost(platnost_od, platnost_do, polZpracovano, ref data.Stav, out zpracovano);
                            if (r1 == (short)PlatnostZpracovat.Ponechat)
                                continue;
                            if (r1 == (short)PlatnostZpracovat.OdebratZBufferu)
                            {
                                DbarchSetZprac(lIDZaznamu, zpracovano);
                                continue;
                            }
                        }
                    }

                    #endregion        
                    #region Pro střediska - u struktury nelze pouzit hlednou strukturu - nutno odstranit
                    // Only inserted centres, or updates to plati_do, are checked for a closing
                    // date. Other stred changes go to the handler with their mapped state.
                    if (tabulka == "stred")
                    {
                        // hledat budouci datum uzavreni strediska - deaktivace
                        if (data.Stav == ExportItemStav.Pridat || (data.Stav == ExportItemStav.Aktualizovat && data.Polozky.Sloupec == "plati_do"))
                        {
                            // Needs e_param ksps_date to hold a parseable date. A null or non-date
                            // value throws and ends the run.
                            DateTime activeDateSys = DateTime.Parse(
                                AlriDor.Data.SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM e_param WHERE syskod = 1 AND polozka = 'ksps_date'", true));

                            // Uses only the first matching row. When none matches, the row falls
                            // through to normal processing with its mapped state.
                            DataTable tab = AlriDor.Data.SqlPrikaz.ExecuteCommand(
                                "SELECT str, plati_od, plati_do FROM stred WHERE " + data.Podminka);
                            if (tab.Rows.Count > 0)
                            {
                                string str = GetNullOrData.GetString(tab.Rows[0]["str"]);
                                platnost.platnost_od = GetNullOrData.GetDateTime(tab.Rows[0]["plati_od"]);
                                platnost.platnost_do = GetNullOrData.GetDateTime(tab.Rows[0]["plati_do"]);
                                platnost.isPlatnost = platnost.platnost_od.HasValue || platnost.platnost_do.HasValue;
                                data.platnost = platnost;
                                // For example, with an end date ten days ago, ksps_date a month
                                // ago, the centre absent from the systemization and no later stred
                                // plati_do row in dbarch, the centre is sent as Smazat. A null end
                                // date marks the row finished. An end date today or later leaves
                                // it unmarked so it is checked again.
                                if (platnost.platnost_do == null)
                                {
                                    DbarchSetZprac(lIDZaznamu, "1");
                                    continue;
                                }
                                if (platnost.platnost_do >= DateTime.Today)  // midnight
                                {
                                    continue;
                                }
                                // has past ?
                                if (platnost.platnost_do < activeDateSys)
                                {
                                    DbarchSetZprac(lIDZaznamu, "1");
                                    continue;
                                }else if (ZdrojZprac.IsStredInSystemizace(str))
                                {
                                    continue;
                                }

                                else
                                {
                                    // test budoucich zmen - deaktivace strediska
                                    if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt16
                                        (string.Format(
                                        "SELECT count(*) FROM dbarch WHERE tabulka = 'stred' AND sloupec = 'plati_do' AND id > {0}", lIDZaznamu), (short)0) > 0)
                                    {
                                        DbarchSetZprac(lIDZaznamu, "1");
                                        continue;
                                    }
                                    
                                    data.Stav = ExportItemStav.Smazat;
                                }
                            }
                        }
                    }
                    #endregion 

                    // zápis auditního záznamu do souboru
                    ZapisAuditDbarch(lIDZaznamu.Value, data, polZpracovano, "Start");	
                    #region Zprac Data

                    // CoreZprac.ZpracujZaznam returns empty or "OK" on success. Any other text
                    // throws, leaving this row unmarked for the next run and stopping the rows
                    // after it.
                    string result = CoreZprac.ZpracujZaznam(data, lIDZaznamu.Value);
                    if (string.IsNullOrEmpty(result) || result == "OK")
                    {
                        DbarchSetZprac(lIDZaznamu, zpracovano);
                        ZapisAuditDbarch(lIDZaznamu.Value, data, zpracovano, "End");	
                    }
                    else
                        throw new Exception(" dbarch[" + lIDZaznamu + "] " + result);

                    #endregion

                }
                #endregion // Programová část
            }
            catch (Exception ex)
            {
                // Logs the id of the last row read and rethrows, so the caller sees the original
                // exception. This method does not also call Zapis.
                ZapisAudit("ID: " + lIDZaznamu.ToString() + " | Exception | " + ex.Message + " | ");
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the reader is released even when a row
                // throws.
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader.Dispose();
                }

            }
        }
        /// <summary>
        /// Narrower pass for prac_pom changes only. It takes rows never processed (zpracovano IS
        /// NULL), so rows deferred with "2" by Zprac are not picked up here. There are no date
        /// rules, and every selected row is sent to a new CAClarityPPM handler.
        /// </summary>
        static public void Zprac_Clarity(object sender, ExportArgs args)
        {
            Nullable<long> lIDZaznamu = -1;

            #region _init

            _init(args);

            #endregion

            #region Pole

			string poleTabulkaPrac_pom =
				"'datum_nastupu', 'datum_ukonc', 'druh_pom'";

            #endregion

            IDataReader reader = null;

            try
            {
                #region Programová část

                // Unlike Zprac, an empty-string sloupec is not admitted, and only changes on or
                // after the fixed date in the query are selected.
                reader = AlriDor.Data.SqlPrikaz.ExecuteReader(
                    "" +
                    "SELECT " +
                        "id, " +
                        "os_cislo, " +
                        "cislo_pom, " +
                        "tabulka, " +
                        "sloupec, " +
                        "druh_zmeny, " +
                        "old_hodnota, " +
                        "new_hodnota, " +
                        "podminka, " +
                        "datum_zmeny, " +
                        "cas_zmeny, " +
                        "zpracovano " +
					"FROM dbarch " +
                    "WHERE " +
                        "zapis = 0 AND zpracovano IS NULL AND " + 
                        "druh_zmeny IN('I', 'U', 'D') AND " +
                        "( " +
                            "(tabulka = 'prac_pom' AND (sloupec IN(" + poleTabulkaPrac_pom + ") OR sloupec IS NULL)) " +
                        ") " +
                        "AND datum_zmeny >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(new DateTime(2011, 6, 13)) +
                    " ORDER BY id", null);

                while (reader.Read())
                {
                    string zpracovano = "1";
                    Nullable<decimal> os_cislo;
                    Nullable<short> cislo_pom;
                    string tabulka, sloupec, druh_zmeny, old_hodnota, new_hodnota, podminka, cas_zmeny;
                    string polZpracovano;

                    #region CteniRad

                    {
                        int? t1 = AlriDor.Data.GetNullOrData.GetInt32(reader, 0);
                        lIDZaznamu = t1 == null ? (long?)null : t1.Value;
                    }
                    os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
                    cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, 2);
                    tabulka = AlriDor.Data.GetNullOrData.GetString(reader, "tabulka");
                    sloupec = AlriDor.Data.GetNullOrData.GetString(reader, "sloupec");
                    druh_zmeny = AlriDor.Data.GetNullOrData.GetString(reader, "druh_zmeny");
                    old_hodnota = AlriDor.Data.GetNullOrData.GetString(reader, "old_hodnota");
                    new_hodnota = AlriDor.Data.GetNullOrData.GetString(reader, "new_hodnota");
                    podminka = AlriDor.Data.GetNullOrData.GetString(reader, "podminka");
                    DateTime dtZmeny = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(reader, "datum_zmeny");
                    cas_zmeny = AlriDor.Data.GetNullOrData.GetString(reader, "cas_zmeny", "");
                    polZpracovano = AlriDor.Data.GetNullOrData.GetString(reader, "zpracovano");

                    #endregion

                    #region odstranění mezer z řetězců

                    if (tabulka != null) tabulka = tabulka.Trim();
                    if (sloupec != null) sloupec = sloupec.Trim();
                    if (old_hodnota != null) old_hodnota = old_hodnota.Trim();
                    if (new_hodnota != null) new_hodnota = new_hodnota.Trim();
                    if (cas_zmeny != null) cas_zmeny = cas_zmeny.Trim();
                    if (podminka != null) podminka = podminka.Trim();

                    #endregion

                    #region Stav

                    ExportItemStav stav = ExportItemStav.Pridat;

                    stav = ExportItemStav.Aktualizovat;
                    if (druh_zmeny == "D")
                    {
                        stav = ExportItemStav.Smazat;
                    }
                    else if (druh_zmeny == "I")
                        stav = ExportItemStav.Pridat;

                    #endregion

                    #region ExportOsCislo

                    ExportOsCislo data = new ExportOsCislo();
                    data.OsCislo = os_cislo;
                    data.Cislo_pom = cislo_pom;
                    data.Tabulka = tabulka;
                    data.Stav = stav;
                    data.Podminka = podminka;
                    data.Polozky = new ExportOsCisloItem();
                    {
                        data.Polozky.Stare = old_hodnota;
                        data.Polozky.Nove = new_hodnota;
                        data.Polozky.Vyznam = sloupec;
                        data.Polozky.Sloupec = sloupec;
                    }

                    #endregion ExportOsCislo

                    // zápis auditního záznamu do souboru
                    ZapisAuditDbarch(lIDZaznamu.Value, data, polZpracovano, "Start");	

                    #region Zprac Data

                    // A new handler is created for every row and receives the dbarch id.
                    CAClarityPPM clarity = new CAClarityPPM(lIDZaznamu.Value);
                    {
                        string result = clarity.ZpracujZaznam(data);
                        if (string.IsNullOrEmpty(result) || result == "OK")
                        {
                            DbarchSetZprac(lIDZaznamu, zpracovano);
                            ZapisAuditDbarch(lIDZaznamu.Value, data, zpracovano, "End");	
                        }
                        else
                            throw new Exception(" dbarch[" + lIDZaznamu + "] " + result);
                    }
                    #endregion

                }
                #endregion // Programová část
            }
            catch (Exception ex)
            {
                // The error goes to the caller's delegate, or to service.log, with the stack
                // trace, and then to MiroRix.log before being rethrown.
                Zapis(args.LogDelegate, EventLogEntryType.Error, ex.Message + " " + ex.StackTrace);
                ZapisAudit("ID: " + lIDZaznamu.ToString() + " | Exception | " + ex.Message + " | ");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader.Dispose();
                }

            }
        }
        /// <summary>
        /// Keeps its processing state in dbarch_process under aplikace 'mivarix_okbase' rather than
        /// in dbarch.zpracovano, so it does not compete with Zprac over the same column. Per-row
        /// decisions are delegated to DataZprac.Vyjimky, and sending goes to RalnoRia. After a full
        /// pass it inserts the marker rows that later runs pick up as tabulka 'dbarch'.
        /// </summary>
        static public void Zprac_RalnoRia(object sender, ExportArgs args)
        {
            Nullable<long> id_dbarch = -1;

            #region _meta

            _init(args);
            // One DataZprac instance per run provides the marking (DbarchSetZprac) and the
            // exception rules (Vyjimky) used in the loop.
            DataZprac wrap = new DataZprac();
            // The start date for selection comes from configuration. Single quotes in it are
            // doubled before it is embedded in the SQL literal.
            string _beginProcessing = ConfigurationManager.AppSettings["OKbase_StartProcessing"];
            #endregion
            #region _pole

            string poleTabulkaPracovnici =
                "'jmeno', 'prijmeni', 'titul', 'titul_za'";

            string poleTabulkaPrac_pom =
                "'datum_nastupu', 'datum_ukonc', 'druh_pom', 'hod_uvazek', 'id_pracmist'";

            string poleTabulkaPrac_mist =
                "'naz_pracmist'";

            string poleTabulkaStred =
                "'nazev', 'plati_do'";

            #endregion

            IDataReader reader = null;
            try
            {
                #region ZajistiPrvotniAktualizaciCle

                if (DateTime.Today < new DateTime(2020, 5, 15))
                {
                    String str = AlriDor.Data.SqlPrikaz.ExecuteScalarString(
                        "SELECT hodnota FROM e_param WHERE syskod = 1 AND polozka = 'ksps_date'", true);
                    if (String.IsNullOrEmpty(str))
                    {
                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
                            "INSERT INTO e_param(polozka,hodnota,syskod,skupina) " +
                            "VALUES('ksps_date', " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Today) + ", 1, 13)", true, null);
                    }
                    else
                    {
                        DateTime.Parse(str);
                    }
                }

                #endregion 

                #region Programová část

                // Excludes rows already recorded in dbarch_process as '0' or '1' for this
                // application, and rows whose zdroj_zmeny is MU or BZ. Includes tabulka 'dbarch',
                // which is where the marker rows from InsertDBArch_OKbaseNarokNaDovolenou appear.
                reader = AlriDor.Data.SqlPrikaz.ExecuteReader(
                    "" +
                    "SELECT " +
                        "id, " +
                        "os_cislo, " +
                        "cislo_pom, " +
                        "tabulka, " +
                        "sloupec, " +
                        "druh_zmeny, " +
                        "old_hodnota, " +
                        "new_hodnota, " +
                        "podminka, " +
                        "datum_zmeny, " +
                        "cas_zmeny, " +
                        "upres_zdroje " +
                    "FROM dbarch " +
                    "WHERE " +
                        "zapis = 0 AND druh_zmeny IN('I', 'U', 'D') AND " +
                        "( " +                
                            "(tabulka = 'pracovnici' AND (sloupec IN(" + poleTabulkaPracovnici + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'prac_pom' AND (sloupec IN(" + poleTabulkaPrac_pom + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'prac_mist' AND (sloupec IN(" + poleTabulkaPrac_mist + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'systemizace') OR " +
                            "(tabulka = 'absence') OR " +
                            "(tabulka = 'cis_druh_pom') OR " +
                            "(tabulka = 'prac_mist_atrib' AND (sloupec <> 'pripojit' OR sloupec IS NULL) AND (podminka LIKE '%cis_atributu=1 %' OR podminka LIKE '%cis_atributu=60 %')) OR " +
                            "(tabulka = 'stred' AND (sloupec IN(" + poleTabulkaStred + ") OR sloupec IS NULL OR sloupec = '')) OR " +
                            "(tabulka = 'prac_postup') OR " +
                            "(tabulka = 'dbarch') " +
                        ") " +
                        "AND datum_zmeny >= '" + (_beginProcessing == null ? null : _beginProcessing.Replace("'", "''")) + "' " +
                        "AND zdroj_zmeny NOT IN ('MU', 'BZ') " +
                        "AND id NOT IN (SELECT id_dbarch FROM dbarch_process " +
                        "WHERE (" +
                        "zpracovano = '0' OR zpracovano = '1') " +
                        "AND aplikace = 'mivarix_okbase') " +
                    "ORDER BY id", null);

                while (reader.Read())
                {
                    string zpracovano = "1";
                    Nullable<decimal> os_cislo;
                    Nullable<short> cislo_pom;
                    string tabulka, sloupec, druh_zmeny, old_hodnota, new_hodnota, podminka, cas_zmeny, upres_zdroje;
                    DateTime datum_zmeny;
                    string dbatchZpracovano;

                    #region CteniRad

                    {
                        int? t1 = AlriDor.Data.GetNullOrData.GetInt32(reader, 0);
                        id_dbarch = t1 == null ? (long?)null : t1.Value;
                    }
                    os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
                    cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom");
                    tabulka = AlriDor.Data.GetNullOrData.GetString(reader, "tabulka");
                    sloupec = AlriDor.Data.GetNullOrData.GetString(reader, "sloupec");
                    druh_zmeny = AlriDor.Data.GetNullOrData.GetString(reader, "druh_zmeny");
                    old_hodnota = AlriDor.Data.GetNullOrData.GetString(reader, "old_hodnota");
                    new_hodnota = AlriDor.Data.GetNullOrData.GetString(reader, "new_hodnota");
                    podminka = AlriDor.Data.GetNullOrData.GetString(reader, "podminka");
                    datum_zmeny = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(reader, "datum_zmeny");
                    cas_zmeny = AlriDor.Data.GetNullOrData.GetString(reader, "cas_zmeny", "");
                    upres_zdroje = AlriDor.Data.GetNullOrData.GetString(reader, "upres_zdroje");

                    // Reads the prior state of this id from dbarch_process. This lookup has no
                    // aplikace filter and returns null when no row exists. The value is handed to
                    // Vyjimky and written in the audit lines.
                    dbatchZpracovano = AlriDor.Data.SqlPrikaz.ExecuteScalarString("SELECT zpracovano FROM dbarch_process WHERE id_dbarch = " + id_dbarch, (string)null);

                    #endregion

                    #region odstranění mezer z řetězců
                    if (tabulka != null) tabulka = tabulka.Trim();
                    if (sloupec != null) sloupec = sloupec.Trim();
                    if (old_hodnota != null) old_hodnota = old_hodnota.Trim();
                    if (new_hodnota != null) new_hodnota = new_hodnota.Trim();
                    if (cas_zmeny != null) cas_zmeny = cas_zmeny.Trim();
                    if (podminka != null) podminka = podminka.Trim();
                    if (upres_zdroje != null) upres_zdroje = upres_zdroje.Trim();
                    #endregion
                    #region Ziskat cast podminky

                    // promenna byla forsovana v jinem zpracovani. 
                    if (tabulka == "pracovnici")
                        podminka = "os_cislo=" + os_cislo;

                    // promenna byla forsovana v jinem zpracovani. 
                    if (tabulka == "prac_pom")
                        podminka = "os_cislo=" + os_cislo + " and cislo_pom=" + cislo_pom;


                    // Absence conditions are reduced to the key tokens joined with AND, as in
                    // Zprac. Here only the local condition is changed, because data is built
                    // afterwards.
                    if (tabulka == "absence")
                    {
                        // forsunout předčasně ===================
                        string[] list = podminka.Split(' ');
                        string podminkaString = "";
                        foreach (string str in list)
                        {
                            if (str.Contains("os_cislo=") ||
                                str.Contains("cislo_pom=") ||
                                str.Contains("kod=") ||
                                str.Contains("c_dokladu=") ||
                                str.Contains("dat_od="))
                            {
                                if (podminkaString.Length > 0)
                                    podminkaString += " AND ";
                                podminkaString += str;
                            }
                        }
                        podminka = podminkaString;
                        // forsunout předčasně ===================
                    }
                    

                    // Same work-place reduction and systemovy_typ 0 filter as in Zprac, but the
                    // row is marked through DataZprac.
                    if (tabulka == "prac_mist")
                    {
                        string[] list = podminka.Split(' ');
                        string podminkaString = "";
                        foreach (string str in list)
                        {
                            if (str.Contains("id_pracmist="))
                            {
                                podminkaString = str;
                                break;
                            }
                        }
                        podminka = podminkaString;
                        if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT systemovy_typ FROM prac_mist WHERE " + podminka, -1) == 0)
                        {
                            wrap.DbarchSetZprac(id_dbarch, "1");
                            continue;
                        }
                    }

                    // Same token reduction as in Zprac. Unlike Zprac, the row is not routed to
                    // Zprac_BudZmeny and continues through Vyjimky.
                    if (tabulka == "prac_postup")
                    {
                        string[] list = podminka.Split(' ');
                        string podminkaString = "";
                        foreach (string str in list)
                        {
                            if (str.Contains("os_cislo=") ||
                                str.Contains("cislo_pom=") ||
                                str.Contains("platnost_od="))
                            {
                                if (podminkaString.Length > 0)
                                    podminkaString += " AND ";
                                podminkaString += str;
                            }
                        }
                        podminka = podminkaString;
                    }

                    // Repeats Zprac's systemization checks up to the closed-systemization test,
                    // without the proposal check or the id rewrite. It then removes the
                    // datum_od/datum_do terms rather than the default set, and only after those
                    // checks. Empty conditions skip the branch.
                    if (tabulka == "systemizace" && podminka.Length > 0)
                    {
                        Nullable<int> idSystemizace = ZdrojZprac.IdPlatneSystemizace();
                        if (!idSystemizace.HasValue)
                            continue;

                        string str = string.Empty;
                        if (!ZdrojZprac.GetValueFromDbarchCondition(podminka, "typ_polozky", out str))
                            continue;

                        short typ = 0;
                        if (short.TryParse(str, out typ) && typ != 1)
                        {
                            wrap.DbarchSetZprac(id_dbarch, "1");
                            continue;
                        }

                        Nullable<DateTime> datum_platnosti_od;
                        Nullable<DateTime> datum_platnosti_do;
                        DateTime today = DateTime.Today.Date;

                        if (!ZdrojZprac.PlatnostSystemizace(out datum_platnosti_od, out datum_platnosti_do, podminka))
                        {
                            MiroRix.InnerAudit(id_dbarch.Value, "V databázi nebyly nalezeny informace o systemizaci, změna nebude zpracována: " + podminka);
                            wrap.DbarchSetZprac(id_dbarch, "1");
                            continue;
                        }

                        if (datum_platnosti_do.HasValue && datum_zmeny > datum_platnosti_do)
                        {
                            MiroRix.InnerAudit(id_dbarch.Value, "Změna v uzavřené systemizaci nebude zpracována: " + podminka);
                            wrap.DbarchSetZprac(id_dbarch, "1");
                            continue;
                        }

                        string[] columns = new string[] { "datum_od", "datum_do" };
                        podminka = ZdrojZprac.Podminka_OdstranPlatnost(podminka, columns);
                    }
                    // Removes the platnost_od/platnost_do terms so that only the key part of the
                    // attribute condition reaches the service.
                    if (tabulka == "prac_mist_atrib" && podminka.Length > 0)
                    {
                        string[] columns = new string[] { "platnost_od", "platnost_do" };
                        podminka = ZdrojZprac.Podminka_OdstranPlatnost(podminka, columns);
                    }

                    #endregion

                    #region Stav

                    ExportItemStav stav = ExportItemStav.Pridat;
                    stav = ExportItemStav.Aktualizovat;
                    if (druh_zmeny == "D")
                    {
                        stav = ExportItemStav.Smazat;
                    }
                    else if (druh_zmeny == "I")
                        stav = ExportItemStav.Pridat;

                    #endregion

                    #region ExportOsCislo

                    ExportOsCislo data = new ExportOsCislo();
                    data.OsCislo = os_cislo;
                    data.Cislo_pom = cislo_pom;
                    data.Tabulka = tabulka;
                    data.Stav = stav;
                    data.Podminka = podminka;
                    data.DatumZmeny = datum_zmeny;
                    data.UpresZdroje = upres_zdroje;
                    data.Polozky = new ExportOsCisloItem();
                    {
                        data.Polozky.Stare = old_hodnota;
                        data.Polozky.Nove = new_hodnota;
                        data.Polozky.Vyznam = sloupec;
                        data.Polozky.Sloupec = sloupec;
                    }

                    #endregion ExportOsCislo

                    // Vyjimky may change data and zpracovano. A return of 0 skips the row. A
                    // return of 2 sends it to RalnoRia. Any other value skips the send, and with
                    // an empty result the row is then marked with zpracovano.
                    short _return = wrap.Vyjimky(ref data, id_dbarch.Value, dbatchZpracovano, ref zpracovano);
                    if (_return == 0) continue;

                    // zápis auditního záznamu do souboru
                    MiroRix.ZapisAuditDbarch(id_dbarch.Value, data, dbatchZpracovano, "Start");

                    string dbatchOperace = "";
                    if (_return == 2)
                    {
                        RalnoRia service = new RalnoRia(id_dbarch.Value);
                        dbatchOperace = service.ZpracujZaznam(data);
                        // ProcessState.NextRecord means the service has not finished with this
                        // record. The row is left unmarked and is read again on a later run.
                        if (service.ProcessState == ProcessState.NextRecord)
                        {
                            MiroRix.InnerAudit(id_dbarch.Value, "Dosud neproběhlo dokončení zpracování záznamu.");
                            continue;
                        }
                    }
                    // The service reports success as empty or "OK". Any other text throws, which
                    // also skips the marker inserts after the loop.
                    if (string.IsNullOrEmpty(dbatchOperace) || dbatchOperace == "OK")
                    {
                        wrap.DbarchSetZprac(id_dbarch, zpracovano);
                        MiroRix.ZapisAuditDbarch(id_dbarch.Value, data, zpracovano, "End");
                    }
                    else
                        throw new Exception(" dbarch[" + id_dbarch + "] " + dbatchOperace);

                }
                #endregion // Programová část

                // Reached only when every row succeeded. Inserted markers are later than this
                // run's reader query, so they are handled in a later run.
                InsertDBArch_OKbaseNarokNaDovolenou();
            }
            catch (Exception ex)
            {
                ZapisAudit("ID: " + id_dbarch.ToString() + " | Exception | " + ex.Message + " | ");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader.Dispose();
                }

            }
        }

        /// <summary>
        /// True when the absence matching the condition has a kod listed in ciselnik with ind_abs =
        /// 3 and zpet_propl not '1' (or null). Any non-null scalar counts as a match.
        /// </summary>
        static public bool MimoevStav(string podminka)
        {
            bool retVal = false;
            // zpracovat pouze mimoévy stav
            if (AlriDor.Data.SqlPrikaz.ExecuteScalar("SELECT kod FROM absence WHERE " + podminka +
                " AND kod IN (SELECT kod FROM ciselnik WHERE ind_abs = 3) AND (zpet_propl <> '1' OR zpet_propl IS NULL)" , null) != null)
            {
                retVal = true;
            }
            return retVal;
        }


        /// <summary>
        /// Writes the status text into dbarch.zpracovano for one id. Zprac uses "1" for finished
        /// and "2" for deferred, and its query selects "2" rows again. A null id throws before any
        /// update.
        /// </summary>
        static private void DbarchSetZprac(Nullable<long> id_zaznamu, string zprac)
        {
            if (!id_zaznamu.HasValue)
                throw new Exception("Nelze provést update záznamu v dbarch, chybí identifikátor záznamu");
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
                "UPDATE dbarch SET zpracovano = '" + zprac + "' where id = " + id_zaznamu, true, null);
        }

        /// <summary>
        /// For a window containing today: a never-processed row gives Zpracovat, marked "1" if the
        /// end is open or "2" if an end exists. With an open end it gives OdebratZBufferu "1", and
        /// otherwise Ponechat. For example, a window that opened five days ago and ends in ten
        /// days, first seen, gives Zpracovat "2". Later runs give Ponechat until the end passes.
        /// Then "2" turns the change into Smazat, Zpracovat "1".
        /// </summary>
        static public short ZpracujPlatnost(Nullable<DateTime> aOd, Nullable<DateTime> aDo,
            string aZpracovano, ref ExportItemStav aZmena, out string aDbarchZprac)
        {
            short retVal = 0;
            DateTime today = DateTime.Today.Date;
            aDbarchZprac = null;

            // Null bounds count as open. A start date in the future fails this test and, further
            // down, leads to Ponechat.
            if ((aOd <= today || aOd == null) && (aDo >= today || aDo == null))
            {
                if (aZpracovano == null)
                {
                    if (aDo == null)
                        aDbarchZprac = "1";
                    else
                        aDbarchZprac = "2";
                    retVal = (short)PlatnostZpracovat.Zpracovat;
                } 
                else if (aDo == null)
                {
                    aDbarchZprac = "1";
                    retVal = (short)PlatnostZpracovat.OdebratZBufferu;
                }
                else
                {
                    retVal = (short)PlatnostZpracovat.Ponechat;
                }
            }
            else if (today > aOd || aOd == null)
            {
                if (aZpracovano == "2" || aZmena == ExportItemStav.Aktualizovat)
                {
                    aZmena = ExportItemStav.Smazat;
                    aDbarchZprac = "1";
                    retVal = (short)PlatnostZpracovat.Zpracovat;
                }
                else
                {
                    aDbarchZprac = "1";
                    retVal = (short)PlatnostZpracovat.OdebratZBufferu;
                }
            }
            else
            {
                // In both Ponechat cases aDbarchZprac stays null. Callers skip the row before
                // using it.
                retVal = (short)PlatnostZpracovat.Ponechat;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the prac_postup row matched by the condition has a timer_data
        /// entry for the same employee, relation and start date with polozka id_pracmist or
        /// prac_str. Returns false when either query finds no row. The casts throw if the
        /// prac_postup key columns are null.
        /// </summary>
        static private bool ZpracovatBudouciZmenu(string aPodminka)
        {
            bool retVal = false;

            string strSql = "SELECT os_cislo, cislo_pom, platnost_od FROM prac_postup WHERE " + aPodminka;
            IDataReader rdr = null;
            try
            {
                rdr = SqlPrikaz.ExecuteReader(strSql, null);
                if (rdr.Read())
                {
                    decimal os_cislo = (decimal)rdr["os_cislo"];
                    short cislo_pom = (short)rdr["cislo_pom"];
                    DateTime platnost_od = (DateTime)rdr["platnost_od"];

                    // The first reader is closed before the variable is reused for the second
                    // query. The finally block then disposes only the last reader.
                    rdr.Close();

                    string poleTimerSez =
                        "'id_pracmist', 'prac_str'";

                    strSql = "SELECT timer_sez.polozka, timer_data.hodnota, timer_data.plati_od, timer_data.plati_do " +
                        "FROM timer_data, timer_sez WHERE timer_data.os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(os_cislo) +
                        " AND timer_data.cislo_pom = " + AlriDor.Data.SqlPrikaz.ShortToDbString(cislo_pom) +
                        " AND timer_data.plati_od = " + AlriDor.Data.SqlPrikaz.DateTimeToString(platnost_od) +
                        " AND timer_data.id = timer_sez.id AND timer_sez.polozka IN(" + poleTimerSez + ")";

                    rdr = SqlPrikaz.ExecuteReader(strSql, null);
                    if (rdr.Read())
                    {
                        retVal = true;
                        object obj;

                        obj = GetNullOrData.GetDbString(rdr, "polozka");
                        if (obj != DBNull.Value)
                        {
                            Convert.ToString(obj).Trim();
                        }

                        obj = GetNullOrData.GetDbString(rdr, "hodnota");
                        if (obj != DBNull.Value)
                        {
                            Convert.ToString(obj).Trim();
                        }

                        obj = GetNullOrData.GetDbDateTime(rdr, "plati_od");
                        if (obj != DBNull.Value)
                        {
                            DateTime datePlatiOd = Convert.ToDateTime(obj);
                        }
                        obj = GetNullOrData.GetDbDateTime(rdr, "plati_do");
                        if (obj != DBNull.Value)
                        {
                            DateTime datePlatiDo = Convert.ToDateTime(obj);
                        }
                    }
                }
            }
            finally
            {
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Handles a prac_postup change by replaying the timer_data items (id_pracmist, prac_str)
        /// stored for the same employee, relation and start date as separate prac_pom updates
        /// through CoreZprac. The dbarch row is marked here after all items succeed. The first
        /// failure throws with the dbarch id.
        /// </summary>
        static private void Zprac_BudZmeny(ExportOsCislo aData, long aIdZaznamu, string aZpracovano)
        {
            string zpracovano = "";
            string result = "";

            ExportOsCislo data = new ExportOsCislo();
            // A fresh ExportOsCislo is always an update, so ZpracujPlatnost is called with state
            // Aktualizovat regardless of the dbarch change type.
            data.Stav = ExportItemStav.Aktualizovat;
            data.VObdobi = aData.VObdobi;

            object dateFrom;
            short r1 = 0;
            Nullable<DateTime> platnost_od = null;

            string strSql = "SELECT platnost_od FROM prac_postup WHERE " + aData.Podminka;
            dateFrom = AlriDor.Data.SqlPrikaz.ExecuteScalar(strSql, null);
            // A prac_postup row that no longer matches the condition closes the dbarch row with
            // "1" and nothing is sent.
            if (dateFrom == null || dateFrom == DBNull.Value)
            {
                r1 = (short)PlatnostZpracovat.OdebratZBufferu;
                zpracovano = "1";
            }
            else
            {
                platnost_od = Convert.ToDateTime(dateFrom);

                // An update whose platnost_od precedes v_obdobi is closed without sending.
                if (aData.Stav == ExportItemStav.Aktualizovat && platnost_od < aData.VObdobi)
                {
                    r1 = (short)PlatnostZpracovat.OdebratZBufferu;
                    zpracovano = "1";
                }
                else
                    r1 = ZpracujPlatnost(platnost_od, null, aZpracovano, ref data.Stav, out zpracovano);
            }

            
            if (r1 == (short)PlatnostZpracovat.Ponechat)
                return;
            else if (r1 == (short)PlatnostZpracovat.Zpracovat)
            {
                IDataReader rdr = null;
                
                try
                {
                    // Reruns the prac_postup query, and the timer items are replayed only when the
                    // row is still found.
                    rdr = SqlPrikaz.ExecuteReader(strSql, null);
                    if (rdr.Read())
                    {
                        rdr.Close();

                        string poleTimerSez =
                            "'id_pracmist', 'prac_str'";

                        strSql = "SELECT timer_sez.polozka, timer_data.hodnota FROM timer_data, timer_sez WHERE " +
                            "timer_data.os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(aData.OsCislo) +
                            " AND timer_data.cislo_pom = " + AlriDor.Data.SqlPrikaz.ShortToDbString(aData.Cislo_pom) +
                            " AND timer_data.plati_od = " + AlriDor.Data.SqlPrikaz.DateTimeToString(platnost_od) +
                            " AND timer_data.id = timer_sez.id AND timer_sez.polozka IN(" + poleTimerSez + ")";

                        rdr = SqlPrikaz.ExecuteReader(strSql, null);
                        while (rdr.Read())
                        {
                            object obj;
                            string polozka, hodnota;

                            obj = GetNullOrData.GetDbString(rdr, "polozka");
                            polozka = (obj == DBNull.Value) ? null : Convert.ToString(obj).Trim();

                            obj = GetNullOrData.GetDbString(rdr, "hodnota");
                            hodnota = (obj == DBNull.Value) ? null : Convert.ToString(obj).Trim();

                            if (polozka == "id_pracmist" || polozka == "prac_str")
                            {   // do buffer pridana tabulka prac_pom, jelikoz struktura jde pridat teprve pri existenci pracovniho pomeru
                                // Every timer item is sent as a prac_pom change, because the query
                                // admits only these two polozka values.
                                data.Tabulka = "prac_pom";    
                            }

                            data.OsCislo = aData.OsCislo;
                            data.Cislo_pom = aData.Cislo_pom;
                            data.Polozky = new ExportOsCisloItem();
                            // The old value comes from the current prac_pom row through
                            // ZdrojZprac.GetHodnotaFromPracPom, and the new value comes from
                            // timer_data.
                            data.Polozky.Stare = ZdrojZprac.GetHodnotaFromPracPom(data.OsCislo.Value,
                                data.Cislo_pom.Value, polozka);
                            data.Polozky.Nove = hodnota;
                            data.Polozky.Vyznam = polozka;
                            data.Polozky.Sloupec = polozka;

                            // A Start line is written for every timer item, and one End line after
                            // all succeeded. Both describe the original dbarch record aData, not
                            // the generated item.
                            ZapisAuditDbarch(aIdZaznamu, aData, zpracovano, "Start");	
                            result = CoreZprac.ZpracujZaznam(data, aIdZaznamu);
                            if (string.IsNullOrEmpty(result) || result == "OK")
                            {   // zaznam zpracovan
                            }
                            else
                                break;
                        }
                    }

                    if (string.IsNullOrEmpty(result) || result == "OK")
                    {
                        ZapisAuditDbarch(aIdZaznamu, aData, zpracovano, "End");	
                    }
                }
                finally
                {
                    if (rdr != null)
                    {
                        if (!rdr.IsClosed) rdr.Close();
                        rdr.Dispose();
                    }
                }
			}

            // Also reached for the Ponechat-free paths with no items sent. result stays empty, so
            // OdebratZBufferu, or Zpracovat with no timer rows, both just mark the row.
            if (string.IsNullOrEmpty(result) || result == "OK")
            {
                DbarchSetZprac(aIdZaznamu, zpracovano);
            }
            else
            {
                result = " dbarch[" + aIdZaznamu + "] " + result;
                throw new Exception(result);
            }
        }

        private static void Zprac_PracMistAtrib(ExportOsCislo aData, long aIdZaznamu, string aZpracovano)
        {
        }

        /// <summary>
        /// Sends every employment relation with no end date, or an end date today or later, as a
        /// Pridat to a CAClarityPPM handler, ordered by os_cislo and cislo_pom. It does not read or
        /// mark dbarch.
        /// </summary>
        static public void F_AllContracts(object sender, ExportArgs args)
        {
            Nullable<long> lIDZaznamu = -1;

            #region _init

            _init(args);

            #endregion

            // countItems comes from a separate count query and is used only in the progress text
            // "Sequence: n/total". countSequence counts successful sends.
            int countSequence = 0;
            int countItems = 0;

            ZapisAudit("Function | AllContracts | Start |");

            IDataReader reader = null;
            try
            {
                #region Programová část

                countItems = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("" +
                    "SELECT count(*) " +
                    "FROM prac_pom " +
                    "WHERE (datum_ukonc IS NULL OR datum_ukonc >= " +
                        AlriDor.Data.SqlPrikaz.DateTimeToString(DateTime.Today.Date) + ")", 0);

                reader = AlriDor.Data.SqlPrikaz.ExecuteReader("" +
                    "SELECT os_cislo, cislo_pom " +
                        "FROM prac_pom " +
                    "WHERE (datum_ukonc IS NULL OR datum_ukonc >= " + 
                    AlriDor.Data.SqlPrikaz.DateTimeToString(DateTime.Today.Date) + ") " +
                    "ORDER BY os_cislo, cislo_pom", null);

                while (reader.Read())
                {
                    Nullable<decimal> os_cislo;
                    Nullable<short> cislo_pom;
                    string tabulka;

                    #region CteniRad

                    os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
                    cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom");
                    tabulka = "prac_pom";

                    #endregion

                    #region AktivacePPM

                    ExportItemStav stav = ExportItemStav.Pridat;
                    stav = ExportItemStav.Pridat;
                    #endregion

                    #region ExportOsCislo

                    ExportOsCislo data = new ExportOsCislo();
                    data.OsCislo = os_cislo;
                    data.Cislo_pom = cislo_pom;
                    data.Tabulka = tabulka;
                    data.Stav = stav;
                    data.Podminka = "os_cislo=" + os_cislo + " and cislo_pom=" + cislo_pom;
                    data.Polozky = new ExportOsCisloItem();
                    {
                        data.Polozky.Stare = "";
                        data.Polozky.Nove = "";
                        data.Polozky.Vyznam = "";
                        data.Polozky.Sloupec = "";
                    }
                    #endregion ExportOsCislo

                    #region Zprac Data
                    ZapisAudit("Contract | Přidat | Tab: " + tabulka + " |" + data.Podminka + " | Start |");

                    // No dbarch row exists here, so every handler receives the initial id -1.
                    CAClarityPPM clarity = new CAClarityPPM(lIDZaznamu.Value);
                    {
                        string result = clarity.ZpracujZaznam(data);
                        if (string.IsNullOrEmpty(result) || result == "OK")
                        {
                            countSequence++;
                            ZapisAudit("Contract | Přidat | Tab: " + tabulka + " |" + data.Podminka + " | End | Sequence: " + countSequence.ToString() + "/" + countItems.ToString() + " |");
                        }
                        else
                        {
                            // The first failed relation throws, and the relations after it are not
                            // sent in this run.
                            result = " AllContract | " + result;
                            throw new Exception(result);
                        }
                    }
                    #endregion

                }
                #endregion // Programová část

                ZapisAudit("Function | AllContracts | End | Success | InsertedRecords: " + countSequence.ToString() + "/" + countItems.ToString() + " |");

            }
            catch (Exception ex)
            {
                Zapis(args.LogDelegate, EventLogEntryType.Error, ex.Message + " " + ex.StackTrace);
                ZapisAudit("AllContract | Exception | " + ex.Message + " | ");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader.Dispose();
                }

            }
        }

        /// <summary>
        /// Writes one line per cost centre to OKbase_strediska.log, with
        /// ZdrojZprac.CountStredInSystemizace and IsStredInSystemizace (1 or 0) shown side by side.
        /// It calls _init with null.
        /// </summary>
        static public void Test()
        {
            _init(null);

            List<string> strediska = SqlPrikaz.ExecuteScalarList<String>("SELECT str FROM stred", string.Empty, true);
            KSLogProcess log = new KSLogProcess("OKbase_strediska.log");
            foreach (string stred in strediska)
            {
                short count = ZdrojZprac.CountStredInSystemizace(stred, true);
                int result = ZdrojZprac.IsStredInSystemizace(stred) ? 1 : 0;
                log.WriteLine($"Středisko: {stred}, {count}|{result}");
            }

        }
        /// <summary>
        /// Insert zaznamu do tabulky dbarch, ktery oznacuje skutecny den transferu narokku na dovolenou
        /// </summary>
        static private void InsertDBArch_OKbaseNarokNaDovolenou()
        {
            // Runs only when the transfer flag is on and the day list is non-empty. For each
            // listed day of the current month that has already been reached, it inserts one dbarch
            // marker row (I, table dbarch, condition "datum=<date>", source
            // OKbase_NarokNaDovolenou) unless one exists. For example, "1,15" on the 20th inserts
            // up to two rows, while on the 10th only day 1 is inserted.
            DateTime today = DateTime.Today.Date;
            if (!_narokNaDovTransfer)
                return;

            if (string.IsNullOrEmpty(_narokNaDovSynchro))
                return;

            string[] days = _narokNaDovSynchro.Split(',');
            foreach (string str in days)
            {
                // Each entry must be a whole number that is a valid day in the current month.
                // Otherwise Convert.ToInt16 or the DateTime constructor throws.
                short den = Convert.ToInt16(str.Trim());
                DateTime datetime = new DateTime(today.Year, today.Month, den);
                string strDatetime = SqlPrikaz.DateTimeToString(datetime);
                // The existence check matches the exact condition text and source, so reruns on
                // the same or later days do not insert duplicates.
                if (today >= datetime && SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM dbarch WHERE podminka = 'datum=" + 
                    strDatetime.Replace("\'","''") + "' AND upres_zdroje = 'OKbase_NarokNaDovolenou'", (short)0) == 0)
                {
                    DBArch.Insert("I", "dbarch", "datum=" + strDatetime, "OKbase_NarokNaDovolenou", "BelnoTro");
                }
            }
        }

        #endregion

    }
}
