/*
 * Models request workflows: addressees, actions parsed from bracketed definition strings, a
 * per-type collection of workflows, and WorkflowMaster, which loads a workflow definition for
 * either a request type or an existing request. WorkflowMaster resolves its master record through
 * a cache keyed by id, then builds phase and state objects for the phase it works out from the
 * request's process row. Its role checks (administrator, addressee, issuer) decide which states
 * the current user may pick and which UI settings ("UN") apply to the page. WorkflowCollection
 * walks the PozadavekTyp values and builds one WorkflowMaster per type, filling states or
 * viewing-right ids depending on the InitParam passed. The static Insert replaces a whole workflow
 * definition inside a transaction, parking the old rows under the negated id so that a failure can
 * move them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// A property/value pair that renders itself in the bracketed "[property=value]" form.
    /// </summary>
    public struct Str_workfl_adresat
    {
        public string Vlastnost;
        public string Hodnota;

        public override string ToString()
        {
            // An empty Vlastnost yields "" even when Hodnota is set. For example Vlastnost "a"
            // with Hodnota "b" gives "[a=b]", and with an empty Hodnota it gives "[a]".
            if (string.IsNullOrEmpty(this.Vlastnost)) return "";
            else if (string.IsNullOrEmpty(this.Hodnota)) return "[" + this.Vlastnost + "]";
            else return "[" + this.Vlastnost + "=" + this.Hodnota + "]";
        }
    }
    /// <summary>
    /// An addressee identified by a personal number, with a workplace id, an optional substitute
    /// and a flag string; its display name is resolved lazily on first read.
    /// </summary>
    public class Adresat
    {
        private string _jmeno;

        /// <summary>
        /// The sign of OsCislo chooses the name source in Jmeno: negative numbers are looked up as
        /// portal logins, positive ones through Pracovnik, and zero gives an empty name.
        /// </summary>
        public decimal OsCislo;
        public int id_pracmista;
        public Str_zastup? zastup;
        public string Priznak;
        public string Jmeno
        {
            get
            {
                // The lookup runs only while _jmeno is null, so a value assigned through the
                // setter suppresses it. Changing OsCislo after the first read does not refresh the
                // name unless Jmeno is set back to null.
                if (this._jmeno == null && this.OsCislo != 0)
                {
                    // For OsCislo -5 the name becomes "-5 " followed by the login stored for that
                    // number in prtl_users.
                    if (this.OsCislo < 0) this._jmeno = this.OsCislo.ToString() + " " + SqlPrikaz.ExecuteScalarString("select login from prtl_users where os_cislo=" + this.OsCislo.ToString(),string.Empty,true);
                    else if (this.OsCislo > 0) this._jmeno = Pracovnik.OsCisloPrijmeniJmeno(this.OsCislo);
                }
                // Caching the empty string means a failed or skipped lookup is not retried on
                // later reads.
                if (this._jmeno == null) this._jmeno = string.Empty;
                return this._jmeno;
            }
            set { this._jmeno = value; }
        }
        /// <summary>
        /// Defaults to true for every new addressee.
        /// </summary>
        public bool Oznam = true;
    }

    [Author("XY", "2011-12-28")]
    public class WorkflowAkce
    {
        /// <summary>
        /// Collects the actions of every state row whose code and phase both match, in list order,
        /// so several matching rows contribute their actions one after another. A NoticeException
        /// from parsing is rethrown as a plain Exception that names the master id and the state;
        /// other exceptions pass through unchanged.
        /// </summary>
        public static List<Str_workfl_akce> GetAkce(List<Str_workfl_stavy> _str_stavy, string stav, int faze)
        {
            List<Str_workfl_akce> akce = new List<Str_workfl_akce>();
            foreach (Str_workfl_stavy str in _str_stavy)
            {
                if (str.stav == stav && str.faze == faze)
                {
                    try
                    {
                        akce.AddRange(WorkflowAkce.ParsujAkce(str.akce));
                    }
                    catch (NoticeException ex)
                    {
                        throw new Exception("V definici workflow pro id master=" + str.id_master.ToString() + " a pro stav=" + stav + " nastala chyba:" + ex.Message, ex);
                    }
                }
            }
            return akce;
        }
        /// <summary>
        /// Parses the "[type:data][type:data]" format. For example "[exe:X][prop:VP(1)]" loses its
        /// outer brackets to give "exe:X][prop:VP(1)", and splitting on "][" gives "exe:X" and
        /// "prop:VP(1)".
        /// </summary>
        public static List<Str_workfl_akce> ParsujAkce(string as_akce)
        {
            List<Str_workfl_akce> akce = new List<Str_workfl_akce>();
            // Null or empty input returns an empty list instead of throwing.
            if (string.IsNullOrEmpty(as_akce)) return akce;
            string locAkce = as_akce;
            // Only one leading and one trailing bracket are stripped; empty segments produced by
            // the split are skipped.
            if (locAkce.StartsWith("[")) locAkce = locAkce.Substring(1);
            if (locAkce.EndsWith("]")) locAkce = locAkce.Substring(0, locAkce.Length - 1);
            foreach (string akceItem in locAkce.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] itemParts = new string[2];
                // The split uses the first colon, so the data part may itself contain colons.
                int poz = akceItem.IndexOf(':');
                if (poz > -1)
                {
                    itemParts[0] = AlriDor.Extensions.StringExtensions.Left(akceItem, poz);
                    itemParts[1] = akceItem.Substring(poz + 1);
                }
                else
                {
                    // Any item without a colon aborts the whole parse; GetAkce turns this into an
                    // error naming the workflow and state.
                    throw new NoticeException("V definici workflow není správně definována akce, není dvojtečka v definici akcí oddělující typ akcí od dat");
                }

                Str_workfl_akce str;
                str = new Str_workfl_akce();
                str.Akce = itemParts[1];

                // "prop.poz" maps to the same prop type, so the suffix is not kept. Any other type
                // string leaves Typ at the enum's default value.
                if (itemParts[0] == "exe")
                    str.Typ = Workfl_akce_typy.exe;
                else if (itemParts[0] == "prop" || itemParts[0] == "prop.poz")
                    str.Typ = Workfl_akce_typy.prop;

                // Only prop actions can be marked parallel. For example "prop:Dokument(3)" sets
                // ParalelWf, while "exe:VP(1)" does not.
                if (str.Akce.Contains("VP(") || (str.Akce.Contains("Dokument") && str.Akce.Contains("(")))
                {
                    if (str.Typ == Workfl_akce_typy.prop)
                        str.ParalelWf = true;
                }

                // Every action produced here is tagged as coming from a process step.
                str.ZdrojVolani = ZdrojVolaniAkce.KrokProcesu;
                akce.Add(str);

            }
            return akce;
        }
    }
    /// <summary>
    /// One parsed workflow action: its data text, its type, where the call came from, and whether
    /// it starts a parallel workflow.
    /// </summary>
    public struct Str_workfl_akce
    {
        public string Akce;
        public Workfl_akce_typy Typ;
        public ZdrojVolaniAkce ZdrojVolani;
        public bool ParalelWf;

        public Str_workfl_akce(string akce, Workfl_akce_typy typ, ZdrojVolaniAkce zdroj)
        {
            this.Akce = akce;
            this.Typ = typ;
            this.ZdrojVolani = zdroj;
            // A struct constructor must assign every field, so ParalelWf starts as false here, the
            // same as in the default value.
            this.ParalelWf = false;
        }
    }

    /// <summary>
    /// Holds one WorkflowCollectionItem per request type, each with its WorkflowMaster and,
    /// depending on InitParam, its states or its viewing-right id.
    /// </summary>
    [Author("XY", "2012-01-05")]
    public class WorkflowCollection
    {
        private List<WorkflowCollectionItem> _items;
        public List<WorkflowCollectionItem> Items { get { return this._items; } }
        /// <summary>
        /// When typyWf is given, a type is included only if its enum name appears in the list with
        /// exact, case-sensitive spelling; null includes every type.
        /// </summary>
        public WorkflowCollection(InitParam par, List<string> typyWf = null)
        {
            this._items = new List<WorkflowCollectionItem>();
            foreach (PozadavekTyp pozadavekTyp in typeof(PozadavekTyp).GetEnumValues())
            {
                if ((typyWf == null) || (typyWf.IndexOf(pozadavekTyp.ToString()) != -1))
                {
                    // A customer check picks which one of the two types is left out: plandovol for
                    // the matching customer, konflikt for all others.
                    if (AlriDor.Zakaznik.IsCurrent("DALRANIA"))
                    {
                        if (pozadavekTyp == PozadavekTyp.plandovol) continue;
                    }
                    else if (pozadavekTyp == PozadavekTyp.konflikt) continue;

                    if (pozadavekTyp != PozadavekTyp.nespecifikovano)
                    {
                        // A WorkflowMaster built from the type name alone resolves its master id
                        // from the type, and it throws if none exists. Such an exception escapes
                        // this constructor, so no collection is built at all.
                        WorkflowMaster master = new WorkflowMaster(0, pozadavekTyp.ToString(), null);
                        WorkflowCollectionItem item;
                        item = new WorkflowCollectionItem();
                        item.Type = pozadavekTyp;
                        item.Workflow = master;
                        // The Stavy mode loads every state of the master. In the IdPravaProhlizeni
                        // mode Stavy is not assigned here, and any other mode sets an empty list.
                        if (par == InitParam.Stavy)
                        {
                            item.Stavy = AlriDor.Pozadavky.workfl_stavy.NactiStavy(item.Workflow.IdMaster);
                        }
                        else if (par == InitParam.IdPravaProhlizeni)
                        {
                            int? id_prava_prohlizeni = null;
                            // The class is looked up by the name "AlriDor.Pozadavky.Pozadavek"
                            // followed by the enum name. Type.GetType without an assembly name
                            // searches only the calling assembly and the core library, and a type
                            // that is not found is left out of the collection.
                            System.Type ptype = System.Type.GetType("AlriDor.Pozadavky.Pozadavek" + item.Type.ToString());
                            if (ptype == null)
                            {
                                continue;
                            }
                            // Requires a public parameterless constructor. The instance is created
                            // only to read its public IdPravaProhlizeni property, and a null
                            // result stays null.
                            object p = Activator.CreateInstance(ptype);
                            object o_id_prava_prohlizeni = ptype.InvokeMember("IdPravaProhlizeni", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty, null, p, new object[] { });
                            if (o_id_prava_prohlizeni != null) id_prava_prohlizeni = (int)o_id_prava_prohlizeni;
                            item.IdPravaProhlizeni = id_prava_prohlizeni;
                        }
                        else
                        {
                            item.Stavy = new List<Str_workfl_stavy>();
                        }
                        this._items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the states of all items and keeps only the first row for each state code, in item
        /// order. A later type's row with the same code is dropped even when its phase or
        /// description differs.
        /// </summary>
        public List<Str_workfl_stavy> GetStavy()
        {
            List<Str_workfl_stavy> stavy = new List<Str_workfl_stavy>();
            foreach (WorkflowCollectionItem item in this.Items)
            {
                for (int i = 0; i < item.Stavy.Count; i++)
                {// existuje strom daneho stavu?
                    bool exist = false;
                    for (int j = 0; j < stavy.Count; j++)
                    {
                        if (stavy[j].stav == item.Stavy[i].stav)
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (exist == false)
                    {
                        Str_workfl_stavy str_stav;
                        str_stav = new Str_workfl_stavy();
                        str_stav = item.Stavy[i];
                        stavy.Add(str_stav);
                    }
                }
            }
            return stavy;
        }
        /// <summary>
        /// Returns the id of the first item whose enum name equals typ exactly. The result is null
        /// when no type matches or when that item has no id, for example because the collection was
        /// not built in the IdPravaProhlizeni mode.
        /// </summary>
        public int? GetIdProhlizeni(string typ)
        {
            int? id_prava = null;
            PozadavekTyp typPozadavku;
            for (int i = 0; i < this.Items.Count; i++)
            {
                typPozadavku = this.Items[i].Type;
                if (typPozadavku.ToString() == typ)
                {
                    return this.Items[i].IdPravaProhlizeni;
                }
            }
            return id_prava;
        }
        // vrací textovou podobu P daného stavu v dané fázi
        public string GetStavText(string typ, int faze, string stav)
        {
            // stav must not be null. The trimmed code is returned unchanged when no state of that
            // type and phase matches.
            stav = stav.Trim();
            string stav_txt = stav;

            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].Type.ToString() == typ)
                {
                    for (int j = 0; j < this.Items[i].Stavy.Count; j++)
                    {
                        if (this.Items[i].Stavy[j].stav == stav && this.Items[i].Stavy[j].faze == faze)
                        {
                            return this.Items[i].Stavy[j].popis;
                        }
                    }
                }
            }
            return stav_txt;
        }
        /// <summary>
        /// Returns null for a type that is not in the collection, including types that the
        /// constructor filtered out.
        /// </summary>
        public WorkflowMaster GetWorkflow(string typ)
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].Type.ToString() == typ)
                {
                    return this.Items[i].Workflow;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Loads a workflow definition together with, for an existing request, its header and last
    /// process row, and answers role and UI questions for the current user.
    /// </summary>
    [Author("XY", "2011-11-30")]
    public class WorkflowMaster
    {
        /// <summary>
        /// _str_hl and _str_proc are filled only for an existing request. For a type-only instance
        /// they keep their default values, so id_poz and FazePosl read as zero.
        /// </summary>
        private Str_workfl_master _str_master;
        private Str_workfl_hl _str_hl;
        private Str_workfl_proc _str_proc;
        private workfl_faze _fz;
        private workfl_stavy _stavy;
        private int _fazeMax;
        /// <summary>
        /// Caches the addressee check for the lifetime of the instance.
        /// </summary>
        private bool? _isAdresat;
        /// <summary>
        /// Has two modes. id_poz 0 with a type loads the definition at phase 1, and a positive
        /// id_poz loads the request. Any other combination throws, including a negative id_poz or
        /// id_poz 0 with an empty type.
        /// </summary>
        public WorkflowMaster(int id_poz, string typ, int? id_master = null)
        {
            if (id_poz == 0 && !string.IsNullOrEmpty(typ))
            {
                this._nactiMaster(id_master, typ);
                this._fz = new workfl_faze(this._str_master.IdMaster, 1);
                this._stavy = new workfl_stavy(this._str_master.IdMaster, 1);
                this._fazeMax = WorkflowStavy.GetMaxFazi(this.IdMaster);
            }
            else if (id_poz > 0)
            {
                workfl_hl hl = new workfl_hl();
                this._str_hl = hl.NaplnStrukturu(id_poz);
                // A header with master id 0 is treated as a request that does not exist in the
                // current database.
                if (this._str_hl.id_master == 0) throw new Exception("V aktuální databázi " + Globals.DBName + " neexistuje požadavek ID " + id_poz.ToString());
                this._nactiMaster(_str_hl.id_master, typ);
                this._str_proc = workfl_proc.NaplnStrukturuPodleIdPoz(this._str_hl.id_poz, true);

                // Phase choice: with no process row (id 0) the phase is 1, otherwise faze_akt if
                // it is set, otherwise next_faze of the last state in the last phase, or 0 when
                // that is null. For example a last row in phase 2 with state "X", whose next_faze
                // is 3, gives phase 3.
                int faze;
                if (this._str_proc.id == 0)
                    faze = 1;
                else if (this._str_proc.faze_akt != null)
                    faze = (int)this._str_proc.faze_akt;
                else
                {
                    workfl_stavy stavy = new workfl_stavy(this._str_hl.id_master, this._str_proc.faze);
                    faze = stavy[this._str_proc.stav].next_faze == null ? 0 : (int)stavy[this._str_proc.stav].next_faze;
                }

                this._fz = new workfl_faze(this._str_hl.id_master, faze);
                this._stavy = new workfl_stavy(this._str_hl.id_master, faze);
                // FazeMax is computed for the master as a whole and does not depend on the chosen
                // phase.
                this._fazeMax = WorkflowStavy.GetMaxFazi(this.IdMaster);
            }
            else
                throw new Exception("Nesprávně předané parametry do konstruktoru WorkflMaster");
        }
        public string Typ { get { return this._str_master.Typ; } }
        public Str_workfl_hl Hlav { get { return this._str_hl; } }
        public Str_workfl_proc Proc { get { return this._str_proc; } }
        /// <summary>
        /// A last phase of 0 means there is no process row yet. Then only a type-only instance
        /// (id_poz 0) counts as addressee; otherwise WorkflAdresat decides from the current or
        /// represented user, the last addressee and the request owner.
        /// </summary>
        public bool isAdresat()
        {
            if (this._isAdresat == null)
            {
                if (this.FazePosl == 0)
                    this._isAdresat = (this._str_hl.id_poz == 0);
                else
                    this._isAdresat = (WorkflAdresat.IsAdresat(Globals.OsCisloAktUserNeboZastupovany, this._str_proc.adresat, this._str_hl.id_poz, new AlriDor.Funkce.OSC_POMER() { Os_cislo = this._str_hl.os_cislo, Cislo_pom = this._str_hl.cislo_pom }, this._str_hl.id_os));
            }
            return (bool)this._isAdresat;
        }

        public bool isSpravce()
        {
            return isSpravce(this.Typ);
        }

        /// <summary>
        /// A superuser always passes. For "dochazka" the attendance superuser flag also counts, and
        /// for "sluzc" or "vydaje" the business-trip administrator check on the user counts.
        /// </summary>
        public static bool isSpravce(string typ)
        {
            return (Globals.SuperUser || ((typ == "dochazka") && (AlriDor.Dochazka.Dochazka.SuperUser)) || ((typ == "sluzc" || typ == "vydaje") && (AlriDor.Sluzebky.SlcFunkce.isSpravceSC(Globals.User))));
        }
        public bool isVydavatel()
        {
            // With no process row yet, the current user counts as the issuer.
            if (this.FazePosl == 0) return true;
            // The PozadavkyZastup parameter, read on every call, switches which personal number is
            // compared with the request owner.
            if (Parametry.ParametrCti("PozadavkyZastup") == "1")
                return (this._str_hl.os_cislo == Globals.OsCisloNeboZastupovany);
            return (this._str_hl.os_cislo == Globals.OsCisloAktUserNeboZastupovany);
        }
        public int IdMaster { get { return this._str_master.IdMaster; } }
        public string KodOs { get { return this._str_master.KodOS; } }
        public workfl_stavy StavyAkt { get { return this._stavy; } }
        /// <summary>
        /// Builds a fresh list on every read, and an existing request also creates a processing
        /// instance on each read.
        /// </summary>
        public List<Str_workfl_stavy> StavyAktPristupne
        {
            get
            {
                List<Str_workfl_stavy> stavy = new List<Str_workfl_stavy>();
                bool spravce = this.isSpravce();
                bool adresat = this.isAdresat();
                bool vydavatel = this.isVydavatel();
                foreach (var stav in this.StavyAkt.Stavy)
                {
                    // The pristup letters mean s for administrator, v for issuer, a for addressee
                    // and o for a user with none of those roles; a state whose pristup is null is
                    // never offered. For example pristup "va" is offered to an issuer who is not
                    // the addressee.
                    if (stav.pristup != null)
                    {
                        if ((stav.pristup.Contains("s") && spravce) || (stav.pristup.Contains("v") && vydavatel) || (stav.pristup.Contains("a") && adresat) || (stav.pristup.Contains("o") && !vydavatel && !adresat && !spravce)) // pokud je stav nepristupny pro nikoho, tak je pristupny pro ostatni uzivatele
                        {
                            stavy.Add(stav);
                        }
                    }
                }

                // For an addressee or administrator of an existing request, a state returning the
                // request to the previous phase is appended when the request type enables offering
                // previous resolvers and GetZpetFazi finds such a state.
                if ((adresat || spravce) && _str_hl.id_poz > 0)
                {
                    PozadavekZpracovaniAbstract instProc = (PozadavekZpracovaniAbstract)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(this._str_hl.typ, this._str_hl.id_poz);
                    if (instProc.NabizetPredchoziResiteleKVraceni.Enabled)
                    {
                        Str_workfl_stavy? zpetVeFazi = AlriDor.Pozadavky.WorkflowProces.GetZpetFazi(this.IdMaster, this._str_hl.id_poz);
                        if (zpetVeFazi != null) stavy.Add((Str_workfl_stavy)zpetVeFazi);
                    }
                }
                    
                
                return stavy;
            }
        }
        public string Nazev { get { return this._str_master.Nazev; } }
        /// <summary>
        /// FazeZprac is the phase chosen in the constructor; FazePosl is the phase recorded in the
        /// last process row.
        /// </summary>
        public int FazeZprac { get { return this._fz.Faze; } }
        public int FazeMax { get { return this._fazeMax; } }
        public string StavPosl { get { return this._str_proc.stav; } }
        public int FazePosl { get { return this._str_proc.faze; } }
        public string AdresatPosl { get { return this._str_proc.adresat; } }
        public string SysStavPosl { get { return this._str_proc.sys_stav; } }

        /// <summary>
        /// The caller supplies IdMaster. Type, name and code pass through InputChecker with limits
        /// of 10, 50 and 10, an empty name is stored as "-", and the row records the current time
        /// and user.
        /// </summary>
        public static void Insert(AlriDor.Pozadavky.Str_workfl_master str)
        {
            str.Typ = AlriDor.Security.InputChecker.Text(str.Typ, 10, "str.Typ");
            str.Nazev = AlriDor.Security.InputChecker.Text(str.Nazev, 50, "str.Nazev");
            str.KodOS = AlriDor.Security.InputChecker.Text(str.KodOS, 10, "str.KodOS");
            if (String.IsNullOrEmpty(str.Nazev)) { str.Nazev = "-"; }
            string sCas = AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now);
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("insert into workfl_master (id, typ, nazev, kod_os, cas, zapsal) values (" +
            AlriDor.Data.SqlPrikaz.ValueToString(str.IdMaster) + "," +
            AlriDor.Data.SqlPrikaz.ValueToString(str.Typ) + "," +
            AlriDor.Data.SqlPrikaz.ValueToString(str.Nazev) + "," +
            AlriDor.Data.SqlPrikaz.ValueToString(str.KodOS) + "," +
            AlriDor.Data.SqlPrikaz.ValueToString(sCas) + "," +
            AlriDor.Data.SqlPrikaz.ValueToString(AlriDor.Globals.OsCisloAktUser) +
            ")", true);
        }
        /// <summary>
        /// Replaces a definition in one transaction. Leftovers at the negated id are removed, the
        /// current rows are moved to it, the new rows are inserted, and then the moved rows are
        /// deleted. For IdMaster 5 the old definition is parked at -5.
        /// </summary>
        public static void Insert(Str_workfl_master str_m, List<Str_workfl_faze> str_f, List<Str_workfl_stavy> str_st, Str_workfl_spolecne str_spol)
        {
            using (AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                int id_m_tmp = str_m.IdMaster * (-1);
                try
                {
                    // Clears anything still stored under the negated id so the move below does not
                    // mix old parked rows with the current ones.
                    AlriDor.Pozadavky.WorkflowMaster.DeleteWorkflow(id_m_tmp);
                    AlriDor.Pozadavky.WorkflowMaster.ChangeIdMaster(str_m.IdMaster, id_m_tmp);
                    AlriDor.Pozadavky.WorkflowMaster.Insert(str_m);
                    AlriDor.Pozadavky.workfl_faze.Insert(str_f);
                    AlriDor.Pozadavky.WorkflowStavy.Insert(str_st);
                    AlriDor.Pozadavky.WorkflowMaster.DeleteWorkflow(id_m_tmp);
                    // Zero marks that the old rows are gone, so the catch block does not try to
                    // restore them.
                    id_m_tmp = 0;
                    // Removes template blobs (use 106, no owner) that no phase row references any
                    // longer through id_sablony.
                    AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from info_blob where pouziti=106 and os_cislo=0 and id not in(select id_sablony from workfl_faze where id_sablony is not null)");
                    string sn_starthodbefexp = "WorkflStartNotif";
                    // Three global parameters are stored with the definition: the notice start
                    // before expiry, the notice interval, and automatic closing saved as "a" or
                    // "n".
                    string sv_starthodbefexp = str_spol.NotifStartHodBeforeExpirace.ToString();
                    AlriDor.Parametry.ParametrUloz(sn_starthodbefexp, sv_starthodbefexp);
                    string sn_notifintervalhod = "WorkflInterNotif";
                    string sv_notifintervalhod = str_spol.NotivIntervalHod.ToString();
                    AlriDor.Parametry.ParametrUloz(sn_notifintervalhod, sv_notifintervalhod);
                    string sv_autuzav = "n";
                    if (str_spol.AutUzavirani) sv_autuzav = "a";
                    string sn_autuzav = "WorkflAutUzavir";
                    AlriDor.Parametry.ParametrUloz(sn_autuzav, sv_autuzav);
                    AlriDor.Data.SqlPrikaz.Commit();
                }
                catch
                {
                    // After the rollback, if rows still exist at the parked negated id, whatever
                    // sits at the real id is deleted and the parked rows are moved back before the
                    // original exception is rethrown.
                    AlriDor.Data.SqlPrikaz.Rollback();
                    if (id_m_tmp != 0)
                    {
                        int? id_m_db = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select count(*) from workfl_master where id=" + AlriDor.Data.SqlPrikaz.ValueToString(id_m_tmp));
                        if (id_m_db > 0)
                        {
                            AlriDor.Pozadavky.WorkflowMaster.DeleteWorkflow(str_m.IdMaster);
                            AlriDor.Pozadavky.WorkflowMaster.ChangeIdMaster(id_m_tmp, str_m.IdMaster);
                        }
                    }
                    throw;
                }
            }
        }
        /// <summary>
        /// Deletes a master and all of its child rows. Use-39 blobs are removed both through the
        /// states' email-note ids and through cislo_pom, while use-106 blobs are left in place. No
        /// cache entry is cleared; ClearCache does that.
        /// </summary>
        public static void DeleteWorkflow(int id_master)
        {
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from workfl_stavy_podm where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master));
            // Must run before the workfl_stavy delete, because its subquery reads the ids from
            // those rows.
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from info_blob where pouziti=39 and id in(select id_email_pozn from workfl_stavy where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master) + ")");
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from info_blob where pouziti=39 and cislo_pom=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from workfl_stavy where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from workfl_faze where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from workfl_faze_un where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from workfl_master where id=" + AlriDor.Data.SqlPrikaz.ValueToString(id_master));
        }
        /// <summary>
        /// Renumbers the master row and every child table, plus the use-39 and use-106 blobs linked
        /// through cislo_pom, so that Insert can park and restore a whole definition.
        /// </summary>
        public static void ChangeIdMaster(int old_id_master, int new_id_master)
        {
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update workfl_master set id=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where id=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update workfl_faze set id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update workfl_faze_un set id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update workfl_stavy set id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update workfl_stavy_podm set id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where id_master=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update info_blob set cislo_pom=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where pouziti=39 and cislo_pom=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update info_blob set cislo_pom=" + AlriDor.Data.SqlPrikaz.ValueToString(new_id_master) + " where pouziti=106 and cislo_pom=" + AlriDor.Data.SqlPrikaz.ValueToString(old_id_master));
        }
        /// <summary>
        /// Loads the states of every phase of this master, not only the current one.
        /// </summary>
        public workfl_stavy GetStavyProVsechnyFaze()
        {
            return new workfl_stavy(this._str_master.IdMaster);
        }
        /// <summary>
        /// Vrací informace o oznamování v daných stavech
        /// </summary>
        public static List<Str_workfl_email_pozn> GetEmailPozn(int id_master, int faze, string stav)
        {
            return workfl_stavy.GetEmailPozn(id_master, faze, stav);
        }
        /// <summary>
        /// Lets a caller of Get_UN choose the role explicitly instead of having it worked out.
        /// </summary>
        public enum WorkflowStatutPrihlaseneho
        {
            Spravce,
            Adresat,
            Vydavatel,
            Ostatni
        }

        public static int GetIdProTyp(string typ)
        {
            typ = AlriDor.Security.InputChecker.Text(typ, 10, "typ");
            return PozadavkyTypy.SysStringToId(typ);
        }
        /// <summary>
        /// Vrací pole s definicí UN pro aktuální stav 
        /// </summary>
        public List<Str_workfl_UI> Get_UN()
        {
            // Priority is administrator, then addressee, then issuer (only when the issuer list is
            // not empty), then everyone else. For example a user who is both issuer and addressee
            // gets the addressee settings.
            if (this.isSpravce())
                return this._fz.UN_Spravce;
            else if (this.isAdresat())
                return this._fz.UN_Adresat;
            else if (this.isVydavatel() && this._fz.UN_Vydavat.Count > 0)
                return this._fz.UN_Vydavat;
            else
                return this._fz.UN_Ostatni;
        }
        public void Set_UN(System.Web.UI.Page page, string controlName, string controlProperty, string val)
        {
            Type pageType = page.GetType();
            // The page class must have a public instance method Set_UN taking three strings;
            // otherwise reflection throws a MissingMethodException.
            pageType.InvokeMember("Set_UN", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod, null, page, new object[] { controlName, controlProperty, val });
        }
        public string Get_UN(string page, string controlName, string property)
        {
            // The value is always lower-cased; the overload with the bool flag can keep the
            // original case.
            return WorkflUISettings.GetValue(this.Get_UN(), page, controlName, property).ToLower();
        }
        public string Get_UN(string page, string controlName, string property, bool lower)
        {
            string value;
            value = WorkflUISettings.GetValue(this.Get_UN(), page, controlName, property);
            if (lower) value = value.ToLower();
            return value;
        }
        public string Get_UN(string page, string controlName, string property, WorkflowStatutPrihlaseneho statut)
        {
            List<Str_workfl_UI> item;
            switch (statut)
            {
                case WorkflowStatutPrihlaseneho.Spravce: item = this._fz.UN_Spravce; break;
                case WorkflowStatutPrihlaseneho.Adresat: item = this._fz.UN_Adresat; break;
                case WorkflowStatutPrihlaseneho.Vydavatel: item = this._fz.UN_Vydavat; break;
                case WorkflowStatutPrihlaseneho.Ostatni: item = this._fz.UN_Ostatni; break;
                // Returns null for an enum value outside the four roles.
                default: return null;
            }
            return WorkflUISettings.GetValue(item, page, controlName, property).ToLower();
        }
        /// <summary>
        /// Parses every non-empty un column of a master in the format
        /// "[control:property=value]...". For example "[btn:Visible=false][txt:Enabled=true]" gives
        /// two attributes, and a null phase becomes 0.
        /// </summary>
        public static UNAll GetUNAll(int id_master)
        {
            UNAll retVal = new UNAll();
            string sqlcmd =
                @"SELECT faze, ident, un FROM workfl_faze_un where id_master = @id_master and un is not null";
            ParametryPrikazu pc = new ParametryPrikazu();
            pc.Add(new VelmeZoInt32("id_master", id_master));
            using (var dr = SqlPrikaz.ExecuteReader(sqlcmd, pc))
            {
                while (dr.Read())
                {
                    int faze = GetNullOrData.GetInt32(dr, "faze", 0);
                    string ident = GetNullOrData.GetString(dr, "ident").SafeTrim();
                    string un = GetNullOrData.GetString(dr, "un").SafeTrim();
                    if (!string.IsNullOrEmpty(un))
                    {
                        var item = new UNAllItem() { Faze = faze, Ident = ident };
                        retVal.Items.Add(item);
                        un
                            .Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries)
                            .ToList()
                            .ForEach(aa =>
                            {
                                // A value containing "=" or an empty value does not split into
                                // exactly two parts and throws. Since brackets are separators,
                                // neither part can contain "[" or "]".
                                var items = aa.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                              
                                if (items.Length == 2)
                                {
                                    var names = items[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (names.Length == 2)
                                    {
                                        item.Attributes.Add(new UNAllItemAttribute() { ControlName = names[0], PropertyName = names[1], Value = items[1] });
                                    }
                                    else throw new System.Exception("Chybný formát UN, měl by obsahovat dvě položky oddělené ':': " + items[0]);
                                }
                                else throw new System.Exception("Chybný formát UN, měl by obsahovat dvě položky oddělené '=': " + aa);
                            });

                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Vrátí ID Info_Blob pro kopírování příloh přes všechny fáze WF
        /// </summary>
        public int? GetIdSablony { get { return this._fz.GetIdSablony; } }
        /// <summary>
        /// With the page check on, the page name is the text after the last dot of page.ToString();
        /// otherwise an empty page name is passed. The value is read for the current role and
        /// written back to the page through reflection.
        /// </summary>
        public void UN(System.Web.UI.Page page, bool kontrolovaPrislusnostKpage, string controlName, string propertyName)
        {
            string pageName = "";
            if (kontrolovaPrislusnostKpage)
            {
                int pos = page.ToString().LastIndexOf('.');
                if (pos > -1)
                    pageName = page.ToString().Substring(pos + 1);
            }
            string value = this.Get_UN(pageName, controlName, propertyName);
            this.Set_UN(page, controlName, propertyName, value);
        }
        public Str_workfl_stavy GetParamStavu(string stav)
        {
            Str_workfl_stavy retVal = new Str_workfl_stavy();
            // A null or empty code returns a default struct, the same as a code that is not found.
            if (string.IsNullOrEmpty(stav)) return retVal;
            stav = stav.Trim();
            // Reloads the states of the processing phase on every call rather than using StavyAkt.
            workfl_stavy stavy = new workfl_stavy(this.IdMaster, this.FazeZprac);
            foreach (var item in stavy.Stavy)
            {
                if (item.stav == stav)
                {
                    return item;
                }
            }
            return retVal;
        }
        public static void ClearCache(int id_master)
        {
            // This key has the same format as the one _nactiMaster reads and writes, so call this
            // after changing a definition to make the next load read the database.
            CacheInfo.RemoveItemFromCache("workfl_master.id_" + id_master.ToString());
            CacheInfo.RemoveItemFromCache("workfl_faze." + id_master.ToString());
            CacheInfo.RemoveItemFromCache("workfl_stavy." + id_master.ToString());
        }

        public Str_workfl_stavy GetAktualniStavProAS()
        {
            // Returns the first state of the current phase marked with sys_stav_as, or a default
            // struct when none is marked.
            return this._stavy.Stavy.Where(aa => aa.sys_stav_as == true).FirstOrDefault();
        }

        private void _nactiMaster(int? id_master, string typ)
        {
            // typ is checked against a 10-character limit even when id_master is given.
            typ = AlriDor.Security.InputChecker.Text(typ, 10, "typ");
            string sqlcmd = "";
            // A missing or zero id is resolved from the type; if neither the id nor the type
            // yields an id, an exception is thrown.
            if (!id_master.HasValue || id_master == 0)
            {
                if (string.IsNullOrEmpty(typ))
                    throw new Exception("WorkflowMaster: není předán argument id_master ani typ!");
                id_master = PozadavkyTypy.SysStringToId(typ);
            }
            if (!id_master.HasValue || id_master == 0)
                throw new Exception("WorkflowMaster: nepodařilo se zjistit id_master pro typ " + typ + "!");

            object item = CacheInfo.GetItemFromCache("workfl_master.id_" + id_master.ToString());
            if (!(item == null))
            {
                Str_workfl_master polozka = (Str_workfl_master)item;
                this._str_master = polozka;
            }
            else
            {
                sqlcmd = "Select id, typ, nazev, kod_os from workfl_master where id=" + SqlPrikaz.ValueToString(id_master);
                IDataReader rdr = null;
                try
                {
                    rdr = SqlPrikaz.ExecuteReader(sqlcmd);
                    // If no row is found, _str_master keeps its default value with IdMaster 0. A
                    // null id column gives -1.
                    if (rdr.Read())
                    {
                        this._str_master.IdMaster = GetNullOrData.GetInt32(rdr, 0, -1);
                        this._str_master.Typ = GetNullOrData.GetString(rdr, 1, "").Trim();
                        this._str_master.Nazev = GetNullOrData.GetString(rdr, 2, "").Trim();
                        this._str_master.KodOS = GetNullOrData.GetString(rdr, 3, "").Trim();
                    }
                }
                finally
                {
                    // The reader is closed and disposed even when Read or a column read throws.
                    if (rdr != null)
                    {
                        if (!rdr.IsClosed) rdr.Close();
                        rdr.Dispose();
                    }
                }
                // Whatever was read is cached, including the default struct when no row exists,
                // until ClearCache removes it.
                CacheInfo.AddItemToCache("workfl_master.id_" + id_master.ToString(), this._str_master);
            }
        }
    }
}
