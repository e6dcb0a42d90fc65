/*
 * Maps template names to subclasses of SablonaPT and works on their rows in the template table.
 * Create finds the subclass by reflection and builds it; Load then applies item settings from
 * pt_nast_sablon. Inicializace creates the workflow request and the confirmed row, then runs the
 * overridable fill and update hooks. Item edits are recomputed from pt_s_porizovani into a pending
 * row that ZaznamProSchvalovaniPrepare creates, and NepotvrzenoToPotvrzeno swaps it for the
 * confirmed row. PotvrzenaDoMezd copies confirmed values into odmeny. Most methods read IdPoz,
 * Obdobi, OsCislo or CisloPom through .Value, so these must be set first, by a Create overload,
 * Inicializace or the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Pozadavky;
using AlriDor.Systemizace;
using Newtonsoft.Json;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Signature of ChangeValueEvent; TriggerChangeValue passes all five arguments through
    /// unchanged.
    /// </summary>
    public delegate void ChangeValueEventHandler(object sender, int id_poz, SablonaPT sablona, PolozkaPT polozka, bool zneplatneno);

    /// <summary>
    /// Šablona odměn: jedna tabulka pt_s_NameIdDb, v ní na požadavek (id_poz) a období řádek potvrzený (potvrzeno=1)
    /// a po změně ještě řádek čekající na schválení (potvrzeno=0); sloupce jsou položky šablony.
    /// </summary>
    public class SablonaPT
    {
        #region Konstruktory

        /// <summary>
        /// TypySablon and Create build subclasses through this parameterless constructor, and the
        /// empty collections let Find and LINQ over Polozky work before any items exist.
        /// </summary>
        public SablonaPT()
        {
            Polozky = new PolozkyPTCollection();
            SecondHeaderSeznam = new SecondHeaderCollection();
        }

        public SablonaPT(string aNameId, string aPopisek) : this()
        {
            NameId = aNameId;
            Popisek = aPopisek;
        }

        public SablonaPT(string aNameId, string aPopisek, int? id_mista, DateTime? obdobi) : this(aNameId, aPopisek)
        {
            IdMista = id_mista;
            Obdobi = obdobi;
        }

        /// <summary>
        /// Uses the name as the label too, so SablonaPT("X", 5, d) has NameId and Popisek both "X".
        /// </summary>
        public SablonaPT(string aNameId, int? id_mista, DateTime? obdobi) : this(aNameId, aNameId, id_mista, obdobi)
        {
        }

        /// <summary>
        /// Leaves IdMista null, so Load on such an instance reads only application-wide settings.
        /// </summary>
        public SablonaPT(string aNameId, DateTime obdobi, decimal os_cislo) : this(aNameId, aNameId)
        {
            Obdobi = obdobi;
            OsCislo = os_cislo;
        }

        #endregion

        #region Vlastnosti

        public string NameId { get; set; }

        public string Popisek { get; set; }

        /// <summary>
        /// Název šablony v databázi (tabulka pt_s_...); šablony se společnou tabulkou ho přepisují.
        /// </summary>
        public virtual string NameIdDb { get { return NameId?.ToLower(); } }

        /// <summary>
        /// Built from NameIdDb, so NameId "Odmeny" gives pt_s_odmeny and a null NameId gives just
        /// "pt_s_"; it is concatenated into the SQL text of every query on template rows here.
        /// </summary>
        public string TableName { get { return "pt_s_" + NameIdDb; } }

        public PolozkyPTCollection Polozky { get; set; }

        public SecondHeaderCollection SecondHeaderSeznam { get; set; }

        /// <summary>
        /// Used by _typSablony: a template whose abbreviation is the current customer is preferred;
        /// null means no customer preference.
        /// </summary>
        public string ZakaznikZkratka { get; set; }

        public int EditWindowHeight { get; set; }

        /// <summary>
        /// Work place whose settings Load and Update handle; null selects the application-wide
        /// settings (id_pracmist is null).
        /// </summary>
        public int? IdMista { get; set; }

        /// <summary>
        /// Period of the rows; methods reading Obdobi.Value throw InvalidOperationException while
        /// it is null.
        /// </summary>
        public DateTime? Obdobi { get; set; }

        public decimal? OsCislo { get; set; }

        public short? CisloPom { get; set; }

        public int? IdPoz { get; set; }

        /// <summary>
        /// Stav workflow požadavku založeného poslední inicializací.
        /// </summary>
        public Str_workfl_proc? GetWFParam { get; private set; }

        /// <summary>
        /// Asks Globals on every read; nothing is cached.
        /// </summary>
        public static bool BudgetyEnabled
        {
            get { return Globals.RAActive("BUDGETY"); }
        }

        public event ChangeValueEventHandler ChangeValueEvent;

        #endregion

        #region Vytvoření šablony

        /// <summary>
        /// Typy všech šablon (potomků SablonaPT), které nejsou jen předkem jiných šablon.
        /// </summary>
        internal static IEnumerable<Type> TypySablon()
        {
            // Only the assembly of SablonaPT is scanned; GetConstructor(Type.EmptyTypes) finds
            // public constructors only, so a template without a public parameterless one is
            // skipped, and the marker attribute is checked on the type itself (inherit false).
            return typeof(SablonaPT).Assembly.GetTypes().Where(t => typeof(SablonaPT).IsAssignableFrom(t) && t != typeof(SablonaPT)
                && !t.IsAbstract && t.GetCustomAttributes(typeof(SablonaPTCollection.OnlyPredekSablonyAttributePT), false).Length == 0
                && t.GetConstructor(Type.EmptyTypes) != null);
        }

        /// <summary>
        /// Creates one instance of every template type on each call, because NameId, NameIdDb,
        /// TableName and ZakaznikZkratka are instance properties.
        /// </summary>
        private static Type _typSablony(string sablona)
        {
            // Přednost mají šablony aktuálního zákazníka, v nich název šablony před názvem v databázi nebo
            // tabulkou (více šablon může sdílet jednu tabulku); pak šablony ostatních zákazníků.
            List<SablonaPT> sablony = TypySablon().Select(t => (SablonaPT)Activator.CreateInstance(t)).ToList();
            // Rank 0 for a NameId match, 1 for a NameIdDb or table-name match, 2 for none, all
            // case-insensitive; "pt_s_odmeny" for template "Odmeny" matches only by table name and
            // ranks 1.
            Func<SablonaPT, int> shoda = s => string.Equals(s.NameId, sablona, StringComparison.OrdinalIgnoreCase) ? 0 :
                string.Equals(s.NameIdDb, sablona, StringComparison.OrdinalIgnoreCase) || string.Equals(s.TableName, sablona, StringComparison.OrdinalIgnoreCase) ? 1 : 2;
            // Customer preference sorts before rank, so a current-customer template matched by
            // table name beats another customer's template matched by NameId; ties keep the order
            // GetTypes returned, as OrderBy is stable.
            SablonaPT nalez = sablony.Where(s => shoda(s) < 2)
                .OrderBy(s => s.ZakaznikZkratka != null && Zakaznik.IsCurrent(s.ZakaznikZkratka) ? 0 : 1).ThenBy(shoda).FirstOrDefault();
            if (nalez == null)
                throw new NeplatneIdSablonyException(sablona);
            return nalez.GetType();
        }

        /// <summary>
        /// Returns a new instance, not the probe instance used during the lookup.
        /// </summary>
        public static SablonaPT Create(string sablona)
        {
            return (SablonaPT)Activator.CreateInstance(_typSablony(sablona));
        }

        public static SablonaPT Create(string sablona, int? id_mista, DateTime? obdobi)
        {
            Type t = _typSablony(sablona);
            // A public (int?, DateTime?) constructor gets the values directly; without one the
            // values are set as properties after parameterless construction.
            System.Reflection.ConstructorInfo ctor = t.GetConstructor(new[] { typeof(int?), typeof(DateTime?) });
            if (ctor != null)
                return (SablonaPT)ctor.Invoke(new object[] { id_mista, obdobi });
            SablonaPT s = (SablonaPT)Activator.CreateInstance(t);
            s.IdMista = id_mista;
            s.Obdobi = obdobi;
            return s;
        }

        /// <summary>
        /// Šablona požadavku naplněná jeho obdobím, osobním číslem a poměrem.
        /// </summary>
        public static SablonaPT Create(int id_poz)
        {
            // Empty so the lookup searches every template; on success it holds the NameId of the
            // template whose table has the request.
            string sablona = string.Empty;
            GetDatumSablonyProIdPoz(id_poz, ref sablona, out DateTime? obdobi, out decimal? os_cislo, out short? cislo_pom, out short faze);
            if (string.IsNullOrEmpty(sablona))
                throw new Exception(string.Format("Pro id požadavku {0} nebyla nalezena šablona", id_poz));

            // Resolves the type by name again and copies period, employee number and relation onto
            // the fresh instance.
            SablonaPT s = Create(sablona);
            s.IdPoz = id_poz;
            s.Obdobi = obdobi;
            s.OsCislo = os_cislo;
            s.CisloPom = cislo_pom;
            return s;
        }

        /// <summary>
        /// Najde řádek požadavku v tabulce šablony (zadané, jinak ve všech šablonách zákazníka) a vrátí jeho období,
        /// osobní číslo, poměr a fázi; sablona se nastaví na šablonu, ve které byl nalezen.
        /// </summary>
        public static void GetDatumSablonyProIdPoz(int id_poz, ref string sablona, out DateTime? obdobi, out decimal? os_cislo, out short? cislo_pom, out short faze)
        {
            // Defaults reach the caller when no table holds the request: nulls, faze 0 and sablona
            // unchanged.
            obdobi = null;
            os_cislo = null;
            cislo_pom = null;
            faze = 0;

            // With a name only that template's table is searched; otherwise all templates of
            // SablonaPTCollection in its order, and the first table with a row for the request
            // wins.
            List<SablonaPT> sablony = new List<SablonaPT>();
            if (!string.IsNullOrEmpty(sablona))
                sablony.Add(Create(sablona));
            else
                sablony.AddRange(new SablonaPTCollection());

            foreach (SablonaPT s in sablony)
            {
                ParametryPrikazu par = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
                // Ordering by potvrzeno puts a pending row (0) before the confirmed one (1), so
                // the values come from the row awaiting approval when it exists.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select datum, os_cislo, cislo_pom, faze from " + s.TableName + " where id_poz=@id_poz order by potvrzeno", par))
                {
                    if (dr.Read())
                    {
                        obdobi = GetNullOrData.GetDateTime(dr, 0);
                        os_cislo = GetNullOrData.GetDecimal(dr, 1);
                        cislo_pom = GetNullOrData.GetInt16(dr, 2);
                        // A null phase is reported as 0.
                        faze = GetNullOrData.GetInt16(dr, 3, 0);
                        // Always the NameId, even when the caller passed a table name such as
                        // pt_s_odmeny.
                        sablona = s.NameId;
                        return;
                    }
                }
            }
        }

        #endregion

        #region Položky a nastavení

        /// <summary>
        /// Overridable; the base replaces the items with an empty collection.
        /// </summary>
        protected virtual void _polozky()
        {
            Polozky = new PolozkyPTCollection();
        }

        /// <summary>
        /// Overridable; the base replaces the second header with an empty collection.
        /// </summary>
        protected virtual void _secondHeader()
        {
            SecondHeaderSeznam = new SecondHeaderCollection();
        }

        /// <summary>
        /// Načte nastavení položek: aplikační (id_pracmist null) a pracovního místa nebo jeho nejbližšího předka.
        /// </summary>
        public void Load()
        {
            // Application-wide rows are read first and work-place rows after them; the two go to
            // separate SetApp and SetPPM values of each item.
            _nactiNastaveni(null);
            if (IdMista.HasValue)
            {
                // Settings of the work place or its nearest ancestor valid in Obdobi, or in the
                // current period when Obdobi is null; no work-place pass runs when none is found.
                int? id_pm = Funkce.HledejNastaveniSablonyIVPredkovi(IdMista.Value, NameId, Obdobi ?? Globals.AktObdobi);
                if (id_pm.HasValue)
                    _nactiNastaveni(id_pm);
            }
        }

        private void _nactiNastaveni(int? id_pracmist)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoString("sablona", NameId),
                new VelmeZoInt32("id_pracmist", id_pracmist)
            };
            // '=' never matches NULL, hence the separate 'is null' condition; the id_pracmist
            // parameter is added either way.
            string sql = "select polozka, editable, visible, popisek, sirka, zapocet1 from pt_nast_sablon where sablona=@sablona and " +
                (id_pracmist.HasValue ? "id_pracmist=@id_pracmist" : "id_pracmist is null");

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dr.Read())
                {
                    // The stored name is trimmed before matching, and rows naming an item the
                    // template does not have are skipped.
                    PolozkaPT p = Polozky.Find(GetNullOrData.GetString(dr, 0).SafeTrim());
                    if (p == null)
                        continue;

                    short? editable = GetNullOrData.GetInt16(dr, 1);
                    short? visible = GetNullOrData.GetInt16(dr, 2);
                    // Work-place rows change only editability and visibility, and only where the
                    // item allows it; label, width and zapocet1 come from application rows alone.
                    if (id_pracmist.HasValue)
                    {
                        // A stored 1 becomes true, 0 false; null leaves the item unchanged.
                        if (editable.HasValue && p.Editable.IsOnPPMVlastnostEditable()) p.Editable.SetPPM(editable > 0);
                        if (visible.HasValue && p.Visible.IsOnPPMVlastnostEditable()) p.Visible.SetPPM(visible > 0);
                    }
                    else
                    {
                        if (editable.HasValue && p.Editable.IsOnAppVlastnostditable()) p.Editable.SetApp(editable > 0);
                        if (visible.HasValue && p.Visible.IsOnAppVlastnostditable()) p.Visible.SetApp(visible > 0);
                        string popisek = GetNullOrData.GetString(dr, 3).SafeTrim();
                        // An empty or blank stored label keeps the item's own label.
                        if (!string.IsNullOrEmpty(popisek)) p.Popisek.SetApp(popisek);
                        int? sirka = GetNullOrData.GetInt32(dr, 4);
                        if (sirka.HasValue) p.Width.SetApp(sirka);
                        short? zapocet1 = GetNullOrData.GetInt16(dr, 5);
                        // Items without a Zapocet1 property ignore the stored value.
                        if (zapocet1.HasValue && p.Zapocet1 != null) p.Zapocet1.SetApp(zapocet1 > 0);
                    }
                }
            }
        }

        /// <summary>
        /// Uloží nastavení položky: s pracovním místem šablony editovatelnost a zobrazení na pracovním místě,
        /// bez něj aplikační popisek a šířku.
        /// </summary>
        public void Update(string polozka, bool? edit, bool? zobraz, string popisek, int? width)
        {
            // Replaces the row for template, item and place by delete then insert, keeping one row
            // per key; for example IdMista 7 with edit true and zobraz null stores editable 1,
            // visible null, and null label and width.
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoString("sablona", NameId),
                new VelmeZoString("polozka", polozka),
                new VelmeZoInt32("id_pracmist", IdMista)
            };
            string kde = " where sablona=@sablona and polozka=@polozka and " + (IdMista.HasValue ? "id_pracmist=@id_pracmist" : "id_pracmist is null");
            SqlPrikaz.ExecuteNonQuery("delete from pt_nast_sablon" + kde, true, par);

            // The cast to object lets the conditional yield either a short or null.
            par.Add(new VelmeZo("editable", DbType.Int16, IdMista.HasValue && edit.HasValue ? (object)(short)(edit.Value ? 1 : 0) : null));
            par.Add(new VelmeZo("visible", DbType.Int16, IdMista.HasValue && zobraz.HasValue ? (object)(short)(zobraz.Value ? 1 : 0) : null));
            par.Add(new VelmeZoString("popisek", IdMista.HasValue ? null : popisek));
            par.Add(new VelmeZoInt32("sirka", IdMista.HasValue ? null : width));
            SqlPrikaz.ExecuteNonQuery("insert into pt_nast_sablon (sablona, polozka, id_pracmist, editable, visible, popisek, sirka) " +
                "values (@sablona, @polozka, @id_pracmist, @editable, @visible, @popisek, @sirka)", true, par);
        }

        /// <summary>
        /// Comparing with true drops items whose Zapocet1 value is false or null.
        /// </summary>
        public List<PolozkaPT> GetPolozkyZapocet1()
        {
            return Polozky.Where(aa => aa.Zapocet1 != null && aa.Zapocet1.GetValue() == true).ToList();
        }

        /// <summary>
        /// Guard for methods that need the request and period; it throws before any SQL runs.
        /// </summary>
        protected void TestNaplnenostiIdPozAObdobi()
        {
            if (!IdPoz.HasValue)
                throw new InvalidOperationException("Nenaplněná proměnná IdPoz");
            if (!Obdobi.HasValue)
                throw new InvalidOperationException("Nenaplněná proměnná Obdobi");
        }

        #endregion

        #region Inicializace

        /// <summary>
        /// The base has no relations to initialize; the list pairs a relation with a string.
        /// </summary>
        public virtual List<Tuple<StrPracPom, string>> PomeryProInicializaci(DateTime obdobi)
        {
            return new List<Tuple<StrPracPom, string>>();
        }

        /// <summary>
        /// Any row of the relation in Obdobi counts, confirmed or pending; Obdobi must be set.
        /// </summary>
        public bool InicializaceWFProvedena(decimal os_cislo, short cislo_pom)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoOsCislo("os_cislo", os_cislo),
                new VelmeZoCisloPom("cislo_pom", cislo_pom),
                new VelmeZoDatum("datum", Obdobi.Value)
            };
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from " + TableName + " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum", 0, ref par) > 0;
        }

        /// <summary>
        /// Založí požadavek workflow, potvrzený řádek šablony a naplní ho počátečními daty.
        /// </summary>
        public void Inicializace(decimal os_cislo, short cislo_pom)
        {
            // Insert returns the new request id through the ref argument; the request spans Obdobi
            // to its last day.
            int id_poz = 0;
            Pozadavekodmenypt.Insert(ref id_poz, os_cislo, cislo_pom, Obdobi.Value, Obdobi.Value.PosledniDen(), NameId);

            OsCislo = os_cislo;
            CisloPom = cislo_pom;
            IdPoz = id_poz;
            // The workflow state is read right after the request exists and is kept in GetWFParam
            // and copied into the row.
            Str_workfl_proc wf = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz);
            GetWFParam = wf;

            object[] hodnoty;
            // When hodnoty is null, Convert.ToString gives an empty string and the work place
            // becomes null.
            AlriDor.Funkce.Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "prac_str", "id_pracmist" }, Obdobi.Value, out hodnoty);
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoInt32("id_poz", id_poz),
                new VelmeZoOsCislo("os_cislo", os_cislo),
                new VelmeZoCisloPom("cislo_pom", cislo_pom),
                new VelmeZoDatum("datum", Obdobi.Value),
                new VelmeZoString("prac_str", Convert.ToString(hodnoty?[0]).SafeTrim()),
                new VelmeZoInt32("id_pracmist", hodnoty?[1].SafeInt32()),
                new VelmeZoString("stav", wf.stav),
                new VelmeZoString("sys_stav", wf.sys_stav),
                new VelmeZoString("adresat", wf.adresat),
                new VelmeZoString("oznam", wf.oznam),
                new VelmeZo("faze", DbType.Int16, (short)wf.faze),
                new VelmeZoString("stav_text", WorkflowProces.GetStavText(id_poz, wf.stav, wf.faze))
            };
            // The first row is written directly as confirmed (potvrzeno 1), so a new request has
            // no pending row; kmen_str and naz_pracmist come from subqueries on the employee and
            // work place.
            SqlPrikaz.InsertWithSerial("insert into " + TableName + " (id, id_poz, os_cislo, cislo_pom, datum, potvrzeno, prac_str, kmen_str, id_pracmist, naz_pracmist, stav, sys_stav, adresat, oznam, faze, stav_text) " +
                "values ({0}, @id_poz, @os_cislo, @cislo_pom, @datum, 1, @prac_str, (select kmen_str from pracovnici where os_cislo=@os_cislo), @id_pracmist, " +
                "(select naz_pracmist from prac_mist where id_pracmist=@id_pracmist), @stav, @sys_stav, @adresat, @oznam, @faze, @stav_text)", TableName, "id", true, par);

            // Runs after the insert because both steps update the row found by os_cislo, cislo_pom
            // and datum; the closing hook runs last.
            DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT.Inicializace);
            AktualizacePodlePichacek(os_cislo, cislo_pom);
            OnInicializaceWfASablonyOneEnd();
        }

        /// <summary>
        /// Doplní do řádku šablony data z poměru; potomci doplňují své položky.
        /// </summary>
        public virtual void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
        {
            // Sets the keys first because AktualizaceNastupu reads OsCislo and CisloPom through
            // .Value.
            OsCislo = os_cislo;
            CisloPom = cislo_pom;
            IdPoz = id_poz;
            AktualizaceNastupu();
        }

        /// <summary>
        /// Empty hook called at the end of Inicializace.
        /// </summary>
        public virtual void OnInicializaceWfASablonyOneEnd()
        {
        }

        /// <summary>
        /// Empty hook in the base.
        /// </summary>
        public virtual void InicializaceEnd()
        {
        }

        /// <summary>
        /// Zapíše do řádku šablony datum nástupu z poměru.
        /// </summary>
        public void AktualizaceNastupu()
        {
            DateTime nastup;
            DateTime? ukonceni;
            // Only the start date is written, into every row of the relation in Obdobi, pending
            // rows included.
            AlriDor.Funkce.Prac_pom.Get_datum_nastupu_ukonc(OsCislo.Value, CisloPom.Value, out nastup, out ukonceni);
            _updatePolozky(OsCislo.Value, CisloPom.Value, TableName, nastup, "datum_nastupu", DbType.Date, false);
        }

        /// <summary>
        /// Zapíše jméno aktuálního řešitele požadavku; se vsechny u všech požadavků období.
        /// </summary>
        public void AktualizaceJmenaResitele(bool vsechny)
        {
            List<int> ids = new List<int>();
            // With vsechny every request in Obdobi is refreshed, otherwise only IdPoz, which must
            // then be set.
            if (vsechny)
            {
                ParametryPrikazu p = new ParametryPrikazu { new VelmeZoDatum("datum", Obdobi.Value) };
                // Distinct because one request can have both a confirmed and a pending row.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select distinct id_poz from " + TableName + " where datum=@datum", p))
                    while (dr.Read())
                        ids.Add(GetNullOrData.GetInt32(dr, 0, 0));
            }
            else
                ids.Add(IdPoz.Value);

            foreach (int id_poz in ids)
            {
                // resitel > 0 is false for null, so a request without a solver gets resitel_jmeno
                // null.
                decimal? resitel = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz).resitel;
                ParametryPrikazu par = new ParametryPrikazu
                {
                    new VelmeZoString("resitel_jmeno", resitel > 0 ? AlriDor.Funkce.Pracovnik.CeleJmeno(resitel.Value) : null),
                    new VelmeZoInt32("id_poz", id_poz)
                };
                // Updates confirmed and pending rows of the request alike.
                SqlPrikaz.ExecuteNonQuery("update " + TableName + " set resitel_jmeno=@resitel_jmeno where id_poz=@id_poz", true, par);
            }
        }

        #endregion

        #region Aktualizace podle píchaček

        /// <summary>
        /// Fixed order of hooks that are all empty in the base, so an override can use what an
        /// earlier step wrote.
        /// </summary>
        public virtual void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
        {
            _aktualizacePriplatku(os_cislo, cislo_pom);
            _aktualizaceHrubeMzdy(os_cislo, cislo_pom);
            _aktualizaceCisteMzdy(os_cislo, cislo_pom);
            _aktualizaceMzdyNaUcet(os_cislo, cislo_pom);
            _aktualizacePP(os_cislo, cislo_pom);
        }

        protected virtual void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
        {
        }

        protected virtual void _aktualizaceHrubeMzdy(decimal os_cislo, short cislo_pom)
        {
        }

        protected virtual void _aktualizaceCisteMzdy(decimal os_cislo, short cislo_pom)
        {
        }

        protected virtual void _aktualizaceMzdyNaUcet(decimal os_cislo, short cislo_pom)
        {
        }

        protected virtual void _aktualizacePP(decimal os_cislo, short cislo_pom)
        {
        }

        #endregion

        #region Zápis hodnot

        /// <summary>
        /// Zapíše hodnotu položky do všech řádků poměru v období; zaokrouhlit zaokrouhlí částku podle měny.
        /// </summary>
        protected void _updatePolozky(decimal os_cislo, short cislo_pom, string sabl_table, object hodnota, string polozka, DbType typ = DbType.Decimal, bool zaokrouhlit = false)
        {
            // Rounds only a boxed decimal; a nullable decimal with a value boxes as decimal, while
            // null or other types are written as passed.
            if (zaokrouhlit && hodnota is decimal)
                hodnota = Funkce.RoundPolozku((decimal)hodnota);

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("hodnota", typ, hodnota),
                new VelmeZoOsCislo("os_cislo", os_cislo),
                new VelmeZoCisloPom("cislo_pom", cislo_pom),
                new VelmeZoDatum("datum", Obdobi.Value)
            };
            // The column name is put into the SQL text; all rows of the relation in Obdobi are
            // updated, confirmed and pending, whatever their request.
            SqlPrikaz.ExecuteNonQuery("update " + sabl_table + " set " + polozka + "=@hodnota where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum", true, par);
        }

        /// <summary>
        /// Zapíše hodnotu položky do řádků požadavku této šablony.
        /// </summary>
        public void UpdatePolozky(object hodnota, string polozka, DbType typ, bool zaokrouhlit)
        {
            // Throws when IdPoz or Obdobi is missing, and OsCislo.Value or CisloPom.Value throw
            // when those are null.
            TestNaplnenostiIdPozAObdobi();
            _updatePolozky(OsCislo.Value, CisloPom.Value, TableName, hodnota, polozka, typ, zaokrouhlit);
        }

        public void TriggerChangeValue(object sender, int id_poz, SablonaPT sablona, PolozkaPT polozka, bool zneplatneno)
        {
            // With no subscriber nothing happens.
            ChangeValueEvent?.Invoke(sender, id_poz, sablona, polozka, zneplatneno);
        }

        /// <summary>
        /// Přepočte položku řádků požadavku z platných pořízených záznamů: potvrzený řádek z potvrzených,
        /// řádek ke schválení ze všech. Text je poslední zadaný, hodiny a částky se sčítají.
        /// </summary>
        internal void PrepocetPolozky(int id_poz, DateTime datum, string polozka)
        {
            // An unknown item name is ignored without error.
            PolozkaPT p = Polozky.Find(polozka);
            if (p == null)
                return;

            // Hour items sum the hodiny column, all others castka.
            string sloupec = p.ObsahHodnoty == ObsahHodnotyPTEnum.HODINY ? "hodiny" : "castka";
            // Valid records confirmed 100 and unconfirmed 50 give the pending row 150 and the
            // confirmed row 100.
            foreach (int potvrzeno in new[] { 0, 1 })
            {
                ParametryPrikazu par = new ParametryPrikazu
                {
                    new VelmeZoInt32("id_poz", id_poz),
                    new VelmeZoDatum("datum", datum),
                    new VelmeZoString("polozka", polozka),
                    new VelmeZoInt32("potvrzeno", potvrzeno)
                };
                string zaznamy = " from pt_s_porizovani where id_poz=@id_poz and datum=@datum and polozka=@polozka and zneplatneno=0" +
                    (potvrzeno == 1 ? " and potvrzeno=1" : "");
                // Text takes the valid record with the highest id; SQL sum over no records yields
                // NULL, so the item becomes null.
                string hodnota = p.ObsahHodnoty == ObsahHodnotyPTEnum.TEXT
                    ? "(select text" + zaznamy + " and id=(select max(id)" + zaznamy + "))"
                    : "(select sum(" + sloupec + ")" + zaznamy + ")";
                // When the request has no pending row, the potvrzeno=0 pass updates nothing.
                SqlPrikaz.ExecuteNonQuery("update " + TableName + " set " + polozka + "=" + hodnota +
                    " where id_poz=@id_poz and datum=@datum and potvrzeno=@potvrzeno", true, par);
            }
        }

        /// <summary>
        /// Připraví řádek ke schválení: když chybí, vznikne jako kopie potvrzeného řádku s potvrzeno=0.
        /// </summary>
        public void ZaznamProSchvalovaniPrepare(int id_poz, DateTime datum)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoInt32("id_poz", id_poz),
                new VelmeZoDatum("datum", datum)
            };
            // The first row is the pending one when it exists; with no rows or a pending row
            // present nothing is copied, so at most one pending row is made.
            DataTable t = SqlPrikaz.ExecuteCommand("select * from " + TableName + " where id_poz=@id_poz and datum=@datum order by potvrzeno", ref par);
            if (t.Rows.Count == 0 || Convert.ToInt32(t.Rows[0]["potvrzeno"]) == 0)
                return;

            // All columns but id and potvrzeno are copied; the copy gets a new serial id and
            // potvrzeno 0.
            List<string> sloupce = t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "id" && c != "potvrzeno").ToList();
            ParametryPrikazu ins = new ParametryPrikazu();
            foreach (string c in sloupce)
                ins.Add(new VelmeZo(c, t.Rows[0][c] == DBNull.Value ? null : t.Rows[0][c], t.Columns[c].DataType.ToDbType()));
            SqlPrikaz.InsertWithSerial("insert into " + TableName + " (id, potvrzeno, " + string.Join(", ", sloupce) + ") values ({0}, 0, " +
                string.Join(", ", sloupce.Select(c => "@" + c)) + ")", TableName, "id", true, ins);
        }

        /// <summary>
        /// Schválení: řádek ke schválení nahradí potvrzený řádek.
        /// </summary>
        public void NepotvrzenoToPotvrzeno(int id_poz)
        {
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            // The confirmed row is replaced only when a pending one exists; the hook runs in both
            // cases.
            if (SqlPrikaz.ExecuteScalar<int>("select count(*) from " + TableName + " where id_poz=@id_poz and potvrzeno=0", 0, ref par) > 0)
            {
                // Deleting first keeps one confirmed row after the pending row is promoted.
                SqlPrikaz.ExecuteNonQuery("delete from " + TableName + " where id_poz=@id_poz and potvrzeno=1", true, par);
                SqlPrikaz.ExecuteNonQuery("update " + TableName + " set potvrzeno=1 where id_poz=@id_poz and potvrzeno=0", true, par);
            }
            OnNepotvrzenoToPotvrzeno(this, id_poz);
        }

        /// <summary>
        /// Empty hook; its second argument is the request id.
        /// </summary>
        protected virtual void OnNepotvrzenoToPotvrzeno(object sender, int args)
        {
        }

        /// <summary>
        /// Uloží poznámku k zaměstnanci do řádků období.
        /// </summary>
        public void UlozitPoznamku(string poznamka)
        {
            // The filter is employee and period only, so every relation of the employee in that
            // period gets the note.
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoString("poznamka", poznamka),
                new VelmeZoOsCislo("os_cislo", OsCislo.Value),
                new VelmeZoDatum("datum", Obdobi.Value)
            };
            SqlPrikaz.ExecuteNonQuery("update " + TableName + " set poznamkampt=@poznamka where os_cislo=@os_cislo and datum=@datum", true, par);
        }

        /// <summary>
        /// The base refuses with a message naming the template.
        /// </summary>
        public virtual bool UplatnitGaranci(int id_poz, out string mess, bool jalritor = false)
        {
            mess = "Šablona " + NameId + " garanci nepodporuje";
            return false;
        }

        public bool UplatnitGaranci(out string mess)
        {
            TestNaplnenostiIdPozAObdobi();
            // The jalritor flag is true when the current customer is JALRITOR.
            return UplatnitGaranci(IdPoz.Value, out mess, Zakaznik.IsCurrent("JALRITOR"));
        }

        /// <summary>
        /// Zarezervuje hodnotu položky v budgetu, jehož id je ve sloupci určeném její validací; guid rezervace
        /// se uloží do sloupce položky s obsahem BUDGET_GUID.
        /// </summary>
        public virtual void AplikujVazbuNaBudgety(int id_poz, string polozka)
        {
            // Returns when the item is unknown, has no budget column in its validation, or budgets
            // are off.
            PolozkaPT p = Polozky.Find(polozka);
            if (p?.NumericValidation?.IdBudgetuColumnName == null || !BudgetyEnabled)
                return;

            // The guid item is the first BUDGET_GUID item whose name starts with this item's name,
            // e.g. item odmena matches odmena_guid.
            PolozkaPT guidPolozka = Polozky.FirstOrDefault(aa => aa.ObsahHodnoty == ObsahHodnotyPTEnum.BUDGET_GUID && aa.NameId.StartsWith(polozka));
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            // The pending row, when present, sorts first and supplies the values.
            DataTable t = SqlPrikaz.ExecuteCommand("select * from " + TableName + " where id_poz=@id_poz order by potvrzeno", ref par);
            if (t.Rows.Count == 0 || t.Rows[0][p.NumericValidation.IdBudgetuColumnName] == DBNull.Value)
                return;

            DataRow r = t.Rows[0];
            // An existing stored guid is reused, otherwise a new one is made; a null item value is
            // reserved as 0.
            string guid = guidPolozka == null || r[guidPolozka.NameId] == DBNull.Value ? Guid.NewGuid().ToString() : r[guidPolozka.NameId].ToString().Trim();
            Pozadavekbudget.vytvorRezervaci(guid, 1, Convert.ToInt32(r[p.NumericValidation.IdBudgetuColumnName]), 101, null, id_poz,
                r[polozka] == DBNull.Value ? 0 : Convert.ToDecimal(r[polozka]), DateTime.Now.Date, Convert.ToDateTime(r["datum"]),
                Convert.ToDecimal(r["os_cislo"]), Convert.ToInt32(r["cislo_pom"]), string.Empty);
            if (guidPolozka != null)
            {
                par.Add(new VelmeZoString("guid", guid));
                // The guid is stored in every row of the request.
                SqlPrikaz.ExecuteNonQuery("update " + TableName + " set " + guidPolozka.NameId + "=@guid where id_poz=@id_poz", true, par);
            }
        }

        #endregion

        #region Zápis do mezd

        public virtual void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
        {
            // Only items with a payroll write setting take part.
            List<PolozkaPT> doMezd = Polozky.Where(aa => aa.MzdyZapis != null).ToList();
            if (doMezd.Count == 0)
                return;

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoInt32("id_poz", id_poz),
                new VelmeZoDatum("datum", obdobi)
            };
            // Only confirmed rows of the given period are written; each item of each row goes
            // through OdmenyZapisPrepare.
            DataTable t = SqlPrikaz.ExecuteCommand("select * from " + TableName + " where id_poz=@id_poz and potvrzeno=1 and datum=@datum", ref par);
            foreach (DataRow r in t.Rows)
                foreach (PolozkaPT p in doMezd)
                    OdmenyZapisPrepare(Convert.ToDecimal(r["os_cislo"]), Convert.ToInt16(r["cislo_pom"]), Convert.ToString(r["prac_str"]).Trim(), id_poz, obdobi,
                        p.NameId, r[p.NameId] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(r[p.NameId]));
        }

        /// <summary>
        /// Lives as long as the instance; a key is added the first time the old odmeny rows of that
        /// request, employee, relation and code are deleted.
        /// </summary>
        private readonly HashSet<Tuple<int, decimal, short, int>> _zapsaneKody = new HashSet<Tuple<int, decimal, short, int>>();

        /// <summary>
        /// Zapíše hodnotu položky se zápisem do mezd do odměn pod mzdovým kódem položky (pevným, nebo z parametru WF_kod_položka);
        /// dřívější zápis téhož požadavku a kódu při novém zápisu nahradí. Sazba se zapisuje do tarifu, částka do částky.
        /// </summary>
        protected void OdmenyZapisPrepare(decimal os_cislo, short cislo_pom, string prac_str, int id_poz, DateTime obdobi, string polozka, decimal? hodnota)
        {
            // Položka bez zápisu do mezd se do mezd nepíše.
            PolozkaPT p = Polozky.Find(polozka);
            if (p?.MzdyZapis == null)
                return;

            // The code comes from the WF parameter of the item or from its fixed setting.
            int? kod = p.MzdyZapis.PodleKoduPolozky ? p.KodVParametru() : p.MzdyZapis.Kod;
            if (!kod.HasValue)
            {
                // A missing code is tolerated only for a null or zero value; a value of 150
                // without a code throws.
                if (hodnota.GetValueOrDefault() == 0)
                    return;
                throw new Exception(string.Format("Pro položku {0} šablony {1} není určen mzdový kód", polozka, NameId));
            }

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoOsCislo("os_cislo", os_cislo),
                new VelmeZoCisloPom("cislo_pom", cislo_pom),
                new VelmeZo("kod", DbType.Int16, (short)kod.Value),
                new VelmeZoDatum("datum", obdobi.PrvniDen()),
                new VelmeZoInt32("id_vazby", id_poz)
            };
            // Dřívější zápis požadavku pod tímto kódem se smaže jen poprvé, takže položky téže šablony se stejným
            // kódem se sejdou vedle sebe a opakovaný zápis je nahradí.
            if (_zapsaneKody.Add(Tuple.Create(id_poz, os_cislo, cislo_pom, kod.Value)))
                SqlPrikaz.ExecuteNonQuery("delete from odmeny where os_cislo=@os_cislo and cislo_pom=@cislo_pom and kod=@kod and datum=@datum and typ_vazby='pt' and id_vazby=@id_vazby", true, par);

            // Runs after the delete, so a value cleared to null or zero removes the payroll row
            // and writes none.
            if (!hodnota.HasValue || hodnota == 0)
                return;

            // A rate goes to tarif with castka 0, e.g. 120 gives tarif 120; otherwise the value
            // goes to castka with tarif 0.
            bool sazba = p.MzdyZapis.TypHodnoty == TypHodnotyZapisMzdyPTEnum.SAZBA;
            par.Add(new VelmeZoString("prac_str", prac_str ?? ""));
            par.Add(new VelmeZoDecimal("tarif", sazba ? hodnota.Value : 0));
            par.Add(new VelmeZoDecimal("castka", sazba ? 0 : hodnota.Value));
            SqlPrikaz.InsertWithSerial("insert into odmeny (os_cislo, cislo_pom, prac_str, kod, c_dokladu, tarif, castka, datum, typ_vazby, id_vazby) " +
                "values (@os_cislo, @cislo_pom, @prac_str, @kod, {0}, @tarif, @castka, @datum, 'pt', @id_vazby)", "odmeny", "c_dokladu", true, par);
        }

        #endregion

        #region Data

        /// <summary>
        /// Řádky šablony v období se jmény a pracovním místem; u požadavků se změnou zůstane řádek ke schválení
        /// se seznamem změněných položek (zmeny). Sloupec editable říká, zda přihlášený řádek řeší.
        /// </summary>
        public DataTable GetData(DateTime obdobi)
        {
            // Rows of the period joined to pracovnici, so a row whose employee is missing there is
            // left out.
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoDatum("datum", obdobi) };
            DataTable t = SqlPrikaz.ExecuteCommand("select T.*, P.prijmeni, P.jmeno from " + TableName + " T " +
                " inner join pracovnici P on P.os_cislo=T.os_cislo " +
                " where T.datum=@datum order by P.prijmeni, P.jmeno", ref par);

            PolozkyPTCollection sledovane = new PolozkyPTCollection();
            // Only items present as table columns are compared.
            sledovane.AddRange(Polozky.Where(aa => t.Columns.Contains(aa.NameId)));
            Funkce.ZjistiZmeny(t, sledovane);

            t.Columns.Add("editable", typeof(bool));
            // Editability is judged for the logged-in user or the person they represent.
            decimal os_cislo = Globals.OsCisloAktUserNeboZastupovany;
            List<string> role = new List<string>();
            string stred = string.Empty, oc = string.Empty, poc = string.Empty;
            // Roles, centre and numbers are filled only when that person has a valid relation
            // today; otherwise only SuperUser can edit.
            if (AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Now.Date, out short cislo_pom))
                Funkce.HodnotyProUrceniEditovatelnosti(null, os_cislo, cislo_pom, ref role, ref stred, ref oc, ref poc);

            foreach (DataRow r in t.Rows)
            {
                string sys_stav = Convert.ToString(r["sys_stav"]).Trim();
                string adresat = Convert.ToString(r["adresat"]);
                // Rows in sys_stav o or s are never editable; others are editable when the
                // addressee text contains one of the person's roles, centre or number.
                r["editable"] = sys_stav != "o" && sys_stav != "s" &&
                    (Globals.SuperUser || role.Any(aa => adresat.Contains(aa)) ||
                     (stred.Length > 0 && adresat.Contains(stred)) || (oc.Length > 0 && adresat.Contains(oc)));
            }

            // Overridable last step before the table is returned.
            return getDataEnd(t);
        }

        protected virtual DataTable getDataEnd(DataTable table)
        {
            return table;
        }

        /// <summary>
        /// Řádek požadavku (ke schválení, jinak potvrzený) jako JSON.
        /// </summary>
        public string GetJsonDataNepotvrzeno(int id_poz)
        {
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            DataTable t = SqlPrikaz.ExecuteCommand("select * from " + TableName + " where id_poz=@id_poz order by potvrzeno", ref par);
            // Keeps only the first row, the pending one when present; Newtonsoft writes a
            // one-element array, or an empty array when the request has no row.
            while (t.Rows.Count > 1)
                t.Rows.RemoveAt(t.Rows.Count - 1);
            return JsonConvert.SerializeObject(t);
        }

        /// <summary>
        /// The base has no totals and returns null.
        /// </summary>
        public virtual object GetSoucty(DataTable aTable = null)
        {
            return null;
        }

        /// <summary>
        /// The base reports an empty validation result.
        /// </summary>
        public virtual ValidacePozadavku Validace(DateTime obdobi, List<Tuple<int, int, string>> data)
        {
            return new ValidacePozadavku();
        }

        #endregion
    }
}
