/*
 * Serves a monthly attendance page for one employee and the static AJAX web methods its client
 * script calls. On first load, or when opened with hidemenu=true, the page picks the month; the
 * web methods then work on that month's time entries by employee number and cislo_pom. SaveData,
 * SaveData2 and DeleteData change entries in Dch_Casy and then call GetData, so the client gets
 * the whole rebuilt month (days, sums, recapitulation, codes and overtime totals) in one response.
 * UlozPrescasy stores the overtime chosen for payout, and GetPozadavekDochazka and ZmenaStavu read
 * and advance the month's approval workflow, which also decides whether the form stays editable.
 */
using AlriDor;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace ObveRia.Dochazka
{
    public partial class d4 : TPageZam
    {
        /// <summary>
        /// Sets base-page flags before the page lifecycle runs: IdPrava is 16, and the employee
        /// list is shown and enabled.
        /// </summary>
        public d4()
        {
            IdPrava = 16;
            VisibleSeznamZam = true;
            EnableVisibleSeznamZam = true;
        }

        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            // Only the first request preselects the first day of the current month, so on
            // postbacks the picker keeps the month the user chose.
            if (!IsPostBack)
            {
                NabidkaObdobi.SelectedDate = DateTime.Now.PrvniDen();
            }
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            #region vlastni css pro schovani v mobilni appce

            // In hidemenu mode this block runs on every load, postbacks included, hiding the page
            // chrome with an injected style element.
            if (Request.Params.Get("hidemenu") == "true")
            {
                HtmlGenericControl style = new HtmlGenericControl("style");
                style.Attributes["type"] = "text/css";
                style.InnerHtml += ".panel-top { display: none; }";
                style.InnerHtml += ".panel-bottom { display: none; }";
                style.InnerHtml += ".panel-top-table { display: none; }";
                style.InnerHtml += ".profileImg { display: none; }";
                style.InnerHtml += ".resp-hide-s { display: none; }"; //schování titulku aplikace
                style.InnerHtml += ".table-zam-info { top: 0px !important; }";
                style.InnerHtml += ".master-table { top: 50px !important; }"; // when there is no title, content is 50px higher
                style.InnerHtml += ".ksprvek { box-shadow: none !important; }";

                // Page.Header is only non-null when the page's head element is a server control,
                // so adding the style relies on that markup.
                this.Page.Header.Controls.Add(style);
                DateTime dat = DateTime.Now;
                // The month comes from the session key ObdobiPrehledVykaz if it is set, otherwise
                // from today; the cast expects a DateTime stored under that key.
                if (Session["ObdobiPrehledVykaz"] != null)
                    dat = (DateTime)Session["ObdobiPrehledVykaz"];
                NabidkaObdobi.SelectedDate = dat.PrvniDen();
            }
            #endregion
        }
        #region tvorba tabulky, ulozeni dat

        /// <summary>
        /// Stores the marked flag for one day. The result echoes the day and flag, e.g. den 5 and
        /// zatrzeno true give "5|True".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string SaveOznaceni
        (
            decimal os_cislo
            , short cislo_pom
            , int rok
            , int mes
            , int den
            , bool zatrzeno
        )
        {
            try
            {
                // An impossible date such as 31 April throws here and is rethrown below wrapped in
                // a message with the flag and employee identifiers.
                DateTime datum = new DateTime(rok, mes, den);
                Dch_par_dne.SaveOznac(os_cislo, cislo_pom, datum, zatrzeno);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Při ukládání příznaku označeno {0} pro os. číslo {1} a číslo poměru {2} nastala chyba", zatrzeno, os_cislo, cislo_pom)
                    , ex);
            }
            return string.Format("{0}|{1}", den, zatrzeno);
        }

        [WebMethod(EnableSession = true)]
        public static ResultD4 SaveData
        (
            decimal os_cislo
            , short cislo_pom
            , int rok
            , int mes
            , string pruchody
        )
        {
            // Receives a JSON array of passes, inserts each as a new entry and returns the rebuilt
            // month.
            List<PruchodD4Jednotlive> pruchody_deser;
            try
            {
                pruchody_deser =
                    JsonConvert.DeserializeObject<List<PruchodD4Jednotlive>>(pruchody);
                // Passes without a time are dropped, and the rest are sorted by time, so inserts
                // run in chronological order.
                pruchody_deser = pruchody_deser.Where(aa => aa.Pruchod.HasValue).OrderBy(aa => aa.Pruchod).ToList();
                for (int i = 0; i < pruchody_deser.Count; i++)
                {
                    // The date always comes from the first (earliest) pass, so every pass in the
                    // batch gets the prac_str valid on that day.
                    DateTime datum = pruchody_deser[0].Pruchod.Value.Date;
                    string prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom, datum);
                    Dch_Casy.Str_Dch_Casy strDchCasy = new Dch_Casy.Str_Dch_Casy
                        {
                            Os_cislo = os_cislo
                            , Cislo_pom = cislo_pom
                            , Kod = pruchody_deser[i].Kod
                            , Prac_str = prac_str
                            , Cas = pruchody_deser[i].Pruchod.Value
                            , Operace = "r"
                        };

                    Dch_Casy.DbInsert(strDchCasy, true, true);
                }
            }
            catch (Exception e)
            {
                // The wrapping message includes the raw JSON that was sent, and the original
                // exception stays as the inner exception.
                throw new Exception(string.Format("Při ukládání dat {0} pro os. číslo {1} a číslo poměru {2} nastala chyba", pruchody, os_cislo, cislo_pom)
                    , e);
            }

            // ulozit_soucty is true, so GetData saves the recalculated intermediate results after
            // every change.
            return GetData(os_cislo, cislo_pom, rok, mes, true);
        }

        [WebMethod(EnableSession = true)]
        public static ResultD4 SaveData2
        (
            decimal os_cislo
            , short cislo_pom
            , int rok
            , int mes
            , int den
            , string data
        )
        {
            // Either edits one existing entry, when the JSON has "id", or inserts a start/end pair
            // for the given day.
            DateTime datum = new DateTime(rok, mes, den);
            dynamic jsonData =
                JsonConvert.DeserializeObject<dynamic>(data);
            // The work structure is looked up once for the day and used for every entry written by
            // this call.
            string prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom, datum.Date);
            #region AR 61417 -  regstrace casu vstup a vystup
            if (jsonData["id"] != null)
            {
                int? id = null;
                int? kod = null;
                id = Convert.ToInt32(jsonData["id"]);
                TimeSpan cas = new TimeSpan();
                // _upravaCasu turns the client's "H:mm" text, optionally with AM or PM, into a
                // time of day.
                if (jsonData["cas"] != null)
                    cas = _upravaCasu(jsonData["cas"].ToString());
                if (jsonData["kod"] != null)
                    kod = Convert.ToInt32(jsonData["kod"]);
                // A time of exactly 00:00 equals default(TimeSpan), so an entry at midnight, or
                // one with no code, is not updated.
                if (cas != default(TimeSpan) && kod.HasValue)
                {
                    // datum is midnight of the day, so adding the time gives the full timestamp,
                    // e.g. 3 March plus 07:45 is 3 March 07:45.
                    datum = datum.Add(cas);
                    if (id > 0 && kod.HasValue)
                    {
                        Dch_Casy.Str_Dch_Casy strDchCasy = new Dch_Casy.Str_Dch_Casy
                        {
                            Id = id.Value
                            , Os_cislo = os_cislo
                            , Cislo_pom = cislo_pom
                            , Kod = kod.Value
                            , Prac_str = prac_str
                            , Cas = datum
                            , Operace = "r"
                        };

                        Dch_Casy.DbUpdate(strDchCasy);
                    }
                }
            }
            else
            {
                // Missing or empty fields keep their defaults of 0 and 00:00, and those defaults
                // act as "not given".
                TimeSpan cas_start = new TimeSpan();
                TimeSpan cas_konec = new TimeSpan();
                int kod_start = 0;
                int kod_konec = 0;

                if (jsonData["cas_od"] != null && !string.IsNullOrEmpty(jsonData["cas_od"].ToString()))
                    cas_start = _upravaCasu(jsonData["cas_od"].ToString());
                if (jsonData["cas_do"] != null && !string.IsNullOrEmpty(jsonData["cas_do"].ToString()))
                    cas_konec = _upravaCasu(jsonData["cas_do"].ToString());
                if (jsonData["kod_start"] != null && !string.IsNullOrEmpty(jsonData["kod_start"].ToString()))
                    kod_start = Convert.ToInt32(jsonData["kod_start"]);
                if (jsonData["kod_konec"] != null && !string.IsNullOrEmpty(jsonData["kod_konec"].ToString()))
                    kod_konec = Convert.ToInt32(jsonData["kod_konec"]);

                // Start and end are inserted independently, so a request with only cas_od and
                // kod_start saves just the arrival.
                if (kod_start > 0 && cas_start != default(TimeSpan))
                {
                    Dch_Casy.Str_Dch_Casy strDchCasy = new Dch_Casy.Str_Dch_Casy
                    {
                        Os_cislo = os_cislo
                        , Cislo_pom = cislo_pom
                        , Kod = kod_start
                        , Prac_str = prac_str
                        , Cas = datum.Date.Add(cas_start)
                        , Operace = "r"
                    };

                    Dch_Casy.DbInsert(strDchCasy, true, true);
                }
                if (kod_konec > 0 && cas_konec != default(TimeSpan))
                {
                    Dch_Casy.Str_Dch_Casy strDchCasy = new Dch_Casy.Str_Dch_Casy
                    {
                        Os_cislo = os_cislo
                        , Cislo_pom = cislo_pom
                        , Kod = kod_konec
                        , Prac_str = prac_str
                        , Cas = datum.Date.Add(cas_konec)
                        , Operace = "r"
                    };

                    Dch_Casy.DbInsert(strDchCasy, true, true);
                }
            }
            #endregion

            return GetData(os_cislo, cislo_pom, rok, mes, true);
        }

        /// <summary>
        /// pokusim se provest validaci pouze urcite kody LCO-1042 a další logika td.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public static ValidaceD4 ValidaceProKod(string data)
        {
            ValidaceD4 result=new ValidaceD4();
            ValidationDataD4 vData =
                JsonConvert.DeserializeObject<ValidationDataD4>(data);
            // Validation covers the whole month containing the given day, from its first to its
            // last date.
            DateTime dev_dat_od = new DateTime(vData.rok, vData.mes, vData.cis_dne);
            DochazkaD4 dochazka = new DochazkaD4(vData.os_cislo, vData.cislo_pom, dev_dat_od.PrvniDen(), dev_dat_od.PosledniDen());
            // For this customer only, codes 521, 525 and 527 are added to the watched codes before
            // validation runs.
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                dochazka.SledovaneKody.Add(521);
                dochazka.SledovaneKody.Add(525);
                dochazka.SledovaneKody.Add(527);
            }
            result = dochazka.ValidaceSledovanychKodu(vData);
            return result;
        }

        /// <summary>
        /// Converts "H:mm", "H:mm AM" or "H:mm PM" to a TimeSpan, ignoring seconds.
        /// </summary>
        private static TimeSpan _upravaCasu(string cas)
        {
            TimeSpan result = new TimeSpan();
            int nasobek = 0;
            bool dvanactHodin = false;
            if (cas.EndsWith("AM"))
            {
                // Replace removes the marker and Trim removes the space before it, e.g. "9:05 AM"
                // becomes "9:05".
                cas = cas.Replace("AM", "").Trim();
                dvanactHodin = true;
            }
            else if (cas.EndsWith("PM"))
            {
                cas = cas.Replace("PM", "").Trim();
                nasobek = 12;
                dvanactHodin = true;
            }
            // Text without a colon has no casArr[1] and throws IndexOutOfRangeException;
            // non-numeric parts throw FormatException.
            string[] casArr = cas.Split(':');
            //první je hodiny , druhý jsou minuty - je normalizované v js-netu
            int hodiny = Convert.ToInt32(casArr[0]);
            // With AM or PM, hour 12 maps to 0 before the PM offset is added: "12:30 AM" gives
            // 00:30, "12:15 PM" gives 12:15, "1:05 PM" gives 13:05, and plain "14:20" stays 14:20.
            if (dvanactHodin && hodiny == 12)
                hodiny = 0;
            result = new TimeSpan(hodiny + nasobek, Convert.ToInt32(casArr[1]), 0);
            return result;
        }

        [WebMethod(EnableSession = true)]
        public static ResultD4 DeleteData
        (
            decimal os_cislo
            , short cislo_pom
            , int rok
            , int mes
            , string data
        )
        {
            int id = 0;
            int kod = 0;
            dynamic jsonData =
                JsonConvert.DeserializeObject<dynamic>(data);
            if (jsonData["id"] != null)
                id = Convert.ToInt32(jsonData["id"]);
            if (jsonData["kod"] != null)
                kod = Convert.ToInt32(jsonData["kod"]);
            // An entry is deleted only when both id and kod are positive; otherwise nothing
            // changes and the month is still returned.
            if (kod > 0 && id > 0)
                Dch_Casy.DbDelete(id);
            return GetData(os_cislo, cislo_pom, rok, mes, true);
        }
        #endregion
        #region tvorba tabulky
        /// <summary>
        /// nacte data v JSON pro naplneni tabulky d4
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="rok"></param>
        /// <param name="mes"></param>
        /// <param name="ulozit_soucty">pokud chci explicitně uložit součty, např. při načítání dat tabulky poprvé pro daný výkaz, tak true</param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public static ResultD4 GetData
        (
            decimal os_cislo
            , short cislo_pom
            , int rok
            , int mes
            , bool ulozit_soucty

        )
        {
            ResultD4 result = new ResultD4();
            DateTime rok_mes = new DateTime(rok, mes, 1);
            DateTime posDen_rok_mes = rok_mes.PosledniDen();
            // A negative cislo_pom means it is unknown; the valid one on the first day of the
            // month is looked up, and if that also fails the call throws.
            if (cislo_pom < 0)
                Prac_pom.Platny_Pomer_Den(os_cislo, rok_mes, out cislo_pom);
            if (cislo_pom < 0)
                throw new Exception(string.Format("Pro os. číslo {0} se nepodařilo zjistit číslo poměru", os_cislo));
            try
            {
                // The attendance object covers the calendar month, from its first to its last day.
                // The calls below run in this order before the result is read from DataPoDnech and
                // Rekapitulace.
                DochazkaD4 dochazka = new DochazkaD4(os_cislo, cislo_pom, rok_mes, posDen_rok_mes);
                dochazka.LoadParametrsZamData(true, false);
                dochazka.PrestavkyDoIntervaluProZobrazeni = true;
                dochazka.Prepare();
                dochazka.DataPoDnechFill();
                dochazka.CreateRekapitulaci();
                // Intermediate results are saved when the caller asks, or when automatic
                // worked-time generation applies and no clean report exists yet for the month.
                if (ulozit_soucty || (
                     dochazka.AutGenerovaniOdpracDobySettings.Aplikovat && !new DchCistyVykazD4(dochazka.OsCislo, dochazka.CisloPom).AnyExists(dochazka.DatOd, dochazka.DatDo)
                   )
                )
                {
                    dochazka.GetAndSaveMeziVypocty();

                }
                Console.WriteLine("po ulození");
                result.Data = dochazka.DataPoDnech.Dny;
                result.Sumy = dochazka.DataPoDnech.Sumy;
                result.Rekapitulace = dochazka.Rekapitulace;
                result.Kody = Globals.DchKody.Polozky;

                // PrescasyNabidkaKProplaceni(null) is called twice: once for the list returned and
                // once to sum its Delka into the totals.
                result.PrescasyNabidkaKProplaceni = dochazka.PrescasyNabidkaKProplaceni(null);
                result.PrescasySumy = new PrtlPrescasySumaD4Res();
                result.PrescasySumy.Delka = dochazka.PrescasyNabidkaKProplaceni(null).Sum(aa => aa.Delka);
                result.PrescasySumy.DelkaKProplaceni = dochazka.PrescasyUrceneKPropl.Sum(aa => aa.Delka);
                result.PrescasySumy.DelkaPrevedeno = dochazka.PrescasyPrevedene.Sum(aa => aa.Delka);
            }
            catch (Exception ef)
            {
                // The error is logged, and the bare throw keeps the original stack trace for the
                // caller.
                ExceptionUtility.LogProcess(ef);
                throw;
            }
            ResultD4 resultD4 = result;
            return resultD4;
        }

        [WebMethod(EnableSession = true)]
        public static ResultD4 UlozPrescasy(decimal os_cislo, short cislo_pom, int rok, int mes, List<PrtlPrescasyD4Res> pr, int? hod, int? min)
        {
            ResultD4 result=new ResultD4();
            // Null hours or minutes pass these checks, because a lifted comparison with null is
            // false.
            if (hod < 0)
                throw new ArgumentException("hod-záporná hodnota hodin, nelze pokračovat");
            if (min < 0)
                throw new ArgumentException("min-záporná hodnota minut, nelze pokračovat");
            // Saving needs at least one of hod and min to be given and a positive total Delka. If
            // both are null, && skips the sum, so pr is not touched.
            if (
                (
                hod >= 0 || min >= 0
                )
                && pr.Sum(aa => aa.Delka) > 0
            )
            {
                Prtl_prescasyD4 prtlPreD4 = new Prtl_prescasyD4();
                pr = prtlPreD4.Konsolidace(pr);
                DateTime dat_od = new DateTime(rok, mes, 1);
                // Missing parts count as zero, e.g. hod 2 with min null declares 2:00 for payout.
                TimeSpan prohlaseniKProplaceni = new TimeSpan(hod.GetValueOrDefault(), min.GetValueOrDefault(), 0);
                PrescasyD4 prescasy = new PrescasyD4(os_cislo, cislo_pom, HodinyNavicTyp.Prescas, dat_od);
                // DoplnKProplac updates the consolidated list through ref, and that updated list
                // is then saved.
                prescasy.DoplnKProplac(ref pr, prohlaseniKProplaceni);
                prescasy.Save(pr);
            }
            // Only the overtime list is filled, so the client gets back the consolidated list, or
            // the input list when nothing was saved.
            result.PrescasyNabidkaKProplaceni = pr;    
            return result;
        }
        #endregion 

        #region logika schvalovani
        /// <summary>
        /// vrati stav pozadavku dochazky za dany mesic, pokud pozadavek neexistuje, formular zustava editovatelny
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="rok"></param>
        /// <param name="mes"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public static SchvalovaniDochd4 GetPozadavekDochazka(decimal os_cislo, short cislo_pom, int rok, int mes)
        {
            SchvalovaniDochd4 result = new SchvalovaniDochd4();
            // With no request for the month, the form stays editable and the other fields stay at
            // their defaults.
            result.EditForm = true;
            string stav = string.Empty;
            int idPoz = 0;
            // Exists fills stav and idPoz through ref when a "dochazka" request exists for the
            // month's first day.
            if (Pozadavek.Exists(os_cislo, cislo_pom, "dochazka", new DateTime(rok, mes, 1), ref stav, ref idPoz))
            {

                // Each row gives a pair of state code and description, trimmed, for the client's
                // list of possible states.
                DataTable dt = WorkflowProces.StavyPozadavkuProTyp(idPoz, "dochazka", false);
                foreach (DataRow row in dt.Rows)
                    result.Stavy.Add(
                        new Tuple<string, string>(
                            row["stav"].SafeString().SafeTrim()
                            , row["popis"].SafeString().SafeTrim()
                        )
                    );

                Str_workfl_proc proc=workfl_proc.NaplnStrukturuPodleIdPoz(idPoz,false);

                result.AktStav = stav;
                result.AktStavText = WorkflowProces.GetStavText(idPoz, proc.stav, proc.faze);
                result.IdPoz = idPoz;
                result.OsCislo = os_cislo;
                result.CisloPom = cislo_pom;
                WorkflowMaster workflowMaster = new WorkflowMaster(idPoz, "dochazka");
                string pan_visible = workflowMaster.Get_UN("", "PanelZmenaStavu", "Visible");
                string disabled = workflowMaster.Get_UN("", "form_editable", "Enabled");
                // The form counts as editable when the workflow setting is "true" or empty, so any
                // other value locks it.
                result.EditForm = (disabled == "true" || disabled == "");
                // The state-change panel is shown only when its Visible setting is exactly "true".
                result.PanelZmenaStavu = (pan_visible == "true");
            }
            return result;
        }

        [WebMethod (EnableSession = true)]
        public static SchvalovaniDochd4 ZmenaStavu(decimal os_cislo, short cislo_pom, int rok, int mes, int idPoz, string stav)
        {
            // Moves the request to the new state and runs the process actions for that step.
            WorkflowProces.KrokProcesuTrans(idPoz, stav, "", 0);//AR39535 - zmeni stav a zavola akce procesu
            // A validation error left in the session by the step returns only the error text,
            // without the current workflow state.
            if (SessionInfo.GetVariable("ValidationError") != null)
            {
                SchvalovaniDochd4 result= new SchvalovaniDochd4();
                result.ValidationErrorText = (SessionInfo.GetVariable("ValidationError")).ToString();
                return result;
            }
            // Otherwise the caller gets the request state reloaded after the transition.
            return GetPozadavekDochazka(os_cislo, cislo_pom, rok,mes);
        }
        #endregion
    }
}
