using System;
using System.Data.Common;
using System.Linq;

using System.Web.UI.WebControls;
using System.Collections.Generic;
using AlriDor.Funkce;
using AlriDor.Obecne;
using Telerik.Web.UI;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Bázová třída reprezentující ascx, slouží k editaci daného typu požadavku.
    /// </summary>
    [Author("XY", "25.6.2009")]
    public abstract class UserControlPozadavek : System.Web.UI.UserControl
    {
        /// <summary>
        /// reference na masterrównéý WF použí se v případě iter
        /// </summary>
        private WorkflowMaster _wf;
        protected const string css_mazani = "zmena_mazani";
        protected const string css_zmena = "zmena";
        /// <summary>
        /// Rožsšířená implentace WF reprezentující aktuální hodnoty a nastavení.
        /// </summary>
        public WorkflowMaster WF
        {
            get
            {
                // The workflow is built lazily from PozId and Typ at first access. Changing PozId
                // or TypSpecific afterwards does not rebuild it unless WF is assigned again.
                if (_wf == null)
                {
                    //pokud aktuální požadavek v sobě nemá WF nebo jeho stav je používají se stavy defaultnich nastavení pro daný typ požadavku                    
                    _wf = new WorkflowMaster(PozId, Typ);
                }
                return _wf;
            }
            set { _wf = value; }
        }

        /// <summary>
        /// Název typu pžadavku na základě názvu aktuální třídy, v případě potřeby je možné překrýt v této třídě v dédících třídách.
        /// </summary>       
        public virtual string Typ
        {
            get
            {
                string pom = GetType().Name;
                // The type name is the class name after "zadosto" (7 characters) with "_ascx"
                // removed. For example, "pozadavky_zadostodovolena_ascx" gives "dovolena". If
                // "zadosto" is missing, IndexOf returns -1 and the first six characters are cut.
                // This runs even when TypSpecific is set, so class names shorter than six
                // characters throw here.
                pom = pom.Substring(pom.IndexOf("zadosto") + 7).Replace("_ascx", "");
                // A non-empty TypSpecific always wins over the name derived from the class.
                if (!string.IsNullOrEmpty(TypSpecific))
                {
                    return TypSpecific;
                }
                return pom;
            }
        }


        /// <summary>
        /// V případě pot5eby nastavit při setovacím požadavku TypSpecific. V takovém případě se nastavený typ používá místo Typu.
        /// </summary>
        public virtual string TypSpecific
        {
            get
            {
                if (ViewState["TypSpecific"] != null)
                {
                    return Convert.ToString(ViewState["TypSpecific"]);
                }
                return null;
            }
            set { ViewState["TypSpecific"] = value; }
        }

        #region Eventy


        /// <summary>
        /// Událost po vložení požadavku
        /// </summary>
        public event EventHandler ItemInserted;

        /// <summary>
        /// Událost po vložení požadavku
        /// </summary>
        protected virtual void OnItemInserted(EventArgs e)
        {
            if (ItemInserted != null)
            {
                ItemInserted(this, e);
            }
        }

        /// <summary>
        /// Událost po editaci požadavku
        /// </summary>
        public event EventHandler ItemUpdated;

        /// <summary>
        /// Událost po editaci požadavku
        /// </summary>
        protected virtual void OnItemUpdated(EventArgs e)
        {
            if (ItemUpdated != null)
            {
                ItemUpdated(this, e);
            }
        }

        /// <summary>
        /// Událost po odchodu požadavku > můžeš opustit požadavek bez uložení.
        /// </summary>
        public event EventHandler ItemExit;

        /// <summary>
        /// Událost po odchodu požadavku > můžeš opustit požadavek bez uložení.
        /// Událost izoluje pouze zastorní změny mimo rámcem aktuálního požadvku  např smazání zatowrního požadavku.
        /// </summary>
        protected virtual void OnItemExit(EventArgs e)
        {
            if (ItemExit != null)
            {
                ItemExit(this, e);
            }
        }

        /// <summary>
        /// Hlásí zrušení zpracovávání požadavku (tj. to co Exit + vrácení změn co jsou v požadavku)
        /// Událost izoluje pouze zastorní změny mimo rámcem aktuálního požadvku  např smazání zatowrního požadavku.
        /// </summary>
        public event EventHandler ItemCancel;

        /// <summary>
        /// Hlásí zrušení zpracovávání požadavku (tj. to co Exit + vrácení změn co jsou v požadavku)
        /// Událost izoluje pouze zastorní změny mimo rámcem aktuálního požadvku  např smazání zatowrního požadavku.
        /// </summary>
        protected virtual void OnItemCancel(EventArgs e)
        {
            if (ItemCancel != null)
            {
                ItemCancel(this, e);
            }
        }

        /// <summary>
        /// Hlásí načtení dat
        /// </summary>
        public event EventHandler ItemRetrieved;

        /// <summary>
        /// Hlásí načtení dat
        /// </summary>
        protected virtual void OnItemRetrieved(EventArgs e)
        {
            if (ItemRetrieved != null)
            {
                ItemRetrieved(this, e);
            }
        }
        /// <summary>
        /// Hlásí stisknutí tlačítka uvnitř aktuálního požadavku
        /// </summary>
        public event EventHandler ButtonClicked;

        /// <summary>
        /// Hlásí stisknutí tlačítka uvnitř aktuálního požadavku
        /// </summary>
        protected virtual void OnButtonClicked(object sender, EventArgs e)
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(sender, e);
            }
        }

        #endregion

        public abstract void ChangeMode(FormViewMode mode);


        public abstract void CommandRouter(object sender, CommandEventArgs e, ref bool pagIsValid);

        /// <summary>
        /// Reprezentuje číselné ID aktuálního požadavku
        /// </summary>
        public virtual int PozId
        {
            get
            {
                if (ViewState["Id"] != null)
                {
                    return Convert.ToInt32(ViewState["Id"]);
                }
                return 0;
            }
            set
            {
                ViewState["Id"] = value;
            }
        }

        /// <summary>
        /// OS číslo pracovníka který je reprezentován výdavatelem požadavku. Při otevření nového požadavku je toto nastaveno na OS číslo přihlášeného uživatele.
        /// </summary>
        [WFProperty]
        public decimal Vydavatel
        {
            get
            {
                decimal pom = 0;
                if (ViewState["UCP_Vydavatel"] == null)
                {
                    // A new request (PozId 0) takes its issuer from the new-request rule. A stored
                    // request takes os_cislo from its header. The result is cached in ViewState so
                    // postbacks skip the lookup.
                    if (PozId == 0)
                    {
                        pom = PozadavekZpracovaniAbstract.VydavatelProNovyPoz();
                    }
                    else
                    {
                        workfl_hl wfNacteni = new workfl_hl();
                        pom = wfNacteni.NaplnStrukturu(PozId).os_cislo;

                    }

                    ViewState["UCP_Vydavatel"] = pom;
                    return pom;
                }
                else
                {
                    return Convert.ToDecimal(ViewState["UCP_Vydavatel"]);
                }
            }
            set
            {

                ViewState["UCP_Vydavatel"] = value;
            }
        }

        public Int16? VydavatelCisloPom
        {
            get
            {
                Int16? pom = null;
                if (ViewState["UCP_VydCisPom"] == null)
                {
                    if (Vydavatel > 0)
                    {
                        // The reference date is computed up front but only used when the contract
                        // number has to be worked out.
                        DateTime refDatum = ReferencniDatumProcesu();
                        //pokud se jedná o nový požadavek, bere se vždy aktuální pracovní poměr
                        if (PozId == 0)
                        {
                            pom = AlriDor.Funkce.Prac_pom.Platny_Pomer(Vydavatel, refDatum);


                            // For a new request a visible contract drop-down overrides the
                            // computed contract. Its value is returned without caching, so every
                            // read follows the current selection.
                            dynamic ddl = WebControlHelperProxy.FindControl(this, "ddl_pomery");

                            if (ddl != null && ddl.Visible)
                            {
                                string typDdl = ddl.GetType().Name;
                                if (typDdl == "DropDownList" || typDdl == "RadDropDownList" || typDdl == "TRadDropDownList")
                                {
                                    //HACK: kvuli chybě v noveepg, kde VydavatelCisloPom je vázáno vstupní hodnotu datovým objektem (při vytvoření nového nemá požadavek WorkflowStatus)
                                    string val = ddl.SelectedValue;
                                    // An empty selection returns the computed contract, also
                                    // uncached. A non-numeric value makes Int16.Parse throw.
                                    if (String.IsNullOrEmpty(val))
                                    {
                                        return pom;
                                    }
                                    else
                                    {
                                        return Int16.Parse(val);
                                    }
                                }
                            }
                            // The value is cached only when no visible drop-down of a known type
                            // is found.
                            ViewState["UCP_VydCisPom"] = pom;
                        }
                        else
                        {
                            workfl_hl wfNacteni = new workfl_hl();
                            pom = wfNacteni.NaplnStrukturu(PozId).cislo_pom;
                            // A stored request without cislo_pom falls back to the contract valid
                            // on the reference date.
                            if (!pom.HasValue)
                            {
                                pom = AlriDor.Funkce.Prac_pom.Platny_Pomer(Vydavatel, refDatum);
                            }
                            ViewState["UCP_VydCisPom"] = pom;
                        }
                    }
                    // With no issuer (Vydavatel 0 or less) this returns null and caches nothing,
                    // so the next read tries again.
                    return pom;
                }
                else
                {
                    // Caching null clears the entry, so a cached read never sees null here.
                    return Convert.ToInt16(ViewState["UCP_VydCisPom"]);
                }
            }

            set
            {
                ViewState["UCP_VydCisPom"] = value;
            }
        }

        public virtual DateTime ReferencniDatumProcesu()
        {
            DateTime refDatum = DateTime.Today;
            dynamic instancePoz = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(Typ, PozId);
            // With the DatumOd setting, the start date from the form or the stored request is
            // used. The 1900-01-01 value means no date was found and is replaced by today. Other
            // settings delegate to the request type's own rule.
            if (instancePoz.ReferencniDatumSetting == ReferencniDatumProcesuSettingEnum.DatumOd)
            {
                refDatum = DatumOd;
                if (refDatum == new DateTime(1900, 1, 1))
                    refDatum = DateTime.Today;
            }
            else
            {
                refDatum = instancePoz.ReferencniDatumProcesu();
            }
            return refDatum;
        }

        /// <summary>
        /// Testuje zda osoba, která je vydavatelem pož=>adavku je aktuálně shopassistent.
        /// Jedná se o interní pojem směny, který se nepoužívá všude, v takovém případě metoda vraci false.
        /// </summary>
        [WFProperty]
        public bool IsShopAssistent
        {
            get
            {
                // Without an issuer or a contract the result is always false.
                if (Vydavatel > 0)
                {
                    if (VydavatelCisloPom != null)
                    {
                        // Reads workplace attribute 1020 of the issuer's place on today's date,
                        // not the request date.
                        string smenaStr = AlriDor.PracovniMista.PracMisto.AtributPM(AlriDor.Funkce.Prac_pom.Get_id_mista_den(Vydavatel, (short)VydavatelCisloPom, DateTime.Now.Date), 1020, DateTime.Now.Date);
                        // A blank attribute is treated as "n", so the Substring below always has
                        // at least one character.
                        if (String.IsNullOrWhiteSpace(smenaStr))
                        {
                            smenaStr = "n";
                        }
                        smenaStr = smenaStr.Trim().ToLower();
                        // Only the first character counts, compared case-insensitively with "a".
                        return smenaStr.Substring(0, 1) == "a";
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Vrací zadaný atribut pracovního místa vydavatele požadavku 
        /// </summary>
        /// <param name="cis_vlast">Číslo vlastnosti pracovního místa vydavatele požadavku</param>
        [WFProperty]
        public string VlastnostPM(int cis_vlast)
        {
            return AlriDor.PracovniMista.PracMisto.AtributPM(IdMistaVydavatele, cis_vlast, DateTime.Today);
        }

        /// <summary>
        /// Vrací zadaný atribut aktuálně přihlášeného uživatele
        /// </summary>
        /// <param name="cis_vlast">Číslo vlastnosti pracovního místa vydavatele požadavku</param>
        [WFProperty]
        public string VlastnostPMRes(int cis_vlast)
        {
            // Uses the contract valid today for the logged-in or represented user, not for the
            // issuer.
            Int16 cisloPomRes = AlriDor.Funkce.Prac_pom.Platny_Pomer(Globals.OsCisloAktUserNeboZastupovany, DateTime.Today);
            return AlriDor.PracovniMista.PracMisto.AtributPM(AlriDor.Funkce.Prac_pom.Get_id_mista_den(Globals.OsCisloAktUserNeboZastupovany, cisloPomRes, DateTime.Today), cis_vlast, DateTime.Today);
        }

        /// <summary>
        /// Kmenové stření v rámci pracovního poměru vydavatele požadavku.
        /// </summary>
        [WFProperty]
        public string KmenStr
        {
            get { return AlriDor.Funkce.Pracovnik.KmenStr(Vydavatel); }
        }

        /// <summary>
        /// Kmenové divize v rámci pracovního poměru vydavatele požadavku.
        /// </summary>
        [WFProperty]
        public int KmenDiv
        {
            get
            {
                 // A missing division maps to 0.
                 int? divize = AlriDor.Ciselniky.CisStredisko.CisDivize(AlriDor.Funkce.Pracovnik.KmenStr(Vydavatel)) ;
                return divize ?? 0;
            }

        }

        /// <summary>
        /// Skupina SAP kmenového střediska (typicky skup_strS). Bere se primárně skupina uvedená v čkiselníku středisek za SAPem, pokud není vyplněna, čerpá se ze struktury.
        /// </summary>
        [WFProperty]
        public int KmenSkupStr
        {
            get
            {
                // A missing group maps to 0.
                int? pom = AlriDor.Ciselniky.CisStredisko.Get_skup_stred(AlriDor.Funkce.Pracovnik.KmenStr(Vydavatel));
                return pom ?? 0;
            }

           
        }

        /// <summary>
        /// Vrací provozovnu vycházející ze struktury vydavatele požadavku
        /// </summary>
        [WFProperty]
        public short VyplMisto
        {
            get
            {
                object val = AlriDor.Funkce.Pracovnik.GetPolozka(Vydavatel, "vypl_str");
                // The cast is an unboxing, so it works only when GetPolozka returns a boxed Int16.
                // Any other boxed numeric type throws InvalidCastException.
                if (val != null)
                    return (short)val;
                return 0;
            }
        }

        /// <summary>
        /// Vrací skupinu vydavatele požadavku
        /// </summary>
        [WFProperty]
        public virtual string SkupPrac
        {
            get
            {
                string skup = string.Empty;
                // When VydavatelCisloPom is null the lifted comparison is false, and the result is
                // an empty string.
                if (VydavatelCisloPom > -1)
                {
                    skup = AlriDor.Funkce.Prac_pom.Get_skupina_pracujicich(Vydavatel, (Int16)VydavatelCisloPom, DateTime.Now.Date);
                }
                return skup;
            }

        }

        /// <summary>
        /// Vrací ID podniku, pro kterého je daný vydavatel požadavku zaměstnán
        /// </summary>
        [WFProperty]
        public int IdPodniku
        {
            get
            {
                return AlriDor.Funkce.Pracovnik.IdPodniku(Vydavatel);
            }
        }


        /// <summary>
        /// Vrací od kdy je daný požadavek požadán (textbox v gridview editačním systému). Pokud není editační systém v grifviewu zastoupen, vrací hodnotu požadavku.
        /// </summary>
        [WFProperty]
        public virtual DateTime DatumOd
        {
            get
            {
                // The Edit picker is preferred over the Insert picker. Only Telerik date pickers
                // are recognised, by type name. A picker with no selected date falls through to
                // the stored value.
                dynamic pom = WebControlHelperProxy.FindControl(this, "TextBoxOdEdit");
                if (pom == null)
                {
                    pom = WebControlHelperProxy.FindControl(this, "TextBoxOdInsert");
                }
                if (pom != null)
                {
                    string typPom = pom.GetType().Name;
                    if (typPom == "TRadDatePicker" || typPom == "RadDatePicker" || typPom == "RadDateTimePicker")
                    {
                        DateTime? popom = pom.SelectedDate;
                        if (popom != null)
                            return (DateTime)popom;
                    }
                }
                // The stored date is read only for an existing request.
                if (PozId > 0)
                {
                    workfl_body wfNacteni = new workfl_body();
                    Str_workfl_body vstup = wfNacteni.NaplnStrukturu(PozId);
                    if (vstup.datum_od != null)
                    {
                        return (DateTime)vstup.datum_od;
                    }
                }

                // 1900-01-01 is returned when neither the form nor the stored request gives a
                // date, and callers test for it.
                return new DateTime(1900, 1, 1);
            }


        }

        /// <summary>
        /// Vrací do kdy je daný požadavek požadán (textbox v gridview editačním systému). Pokud není editační systém v grifviewu zastoupen, vrací hodnotu požadavku.
        /// </summary>
        [WFProperty]
        public virtual DateTime DatumDo
        {
            get
            {
                // Same lookup order as DatumOd: Edit picker, Insert picker, stored datum_do, then
                // 1900-01-01.
                dynamic pom = WebControlHelperProxy.FindControl(this, "TextBoxDoEdit");
                if (pom == null)
                {
                    pom = WebControlHelperProxy.FindControl(this, "TextBoxDoInsert");
                }
                if (pom != null)
                {
                    string typPom = pom.GetType().Name;
                    if (typPom == "TRadDatePicker" || typPom == "RadDatePicker" || typPom == "RadDateTimePicker")
                    {
                        DateTime? popom = pom.SelectedDate;
                        if (popom != null)
                            return (DateTime)popom;
                    }
                }

                if (PozId > 0)
                {
                    workfl_body wfNacteni = new workfl_body();
                    Str_workfl_body vstup = wfNacteni.NaplnStrukturu(PozId);
                    if (vstup.datum_do != null)
                    {
                        return (DateTime)vstup.datum_do;
                    }
                }

                return new DateTime(1900, 1, 1);
            }
        }

        /// <summary>
        /// Vrací datum, do kdy je požádáno o nápravu. (textbox v gridview editačním systému). V případě pokud daný stav nepoužívá gridview editační systém vrací hodnotu požadavku.
        /// </summary>
        [WFProperty]
        public DateTime VyriditDo
        {
            get
            {
                dynamic pom = WebControlHelperProxy.FindControl(this, "TextBoxDatVyrizeniEdit");
                if (pom == null)
                {
                    pom = WebControlHelperProxy.FindControl(this, "TextBoxDatVyrizeniInsert");
                }
                if (pom != null)
                {
                    string typPom = pom.GetType().Name;
                    if (typPom == "TRadDatePicker" || typPom == "RadDatePicker" || typPom == "RadDateTimePicker")
                    {
                        DateTime? popom = pom.SelectedDate;
                        if (popom != null)
                            return (DateTime)popom;
                    }
                }

                // Unlike DatumOd and DatumDo, the stored vyridit_do is returned as is, without a
                // null check.
                if (PozId > 0)
                {
                    var pozadavek = new workfl_body();
                    return pozadavek.NaplnStrukturu(PozId).vyridit_do;
                }
                return new DateTime(1900, 1, 1);
            }
        }


        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost1
        {
            get
            {
                // Each of the five properties asks for the request's workflow property with the
                // matching index 1 to 5.
                return PozadavekZpracovaniAbstract.VlastnostPodleParamWFVlastnost_funkce(PozId, 1);
            }
        }


        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost2
        {
            get
            {
                return PozadavekZpracovaniAbstract.VlastnostPodleParamWFVlastnost_funkce(PozId, 2);
            }
        }

        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost3
        {
            get
            {
                return PozadavekZpracovaniAbstract.VlastnostPodleParamWFVlastnost_funkce(PozId, 3);
            }
        }

        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost4
        {
            get
            {
                return PozadavekZpracovaniAbstract.VlastnostPodleParamWFVlastnost_funkce(PozId, 4);
            }
        }

        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost5
        {
            get
            {
                return PozadavekZpracovaniAbstract.VlastnostPodleParamWFVlastnost_funkce(PozId, 5);
            }
        }
        [WFProperty]
        public int IdMistaVydavatele
        {
            get
            {


                // Without a contract number the place id is 0.
                if (VydavatelCisloPom != null)
                {
                    //Jedná se o prac. poměr na daný den, proto se používá aktuální, pokud by se požadavek zpracovával za minulého pracovního poměru a
                    //pracovní místo na den požadavku se liší od toho aktuálního, zobrazí se nesprávný vedoucí.
                    return AlriDor.Funkce.Prac_pom.Get_id_mista_den(Vydavatel, (short)VydavatelCisloPom, DateTime.Now.Date);
                }
                return 0;
            }

        }

        /// <summary>
        /// Notifikuje nadřízený požadavek o změně stavu, pokud nadřízený požadavek existuje.
        /// Agrument stav: stav, který je předán nadřízenému požadavku.
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelPodriz]
        public virtual void ZmenStavNadrizenemu(string stav)
        {         
                // Reads the header only to find the parent. A request without a parent does
                // nothing.
                workfl_hl wfNacteni = new workfl_hl();
                var pozadavek = wfNacteni.NaplnStrukturu(PozId);
                int? idNadriz= pozadavek.id_nadriz;
            //pokud existuje nadřízní požadavek podle obecného pravidla notifikuje se
            if (idNadriz != null)
                {
                //PP nezakládá záznam do workflow_zmeny, protože jím je touto akcí parferm oběhu nadřízeného požadavku. 
                //Pravidlo je zakládat workflow_zmeny, pokud někdo membe pořadavek nebo je to akce uživatele, jinak ne
                PozadavekZpracovaniAbstract.NotifyNadrizeneho((int)idNadriz, stav);
            }
        }

        #region Pomocné pro nadřízený požadavek

        /// <summary>
        /// Vrací true/false podle stavu požadavku, na základě kterého je spuštěna akce na požadavku.
        /// Kontroluje zda požadavek kde se nachází stejný stav jako je aktuálně prováděný na nadřízeném požadavku.
        /// Agrument stav: kontrolovaný stav. Žadavek typicky musí být NADRIZENÝ. 
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual bool PPStavy(string stav)
        {
            // A request without children is rejected, so this check only fits parent requests.
            List<Tuple<int, string, string>> seznam = PozadavekZpracovaniAbstract.GetPodrizenePozadavkyAktualniStavy(PozId);
            if (seznam.Count() == 0)
            {
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            }
            else
            {
                // True when at least one child's current state (Item2) differs from the given
                // state. It is false only when every child is in that state.
                return seznam.Where(aa => aa.Item2 != stav).Count() > 0;
            }
        }

        /// <summary>
        /// Vrací true/false podle stavu uzavřenosti všech podřízených. Pokud je úplně odřízený, vrací true.
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual bool PPUzavrenyOK()
        {
            List<Tuple<int, string, string>> seznam = PozadavekZpracovaniAbstract.GetPodrizenePozadavkyAktualniStavy(PozId);
            // True when every child has Item3 equal to "o". An empty list gives 0 == 0, so a
            // request with no children also returns true.
            return seznam.Count() == seznam.Where(aa => aa.Item3 == "o").Count();
        }

        /// <summary>
        /// Vrací true/false podle stavu všech podřízených požadavků. Prošel některý z podřízených nebo prošlo je požadovaným stavem.
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual bool PPProsliStavem(string stav)
        {
            List<Tuple<int, bool>> seznam = PozadavekZpracovaniAbstract.PPProsliStavem(PozId, stav);
            // An empty result means the request is not a parent and throws.
            if (seznam.Count() == 0)
            {
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            }
            else
            {
                // Returns true only when every child reports true, so one child that has not
                // passed the state makes it false.
                if (seznam.Where(aa => !aa.Item2).Count() > 0)
                {
                    return false;
                }
                return true;
            }
        }

        [WFProperty]
        [WFPropertyAttributeParalelPodriz]
        public virtual bool NPStav(string stav)
        {
            workfl_hl wfNacteni = new workfl_hl();
            var pozadavek = wfNacteni.NaplnStrukturu(PozId);
            int? idNadriz = pozadavek.id_nadriz;

            if (idNadriz != null)
            {
                Tuple<int, string> nadrizeny = PozadavekZpracovaniAbstract.GetAktualniStavNadrizeneho((int)idNadriz);
                // True only when the parent's current state (Item2) equals the given state
                // exactly.
                if (nadrizeny.Item2 != stav)
                {
                    return false;
                }
                return true;
            }
            else
            {
                // Thrown when the request has no parent, so these checks only fit child requests.
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            }
        }

        [WFProperty]
        [WFPropertyAttributeParalelPodriz]
        public virtual bool NPProselStavem(string stav)
        {
            workfl_hl wfNacteni = new workfl_hl();
            var puvpoz = wfNacteni.NaplnStrukturu(PozId);
            int? idNadriz = puvpoz.id_nadriz;


            if (idNadriz != null)
            {
                // Returns the parent's passed-state flag (Item2) from the shared helper.
                return PozadavekZpracovaniAbstract.NadrizenyPozadavekProselStavem((int)idNadriz, stav).Item2;
            }
            else
            {
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            }
        }

        #endregion

        public virtual void Nacist()
        {
            // Clears the cached issuer and contract so the next read reloads them from the current
            // PozId. Call it after the request id changes.
            ViewState["UCP_Vydavatel"] = null;
            ViewState["UCP_VydCisPom"] = null;
        }

        public virtual void ZmenaStavu_ServerValidate(CustomValidator validator, ServerValidateEventArgs e)
        {
        }

        public virtual void InitLoad(object sender, EventArgs e)
        {
        }

        #region funkce spolecne

        /// <summary>
        /// Uživatelské sdílené funkce, které jsou součástí všech požadavků
        /// </summary>
        protected virtual void NastavStylProZmenu(GridDataItem item, object puvodni, object zmena, string itemName)
        {
            // Nothing is marked when both values are null.
            if (zmena == null && puvodni == null)
                return;

            // A value removed from a previously set field is marked as a change with css_zmena.
            if (zmena == null && puvodni != null)
            {
                ((GridEditableItem) item)[itemName].CssClass = css_zmena;
                return;
            }

            // Equals compares boxed values, so the same number in different types (int and
            // decimal) counts as a change. The class is only ever set here and never cleared.
            if (!zmena.Equals(puvodni))
            {
                ((GridEditableItem) item)[itemName].CssClass = css_zmena;
            }
        }

        #endregion
    }
}
