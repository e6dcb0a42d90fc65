using DocumentFormat.OpenXml.Office.Word;
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Sluzebky;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Renci.SshNet.Messages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Web.UI;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Třída slouží pro naplhění struktur používaných v docházce
    /// </summary>
    public class DochazkaFunkce
    {
        /// <summary>
        /// Načte data o osobě pro docházku a díky vytvoření nové proměnné typu AktZkPom umožňuje načítat data z více zaměstnání najednou
        /// </summary>
        /// <param name="obdobi">2X Zadaný měsíc</param>
        /// <param name="os_cislo">2X Osobní číslo pracovníka</param>
        /// <param name="zam">3O Struktura k naplnění</param>
        public void NaplnStrukturuStrZam(DateTime obdobi, decimal os_cislo, ref StrZam zam)
        {
            short cislo_pom = Prac_pom.Platny_Pomer(os_cislo, obdobi);
            // Only a relationship number of 0 or more is loaded. A negative result from
            // Platny_Pomer leaves zam unchanged.
            if (cislo_pom > -1) //filtr na zaměstnání vč. těch neplatných ve vyhodnocovacím období
                NaplnStrukturuStrZam(obdobi, os_cislo, cislo_pom, ref zam);  
        }

        /// <summary>
        /// Načte data o osobě pro docházku a díky vytvoření nové proměnné typu AktZkPom umožňuje mít data z více zaměstnání najednou
        /// </summary>
        /// <param name="obdobi">2X Zadaný měsíc</param>
        /// <param name="os_cislo">2X Osobní číslo pracovníka</param>
        /// <param name="cislo_pom">2X Číslo pracovního poměru</param>
        /// <param name="zam">3O Struktura k naplnění</param>
        public void NaplnStrukturuStrZam(DateTime obdobi, decimal os_cislo, short cislo_pom, ref StrZam zam)
        {
            // načtení všech informací o pracovním poměru
            int nepoc_vypl_str = Parametr_cti.GetInt32("nepoc_vypl_str");
            // PracPom is replaced even when no relationship is loaded, so a reused structure loses
            // data from an earlier call.
            zam.PracPom = new StrPrac_Pom();
            if (cislo_pom >= 0)
            {
                string[] sloupce = {"typ_kal", "smena", "zak_uvazek", "hod_uvazek", "datum_nastupu", "datum_ukonc", "prac_str", "prac_kateg", "rozp_kateg", "typ_mzdy", "druh_pom", "id_pracmist", "tarif", "os_hodn", "smluv_pom_uv", "ppd_typ_kal", "ppd_smena", "duvod_ukonc", "zk_doba"};
                object[] zkpom;
                Funkce.Prac_pom.GetPolozky(os_cislo, cislo_pom, sloupce, obdobi, out zkpom);
                sloupce = new []{"kmen_str","datum_nastupu","datum_vystupu","id_podniku","id_agentury","vypl_str","stravenky"};
                object[] zakl;
                Funkce.Pracovnik.GetPolozky(os_cislo, sloupce, out zakl);
                // Personal number 0 leaves the structure empty apart from the new PracPom.
                if (os_cislo != 0)
                {
                    zam.Os_cislo = os_cislo;
                    zam.Kmen_str = ((string)zakl[0]).Trim();
                    zam.Datum_nastupu = Data.GetNullOrData.GetDateTime(zakl[1]);
                    zam.Datum_vystupu = Data.GetNullOrData.GetDateTime(zakl[2]);
                    // je potřeba kontroly:
                    // 1) jsou načítaná data už uložena do měsíční závěrky a načetly se z ní plné výplaty nebo je nastaven parametr nepoc_vypl_str a pracovník nemá
                    // výplaty (vyplnStr=nepoc_vypl_str)
                    zam.NepocitaneVyplStr = false;
                    // A value of 0 in nepoc_vypl_str turns the check off. Otherwise a worker whose
                    // payout location equals that value is flagged as not having pay calculated.
                    if (nepoc_vypl_str != 0 && zakl[5] != null && zakl[5] != DBNull.Value)
                        zam.NepocitaneVyplStr = Convert.ToInt32(zakl[5]) == nepoc_vypl_str ? true : false;
                    zam.Stravovani = Data.GetNullOrData.GetString(zakl[6]);
                    zam.PracPom.Os_cislo = os_cislo;
                    zam.PracPom.Cislo_pom = cislo_pom;
                    zam.PracPom.Typ_kal = Data.GetNullOrData.GetInt16(zkpom[0]);
                    zam.PracPom.Smena = Data.GetNullOrData.GetInt16(zkpom[1]);
                    zam.PracPom.Zak_uvazek = Data.GetNullOrData.GetDecimal(zkpom[2]);
                    zam.PracPom.Hod_uvazek = Data.GetNullOrData.GetDecimal(zkpom[3]);
                    zam.PracPom.Datum_nastupu = Data.GetNullOrData.GetDateTime(zkpom[4]);
                    zam.PracPom.Datum_ukonc = Data.GetNullOrData.GetDateTime(zkpom[5]);
                    zam.PracPom.Prac_str = zkpom[6] == DBNull.Value || zkpom[6]==null ? null : ((string)zkpom[6]).Trim();
                    zam.PracPom.PracKateg = Data.GetNullOrData.GetInt32(zkpom[7]);
                    zam.PracPom.RozpKateg = Data.GetNullOrData.GetString(zkpom[8]);
                    zam.PracPom.TypMzdy = Data.GetNullOrData.GetInt32(zkpom[9]);
                    zam.PracPom.DruhPom = Data.GetNullOrData.GetString(zkpom[10]);
                    zam.PracPom.PPDTypKal = Data.GetNullOrData.GetInt16(zkpom[15]);
                    zam.PracPom.PPDSmena = Data.GetNullOrData.GetInt32(zkpom[16]);
                    zam.PracPom.DuvodUkonceni = Data.GetNullOrData.GetString(zkpom[17]).SafeTrim();
                    zam.PracPom.ZkDoba = Data.GetNullOrData.GetDateTime(zkpom[18]);
                    // Attendance parameters are cloned from the globals, so the per-employee
                    // changes below, such as the shift membership, do not alter the shared
                    // instance.
                    zam.ParametryDochazky = Globals.ParDochazky.Clone();
                    zam.ParametryDochazky.PrislusnostSmeny = 1;
                    // id_podniku is converted without a null check, so it must be filled in for
                    // every worker.
                    zam.IdPodniku = Convert.ToInt32(zakl[3]);
                    if (zakl[4] != null && zakl[4] != DBNull.Value)
                        zam.IdAgentury = Convert.ToInt32(zakl[4]);
                    if (zkpom[11] != DBNull.Value)
                        zam.PracPom.IdPracmist = Convert.ToInt32(zkpom[11]);
                    if (zkpom[12] != DBNull.Value)
                        zam.PracPom.Tarif = Convert.ToDecimal(zkpom[12]);
                    if (zkpom[13] != DBNull.Value)
                        zam.PracPom.OsHodn = Convert.ToDecimal(zkpom[13]);
                    if (zkpom[14] != DBNull.Value)
                        zam.PracPom.SmluvniPodilUvazku = Convert.ToDecimal(zkpom[14]);
                    // Payouts are skipped for agency workers and for workers flagged through
                    // nepoc_vypl_str.
                    zam.NezpracovavatVyplaty = zam.IdAgentury != null || zam.NepocitaneVyplStr;

                    // Transfer parameters are loaded last because the employee variant needs the
                    // relationship data filled in above.
                    StrParDochazkyPrenos parPrenosu = new StrParDochazkyPrenos();
                    ParametryDochazky.GetParametryPrenosu(ref parPrenosu);
                    ParametryDochazky.GetParametryPrenosuZam(obdobi, ref zam, ref  parPrenosu);
                }
            }
        }
        /// <summary>
        /// Procedura umožňuje povolit či zakázat zadávání času nebo délky pracovní doby pro konkretní zadaný kód z databáze docházky - přetížená proc.
        /// </summary>
        /// <param name="list">2X Objekt seznamu uskutečněné činnosti</param>
        /// <param name="tx_hod_od_id">2X Textbox OD hodin </param>
        /// <param name="tx_min_od_id">2X Textbox OD minut </param>
        /// <param name="tx_hod_do_id">2X Textbox DO hodin </param>
        /// <param name="tx_min_do_id">2X Textbox DO minut </param>
        /// <param name="tx_hod_doba_id">2X Texbox pracovní doba hodin </param>
        /// <param name="tx_min_doba_id">2X Texbox pracovní doba minut </param>
        public void PovolZakazTextBoxy(System.Web.UI.WebControls.DropDownList list, string tx_hod_od_id,
            string tx_min_od_id, string tx_hod_do_id, string tx_min_do_id, string tx_hod_doba_id,
            string tx_min_doba_id)
        {
            PovolZakazTextBoxy(list, true, tx_hod_od_id, tx_min_od_id, tx_hod_do_id, tx_min_do_id, tx_hod_doba_id,
                tx_min_doba_id);
        }
        /// <summary>
        /// Procedura umožňuje povolit či zakázat zadávání času nebo délky pracovní doby pro konkretní zadaný kód z databáze docházky - přetížená proc.
        /// </summary>
        /// <param name="list">2X Objekt seznamu uskutečněné činnosti</param>
        /// <param name="tx_hod_od_id">2X Textbox OD hodin </param>
        /// <param name="tx_min_od_id">2X Textbox OD minut </param>
        /// <param name="tx_hod_do_id">2X Textbox DO hodin </param>
        /// <param name="tx_min_do_id">2X Textbox DO minut </param>
        /// <param name="tx_hod_doba_id">2X Texbox pracovní doba hodin </param>
        /// <param name="tx_min_doba_id">2X Texbox pracovní doba minut </param>
        /// <param name="disable_all">3O Povinnost metody zakázat všechny texboxy?</param>
        public void PovolZakazTextBoxy(RadComboBox list, string tx_hod_od_id, string tx_min_od_id,
            string tx_hod_do_id, string tx_min_do_id, string tx_hod_doba_id, string tx_min_doba_id,
            bool disable_all = false)
        {
            PovolZakazTextBoxy(list, true, tx_hod_od_id, tx_min_od_id, tx_hod_do_id, tx_min_do_id, tx_hod_doba_id,
                tx_min_doba_id, disable_all);
        }
        /// <summary>
        /// Procedura vypočítá hodnotu flágu na základě vstupu
        /// </summary>
        /// <param name="kod"> ? Konkrétní kód</param>
        /// <param name="interval"> 3 Na základě funkce bude do proměnné dosazovaná hodnota</param>
        /// <param name="doba"> 3 Na základě funkce bude do proměnné dosazovaná hodnota</param>
        public void PovolZakazTextBoxy(int kod, ref bool interval, ref bool doba)
        {
            // Any mode other than "h" or "i" leaves both flags false.
            interval = false;
            doba = false;
            ParametryDochazky pd = new ParametryDochazky();
            string zp = CisDchKody.GetZpusob(kod);
            if (zp == "c" || zp == "p")
            {
                interval = false;
                doba = false;
            }
            else if (zp == "h")
            {
                interval = false;
                doba = true;
            }
            else if (zp == "i")
            {
                interval = true;
                doba = false;
            }
        }
        /// <summary>
        /// Procedura umožňuje povolit či zakázat zadávání času nebo délky pracovní doby pro konkretní zadaný kód z databáze docházky
        /// </summary>
        /// <param name="contro">2X Ovládací element seznamu uskutečněné činnosti</param>
        /// <param name="setfocus">2X Nastavit fokus na první povolený textbox?</param>
        /// <param name="tx_hod_od_id">2X Textbox OD hodin </param>
        /// <param name="tx_min_od_id">2X Textbox OD minut </param>
        /// <param name="tx_hod_do_id">2X Textbox DO hodin </param>
        /// <param name="tx_min_do_id">2X Textbox DO minut </param>
        /// <param name="tx_hod_doba_id">2X Texbox pracovní doba hodin </param>
        /// <param name="tx_min_doba_id">2X Texbox pracovní doba minut </param>
        /// <param name="disable_all">2X Povinnost metody zakázat všechny texboxy?</param>
        public void PovolZakazTextBoxy(System.Web.UI.Control contro, bool setfocus, string tx_hod_od_id, string tx_min_od_id, string tx_hod_do_id, string tx_min_do_id, string tx_hod_doba_id, string tx_min_doba_id, bool disable_all = false)
        {
            string kod_text = "";
            if (contro is System.Web.UI.WebControls.DropDownList)
                kod_text = ((System.Web.UI.WebControls.DropDownList)contro).SelectedValue;
            else if (contro is RadComboBox)
                kod_text = (((RadComboBox)contro).SelectedValue);
            else if (contro is System.Web.UI.WebControls.TextBox)
                kod_text = (((System.Web.UI.WebControls.TextBox)contro).Text);

            ParametryDochazky _parDochazka = new ParametryDochazky();
            System.Web.UI.Control _contr = contro.NamingContainer;
            System.Web.UI.WebControls.WebControl txt_hod_od;
            System.Web.UI.WebControls.WebControl txt_min_od;
            System.Web.UI.WebControls.WebControl txt_hod_do;
            System.Web.UI.WebControls.WebControl txt_min_do;
            System.Web.UI.WebControls.WebControl txt_hod_doba;
            System.Web.UI.WebControls.WebControl txt_min_doba;
            System.Web.UI.ITextControl lbl_hod_od;
            System.Web.UI.ITextControl lbl_min_od;
            System.Web.UI.ITextControl lbl_hod_do;
            System.Web.UI.ITextControl lbl_min_do;
            System.Web.UI.ITextControl lbl_hod_doba;
            System.Web.UI.ITextControl lbl_min_doba;
            txt_hod_od = (System.Web.UI.WebControls.WebControl)_contr.FindControl(tx_hod_od_id);
            txt_min_od = (System.Web.UI.WebControls.WebControl)_contr.FindControl(tx_min_od_id);
            txt_hod_do = (System.Web.UI.WebControls.WebControl)_contr.FindControl(tx_hod_do_id);
            txt_min_do = (System.Web.UI.WebControls.WebControl)_contr.FindControl(tx_min_do_id);
            txt_hod_doba = (System.Web.UI.WebControls.WebControl)_contr.FindControl(tx_hod_doba_id);
            txt_min_doba = (System.Web.UI.WebControls.WebControl)_contr.FindControl(tx_min_doba_id);
            // The same controls are found a second time as ITextControl, so each ID must point to
            // a control that is both a WebControl and a text control.
            lbl_hod_od = (System.Web.UI.ITextControl)_contr.FindControl(tx_hod_od_id);
            lbl_min_od = (System.Web.UI.ITextControl)_contr.FindControl(tx_min_od_id);
            lbl_hod_do = (System.Web.UI.ITextControl)_contr.FindControl(tx_hod_do_id);
            lbl_min_do = (System.Web.UI.ITextControl)_contr.FindControl(tx_min_do_id);
            lbl_hod_doba = (System.Web.UI.ITextControl)_contr.FindControl(tx_hod_doba_id);
            lbl_min_doba = (System.Web.UI.ITextControl)_contr.FindControl(tx_min_doba_id);

            // An empty selection changes nothing, so controls keep whatever state they had before.
            if (!string.IsNullOrEmpty(kod_text))
            {
                int kod = Convert.ToInt32(kod_text);
                string zp = CisDchKody.GetZpusob(kod);
                // disable_all wins over the code's entry mode. Entry modes "c" and "p" lock and
                // clear every field. "h" allows a duration only, and "i" allows a from-to
                // interval.
                if (disable_all)
                {
                    txt_hod_od.Enabled = txt_min_od.Enabled = txt_hod_do.Enabled = txt_min_do.Enabled = txt_hod_doba.Enabled = txt_min_doba.Enabled = false;
                    lbl_hod_od.Text = lbl_min_od.Text = lbl_hod_do.Text = lbl_min_do.Text = lbl_hod_doba.Text = lbl_min_doba.Text = "";
                }
                else if (zp == "c" || zp == "p")
                {
                    txt_hod_od.Enabled = txt_min_od.Enabled = txt_hod_do.Enabled = txt_min_do.Enabled = txt_hod_doba.Enabled = txt_min_doba.Enabled = false;
                    lbl_hod_od.Text = lbl_min_od.Text = lbl_hod_do.Text = lbl_min_do.Text = lbl_hod_doba.Text = lbl_min_doba.Text = "";
                }
                else if (zp == "h")
                {
                    txt_hod_od.Enabled = txt_min_od.Enabled = txt_hod_do.Enabled = txt_min_do.Enabled = false;
                    txt_hod_doba.Enabled = txt_min_doba.Enabled = true;
                    if (setfocus)
                        txt_hod_doba.Focus();
                    lbl_hod_od.Text = lbl_min_od.Text = lbl_hod_do.Text = lbl_min_do.Text = "";
                }
                else if (zp == "i")
                {
                    txt_hod_od.Enabled = txt_min_od.Enabled = txt_hod_do.Enabled = txt_min_do.Enabled = true;
                    if (setfocus)
                        txt_hod_od.Focus();
                    txt_hod_doba.Enabled = txt_min_doba.Enabled = false;
                    lbl_hod_doba.Text = lbl_min_doba.Text = "";
                    // For a departure code only the end time is entered, so the start fields are
                    // locked again after being enabled.
                    if (_parDochazka.IsKodOdchod(kod))
                      txt_hod_od.Enabled = txt_min_od.Enabled = false;
                }
                // Enabled fields get the required-field style. Disabled ones are greyed out. An
                // unknown mode leaves the enabled state unchanged but still applies the styling.
                if (!txt_hod_od.Enabled) { txt_hod_od.BackColor = Color.LightGray; txt_hod_od.CssClass = ""; } else { txt_hod_od.CssClass = "povinne-pole"; }
                if (!txt_hod_do.Enabled) { txt_hod_do.BackColor = Color.LightGray; txt_hod_do.CssClass = ""; } else { txt_hod_do.CssClass = "povinne-pole"; }
                if (!txt_min_od.Enabled) { txt_min_od.BackColor = Color.LightGray; txt_min_od.CssClass = ""; } else { txt_min_od.CssClass = "povinne-pole"; }
                if (!txt_min_do.Enabled) { txt_min_do.BackColor = Color.LightGray; txt_min_do.CssClass = ""; } else { txt_min_do.CssClass = "povinne-pole"; }
                if (!txt_hod_doba.Enabled) { txt_hod_doba.BackColor = Color.LightGray; txt_hod_doba.CssClass = ""; } else { txt_hod_doba.CssClass = "povinne-pole"; }
                if (!txt_min_doba.Enabled) { txt_min_doba.BackColor = Color.LightGray; txt_min_doba.CssClass = ""; } else { txt_min_doba.CssClass = "povinne-pole"; }
            }
        }
        /// <summary>
        /// Načte pravidla úpravy hodin pro druhy poměrů z parametru UpravaHodin
        /// </summary>
        /// <returns>Seznam pravidel, nebo null, pokud parametr není vyplněn</returns>
        internal static List<UPRAVA_HODIN_TYP> NacistUpravuHodin()
        {
            List<UPRAVA_HODIN_TYP> pravidla = null;
            string pom_pravidla = Parametry.ParametrCti("UpravaHodin");
            if (string.IsNullOrEmpty(pom_pravidla))
                return pravidla;
            pravidla = new List<UPRAVA_HODIN_TYP>();
            foreach (var pom_pravidlo in pom_pravidla.Split(';'))
            {
                UPRAVA_HODIN_TYP pravidlo = new UPRAVA_HODIN_TYP();
                var pravidla_pom = pom_pravidlo.Split(':');
                // Format per rule, separated by ';': "DP=<types,...>:<KEY>=<minutes>z,...".
                // Example: "DP=A,B:PR_PR=15z,OD_MZ=30z" rounds by 15 and 30 minutes for types A
                // and B.
                if (pravidla_pom.Length != 2)
                    throw new NoticeException("Hodnota parametru 'UpravaHodin' nemá správný formát: " +
                        "Seznam druhů poměrů musí být uvozen 'DR=' a oddělen dvojtečkou");
                // prvni ci tu mam zacinaci znaky spravne:
                if (pravidla_pom[0].Left(3) != "DP=")
                    throw new NoticeException("Hodnota parametru 'UpravaHodin' nemá správný formát: Seznam druhů poměrů musí být uvozen 'DR='");
                string druhypom = pravidla_pom[0].SafeSubstring(3, pravidla_pom[0].Length - 3);
                // A rule with an empty type list after "DP=" is skipped silently.
                if (!string.IsNullOrEmpty(druhypom))
                {
                    pravidlo.druhy_pomeru = new List<string>();
                    pravidlo.druhy_pomeru.AddRange(druhypom.Split(','));
                    var pravidla_pom_pom = pravidla_pom[1].Split(',');
                    foreach (var pravidlo_pom_pom in pravidla_pom_pom)
                    {
                        var operace = pravidlo_pom_pom.Split('=');
                        if (operace.Length != 2)
                            throw new NoticeException("Hodnota parametru 'UpravaHodin' nemá správný formát: Jednotlivé vlastnosti musí být odděleny čárkou a mezi názvem vlastnosti a hodnotou musí být znaménko rovná se");
                        // The suffix is checked before parsing, so a value that ends in "z" but
                        // has no digits fails the TryParse and throws instead.
                        string pom_operace = operace[1].Right(1);
                        if (pom_operace != "z")
                            throw new NoticeException("Hodnota parametru 'UpravaHodin' nemá správný formát: Za počtem minut je přípustný znak 'z'");
                        int hodnota;
                        if (int.TryParse(operace[1].Left(operace[1].Length - 1), out hodnota))
                        {
                            // Unknown keys are not rejected. Their value is parsed and then
                            // ignored.
                            if (operace[0] == "PR_PR")
                                pravidlo.prescas_prevod = hodnota;
                            else
                            if (operace[0] == "PR_MZ")
                                pravidlo.prescas_mzdy = hodnota;
                            else
                            if (operace[0] == "OD_MZ")
                                pravidlo.odprac_doba_mzdy = hodnota;
                            if (pom_operace == "z")
                                pravidlo.typ_operace = UPRAVA_HODIN_TYP_OPERACE.Zaokrouhlovani;
                        }
                        else
                        {
                            throw new NoticeException("Hodnota parametru 'UpravaHodin' nemá správný formát: název vlastnosti musí být následován rovnítkem a za ním počet minut a znak");
                        }
                        // The same rule object is added once for each key, so a rule with several
                        // keys appears several times in the list. Lookups return the first match,
                        // so the result does not change.
                        if (pravidlo.druhy_pomeru.Count() > 0)
                            pravidla.Add(pravidlo);
                    }
                }
            }
            return pravidla;
        }
        /// <summary>
        /// Metoda umožňuje povolit či zakázat textboxy dle vstupního parametru "kod"
        /// </summary>
        /// <param name="kod"> ? Konkrétní kód</param>
        public static PorizovaniZaznamuSetting PovolZakazDnyHodiny(int kod)
        {
            PorizovaniZaznamuSetting result = new PorizovaniZaznamuSetting();

            string zp = CisDchKody.GetZpusob(kod);

            if (zp == "c" || zp == "p")
            {
                result.casy.Enabled = false;
                result.doba.Enabled = false;
            }
            else if (zp == "h")
            {
                result.casy.Enabled = false;
                result.doba.Enabled = true;
            }
            else if (zp == "i")
            {
                result.casy.Enabled = true;
                result.doba.Enabled = false;
            }
            return result;
        }

        /// <summary>
        /// Funkce umožňuje vyhodnotit automatické generování dočházky, které je řízeno parametry v REPu
        /// </summary>
        /// <param name="zam"> 1X Struktura AktZamDochazka obsahující aktuální data zaměstnance</param>
        /// <param name="obdobi"> 2X Zadaný časový měsíc</param>
        /// <returns>Informace, zda lze, nebo ne, automaticky generovat docházku</returns>
        public static bool AutomaticGenerationAllowed(StrZam zam, DateTime obdobi)
        {
            // nastaveno parametrem REP; pokud je nastaveno -1, nelze generovat docházku automaticky
            if (zam.ParametryDochazky.AutGenNe)
                return false;

            if (Parametry.ParametrCti("Dochazka") == "a") // existují povolené požadavky dochazka a d_dochazka, je nutné načítat z tabulky irep_dochazka
            {
                var idPoz = Pozadavek.Exists(zam.Os_cislo, zam.PracPom.Cislo_pom, "dochazka", new DateTime(obdobi.Year, obdobi.Month, 1));
                if (idPoz > 0)
                {
                    var pozadavek = workfl_proc.NaplnStrukturuPodleIdPoz(idPoz);
                    // An existing attendance request blocks generation unless its system state is
                    // empty or "n".
                    if (!pozadavek.sys_stav.Equals("") && !pozadavek.sys_stav.Equals("n")) // není rozpracován a není v rozpracovaném stavu (vrácen k přepracování)
                        return false; // nelze generovat automaticky
                }
            }
            return true;
        }
        /// <summary>
        /// Docházka hromadně přidaná jen pro někoho
        /// </summary>
        /// <param name="podminka"></param>
        /// <returns></returns>
        public static string Dch_vse_podminka(string podminka)
        {
            if (!ParametryDochazky.DOCHAZKA_VSEM)
                return podminka;
            return "";
        }
        /// <summary>
        /// Funkce provede výběr ze sumační vstupní datové tabulky, odstraní automaticky generované záznamy a vrátí upravený výstup ve formě datové tabulky
        /// </summary>
        /// <param name="zam">1X Struktura AktZamDochazka obsahující aktuální data zaměstnance</param>
        /// <param name="ad_den">1X Zadaný datum pro kontrolovaný den</param>
        /// <returns>Pouze data pro konkrétní den bez automatického generování</returns>
        public static DataTable VykazanoVeDniKromeAutomatickeho(StrZam zam, DateTime ad_den)
        {
            // načtu časy pro den k vykazu pro daného pracovníka
            DataTable radkove = VykazanoVeDni(zam, ad_den);
            // odeberu záznamy automatického dopočtu přestávek - v obou metodách
            foreach (DataRow p in radkove.Select("operace='a'"))
                radkove.Rows.Remove(p);
            // Sorting then ToTable returns a copy ordered by start time.
            radkove.DefaultView.Sort = "cas_od";
            return radkove.DefaultView.ToTable();
        }
        /// <summary>
        /// Funkce provede odstranění záznamů z datové tabulky, které nejsou potřebné
        /// </summary>
        /// <param name="zam">1X Struktura AktZamDochazka obsahující aktuální data zaměstnance</param>
        /// <param name="ad_den">1X Zadaný datum pro kontrolovaný den</param>
        /// <returns>Information about datatable after removed rows</returns>
        public static DataTable VykazanoVeDni(StrZam zam, DateTime ad_den)
        {
            TDataSet detailSumace = new TDataSet();
            Dochazka.GetSumaci(ad_den, ad_den, zam.Os_cislo, zam.PracPom.Cislo_pom, true, ref detailSumace);
            DataTable radkove = detailSumace.Tables["radkove"];

            // Duration rows (doba_hod filled) survive only when they start exactly at midnight of
            // the day. Interval rows are filtered later by overlap.
            foreach (DataRow r in radkove.Select("doba_hod is not null and cas_od<>#" + ad_den.ToString("yyyy-MM-dd 00:00:00") + "#"))
                radkove.Rows.Remove(r);
            //načtu filtrované záznamy na danný den z radkových časů a předělám je na objekt typu TimeBlock
            TimePeriodCollection timeblocksDzSvNoc = new TimePeriodCollection();
            for (int i = 0; i < radkove.Rows.Count; i++)
            {
                DataRow dr = radkove.Rows[i];
                if (dr["doba_hod"] == DBNull.Value)
                {
                    DateTime cas_od = Convert.ToDateTime(dr["cas_od"]);
                    DateTime cas_do = Convert.ToDateTime(dr["cas_do"]);
                    timeblocksDzSvNoc.Add(new TimeBlock(cas_od, cas_do));
                }
            }
            // spojím do jednoho kolekci překrývající se datumy od - do
            ITimePeriodCollection periodsCon = new TimePeriodCombiner<TimeRange>().CombinePeriods(timeblocksDzSvNoc);
            // odeberu z kolekce záznamy které spadají do předešlého dne v prestavkove tabulce
            for (int i = 0; i < periodsCon.Count; i++)
                if (periodsCon[i].Start.Date > ad_den || periodsCon[i].End < ad_den)
                {
                    var timerange = periodsCon[i];
                    periodsCon.Remove(timerange);
                    i--;
                }
            // pokud je 0 v kolekci, tak odstraním veškeré prestavkove záznamy protože všechno jsou celky
            if (periodsCon.Count == 0)
            {
                for (int i = 0; i < radkove.Rows.Count; i++)
                    if (radkove.Rows[i]["doba_hod"] == DBNull.Value)
                    {
                        // Delete on an Added row detaches it, while on a loaded row it only marks
                        // it deleted. The i-- relies on rows detaching. The sorted ToTable at the
                        // end leaves out rows marked deleted.
                        radkove.Rows[i].Delete();
                        i--;
                    }
            }
            // odeberu časové záznamy, které nezasahují do žádného spojeného úseku
            for (int i = 0; i < radkove.Rows.Count; i++)
            {
                DataRow dr = radkove.Rows[i];
                if (dr["doba_hod"] == DBNull.Value)
                {
                    DateTime cas_od = Convert.ToDateTime(dr["cas_od"]);
                    DateTime cas_do = Convert.ToDateTime(dr["cas_do"]);
                    bool dl = false;
                    foreach (TimeRange p in periodsCon)
                    {
                        if (p.IntersectsWith(new TimeRange(cas_od, cas_do)))
                        {
                            dl = true;
                            break;
                        }
                    }

                    if (!dl)
                    {
                        dr.Delete();
                        i--;
                    }
                }
            }

            radkove.DefaultView.Sort = "cas_od";
            return radkove.DefaultView.ToTable();
        }
        /// <summary>
        /// Test je-li docházka používána zákazníkem
        /// </summary>
        /// <returns>Informace, zda je docházka používána zákazníkem</returns>
        public static bool IsUsedByCustomer()
        {
            // Only closures from the last two months count outside develop mode. Develop mode
            // counts every closure. The result is cached under "dochazka_used" whichever way it
            // was found.
            DateTime monthAgo = DateTime.Now.AddMonths(-2);
            bool result;
            object tmp = CacheInfo.GetItemFromCache("dochazka_used");
            if (tmp != null)
            {
                result = Convert.ToBoolean(tmp);
            }
            else
            {
                if (Globals.IsDevelopMode)
                    result = SqlPrikaz.ExecuteScalar<int>("select count(*) from dch_uzaverka", 0) > 0;
                else
                {
                    var parametry = new ParametryPrikazu
                                    {
                                      new VelmeZoDatum("datum_cas", monthAgo)
                                    };
                    result = SqlPrikaz.ExecuteScalar<int>(
                        "select count(*) from dch_uzaverka where datum_cas>=@datum_cas"
                        , 0, ref parametry) > 0;
                }
                CacheInfo.AddItemToCache("dochazka_used", result);
            }
            // The cached result applies only where the database is production. Any other database
            // reports attendance as used.
            return result || !Globals.DbJeOstra;
        }
        /// <summary>
        /// Funkce vrací informace o variantě docházky
        /// </summary>
        /// <returns>Informace o tom, jaká je varianta docházky</returns>
        public static AppModul? VariantaDochazky()
        {
            // Variant D4 takes precedence over the usage check.
            if (Globals.RAActive("DOCHAZKA_D4"))
                return AppModul.Dochazka_D4;
            else if (IsUsedByCustomer())
                return AppModul.Dochazka_D1;
            return null;
        }
        /// <summary>
        /// Funkce zjistí, zda se má konec směny posunout o dobu přestávky
        /// </summary>
        /// <param name="zam">1X Struktura AktZamDochazka obsahující aktuální data zaměstnance</param>
        /// <param name="ad_den">1X Zadaný datum pro kontrolovaný den</param>
        internal static bool MaSePosunoutKonecSmenyODobuPrestavky(StrZam zam, DateTime ad_den)
        {
            // A zero break length or zero interval means there is no break to move the shift end
            // by.
            if (zam.ParametryDochazky.Prestavka.Delka == 0 || zam.ParametryDochazky.Prestavka.Interval == 0) return false;

            DataTable radkove = VykazanoVeDniKromeAutomatickeho(zam, ad_den);

            if (zam.ParametryDochazky.Prestavka.Indikace == "c")
            {
                // For indication "c" the break window runs from Interval minutes to Delka minutes
                // after midnight. If any entry overlapping it uses a code outside KodyGenPrest,
                // the shift end is not moved.
                DateTime cas_od = ad_den.AddMinutes(zam.ParametryDochazky.Prestavka.Interval);
                DateTime cas_do = ad_den.AddMinutes(zam.ParametryDochazky.Prestavka.Delka);
                foreach (DataRow r in radkove.Select(string.Format("(cas_od<=#{1}# and cas_do>=#{0}#) or (cas_od<=#{0}# and cas_do>=#{1}#)", cas_od.ToString(@"yyyy-MM-dd HH:mm:ss"), cas_do.ToString(@"yyyy-MM-dd HH:mm:ss"))))
                {
                    int kod = Convert.ToInt32(r["kod"]);
                    if (!Globals.DchKody.KodyGenPrest.Contains("|" + kod + "|"))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Funkce umožňuje zpětně hledat datum začátku výkonu práce
        /// </summary>
        /// <param name="str"> 3X Struktura zaměstnance</param>
        /// <param name="radkove">2X  DataTable časy</param>
        /// <param name="acas_od">1X Eviduje datum začátku relevantního úseku evidence</param>
        /// <returns>Informace o časovém období od výkonu práce</returns>
        internal static DateTime ZpetneHledejDatumPocatku(ref StrZam str, DataTable radkove, DateTime acas_od)
        {
            DateTime prac_od = acas_od.Date;
            // zjistím, zda v evidenci pracovní doby není absence, která začíná o půlnoci a tím zpracování začalo o den dříve
            if (acas_od.Day == 1 && acas_od.Date == acas_od) // pokud je začátek měsíce a je na 0 hodinách, tak to asi bude ten edge case :)
            {
                DateTime dtObdobiKonec = acas_od.AddDays(-1);
                dtObdobiKonec = dtObdobiKonec.Date;
                dtObdobiKonec = dtObdobiKonec.AddHours(23);
                dtObdobiKonec = dtObdobiKonec.AddMinutes(59);
                DateTime dtMaxCas = dtObdobiKonec.AddSeconds(59);
                var parametry = new ParametryPrikazu
                                {
                                  new VelmeZoOsCislo(str.Os_cislo),
                                  new VelmeZo("cislo_pom", DbType.Int16, str.PracPom.Cislo_pom),
                                  new VelmeZo("kod", DbType.Int32, Globals.DchKody.KodOdchod),
                                  new VelmeZoDatum("cas", dtMaxCas)
                                };
                int pocetPositivnichZaznamu = SqlPrikaz.ExecuteScalar<int>("select count(*) from v_dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and kod=@kod and cas=@cas", 0, ref parametry);
                if (pocetPositivnichZaznamu > 0)
                {
                    // je to tak, takže zpracovávám nový měsíc
                    return dtMaxCas.Date;
                }
            }
            // The search walks back through interval rows whose end equals the current start,
            // chaining blocks into one stretch of work. A zero-length block ends the walk and
            // returns its own time.
            DataRow[] radkoveR = radkove.Select("cas_do=#" + acas_od.ToString("s") + "# and (doba_hod is null and doba_min is null)");
            while (radkoveR.Length > 0)
            {
                if (Convert.ToDateTime(radkoveR[0]["cas_od"]) == Convert.ToDateTime(radkoveR[0]["cas_do"]))
                {
                    return Convert.ToDateTime(radkoveR[0]["cas_od"]);
                }
                DateTime pas_od = Convert.ToDateTime(radkoveR[0]["cas_od"]);
                prac_od = pas_od;
                // A row with equal start and end is returned above, so this loop cannot revisit
                // itself through that row. Rows that form a cycle would keep it going.
                radkoveR = radkove.Select("cas_do=#" + pas_od.ToString("s") + "# and (doba_hod is null and doba_min is null)");
            }
            return prac_od;
        }
        /// <summary>
        /// Funkce vyhodnotí, jestli je možné naplánovanou složku vybrat do požadavku
        /// </summary>
        /// <param name="spp"> 2X Řetězec pro vyhodnocení</param>
        /// <returns>Informace o možnosti vybrání konkrétí složky do požadavku</returns>
        public static bool CanBeChosen(string spp)
        {
            if (!Zakaznik.IsCurrent("JALRALIX PRAHA")) return true; //podmínka platí jen u jednoho zákazníka
            if (System.Text.RegularExpressions.Regex.Match(spp, "1[0-9]{4}[ABC][0-9]{2}").Success) return true;  //projekt
            if (System.Text.RegularExpressions.Regex.Match(spp, "R[0-9]{4}0[0-9]{2}").Success) return true; //redukce KV
            return false;
        }
        /// <summary>
        /// Funkce rozšiřuje strukturu, aby svátek bylo možno vyhodnotit bez nutnosti načítat kalendář, kterého místy nemusí být dostatek na vybraném pracovišti 
        /// </summary>
        /// <param name="prv"> ? Struktura svátků</param>
        /// <param name="dny"> 1X Seznam datumů</param>
        internal static void DoplnPodleDelkyDnu(ref StrPracdnySvatky prv, List<DateTime> dny)
        {
            int delkaDen = 24;
            prv.Ddny = new List<StrDelkySmen>();
            foreach (var d in dny)
            {
                prv.Ddny.Add(new StrDelkySmen { Datum = d, Delka = delkaDen, Svatek = false, Zacatek = 0 });
            }
        }
        /// <summary>
        /// Funkce umožňuje ověřit neorežavatelnost kódu z hlediska aplikace algoritmu pro přepočet času
        /// </summary>
        /// <param name="kod">1X Zadaný kód</param>
        /// <returns>Informace, zda je kód neorežavatelný, nebo ne</returns>
        public static bool NeorezavatelnyKod(int kod)
        {
            // Code 0 is never treated as non-trimmable.
            if (kod == 0) return false; //0 je docasny kod pri zmene z chyby na neco jineho - vyhodnocuji v AG033
            // Commas are added on both sides so that a whole code matches. Example: code 1 does
            // not match inside ",11,".
            string seznam = "," + Parametry.ParametrCti("KodyNeorezPD") + ",";
            bool r = false;
            if (seznam.IndexOf("," + kod.ToString() + ",") > -1) r = true;
            return r;
        }
        /// <summary>
        /// v požadavku jsou vyplněny příslušné složky (v závislosti na stavu - zjišťuji že je něco vyplněno v AG021, v docházce je ten stav používán jen po změně nevyplněný na vyplněný proto kontroluji změnu kódu 211"Služební cesta")
        /// </summary>
        /// <param name="os_cislo"> 2X Zadané osobní číslo pracovníka</param>
        /// <param name="cislo_pom"></param>
        /// <param name="obdobi"> 2X Zadané období</param>
        /// <returns></returns>
        public static string KontrolujSPP2SC(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            //Načteme SC pro dané období pomocí docházky
            string text = string.Empty;
            List<string> datumKdeChybi = new List<string>();
            int evCislo = 0;
            int Kod_SC = Convert.ToInt32(Parametry.ParametrCti("ZapisSCKod"));
            StrZam zam = new StrZam();
            DochazkaFunkce _contr = new DochazkaFunkce();
            _contr.NaplnStrukturuStrZam(obdobi, os_cislo, cislo_pom, ref zam);
            TDataSet detailSumace = new TDataSet();
            Dochazka.GetSumaci(obdobi.PrvniDen(), obdobi.PosledniDenMinuta(), ref zam, true, ref detailSumace,
                            false, false);
            DataTable radkove = detailSumace.Tables["radkove"];
            if (radkove != null)
            {
                foreach (DataRow r in radkove.Select("kod=" + Kod_SC.ToString()))
                {
                    DateTime cas_od = Convert.ToDateTime(r["cas_od"]);
                    DateTime cas_do = Convert.ToDateTime(r["cas_do"]);
                    string spp = Convert.ToString(r["prac_str"]);
                    if (r["id_pozadavku"] != DBNull.Value)
                    {
                        int id_poz = Convert.ToInt32(r["id_pozadavku"]);
                        // Value throws when the request has no record number.
                        evCislo = Pozadaveksluzc.IdPozadavkuToEvCislo(id_poz).Value;
                        Pozadaveksluzc sluzc = new Pozadaveksluzc(id_poz);
                        // A foreign trip is reported when none of its orders shares its first five
                        // characters with the row's project. Orders of five characters or fewer
                        // never match. A project shorter than five characters makes Substring
                        // throw.
                        if (sluzc.Zahranicni && SluzcProjektyProCestu(evCislo).FindIndex(aa => aa.Length > 5
                                         && aa.Substring(0, 5) == spp.Substring(0, 5)) <= -1)
                            datumKdeChybi.Add(cas_od.ToString("d"));
                    }
                }
            }
            if (datumKdeChybi.Count > 0)
            {

                text = "SC nebo docházka nemají v následujících dnech vyplněny odpovídající SPP prvky: ";
                foreach (string datum in datumKdeChybi)
                    text += "<b>" + datum + "</b>" + ',';
                // This removes the trailing comma after the last date.
                text = text.Substring(0, text.Length - 1);
            }
            return text;
        }

        /// <summary>
        /// Metoda umožní získat seznam zakázek, na které pracovník cestoval
        /// </summary>
        /// <param name="ev_cislo">1X Evidenční číslo požadavku</param>
        /// <returns>Seznam zakázek</returns>
        public static List<string> SluzcProjektyProCestu(int ev_cislo)
        {
            //zjistíme všechny zakázky z PD požadavku a přidáme do seznamu
            List<string> projekty = new List<string>();
            if (ev_cislo > 0)
            {
                DataTable sluzc = SlcNahrady.Select(ev_cislo, 0);
                for (int i = 0; i < sluzc.Rows.Count; i++)
                {
                    int id_slc_pol = Convert.ToInt32(sluzc.Rows[i]["id"]);

                    DataTableSlcNahradyRozp sluzcSazbyRozp = SlcNahradyRozp.Select(ev_cislo, id_slc_pol, 0);

                    for (int j = 0; j < sluzcSazbyRozp.Rows.Count; j++)
                    {
                        string zakazka = Convert.ToString(sluzcSazbyRozp.Rows[j]["zakazka"]);

                        if (!string.IsNullOrEmpty(zakazka) && !projekty.Contains(zakazka))
                            projekty.Add(zakazka.Trim());
                    }
                }
            }
            return projekty;
        }

        /// <summary>
        /// Odecítám od absencí přesčasy + mimo pracoviště protože normálně v absenci mají taky započtené nesvátečně pokud den byl sváteční. 
        /// </summary>
        /// <param name="detailSumace"> 1X Datová tabulka absencí</param>
        internal static void OdecistNVOdVyssiSazby(TDataSet detailSumace)
        {
            ParametryDochazky pard = new ParametryDochazky();
            DataTable absence = detailSumace.Tables["absence"];
            DataTable priplatky = detailSumace.Tables["priplatky"];
            if (absence != null && priplatky != null)
            {
                for (int i = 0; i < absence.Rows.Count; i++)
                {
                    int kod = Convert.ToInt32(absence.Rows[i]["kod"]);
                    if (pard.IsKodNV(kod))
                    {
                        int delka = Convert.ToInt32(absence.Rows[i]["delka"]);
                        DataRow[] rprer = priplatky.Select("typ='presc_mimo_smenu'");
                        // The absence length is used up across the overtime-outside-shift
                        // surcharges in order. Example: absence 90 against surcharges 60 and 50
                        // gives 0 and 20.
                        int k = delka;
                        // proohledám nejdříve jen záznamy kde je nastavena výšší sazba,což jsou přesčas + mimo pracoviště, pokud se najde v aktuální položce toto pravidlo, tak bude odečteno, pokud nikoliv, tak už to hledám nakonec taky
                        foreach (DataRow r in rprer)
                        {
                            int d = Convert.ToInt32(r["delka"]);
                            // A surcharge longer than what remains keeps its difference and the
                            // loop stops. Otherwise it is zeroed and its length is subtracted.
                            // Remaining lengths can go negative if the surcharges are shorter.
                            if (d > k)
                            {
                                r["delka"] = d - k;
                                break;
                            }
                            r["delka"] = 0;
                            k -= d;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Porovnáním načtené délky dohromady z DN provedu výpočet zda jde o pracovní den, či neprac.
        /// </summary>
        /// <param name="smena">3X Struktura smena</param>
        /// <param name="typ">1X Jeden ze tří: dohromady, prac, neprac</param>
        /// <returns>Informace, zda jde o den, ve kterém je vykonávána práce</returns>
        public static bool DenIsPracNeprac(StrDelkySmen smena, string typ)
        {
            if (typ == "dohromady") return true;
            if (typ == "prac")
            {
                if (smena.Delka > 0 && !smena.Svatek) return true;
            }
            else if (typ == "neprac")
            {
                if (smena.Delka == 0 || smena.Svatek) return true;
            }
            return false;
        }

        /// <summary>
        /// Funkce vyhodnotí, zda je povolený zápis služební cesty do docházky
        /// </summary>
        /// <param name="poz"> 1X Struktura požadavku</param>
        /// <param name="cislo_pom"> 1X Číslo pracovního poměru</param>
        /// <param name="dat_od"> r Datum OD</param>
        /// <param name="dat_do">r Datum DO</param>
        /// <returns>Informace o tom, zda je zápis do docházky povolený, nebo ne</returns>
        internal static bool JePovolenZapisSCDoDochazky(Str_pozadavek poz, short cislo_pom, DateTime dat_od, DateTime dat_do)
        {
            // The dates come from dat_do, so dat_od plays no part here. Mode "a" always allows the
            // entry, "k" allows the current period only, "u" allows periods not yet closed, and
            // "s" depends on the state of the attendance request. Any other value refuses.
            DateTime dd = dat_do.PrvniDen();
            DateTime dk = dat_do.PosledniDen();
            // zde se již nemusim starat o naplnování požadavků
            string zapis_sc_neuzav = Parametry.ParametrCti("ZapisSC"); //a,n,k,u,s
            if (zapis_sc_neuzav == "a") return true;
            if (zapis_sc_neuzav == "k")
            { //povolen zápis do docházky pouze pro aktuální období
                if (dk >= System.DateTime.Now.Date) return true;

            }
            else if (zapis_sc_neuzav == "u")
            {
                DateTime dochazka_uzav = Dch_Uzaverka.GetAktObdobi(poz.Hlavicka.os_cislo);
                if (dk >= dochazka_uzav.PosledniDen()) return true;

            }
            else if (zapis_sc_neuzav == "s")
            {
                int idPoz = Pozadavek.Exists(poz.Hlavicka.os_cislo, cislo_pom, @"dochazka", dd);// načtu piše dochazka i d_dochazka a k tomuto zas použije irep_dochazka
                if (idPoz > 0)
                {
                    Str_workfl_proc pozadavek = workfl_proc.NaplnStrukturuPodleIdPoz(idPoz);
                    if (Zakaznik.IsCurrent("JALRALIX"))
                    {
                        if (pozadavek.stav != @"schvaleny" && pozadavek.stav != @"schvalenyp")
                            return true;
                    }
                    else
                    {
                        if (pozadavek.sys_stav != @"o")
                            return true;
                    }
                }
                else
                    return true;// pokud není požadavek, tak se nekontroluje
            }
            return false;
        }

        /// <summary>
        /// Odešle správcům docházky informaci o nepovoleném zápisu SC do docházky
        /// </summary>
        /// <param name="poz"> ? Struktura požadavku</param>
        /// <param name="ld_od"> ? Datum platnosti OD</param>
        /// <param name="ld_do">?Datum Platnosti DO</param>
        /// <param name="detail"> ? Text</param>
        public static void OdesliInfoOSC(Str_pozadavek poz, DateTime ld_od, DateTime ld_do, string detail)
        {
            // With no administrators configured, nothing is sent.
            List<decimal> osCisla = SpravciDochazkyOsCisla();
            if (osCisla.Count == 0)
                return;

            TMailBody telO = new TMailBody("Nepovolen zápis SC do docházky", "ID požadavku " + poz.Hlavicka.id_poz.ToString(), 0);
            telO.IdPozadavku = 0; //prázdné
            telO.Detail = detail;
            telO.OP1T = "Datum konání ";
            telO.OP1 = ld_od.ToString("dd.MM.yyyy HH:mm") + " - " + ld_do.ToString("dd.MM.yyyy HH:mm");

            for (int i = 0; i < osCisla.Count; i++)
            {
                string adr = Pracovnik.GetEmailDoPrace(osCisla[i]);
                if (!string.IsNullOrEmpty(adr))
                {
                    TMailMessage zpr = new TMailMessage(adr, "KS portál: Nepovolen zápis SC do docházky", "", VariantaMailu.Info);
                    zpr.SetBody(telO);
                    // Send errors are swallowed unless the EmailChybyZobrazovat setting asks for
                    // them to be thrown again.
                    try
                    {
                        zpr.IdPoz = poz.Hlavicka.id_poz;
                        zpr.Send();
                    }
                    catch
                    {
                        if (AppConfiguration.GetAppSetting<bool>("EmailChybyZobrazovat", false))
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// Determines DochazkaSpravce1..10 from ksparam
        /// </summary>
        /// <returns></returns>
        public static List<string> SpravciDochazky()
        {
            List<string> spravci = new List<string>();
            // Parameters 1 to 10 are merged without duplicates. Each one may hold several names
            // separated by commas.
            for (int i = 1; i <= 10; i++)
            {
                foreach (string userName in Parametry.ParametrCti("DocházkaSprávce" + i.ToString()).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrEmpty(userName) && !spravci.Contains(userName))
                        spravci.Add(userName);
                }
            }

            return spravci;
        }

        /// <summary>
        /// Vrátí osobní čísla správců docházky
        /// </summary>
        /// <returns>Seznam osobních čísel správců docházky</returns>
        public static List<decimal> SpravciDochazkyOsCisla()
        {
            List<decimal> osCisla = new List<decimal>();
            foreach (string jmUzv in SpravciDochazky())
            {
                List<StrOsCisloPodnik> osCislaVP = new List<StrOsCisloPodnik>();
                var os_cislo = SpravaUziv.OsCisloUzivatele(jmUzv, ref osCislaVP);
                // Users that map to the same personal number produce only one entry.
                if (!osCisla.Contains(os_cislo)) osCisla.Add(os_cislo);
            }
            return osCisla;
        }

        /// <summary>
        /// Procedura umožňuje načíst důležité informace o uvedených číslech
        /// </summary>
        /// <param name="os_cislo">1X Osobní číslo pracovníka</param>
        /// <param name="cislo_pom">1X Číslo pracovního poměru</param>
        /// <param name="dt_start"> 1X Datum evidence</param>
        /// <param name="c_pole1"> 1X Procedura najde patřičné číslo Projektu/PP/Zakázky a uloží do proměnné c_pole1</param>
        /// <param name="c_pole2"> 1X Procedura najde patřičné číslo Úkolu a uloží do proměnné c_pole2</param>
        internal static void Get_vychozi_c_pole1_c_pole2(decimal os_cislo, short cislo_pom, DateTime dt_start,
            ref string c_pole1, ref string c_pole2)
        {

            // This variant fills in only the workplace and clears the second field, before any
            // customer-specific branch.
            if (dch_poriz_ukolu.variantaBeltarixbezUkolu)
            {
                // bude se dohledavat cislo pracoviste
                c_pole1 = Funkce.Prac_pom.Get_prac_str(os_cislo, cislo_pom, dt_start);
                c_pole2 = string.Empty;
                return;
            }
            if (Zakaznik.IsCurrent("BELTARIX"))
            {
                Funkce.Prac_pom.Get_projekt_ukol(os_cislo, cislo_pom, dt_start, ref c_pole1, ref c_pole2);
            }
            else if (Zakaznik.IsCurrent("JALREBEX_GROUP"))
            {
                c_pole1 = Funkce.Prac_pom.Get_rez_zakazka(os_cislo, cislo_pom, dt_start);
            }
            else if (Zakaznik.IsCurrent("SYDATIX_GROUP"))
            {
                c_pole1 = Funkce.Prac_pom.Get_rez_zakazka(os_cislo, cislo_pom, dt_start);
            }
        }
        /// <summary>
        /// Najde pravidlo úpravy hodin pro zadaný druh poměru
        /// </summary>
        /// <param name="druhPom"> 1X Druh poměru</param>
        /// <returns>Pravidlo úpravy hodin, nebo null</returns>
        internal static UPRAVA_HODIN_TYP NajdiZaokrouhleniProDruhPom(string druhPom)
        {
            UPRAVA_HODIN_TYP pom_operace = null;
            List<UPRAVA_HODIN_TYP> pravidla = ParametryDochazky.UPRAVA_HODIN;
            if (pravidla == null)
                return pom_operace;
            foreach (var el in pravidla)
            {
                if (el.druhy_pomeru.Contains(druhPom))
                {
                    return el;
                }
            }
            return pom_operace;
        }

        /// <summary>
        /// Najde pravidlo úpravy hodin pro druh poměru zadaného pracovního poměru - přetížená proc.
        /// </summary>
        /// <param name="os_cislo">1X Osobní číslo pracovníka</param>
        /// <param name="cislo_pom">2X Číslo pracovního poměru</param>
        /// <param name="obdobi"> 1X Evidenční období</param>
        /// <returns>Pravidlo úpravy hodin, nebo null</returns>
        internal static UPRAVA_HODIN_TYP NajdiZaokrouhleniProDruhPom(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            return NajdiZaokrouhleniProDruhPom(Funkce.Prac_pom.Get_druh_pom_j(os_cislo, cislo_pom, obdobi));
        }

        /// <summary>
        /// Zjistí, zda má pracovník vícesměnný typ kalendáře
        /// </summary>
        /// <param name="zam">1X Struktura zaměstnance</param>
        /// <returns></returns>
        internal static bool Smenar(StrZam zam)
        {
            // Calendar type 9 marks a shift worker.
            var smenar = zam.PracPom.Typ_kal == 9;
            return smenar;
        }
        /// <summary>
        /// přidám další typy příplatků které nejsou implementovány v AG004
        /// </summary>
        /// <param name="zam"> 1X struktura zaměastnance</param>
        /// <param name="kod"> 3X aktuálně zpracovavaný kod</param>
        /// <param name="prac_str">3X zpracovávaný projekt/útvar/USO číslo</param>
        /// <param name="detailSumace">2X datová struktura příplatků</param>
        /// <param name="dt_start">1X AKT  čas ze začátkem bloku</param>
        /// <param name="smena">1X struktura smény</param>
        /// <param name="strSm">3X AKT stav přestávky</param>
        /// <param name="kalendar">1X struktura pro kontrolu svátku</param>
        internal static void BramezoSpec(StrZam zam, int kod, string prac_str, TDataSet detailSumace, DateTime dt_start, StrDelkySmen smena, StrSmena strSm, PlanovaciKalendar kalendar)
        {
            // The day limit is the shift length in hours times 60. Example: an 8-hour shift with a
            // 600-minute block adds surcharge 212 for 120 minutes on a weekday for workers outside
            // shift rotation.
            int prescasDelkaDne = 60;
            int priplatek;
            if (kod == 10060 || kod == 10061 || kod == 10062 || kod == 10063)
            {
                // Shift workers get the weekend or weekday surcharge for the whole block length.
                // Holidays add surcharge 217 on top.
                if (Smenar(zam))
                {
                    // Shift workers get code 213 on weekends and 212 on weekdays.
                    priplatek = dt_start.DayOfWeek == DayOfWeek.Saturday || dt_start.DayOfWeek == DayOfWeek.Sunday ? 213 : 212;
                    DetailSumace.PridatPriplatek(ref detailSumace, "presc_mimo_smenu", strSm.Delka, prac_str, null, dt_start, null, null, priplatek);
                }
                else if (dt_start.DayOfWeek == DayOfWeek.Saturday || dt_start.DayOfWeek == DayOfWeek.Sunday)
                {
                    DetailSumace.PridatPriplatek(ref detailSumace, "presc_mimo_smenu", strSm.Delka, prac_str, null, dt_start, null, null, 213);
                }
                else if (strSm.Delka > smena.Delka * prescasDelkaDne)
                {
                    DetailSumace.PridatPriplatek(ref detailSumace, "presc_mimo_smenu", Convert.ToInt32(strSm.Delka - smena.Delka * prescasDelkaDne), prac_str, null, dt_start, null, null, 212);
                }
                // The holiday check includes weekend holidays.
                if (kalendar.JeSvatekVcetneVikendoveho(dt_start))
                    DetailSumace.PridatPriplatek(ref detailSumace, "svatek", strSm.Delka, prac_str, null, dt_start, null, null, 217);
            }
            else if (kod == 10020 || kod == 10023)
            {
                // příplatky se přidávají jen směnařům
                if (Smenar(zam))
                {
                    // For the SR customer, Saturday and Sunday use separate codes 222 and 225.
                    // Elsewhere both weekend days use 222.
                    if (Zakaznik.IsSR())
                    {
                        if (dt_start.DayOfWeek == DayOfWeek.Saturday)
                        {
                            DetailSumace.PridatPriplatek(ref detailSumace, "sobota", strSm.Delka, prac_str, null, dt_start, null, null, 222); // sobota
                        }
                        else if (dt_start.DayOfWeek == DayOfWeek.Sunday)
                        {
                            DetailSumace.PridatPriplatek(ref detailSumace, "nedele", strSm.Delka, prac_str, null, dt_start, null, null, 225);// neděle
                        }
                    }
                    else
                    {
                        if (dt_start.DayOfWeek == DayOfWeek.Saturday || dt_start.DayOfWeek == DayOfWeek.Sunday)
                            DetailSumace.PridatPriplatek(ref detailSumace, "sobota", strSm.Delka, prac_str, null, dt_start, null, null, 222); // sobota
                    }
                    if (kalendar.JeSvatekVcetneVikendoveho(dt_start))
                        DetailSumace.PridatPriplatek(ref detailSumace, "svatek", strSm.Delka, prac_str, null, dt_start, null, null, 217);
                }
            }
        }

        internal static Nullable<short> ZmenaKodu(string typ_pripl, int kod)
        {
            if (Zakaznik.IsCurrent("MELBELOR"))
            {
                if (typ_pripl == "odpoledni" && kod == 142) return 264;
                if (typ_pripl == "nocni" && kod == 142) return 261;
                if (typ_pripl == "odpoledni" && kod == 151) return 263;
                if (typ_pripl == "nocni" && kod == 151) return 262;
                if (typ_pripl == "sobota" && kod == 142) return 222;
                if (typ_pripl == "nedele" && kod == 142) return 222;
                if (typ_pripl == "sobota" && kod == 151) return 223;
                if (typ_pripl == "nedele" && kod == 151) return 223;
            }
            return null;
        }


        public static bool SpecProjektyZaloznaInvest(decimal os_cislo, short cislo_pom, DateTime obdobi, out string rez_projekt, out string rez_projekt_nazev, out string rez_zakazka, out string rez_zakazka_nazev, out bool? priznak)
        {
            rez_projekt = string.Empty;
            rez_zakazka = string.Empty;
            rez_projekt_nazev = string.Empty;
            rez_zakazka_nazev = string.Empty;
            priznak = null;
            return false;
        }
        /// <summary>
        /// Přidá sloupec se jménem (sloupec + "1") jako Int64 a do něho převede hodnoty ze sloupce se jménem "sloupec" jako Int32
        /// </summary>
        /// <param name="table">1X DataTable se sloupcem "sloupec" </param>
        /// <param name="sloupec">1X Nazev sloupce s hodnotami Int32</param>
        public static void KonsolidujKladneZaporne(ref DataTable table, string sloupec)
        {
            //Změň sloupec - celkod na Int64
            if (table.Columns[sloupec].DataType != typeof(Int64))
            {
                table.Columns.Add(sloupec + "1", typeof(Int64));
                foreach (DataRow r in table.Rows)
                {
                    r[sloupec + "1"] = Convert.ToInt32(r[sloupec]);
                }
                table.Columns.Remove(sloupec);
                table.Columns[sloupec + "1"].ColumnName = sloupec;
            }
            // Only positive rows fund the offset, so when nothing is positive the table keeps its
            // negatives and zero rows are not removed either.
            Int64 sumaKladne = table.AsEnumerable().Where(aa => aa.Field<Int64>(sloupec) > 0).Sum(aa => aa.Field<Int64>(sloupec));
            if (sumaKladne > 0)
            {
                // konsolidace sumace.celkod
                Int64 zbyvaSumaKladne = sumaKladne;
                // Negatives are cancelled in Select order until the positive pool runs out.
                // Example: rows +100, -30, -90 give -30 to 0 (pool 70), then -90 to -20 (pool 0).
                foreach (DataRow r in table.Select(sloupec + "<0"))
                {
                    int cz = Convert.ToInt32(r[sloupec]);
                    if (Math.Abs(cz) <= zbyvaSumaKladne)
                    {
                        r[sloupec] = 0;
                        zbyvaSumaKladne += cz;
                    }
                    else
                    {
                        r[sloupec] = cz + zbyvaSumaKladne;
                        zbyvaSumaKladne = 0;
                    }
                    if (zbyvaSumaKladne == 0) break;
                }
                // The amount used on negatives is then taken off the positive rows in order. In
                // the example 100 minus 70 leaves +30, so +30 and -20 remain after zero rows are
                // removed.
                if (zbyvaSumaKladne != sumaKladne)
                {
                    Int64 kolikOdecistKladne = sumaKladne - zbyvaSumaKladne; // musim poodecitat to co bylo pouzito na slevy
                    foreach (DataRow r in table.Select(sloupec + ">0"))
                    {
                        Int64 cz = Convert.ToInt64(r[sloupec]);
                        if (cz <= kolikOdecistKladne)
                        {
                            r[sloupec] = 0;
                            kolikOdecistKladne -= cz;
                        }
                        else
                        {
                            r[sloupec] = cz - kolikOdecistKladne;
                            kolikOdecistKladne = 0;
                        }
                        if (kolikOdecistKladne == 0) break;
                    }
                }
                table.RemoveRows(sloupec + " is null or " + sloupec + "=0");
            }
        }

        /// <summary>
        /// Načte celkovou odpracovanou dobu ze sumace kódů docházky za zadané období pro pracovníka, případně jen pro zadané druhy poměrů.
        /// </summary>
        /// <param name="os_cislo">1X Osobní číslo pracovníka</param>
        /// <param name="ad_od"> 1X Datum</param>
        /// <param name="ad_do"> 1X Datum</param>
        /// <param name="aDruhPom"> 1O</param>
        /// <returns>Součet délek odpracovaných kódů</returns>
        public static int Odpracovano(decimal os_cislo, DateTime ad_od, DateTime ad_do, string aDruhPom)
        {
            bool jeDruhPom = !string.IsNullOrEmpty(aDruhPom);
            string sqlText = @"
                SELECT SUM(delka)
                FROM dch_kody_suma dchs
                " + (jeDruhPom ? @"LEFT JOIN prac_pom pp ON pp.os_cislo = dchs.os_cislo 
                                                        AND pp.cislo_pom = dchs.cislo_pom" : "") + @" 
                WHERE dchs.os_cislo = @os_cislo
                    AND datum BETWEEN @dat_od AND @dat_do
                    AND kod in (@kody)
                    " + (jeDruhPom ? "AND pp.druh_pom IN (@druh_pom)" : "");

            // The worked-time codes always include KodPrac, even when KodyPrac leaves it out.
            List<int> kody = Globals.DchKody.KodyPrac.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => Convert.ToInt32(aa)).ToList();
            if (!kody.Contains(Globals.DchKody.KodPrac))
                kody.Add(Globals.DchKody.KodPrac);

            var parametry = new ParametryPrikazu
                            {
                              new VelmeZoOsCislo(os_cislo),
                              new VelmeZoDatum("dat_od", ad_od),
                              new VelmeZoDatum("dat_do", ad_do),
                              new VelmeZo("kody", DbType.Int32, kody),
                              jeDruhPom ? new VelmeZo("druh_pom", DbType.String, aDruhPom) : null
                            };

            // With no matching rows the SUM is NULL, which is read with the default 0.
            var result = SqlPrikaz.ExecuteScalar<int>(sqlText, 0, ref parametry);

            return result;
        }

        /// <summary>
        /// Odpracovaná doba pracovníka za období bez omezení na druh poměru
        /// </summary>
        /// <param name="os_cislo">1X Osobní číslo pracovníka</param>
        /// <param name="ad_od">1X Datum od</param>
        /// <param name="ad_do">1X Datum do</param>
        /// <returns></returns>
        public static int Odpracovano(decimal os_cislo, DateTime ad_od, DateTime ad_do)
        {
            return Odpracovano(os_cislo, ad_od, ad_do, null);
        }

        /// <summary>
        /// Po načtení dat omezí kódy z parametru Kody7NasobekUvazku na sedminásobek hodinového úvazku za rok
        /// </summary>
        /// <param name="tabulka"> 1X Datová tabulka pro uvést do správného formátu</param>
        /// <param name="detailSumace"> 1X Odkaz na TDataSet datovou strukturu zdrojové tabulky </param>
        /// <param name="bDetail"> 1X upravovat i detailní tabulky absencí a odpracované doby</param>
        /// <param name="zam">2X Struktura zaměstnance nad kterým se pracuje</param>
        /// <param name="obdobi"> 2X zpracovávané období</param>
        internal static void UpravaDatPoNacteniWelnetixSK(TDataTable tabulka, TDataSet detailSumace, bool bDetail, StrZam zam, DateTime obdobi)
        {
            string kody7NasobekUvazku = Parametry.ParametrCti("Kody7NasobekUvazku");
            // kody, ktere se pocitaji jako 7*uvazek
            if (!string.IsNullOrEmpty(kody7NasobekUvazku))
            {
                // The yearly cap in minutes is seven times the hourly workload. Example: a
                // workload of 8 gives 8*7*60 = 3360 minutes. A null workload gives a cap of 0, so
                // every minute of these codes is cut.
                int kodDen = (int)(zam.PracPom.Hod_uvazek.GetValueOrDefault() * 7 * 60);
                List<Tuple<int, int>> skutecneCelkody = new List<Tuple<int, int>>();
                //neni leden, takze musim nacist i sumaci od zacatku roku
                if (obdobi.Month > 1)
                {
                    skutecneCelkody.AddRange(Dch_kody_suma.Retrieve(new List<decimal>() { zam.Os_cislo }, kody7NasobekUvazku, obdobi.PrvniDenRoku(), obdobi.AddMinutes(-1)).GroupBy(aa => aa.kod).Select(aa => new Tuple<int, int>(Convert.ToInt32(aa.Key), aa.Sum(bb => bb.delka))).ToList());
                }
                DataTable sumaceKody = detailSumace.Tables["sumace_kody"];
                DataTable absence = bDetail ? detailSumace.Tables["absence"] : null;
                foreach (int kod in kody7NasobekUvazku.Split(',').AsEnumerable().Select(aa => Convert.ToInt32(aa)).ToList())
                {
                    int sumKodPosledniObd = skutecneCelkody.FirstOrDefault(aa => aa.Item1 == kod)?.Item2 ?? 0;
                    var errbl = sumaceKody.AsEnumerable().Where(aa => aa.Field<int>("kod") == kod);
                    if (errbl.Count() > 0)
                    {
                        int sumCelyKod = (int)errbl.Sum(aa => aa.Field<Int64>("delka"));
                        // Only the excess over the cap is removed. Example: 3000 used earlier plus
                        // 600 now against 3360 gives an excess of 240, taken from the latest days
                        // first.
                        if (sumKodPosledniObd + sumCelyKod > kodDen)
                        {
                            //Upravy - sumace i barcode pokud jsou prekroceny dny v mesici
                            int kodRozdil = (sumKodPosledniObd + sumCelyKod) - kodDen;
                            foreach (DataRow r in sumaceKody.Select("kod=" + kod.ToString(), "datum desc"))
                            {
                                DateTime datum = Convert.ToDateTime(r["datum"]);
                                int delka = Convert.ToInt32(r["delka"]);
                                int puvodniDelka = delka;
                                int celkRozdil = 0;
                                if (kodRozdil >= delka)
                                {
                                    kodRozdil -= delka;
                                    celkRozdil += delka;
                                    delka = 0;
                                }
                                else
                                {
                                    delka -= kodRozdil;
                                    celkRozdil += kodRozdil;
                                    kodRozdil = 0;
                                }
                                r["delka"] = delka;
                                if (puvodniDelka != delka)
                                { // bylo zmeneno, odecist od absenci
                                    // Any minutes cut from a day's summary are also taken off that
                                    // day's absence and difference in the day table, so both views
                                    // stay consistent.
                                    DataRow[] drAbsence = tabulka.Select("den=#" + datum.ToString("yyyy-MM-dd 00:00:00") + "#");
                                    if (drAbsence.Length != 0)
                                    {
                                        drAbsence[0]["absence"] = Convert.ToInt32(drAbsence[0]["absence"]) - celkRozdil;
                                        drAbsence[0]["rozdil"] = Convert.ToInt32(drAbsence[0]["rozdil"]) - celkRozdil;
                                    }
                                }
                                if (kodRozdil == 0) break;
                            }
                        }
                    }
                    if (bDetail)
                    {
                        DataTable dtAbsence = detailSumace.Tables["absence"];
                        DataTable dtOdprac = detailSumace.Tables["abs_odprac"];

                        DataRow[] sumRadkyKod = sumaceKody.Select("kod=" + kod.ToString());
                        // After the cap, each day's detail absence and worked-time rows are
                        // trimmed so they never exceed the capped summary length for that code and
                        // day.
                        for (int i = 0; i < sumRadkyKod.Length; i++)
                        {
                            DateTime den = Convert.ToDateTime(sumRadkyKod[i]["datum"]);
                            int delkaKod = Convert.ToInt32(sumRadkyKod[i]["delka"]);
                            int sumKodDoApo = (int?)dtAbsence.AsEnumerable()?.Where(aa => aa.Field<int>("kod") == kod && aa.Field<DateTime>("cas_od") < den.PosledniMinuta() && aa.Field<DateTime>("cas_do") >= den.Date).Sum(aa => aa.Field<Int64>("delka")) ?? 0;
                            if (sumKodDoApo > delkaKod)
                            {
                                int sumKodOdecist = sumKodDoApo - delkaKod;
                                dtAbsence.OdecetHodnotOdSloupce("delka", sumKodOdecist, "kod=" + kod.ToString() + " and cas_od<=#" + den.ToString("yyyy-MM-dd 23:59:59") + "# and cas_do>=#" + den.ToString("yyyy-MM-dd 00:00:00") + "#", "cas_od desc");
                                dtAbsence.RemoveRows("kod=" + kod.ToString() + " and delka=0");
                            }
                            int sumKodDoOdprac = (int?)dtOdprac.AsEnumerable()?.Where(aa => aa.Field<int>("kod") == kod && aa.Field<DateTime>("datum") == den.Date).Sum(aa => aa.Field<Int64>("delka")) ?? 0;
                            if (sumKodDoOdprac > delkaKod)
                            {
                                int sumKodOdecist = sumKodDoOdprac - delkaKod;
                                dtOdprac.OdecetHodnotOdSloupce("delka", sumKodOdecist, "kod=" + kod.ToString() + " and datum=#" + den.ToString("yyyy-MM-dd 00:00:00") + "#", "");
                                dtOdprac.RemoveRows("kod=" + kod.ToString() + " and delka=0");
                            }
                        }
                    }
                    // Days whose code length dropped to zero are removed last, after the detail
                    // tables have been trimmed against them.
                    sumaceKody.RemoveRows("kod=" + kod.ToString() + " and delka=0");
                }
            }
        }
    }
}
