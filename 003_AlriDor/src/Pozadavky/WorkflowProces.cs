/*
 * Runs one workflow step for a request: it works out the target state and next phase, runs
 * validations, resolves the addressee, inserts a workfl_proc record, and then runs the configured
 * actions, the request type's state router and the notification mails. KrokProcesu drives this
 * path. GetNextFaze takes the step either from the back-step history built by GetZpetFazi (for
 * codes with the "idf_" prefix) or from the current phase's state definitions, where the first
 * true condition expression can override them. Behaviour that depends on the request type is
 * reached by reflection on the class named "AlriDor.Pozadavky.Pozadavek" plus the type code.
 * Validation failures are reported through the session variable "ValidationError", and each
 * notification mail is built under the recipient's culture, which is restored afterwards. The
 * KrokProcesuTrans wrappers run a step inside a transaction, and the remaining static methods
 * build DataTables for data-bound lists.
 */
using System;
using ExpressionEvaluator;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Data;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;

using System.Reflection;
using AlriDor.Security;
using System.Data.Common;
using ExpressionEvaluator;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Extensions;
using AlriDor.Email;
using AlriDor.Prava;
using AlriDor.Exceptions;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;


namespace AlriDor.Pozadavky
{
    public class WorkflowProces
    {
        /// <summary>
        /// Prefix that marks a requested state as a step back. GetZpetFazi puts it in front of the
        /// state identifier of the record it proposes, and GetNextFaze strips it again. For
        /// example, "idf_schvaleny" asks to return to the phase in which "schvaleny" was recorded.
        /// </summary>
        public const String IdentFazeZpet = "idf_";
        
        public static String ExtCallURL
        {
            get
            {
                // Read from Parametry each time the property is accessed; this class keeps no
                // copy.
                return Parametry.ParametrCti("ExtCallURL");
            }
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable Retrieve(int id_poz)
        {
            // GetZpetFazi depends on this table providing the columns dt_datum_cas, faze,
            // faze_akt, sys_stav, stav_ident, oznam, adresat and vyraz.
            return workfl_proc.Retrieve(id_poz);
        }

        public static Boolean KrokProcesu(int id_poz, string as_stav, decimal adc_adresat = 0, string as_duvod = "", string as_adresat = "")
        {
            // Passes no overrides for resitel, zapsal, datum or cas, so the record keeps the
            // defaults from the Str_workfl_proc constructor. sendmail is true, so notifications go
            // out after the step.
            return KrokProcesu(id_poz, as_stav, adc_adresat, as_duvod, as_adresat, null, null, null, null, true);
        }

        /// <summary>
        /// Returns true only when workfl_proc.Insert gives a positive id. It returns false without
        /// inserting when no next phase is found or validation fails. When the workflow has no
        /// previous phase (FazePosl == 0), those same cases throw NoticeException instead, so a
        /// first step cannot fail silently.
        /// </summary>
        [DataObjectMethod( DataObjectMethodType.Insert, false )]
        public static Boolean KrokProcesu( int id_poz, string as_stav, decimal adc_adresat, string as_duvod, string as_adresat, decimal? resitel, decimal? zapsal, DateTime? datum, string cas, bool sendmail )
        {
            //nekontrolujeme délku as_duvod, jelikož tu controle výše již vytvoří chybu
            as_stav = InputChecker.Text(as_stav, 16, "stav");
            as_duvod = InputChecker.Text(as_duvod, "duvod");

            // These locals are filled either by the discussion branch or by GetNextFaze, and all
            // of them go into the record passed to workfl_proc.Insert. Any left null is stored as
            // null.
            int faze = 0;
            //Stav s identikatorem faze zpet
            int? faze_akt_stavu = null; 
            string adresat = null;
            string adresat_neupr = null;
            string oznam = null;
            
            string sys_stav = null;
            // Holds the requested state code only when "[all]" validation applies, in both of its
            // outcomes. It is stored beside sys_stav, so the participant's choice is kept even
            // when the workflow itself does not move.
            string sys_stav_divny = null;
            string vyraz = null;
            string akce = null;
            string validace = null;

            // The master supplies FazeZprac, FazePosl, StavPosl, AdresatPosl and SysStavPosl,
            // which decide the phase, the fallback values and whether failures throw or return
            // false.
            WorkflowMaster master = new WorkflowMaster(id_poz, "", null);
            // Latest process record of the request. The discussion branch reads its id to find
            // that step's resitel, and the customer-specific validation reads its state and phase.
            Str_workfl_proc procStav = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz, as_duvod != null);
            Str_workfl_proc str;

            // A discussion post keeps the phase at FazeZprac and evaluates no conditions,
            // validations or actions. sys_stav, vyraz, akce and validace stay null in the inserted
            // record.
            if (as_stav == "diskuse")
            {
                faze = master.FazeZprac;

                //u diskuze faze zústává stejná, nastavujemee ji na aktuální fazi
                faze_akt_stavu = master.FazeZprac;

                // Addressee precedence for a discussion post: an explicit personal number, then
                // the text addressee, then (when master.isAdresat() holds) the resitel of the
                // current record, and otherwise the last addressee. For example, adc_adresat 1234
                // gives "[oc=1234]". If the resitel lookup returns null, adresat stays null and no
                // addressee resolution runs below.
                if (adc_adresat != 0)
                    adresat = "[oc=" + adc_adresat.ToString() + "]";
                else if (!String.IsNullOrEmpty(as_adresat))
                    adresat = as_adresat;
                else if (master.isAdresat())
                {
                    ParametryPrikazu pars = new ParametryPrikazu();
                    // Both values are bound as command parameters through AddPar, and the single
                    // resitel column is read as a nullable decimal.
                    decimal? resitelKroku = SqlPrikaz.ExecuteScalar<decimal?>("select resitel from workfl_proc where id_poz=" + SqlPrikaz.AddPar(id_poz, ref pars) + " and id=" + SqlPrikaz.AddPar(procStav.id, ref pars), ref pars);
                    if (resitelKroku != null)
                    {
                        adresat = "[oc=" + resitelKroku.ToString() + "]";
                    }
                }
                else
                    adresat = master.AdresatPosl;

                // For a discussion post, the unresolved text and the notification expression are
                // both the chosen addressee, so the mail goes to the same people who see the post.
                adresat_neupr = adresat;
                oznam = adresat;
            }
            else
            {
                //v případě obdrženém z další fáze načíst další fázi
                object pozadavek = Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + master.Typ), id_poz);

                faze = master.FazeZprac;
                // as_stav is passed by ref, so a back step such as "idf_x" comes back as "x", and
                // that plain code is what gets stored and used for texts.
                if (!GetNextFaze(master, ref as_stav, pozadavek, out sys_stav, out vyraz, out faze_akt_stavu, out adresat, out oznam, out validace, out akce))
                {
                    // The state description from GetParamStavu is used only to build the error
                    // message.
                    if (master.FazePosl == 0)
                        throw new NoticeException("Stav " + master.GetParamStavu(as_stav).popis + " nebyl nastaven, nepodařilo se určit další krok!");
                    return false;
                }
                else
                {
                    //pokud je as_adresat nastaven, tak zkusit tento adresta vzít
                    adresat_neupr = adresat;
                    Boolean validate_ok = true;
                    string chyba_validace = null;

                    // "[all]" means the step completes only when every addressee, other than the
                    // current or represented user, has already recorded a substate in the last
                    // phase. Otherwise the record is written with the previous state, addressee,
                    // phase and system state, so it records only this participant's choice in
                    // sys_stav_divny while the workflow stays where it is.
                    if (validace != null && validace == "[all]")
                    {
                        if (_allAdresatiKromPrihlasenehoNastaviliSubstav(id_poz, master.FazePosl, master.AdresatPosl))
                        {
                            sys_stav_divny = as_stav;
                        }
                        else
                        {

                            //pokud nenastali všichni všem, vracím to nazpátek a nemění se jim stav 
                            sys_stav_divny = as_stav;
                            // The overrides from adc_adresat and as_adresat further down still
                            // replace this restored addressee when they are given.
                            as_stav = master.StavPosl;
                            adresat = master.AdresatPosl;
                            faze = master.FazePosl;
                            faze_akt_stavu = master.FazePosl;
                            sys_stav = master.SysStavPosl;
                        }

                    }
                    else
                    {
                        // Reflective validation that applies only to one customer code and only to
                        // attendance (dochazka) requests. A failure returns false straight away,
                        // without the FazePosl == 0 exception used for the expression validation.
                        if (Zakaznik.IsCurrent("JALRALIX") && PozadavkyTypy.SysStringToEnum(master.Typ) == PozadavekTyp.dochazka) validate_ok = _provedValidaci(id_poz, as_stav, procStav);

                        if (!validate_ok) return false;

                        // chyba_validace collects the messages of all failed expressions, and the
                        // same text is also left in the session.
                        validate_ok = ProvedValidaci(master, pozadavek, validace, out chyba_validace);
                    }

                    if (!validate_ok)
                    {
                        if (master.FazePosl == 0)
                            throw new NoticeException("Stav " + master.GetParamStavu(as_stav).popis + " nebyl nastaven, neboť neprošel validací: " + chyba_validace);
                        return false;
                    }
                    //pokud proběhla validace v pořádku
                    if (validate_ok)
                    {
                        // Caller overrides are applied only after validation has passed, and after
                        // adresat_neupr has already saved the addressee from the definition. So
                        // the record keeps both the configured value and the one actually used.
                        if (adc_adresat != 0)
                            adresat = "[oc=" + adc_adresat.ToString() + "]";
                        else if (!String.IsNullOrEmpty(as_adresat))
                            adresat = as_adresat;

                        //ošetření je-li oznam [npm]
                        if (!String.IsNullOrEmpty(oznam) && oznam.Contains("[npm]"))
                            oznam = oznam.Replace("[npm]", 
                                String.Format("[id={0}]",
                                    WorkflAdresat.NadrizenemistoProNPM(id_poz)));
                    }
                }
            }
            // When resolution fails, an error mail is always attempted. If the parameter
            // AdresatValidate is "a", the step stops: the exception is rethrown on the first
            // phase, and otherwise the message goes to the session and false is returned. With any
            // other value, the step continues with adresat still holding the unresolved
            // expression.
            if (!String.IsNullOrEmpty(adresat))
            {
                try
                {
                    //přepsani 0=>noc, n=> npm, c=>aktuální uživatel...
                    adresat = WorkflAdresat.UpravAdresataProWorkflProc(master, adresat);

                }
                catch (Exception e)
                {                                        
                    string errform = e.Message;

                    if (Parametry.ParametrCti("AdresatValidate") == "a")
                    {
                        _ChybyNaEmailAdresatNenalezen(id_poz, master.GetParamStavu(as_stav).popis, adresat_neupr, errform);

                        if (master.FazePosl == 0)
                            throw;

                        SessionInfo.SetVariable("ValidationError",
                            "Nepodařilo se určit adresáta následujícího kroku!" + adresat_neupr + "<br/><br/> " + errform);

                        return false;
                    }

                    _ChybyNaEmailAdresatNenalezen(id_poz, master.GetParamStavu(as_stav).popis, adresat_neupr, errform);
                }
            }

            // resitel, zapsal, datum and cas replace the constructor defaults only when they are
            // supplied. An empty cas counts as not supplied.
            str = new Str_workfl_proc(id_poz, as_stav, sys_stav_divny, sys_stav, faze, adresat, as_duvod, vyraz, validace, akce, faze_akt_stavu, adresat_neupr, oznam, null);

            if (resitel != null)
            {
                str.resitel = resitel.Value;
            }
            if (zapsal != null)
            {
                str.zapsal = zapsal.Value;
            }
            if (datum != null)
            {
                str.datum = datum.Value;
            }
            if (!string.IsNullOrEmpty(cas))
            {
                str.cas = cas;
            }

            // The insert must come first, because OnKrokProcesu reloads the request using the new
            // record id to run actions, the router and mail.
            int id = workfl_proc.Insert(str);

            // Runs whatever id Insert returned; the return value reflects only whether that id was
            // positive.
            OnKrokProcesu(id, id_poz, as_stav, sendmail);
            return id > 0;
        }

        /// <summary>
        /// Metoda pro workflow.
        /// </summary>
        /// <param name="master">master workflow</param>
        /// <param name="stav">aktualni stav</param>
        /// <param name="pozadav">instance pozadavku pro vyhodnoceni vyrazu</param>
        /// <param name="sys_stav">hodnota pro pouziti v novem stavu (OUT)</param>
        /// <param name="vyraz">pouzity vyraz v podminkach (OUT)</param>
        /// <param name="next_faze">ID dalsi faze (OUT)</param>
        /// <param name="adresat">adresat v podminkach (OUT)</param>
        /// <param name="oznam">oznam (OUT)</param>
        /// <param name="validace">validace (OUT)</param>
        /// <param name="akce">akce (OUT)</param>
        /// <returns></returns>
        public static bool GetNextFaze(WorkflowMaster master, ref string stav, object pozadav, out string sys_stav, out string vyraz, out int? next_faze, out string adresat, out string oznam, out string validace, out string akce)
        {
            //Default insert
            sys_stav = null;
            // Every out value starts as null, so a false return leaves them all null for the
            // caller.
            adresat = null;
            oznam = null;
            next_faze = null;
            vyraz = null;
            validace = null;
            akce = null;

            //Zpet
            if (stav.StartsWith(IdentFazeZpet))
            {
                // The back step is used only when GetZpetFazi finds an earlier record. Otherwise
                // execution falls through, and the prefixed code is looked up among the current
                // states exactly as written.
                var stavy_proc_opt = GetZpetFazi(master.IdMaster, master.Hlav.id_poz);

                if (stavy_proc_opt.HasValue)
                {
                    var stav_proc = stavy_proc_opt.Value;

                    // Only the prefix is removed, so the caller receives the plain state
                    // identifier of the earlier record.
                    stav = stav.Substring(IdentFazeZpet.Length);
                    sys_stav = stav_proc.sys_stav;
                    next_faze = stav_proc.next_faze;
                    adresat = stav_proc.adresat;
                    oznam = stav_proc.oznam;
                    validace = stav_proc.validace;
                    akce = stav_proc.akce;
                    vyraz = stav_proc.vyraz;

                    return true;
                }
            }

            Str_workfl_stavy fazeStavy;

            string pom_stav = stav;
            // Str_workfl_stavy is a struct, so Find returns a default value with a null stav when
            // nothing matches. That is why the check below tests stav for emptiness rather than
            // for null.
            fazeStavy = master.StavyAkt.Stavy.Find(aa => aa.stav == pom_stav);

            if (String.IsNullOrEmpty(fazeStavy.stav))
            {
                // An unknown state throws only on the first phase and only for the types sluzc and
                // vydaje. Every other case returns false, and the caller decides what to do.
                if (master.FazePosl == 0)
                {
                    if (master.Typ == "sluzc" || master.Typ == "vydaje")
                    {
                        throw new AlriDor.Exceptions.NoticeException(String.Format("Stav {0} v kroku {1} neexistuje", stav, master.FazeZprac));
                    }
                }

                return false;
            }

            sys_stav = fazeStavy.sys_stav;
            // vyraz is an empty string when no condition matched, while the back-step branch
            // copies the stored expression instead.
            vyraz = "";

            next_faze = fazeStavy.next_faze;
            adresat = fazeStavy.adresat;
            oznam = fazeStavy.oznam;
            validace = fazeStavy.validace;
            akce = fazeStavy.akce;

            string podm_vyraz, podm_adresat, podm_oznam, podm_validace, podm_akce, podm_sys_stav;
            short? podm_next_faze;

            // V případě, že v DB jsou zapsány podmínky tak beru jimi, jinak si ponecham aktuální adresata z Str_workfl_stavy 
            if (_getNextFazePodminky(fazeStavy.podminky, pozadav, out podm_vyraz, out podm_next_faze, out podm_adresat, out podm_oznam, out podm_validace, out podm_akce, out podm_sys_stav))
            {
                vyraz = podm_vyraz;
                next_faze = podm_next_faze;
                adresat = podm_adresat;
                oznam = podm_oznam;
                validace = podm_validace;
                akce = podm_akce;

                if (!string.IsNullOrEmpty(podm_sys_stav))
                {
                    sys_stav = podm_sys_stav;
                }
            }

            return true;
        }

        public static Str_workfl_stavy? GetZpetFazi(int id_master, int id_poz)
        {
            // History ordered oldest first by dt_datum_cas, so the last element is the current
            // step. Field<DateTime> requires that column to be non-null in every row.
            List<DataRow> vsechnyStavyProUzivatele = Retrieve(id_poz).AsEnumerable().OrderBy(aa => aa.Field<DateTime>("dt_datum_cas")).ToList();

            // list vsech zaznamu workfl_proc
            if (vsechnyStavyProUzivatele == null || vsechnyStavyProUzivatele.Count == 0) return null;

            //pokud je aktualni stav ve stavu n,o,s, nelze se vratit
            string sysStav = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 1].Field<string>("sys_stav");

            // No back step is offered once the latest record has system state n, o or s.
            if (sysStav == "n" || sysStav == "o" || sysStav == "s") return null;

            // Počet stavů, které musejí být odstraněny z listu
            // Při průchodu listem pro každou fázi, která je větší než aktuální stav, je tento příznak zvýšen
            // Při každé shodě s aktuální fází se příznak sníží, dokud není nula
            int skipUpRule_count = 0;

            // Iteruji od posledního prvku, tedy sestupně
            for (int i = vsechnyStavyProUzivatele.Count - 1; i >= 0; i--)
            {
                // Walking from newest to oldest, a row with faze greater than faze_akt (itself a
                // back step) is removed and adds one to the counter. Each older row that is not a
                // back step is removed while the counter is positive, and each removal lowers it
                // by one. For example, with A(faze 1, akt 1), B(2, 2) and C(2, 1): C is removed
                // (count 1), B is removed (count 0), A stays, so only A remains and no back step
                // is returned.
                DataRow r = vsechnyStavyProUzivatele[i];
                int faze_akt = r.Field<int>("faze_akt");

                // Pokud je faze větší, musejí být odstraněny na listu všechny stavy, které byly po ní krok za krokem zaznamenány
                if (r.Field<int>("faze") > faze_akt)
                {
                    vsechnyStavyProUzivatele.RemoveAt(i);
                    skipUpRule_count++;
                }
                // Pokud existuje limit, který zajistí odstranění požadovaného stavu
                else if (skipUpRule_count > 0)
                {
                    vsechnyStavyProUzivatele.RemoveAt(i);
                    skipUpRule_count--;
                }
            }

            //Toto je možnost provedení zpět fáze
            if (vsechnyStavyProUzivatele.Count >= 2)
            {
                // Definitions are loaded for all phases, because the target row may belong to a
                // phase other than the current one. akce and validace come from the definition
                // that matches the target's phase and state identifier. If none matches,
                // FirstOrDefault yields a default struct and both are null.
                var s = new WorkflowMaster(id_poz, "", id_master).GetStavyProVsechnyFaze().Stavy;
                string stav_ident = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<string>("stav_ident");
                int fz = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<int>("faze");

                return new Str_workfl_stavy()
                {
                    id_master = id_master,
                    faze = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<int>("faze_akt"),
                    next_faze = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<int>("faze_akt"),
                    sys_stav = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<string>("sys_stav")?.SafeString()?.SafeTrim() ?? "",
                    stav = IdentFazeZpet + stav_ident,
                    oznam = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<string>("oznam"),
                    adresat = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<string>("adresat"),
                    akce = s.FirstOrDefault(aa => aa.faze == fz && aa.stav == stav_ident).akce,
                    validace = s.FirstOrDefault(aa => aa.faze == fz && aa.stav == stav_ident).validace,

                    popis = WebControlHelperProxy.ZmenaTextu("[%Zpět%]"),
                    vyraz = vsechnyStavyProUzivatele[vsechnyStavyProUzivatele.Count - 2].Field<string>("vyraz")
                };
            }

            // Also reached when the history empties to a single row, or to none.
            return null;
        }
        /// <summary>
        /// Evaluates the conditions in list order and takes the first one that is true. An
        /// expression that contains "pozadavek." is registered under that alias, and any other
        /// under "poz", so an expression can use only one of the two names. Returns false with
        /// empty-string outputs when podminky is null or nothing matches.
        /// </summary>
        private static bool _getNextFazePodminky(List<Str_workfl_stavy_podm> podminky, object pozadav, out string vyraz, out short? next_faze, out string adresat_choose, out string oznam, out string validace, out string akce, out string sys_stav)
        {
            adresat_choose = string.Empty;
            next_faze = null;
            vyraz = string.Empty;
            oznam = string.Empty;
            validace = string.Empty;
            akce = string.Empty;
            sys_stav = string.Empty;

            if (podminky != null)
            {
                foreach (Str_workfl_stavy_podm podm in podminky)
                {
                    var evaluator = new CompiledExpression()
                    {
                        StringToParse = podm.vyraz
                    };

                    if (evaluator.StringToParse.Contains("pozadavek."))
                    {
                        evaluator.RegisterType("pozadavek", pozadav);
                    }
                    else
                    {
                        evaluator.RegisterType("poz", pozadav);
                    }

                    evaluator.RegisterDefaultTypes();

                    try
                    {
                        // Convert.ToBoolean turns the result into a boolean: a null result counts
                        // as false, and the string "true" counts as true. Failures from parsing,
                        // evaluation or conversion are all wrapped with the expression text.
                        if (Convert.ToBoolean(evaluator.Eval()))
                        {
                            adresat_choose = podm.adresat;
                            next_faze = podm.next_faze;
                            vyraz = podm.vyraz;
                            oznam = podm.oznam;
                            validace = podm.validace;
                            akce = podm.akce;
                            sys_stav = podm.sys_stav;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Neplatný výraz v podmínkovém WF: " + podm.vyraz, ex);
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when each addressee resolved from oldadresat either has a record in the
        /// given phase with a non-empty substav and a resitel equal to their personal number, or is
        /// the current or represented user. An empty addressee list gives true.
        /// </summary>
        private static Boolean _allAdresatiKromPrihlasenehoNastaviliSubstav(int id_poz, int faze, string oldadresat)
        {
            workfl_hl wf_hl = new workfl_hl();
            Str_workfl_hl hl = wf_hl.NaplnStrukturu(id_poz);
            // Addressees are resolved against the request owner's personal number, employment
            // relation and person id read from the workflow header.
            var adresati = WorkflAdresat.GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, oldadresat, new OSC_POMER() { Os_cislo = hl.os_cislo, Cislo_pom = hl.cislo_pom }, hl.id_os, false, false, true, null);
            // Loaded once, before the loop, so each addressee is matched against the same list of
            // records.
            var probehleStavy = _probehleStavyProFazi(id_poz, faze);
            foreach (Adresat ad in adresati)
            {
                bool jeNalezen = false;
                foreach (Str_workfl_proc wp in probehleStavy)
                {
                    if (!String.IsNullOrEmpty(wp.substav))
                    {
                        if (wp.resitel == ad.OsCislo)
                        {
                            jeNalezen = true;
                            break;
                        }
                    }
                }
                if (!jeNalezen)
                {
                    //pokud to není přihlášený a na zastupování, tak to říkám že není Ok
                    if (ad.OsCislo != Globals.OsCisloAktUserNeboZastupovany)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Collects every record of the request in the given phase, with no filter on archiv or
        /// stav, and loads each one fully with a separate NaplnStrukturu call. A null id reads as
        /// 0.
        /// </summary>
        private static List<Str_workfl_proc> _probehleStavyProFazi(int id_poz, int faze)
        {
            List<Str_workfl_proc> rtn = new List<Str_workfl_proc>();
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select id from workfl_proc where id_poz=" + id_poz.ToString() + " and faze=" + faze.ToString(), null))
            {
                while (reader.Read())
                {
                    Str_workfl_proc s = workfl_proc.NaplnStrukturu(GetNullOrData.GetInt32(reader, 0, 0), false);
                    rtn.Add(s);
                }
            }
            return rtn;
        }

        private static void _ChybyNaEmailAdresatNenalezen(int id_poz, string stav, string adresat_neupr, string adr_error)
        {
            string emailChyby = Parametry.ParametrCti("ChybyNaEmail");
            // The report is sent only when the error address and both SMTP parameters (server and
            // sender) are set; otherwise the method does nothing.
            if (!String.IsNullOrEmpty(emailChyby) && !String.IsNullOrEmpty(Parametry.ParametrCti("Email SMTP")) && !String.IsNullOrEmpty(Parametry.ParametrCti("Email KSPortálu")))
            {
                string msg = "Nepodařilo se určit adresáta požadavku", detail = msg + " ID=" + id_poz.ToString() + ". Zkontrolujte nastavení WF a systemizaci PM!";
                // The discussion wording is used only when stav equals "diskuse". KrokProcesu
                // passes the state description here, not the code.
                if (stav == "diskuse")
                {
                    msg = "Nepodařilo se určit adresáta diskusního příspěvku";
                    detail = msg + " ID=" + id_poz.ToString() + ". Diskusní příspěvek nebyl nikomu odeslán!";
                }
                TMailBody mggg = new TMailBody(msg, "ID požadavku " + id_poz.ToString(), 0);
                mggg.IdPozadavku = id_poz;
                mggg.Detail = detail;
                mggg.OP1T = "Stav";
                mggg.OP1 = stav;
                mggg.OP2T = "Adresát";
                // The second line shows the unresolved expression mapped to NULL, followed by the
                // error text. For example: "[npm] => NULL no superior found".
                mggg.OP2 = String.Format("{0} => NULL {1}", adresat_neupr, adr_error);

                TMailMessage strzprava = new TMailMessage(emailChyby, "KS portál: Chyba workflow", "", VariantaMailu.Info);
                strzprava.SetBody(mggg);
                try
                {
                    strzprava.IdPoz = id_poz;
                    strzprava.Send();
                }
                catch
                {
                    // Send errors are swallowed unless the app setting EmailChybyZobrazovat is
                    // true. In that case the original exception is rethrown.
                    if (AppConfiguration.GetAppSetting<bool>("EmailChybyZobrazovat", false))
                    {
                        throw;
                    }
                }
            }
        }

        public static Boolean ProvedValidaci(WorkflowMaster master, object pozadav, string validace, out string errText)
        {
            errText = string.Empty;
            // Cleared first, so an error left in the session by an earlier step is not shown as if
            // this one had failed.
            SessionInfo.RemoveVariable("ValidationError");

            Boolean ok = true;

            // A general agenda lock fails every validation before any expression runs, including
            // an empty validace.
            if (ZamykaniAgend.GeneralZamekIsLocked())
            {
                SessionInfo.SetVariable("ValidationError", ZamykaniAgend.GeneralZamekLockedMessage);
                return false;
            }

            if (String.IsNullOrEmpty(validace)) return true;
            // For customer JALRALIX with master 3, validation strings containing ":" are skipped
            // here and return true.
            if (validace.Contains(":") && master.IdMaster == 3 && Zakaznik.IsCurrent("JALRALIX")) return true;
            // Every parsed expression is evaluated, with no stop at the first failure. Entries
            // with an empty Expression are skipped.
            List<WorkflowExpressionValidace> expresions = WorkflowValidace.Parse(validace);

            foreach (WorkflowExpressionValidace expr in expresions)
            {
                if (!String.IsNullOrEmpty(expr.Expression))
                {
                    var evaluator = new CompiledExpression()
                    {
                        StringToParse = expr.Expression
                    };

                    if (evaluator.StringToParse.Contains("pozadavek."))
                    {
                        evaluator.RegisterType("pozadavek", pozadav);
                    }
                    else
                    {
                        evaluator.RegisterType("poz", pozadav);
                    }
                    evaluator.RegisterDefaultTypes();

                    // Unlike the condition evaluation, errors from Eval or from the conversion are
                    // not wrapped here; they reach the caller unchanged.
                    Boolean ret = Convert.ToBoolean(evaluator.Eval());
                    if (!ret)
                    {
                        // Messages build up, each followed by "<br/><br/>", and the session
                        // variable is overwritten with the full text after each failure. So the
                        // session always shows every failure found so far.
                        errText += expr.ErrMessage + "<br/><br/>";
                        SessionInfo.SetVariable("ValidationError", errText);
                        ok = false;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Calls the public instance methods named by the "akce" validation entries for the
        /// record's state and phase. Each is called with (null, p) and must return a ValidaceError.
        /// The first failure puts its ErrorMessage in the session and returns false. The request
        /// object is built with its parameterless constructor.
        /// </summary>
        private static bool _provedValidaci(int id_poz, string stav, Str_workfl_proc str_proc)
        {
            SessionInfo.RemoveVariable("ValidationError");

            Str_pozadavek p = Pozadavek.NaplnStrukturyPozadavku(id_poz);

            Type type = Type.GetType("AlriDor.Pozadavky.Pozadavek" + p.Hlavicka.typ);
            object o = Activator.CreateInstance(type);
            WorkflowStavy stavy = new WorkflowStavy(id_poz, false);

            //do aplikace zanesl pochybení a omylem opustil fázi, která není na něj.
            if (Zakaznik.IsCurrent("JALRALIX") && str_proc.stav == "opravitp")
            {
                // For one customer code, a record in "opravitp" is looked up as "schvaleny" in
                // phase 3, so GetValidace returns the validations of that state.
                str_proc.stav = "schvaleny";
                str_proc.faze = 3;
            }

            // The lookup uses the state and phase of the existing record passed in. The requested
            // state in stav is used only in the customer-specific exception below.
            foreach (Str_workfl_akce val in stavy.GetValidace(str_proc.stav, str_proc.faze))
            {
                if (val.Typ == Workfl_akce_typy.akce)
                {
                    //Validace ho chce provést, ale ta není napsaná tak aby na ní prošla
                    if (Zakaznik.IsCurrent("JALRALIX") && stav == "opravitp" && val.Akce == "wf_khod")
                    {
                        // Returning here skips every validation still left in the list, not only
                        // this one.
                        return true;
                    }

                    WorkflowValidace.ValidaceError r = (WorkflowValidace.ValidaceError)type.InvokeMember(val.Akce, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, o, new object[] { null, p });
                    if (!r.Success)
                    {
                        SessionInfo.SetVariable("ValidationError", r.ErrorMessage);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Pokud dojde k chybe vyvola vyjimku!
        /// </summary>
        /// <param name="id_poz">ID pozadavku</param>
        /// <param name="stav">Kod stavu workflow</param>
        /// <param name="duvod">S</param>
        /// <param name="adresat">Pokud je znamy udej adresata, jinak ponech 0. V tom pripade se najde adresat automaticky.</param>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void KrokProcesuTrans(int id_poz, string stav, string duvod, decimal adresat)
        {
            // Forwards with an empty text addressee, so the addressee comes only from the number
            // or from automatic resolution.
            KrokProcesuTrans(id_poz, stav, duvod, adresat, "");
        }
        /// <summary>
        /// Pokud dojde k chybe vyvola vyjimku!
        /// </summary>
        /// <param name="id_poz">ID pozadavku</param>
        /// <param name="stav">Kod stavu workflow</param>
        /// <param name="duvod"></param>
        /// <param name="adresat">Pokud je znamy udej adresata, jinak ponech 0. V tom pripade se najde adresat automaticky. Uchovavn v db jako "[oc=" + adresat.ToString() + "]"</param>
        /// <param name="adresat_txt">Prepise adresat</param> 
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void KrokProcesuTrans(int id_poz, string stav, string duvod, decimal adresat, string adresat_txt = "")
        {
            stav = InputChecker.Text(stav, 16, "stav");
            duvod = InputChecker.Text(duvod, "duvod");

            // Commit and Rollback are called on SqlPrikaz rather than on tran, and the using block
            // disposes tran afterwards. Any exception, including a NoticeException from
            // KrokProcesu, rolls back and is rethrown. A false return from KrokProcesu is still
            // committed.
            using (var tran = SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    WorkflowProces.KrokProcesu(id_poz, stav, adresat, duvod, adresat_txt);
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
        /// Pokud dojde k chybe vyvola vyjimku!
        /// </summary>
        /// <param name="stav">Kod stavu workflow</param>
        /// <param name="duvod"></param>
        /// <param name="adresat">Pokud je znamy udej adresata, jinak ponech 0. V tom pripade se najde adresat automaticky.</param>
        /// <param name="original_id_poz">ID pozadavku</param>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void KrokProcesuTrans(string stav, string duvod, decimal adresat, int original_id_poz, int original_faze)
        {
            // The inputs are checked here and checked again by the overload that is called.
            stav = InputChecker.Text(stav, 16, "stav");
            duvod = InputChecker.Text(duvod, "duvod");
            KrokProcesuTrans(original_id_poz, stav, duvod, adresat);
        }


        /// <summary>
        /// Je pouze zapsán diskusní příspěvek, ale neprovádí se výpočet workflow! Ostatní volání jsou provedena
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="duvod"></param>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void KrokProcesuDiskuseTrans(string duvod, int id_poz)
        {
            duvod = InputChecker.Text(duvod, "duvod");

            // Empty or whitespace-only text writes nothing, and no mail is sent.
            if (string.IsNullOrWhiteSpace(duvod)) return;

            // decimal.Zero means no explicit addressee, so the discussion branch of KrokProcesu
            // chooses one.
            KrokProcesuTrans(id_poz, "diskuse", duvod, decimal.Zero);
        }

        /// <summary>
        /// Je pouze zapsán diskusní příspěvek, ale neprovádí se výpočet workflow! Ostatní volání jsou provedena
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="duvod"></param>
        /// <param name="adresat"></param>
        /// <param name="adresat_txt"></param>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void KrokProcesuDiskuseTrans(string duvod, int id_poz, decimal adresat, string adresat_txt)
        {
            duvod = InputChecker.Text(duvod, "duvod");

            if (string.IsNullOrWhiteSpace(duvod)) return;

            KrokProcesuTrans(id_poz, "diskuse", duvod, adresat, adresat_txt);
        }

        internal static Str_workfl_proc NaplnStrukturuPodleIdPoz(int id_poz)
        {
            // Finds the id of the record that is not archived and not a discussion post, with 0
            // passed as the fallback value, then loads that record.
            return NaplnStrukturu(SqlPrikaz.ExecuteScalarInt32(
                    @"select workfl_proc.id from workfl_proc 
                        where (workfl_proc.archiv is null or workfl_proc.archiv<>'a') and workfl_proc.id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and workfl_proc.stav<>'diskuse'", 0));
        }

        public Str_workfl_proc GetStav(int pozId)
        {
            // Same query as NaplnStrukturuPodleIdPoz, exposed as an instance method.
            return NaplnStrukturu(SqlPrikaz.ExecuteScalarInt32(
                 @"select id from workfl_proc 
                        where id_poz=" + SqlPrikaz.ValueToString(pozId) + @" and (archiv is null or archiv<>'a') and stav<>'diskuse'", 0));
        }
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable RetrieveDummy(int id_poz)
        {
            // One-row table that carries only id_poz, with stav and duvod left as DBNull, ready
            // for a form to fill in.
            DataTable res = new DataTable()
            {
                Columns = { { "id_poz", typeof(int) }, { "stav", typeof(string) }, { "duvod", typeof(string) } }
            };
            res.Rows.Add()["id_poz"] = id_poz;
            return res;
        }
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable RetrieveDummyDiskuse(int id_poz)
        {
            DataTable res = new DataTable()
            {
                Columns = { { "id_poz", typeof(int) }, { "duvod", typeof(string) }, { "adresat", typeof(decimal) }, { "adresat_txt", typeof(string) }, { "adresat_jmena", typeof(string) } }
            };

            // Defaults are set explicitly: empty texts and addressee 0, the value KrokProcesu
            // treats as no personal number.
            var r = res.Rows.Add();
            r["id_poz"] = id_poz;
            r["duvod"] = "";
            r["adresat"] = 0;
            r["adresat_txt"] = "";
            r["adresat_jmena"] = "";

            return res;
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable RetrieveAktFazeAdresat(int id_poz)
        {
            DataTable res = new DataTable();
            res.Columns.Add("id_poz", typeof(int));
            res.Columns.Add("faze", typeof(int));
            res.Columns.Add("faze_text", typeof(string));
            res.Columns.Add("adresat", typeof(string));
            res.Columns.Add("adresat_jmena", typeof(string));

            // For id_poz 0 or less, the table has its columns but no row.
            if (id_poz > 0)
            {
                workfl_hl hl = new workfl_hl();
                Str_workfl_hl master = hl.NaplnStrukturu(id_poz);

                Str_workfl_proc procStav = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz, false);

                string faze_text = "";
                string adresat_jmena = "";
                // The phase text comes from the phase definition of the request's master, and
                // stays empty when the record has no current phase.
                if (procStav.faze_akt.HasValue)
                {
                    workfl_faze wfa = new workfl_faze(master.id_master, procStav.faze_akt.Value);
                    faze_text = wfa.Popis;
                }
                if (procStav.adresat != null)
                {
                    // Resolved names are joined with ", ". For example, two addressees give "Novák
                    // Jan, Malá Eva".
                    adresat_jmena = string.Join(", ",
                        WorkflAdresat.GetJmenaAdresatu(id_poz, procStav.adresat, new OSC_POMER() { Os_cislo = master.os_cislo, Cislo_pom = master.cislo_pom }, master.id_os));
                }

                DataRow r = res.Rows.Add();
                r["id_poz"] = id_poz;
                // A missing phase or addressee is stored as DBNull, so bound controls show it as
                // empty.
                r["faze"] = procStav.faze_akt != null ? procStav.faze_akt : (object)DBNull.Value;
                r["faze_text"] = faze_text != null ? faze_text : (object)DBNull.Value;
                r["adresat"] = procStav.adresat != null ? procStav.adresat : (object)DBNull.Value;
                r["adresat_jmena"] = adresat_jmena != null ? adresat_jmena : (object)DBNull.Value;
            }

            return res;
        }

        /// <summary>
        /// Returns the resolved names of the current record's addressees, or an empty list when
        /// that record has no addressee.
        /// </summary>
        public static List<string> GetAdresati(int id_poz)
        {
            workfl_hl hl = new workfl_hl();
            Str_workfl_hl master = hl.NaplnStrukturu(id_poz);

            Str_workfl_proc procStav = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz, false);

            if (procStav.adresat != null)
            {
                return WorkflAdresat.GetJmenaAdresatu(id_poz, procStav.adresat, new OSC_POMER() { Os_cislo = master.os_cislo, Cislo_pom = master.cislo_pom }, master.id_os);
            }

            return new List<string>();
        }

        public Str_workfl_proc GetStav(decimal os_cislo, short cislo_pom, string typ, DateTime obdobi)
        {
            // typ is limited to 10 characters, and all filters are bound as command parameters.
            typ = InputChecker.Text(typ, 10, "typ");

            ParametryPrikazu pars = new ParametryPrikazu()
            {
                new VelmeZo("typ", DbType.String, typ),
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("obdobi", obdobi)
            };
            // Joins the header and body tables to find the request of one type for one person,
            // employment relation and period, leaving out archived records and discussion posts.
            // Returns 0 when no record is found.
            return NaplnStrukturu(SqlPrikaz.ExecuteScalar<int>(
                @"select workfl_proc.id from workfl_proc,workfl_body,workfl_hl 
                    where workfl_proc.id_poz=workfl_hl.id_poz 
                    and workfl_proc.id_poz=workfl_body.id_poz 
                    and (workfl_proc.archiv is null or workfl_proc.archiv<>'a') and workfl_hl.typ=@typ and workfl_hl.os_cislo=@os_cislo and workfl_hl.cislo_pom=@cislo_pom and workfl_body.obdobi=@obdobi and workfl_proc.stav<>'diskuse'", 0, ref pars));
        }

        public static Str_workfl_proc NaplnStrukturu(int id)
        {
            return workfl_proc.NaplnStrukturu(id, false);
        }


        /// <summary>
        /// For KrokProcesu, the actions come from the request's own definitions for the current
        /// record's state and phase. For VytvoreniTela, they come from the master definitions for
        /// the given phase and state, and faze is required. Any other source finds no actions and
        /// does nothing. Only actions whose ZdrojVolani equals the given source run.
        /// </summary>
        public static void ProvedAkce(ZdrojVolaniAkce zdroj, int id, int id_poz, string stav = null, int? faze = null)
        {
            // Invoke
            Str_pozadavek stPoz = Pozadavek.NaplnStrukturyPozadavku(id, id_poz);
            Type type = Type.GetType("AlriDor.Pozadavky.Pozadavek" + stPoz.Hlavicka.typ);
            object pozdadavek = Activator.CreateInstance(type);

            List<Str_workfl_akce> akcesProvedeni = new List<Str_workfl_akce>();
            if (zdroj == ZdrojVolaniAkce.KrokProcesu)
            {
                WorkflowStavy stavy = new WorkflowStavy(stPoz.Hlavicka.id_poz, false);
                akcesProvedeni = stavy.GetAkce(ref stPoz, stPoz.ProcesStav.stav, stPoz.ProcesStav.faze).Where(aa => aa.ZdrojVolani == zdroj).ToList();
            }
            else if (zdroj == ZdrojVolaniAkce.VytvoreniTela)
            {
                if (faze == null) throw new InvalidOperationException("ProveAkce volaná z ZdrojVolaniAkce.VytvoreniTela potřebuje nenulovou hodnotu v parametru faze");

                WorkflowStavy stavy = new WorkflowStavy(stPoz.Hlavicka.id_master, true);
                akcesProvedeni = stavy.GetAkce(faze, stav).Where(aa => aa.ZdrojVolani == zdroj).ToList();
            }

            foreach (Str_workfl_akce akce in akcesProvedeni)
            {
                // An "akce" action is a public instance method of the request type, called with
                // (null, stPoz) on a parameterless instance.
                if (akce.Typ == Workfl_akce_typy.akce)
                {
                    //akce.Akce je metoda pozadavku
                    type.InvokeMember(akce.Akce, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, pozdadavek, new object[] { null, stPoz });
                }
                else if (akce.Typ == Workfl_akce_typy.prop)
                {
                    CompiledExpression evaluator = null;
                    // A "prop" action is evaluated against a new instance built with id_poz. A new
                    // instance is created for each prop action.
                    object pozadavekProp = Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + stPoz.Hlavicka.typ), id_poz);

                    if (akce.ParalelWf)
                    {
                        // For parallel workflows, the expression is prefixed with "poz." after its
                        // double quotes are converted. For example, Stav = "a" becomes poz.Stav =
                        // 'a'.
                        string akceProp = _prevedUvozovkyProCompiledExpression(akce.Akce);

                        evaluator = new CompiledExpression()
                        {
                            StringToParse = "poz." + akceProp
                        };

                        evaluator.RegisterType("poz", pozadavekProp);
                        evaluator.RegisterDefaultTypes();
                    }
                    else
                    {
                        evaluator = new CompiledExpression()
                        {
                            StringToParse = akce.Akce
                        };

                        if (evaluator.StringToParse.Contains("pozadavek."))
                        {
                            evaluator.RegisterType("pozadavek", pozadavekProp);
                        }
                        else
                        {
                            evaluator.RegisterType("poz", pozadavekProp);
                        }

                        evaluator.RegisterDefaultTypes();
                    }

                    try
                    {
                        evaluator.Eval();
                    }
                    catch (Exception ex)
                    {
                        // Errors from evaluation are wrapped with the action text. Actions that
                        // ran before the failure are not undone here.
                        throw new Exception("Neplatný výraz v akci WF: " + akce.Akce, ex);
                    }
                }
            }
        }

        /// <summary>
        /// z textu valName == "valName"
        /// vrací valName == 'valName'
        /// </summary>
        /// <param name="akce"></param>
        /// <returns></returns>
        static private string _prevedUvozovkyProCompiledExpression(string akce)
        {
            // Each double quote is turned into a single quote and toggles the inside-a-string
            // flag. A single quote inside such a string becomes \'. For example, x == "O'Neil"
            // becomes x == 'O\'Neil', and single quotes outside double quotes are kept as they
            // are.
            bool isUvozovkaVnitr = false;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < akce.Length; i++)
            {
                char c = akce[i];
                if (c == '\"')
                {
                    isUvozovkaVnitr = !isUvozovkaVnitr;
                    sb.Append('\'');
                    continue;
                }

                if (c == '\'' & isUvozovkaVnitr)
                {
                    sb.Append("\\'");
                    continue;
                }

                sb.Append(c);
            }
            return sb.ToString();
        }


        private static void OnKrokProcesu(int id, int id_poz, string stav, bool sendmail)
        {
            stav = InputChecker.Text(stav, 16, "stav");

            // This request data is loaded before ProvedAkce runs, which loads its own copy. So the
            // router and the mail receive the state as it was before the actions ran.
            Str_pozadavek stPoz = Pozadavek.NaplnStrukturyPozadavku(id, id_poz);
            Type type = Type.GetType("AlriDor.Pozadavky.Pozadavek" + stPoz.Hlavicka.typ);
            object o = Activator.CreateInstance(type);

            // Order: actions first, then the type's ZmenaStavuRouter, then mail. An exception from
            // any of them leaves the record already inserted. Inside KrokProcesuTrans, that
            // exception makes the insert roll back.
            ProvedAkce(ZdrojVolaniAkce.KrokProcesu, id, id_poz);

            // krokuji wf
            type.InvokeMember("ZmenaStavuRouter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, o, new object[] { null, stPoz });

            if (sendmail)
            {
                CreateAndSendMail(ref stPoz, AdresatZdrojVolani.OnKrokProcesu);
            }
        }
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable StavyPozadavkuProTyp(int id_poz, Boolean emptyRow)
        {
            // Forwards with an empty type, so only the branch for an existing request can produce
            // rows.
            return StavyPozadavkuProTyp(id_poz, "", emptyRow);
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable StavyPozadavkuProTyp(int id_poz, string typ, Boolean emptyRow)
        {
            // sys_stav is left as DBNull when a state has none, and sys_stav2 holds its boolean
            // flag.
            DataTable res = new DataTable();

            res.Columns.Add("popis", typeof(string));
            res.Columns.Add("hodnota", typeof(string));
            res.Columns.Add("stav", typeof(string));
            res.Columns.Add("sys_stav", typeof(string));
            res.Columns.Add("sys_stav2", typeof(Boolean));
            DataRow r = null;
            // A new request (id_poz 0) needs a type to find its workflow. With id_poz 0 and an
            // empty type, only the optional empty row is produced.
            if (id_poz == 0 && !String.IsNullOrEmpty(typ))
            {
                WorkflowMaster master = new WorkflowMaster(id_poz, typ, null);

                foreach (Str_workfl_stavy stavy_akt in master.StavyAktPristupne)
                {
                    r = res.Rows.Add();
                    r["hodnota"] = stavy_akt.stav;
                    r["stav"] = stavy_akt.stav;
                    r["popis"] = stavy_akt.popis;
                    if (!String.IsNullOrEmpty(stavy_akt.sys_stav))
                        r["sys_stav"] = stavy_akt.sys_stav;
                    r["sys_stav2"] = stavy_akt.sys_stav2;
                }
            }
            else if (id_poz != 0)
            {
                WorkflowMaster master = new WorkflowMaster(id_poz, typ, null);

                foreach (Str_workfl_stavy stavy_akt in master.StavyAktPristupne)
                {
                    r = res.Rows.Add();
                    r["hodnota"] = stavy_akt.stav;
                    r["stav"] = stavy_akt.stav;
                    r["popis"] = stavy_akt.popis;
                    if (!String.IsNullOrEmpty(stavy_akt.sys_stav))
                        r["sys_stav"] = stavy_akt.sys_stav;
                    r["sys_stav2"] = stavy_akt.sys_stav2;
                }
            }

            // The empty row comes last and leaves sys_stav2 as DBNull.
            if (emptyRow)
            {
                r = res.Rows.Add();
                r["hodnota"] = "";
                r["popis"] = "";
                r["stav"] = "";
                r["sys_stav"] = "";
            }

            return res;
        }

        /// <summary>The states the request can move to; with nodel also the empty row (no change) at the end.</summary>
        public static DataTable StavyPozadavkuProTyp(int id_poz, Boolean nodel, string typ = "")
        {
            // A call with only (int, Boolean) resolves to the two-parameter overload rather than
            // this one, which needs its optional parameter. So this one is reached only when typ
            // is passed.
            return StavyPozadavkuProTyp(id_poz, typ, nodel);
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable StavyPozadavkuProTyp(int id_poz)
        {
            // Resolves to the (int, Boolean) overload with emptyRow true, so the list ends with
            // the blank row.
            return StavyPozadavkuProTyp(id_poz, true);
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable StavyPozadavku()
        {
            // The "vse" row comes first, followed by every state with a non-empty pristup across
            // all workflows in the collection. The same code can appear more than once.
            DataTable res = new DataTable();
            res.Columns.Add("stav");
            res.Columns.Add("text_stavu");

            DataRow r;
            r = res.Rows.Add();
            r["stav"] = "vse";
            r["text_stavu"] = ReadGlobalResource.ZmenaTextu("[%Vše%]");

            WorkflowCollection kolekce = new WorkflowCollection(InitParam.Stavy, null);
            foreach (Str_workfl_stavy r1 in kolekce.GetStavy())
            {
                if (!String.IsNullOrEmpty(r1.pristup))
                {
                    r = res.Rows.Add();
                    r["stav"] = r1.stav;
                    r["text_stavu"] = r1.popis;
                }
            }

            return res;
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable StavyPozadavku(string typ)
        {
            // An empty type falls back to the list for all workflows, including the "vse" row.
            if (String.IsNullOrEmpty(typ))
                return StavyPozadavku();

            // Enum.IsDefined matches names case-sensitively, so only exact names of PozadavekTyp
            // get past this check, even though the Parse below ignores case.
            if (!Enum.IsDefined(typeof(PozadavekTyp), typ))
            {
                throw new ArgumentException("Neplatná hodnota parametru typ: " + (typ ?? "null"));
            }

            PozadavekTyp dt = (PozadavekTyp)Enum.Parse(typeof(PozadavekTyp), typ, true);

            DataTable res = new DataTable();

            res.Columns.Add("stav");
            res.Columns.Add("text_stavu");

            WorkflowMaster workfl = new WorkflowMaster(0, typ, null);

            // The collection item is a default-initialised struct. Only Workflow and Stavy are
            // filled in, with the states of that master.
            WorkflowCollectionItem w = default(WorkflowCollectionItem); w.Workflow = workfl;

            w.Stavy = workfl_stavy.NactiStavy(w.Workflow.IdMaster);

            foreach (Str_workfl_stavy r in w.Stavy)
            {
                if (!String.IsNullOrEmpty(r.pristup))
                {
                    DataRow row = res.Rows.Add();
                    row["stav"] = r.stav;
                    row["text_stavu"] = r.popis;
                }
            }

            return res;
        }

        /// <summary>
        /// Metoda sloučí položky ze statickéhoseznamu pod jeden běžný popis, takže stavy v tomto běžném popisu můžou pocházet z různých workflow
        /// </summary>
        /// <param name="typ"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable StavyPozadavkuDistinct(string typ)
        {
            // Groups state codes that share a description. For example, rows (a, "Nový"), (b,
            // "Nový") and (c, "Hotový") give ("Hotový", "c") and ("Nový", "a,b"), sorted by text.
            DataTable res = new DataTable();

            res.Columns.Add("stav");
            res.Columns.Add("text_stavu");

            DataTable dt = StavyPozadavku(typ);

            DataView dv = dt.DefaultView;
            // Drops the "vse" row, which StavyPozadavku adds only when typ is empty.
            dv.RowFilter = "stav <> 'vse'";
            dv.Sort = "text_stavu";
            DataTable dtDistinct = dv.ToTable(true, new string[] { "text_stavu" });

            foreach (DataRow row in dtDistinct.Rows)
            {
                DataRow newDr = res.NewRow();
                string text = GetNullOrData.GetString(row["text_stavu"]);
                // Codes are gathered from the unsorted table, so within one description they keep
                // their original order.
                DataRow[] drEqual = (from t in dt.AsEnumerable() where t.Field<string>("text_stavu") == text select t).ToArray();
                string stav = "";
                foreach (DataRow equalDr in drEqual)
                {
                    stav += GetNullOrData.GetString(equalDr["stav"]) + ",";
                }
                stav = stav.Length == 0 ? stav : stav.Substring(0, stav.Length - 1); //smazani posledni carky

                newDr["text_stavu"] = text;
                newDr["stav"] = stav;
                res.Rows.Add(newDr);
            }

            return res;
        }

        public static string GetStavText(int id_pozadavku, string stav, int faze)
        {
            // Checked without a length limit, then looked up in the request's own state
            // definitions for the given phase.
            stav = InputChecker.Text(stav, "stav");

            WorkflowStavy _stavy = new WorkflowStavy(id_pozadavku, false);

            return _stavy.GetStavText(stav, faze);
        }


        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable SysStavyPozadavku(bool vcetne_vse)
        {
            DataTable res = new DataTable();

            res.Columns.Add("stav");
            res.Columns.Add("text_stavu");

            // Fixed list of system states in display order. "vse" is included only when vcetne_vse
            // is set.
            string[] vsechStavy = { "vse", "n", "r", "s", "o" };
            foreach (string s in vsechStavy)
            {
                if (s != "vse" || vcetne_vse)
                {
                    DataRow r = res.Rows.Add();
                    r["stav"] = s;
                    r["text_stavu"] = GetSystStavText(s);
                }
            }

            return res;
        }

        public static string GetSystStavText(string sys_stav)
        {
            // Known codes map to localised texts. Any other code, null included, is returned
            // unchanged.
            switch (sys_stav)
            {
                case "vse":
                    {
                        return ReadGlobalResource.ZmenaTextu("[%Vše%]");
                    }
                case "n":
                    {
                        return ReadGlobalResource.ZmenaTextu("[%Nový%]");
                    }
                case "r":
                    {
                        return ReadGlobalResource.ZmenaTextu("[%Běžící%]");
                    }
                case "s":
                    {
                        return ReadGlobalResource.ZmenaTextu("[%Zamítnutý%]");
                    }
                case "o":
                    {
                        return ReadGlobalResource.ZmenaTextu("[%Schválený%]");
                    }
                default:
                    {
                        return sys_stav;
                    }
            }
        }
        public static void CreateAndSendMail(int id_pozadavku)
        {
            // Loads the request by its id alone and sends the notifications with an unspecified
            // source.
            Str_pozadavek stPoz = Pozadavek.NaplnStrukturyPozadavku(id_pozadavku);
            CreateAndSendMail(ref stPoz, AdresatZdrojVolani.Nespecifikovano);
        }

        /// <summary>
        /// Adresáti pro oznam podle zdroj_volani
        ///     AdresatZdrojVolani.OnKrokProcesu = id_poz.oznam, pokud je definované
        ///     AdresatZdrojVolani.UpominaciNotifikace = EmailAdresati.GetUpominaciAdresati(id_pozadavku, Int32.Parse(masterid), oznam_subtype, casUpominky);
        /// </summary>
        public static void CreateAndSendMail(ref Str_pozadavek poz, AdresatZdrojVolani zdroj_volani)
        {
            // Requests of type odmenypt never send mail. Discussion posts are skipped when the
            // parameter DiskuseEmail is "n".
            if (poz.Hlavicka.typ == "odmenypt") return;
            if (poz.ProcesStav.stav == "diskuse" && Parametry.ParametrCti("DiskuseEmail") == "n")
                return; //nechceme notifikovat requesterovi o stavu diskusnich prispevku

            TMailBody strBody = new TMailBody();
            //hlavička zprávy
            string strSubject = "";

            string smtp = Parametry.ParametrCti("Email SMTP");
            
            string addrEmailSender = Parametry.ParametrCti("Email KSPortálu");
            // Nothing is sent unless both the SMTP server and the sender address parameters are
            // set.
            if (!String.IsNullOrEmpty(smtp) && !String.IsNullOrEmpty(addrEmailSender))
            {
                // Describes the CreateMailBody(ref String, Str_pozadavek, VariantaMailu)
                // signature. The by-ref first parameter receives the subject, which is read back
                // from aParams[0] after each Invoke.
                ParameterModifier[] aMod = new ParameterModifier[] { new ParameterModifier(3) };
                aMod[0][0] = true; aMod[0][1] = false; aMod[0][2] = false;

                Type[] aType = new Type[] { null, null, null };
                aType.SetValue(Type.GetType("System.String&"), 0);
                aType.SetValue(Type.GetType("AlriDor.Pozadavky.Str_pozadavek"), 1);
                aType.SetValue(Type.GetType("AlriDor.Pozadavky.VariantaMailu"), 2);

                object o = Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + poz.Hlavicka.typ));

                MethodInfo aMethod = o.GetType().GetMethod("CreateMailBody", aType, aMod);

                List<Adresat> AdresatiPuvodni, AdresatiOznameni;
                string adr_debug = "";


                string oznam_runtime = "";

                oznam_runtime = poz.ProcesStav.oznam;
               
                // For konflikt discussion posts, the recipients come from a fixed attribute
                // expression instead of the record's notification expression.
                if (poz.Hlavicka.typ == "konflikt" && poz.ProcesStav.stav == "diskuse")
                {
                    oznam_runtime = "[atribut=1003:2]";
                }

                // Fills two lists: AdresatiPuvodni holds the addressees of the step, and
                // AdresatiOznameni holds everyone to notify. adr_debug gets text that
                // _sendZadnyAdresat reuses.
                WorkflAdresat.GetAdresatiAndOznam(poz.Hlavicka.id_poz, zdroj_volani, new OSC_POMER() { Os_cislo = poz.Hlavicka.os_cislo, Cislo_pom = poz.Hlavicka.cislo_pom }, poz.Hlavicka.id_os, poz.ProcesStav.adresat_neupr, poz.ProcesStav.adresat, oznam_runtime, out AdresatiPuvodni, out AdresatiOznameni, ref adr_debug, true, null);

                // pouzitOznam is false only for system states "", "n" and "r". While it is false,
                // a recipient who is also an addressee gets the call-to-action mail. Once the
                // request reaches any other state (null included), every recipient gets the
                // state-change mail.
                bool pouzitOznam = !(poz.ProcesStav.sys_stav == "" || poz.ProcesStav.sys_stav == "n" || poz.ProcesStav.sys_stav == "r");
                int cnt_adresati_mailem = 0;
                List<decimal> adresati_bez_mailu = new List<decimal>();
                
                foreach (Adresat ad in AdresatiOznameni)
                {
                    string jmeno;
                    string email;

                    // A positive personal number takes the name and address from Pracovnik. Three
                    // types use an agenda-specific address with a fixed agenda number, and all
                    // others use the work address. Otherwise Jmeno serves as the address only when
                    // it contains "@".
                    if (ad.OsCislo > 0)
                    {
                        jmeno = Pracovnik.PrijmeniJmeno(ad.OsCislo);

                        if (poz.Hlavicka.typ == "danprohl") email = Pracovnik.GetEmailProAgendu(ad.OsCislo, 17);
                        else if (poz.Hlavicka.typ == "roczuct") email = Pracovnik.GetEmailProAgendu(ad.OsCislo, 18);
                        else if (poz.Hlavicka.typ == "podpis") email = Pracovnik.GetEmailProAgendu(ad.OsCislo, 19);
                        else email = Pracovnik.GetEmailDoPrace(ad.OsCislo);
                    }
                    else
                    {
                        jmeno = ad.Jmeno;

                        if (jmeno.Contains("@"))
                            email = ad.Jmeno;
                        else
                            email = null;
                    }


                    // Recipients with notifications suppressed get no mail. Only those with a
                    // personal number are logged as EmailWarning.
                    if (!ad.Oznam)
                    {
                        //evidovat minimálky
                        if (ad.OsCislo > 0)
                            DBArch.Insert("EmailWarning", poz.Hlavicka.id_poz.ToString(), "", jmeno, "Zaměstnanec " + ad.OsCislo.ToString() + " má potlačeny notifikace " + ad.Priznak, "WorkflowProcess.CreateAndSendMail");
                    }
                    else
                    {
                        // Recipients without an address are logged as EmailError and remembered
                        // for the no-recipient report, but only when they have a personal number.
                        if (String.IsNullOrEmpty(email))
                        {
                            //evidovat únik
                            if (ad.OsCislo > 0)
                            {
                                adresati_bez_mailu.Add(ad.OsCislo);
                                DBArch.Insert("EmailError", poz.Hlavicka.id_poz.ToString(), "", jmeno, "Zaměstnanec " + ad.OsCislo.ToString() + " nemá navedenu mailovou adresu", "WorkflowProcess.CreateAndSendMail");
                            }
                        }
                        else
                        {
                            // Counted before the body is built or the mail is sent, so a recipient
                            // with an address counts even if sending fails or is suppressed.
                            cnt_adresati_mailem++;
                            VariantaMailu varianta = VariantaMailu.Nespecifikovano;
                            CultureInfo culture_bak = null;

                            try
                            {
                                // The culture is switched before CreateMailBody, so the subject
                                // and body follow the recipient's language. The finally block
                                // restores it for every outcome, including continue.
                                SetProcessLanguage(ad.OsCislo, out culture_bak);

                                // Both variants are built for each recipient, and only one of them
                                // is used below.
                                object[] aParams = { "", poz, VariantaMailu.VyzvaAdresatovi };
                                TMailBody bodyMessageToChosenGuy = (TMailBody)aMethod.Invoke(o, aParams);
                                string subjectMessageToChosenGuy = aParams[0].ToString();

                                aParams = new object[] { "", poz, VariantaMailu.InfoOzmeneStavu };
                                TMailBody bodyMessageToOznamGuy = (TMailBody)aMethod.Invoke(o, aParams);
                                string subjectMessageToOznamGuy = aParams[0].ToString();

                                if (!pouzitOznam && AdresatiPuvodni.FindIndex(a => a.OsCislo == ad.OsCislo) >= 0)
                                {
                                    strBody = bodyMessageToChosenGuy;
                                    strSubject = subjectMessageToChosenGuy;
                                    varianta = zdroj_volani == AdresatZdrojVolani.UpominaciNotifikace ? VariantaMailu.UpominkaNotifikace : VariantaMailu.VyzvaAdresatovi;
                                }
                                else
                                {
                                    strBody = bodyMessageToOznamGuy;
                                    strSubject = subjectMessageToOznamGuy;
                                    varianta = VariantaMailu.InfoOzmeneStavu;
                                }

                                // A body flagged PotlacitOdeslani is not sent, except for reminder
                                // notifications, which are always sent.
                                if (!strBody.PotlacitOdeslani || zdroj_volani == AdresatZdrojVolani.UpominaciNotifikace)
                                {
                                    TMailMessage strzprava = new TMailMessage(new TMailAddress(email, jmeno), strSubject, "", varianta);

                                    // A body that cannot be built is logged and this recipient is
                                    // skipped. The loop goes on with the next one.
                                    if (!strBody.CreateBody(false, strzprava.Message.BodyEncoding))
                                    {
                                        DBArch.Insert("EmailError", poz.Hlavicka.id_poz.ToString(), "", jmeno, "Tělo mailu je prázdné", "WorkflowProcess.CreateAndSendMail");
                                        continue;
                                    }

                                    strzprava.SetBody(strBody);

                                    try
                                    {
                                        strzprava.Upres_zdroje = "WorkflowProcess.CreateAndSendMail";
                                        strzprava.IdPoz = poz.Hlavicka.id_poz;
                                        strzprava.Send();

                                        // The notification time is updated after each successful
                                        // send, so it ends up holding the time of the last one.
                                        workfl_hl.UpdateDatumCasNotifikace(poz.Hlavicka.id_poz, DateTime.Now);
                                    }
                                    catch (Exception ex1)
                                    {
                                        // The culture is restored before the error is reported;
                                        // the finally block restores it again. On the desktop app,
                                        // _sendOnError itself throws a NoticeException, so the
                                        // branch below is not reached there.
                                        ReverseProcessLanguage(culture_bak);
                                        _sendOnError(ref ex1, ref strzprava, ref poz);

                                        if (AppConfiguration.GetAppSetting<bool>("EmailChybyZobrazovat", false))
                                        {
                                            throw;
                                        }
                                        else
                                        {
                                            ExceptionUtility.LogProcess(ex1, null);
                                        }
                                    }

                                    // The desktop app disposes each message straight after use.
                                    if (Globals.IsDesktopApp())
                                    {
                                        strzprava.Dispose();
                                        strzprava = null;
                                    }

                                }
                            }
                            finally
                            {
                                ReverseProcessLanguage(culture_bak);
                            }
                        }
                    }
                }

                // Because | binds tighter than &&, this reads: the notification expression is set,
                // no recipient had an address, and either the addressee is set or pouzitOznam
                // holds. For example, with "[vd]", no mails sent, an empty addressee and
                // pouzitOznam false, no report is sent.
                if (!String.IsNullOrEmpty(oznam_runtime) && cnt_adresati_mailem == 0 && !String.IsNullOrEmpty(poz.ProcesStav.adresat) | pouzitOznam)
                {
                    _sendZadnyAdresat(ref poz, ref AdresatiOznameni, ref adresati_bez_mailu, ref oznam_runtime, ref adr_debug);
                }
            }
        }

        private static void _sendOnError(ref Exception ex1, ref TMailMessage mess, ref Str_pozadavek poz)
        {
            // Removes the known message prefixes, longest first, so that the shorter prefix cannot
            // cut a longer one apart. If nothing is left, the inner exception's message is used
            // instead.
            string message_err = ex1.Message;
            message_err = message_err.Replace("Při odesílání emailu došlo k chybě: ", "");
            message_err = message_err.Replace("Při odesílání emailu došlo k chybě SMTP serveru SmtpFailedRecipient: ", "");
            message_err = message_err.Replace("Při odesílání emailu došlo k chybě SMTP serveru.", "");
            message_err = message_err.Replace("Při odesílání emailu došlo k chybě", "");
            if (message_err == "" && ex1.InnerException != null)
            {
                message_err = ex1.InnerException.Message;
            }
            // The entry records the request, the sender, the recipients, the cleaned message and
            // the source label.
            DBArch.Insert("EmailError", poz.Hlavicka.id_poz.ToString(),
                                                    mess.Message.From.ToString(),
                                                    mess.Message.To.ToString(),
                                                    message_err,
                                                    mess.Upres_zdroje);

            // On the desktop app, the error is also logged and rethrown as a NoticeException that
            // combines the outer and inner messages.
            if (Globals.IsDesktopApp())
            {
                ExceptionUtility.LogProcess(ex1, null);
                message_err = ex1.Message;
                if (ex1.InnerException != null)
                {
                    message_err += " " + ex1.InnerException.Message;
                }
                throw new NoticeException(message_err, ex1);
            }
        }

        /// <summary>
        /// Builds an explanation only when adr_debug is still empty. With no recipients at all, it
        /// notes a missing superior when the expression contains [vd], [!vyd] or pvyd. Otherwise it
        /// lists each suppressed recipient by flag (MES when AdresatiVMimoev is "n", ZOC or ZPM as
        /// a substitute, or else as the represented person) and each recipient without an email
        /// address.
        /// </summary>
        private static void _sendZadnyAdresat(ref Str_pozadavek poz, ref List<Adresat> AdresatiOznameni, ref List<decimal> bezMailu, ref string oznam, ref string oznam_debug)
        {
            //evidovat minimálky
            if (String.IsNullOrEmpty(oznam_debug))
            {
                if (AdresatiOznameni.Count == 0)
                {
                    oznam_debug = "Nezjištěni žádní adresáti oznámení";
                    if (oznam.Contains("[vd]") || oznam.Contains("[!vyd]") || oznam.Contains("pvyd"))
                        oznam_debug += ": Zaměstnanec s osobním číslem " + poz.Hlavicka.os_cislo.ToString() + " nemá nadřízeného.";
                }
                else
                {
                    oznam_debug = "";
                    foreach (Adresat ad in AdresatiOznameni)
                    {
                        if (!ad.Oznam)
                        {
                            if (ad.Priznak.Contains("MES") && (Parametry.ParametrCti("AdresatiVMimoev") == "n"))
                                oznam_debug += "Zaměstnanec s osobním číslem " + ad.OsCislo.ToString() + " " + ad.Priznak + " - notifikace pro MES je vypnuta. ";
                            else if (ad.Priznak.Contains("ZOC") || ad.Priznak.Contains("ZPM"))
                                oznam_debug += "Zaměstnanec s osobním číslem " + ad.OsCislo.ToString() + " " + ad.Priznak + " má jako zástupce potlačenu notifikaci. ";
                            else
                                oznam_debug += "Zaměstnanec s osobním číslem " + ad.OsCislo.ToString() + " " + ad.Priznak + " má jako zastupovaný potlačenu notifikaci. ";
                        }
                    }
                    foreach (decimal bezmailu in bezMailu)
                    {
                        oznam_debug += "Zaměstnanec s osobním číslem " + bezmailu.ToString() + " nemá zadán email. ";
                    }
                }
            }

            // The warning is stored, then thrown and caught at once so that it passes through
            // ExceptionUtility.LogProcess. The exception never leaves this method.
            try
            {
                string text_poznamky = "Oznámení o změně stavu požadavku nebylo komu odeslat! ID=" + poz.Hlavicka.id_poz.ToString() + ", Oznámení komu: " + oznam + "(" + oznam_debug + ")";
                DBArch.Insert("EmailWarning", poz.Hlavicka.id_poz.ToString(), "", "", text_poznamky, "WorkflowProcess.CreateAndSendMail");

                throw new Exception(text_poznamky);
            }
            catch (Exception ex)
            {
                ExceptionUtility.LogProcess(ex, null);

            }

            // Only the error address is checked here, because CreateAndSendMail has already
            // checked the SMTP parameters before calling this method.
            string emailChyby = Parametry.ParametrCti("ChybyNaEmail");
            if (!String.IsNullOrEmpty(emailChyby))
            {
                TMailBody mggg = new TMailBody("Oznámení o změně stavu požadavku nebylo komu odeslat", "ID požadavku " + poz.Hlavicka.id_poz.ToString(), 0);
                mggg.IdPozadavku = poz.Hlavicka.id_poz;
                mggg.Detail = "Oznámení o změně stavu požadavku nebylo komu odeslat! ";
                mggg.OP1T = "Stav";
                // The state text is looked up from the master, the phase and the state code of the
                // current record.
                mggg.OP1 = workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                mggg.OP2T = "Oznámení komu";
                mggg.OP2 = "výraz: " + oznam + ", (" + oznam_debug + ")";

                TMailMessage strzprava = new TMailMessage(emailChyby, "KS portál: Požadavek bez notifikace", VariantaMailu.Info);
                mggg.CreateBody(true, strzprava.Message.BodyEncoding);
                strzprava.SetBody(mggg);
                try
                {
                    strzprava.IdPoz = poz.Hlavicka.id_poz;
                    strzprava.Send();
                }
                catch
                {
                    // As in the other error reports, a send failure is rethrown only when
                    // EmailChybyZobrazovat is true.
                    if (AppConfiguration.GetAppSetting<bool>("EmailChybyZobrazovat", false))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current culture used by the Resource Manager to look up culture-specific resources at run time.
        /// </summary>
        /// <param name="name">A pre-defined System.Globalization.CultureInfo object or a Windows-only culture.</param>
        private static void SetCulture(string name)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
            // Formatting follows the same culture as resources, so dates and numbers in the mail
            // match its language.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
        }

        public static void SetProcessLanguage(decimal aOsCislo, out CultureInfo culture_bak)
        {
            // Does anything only when the parameter EmailJazyk is "1". Otherwise culture_bak stays
            // null and ReverseProcessLanguage does nothing.
            culture_bak = null;
            //pouze pro nove spravovane agendy
            if (Parametry.ParametrCti("EmailJazyk") == "1")
            {
                //back up
                culture_bak = System.Threading.Thread.CurrentThread.CurrentUICulture;

                //oznam ma v "0" osobni cislo
                if (aOsCislo > 0)
                {
                    // The st_prisl code chooses the culture: "203" gives cs-CZ, "703" gives sk-SK,
                    // any other non-blank value gives en-US, and a blank value leaves the culture
                    // unchanged. A personal number of 0 or less skips the lookup.
                    string jazyk = SqlPrikaz.ExecuteScalarString("select st_prisl from pracovnici where os_cislo=@os_cislo", new ParametryPrikazu() { new VelmeZo("os_cislo", aOsCislo) });

                    if (!string.IsNullOrWhiteSpace(jazyk))
                    {
                        if (jazyk.Equals("203"))
                        {
                            SetCulture("cs-CZ");
                        }
                        else if (jazyk.Equals("703"))
                        {
                            SetCulture("sk-SK");
                        }

                        else
                        {
                            SetCulture("en-US");
                        }
                    }
                }
            }

        }

        public static void ReverseProcessLanguage(CultureInfo culture_bak)
        {
            // Sets both cultures to the saved UI culture. So if the formatting culture differed
            // from the UI culture before, the two are equal after the restore.
            if (culture_bak != null)
            {
                //back up
                System.Threading.Thread.CurrentThread.CurrentUICulture = culture_bak;
                System.Threading.Thread.CurrentThread.CurrentCulture = culture_bak;
            }
        }

    }
}
