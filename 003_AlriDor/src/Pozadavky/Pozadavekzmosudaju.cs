/*
 * Loads a request to change an employee's personal data as one DataTable row. The row pairs the
 * values before the change with the requested values. Retrieve reads the request's header, body
 * and process rows by id, then pulls the stored old and new field values through workfl_hodnoty
 * and turns codes into names with the code-list classes. When no non-archived stored row is found,
 * Retrieve calls AktualnePlatne instead, which reads the current record of the user or represented
 * employee into a Hashtable keyed by Retrieve's column names. In both cases the request flags are
 * then added to that same row. The overridden members change the viewing right, prepend an action
 * and add a visibility entry, and three static flags share one customer check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using System.ComponentModel;
using AlriDor.Funkce;
using AlriDor.Prava;
using AlriDor.Extensions;
using AlriDor.Ciselniky;


namespace AlriDor.Pozadavky
{


    [DataObject(true)]
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Creates an instance without loading any request; Retrieve takes the request id as its
        /// argument instead.
        /// </summary>
        public Pozadavekzmosudaju()
        {

        }

        /// <summary>
        /// Forwards the request id to the base constructor unchanged.
        /// </summary>
        public Pozadavekzmosudaju(int id_poz)
            : base(id_poz)
        {

        }

        /// <summary>
        /// Returns the viewing right id: the fixed value below when the sensitive-requests flag is
        /// on, otherwise whatever the base class computes.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                // pokud je právo "čitlivé požadavky" ON získá za všech okolností automaticky 333 ID práva, jako by požadavek provedl zaměstnanec žádosti
                if (PravaAkce.PravaNaCitlivePozadavky)
                {
                    return 333;
                }

                return base.IdPravaProhlizeni;

            }
        }

        /// <summary>
        /// Builds a new list on every get, so a caller that changes the returned list does not
        /// affect later reads.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce[] akce = new Str_workfl_akce[]
                {
                new Str_workfl_akce()
                {
                    // The single custom action is an executable action named "zapsat"; it is
                    // placed before the inherited ones.
                    Typ = Workfl_akce_typy.exe
                   ,Akce="zapsat"
                }
                };

                var akceCustom = akce.ToList<Str_workfl_akce>();
                // AddRange keeps the base order after the custom action, and an identical action
                // coming from the base would not be filtered out.
                akceCustom.AddRange(base.PropertiesAkce);

                return akceCustom;
            }
        }

        /// <summary>
        /// zobrazuje se jen u konkrétního zákazníka
        /// </summary>
        public static bool ShowOstatni
        {
            get
            {
                // Compares the current customer against one fixed customer code.
                return Zakaznik.IsCurrent("ALSARENBANK");
            }
        }

        /// <summary>
        /// zobrazuje se jen u konkrétního zákazníka
        /// </summary>
        public static bool ShowPraceVZahranici
        {
            get
            {
                // Same check and same code as ShowOstatni and ShowDuchody, so the three flags are
                // always true or false together and cannot be switched separately.
                return Zakaznik.IsCurrent("ALSARENBANK");
            }
        }

        /// <summary>
        /// zobrazuje se jen u konkrétního zákazníka
        /// </summary>
        public static bool ShowDuchody
        {
            get
            {
                return Zakaznik.IsCurrent("ALSARENBANK");
            }
        }

        /// <summary>
        /// Lets the base fill the passed table first, then appends one row declaring that the
        /// PrubehZamestnani item has a Visible property with values true/false. The same table
        /// object is returned, so the appended row comes after the base rows and the base's return
        /// value is not needed.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            base.PropertiesUNFillImplicit(table);

            DataRow polozka = table.Rows.Add();
            polozka["polozka"] = "PrubehZamestnani";
            polozka["vlastnost"] = "Visible";
            polozka["hodnoty"] = "true/false";

            return table;
        }


        /// <summary>
        /// načte údaje požadavku na změnu osobních údajů
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {

            // ws is bound to the requested id and later turns the stored state text and phase
            // number into the displayed state.
            WorkflowStavy ws = new WorkflowStavy(id_pozadavku, false);
            // The code-list objects turn stored codes into readable names. cisZdravPojisteni is
            // used only in the fallback path; the stored-request path calls static CisZdravPoj
            // methods instead.
            CisStatniPrisl statniPrislusnost = new CisStatniPrisl();
            CisNarodnosti cisNarodnosti = new CisNarodnosti();
            CisZdravPoj cisZdravPojisteni = new CisZdravPoj();

            // oscislo is captured before the query and identifies whose current data fill the row
            // when no stored request is read. obdobi is replaced later when a stored row exists.
            decimal oscislo = Globals.OsCisloAktUserNeboZastupovany;
            DateTime obdobi = Globals.AktObdobi;



            // Stays empty when the query reads no row; otherwise it holds the trimmed state text
            // from reader column 7.
            string fazeText = "";

            // Unsuffixed columns hold values before the change and _new columns hold the requested
            // values. The *_cely and *_text columns hold names derived from codes. Retrieve always
            // returns exactly one row in this schema.
            DataTable table = new DataTable();
            table.Columns.Add("id_poz", typeof(Int32));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("typ", typeof(string));
            table.Columns.Add("agenda", typeof(string));
            table.Columns.Add("verze", typeof(string));

            table.Columns.Add("prijmeni", typeof(string));             //  old
            table.Columns.Add("jmeno", typeof(string));
            table.Columns.Add("titul", typeof(string));
            table.Columns.Add("titul_za", typeof(string));
            table.Columns.Add("rodne_jmeno", typeof(string));
            table.Columns.Add("misto_narozeni", typeof(string));
            table.Columns.Add("rodin_stav", typeof(string));
            table.Columns.Add("rodin_stav_cely", typeof(string));
            table.Columns.Add("narodnost", typeof(string));
            table.Columns.Add("st_prisl", typeof(string));
            table.Columns.Add("st_prisl_cely", typeof(string));
            table.Columns.Add("cislo_op", typeof(string));
            table.Columns.Add("cislo_op_platnost", typeof(DateTime));
            table.Columns.Add("cislo_pasu", typeof(string));
            table.Columns.Add("cislo_pasu_platnost", typeof(DateTime));
            table.Columns.Add("pas_vydal", typeof(string));
            table.Columns.Add("tr_ulice", typeof(string));
            table.Columns.Add("tr_cislo", typeof(string));
            table.Columns.Add("misto_trv", typeof(string));
            table.Columns.Add("psc_trv", typeof(string));
            table.Columns.Add("posta_trv", typeof(string));
            table.Columns.Add("stat_adr", typeof(string));
            table.Columns.Add("stat_adr_text", typeof(string));
            table.Columns.Add("pr_ulice", typeof(string));
            table.Columns.Add("pr_cislo", typeof(string));
            table.Columns.Add("misto_prech", typeof(string));
            table.Columns.Add("psc_prech", typeof(string));
            table.Columns.Add("posta_prech", typeof(string));
            table.Columns.Add("prech_stat_adr", typeof(string));
            table.Columns.Add("prech_stat_adr_text", typeof(string));
            table.Columns.Add("prijmeni_new", typeof(string));
            table.Columns.Add("jmeno_new", typeof(string));
            table.Columns.Add("titul_new", typeof(string));
            table.Columns.Add("titul_za_new", typeof(string));
            table.Columns.Add("rodne_jmeno_new", typeof(string));
            table.Columns.Add("misto_narozeni_new", typeof(string));
            table.Columns.Add("rodin_stav_new", typeof(string));
            table.Columns.Add("rodin_stav_new_cely", typeof(string));
            table.Columns.Add("narodnost_new", typeof(string));
            table.Columns.Add("st_prisl_new", typeof(string));
            table.Columns.Add("st_prisl_new_cely", typeof(string));
            table.Columns.Add("cislo_op_new", typeof(string));
            table.Columns.Add("cislo_op_platnost_new", typeof(DateTime));
            table.Columns.Add("cislo_pasu_new", typeof(string));
            table.Columns.Add("cislo_pasu_platnost_new", typeof(DateTime));
            table.Columns.Add("pas_vydal_new", typeof(string));
            table.Columns.Add("tr_ulice_new", typeof(string));
            table.Columns.Add("tr_cislo_new", typeof(string));
            table.Columns.Add("misto_trv_new", typeof(string));
            table.Columns.Add("psc_trv_new", typeof(string));
            table.Columns.Add("posta_trv_new", typeof(string));
            table.Columns.Add("stat_adr_new", typeof(string));
            table.Columns.Add("stat_adr_new_text", typeof(string));
            table.Columns.Add("pr_ulice_new", typeof(string));
            table.Columns.Add("pr_cislo_new", typeof(string));
            table.Columns.Add("misto_prech_new", typeof(string));
            table.Columns.Add("psc_prech_new", typeof(string));
            table.Columns.Add("posta_prech_new", typeof(string));
            table.Columns.Add("prech_stat_adr_new", typeof(string));
            table.Columns.Add("prech_stat_adr_new_text", typeof(string));
            table.Columns.Add("cislo_platby", typeof(string));
            table.Columns.Add("cislo_banky", typeof(string));
            table.Columns.Add("swift", typeof(string));
            table.Columns.Add("iban", typeof(string));
            table.Columns.Add("cislo_platby_new", typeof(string));
            table.Columns.Add("cislo_banky_new", typeof(string));
            table.Columns.Add("swift_new", typeof(string));
            table.Columns.Add("iban_new", typeof(string));
            table.Columns.Add("duvod", typeof(string));

            // Workflow status columns, filled only when a stored request row is read.
            table.Columns.Add("faze", typeof(int));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("vyriz_uzivatel", typeof(string));
            table.Columns.Add("vyriz_datum", typeof(DateTime));
            table.Columns.Add("datum", typeof(DateTime));           // datum zápisu do kalendáře
            table.Columns.Add("obdobi", typeof(DateTime));          // obdobi zaměstnance v době podání požadavku
            table.Columns.Add("prace_v_zahranici", typeof(bool));
            table.Columns.Add("prace_v_zahranici_poj", typeof(bool));
            table.Columns.Add("srazky", typeof(bool));
            table.Columns.Add("soudni_rizeni", typeof(bool));
            table.Columns.Add("trestni_rizeni", typeof(bool));
            table.Columns.Add("soud_duvod", typeof(string));
            table.Columns.Add("srazka_kym", typeof(string));
            table.Columns.Add("srazka_c_jednaci", typeof(string));
            table.Columns.Add("srazka_ze_dne", typeof(DateTime));
            table.Columns.Add("srazka_vyse", typeof(decimal));
            table.Columns.Add("rodina_v_bankach", typeof(string));

            // The health-insurance columns break the _new pattern. zdrav_poj holds the old code
            // and zdrav_poj_new the requested one. zdrav_poj_od is the new start date and
            // zdrav_poj_od_old the previous one.
            table.Columns.Add("zdrav_poj", typeof(int));
            table.Columns.Add("zdrav_poj_cely", typeof(string));
            table.Columns.Add("zdrav_poj_od", typeof(DateTime));
            table.Columns.Add("min_zdrav_poj_old", typeof(int));
            table.Columns.Add("min_zdrav_poj_old_cely", typeof(string));
            table.Columns.Add("zdrav_poj_old", typeof(int));
            table.Columns.Add("zdrav_poj_old_cely", typeof(string));
            table.Columns.Add("zdrav_poj_od_old", typeof(DateTime));
            table.Columns.Add("zdrav_poj_new", typeof(int));
            table.Columns.Add("zdrav_poj_cely_new", typeof(string));
            table.Columns.Add("zdrav_poj_od_new", typeof(DateTime));
            table.Columns.Add("pr_ulice_prazdny", typeof(bool));
            table.Columns.Add("pr_misto_prazdny", typeof(bool));
            table.Columns.Add("pr_posta_prazdny", typeof(bool));

            // Joins the request header, its body row A, its process row and the employee record.
            // Body and process rows with archiv = 'a' are excluded, so a request whose rows are
            // all archived reads nothing and goes to the fallback below. The select order fixes
            // the reader indexes: 0 id_poz, 1 os_cislo, 5 A.datum, 6 duvod, 7 stav, 8 process
            // datum, 9 zapsal, 10 vyridit_do, 11 faze, 12 obdobi.
            string sl = "select workfl_hl.id_poz," +
                        "workfl_hl.os_cislo," +
                        "typ," +
                        "workfl_hl.agenda," +
                        "verze, " +
                        "A.datum,"+
                        "A.duvod, " +
                        "workfl_proc.stav," + 
                        "workfl_proc.datum," +
                        "workfl_proc.zapsal," +
                        "vyridit_do, " +
                        "faze, " +
                        "A.obdobi," +
                        "workfl_proc.sys_stav, " +
                        "A.id " +
                        "from workfl_hl, workfl_body A, workfl_proc,pracovnici B " +
                        " where (A.archiv<>'a' OR A.archiv IS NULL) and workfl_hl.id_poz=A.id_poz " +
                        " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' " +
                        "OR workfl_proc.archiv IS NULL) and " +
                        "workfl_hl.id_poz=@id_pozadavku and " +
                        "workfl_hl.os_cislo=B.os_cislo ";


            // Declared outside try so that finally can close the reader even when ExecuteReader or
            // a later lookup throws.
            IDataReader rdr = null;
            try
            {
                AlriDor.Data.ParametryPrikazu prms = new AlriDor.Data.ParametryPrikazu();
                // The request id goes in as the named parameter @id_pozadavku, which the SQL text
                // refers to.
                prms.Add(new AlriDor.Data.VelmeZoInt32("id_pozadavku", id_pozadavku));

                rdr = AlriDor.Data.SqlPrikaz.ExecuteReader(sl, prms);
                // Only the first joined row is used. If several non-archived body or process rows
                // match, the rest are ignored.
                if (rdr.Read())
                {
                    decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(rdr, 1, decimal.Zero);      // osobni číslo NE ZÁSTUPCE   

                    DataRow row = table.Rows.Add();
                    // Reader column 7 is the process state text. It is trimmed here and passed to
                    // GetStavText together with the phase number further down.
                    fazeText = AlriDor.Data.GetNullOrData.GetString(rdr, 7, "").Trim();

                    row["id_poz"] = AlriDor.Data.GetNullOrData.GetDbInt32(rdr, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = AlriDor.Data.GetNullOrData.GetDbString(rdr, 2);
                    row["agenda"] = AlriDor.Data.GetNullOrData.GetDbString(rdr, 3);
                    row["verze"] = AlriDor.Data.GetNullOrData.GetDbInt32(rdr, 4);


                    // ze workfl_hodnoty
                    row["prijmeni_new"] = workfl_hodnoty.GetString(id_pozadavku, "prijmeni_new");
                    row["jmeno_new"] = workfl_hodnoty.GetString(id_pozadavku, "jmeno_new");
                    row["titul_new"] = workfl_hodnoty.GetString(id_pozadavku, "titul_new");
                    row["titul_za_new"] = workfl_hodnoty.GetString(id_pozadavku, "titul_za_new");
                    row["rodne_jmeno_new"] = workfl_hodnoty.GetString(id_pozadavku, "rodne_jmeno_new");
                    row["misto_narozeni_new"] = workfl_hodnoty.GetString(id_pozadavku, "misto_narozeni_new");

                    // Each stored code is written raw and also as a name. The old-value block
                    // further down does the same with the _old keys.
                    string rodStavNew = workfl_hodnoty.GetString(id_pozadavku, "rodin_stav_new");
                    row["rodin_stav_new"] = rodStavNew;
                    row["rodin_stav_new_cely"] = CisRodinnyStav.Nazev(rodStavNew);
                    string statPrislNew = workfl_hodnoty.GetString(id_pozadavku, "st_prisl_new");
                    row["st_prisl_new"] = statPrislNew;
                    row["st_prisl_new_cely"] = statniPrislusnost.Nazev(statPrislNew);

                    row["cislo_op_new"] = workfl_hodnoty.GetString(id_pozadavku, "cislo_op_new");
                    // A validity date is copied only when one is stored; otherwise the DateTime
                    // column stays DBNull instead of receiving a null.
                    DateTime? dNew = workfl_hodnoty.GetDateTimeN(id_pozadavku, "cislo_op_platnost_new");
                    if (dNew != null) row["cislo_op_platnost_new"] = dNew;
                    row["cislo_pasu_new"] = workfl_hodnoty.GetString(id_pozadavku, "cislo_pasu_new");
                    dNew = workfl_hodnoty.GetDateTimeN(id_pozadavku, "cislo_pasu_platnost_new");
                    if (dNew != null) row["cislo_pasu_platnost_new"] = dNew;
                    row["pas_vydal_new"] = workfl_hodnoty.GetString(id_pozadavku, "pas_vydal_new");
                    row["tr_ulice_new"] = workfl_hodnoty.GetString(id_pozadavku, "tr_ulice_new");
                    row["tr_cislo_new"] = workfl_hodnoty.GetString(id_pozadavku, "tr_cislo_new");
                    row["misto_trv_new"] = workfl_hodnoty.GetString(id_pozadavku, "misto_trv_new");
                    row["psc_trv_new"] = workfl_hodnoty.GetString(id_pozadavku, "psc_trv_new");
                    row["posta_trv_new"] = workfl_hodnoty.GetString(id_pozadavku, "posta_trv_new");

                    // Written only when non-empty. The text column joins the trimmed code with the
                    // country name: a stored "DE" becomes "DE - " followed by whatever
                    // ConvertISO2toNazev returns.
                    string stAdresa = workfl_hodnoty.GetString(id_pozadavku, "stat_adr_new");
                    if (!string.IsNullOrEmpty(stAdresa))
                    {
                        row["stat_adr_new"] = stAdresa.SafeTrim();
                        row["stat_adr_new_text"] = stAdresa.SafeTrim() + " - " + CisStatniPrisl.ConvertISO2toNazev(stAdresa).SafeTrim();
                    }

                    row["pr_ulice_new"] = workfl_hodnoty.GetString(id_pozadavku, "pr_ulice_new");
                    row["pr_cislo_new"] = workfl_hodnoty.GetString(id_pozadavku, "pr_cislo_new");
                    row["misto_prech_new"] = workfl_hodnoty.GetString(id_pozadavku, "misto_prech_new");
                    row["psc_prech_new"] = workfl_hodnoty.GetString(id_pozadavku, "psc_prech_new");
                    row["posta_prech_new"] = workfl_hodnoty.GetString(id_pozadavku, "posta_prech_new");

                    // The variable is reused for the contact-address country code, with the same
                    // non-empty rule and format.
                    stAdresa = workfl_hodnoty.GetString(id_pozadavku, "prech_stat_adr_new");
                    if (!string.IsNullOrEmpty(stAdresa))
                    {
                        row["prech_stat_adr_new"] = stAdresa.SafeTrim();
                        row["prech_stat_adr_new_text"] = stAdresa.SafeTrim() + " - " + CisStatniPrisl.ConvertISO2toNazev(stAdresa).SafeTrim();
                    }


                    // z workfl_body
                    row["datum"] = AlriDor.Data.GetNullOrData.GetDbDateTime(rdr, 5);
                    // A NULL reason becomes an empty string.
                    row["duvod"] = AlriDor.Data.GetNullOrData.GetString(rdr, 6, "").Trim();
                    row["vyriz_datum"] = AlriDor.Data.GetNullOrData.GetDbDateTime(rdr, 8);



                    // ZMĚNY
                    row["vyriz_uzivatel"] = AlriDor.Funkce.Pracovnik.PrijmeniJmeno((AlriDor.Data.GetNullOrData.GetDecimal(rdr, 9)).Value);
                    // Overwrites the value set from column 8 above, so the row ends up holding
                    // vyridit_do rather than the process date.
                    row["vyriz_datum"] = AlriDor.Data.GetNullOrData.GetDbDateTime(rdr, 10);

                    // The phase defaults to 0 when NULL. GetStavText combines it with the trimmed
                    // state text to produce the displayed state.
                    int fazeFin = AlriDor.Data.GetNullOrData.GetInt32(rdr, 11, 0);
                    row["faze"] = fazeFin;
                    row["stav"] = ws.GetStavText(fazeText, fazeFin);


                    // Old values are read from the _old keys stored with the request, not reread
                    // from pracovnici, so later edits to the employee record do not change them.
                    row["prijmeni"] = workfl_hodnoty.GetString(id_pozadavku, "prijmeni_old");
                    row["jmeno"] = workfl_hodnoty.GetString(id_pozadavku, "jmeno_old");
                    row["titul"] = workfl_hodnoty.GetString(id_pozadavku, "titul_old");
                    row["titul_za"] = workfl_hodnoty.GetString(id_pozadavku, "titul_za_old");
                    row["rodne_jmeno"] = workfl_hodnoty.GetString(id_pozadavku, "rodne_jmeno_old");
                    row["misto_narozeni"] = workfl_hodnoty.GetString(id_pozadavku, "misto_narozeni_old");

                    string rodin_stav = workfl_hodnoty.GetString(id_pozadavku, "rodin_stav_old");
                    row["rodin_stav"] = rodin_stav;
                    row["rodin_stav_cely"] = CisRodinnyStav.Nazev(rodin_stav);

                    string st_prisl = workfl_hodnoty.GetString(id_pozadavku, "st_prisl_old");
                    row["st_prisl"] = st_prisl;
                    row["st_prisl_cely"] = statniPrislusnost.Nazev(st_prisl);
                    row["cislo_op"] = workfl_hodnoty.GetString(id_pozadavku, "cislo_op_old");
                    DateTime? d = workfl_hodnoty.GetDateTimeN(id_pozadavku, "cislo_op_platnost_old");
                    if (d != null) row["cislo_op_platnost"] = d;
                    row["cislo_pasu"] = workfl_hodnoty.GetString(id_pozadavku, "cislo_pasu_old");
                    d = workfl_hodnoty.GetDateTimeN(id_pozadavku, "cislo_pasu_platnost_old");
                    if (d != null) row["cislo_pasu_platnost"] = d;
                    row["pas_vydal"] = workfl_hodnoty.GetString(id_pozadavku, "pas_vydal_old");
                    row["tr_ulice"] = workfl_hodnoty.GetString(id_pozadavku, "tr_ulice_old");
                    row["tr_cislo"] = workfl_hodnoty.GetString(id_pozadavku, "tr_cislo_old");
                    row["misto_trv"] = workfl_hodnoty.GetString(id_pozadavku, "misto_trv_old");
                    row["psc_trv"] = workfl_hodnoty.GetString(id_pozadavku, "psc_trv_old");
                    row["posta_trv"] = workfl_hodnoty.GetString(id_pozadavku, "posta_trv_old");

                    // Unlike the _new block, the old country code is stored untrimmed and the
                    // looked-up name is not trimmed.
                    stAdresa = workfl_hodnoty.GetString(id_pozadavku, "stat_adr_old");
                    if (!string.IsNullOrEmpty(stAdresa))
                    {
                        row["stat_adr"] = stAdresa;
                        row["stat_adr_text"] = stAdresa.SafeTrim() + " - " + CisStatniPrisl.ConvertISO2toNazev(stAdresa);
                    }

                    row["pr_ulice"] = workfl_hodnoty.GetString(id_pozadavku, "pr_ulice_old");
                    row["pr_cislo"] = workfl_hodnoty.GetString(id_pozadavku, "pr_cislo_old");
                    row["misto_prech"] = workfl_hodnoty.GetString(id_pozadavku, "misto_prech_old");
                    row["psc_prech"] = workfl_hodnoty.GetString(id_pozadavku, "psc_prech_old");
                    row["posta_prech"] = workfl_hodnoty.GetString(id_pozadavku, "posta_prech_old");

                    stAdresa = workfl_hodnoty.GetString(id_pozadavku, "prech_stat_adr_old");
                    if (!string.IsNullOrEmpty(stAdresa))
                    {
                        row["prech_stat_adr"] = stAdresa;
                        row["prech_stat_adr_text"] = stAdresa.SafeTrim() + " - " + CisStatniPrisl.ConvertISO2toNazev(stAdresa);
                    }


                    // změna zdravotního pojištění
                    string zdravPoj = workfl_hodnoty.GetString(id_pozadavku, "zdrav_poj_old");
                    // Insurance codes are stored as text. Convert.ToInt32 throws FormatException
                    // if a non-empty value is not an integer.
                    if (!string.IsNullOrEmpty(zdravPoj))
                    {
                        row["zdrav_poj"] = Convert.ToInt32(zdravPoj);
                        row["zdrav_poj_cely"] = CisZdravPoj.CelyNazev(Convert.ToInt32(zdravPoj));
                    }
                    row["zdrav_poj_od_old"] = workfl_hodnoty.GetDbDateTime(id_pozadavku, "zdrav_poj_od_old");                    // puvodni zdrav poj od
                    row["zdrav_poj_od"] = workfl_hodnoty.GetDbDateTime(id_pozadavku, "zdrav_poj_od");                    // nove zdrav poj od

                    zdravPoj = workfl_hodnoty.GetString(id_pozadavku, "min_zdrav_poj_old");
                    if (!string.IsNullOrEmpty(zdravPoj))
                    {
                        row["min_zdrav_poj_old"] = Convert.ToInt32(zdravPoj);
                        row["min_zdrav_poj_old_cely"] = CisZdravPoj.CelyNazev(Convert.ToInt32(zdravPoj));
                    }


                    zdravPoj = workfl_hodnoty.GetString(id_pozadavku, "zdrav_poj");                 // nově
                    if (!string.IsNullOrEmpty(zdravPoj))
                    {
                        // The key zdrav_poj, with no suffix, holds the requested code and lands in
                        // the zdrav_poj_new columns, not in zdrav_poj.
                        row["zdrav_poj_new"] = Convert.ToInt32(zdravPoj);
                        row["zdrav_poj_cely_new"] = CisZdravPoj.CelyNazev(Convert.ToInt32(zdravPoj));
                    }
                    bool pozUznano = AlriDor.Data.GetNullOrData.GetString(rdr, 13, "").Trim() == "a";
                    int status = AlriDor.Data.GetNullOrData.GetInt32(rdr, 14, 0);

                    // A NULL period becomes default(DateTime) rather than DBNull and replaces the
                    // value taken earlier from Globals.AktObdobi.
                    obdobi = AlriDor.Data.GetNullOrData.GetDateTime(rdr, 12, new DateTime());
                    row["obdobi"] = obdobi;
                }
            }
            finally
            {
                // Runs on success and on exceptions: closes the reader if still open, then
                // disposes it.
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr.Dispose();
                }
            }


            // pokud je požadavek v první fázi, vyplní se aktuální platné údaje zaměstnance
            if (table.Rows.Count == 0)
            {
                // Reached only when the query read no row. The row carries oscislo, not data tied
                // to id_pozadavku, and its id_poz, typ and workflow columns stay DBNull.
                DataRow row = table.Rows.Add();
                row["os_cislo"] = oscislo;

                Hashtable htPlatne = new Hashtable();
                // AktualnePlatne assigns a new Hashtable through ref, so the instance created just
                // above is discarded.
                AktualnePlatne(oscislo, ref htPlatne);

                // Each key is written to the column of the same name, so every key AktualnePlatne
                // adds must exist in the schema or the indexer throws. Hashtable order does not
                // matter, because each key touches only its own column and its derived name
                // column.
                foreach (DictionaryEntry item in htPlatne)
                {
                    row[item.Key.ToString()] = item.Value;

                    // cely nazev
                    if (item.Key.ToString() == "rodin_stav" && item.Value != null)
                    {
                        // The fallback uses CelyNazev for these names, while the stored-request
                        // path uses Nazev for marital status and citizenship.
                        row["rodin_stav_cely"] = CisRodinnyStav.CelyNazev(item.Value.ToString());
                    }
                    else if (item.Key.ToString() == "st_prisl" && item.Value != null)
                    {
                        row["st_prisl_cely"] = statniPrislusnost.CelyNazev(item.Value.ToString());
                    }
                    else if (item.Key.ToString() == "zdrav_poj" && item.Value != null)
                    {
                        // Here the instance CelyNazev is called with the code as a string, whereas
                        // the stored path calls the static one with an int.
                        row["zdrav_poj_cely"] = cisZdravPojisteni.CelyNazev(item.Value.ToString());
                    }
                    else if (item.Key.ToString() == "min_zdrav_poj_old" && item.Value != null)
                    {
                        row["min_zdrav_poj_old_cely"] = cisZdravPojisteni.CelyNazev(item.Value.ToString());
                    }
                    else if (item.Key.ToString() == "stat_adr" && item.Value != null)
                    {
                        // The country values from AktualnePlatne are never null, so an empty code
                        // still passes this check and gives text that starts with " - ".
                        row["stat_adr_text"] = item.Value.ToString() + " - " + CisStatniPrisl.ConvertISO2toNazev(item.Value.ToString());
                    }
                    else if (item.Key.ToString() == "prech_stat_adr" && item.Value != null)
                    {
                        row["prech_stat_adr_text"] = item.Value.ToString() + " - " + CisStatniPrisl.ConvertISO2toNazev(item.Value.ToString());
                    }

                }

            }



            // Info na první fazi
            DataRow dr = table.Rows[0];

            // požadavek
            string temp = workfl_hodnoty.GetString(id_pozadavku, "prace_v_zahranici");
            // Runs after both paths; Rows[0] exists because either the reader or the fallback
            // added a row. The flags are read by id_pozadavku even in the fallback. Only the
            // stored value "a" gives true; any other value, including a missing one, gives false.
            dr["prace_v_zahranici"] = temp == "a" ? true : false;

            temp = workfl_hodnoty.GetString(id_pozadavku, "prace_v_zahranici_p");
            // The stored key is prace_v_zahranici_p, while the column is prace_v_zahranici_poj.
            dr["prace_v_zahranici_poj"] = temp == "a" ? true : false;

            string soudniRozhodnuti = workfl_hodnoty.GetString(id_pozadavku, "soudni_rizeni");
            dr["soudni_rizeni"] = soudniRozhodnuti == "a" ? true : false;            
            

            string trestni = workfl_hodnoty.GetString(id_pozadavku, "trestni_rizeni");
            dr["trestni_rizeni"] = trestni == "a" ? true : false;
            
            string srazky = workfl_hodnoty.GetString(id_pozadavku, "srazky");
            dr["srazky"] = srazky == "a" ? true : false;
            dr["soud_duvod"] = workfl_hodnoty.GetString(id_pozadavku, "soud_duvod");  
            dr["srazka_kym"] = workfl_hodnoty.GetString(id_pozadavku, "srazka_kym");
        
            // Written only when later than DateTime.MinValue, so a date equal to the default value
            // leaves srazka_ze_dne DBNull.
            DateTime date = workfl_hodnoty.GetDateTime(id_pozadavku, "srazka_ze_dne");
            if (date > new DateTime())
            {
                dr["srazka_ze_dne"] = date;
            }
            
            dr["srazka_c_jednaci"] = workfl_hodnoty.GetString(id_pozadavku, "srazka_c_jednaci");
           
            decimal vyse = workfl_hodnoty.GetDecimal(id_pozadavku, "srazka_vyse");
            // A zero amount is treated as absent and leaves srazka_vyse DBNull, so a stored zero
            // looks the same as no value.
            if (vyse != decimal.Zero)
            {
                dr["srazka_vyse"] = vyse;
            }

            dr["rodina_v_bankach"] = workfl_hodnoty.GetString(id_pozadavku, "rodina_v_bankach");



            // The table holds one row: either the stored request with its old and new values, or
            // the current employee data, plus the request flags in both cases.
            return table;
        }


        /// <summary>
        /// načte plně údaje pro osobní číslo (implicitní)
        /// </summary>
        public static void AktualnePlatne(decimal os_cislo, ref Hashtable ht)
        {
            // Fills ht with one employee's current personal data, keyed by the column names that
            // Retrieve uses so the entries can be copied straight into its row.
            CisStatniPrisl statniPrislusnost = new CisStatniPrisl();
            string sl;
            IDataReader rdr = null;
            // Any hashtable passed in is replaced; the caller receives this new instance through
            // ref.
            ht = new Hashtable();

            // os_cislo is embedded in the SQL text via SqlPrikaz.ValueToString. The select order
            // fixes the indexes below: 0-20 names and addresses, 21-23 insurance, 24-25 document
            // validity, 26-28 country codes and passport issuer.
            sl = "select  A.prijmeni,A.jmeno,A.titul, A.titul_za,A.rodne_jmeno, A.misto_narozeni, A.rodin_stav,A.narodnost, A.st_prisl," +
                "A.cislo_op, A.cislo_pasu, A.tr_ulice,A.tr_cislo, A.misto_trv,A.psc_trv,A.posta_trv," +
                "A.pr_ulice,A.pr_cislo,A.misto_prech,A.psc_prech,A.posta_prech, " +
                "A.zdrav_poj, A.zdrav_poj_od, A.min_zdrav_poj, " +
                " A.op_plat, A.pas_plat, A.stat_adr, A.prech_stat_adr, A.vydavatel_pasu " +            
                " from pracovnici A where os_cislo=" + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo);


            // The using block disposes the reader even if an Add throws; the explicit Close below
            // is reached only after the loop ends normally.
            using (rdr = AlriDor.Data.SqlPrikaz.ExecuteReader(sl, (AlriDor.Data.ParametryPrikazu)null))
            {
                // os_cislo must match at most one row: a second row would call Hashtable.Add with
                // keys already present and throw ArgumentException. With no row the table stays
                // empty, and Retrieve's fallback row then holds only os_cislo.
                while (rdr.Read())
                {
                    // Text fields are always added, with string.Empty for NULL, so these keys
                    // exist whenever a row is found.
                    ht.Add("prijmeni", AlriDor.Data.GetNullOrData.GetString(rdr, 0, string.Empty, true));
                    ht.Add("jmeno", AlriDor.Data.GetNullOrData.GetString(rdr, 1, string.Empty, true));
                    ht.Add("titul", AlriDor.Data.GetNullOrData.GetString(rdr, 2, string.Empty, true));
                    ht.Add("titul_za", AlriDor.Data.GetNullOrData.GetString(rdr, 3, string.Empty, true));
                    ht.Add("rodne_jmeno", AlriDor.Data.GetNullOrData.GetString(rdr, 4, string.Empty, true));
                    ht.Add("misto_narozeni", AlriDor.Data.GetNullOrData.GetString(rdr, 5, string.Empty, true));

                    ht.Add("rodin_stav", AlriDor.Data.GetNullOrData.GetString(rdr, 6, string.Empty, true));
                    string statniPrislusnostS = AlriDor.Data.GetNullOrData.GetString(rdr, 8, string.Empty, true);
                    ht.Add("st_prisl", statniPrislusnostS);

                    ht.Add("cislo_op", AlriDor.Data.GetNullOrData.GetString(rdr, 9, string.Empty, true));
                    DateTime? date = AlriDor.Data.GetNullOrData.GetDateTime(rdr, 24);
                    // Validity dates are optional keys, added only when not NULL. They are stored
                    // as strings from F_DateTime.DateTimeToString10, under the Retrieve column
                    // names cislo_op_platnost and cislo_pasu_platnost.
                    if (date != null) ht.Add("cislo_op_platnost", F_DateTime.DateTimeToString10(date.Value));
                    ht.Add("cislo_pasu", AlriDor.Data.GetNullOrData.GetString(rdr, 10, string.Empty, true));
                    date = AlriDor.Data.GetNullOrData.GetDateTime(rdr, 25);
                    if (date != null) ht.Add("cislo_pasu_platnost", F_DateTime.DateTimeToString10(date.Value));
                    ht.Add("tr_ulice", AlriDor.Data.GetNullOrData.GetString(rdr, 11, string.Empty, true));
                    ht.Add("tr_cislo", AlriDor.Data.GetNullOrData.GetString(rdr, 12, string.Empty, true));
                    ht.Add("misto_trv", AlriDor.Data.GetNullOrData.GetString(rdr, 13, string.Empty, true));
                    ht.Add("psc_trv", AlriDor.Data.GetNullOrData.GetString(rdr, 14, string.Empty, true));
                    ht.Add("posta_trv", AlriDor.Data.GetNullOrData.GetString(rdr, 15, string.Empty, true));
                    ht.Add("pr_ulice", AlriDor.Data.GetNullOrData.GetString(rdr, 16, string.Empty, true));
                    ht.Add("pr_cislo", AlriDor.Data.GetNullOrData.GetString(rdr, 17, string.Empty, true));
                    ht.Add("misto_prech", AlriDor.Data.GetNullOrData.GetString(rdr, 18, string.Empty, true));
                    ht.Add("psc_prech", AlriDor.Data.GetNullOrData.GetString(rdr, 19, string.Empty, true));
                    ht.Add("posta_prech", AlriDor.Data.GetNullOrData.GetString(rdr, 20, string.Empty, true));

                    // zdravotní pojištění

                    int? zaji = AlriDor.Data.GetNullOrData.GetInt32(rdr, 21);
                    // The insurance code, its start date and the minimum-insurance code are added
                    // only when not NULL. The date goes under zdrav_poj_od_old and the minimum
                    // code under min_zdrav_poj_old, matching Retrieve's old-value columns.
                    if (zaji != null) ht.Add("zdrav_poj", zaji.Value.ToString());

                    DateTime? dat = AlriDor.Data.GetNullOrData.GetDateTime(rdr, 22);
                    if (dat != null) ht.Add("zdrav_poj_od_old", F_DateTime.DateTimeToString10(dat.Value));
                    int? minPoj = AlriDor.Data.GetNullOrData.GetInt32(rdr, 23);
                    if (minPoj != null) ht.Add("min_zdrav_poj_old", minPoj.Value.ToString());

                    // Country codes are always added, possibly empty, and Retrieve's fallback
                    // turns each into the code-plus-name text.
                    ht.Add("stat_adr", AlriDor.Data.GetNullOrData.GetString(rdr, 26, string.Empty, true));
                    ht.Add("prech_stat_adr", AlriDor.Data.GetNullOrData.GetString(rdr, 27, string.Empty, true));
                    // Reader index 28 (vydavatel_pasu) is stored under pas_vydal to match
                    // Retrieve's column name.
                    ht.Add("pas_vydal", AlriDor.Data.GetNullOrData.GetString(rdr, 28, string.Empty, true));
                   
                }
                rdr.Close();
            }
        }
    }
}
