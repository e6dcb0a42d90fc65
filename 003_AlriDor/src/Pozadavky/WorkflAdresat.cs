/*
 * Turns workflow addressee strings such as "[vd][id=12][oc=345]" into lists of Adresat entries,
 * and rewrites such strings into concrete "[oc=…]" and "[id=…]" tokens that are saved with a
 * process step. NactiHodnotu splits a string into Vlastnost/Hodnota pairs. The public GetAdresati
 * resolves each pair with the recursive per-item GetAdresati, which branches on Vlastnost and uses
 * Prac_pom, Prtl_zastup, StrukturaOrganizace and the request object to find people and places.
 * That method then adds deputies and MES flags, and keeps results in a session cache for 30
 * seconds. AdrListAdd is the one place where entries are added and deduplicated, and both the list
 * builders and the string rewriter UpravAdresataProWorkflProc rely on its rule.
 * GetAdresatiAndOznam and the GetOsCisla methods combine these results into addressee and
 * notification lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Exceptions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using AlriDor.Security;
using AlriDor.Systemizace;
using AlriDor.Workflow;
using System.Text.RegularExpressions;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// A static-only class that holds no fields of its own. Calls to GetAdresati still share
    /// results through the session variable "GetAdresatiCachedResults", so two calls made close
    /// together can affect each other.
    /// </summary>
    [Author("XY", "2011-12-12")]
    public class WorkflAdresat
    {
        /// <summary>
        /// Returns true only when the parameter WFMODoplnitIdMista reads exactly "a" and the
        /// request type is odmenypt. When it is true, callers add the person's place as an extra
        /// "[id=…]" token or entry next to the person, so the place's deputies and holders also
        /// become addressees.
        /// </summary>
        public static bool DoplnitAdresataIdMisto(PozadavekTyp typ)
        {
            return Parametry.ParametrCti("WFMODoplnitIdMista") == "a" && typ == PozadavekTyp.odmenypt;
        }

        /// <summary>
        /// Passes typ (limited to 10 characters) and mode through InputChecker, then returns a new
        /// DataTable that has no columns and no rows. id_poz is not read.
        /// </summary>
        public static DataTable AktAdresat(int? id_poz, string typ, string mode)
        {
            typ = InputChecker.Text(typ, 10, "typ");
            mode = InputChecker.Text(mode, "mode");
            DataTable prt_adresy = new DataTable();
            return prt_adresy;
        }

		/// <summary>
		/// Resolves the specifier string with both kinds of substitution kept (ZOC and ZPM entries)
		/// and with MES entries kept, then reduces the result to display names.
		/// </summary>
		public static List<string> GetJmenaAdresatu(int id_poz, string adresat, OSC_POMER adc_vydavatel, int? id_os)
        {
            return GetJmenaAdresatu(GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresat, adc_vydavatel, id_os, true, true, false));
        }

        /// <summary>
        /// Wraps the bare number in an OSC_POMER whose Cislo_pom is left null. Branches that need a
        /// relation number either look it up or work without it.
        /// </summary>
        public static List<string> GetJmenaAdresatu(int id_poz, string adresat, decimal adc_vydavatel, int? id_os)
        {
            return GetJmenaAdresatu(id_poz, adresat, new OSC_POMER { Os_cislo = adc_vydavatel }, id_os);
        }

        /// <summary>
        /// Only entries with a non-empty Jmeno are listed. Most person entries are added with jmeno
        /// null and are skipped. What remains are the "mail" entries and the rights marker entries,
        /// whose text is stored as Jmeno. A flag is appended in parentheses, so Jmeno "x" with
        /// Priznak "MAIL" gives "x (MAIL)".
        /// </summary>
        public static List<string> GetJmenaAdresatu(List<Adresat> adresati)
        {
            List<string> res = new List<string>();
            foreach (Adresat item in adresati)
                if (!String.IsNullOrEmpty(item.Jmeno))
                    res.Add(item.Jmeno + (String.IsNullOrEmpty(item.Priznak) ? String.Empty : " (" + item.Priznak + ")"));
            return res;
        }

		/// <summary>
		/// Parses "[key=value][key]" into pairs. Example: "[vd][id=12]" is split on "][" into "[vd"
		/// and "id=12]". After the brackets are removed, these give Vlastnost "vd" with no Hodnota,
		/// and "id" with "12". "oc!=5" splits on '=' into "oc!" and "5". Empty and whitespace-only
		/// input returns an empty list.
		/// </summary>
		public static List<Str_workfl_adresat> NactiHodnotu(string retez)
        {
            List<Str_workfl_adresat> list_adr = new List<Str_workfl_adresat>();
            if (string.IsNullOrWhiteSpace(retez))
                return list_adr;

            retez = retez.Trim();

            // RemoveEmptyEntries drops nothing useful here, because "][" never leaves empty pieces
            // inside a well-formed string. Brackets at the outer ends stay on the first and last
            // pieces until they are removed below.
            string[] roz = retez.Split(new[] {"]["}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string ret in roz)
            {
                // Empty pieces around '=' are dropped, so "[id=]" gives only Vlastnost "id" with
                // Hodnota unset. "[]" gives zero pieces and falls through to the exception, as
                // does any text with two or more '=' signs.
                string[] roz1 = ret.Replace("[", "").Replace("]", "").Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                Str_workfl_adresat adr = new Str_workfl_adresat();
                if (roz1.Length == 1)
                    adr.Vlastnost = roz1[0];
                else if (roz1.Length == 2)
                {
                    adr.Vlastnost = roz1[0];
                    adr.Hodnota = roz1[1];
                }
                else
                    throw new Exception("Nelze rozdělit řetězec na třídu, vlastnost a hodnotu.");

                list_adr.Add(adr);
            }

            return list_adr;
        }

        /// <summary>
        /// Checks whether os_cislo was the resolver (resitel) in the most recent phase (faze) of
        /// the request's process. Rows in discussion state (stav "diskuse") and rows with an empty
        /// substav are ignored.
        /// </summary>
        public static bool AdresatProvedlSubstav(int id_poz, decimal os_cislo)
        {
            DataTable dtvtable = workfl_proc.Retrieve(id_poz);
            DataView dv = dtvtable.AsDataView();
            // Sorting happens before the filter so that the rows are walked newest first. The
            // first row that survives the filter decides which faze counts as the latest one.
            dv.Sort = "datum Desc, cas Desc";

            DataRow[] drList = dv.ToTable().Select("(stav<>'diskuse') and (substav<>'')") ;
            int faze = -1 ;

            // The loop stops at the first row from a different faze. Example: rows with faze 3, 3,
            // 2 in that order check only the two rows with faze 3. The comparison is made on the
            // text form of resitel and of os_cislo.
            for (int i = 0; i < drList.Length; i++)
            {
                if (drList[i]["stav"] == DBNull.Value)
                    continue;
                if (Convert.ToString(drList[i]["stav"]).Trim() == "diskuse")
                    continue;

                if (faze == -1)
                    faze = Convert.ToInt32(drList[i]["faze"]);
                if (faze != Convert.ToInt32(drList[i]["faze"]))
                    break;

                if (drList[i]["resitel"].ToString() == os_cislo.ToString())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Entry point for a whole specifier string. Every pair is resolved into one shared list,
        /// so a person named by two pairs appears once, following AdrListAdd's rule. The three
        /// flags then remove deputy entries (ZOC, ZPM) or MES entries.
        /// </summary>
        public static List<Adresat> GetAdresati(int? id_poz, AdresatZdrojVolani zdroj_volani, string adresat, OSC_POMER adc_vydavatel, int? id_os, bool zastupy_osc, bool zastupy_pm, bool bez_mimevi = false, DateTime? referencni_datum = null)
        {
            BraneVio.WriteLine("AlriDor.WorkflAdresat", "GetAdresati(string adresat, decimal adc_vydavatel, int? id_os, bool zastupy) start");
            List<Str_workfl_adresat> adrList = NactiHodnotu(adresat);
            List<Adresat> list_result = new List<Adresat>();
            // referencni_datum is passed through to every pair. A request's own reference date
            // still takes precedence inside the per-item resolver.
            foreach (Str_workfl_adresat item in adrList)
            {
                GetAdresati(id_poz, zdroj_volani, ref list_result, item, adc_vydavatel, id_os, referencni_datum);
            }

            int countList = list_result.Count;

            // The list is walked from the end so that RemoveAt never shifts an entry that has not
            // been checked yet. Because of the else-if chain, each entry is removed at most once.
            // Priznak is matched with Contains, so "ZOC MES" counts as ZOC and as MES.
            if (countList > 0)
            {
                //Zapracování zastupování občanskou a pracovní místa!
                for (int i = countList - 1; i >= 0; i--)
                {
                    if (!zastupy_osc && list_result[i].Priznak.Contains("ZOC"))
                        list_result.RemoveAt(i);
                    else if (!zastupy_pm && list_result[i].Priznak.Contains("ZPM"))
                        list_result.RemoveAt(i);
                    else if (bez_mimevi && list_result[i].Priznak.Contains("MES"))
                        list_result.RemoveAt(i);
                }
            }
            BraneVio.WriteLine("AlriDor.WorkflAdresat", "GetAdresati(string adresat, decimal adc_vydavatel, int? id_os, bool zastupy) end: pocet=" + list_result.Count.ToString());
            return list_result;
        }

        /// <summary>
        /// Returns the first superior place of a starting place, or 0 when none is found. With no
        /// process row for the request (id 0), the start is the issuer's place on ref_datum.
        /// Otherwise the start is the first "[id=…]" token in the current process row's adresat
        /// string.
        /// </summary>
        public static int NadrizenemistoProNPM(int id_poz, OSC_POMER ao_vydavatel, DateTime ref_datum)
        {
            int id_mista_NPM = 0;
            Str_workfl_proc workfl_proc_procezniStrukura = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz, false);
            List<int> id_mista = new List<int>();
            if (workfl_proc_procezniStrukura.id == 0)
            {
                // A missing Cislo_pom is filled from the relation valid on ref_datum. With no
                // valid relation, the method throws instead of guessing.
                short cislo_pom = -1;
                if (ao_vydavatel.Cislo_pom != null)
                    cislo_pom = ao_vydavatel.Cislo_pom.Value;
                else
                {
                    short cp;
                    if (Prac_pom.Platny_Pomer_Den(ao_vydavatel.Os_cislo, ref_datum, out cp))
                        cislo_pom = cp;
                    else
                        throw new Exception(String.Format("Nelze určit platný poměr u os. čísla: {0}", ao_vydavatel.Os_cislo));
                }
                // A place id of 0 is treated as "not found", and the method throws.
                int id_mista_vydavatel = Prac_pom.Get_id_mista_den(ao_vydavatel.Os_cislo, cislo_pom, ref_datum);
                if (id_mista_vydavatel == 0)
                    throw new Exception(String.Format("Nelze zjistit id pracovního místa pro pracovní poměr: {0}", ao_vydavatel));
                id_mista.Add(id_mista_vydavatel);
            }
            else
                id_mista = GetIdMistZAdresata(workfl_proc_procezniStrukura.adresat);
                

            // Only id_mista[0] is used. If the process adresat holds no "[id=…]" token, the list
            // is empty and the method returns 0.
            if (id_mista.Count > 0)
            {
                ArrayList array_nadr_mista = new ArrayList();
                if (NajdiNadrizenaMista.Get(id_mista[0], ref_datum, ref array_nadr_mista) > 0)
                    id_mista_NPM = Convert.ToInt32(array_nadr_mista[0]);
            }

            return id_mista_NPM;
        }

        /// <summary>
        /// Builds the issuer from the request itself and takes the request's reference date. Both
        /// the issuer's number and relation number must be set, otherwise it throws before any
        /// lookup.
        /// </summary>
        public static int NadrizenemistoProNPM(int id_poz)
        {
            PozadavekZpracovaniAbstract pozadavek = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu("", id_poz);
            DateTime ref_datum = pozadavek.ReferencniDatumProcesu();
            decimal? os_cislo_vydavatel = pozadavek.VydavatelOsCislo();
            short? cislo_pom_vydavatel = pozadavek.VydavatelCisloPom;
            if (!os_cislo_vydavatel.HasValue)
                throw new Exception("Nelze určit vydavatele požadavku, není vyplněno Osobní číslo vydavatele! Nelze tedy určit id místa pro oznámení.");
            if (!cislo_pom_vydavatel.HasValue)
                throw new Exception("Nelze určit vydavatele požadavku, není vyplněno Číslo poměru vydavatele! Nelze tedy určit id místa pro oznámení.");

            OSC_POMER ao_vydavatel = new OSC_POMER { Os_cislo = os_cislo_vydavatel.Value, Cislo_pom = cislo_pom_vydavatel.Value };
            return NadrizenemistoProNPM(id_poz, ao_vydavatel, ref_datum);
        }

        /// <summary>
        /// Resolves one Vlastnost/Hodnota pair and merges the result into listToAppend. Direct hits
        /// go into list. Results of recursive calls go into listRekurze, because those calls have
        /// already applied the deputy and MES passes, so they are merged only after this call's own
        /// passes have run. The finished list is cached, keyed on the pair, ao_vydavatel (compared
        /// with Equals) and id_os. id_poz, zdroj_volani and referencni_datum are not part of the
        /// key.
        /// </summary>
        public static void GetAdresati(int? id_poz, AdresatZdrojVolani zdroj_volani, ref List<Adresat> listToAppend, Str_workfl_adresat adr, OSC_POMER ao_vydavatel, int? id_os, DateTime? referencni_datum = null)
        {
            // A null id_os becomes -1 so that it can be stored in, and compared with, the cache
            // key. It is set back to null before any lookup.
            if (!id_os.HasValue)
                id_os = -1;
            BraneVio.WriteLine("AlriDor.WorkflAdresat", "GetAdresati(adr=" + adr.ToString() + ", vydavatel=" + ao_vydavatel + ", id_os=" + id_os + ") start");

            //Kontrola na možnost použití cache
            List<Adresat> list = new List<Adresat>();
            List<Adresat> listRekurze = new List<Adresat>();
            bool ResultFromCache = false;

            // The cache is a List<AdresatiCachedResult> kept in the session. It is created empty
            // when the variable is missing and written back at the end of a computation.
            object variable = SessionInfo.GetVariable("GetAdresatiCachedResults");
            List<AdresatiCachedResult> cachedResult;
            if (variable != null)
                cachedResult = (List<AdresatiCachedResult>)variable;
            else
                cachedResult = new List<AdresatiCachedResult>();
            if (cachedResult.Count > 0)
            {
                // Walks from the newest entry backwards. Entries older than 30 seconds are removed
                // on the way, and the first fresh entry with the same key is used.
                for (int i = cachedResult.Count - 1; i >= 0; i--)
                {
                    if (cachedResult[i].time < DateTime.Now.AddSeconds(-30))
                    {
                        cachedResult.RemoveAt(i);
                    }
                    else
                    {
                        if (cachedResult[i].adr.Vlastnost == adr.Vlastnost && cachedResult[i].adr.Hodnota == adr.Hodnota && cachedResult[i].ao_vydavatel.Equals(ao_vydavatel) && cachedResult[i].id_os == id_os)
                        {
                            // The list object from the cache is used directly. It is only read
                            // from here on, because merging into listToAppend copies entries
                            // through AdrListAdd.
                            list = cachedResult[i].result;
                            ResultFromCache = true;
                            break;
                        }
                    }
                }
            }

            //Výpočet pokud není použita cache 
            if (!ResultFromCache)
            {
                // Precedence for the reference date: today's date, then referencni_datum if one is
                // given, then the request's own ReferencniDatumProcesu when id_poz is greater than
                // 0.
                DateTime ref_datum = DateTime.Today;
                #region Nacteni referencniho data a místa vydavatele

                // vydavatel stays null unless a request is loaded. The "pr" variants read it, so
                // they depend on id_poz being given.
                OSC_POMER vydavatel = null;
                if (referencni_datum.HasValue)
                    ref_datum = referencni_datum.Value;

                PozadavekTyp pozadavek_typ = PozadavekTyp.nespecifikovano;
                PozadavekZpracovaniAbstract pozadavek = null;
                if (id_poz > 0)
                {
                    pozadavek = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu("", id_poz.Value);
                    ref_datum = pozadavek.ReferencniDatumProcesu();
                    pozadavek_typ = pozadavek.Typ;
                    vydavatel = pozadavek.OSC_POMER();
                }
                #endregion

                // AdresatiCachedResult is a struct, because its fields are assigned on an
                // unassigned local. The key fields are copied here, before id_os is set back to
                // null, so the stored key keeps -1 for a missing id_os.
                AdresatiCachedResult cachedResultItem;
                cachedResultItem.adr = adr;
                cachedResultItem.ao_vydavatel = ao_vydavatel;
                cachedResultItem.id_os = id_os;
                if (id_os == -1)
                    id_os = null; 

                Prtl_zastup prt_zast = new Prtl_zastup();
                Prac_pom pr_pom = new Prac_pom();
                #region Větvení podle specifikátoru
                // "vyd" adds the ao_vydavatel passed in. pozadavek is not null in the inner block:
                // DoplnitAdresataIdMisto needs the odmenypt type, and pozadavek_typ gets that
                // value only from a loaded request.
                if (adr.Vlastnost == "vyd")
                {//ANO
                    AdrListAdd(ref list, ao_vydavatel, null, "", 0, null);
                    if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ))
                    {
                        decimal? os_cislo = pozadavek.VydavatelOsCislo();
                        int id_mista_vydavatel = Prac_pom.Get_id_mista_den(os_cislo.Value, pozadavek.VydavatelCisloPom, ref_datum);
                        if (id_mista_vydavatel != 0)
                        {
                            Str_workfl_adresat pom = new Str_workfl_adresat();
                            pom.Vlastnost = "id";
                            pom.Hodnota = id_mista_vydavatel.ToString();
                            // The issuer's place is resolved as an "id" pair straight into list,
                            // not into listRekurze. Its deputies and holders therefore also go
                            // through this call's deputy and MES passes.
                            GetAdresati(id_poz, zdroj_volani, ref list, pom, ao_vydavatel, id_os, ref_datum);
                        }
                    }
                }
                else if (adr.Vlastnost == "oc")
                {//ANO
                    // An Hodnota that does not parse as a decimal adds nothing and raises no
                    // error.
                    decimal os_cislo;
                    if (decimal.TryParse(adr.Hodnota, out os_cislo))
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = os_cislo }, null, "", 0, null);
                }
                else if ((adr.Vlastnost == "oc!") || (adr.Vlastnost == "poc"))
                {//NE
                    // "oc!" and "poc" add a marker entry with OsCislo 0, the rights text as Jmeno,
                    // and Oznam false. They then resolve "vd" for the named person into
                    // listRekurze. Cislo_pom is kept only when that person is the issuer, because
                    // it is known only for the issuer.
                    decimal os_cislo;
                    if (decimal.TryParse(adr.Hodnota, out os_cislo))
                    {
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = decimal.Zero }, null, String.Empty, 0, ReadGlobalResource.ZmenaTextu("[%uživatelé s právy na os. číslo%] " + adr.Hodnota), false);

                        Str_workfl_adresat adr_rekurze = new Str_workfl_adresat();
                        adr_rekurze.Vlastnost = "vd";
                        short? cislo_pom = null;
                        if (os_cislo == ao_vydavatel.Os_cislo)
                            cislo_pom = ao_vydavatel.Cislo_pom;
                        GetAdresati(id_poz, zdroj_volani, ref listRekurze, adr_rekurze, new OSC_POMER { Os_cislo = os_cislo, Cislo_pom = cislo_pom }, id_os);
                    }
                }
				else if ((adr.Vlastnost == "!vyd") || (adr.Vlastnost == "pvyd"))
                {//NE
					// Same as "oc!", but for the issuer passed in. The marker's text carries
					// ao_vydavatel.Os_cislo.
					AdrListAdd(ref list, new OSC_POMER { Os_cislo = decimal.Zero }, null, String.Empty, 0, ReadGlobalResource.ZmenaTextu("[%uživatelé s právy na os. číslo%] " + ao_vydavatel.Os_cislo), false);
                    Str_workfl_adresat adr_rekurze = new Str_workfl_adresat();
                    adr_rekurze.Vlastnost = "vd";
                    GetAdresati(id_poz, zdroj_volani, ref listRekurze, adr_rekurze, ao_vydavatel, id_os);
                }
                else if ((adr.Vlastnost == "id") || (adr.Vlastnost == "id_all") || (adr.Vlastnost == "npm"))
                {//ANO
                    // "id", "id_all" and "npm" all resolve one place. "npm" uses the superior
                    // place from NadrizenemistoProNPM, with 0 standing for a missing id_poz. The
                    // other two read the place id from Hodnota.
                    int id_mista = 0;
                    if (adr.Vlastnost == "npm")
                        id_mista = NadrizenemistoProNPM(id_poz == null ? 0 : id_poz.Value, ao_vydavatel, ref_datum);
                    else
                        id_mista = Convert.ToInt32(adr.Hodnota);
                    bool oznamenaZastupovanyPM = true;
                    List<Str_zastup> zastupci = prt_zast.GetZastupceZaMisto(id_mista);
                    // Deputies for the place go in first, flagged ZPM. A deputy whose oznam is "3"
                    // gets Oznam false. Any deputy with oznam "2" causes every holder of the place
                    // to be added with Oznam false.
                    for (int i = 0; i < zastupci.Count; i++)
                    {
                        if (zastupci[i].oznam == "2")
                            oznamenaZastupovanyPM = false;
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = zastupci[i].zastupce }, zastupci[i], "ZPM", 0, null, zastupci[i].oznam != "3");
                    }
                    List<StrPracPom> pomery = Prac_pom.GetPomeryPodleMista(id_mista, ref_datum);
                    for (int i = 0; i <= pomery.Count - 1; i++)
                    {
                        // Holders keep Cislo_pom and get id_mista as id_pracmista, which callers
                        // use to emit "[id=…]" and to list all holders of a place again later.
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = pomery[i].OsCislo, Cislo_pom = pomery[i].CisloPom }, null, String.Empty, id_mista, null, oznamenaZastupovanyPM);
                    }
                }
                else if (adr.Vlastnost == "pstr")
                {//ANO
                    // The structure code from Hodnota is passed as the parameter @str, not spliced
                    // into the SQL text. Each returned row becomes an entry with Os_cislo and
                    // Cislo_pom.
                    ParametryPrikazu param = new ParametryPrikazu();
                    param.Add(new VelmeZo("str", DbType.String, adr.Hodnota));
                    DataTable dt_pomery = Prac_pom.GetPomery("p", ref_datum, " b.prac_str=@str", false, param);
                    for (int j = 0; j < dt_pomery.Rows.Count; j++)
                    {
                        decimal operson = Convert.ToDecimal(dt_pomery.Rows[j]["os_cislo"]);
                        short cislo_pom = Convert.ToInt16(dt_pomery.Rows[j]["cislo_pom"]); ;
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = operson, Cislo_pom = cislo_pom }, null, "", 0, null);
                    }
                }
                else if (adr.Vlastnost == "atribut")
                {//NE
                    // Hodnota must be "attributeId:value". For example, "5:X" selects the places
                    // whose attribute 5 equals "X". Any other number of ':' parts throws.
                    string[] atr_uziv = adr.Hodnota.Split(new char[] { ':' });
                    if (atr_uziv.Length != 2)
                        throw new Exception("V nastavení workflow je v adresátu typu 'atribut' neplatná hodnota pro určení adresáta.");

                    List<int> id_mista_s_atributem = PracMista.GetMistaPodleAtributu(ref_datum, Convert.ToInt32(atr_uziv[0]), new string[] { atr_uziv[1] });
                    foreach (int id_misto in id_mista_s_atributem)
                    {
                        // The Oznam switch for holders is reset for each place, so a deputy with
                        // oznam "2" affects only the holders of that same place.
                        bool oznamenaZastupovanyPM = true;
                        List<Str_zastup> zastupci_id = prt_zast.GetZastupceZaMisto(id_misto);
                        for (int i = 0; i < zastupci_id.Count; i++)
                        {
                            if (zastupci_id[i].oznam == "2")
                                oznamenaZastupovanyPM = false;
                            AdrListAdd(ref list, new OSC_POMER { Os_cislo = zastupci_id[i].zastupce }, zastupci_id[i], "ZPM", 0, null, zastupci_id[i].oznam != "3");
                        }
                        List<StrPracPom> pomery_id = Prac_pom.GetPomeryPodleMista(id_misto, ref_datum);
                        for (int i = 0; i <= pomery_id.Count - 1; i++)
                        {
                            AdrListAdd(ref list, new OSC_POMER { Os_cislo = pomery_id[i].OsCislo, Cislo_pom = pomery_id[i].CisloPom }, null, String.Empty, id_misto, null, oznamenaZastupovanyPM);
                        }
                    }
                }
                else if ((adr.Vlastnost == "vyd_atrib_oc") || (adr.Vlastnost == "pr_atrib_oc"))
                {//NE 
                    // For "pr_atrib_oc", the request's person replaces the issuer when that
                    // person's Os_cislo is positive. OSC_POMER is a reference type, so filling a
                    // missing Cislo_pom below sets it on the object that was passed in or taken
                    // from the request.
                    OSC_POMER ao_pom = ao_vydavatel;
                    if ((adr.Vlastnost == "pr_atrib_oc") && (vydavatel.Os_cislo > 0))
                        ao_pom = vydavatel;
                    if (ao_pom.Cislo_pom == null)
                    {
                        short cp;
                        // The returned bool is not checked. A cp of -1 is what counts as "no valid
                        // relation" and leads to the exception.
                        Prac_pom.Platny_Pomer_Den(ao_pom.Os_cislo, ref_datum, out cp);
                        if (cp != -1)
                            ao_pom.Cislo_pom = cp;
                        else
                            throw new Exception(String.Format("Zaměstnanec s os. číslem: {0} nemá platný poměr", ao_pom.Os_cislo));
                    }

                    int id_atributu;
                    if (!Int32.TryParse(adr.Hodnota, out id_atributu))
                        throw new Exception(String.Format("V nastavení workflow je u pracovního místa zaměstnance s os. číslem: {0} a čísla poměru: {1} uvedena vlastnosti {2} , která se nedá převést na celé číslo.", ao_pom.Os_cislo, ao_pom.Cislo_pom, adr.Hodnota));

                    String strHodnotaAtributu = String.Empty;
                    // For "pr_atrib_oc" on a Pozadavekzmppv request with a new place set, the
                    // attribute is read from that new place. Otherwise it is read from the place
                    // of the chosen person's relation on ref_datum.
                    if (adr.Vlastnost == "pr_atrib_oc")
                    {
                        Pozadavekzmppv zmppv = pozadavek as Pozadavekzmppv;
                        if (zmppv != null && zmppv.NoveIdPracMista > 0)
                            strHodnotaAtributu = PracMisto.AtributPM(((Pozadavekzmppv)pozadavek)?.NoveIdPracMista ?? 0, id_atributu, ref_datum);
                        else
                            strHodnotaAtributu = PracMisto.AtributPM(ao_pom.Os_cislo, ao_pom.Cislo_pom.Value, id_atributu, ref_datum);
                    }
                    else
                        strHodnotaAtributu = PracMisto.AtributPM(ao_pom.Os_cislo, ao_pom.Cislo_pom.Value, id_atributu, ref_datum);

                    decimal os_cislo;
                    // The attribute's text must parse as a decimal. That decimal is added as the
                    // addressee's Os_cislo, without a relation number.
                    if (!decimal.TryParse(strHodnotaAtributu, out os_cislo))
                        throw new Exception(String.Format("V nastavení workflow je u pracovního místa zaměstnance s os. číslem: {0} a čísla poměru: {1} ve vlastnosti {2} uvedena hodnota \"{3} \", která se nedá převést na osobní číslo.", ao_pom.Os_cislo, ao_vydavatel.Cislo_pom, adr.Hodnota, os_cislo));

					AdrListAdd(ref list, new OSC_POMER { Os_cislo = os_cislo }, null, "", 0, null);
				}
                else if ((adr.Vlastnost == "vyd_atrib_pm") || (adr.Vlastnost == "pr_atrib_pm"))
                {//NE
                    // For "pr_atrib_pm", the request's person is used only on a Pozadavekzmppv
                    // request with a new place and a positive Os_cislo. In every other case the
                    // issuer is used.
                    OSC_POMER ao_pom = ao_vydavatel;
                    if (adr.Vlastnost == "pr_atrib_pm")
                    {
                        Pozadavekzmppv zmppv = pozadavek as Pozadavekzmppv;
                        if (zmppv != null && zmppv.NoveIdPracMista > 0 && (vydavatel.Os_cislo > 0))
                            ao_pom = vydavatel;
                    }

                    if (ao_pom.Cislo_pom == null)
                    {
                        short cp;
                        Prac_pom.Platny_Pomer_Den(ao_pom.Os_cislo, ref_datum, out cp);
                        if (cp != -1)
                            ao_pom.Cislo_pom = cp;
                        else
                            throw new Exception(String.Format("Zaměstnanec s os. číslem: {0} nemá platný poměr", ao_pom.Os_cislo));
                    }

                    int id_atributu;
                    if (!Int32.TryParse(adr.Hodnota, out id_atributu))
                        throw new Exception(String.Format("V nastavení workflow je u pracovního místa zaměstnance s os. číslem: {0} a čísla poměru: {1} uvedena vlastnosti {2} , která se nedá převést na celé číslo.", ao_pom.Os_cislo, ao_pom.Cislo_pom, adr.Hodnota));

                    // The place whose attribute is read is the new place for "pr_atrib_pm" on a
                    // Pozadavekzmppv request. Otherwise it is the chosen person's place on
                    // ref_datum.
                    int id_pracoviste = 0;
                    if (adr.Vlastnost == "pr_atrib_pm")
                    {
                        Pozadavekzmppv zmppv = pozadavek as Pozadavekzmppv;
                        if (zmppv != null && zmppv.NoveIdPracMista > 0)
                            id_pracoviste = ((Pozadavekzmppv)pozadavek)?.NoveIdPracMista ?? 0;
                        else
                            id_pracoviste = Prac_pom.Get_id_mista_den(ao_pom.Os_cislo, ao_pom.Cislo_pom.Value, ref_datum);
                    }
                    else
                        id_pracoviste = Prac_pom.Get_id_mista_den(ao_pom.Os_cislo, ao_pom.Cislo_pom.Value, ref_datum);

                    List<int> l = new List<int>();
                    l.Add(id_pracoviste);
                    List<short> lg = new List<short>();
                    lg.Add((short)id_atributu);
                    // Reads the single attribute id_atributu of the single place id_pracoviste.
                    // Each value found must be a place id, and every holder of that place on
                    // ref_datum is added without Cislo_pom and without id_pracmista.
                    PracMistAtrib atributy = new PracMistAtrib(l, lg, null, ref_datum);
                    if (atributy != null && atributy.AtributyList != null)
                    {
                        foreach (StrPracmistoVlastnost atr in atributy.AtributyList)
                        {
                            int location;
                            // A value that is not an integer throws instead of being skipped.
                            if (Int32.TryParse(atr.Hodnota, out location))
                                Prac_pom.GetPomeryPodleMista(location, ref_datum).ForEach(o =>
                                {
                                    AdrListAdd(ref list, new OSC_POMER { Os_cislo = o.OsCislo }, null, "", 0, null);
                                });
                            else
                                throw new Exception(String.Format("U pracovního místa zaměstnance s os. číslem: {0} a čísla poměru: {1} je ve vlastnosti číslo {2} uvedena hodnota {3}, která se nedá převést na celé číslo a měla by obsahovat id pracovního místa.", ao_pom.Os_cislo, ao_pom.Cislo_pom, id_atributu, adr.Hodnota));
                        }
                    }
                }
                else if ((adr.Vlastnost == "vd_res") || (adr.Vlastnost == "vd") || (adr.Vlastnost == "vd_pr"))
                {//ANO
                    // "vd_res" starts from Globals.OsCisloAktUserNeboZastupovany. "vd" starts from
                    // the issuer that was passed in. "vd_pr" starts from the request's person,
                    // whose relation number is looked up on ref_datum if missing and who must have
                    // a valid relation on that date.
                    StrukturaOrganizace strukturaOrganizace = new StrukturaOrganizace();
                    OSC_POMER ao_hodnota = new OSC_POMER();
                    if (adr.Vlastnost == "vd_res")
                        ao_hodnota.Os_cislo = Globals.OsCisloAktUserNeboZastupovany;
                    else if (adr.Vlastnost == "vd")
                        ao_hodnota = ao_vydavatel;
                    else if (adr.Vlastnost == "vd_pr")
                    {
                        if (vydavatel.Os_cislo == 0)
                            throw new Exception("Nelze určit nadřízeného zaměstnance podle specifikátor " + adr.Vlastnost + ", protože není vyplněno Osobní číslo zaměstnance.");
                        ao_hodnota = vydavatel;

                        if (ao_hodnota.Cislo_pom == null)
                        {
                            short cp;
                            if (Prac_pom.Platny_Pomer_Den(ao_hodnota.Os_cislo, ref_datum, out cp))
                                ao_hodnota.Cislo_pom = cp;
                            else
                                throw new Exception(String.Format("Nelze určit nadřízeného zaměstnance podle specifikátor {0}, protože zaměstnanec s os. číslem: {1} nemá ke dni {2} platný poměr.", adr.Vlastnost, ao_hodnota.Os_cislo, ref_datum));
                        }
                    }
                    List<OSC_POMER> prime_nadrizene = new List<OSC_POMER>();
                    List<int> nadrizene_id;
                    // Only a Pozadavekzmppv request sets this to its NoveIdPracMista, with 0 when
                    // that is missing. Other requests leave it at -1.
                    int specVydavatelovo_PM_zmena_Id_mista = -1;
                    if (pozadavek is Pozadavekzmppv)
                        specVydavatelovo_PM_zmena_Id_mista = ((Pozadavekzmppv)pozadavek)?.NoveIdPracMista ?? 0;
                    // On a zmppv request with a new place, "vd_pr" takes the direct superiors of
                    // that new place and passes an empty OSC_POMER. Every other case takes the
                    // superiors of the chosen person, filtered by id_os.
                    if (adr.Vlastnost == "vd_pr" && pozadavek_typ == PozadavekTyp.zmppv && specVydavatelovo_PM_zmena_Id_mista > 0)
                    {// nasměrování do věcného útvaru vydavatele:
                        prime_nadrizene = strukturaOrganizace.NajdiPrimeNadrizene(specVydavatelovo_PM_zmena_Id_mista, new OSC_POMER(), ref_datum, out nadrizene_id, out List<OSC_POMER> prime_nadrizene_do);
                    }
                    else
                        prime_nadrizene = strukturaOrganizace.NajdiPrimeNadrizene(ao_hodnota, id_os, ref_datum, out nadrizene_id, false, true, true);
                    // Not reset per place. Once any deputy of any superior place has oznam "2",
                    // every direct superior is added with Oznam false.
                    bool oznamenaZastupovanyPM = true;
                    foreach (int id_mista in nadrizene_id)
                    {

                        List<Str_zastup> zastupci_id = prt_zast.GetZastupceZaMisto(id_mista);
                        for (int j = 0; j < zastupci_id.Count; j++)
                        {
                            if (zastupci_id[j].oznam == "2")
                                oznamenaZastupovanyPM = false;
                            AdrListAdd(ref list, new OSC_POMER { Os_cislo = zastupci_id[j].zastupce }, zastupci_id[j], "ZPM", 0, null, zastupci_id[j].oznam != "3");
                        }
                    }
                    // Superiors are added after the deputies. AdrListAdd keeps the deputy entry
                    // for a person found twice, unless that entry has Oznam false and the
                    // superior's entry has Oznam true.
                    foreach (OSC_POMER opom in prime_nadrizene)
                        AdrListAdd(ref list, opom, null, String.Empty, 0, null, oznamenaZastupovanyPM);
                }
                else if ((adr.Vlastnost == "vd_atr") || (adr.Vlastnost == "vd_pr_atr"))
                {//ANO 
                    // "vd_pr_atr" switches to the request's person when a request is loaded and
                    // the issuer's Os_cislo is positive. On a zmppv request the new place is
                    // passed on, and AdresatPro_vd_atr then starts from that place instead of the
                    // person's place.
                    OSC_POMER ao_athodnota = ao_vydavatel;
                    int specVydavatelovo_PM_zmena_Id_mista = -1;
                    if (pozadavek is Pozadavekzmppv)
                        specVydavatelovo_PM_zmena_Id_mista = ((Pozadavekzmppv)pozadavek)?.NoveIdPracMista ?? 0;

                    if ((adr.Vlastnost == "vd_pr_atr") && (vydavatel != null) && (ao_athodnota.Os_cislo > 0))
                        ao_athodnota = vydavatel;
                    // The pair is rebuilt in brackets because AdresatPro_vd_atr removes the first
                    // and last character. The "[id=…]" string it returns is parsed again, and each
                    // token is resolved recursively.
                    string lisVsechnyAut = AdresatPro_vd_atr(specVydavatelovo_PM_zmena_Id_mista, ao_athodnota, id_os, "[" + adr.Vlastnost + "=" + adr.Hodnota + "]", ref_datum);
                    List<Str_workfl_adresat> roz_aut = NactiHodnotu(lisVsechnyAut);
                    foreach (Str_workfl_adresat auts in roz_aut)
                    {
                        GetAdresati(id_poz, zdroj_volani, ref listRekurze, auts, ao_athodnota, id_os);
                    }

                }
                else if (adr.Vlastnost == "zpet")
                {
                    // "zpet" needs a request. When the call comes from VSeminariPoznamka, the
                    // resolver is taken from NaplnStrukturuPodlePredPosl. Otherwise it comes from
                    // the current process row. A null resolver throws.
                    if (!id_poz.HasValue)
                        throw new Exception("Nelze určit adresáta se specifikátorem 'zpet', id_poz==null");
                    decimal? os_cislo = null;
                    if (zdroj_volani == AdresatZdrojVolani.VSeminariPoznamka)
                        os_cislo = workfl_proc.NaplnStrukturuPodlePredPosl(id_poz.Value).resitel;
                    else
                        os_cislo = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz.Value, false).resitel;
                    if (os_cislo == null)
                        throw new Exception("Nelze určit adresáta předchozího kroku - specifikátor 'zpet'. Předchozího řešitele nelze nalézt");
                    Str_workfl_adresat pom = new Str_workfl_adresat();
                    pom.Vlastnost = "oc";
                    pom.Hodnota = os_cislo.ToString();
                    // The resolver is resolved as a plain "oc" pair, so the recursive call also
                    // adds that person's deputies and MES flag.
                    GetAdresati(id_poz, zdroj_volani, ref listRekurze, pom, new OSC_POMER { Os_cislo = os_cislo.Value }, id_os);
                }
                else if (adr.Vlastnost == "vd_IdPracMista")
                {
                    // Both helpers resolve the first superior place of the request's place (or new
                    // place) into listRekurze. Their "[id=…]" return value is used only by
                    // UpravAdresataProWorkflProc.
                    GetAdresati_vd_IdPracMista(id_poz, id_os, zdroj_volani, ref_datum, ref listRekurze);
                }
                else if (adr.Vlastnost == "vd_NoveIdPracMista")
                {
                    GetAdresati_vd_NoveIdPracMista(id_poz, id_os, zdroj_volani, ref_datum, ref listRekurze);
                }
                else if (adr.Vlastnost == "zprac_mzdy")
                {
                    // A return of 0 means no responsible person is set, and nothing is added. The
                    // same holds for "zprac_pers" below.
                    decimal personal = Prac_pom.Get_Zprac_Mzdy(ao_vydavatel.Os_cislo, ao_vydavatel.Cislo_pom);
                    if (personal != Decimal.Zero)
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = personal }, null, "", 0, null);
                }
                else if (adr.Vlastnost == "zprac_pers")
                {
                    decimal personal = Prac_pom.Get_Zprac_Pers(ao_vydavatel.Os_cislo, ao_vydavatel.Cislo_pom);
                    if (personal != Decimal.Zero)
                        AdrListAdd(ref list, new OSC_POMER { Os_cislo = personal }, null, "", 0, null);
                }
                else if (adr.Vlastnost == "np_res")
                {
                    // "np_res" takes the parent request's id and reads the adresat string of that
                    // parent's current process row. Each token is resolved against the parent's id
                    // and the person in the parent's header. With no parent, nothing is added.
                    int? id_nadriz = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(id_poz.Value).GetIdNadriz();
                    if(id_nadriz.HasValue)
                    {
                        List<Str_workfl_adresat> adresati = NactiHodnotu(AdresatPro_NP_res(id_poz.Value, id_nadriz));
                        
                        Str_workfl_hl nadriz_data = new workfl_hl().NaplnStrukturu(id_nadriz.Value);
                        adresati.ForEach(o => GetAdresati(id_nadriz, zdroj_volani, ref listRekurze, o, new OSC_POMER { Os_cislo = nadriz_data.os_cislo, Cislo_pom = nadriz_data.cislo_pom }, id_os));
                    }
				}
                else if (adr.Vlastnost == "oc_pr")
                {
                    // "oc_pr" resolves the person that the request type reports through OsCisloPR
                    // and CisloPomPR as an "oc" pair. A null number throws
                    // InvalidOperationException.
                    PozadavekZpracovaniAbstract pozadavek_pr = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(id_poz.Value);
                    decimal? os_cislo = pozadavek_pr.OsCisloPR();
                    short? cislo_pom = pozadavek_pr.CisloPomPR();
                    if (os_cislo != null)
                    {
                        Str_workfl_adresat pom = new Str_workfl_adresat();
                        pom.Vlastnost = "oc";
                        pom.Hodnota = os_cislo.ToString();
                        GetAdresati(id_poz, zdroj_volani, ref listRekurze, pom, new OSC_POMER { Os_cislo = os_cislo.Value, Cislo_pom = cislo_pom }, id_os);
                    }
                    else
                        throw new InvalidOperationException($"U typu požadavku {pozadavek_pr.GetType()} metoda OsCisloPR vrací null");
                }
                else if (adr.Vlastnost == "mail" && !string.IsNullOrEmpty(adr.Hodnota))
                {
                    // "mail" adds an entry with OsCislo 0, Priznak "MAIL", and the Hodnota text as
                    // Jmeno. Zero entries are never merged, so each "mail" pair stays a separate
                    // entry.
                    AdrListAdd(ref list, new OSC_POMER { Os_cislo = 0 }, null, "MAIL", 0, adr.Hodnota);
				}

				#endregion
				// countList is fixed before the loop, so the ZOC deputies appended inside it are
				// not checked for deputies of their own. Entries with OsCislo 0 are skipped, and
				// so are ZPM entries whose Str_zastup has potl_delegaci set.
				int countList = list.Count;
                #region Zastupovani
                for (int i = 0; i < countList; i++)
                {
                    if (list[i].OsCislo != decimal.Zero && !(list[i].zastup != null && list[i].zastup.Value.potl_delegaci))
                    {
                        // Deputies are looked up with DateTime.Now, not ref_datum. Only rows whose
                        // zastupovany matches the entry are used.
                        foreach (Str_zastup zast in prt_zast.GetZastupce(list[i].OsCislo, DateTime.Now, "1"))
                        {
                            if (zast.zastupovany == list[i].OsCislo)
                            {
                                // A deputy with oznam "3" is added with Oznam false. A deputy with
                                // oznam "2" also turns off Oznam on the person being substituted.
                                AdrListAdd(ref list, new OSC_POMER { Os_cislo = zast.zastupce }, null, "ZOC", 0, null, zast.oznam != "3");
                                if (zast.oznam == "2")
                                {
                                    // The entry is read, changed and written back by index, which
                                    // keeps the change in the list whether Adresat is a value type
                                    // or not.
                                    Adresat adr_zast = list[i];
                                    adr_zast.Oznam = false;
                                    list[i] = adr_zast;
                                }
                            }
                        }
                    }
                }
                #endregion
                #region Mimořádné volno
                // Counted again so that the ZOC deputies just added are checked as well. An entry
                // gets the MES flag when it has a positive OsCislo and none of the person's
                // relations is free of Dny_Mimo on ref_datum.
                countList = list.Count;
                for (int i = 0; i < countList; i++)
                    if ((list[i].OsCislo > Decimal.Zero) && (!Dny_Mimo.AlesponJedenPomerBezMimo(list[i].OsCislo, ref_datum, ref_datum)))
                    {
                        Adresat ahoj = list[i];
                        if (ahoj.Oznam)
                            ahoj.Oznam = Parametry.ParametrCti("AdresatiVMimoev") == "a";
                        // The flag is appended, so "ZOC" becomes "ZOC MES", and an empty Priznak
                        // becomes "MES".
                        if (!String.IsNullOrEmpty(ahoj.Priznak))
                            ahoj.Priznak = ahoj.Priznak + " MES";
                        else
                            ahoj.Priznak = "MES";
                        list[i] = ahoj;
                    }

                #endregion
                // Recursive results are merged only now. Their own calls have already applied the
                // deputy and MES passes, so they are not expanded a second time, and they become
                // part of the cached list.
                _mergeList(ref list, ref listRekurze);

                //Uložení do cache: 
                cachedResultItem.result = list;
                cachedResultItem.time = DateTime.Now;
                cachedResult.Add(cachedResultItem);
                // The cache holds at most 20 entries. When there are more, the oldest one (index
                // 0) is dropped.
                if (cachedResult.Count > 20)
                    cachedResult.RemoveAt(0);
                SessionInfo.SetVariable("GetAdresatiCachedResults", cachedResult);
            }

            //Zapracování podle výsledku:
            _mergeList(ref listToAppend, ref list);

            #region Ladící hláška
            string debugInfo = "";
            foreach (Adresat adresat in list)
            {
                if (adresat.Priznak != null && adresat.Priznak.Length > 0)
                    debugInfo = debugInfo + adresat.OsCislo.ToString() + "[" + adresat.Priznak + "],";
                else
                    debugInfo = debugInfo + adresat.OsCislo.ToString() + ",";
            }
            // Set back to -1 only so that the end log line matches the start line.
            if (!id_os.HasValue)
                id_os = -1;
            BraneVio.WriteLine("AlriDor.WorkflAdresat", "GetAdresati(adr=" + adr.ToString() + ", vydavatel=" + ao_vydavatel + ", id_os=" + id_os + ") end: ResultFromCache=" + ResultFromCache + " os. cisla=" + debugInfo);
            #endregion
        }

        /// <summary>
        /// Collects the numeric values of "id=" tokens. Example: "[id=5][oc=7][id=9]" becomes
        /// "[id=5],[oc=7],[id=9]", which yields 5 and 9. Tokens such as "id_all=3" do not start
        /// with "id=" and are skipped, as are non-numeric values.
        /// </summary>
        public static List<int> GetIdMistZAdresata(string adresat)
        {
            List<int> res = new List<int>();
            if (String.IsNullOrEmpty(adresat))
                return res;
            adresat = adresat.Replace("][", "],[");
            adresat.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(part => {
                part = part.Replace("[", "").Replace("]", "");
                if (part.StartsWith("id=") && Int32.TryParse(part.Substring(3), out int idPoz))
                    res.Add(idPoz);
            });
            return res;
        }

        /// <summary>
        /// Needs a request whose IdPracMista is positive, and throws otherwise. The first superior
        /// place of IdPracMista is resolved as an "id" pair into list, with an empty OSC_POMER as
        /// issuer. The method returns "[id=N]", or an empty string when there is no superior place.
        /// </summary>
        public static string GetAdresati_vd_IdPracMista(int? id_poz, int? id_os, AdresatZdrojVolani zdroj_volani,DateTime ref_datum, ref List<Adresat> list)
        {
            string mark_vd_IdPracMista = String.Empty;
            if (!id_poz.HasValue)
                throw new Exception("Nelze určit adresáta se specifikátorem 'vd_IdPracmista', id_poz==null");

            PozadavekZpracovaniAbstract pozadavek = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(String.Empty, id_poz.Value);

            if (pozadavek.IdPracMista <= 0)
                throw new Exception("Nelze určit adresáta se specifikátorem 'vd_IdPracmista', vlastnost IdPracMista==null");

            ArrayList Array_nadr_mistazamest = new ArrayList();
            NajdiNadrizenaMista.Get(pozadavek.IdPracMista, ref_datum, ref Array_nadr_mistazamest);
            if (Array_nadr_mistazamest.Count > 0)
            {
                Str_workfl_adresat pomAdr = new Str_workfl_adresat();
                pomAdr.Vlastnost = "id";
                pomAdr.Hodnota = Array_nadr_mistazamest[0].ToString();
                GetAdresati(id_poz, zdroj_volani, ref list, pomAdr, new OSC_POMER(), id_os);
                mark_vd_IdPracMista = "[id=" + Array_nadr_mistazamest[0].ToString() + "]";
            }

            return mark_vd_IdPracMista;
        }
        /// <summary>
        /// Like the method above, but a Pozadavekzmppv request starts from NoveIdPracMista and any
        /// other request from IdPracMista. A value of 0 or less throws.
        /// </summary>
        public static string GetAdresati_vd_NoveIdPracMista(int? id_poz, int? id_os, AdresatZdrojVolani zdroj_volani, DateTime ref_datum,  ref List<Adresat> list)
        {
            string mark_vd_NoveIdPracMista = String.Empty;
            if (!id_poz.HasValue)
                throw new Exception("Nelze určit adresáta se specifikátorem 'vd_NoveIdPracmista', id_poz == null");

            PozadavekZpracovaniAbstract pozadavek = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(String.Empty, id_poz.Value);

            int vyrezas_VydavatelovoPM = -1;
            Pozadavekzmppv pozzmppv = pozadavek as Pozadavekzmppv;
            if (pozzmppv != null)
                vyrezas_VydavatelovoPM = pozzmppv.NoveIdPracMista;
            else if (pozadavek != null)
                vyrezas_VydavatelovoPM = pozadavek.IdPracMista;

            if (vyrezas_VydavatelovoPM <= 0)
                throw new Exception("Nelze určit adresáta se specifikátorem 'vd_NoveIdPracmista', vlastnost vd_NoveIdPracmista==null");

            ArrayList Array_nadr_mistazamest = new ArrayList();
            NajdiNadrizenaMista.Get(vyrezas_VydavatelovoPM, ref_datum, ref Array_nadr_mistazamest);
            if (Array_nadr_mistazamest.Count > 0)
            {
                Str_workfl_adresat pomAdr = new Str_workfl_adresat();
                pomAdr.Vlastnost = "id";
                pomAdr.Hodnota = Array_nadr_mistazamest[0].ToString();
                GetAdresati(id_poz, zdroj_volani, ref list, pomAdr, new OSC_POMER(), id_os);
                mark_vd_NoveIdPracMista = "[id=" + Array_nadr_mistazamest[0].ToString() + "]";
            }

            return mark_vd_NoveIdPracMista;
        }

        /// <summary>
        /// Copies every entry into resultList through AdrListAdd, so zero entries are appended and
        /// others are merged by OsCislo.
        /// </summary>
        private static void _mergeList(ref List<Adresat> resultList, ref List<Adresat> list)
        {
            foreach (Adresat item in list)
            {
                AdrListAdd(ref resultList, item);
            }
        }

        /// <summary>
        /// Rewrites a specifier string into concrete tokens to be stored for a process step.
        /// "[vd][id=5]" is split into "[vd]" and "[id=5]", and each token is handled by exact text
        /// or prefix. A token that matches no branch adds nothing. An empty result throws
        /// NoticeException.
        /// </summary>
        public static string UpravAdresataProWorkflProc(WorkflowMaster master, string adresati)
        {
            int id_poz = master.Hlav.id_poz;
            OSC_POMER ao_vydavatel = new OSC_POMER { Os_cislo = master.Hlav.os_cislo, Cislo_pom = master.Hlav.cislo_pom };
            PozadavekZpracovaniAbstract pozadavek = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu("", id_poz);
            DateTime ref_datum = pozadavek.ReferencniDatumProcesu();
            PozadavekTyp pozadavek_typ = pozadavek.Typ;

            string newAdresati = string.Empty;
            // The request's own person is used by the "pr" variants, but only when its Os_cislo is
            // positive. In every other case the header's issuer is used.
            OSC_POMER specVydavatelovoPM = pozadavek.OSC_POMER();
            adresati = adresati.Replace("][", "],[");
            foreach (string adresatUp in adresati.Split(new char[] { ',' }))
            {
                #region Větvení podle specifikátoru
                // The current user, or the person they stand in for, without a relation number.
                // AdresatPro_vd prefers superior place ids and falls back to superior persons.
                if (adresatUp == "[vd_res]")
                {
                    decimal os_cislo = Globals.OsCisloAktUserNeboZastupovany;
                    OSC_POMER cpf = new OSC_POMER { Os_cislo = os_cislo, Cislo_pom = null };
                    newAdresati += AdresatPro_vd(false, id_poz, cpf, ref_datum);
                }
                else if (adresatUp == "[vd]" || adresatUp == "[vd_pr]")
                {
                    OSC_POMER specOscPom = ao_vydavatel;
                    if (adresatUp == "[vd_pr]" && specVydavatelovoPM.Os_cislo > 0)
                        specOscPom = specVydavatelovoPM;
                    if (adresatUp == "[vd_pr]")
                    {
                        // "[vd_pr]" is resolved in full, without deputies, and each person is
                        // written as "[oc=…]". "[id=…]" is added after the person when
                        // DoplnitAdresataIdMisto is on and the entry has a place.
                        foreach (Adresat nadriz in GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresatUp, specOscPom, master.Hlav.id_os, false, false, false))
                        {
                            newAdresati += String.Format("[oc={0}]", nadriz.OsCislo);
                            if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ) && nadriz.id_pracmista != 0)
                                newAdresati += String.Format("[id={0}]", nadriz.id_pracmista);
                        }
                    }
                    else
                        newAdresati += AdresatPro_vd(false, id_poz, specOscPom, ref_datum);
                }
                else if (adresatUp == "[vyd]")
                {
                    // The issuer from the header. DoplnitAdresataIdMisto can only be true for a
                    // request of type odmenypt, and then the issuer's place on ref_datum is
                    // appended as well.
                    newAdresati += "[oc=" + master.Hlav.os_cislo.ToString() + "]";
                    if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ))
                    {
                        decimal? os_cislo = pozadavek.VydavatelOsCislo();
                        int id_mista_vydavatel = Prac_pom.Get_id_mista_den(os_cislo.Value, pozadavek.VydavatelCisloPom, ref_datum);
                        if (id_mista_vydavatel != 0)
                            newAdresati += String.Format("[id={0}]", id_mista_vydavatel);
                    }
                }
                else if (adresatUp == "[!vyd]")
                {
                    // "[!vyd]" and "[pvyd]" stay as specifiers, now fixed to the header's issuer
                    // number. IsAdresat and GetAdresati later read them as "oc!" and "poc".
                    newAdresati += "[oc!=" + master.Hlav.os_cislo.ToString() + "]";
                }
                else if (adresatUp == "[pvyd]")
                {
                    newAdresati += "[poc=" + master.Hlav.os_cislo.ToString() + "]";
                }
                else if (adresatUp.StartsWith("[oc!="))
                {
                    // Tokens starting with "[oc!=", "[id=", "[pstr=" or "[oc=" are already
                    // concrete and are copied unchanged.
                    newAdresati += adresatUp;
                }
                else if (adresatUp.StartsWith("[id="))
                {
                    newAdresati += adresatUp;
                }
                else if (adresatUp.StartsWith("[pstr="))
                {
                    newAdresati += adresatUp;
                }
                else if (adresatUp.StartsWith("[atribut="))
                {
                    // "[atribut=5:X]" yields "5:X]", which is split on ':' into "5" and "X]". The
                    // closing bracket is replaced with a space and trimmed, leaving "X". Each
                    // matching place is written as "[id=…]".
                    string[] atr_uziv = adresatUp.Split(new char[] { '=' })[1].Split(new char[] { ':' });
                    if (atr_uziv.Length != 2)
                        throw new Exception("V nastavení workflow je v adresátu typu 'atribut' neplatná hodnota pro určení adresáta.");
                    atr_uziv[1] = atr_uziv[1].Replace(']', ' ').Trim();
                    List<int> id_mista_s_atributem = PracMista.GetMistaPodleAtributu(ref_datum, Convert.ToInt32(atr_uziv[0]), new string[] { atr_uziv[1] });
                    foreach (int id_misto in id_mista_s_atributem)
                    {
                        newAdresati = newAdresati + "[id=" + id_misto.ToString() + "]";
                    }
                }
                else if (adresatUp.StartsWith("[vyd_atrib_oc="))
                {
                    // Resolves the attribute's person without deputies. The "[id=…]" of that
                    // person's place is added only when DoplnitAdresataIdMisto is on and the
                    // person has a valid relation on ref_datum.
                    foreach (Adresat vydavatel in GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresatUp, ao_vydavatel, master.Hlav.id_os, false, false, false))
                    {
                        newAdresati += String.Format("[oc={0}]", vydavatel.OsCislo);
                        short cislo_pom;
                        if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ) && Prac_pom.Platny_Pomer_Den(vydavatel.OsCislo, ref_datum, out cislo_pom))
                        {
                            int id_mista = Prac_pom.Get_id_mista_den(vydavatel.OsCislo, cislo_pom, ref_datum);
                            if (id_mista != 0)
                                newAdresati += String.Format("[id={0}]", id_mista);
                        }
                    }
                }
                else if (adresatUp.StartsWith("[pr_atrib_oc="))
                {
                    // "pr_atrib_oc" uses the request's person whenever its Os_cislo is positive.
                    // GetAdresati may still switch to the zmppv new place for the attribute.
                    OSC_POMER specOscPom = ao_vydavatel;
                    if (specVydavatelovoPM.Os_cislo > decimal.Zero)
                        specOscPom = specVydavatelovoPM;
                    foreach (Adresat vydavatel in GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresatUp, specOscPom, master.Hlav.id_os, false, false, false))
                    {
                        newAdresati += String.Format("[oc={0}]", vydavatel.OsCislo);
                        if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ) && vydavatel.id_pracmista != 0)
                            newAdresati += String.Format("[id={0}]", vydavatel.id_pracmista);
                    }
                }
                else if (adresatUp.StartsWith("[vyd_atrib_pm=") || adresatUp.StartsWith("[pr_atrib_pm="))
                {
                    OSC_POMER specOscPom = ao_vydavatel;
                    if (adresatUp.StartsWith("[pr_atrib_pm=")  && specVydavatelovoPM.Os_cislo > decimal.Zero)
                        specOscPom = specVydavatelovoPM;
                    // The same flow as "vyd_atrib_oc". Each holder of the places named by the
                    // attribute becomes "[oc=…]", followed by its current place when
                    // DoplnitAdresataIdMisto is on.
                    foreach (Adresat vydavatel in GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresatUp, specOscPom, master.Hlav.id_os, false, false, false))
                    {
                        newAdresati += String.Format("[oc={0}]", vydavatel.OsCislo);
                        short cislo_pom;
                        if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ) && Prac_pom.Platny_Pomer_Den(vydavatel.OsCislo, ref_datum, out cislo_pom))
                        {
                            int id_mista = Prac_pom.Get_id_mista_den(vydavatel.OsCislo, cislo_pom, ref_datum);
                            if (id_mista != 0)
                                newAdresati += String.Format("[id={0}]", id_mista);
                        }
                    }
                }
                else if (adresatUp.StartsWith("[vd_atr=") || adresatUp.StartsWith("[vd_pr_atr="))
                {
                    // The token is passed with its brackets, because AdresatPro_vd_atr removes the
                    // first and last character itself. On a zmppv request the new place becomes
                    // the starting place.
                    OSC_POMER ao_athodnota = ao_vydavatel;
                    if (adresatUp.StartsWith("[vd_pr_atr=") && (specVydavatelovoPM.Os_cislo > 0))
                        ao_athodnota = specVydavatelovoPM;
                    int specVydavatelovo_PM_zmena_Id_mista = -1;
                    if (pozadavek is Pozadavekzmppv)
                        specVydavatelovo_PM_zmena_Id_mista = ((Pozadavekzmppv)pozadavek)?.NoveIdPracMista ?? 0;
                    newAdresati += AdresatPro_vd_atr(specVydavatelovo_PM_zmena_Id_mista, ao_athodnota, master.Hlav.id_os, adresatUp, ref_datum);
                }
                else if (adresatUp.Contains("[zpet]"))
                {
                    // Only the first resolved person is written for "[zpet]".
                    List<Adresat> reseniVstupniPodani = GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresatUp, ao_vydavatel, master.Hlav.id_os, false, false, false);
                    if (reseniVstupniPodani.Count > 0)
                    {
                        newAdresati += String.Format("[oc={0}]", reseniVstupniPodani[0].OsCislo);
                        short cislo_pom;
                        if (WorkflAdresat.DoplnitAdresataIdMisto(pozadavek_typ) && Prac_pom.Platny_Pomer_Den(reseniVstupniPodani[0].OsCislo, ref_datum, out cislo_pom))
                        {
                            int id_mista = Prac_pom.Get_id_mista_den(reseniVstupniPodani[0].OsCislo, cislo_pom, ref_datum);
                            if (id_mista != 0)
                                newAdresati += String.Format("[id={0}]", id_mista);
                        }
                    }
                }
                else if (adresatUp.StartsWith("[oc="))
                {
                    newAdresati += adresatUp;
                }
                else if (adresatUp.Contains("[vd_IdPracMista]"))
                {//ANO
                    // The list is thrown away. Only the returned "[id=…]" marker is written, and
                    // it stays empty when no superior place exists.
                    List<Adresat> list = new List<Adresat>();
                    newAdresati += GetAdresati_vd_IdPracMista(id_poz, master.Hlav.id_os, AdresatZdrojVolani.Nespecifikovano, ref_datum, ref list);
                }
                else if (adresatUp.Contains("[vd_NoveIdPracMista]"))
                {//ANO
                    List<Adresat> list = new List<Adresat>();
                    newAdresati += GetAdresati_vd_NoveIdPracMista(id_poz, master.Hlav.id_os, AdresatZdrojVolani.Nespecifikovano, ref_datum, ref list);
                }
                else if (adresatUp == "[zprac_mzdy]")
                {
                    decimal personal = Prac_pom.Get_Zprac_Mzdy(master.Hlav.os_cislo, master.Hlav.cislo_pom);
                    if (personal != decimal.Zero)
                        newAdresati += String.Format("[oc={0}]", personal);
                }
                else if (adresatUp == "[zprac_pers]")
                {
                    decimal personal = Prac_pom.Get_Zprac_Pers(master.Hlav.os_cislo, master.Hlav.cislo_pom);
                    if (personal != decimal.Zero)
                        newAdresati += String.Format("[oc={0}]", personal);
                }
                else if (adresatUp == "[np_res]")
                {
                    // Copies the parent request's current adresat string unchanged. It is an empty
                    // string when there is no parent.
                    int? id_nadriz = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(id_poz).GetIdNadriz();
                    newAdresati += AdresatPro_NP_res(id_poz, id_nadriz);
                }         
                else if (adresatUp == "[oc_pr]")
                {
                    // Written as "[oc=…]" unless OsCisloPR returns 0.
                    decimal? os_cislo = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(master.Hlav.id_poz).OsCisloPR();
                    if (os_cislo != new decimal(0))
                        newAdresati += String.Format("[oc={0}]", os_cislo);
                }
                else if (adresatUp == "[npm]")
                {
                    // Only a positive superior place id is written.
                    int id = NadrizenemistoProNPM(id_poz, ao_vydavatel, ref_datum);
                    if (id > 0)
                        newAdresati += String.Format("[id={0}]", id);
                }
                #endregion
            }


            if (string.IsNullOrEmpty(newAdresati))
                throw new NoticeException("Adresát typu " + adresati + " nevrátil pro oč " + master.Hlav.os_cislo.ToString() + " žádné osoby!");

            return newAdresati;
        }

        /// <summary>
        /// Validates one addressee row of a step's settings. "zpet" is not allowed in step 1. Types
        /// for which AdresatParova is true need a non-blank value that matches AdresatValidateExp
        /// when that expression is set. All other types must have an empty value.
        /// </summary>
        public static void AdresatIsValid(string adr_typ, string adr_value, int krok)
        {
            if ((krok == 1) && (adr_typ == "zpet"))
                throw new NoticeException("Adresát typu '" + adr_typ + "' nesmí být zadánn v prvním kroku!");
            if (WorkflowSettings.AdresatParova(adr_typ))
            {
                if (adr_value.Trim() == string.Empty)
                    throw new NoticeException("Adresát typu " + adr_typ + " vyžaduje zadání hodnoty do pole napravo!");

                string regExpVal = WorkflowSettings.AdresatValidateExp(adr_typ);
                if (!string.IsNullOrEmpty(regExpVal) && !new Regex(regExpVal).IsMatch(adr_value))
                    throw new NoticeException("Adresát " + adr_typ + "=" + adr_value + " - neplatná hodnota!");
            }
            else if ((!string.IsNullOrEmpty(adr_value)))
                throw new NoticeException("Adresát typu " + adr_typ + " nesmí mít hodnotu v poli napravo!");

        }

        /// <summary>
        /// Returns true on the first pair that matches. "oc!" matches any os_cislo whose text
        /// differs from Hodnota, so "[oc!=5]" with 7 gives true, while 5 moves on to the next pair.
        /// "poc" matches when Globals.RadkovePrava allows Hodnota's person and that person is not
        /// the current user. Other pairs are resolved without ZOC deputies, keeping ZPM deputies
        /// and MES entries, and os_cislo is searched in the result.
        /// </summary>
        public static bool IsAdresat(decimal os_cislo, string adresat, int id_poz, OSC_POMER vydavatel, int? id_os = null)
        {
            foreach (Str_workfl_adresat adr in NactiHodnotu(adresat))
            {
                if (adr.Vlastnost == "oc!")
                {
                    if (adr.Hodnota != os_cislo.ToString())
                        return true;
                    else
                        continue;
                }
                if (adr.Vlastnost == "poc")
                {
                    decimal vydavatel_os_cislo = Convert.ToDecimal(adr.Hodnota);
                    if (Globals.RadkovePrava.OsCislo(vydavatel_os_cislo) && vydavatel_os_cislo != Globals.OsCisloAktUserNeboZastupovany)
                        return true;
                    else
                        continue;
                }

                string frm = adr.Vlastnost;
                // The pair is turned back into "key=value" text, because GetAdresati parses
                // strings through NactiHodnotu. Brackets are not needed, since parsing removes
                // them anyway.
                if (!string.IsNullOrEmpty(adr.Hodnota))
                    frm += "=" + adr.Hodnota;
                List<Adresat> adrList = GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, frm, vydavatel, id_os, false, true, false);
                if (AdrListIndexOf(ref adrList, 0, os_cislo) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the direct superiors of os_cislo on ke_dni, filtered by the id_os in the request's
        /// header. Superior place ids become "[id=…]". Only when there are none are the superior
        /// persons written as "[oc=…]". use_all is not read.
        /// </summary>
        public static string AdresatPro_vd(bool use_all, int id_poz, OSC_POMER os_cislo, DateTime ke_dni)
        {
            string mark_vd = "";
            workfl_body body = new workfl_body();
            body.NaplnStrukturu(id_poz);
            workfl_hl hlavicka = new workfl_hl();
            Str_workfl_hl hlavic = hlavicka.NaplnStrukturu(id_poz);
            StrukturaOrganizace strukturaOrganizace = new StrukturaOrganizace();
            List<int> nadrizene_id;
            List<OSC_POMER> prime_nadrizene = strukturaOrganizace.NajdiPrimeNadrizene(os_cislo, hlavic.id_os, ke_dni, out nadrizene_id, false, true, true);
            if (nadrizene_id.Count > 0)
            {
                foreach (int id in nadrizene_id)
                    mark_vd += "[id=" + id.ToString() + "]";
            }
            else
            {
                foreach (OSC_POMER opom in prime_nadrizene)
                    mark_vd += "[oc=" + opom.Os_cislo.ToString() + "]";
            }
            return mark_vd;
        }

        /// <summary>
        /// Returns the adresat string of the parent request's current process row, or an empty
        /// string when id_nadriz is null.
        /// </summary>
        public static string AdresatPro_NP_res(int id_poz, int? id_nadriz)
        {
            string mArk_NP_res = string.Empty;
            if (id_nadriz.HasValue)
                mArk_NP_res = workfl_proc.NaplnStrukturuPodleIdPoz(id_nadriz.Value, false).adresat;

            return mArk_NP_res;
        }

        /// <summary>
        /// Input such as "[vd_atr=12:X]" loses its brackets and splits on '=' into trp[1]="12:X".
        /// ':' means "find the first superior whose place has attribute 12 = X", and "12!X" means
        /// the inverse, the first superior whose place does not have it. Returns "[id=…]" tokens,
        /// or an empty string.
        /// </summary>
        public static string AdresatPro_vd_atr(int aid_mista, OSC_POMER ocp_vydavatel, int? id_os, string adresat, DateTime ke_dni)
        {
            string mark_vd_atr = "";
            adresat = adresat.Substring(1, adresat.Length - 2);
            string[] trp = adresat.Split(new char[] { '=' });
            bool isInverze = false;
            // Zjištění pořadí : určitě těch nezastupovaných a potém zastupovaných - ale třeba test odchadi $C$[id=800][zpet] = nesmí se brát [id=800]

            int aut_pos = trp[1].IndexOf(':'); 			// isInverze = false
            int aut_neg_pos = trp[1].IndexOf('!');		// isInverze = true

            if ((aut_pos >= 0) && (aut_neg_pos >= 0) && (aut_pos > aut_neg_pos))
                aut_pos = -1;


            string[] aut_hodnota;

            if (aut_neg_pos >= 0)
            {
                aut_hodnota = trp[1].Split(new char[] { '!' });
                isInverze = true;
            }
            else
                aut_hodnota = trp[1].Split(new char[] { ':' });

            // Exactly one separator is allowed. An attribute id that is not a number makes
            // Convert.ToInt32 throw.
            if (aut_hodnota.Length != 2)
                throw new NoticeException("V nastavení workflow je v adresátu typu 'vd_atr' neplatná hodnota pro určení adresáta.");
            int id_atributu = Convert.ToInt32(aut_hodnota[0]);
            string hodnota_atributu = aut_hodnota[1];
            // A missing Cislo_pom is filled on the passed-in object from the relation valid on
            // ke_dni.
            if (ocp_vydavatel.Cislo_pom == null)
                ocp_vydavatel.Cislo_pom = Prac_pom.Platny_Pomer(ocp_vydavatel.Os_cislo, ke_dni);
            List<int> misto_buduci_autority = PracMista.GetMistaPodleAtributu(ke_dni, id_atributu, new string[] { hodnota_atributu });

            bool nalezeno = false;
            // When the profile module is on, the rights type read from the session profile
            // replaces the TypRadPrav parameter. It only matters for the VSICHNI case below.
            string use_radPrava = Parametry.ParametrCti("TypRadPrav");
            if (UzivProfily.ModulProfily())
                use_radPrava = SessionInfo.GetVariable("profily_trp").ToString() ;

            // Place-based search: used for these row-rights types, and only when id_os is not set.
            // Any other case uses the person-based search in the else branch.
            if (((Globals.RadkovePrava.TypPrav == RadpravaTyp.SYSTEMIZACE)
                || (Globals.RadkovePrava.TypPrav == RadpravaTyp.VICE_ICO)
                || (Globals.RadkovePrava.TypPrav == RadpravaTyp.RB)
                || (Globals.RadkovePrava.TypPrav == RadpravaTyp.STANDARD)
                || ((Globals.RadkovePrava.TypPrav == RadpravaTyp.VSICHNI) && (use_radPrava == "2"))
                )
                && ((id_os == null) || (id_os <= 0)))
            {
                //Zjistí se hodnoty Autorit nejdříve z pracovišt nadřízených organizačních jednotek dokud nejsou nalezeny nebo for skončí a začne se hledat v pracovištích podřízených oj
                int idMistaVydavatele = -1;
                // The search starts from aid_mista when it is positive, which is the zmppv new
                // place. Otherwise it starts from the person's place on ke_dni.
                if (aid_mista > 0)
                    idMistaVydavatele = aid_mista;
                else
                    idMistaVydavatele = Prac_pom.Get_id_mista_den(ocp_vydavatel.Os_cislo, ocp_vydavatel.Cislo_pom.Value, ke_dni);
                ArrayList Array_nadr = new ArrayList();
                ArrayList Array_hledani = new ArrayList { idMistaVydavatele };
                // Climbs one level of superior places per pass. Example: start 100, superiors
                // [200], and 200 has the attribute value, which gives "[id=200]" and stops. The
                // loop also ends when a level has no superiors left.
                do
                {
                    foreach (int idmister in Array_hledani)
                    {
                        NajdiNadrizenaMista.Get(idmister, ke_dni, ref Array_nadr);
                        foreach (int adr in Array_nadr)
                        {
                            bool ob = misto_buduci_autority.Contains(adr);

                            if ((ob && !isInverze) || (!ob && isInverze))
                            {
                                nalezeno = true;
                                mark_vd_atr += "[id=" + adr.ToString() + "]";
                                break;
                            }
                        }

                    }
                    Array_hledani = Array_nadr;
                } while (Array_nadr.Count > 0 && !nalezeno);
            }
            else
            {
                //Zjistí se hodnoty Autorit nejdříve z pracovišt nadřízených organizačních jednotek a pokud je nějaké stejné jako má i vydavatel dokument se vrací - zabraňuje se tak prosazování na druhé datové schránce
                List<StrPracPom> misto_me = PracMista.GetPomeryPodleAtributu(ke_dni, id_atributu, new string[] { hodnota_atributu });
                StrukturaOrganizace strukturaOrganizace = new StrukturaOrganizace();
                List<int> nadrizene_id_naThirOs = new List<int>();
                List<OSC_POMER> prime_nadrizene = new List<OSC_POMER>();
                List<OSC_POMER> hledaniHledaniNadrizenych = new List<OSC_POMER> {ocp_vydavatel};
                do
                {
                    foreach (OSC_POMER opom in hledaniHledaniNadrizenych)
                    {
                        if (nalezeno)
                            break;
                        // With aid_mista set, NajdiPrimeNadrizene is not called here, so
                        // prime_nadrizene and the superior ids keep their starting empty values.
                        if (aid_mista <= 0)
                            prime_nadrizene = strukturaOrganizace.NajdiPrimeNadrizene(opom, id_os, ke_dni, out nadrizene_id_naThirOs, false, true, true);
                        List<int> KvolicovaniByloOdstraneno = new List<int>();
                        if (prime_nadrizene.Count > 0)
                        {
                            foreach (OSC_POMER nadr in prime_nadrizene)
                            {

                                bool ob = false;
                                int ali = 0;
                                // Looks for the superior among the relations that carry the
                                // attribute. On a match, that relation's place id is kept for the
                                // "[id=…]" token.
                                foreach (StrPracPom nadrm in misto_me)
                                {
                                    decimal nadr_oc = nadrm.OsCislo;
                                    KvolicovaniByloOdstraneno.Add(nadrm.IdPracmista);
                                    if (nadr.Os_cislo == nadr_oc)
                                    {
                                        ob = true;
                                        ali = nadrm.IdPracmista;
                                        break;
                                    }
                                }

                                if (ob && !isInverze)
                                {
                                    nalezeno = true;
                                    mark_vd_atr += "[id=" + ali.ToString() + "]";
                                }
                                else if (!ob & isInverze)
                                {
                                    int nadr_pm = Prac_pom.Get_id_mista_den(nadr.Os_cislo, nadr.Cislo_pom.Value, ke_dni);
                                    if (nadr_pm > 0)
                                    {
                                        nalezeno = true;
                                        mark_vd_atr += "[id=" + nadr_pm.ToString() + "]";
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Used when a person has no direct superiors as persons. Superior
                            // place ids are checked against the places that carry the attribute,
                            // with the same rule for the inverse case.
                            foreach (int adr in nadrizene_id_naThirOs)
                            {
                                bool ob = misto_buduci_autority.Contains(adr);

                                if ((ob && !isInverze) || ((!ob) && isInverze))
                                {
                                    if (KvolicovaniByloOdstraneno.Contains(adr) == false)
                                    {
                                        nalezeno = true;
                                        mark_vd_atr += "[id=" + adr.ToString() + "]";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The superiors found become the persons of the next pass. When there were
                    // none, the do-while ends.
                    hledaniHledaniNadrizenych = prime_nadrizene;
                } while (prime_nadrizene.Count > 0 && !nalezeno);
            }
            return mark_vd_atr;
        }

        #region Indexos
        /// <summary>
        /// A linear search that returns the first index at or after startIndex with an equal
        /// OsCislo, or -1.
        /// </summary>
        public static int AdrListIndexOf(ref List<Adresat> list, int startIndex, decimal os_cislo)
        {
            for (int i = startIndex; i < list.Count; i++)
            {
                if (list[i].OsCislo == os_cislo)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Like the overload above, but the place id must match as well.
        /// </summary>
        public static int AdrListIndexOf(ref List<Adresat> list, int startIndex, decimal os_cislo, int id_pracmista)
        {
            for (int i = startIndex; i < list.Count; i++)
            {
                if (list[i].OsCislo == os_cislo && list[i].id_pracmista == id_pracmista)
                    return i;
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Metoda přidá OSC_POMER do listu, pokud se tam ještě nenachazi.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="id_pracmista"></param>
        /// <param name="priznak"></param>
        public static void AdrListAdd(ref List<Adresat> list, OSC_POMER os_cislo, Str_zastup? zastup = null, string priznak = "", int id_pracmista = 0, string jmeno = null, bool oznam = true)
        {
            Adresat adr = new Adresat();
            adr.OsCislo = os_cislo.Os_cislo;
            adr.Jmeno = jmeno;
            adr.Oznam = oznam;
            adr.Priznak = priznak;
            adr.id_pracmista = os_cislo.IdPracmista == null ? 0 : os_cislo.IdPracmista.Value;
            if (id_pracmista > 0 && adr.id_pracmista == 0)
                adr.id_pracmista = id_pracmista;
            adr.zastup = zastup;
            AdrListAdd(ref list, adr);
        }

        /// <summary>
        /// Metoda přidá adresáta do listu, pokud se tam ještě nenachazi.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="a"></param>
        public static void AdrListAdd(ref List<Adresat> list, Adresat a)
        {
            // Entries with OsCislo 0 (rights markers, "mail" entries) are always appended, so they
            // can repeat. Other entries are unique by OsCislo. A duplicate replaces the stored
            // entry only when it has Oznam true and the stored one has Oznam false. Example:
            // stored 7 with ZPM and Oznam false, new 7 with "" and Oznam true, leaves 7 with ""
            // and Oznam true.
            if (a.OsCislo == Decimal.Zero)
                list.Add(a);
            else
            {
                int index = AdrListIndexOf(ref list, 0, a.OsCislo);
                if (index < 0)
                    list.Add(a);
                else
                {
                    if (a.Oznam && !list[index].Oznam)
                        list[index] = a;
                }
            }
        }

        /// <summary>
        /// Vrací:
        /// - list adresátů z čísla pořadí adr_znastaveni
        /// - list adresátů upravených v průběhu workfl.
        /// - list adresátů pro oznamovaci_oc
        /// </summary>
        /// <param name="oznam_vcetne_vypnutych">Do výsledku zahrnout i oznámení s nastaveným priznakem "3" (oznam="3")</param>
        public static void GetAdresatiAndOznam(int? id_poz, AdresatZdrojVolani zdroj_volani, OSC_POMER vydavatel, int? id_os, string adrZnastaveni, string adrUpraveny, string oznam, out List<Adresat> adresati, out List<Adresat> oznameni, ref string debug, bool oznam_vcetne_vypnutych = false, DateTime? referencni_datum = null)
        {
            // All three strings are resolved with deputies and MES entries kept. The block below
            // runs only when all three strings are non-empty: it adjusts oznameni after a step's
            // addressees have been changed away from the configured ones.
            List<Adresat> adresati_puvodni = GetAdresati(id_poz, zdroj_volani, adrZnastaveni, vydavatel, id_os, true, true, false, referencni_datum);
            adresati = GetAdresati(id_poz, zdroj_volani, adrUpraveny, vydavatel, id_os, true, true, false, referencni_datum);
            oznameni = GetAdresati(id_poz, zdroj_volani, oznam, vydavatel, id_os, true, true, false, referencni_datum);
            //Pokud byla úloha předána dál regenerujeme list pro oznamovaci_oc znovu s adr_upraveny
            if ((!string.IsNullOrEmpty(oznam)) && (!string.IsNullOrEmpty(adrZnastaveni)) && (!string.IsNullOrEmpty(adrUpraveny)))
            {
                bool change = false;
                bool isInOznam = false;
                // Entries are compared by OsCislo and Jmeno. An original addressee missing from
                // the current list sets change and is removed from oznameni. If any original
                // addressee is in oznameni, isInOznam is set.
                foreach (Adresat puvodniAdresat in adresati_puvodni)
                {
                    int ind = adresati.FindIndex(o => o.OsCislo == puvodniAdresat.OsCislo && o.Jmeno == puvodniAdresat.Jmeno);
                    if (ind < 0)
                        change = true;
                    int ind_oz = oznameni.FindIndex(o => o.OsCislo == puvodniAdresat.OsCislo && o.Jmeno == puvodniAdresat.Jmeno);
                    if (ind_oz >= 0)
                        isInOznam = true;
                    if (ind < 0)
                        if (ind_oz >= 0)
                        {
                            debug += "[Změna adresáta: odebírám z oznámení os.č. " + puvodniAdresat.OsCislo.ToString() + "]";
                            oznameni.RemoveAt(ind_oz);
                        }

                }
                // If nothing was removed, change is still set when a current addressee was not
                // among the originals.
                if (!change)
                    foreach (Adresat adr in adresati)
                        if (adresati_puvodni.FindIndex(o => o.OsCislo == adr.OsCislo && o.Jmeno == adr.Jmeno) < 0)
                        {
                            change = true;
                            break;
                        }
                if (!isInOznam)
                {
                    // Checks whether the notification string literally contains a configured
                    // token. Example: "[vd][id=5]" becomes "[vd];[id=5]". If oznam contains
                    // "[id=5]", isInOznam is set. "[!vyd]" and "[pvyd]" are compared as "[vd]".
                    adrZnastaveni = adrZnastaveni.Replace("[!vyd]", "[vd]").Replace("[pvyd]", "[vd]").Replace("][", "];[");
                    foreach (string auto_znast in adrZnastaveni.Split(new char[] { ';' }))
                    {
                        if (oznam.Contains(auto_znast))
                        {
                            isInOznam = true;
                            break;
                        }
                    }
                }
                // Both must hold. Every current addressee not yet in oznameni, compared by Jmeno
                // and OsCislo, is then added.
                if (change & isInOznam)
                {
                    foreach (Adresat a in adresati)
                    {
                        if (!oznameni.Exists(o => o.Jmeno == a.Jmeno && o.OsCislo == a.OsCislo))
                        {
                            debug += " [přidávám do oznámení os.č. " + a.OsCislo.ToString() + "]";
                            oznameni.Add(a);
                        }
                    }
                }
            }
            // By default only entries with Oznam true remain, which drops the rights markers.
            // Otherwise entries are kept if they have a positive OsCislo or are "MAIL" entries.
            if (!oznam_vcetne_vypnutych)
            {
                oznameni = oznameni.FindAll(o => o.Oznam);
            }
            else
                oznameni = oznameni.FindAll(o => o.OsCislo > decimal.Zero || string.Equals(o.Priznak, "MAIL"));
        }

        /// <summary>
        /// Metoda vrátí list os. čísel pomocí zjištění adresátů daného požadavku ID.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
        public static List<decimal> GetOsCislaAdresatu(int id_poz)
        {
            // Only the current process adresat string is resolved, because the configured and
            // notification strings are passed empty. The regeneration block is therefore skipped.
            Str_pozadavek pozadavek = Pozadavek.NaplnStrukturyPozadavku(id_poz);
            string debug = "";
            List<Adresat> adresatVydavatelova, oznamenyVydavatelove;
            string oznam = "", adr = "";
            try
            {
                // Zjištění adresátů a jejich následného mapování (metody níže)
                GetAdresatiAndOznam(id_poz, AdresatZdrojVolani.Nespecifikovano, new OSC_POMER { Os_cislo = pozadavek.Hlavicka.os_cislo, Cislo_pom = pozadavek.Hlavicka.cislo_pom },
                    pozadavek.Hlavicka.id_os, adr, pozadavek.ProcesStav.adresat, oznam, out adresatVydavatelova, out oznamenyVydavatelove, ref debug);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + ". Více informací: " + debug);
            }
            // Every holder of each place that appears in the result is added, for today's date,
            // together with each addressee's own non-zero number. Distinct removes repeats, for
            // example a holder who is also listed by number.
            List<StrPracPom> adresat_pracove_pom = Prac_pom.GetPomeryPodleMista(adresatVydavatelova?.FindAll(o => o.id_pracmista != 0).Select(o => o.id_pracmista).ToList(), DateTime.Now.Date, false);
            List<decimal> adresat_osc = adresat_pracove_pom?.Select(o => o.OsCislo).ToList();

            adresat_osc.AddRange(adresatVydavatelova.FindAll(o => o.OsCislo != Decimal.Zero).Select(o => o.OsCislo));
            return adresat_osc.Distinct().ToList();
        }

        // Volání metody GetAdresatiAndOznam přes jeden parametr - stejné chování; v případě změny chování je potřeba opravit výše uvedenou
        public static List<decimal> GetOsCislaOznamitelu(int id_poz)
        {
            // Resolves only ProcesStav.oznam, as the notification list, with the default filter
            // that keeps only Oznam true. The place holders and numbers are then combined as in
            // GetOsCislaAdresatu.
            Str_pozadavek pozadavek = Pozadavek.NaplnStrukturyPozadavku(id_poz);
            string debug = "";
            List<Adresat> adresatVydavatelova, oznamenyVydavatelove;
            string oznam = "", adr = "";
            // Zjištění adresátů a jejich následného mapování (metody níže)
            GetAdresatiAndOznam(id_poz, AdresatZdrojVolani.Nespecifikovano, new OSC_POMER { Os_cislo = pozadavek.Hlavicka.os_cislo, Cislo_pom = pozadavek.Hlavicka.cislo_pom },
                pozadavek.Hlavicka.id_os, adr, oznam, pozadavek.ProcesStav.oznam, out adresatVydavatelova, out oznamenyVydavatelove, ref debug);
            List<StrPracPom> oznam_pracove_pom = Prac_pom.GetPomeryPodleMista(oznamenyVydavatelove?.FindAll(o => o.id_pracmista != 0).Select(o => o.id_pracmista).ToList(), DateTime.Now.Date, false);
            List<decimal> oznam_osc = oznam_pracove_pom?.Select(o => o.OsCislo).ToList();
            oznam_osc.AddRange(oznamenyVydavatelove.FindAll(o => o.OsCislo != Decimal.Zero).Select(o => o.OsCislo));
            return oznam_osc.Distinct().ToList();
        }
    }
}
