/*
 * Builds the HTML body of request notification e-mails, plus two standalone security e-mails. A
 * caller fills a TMailBody through a constructor and properties, then calls CreateBody. If
 * CreateBody finds a workflow template for the request, the result is in AlternateView. Otherwise
 * it is an HTML string in Text, laid out as a six-column table that shows only the rows whose
 * values are set. The shared state is the fields, which CreateBody reads and the template renderer
 * also receives through this instance. SecurityCodeEmailBody and AuthenticatorSecretKeySend ignore
 * those fields and return finished HTML built on GetStyleSecurityMail.
 */
using DocumentFormat.OpenXml.Drawing;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace AlriDor.Email
{
    /// <summary>
    /// Holds the values of one notification e-mail and renders them. Set the properties first, then
    /// call CreateBody, then read AlternateviewInicializovano to choose between AlternateView and
    /// Text.
    /// </summary>
    public class TMailBody
    {
        #region proměnné a vlastnosti


        /// <summary>
        /// Header title. The Titulek getter turns null into an empty string, so CreateBody can trim
        /// it without a null check.
        /// </summary>
        private String _titulek;
        private string _pozadavek;
        private string _udalost;
        private string _detail;
        /// <summary>
        /// Value of the reason row. An empty value, or one that trims to "!", leaves the row out.
        /// </summary>
        private string _duvod;
        /// <summary>
        /// Custom label for the reason row; when empty, CreateBody falls back to the translated
        /// default label.
        /// </summary>
        private string _duvodt;
        /// <summary>
        /// Value of the note row, with the same "!" suppression rule as _duvod.
        /// </summary>
        private string _poznamka;
        /// <summary>
        /// Custom label for the note row; an empty label means the translated default is used.
        /// </summary>
        private string _poznamkat;
        /// <summary>
        /// Personal number of the requester. Zero means no requester row is rendered.
        /// </summary>
        private decimal _oscislo;
        /// <summary>
        /// Employment relationship number; it is appended to the requester cell only when it has a
        /// value.
        /// </summary>
        private short? _cislo_pom;
        /// <summary>
        /// Date shown in the author row. An unset value (year 1) is replaced by today in
        /// CreateBody, and that replacement stays in the field afterwards.
        /// </summary>
        private DateTime _vlozeno;
        /// <summary>
        /// Only Styles.helpdesk makes GetStyle return CSS; any other value gives a page with no
        /// style block.
        /// </summary>
        private Styles _style;

        /// <summary>
        /// _op1 to _op9 are up to nine generic rows, rendered in numeric order. Each value pairs
        /// with the label field of the same number ending in "t", and an empty value leaves its row
        /// out.
        /// </summary>
        private string _op1;
        private string _op1t;
        /// <summary>
        /// Instructions row, rendered after the nine generic rows, with _pokynyt as an optional
        /// custom label.
        /// </summary>
        private string _pokyny;
        private string _pokynyt;
        private string _op2;
        private string _op2t;
        private string _op3;
        private string _op3t;
        private string _op4;
        private string _op4t;
        private string _op5;
        private string _op5t;
        private string _op6;
        private string _op6t;
        private string _op7;
        private string _op7t;
        private string _op8;
        private string _op8t;
        private string _op9;
        private string _op9t;
        /// <summary>
        /// A positive request id enables the workflow template lookup in CreateBody and the
        /// request-detail link in ZdrojEmailu.
        /// </summary>
        private int _id_pozadavku;
        /// <summary>
        /// The values "man" and "bezodkazu" override the link that ZdrojEmailu chooses; any other
        /// value has no effect there.
        /// </summary>
        private string _param;

        /// <summary>
        /// HTML built by CreateBody. It stays null when the template path is taken or when
        /// CreateBody returns false.
        /// </summary>
        private string _telo;
        private AlternateView _aview;
        /// <summary>
        /// True only after a template produced _aview, which tells the caller to use AlternateView
        /// instead of Text.
        /// </summary>
        private bool _aview_inicializovano = false;
        /// <summary>
        /// Remembers the potlacitSablony argument of the last CreateBody call so callers can read
        /// it back.
        /// </summary>
        private bool _potlacitSablony = false;

        private bool _potlacitOdeslani = false;

        /// <summary>
        /// Optional source of an extra bold message row, added near the end of the table when its
        /// message is not empty.
        /// </summary>
        private ASNotifEmailPozadavkySettings _ASNotifEmailPozadavkySettings;

        private DateTime? _as_limitCas;
        private string _as_stav;

        #endregion

        #region Konstruktory

        /// <summary>
        /// Unlike the other constructors, this one does not set _style to Styles.helpdesk, so the
        /// style is the enum's default value until Style is assigned.
        /// </summary>
        public TMailBody()
        {

        }

        /// <summary>
        /// Every constructor that takes a title defaults to the helpdesk style, except the
        /// five-argument one, which takes it explicitly.
        /// </summary>
        public TMailBody(String Titulek, decimal OsCislo, short? cislo_pom)
        {
            _titulek = Titulek;
            _oscislo = OsCislo;
            _cislo_pom = cislo_pom;
            _style = Styles.helpdesk;
        }

        public TMailBody(String Titulek, decimal OsCislo)
        {
            _titulek = Titulek;
            _oscislo = OsCislo;
            _style = Styles.helpdesk;
        }

        public TMailBody(string Titulek, string Pozadavek, decimal OsCislo)
        {
            _titulek = Titulek;
            _pozadavek = Pozadavek;
            _oscislo = OsCislo;
            _style = Styles.helpdesk;
        }

        public TMailBody(string Titulek, string Pozadavek, string Udalost, decimal OsCislo)
        {
            _titulek = Titulek;
            _pozadavek = Pozadavek;
            _udalost = Udalost;
            _oscislo = OsCislo;
            _style = Styles.helpdesk;

        }

        public TMailBody(string Titulek, string Pozadavek, string Udalost, decimal OsCislo, Styles Style)
        {
            _titulek = Titulek;
            _pozadavek = Pozadavek;
            _udalost = Udalost;
            _oscislo = OsCislo;
            _style = Style;
        }

        #endregion

        #region public


        /// <summary>
        /// klasický text e-mailu
        /// </summary>
        public string Text
        {
            // Null until CreateBody succeeds without a template, and reset to null at the start of
            // each CreateBody call.
            get { return _telo; }
        }

        /// <summary>
        /// Šablona HTML
        /// </summary>
        public AlternateView AlternateView
        {
            // Set only on the template path of CreateBody; null otherwise.
            get { return _aview; }
        }

        public bool AlternateviewInicializovano
        {
            get { return _aview_inicializovano; }
        }

        public bool PotlacitSablony
        {
            get { return _potlacitSablony; }
        }

        public string Titulek
        {
            // Returns an empty string instead of null, so callers and CreateBody can call string
            // methods on it.
            get
            {
                if (_titulek != null)
                {

                    return _titulek;
                }
                return string.Empty;
            }
            set { _titulek = value; }
        }

        /// <summary>
        /// Odesílatel - osobní číslo nebo skupinový mail
        /// </summary>
        public decimal OsCislo
        {
            // Also drives the requester row and the name lookups in CeleJmenoZadatele and
            // KmenoveStrediskoZadatele.
            get { return _oscislo; }
            set { _oscislo = value; }
        }

        public short? CisloPom
        {
            get { return _cislo_pom; }
            set { _cislo_pom = value; }
        }

        /// <summary>
        /// Název požadavku
        /// </summary>
        public String Pozadavek
        {
            get { return _pozadavek; }
            set { _pozadavek = value; }
        }

        /// <summary>
        /// Událost - zadáno
        /// </summary>
        public string Udalost
        {
            get { return _udalost; }
            set { _udalost = value; }
        }

        /// <summary>
        /// Left unset, it is filled with today's date by CreateBody.
        /// </summary>
        public DateTime Vlozeno
        {
            get { return _vlozeno; }
            set { _vlozeno = value; }
        }


        public string Detail
        {
            get { return _detail; }
            set { _detail = value; }
        }

        public string Duvod
        {
            get { return _duvod; }
            set { _duvod = value; }
        }

        public string DuvodT
        {
            get { return _duvodt; }
            set { _duvodt = value; }
        }

        public string Poznamka
        {
            get { return _poznamka; }
            set { _poznamka = value; }
        }

        public string PoznamkaT
        {
            get { return _poznamkat; }
            set { _poznamkat = value; }
        }

        /// <summary>
        /// Write-only; GetStyle reads the field that this setter assigns.
        /// </summary>
        public Styles Style
        {
            set { _style = value; }
        }

        public string OP1
        {
            get { return _op1; }
            set { _op1 = value; }
        }

        public string OP1T
        {
            get { return _op1t; }
            set { _op1t = value; }
        }

        public string Pokyny
        {
            get { return _pokyny; }
            set { _pokyny = value; }
        }

        public string PokynyT
        {
            get { return _pokynyt; }
            set { _pokynyt = value; }
        }


        public string OP2
        {
            get { return _op2; }
            set { _op2 = value; }
        }

        public string OP2T
        {
            get { return _op2t; }
            set { _op2t = value; }
        }

        public string OP3
        {
            get { return _op3; }
            set { _op3 = value; }
        }

        public string OP3T
        {
            get { return _op3t; }
            set { _op3t = value; }
        }

        public string OP4
        {
            get { return _op4; }
            set { _op4 = value; }
        }

        public string OP4T
        {
            get { return _op4t; }
            set { _op4t = value; }
        }

        public string OP5
        {
            get { return _op5; }
            set { _op5 = value; }
        }

        public string OP5T
        {
            get { return _op5t; }
            set { _op5t = value; }
        }

        public string OP6
        {
            get { return _op6; }
            set { _op6 = value; }
        }

        public string OP6T
        {
            get { return _op6t; }
            set { _op6t = value; }
        }

        public string OP7
        {
            get { return _op7; }
            set { _op7 = value; }
        }

        public string OP7T
        {
            get { return _op7t; }
            set { _op7t = value; }
        }

        public string OP8
        {
            get { return _op8; }
            set { _op8 = value; }
        }

        public string OP8T
        {
            get { return _op8t; }
            set { _op8t = value; }
        }

        public string OP9
        {
            get { return _op9; }
            set { _op9 = value; }
        }

        public string OP9T
        {
            get { return _op9t; }
            set { _op9t = value; }
        }

        public string Param
        {
            get { return _param; }
            set { _param = value; }
        }

        /// <summary>
        /// When not null, it replaces ZdrojEmailu as both the href and the visible text of the
        /// source row, even when it is empty.
        /// </summary>
        public string UrlOdkaz { get; set; }

        /// <summary>
        /// Each tuple becomes one link button: Item1 is the visible state label and Item2 the
        /// target URL. A null or empty list adds no row.
        /// </summary>
        public List<Tuple<string, string>> Tlacitka { get; set; }

        public string ZdrojEmailu
        {
            // Picks the source link in a fixed order: Param "man", then Param "bezodkazu", then a
            // positive IdPozadavku, then the current request URL. For example, Param "man" with
            // IdPozadavku 42 still gives the hours page, because Param is checked first.
            get
            {
                string src = "";

                if (Param == "man")
                {
                    src = AlriDor.Pozadavky.Pozadavek.UrlBaseExterni() + "/ZakSpec/ProjektyHodiny.aspx";
                }
                else if (Param == "bezodkazu")
                {
                    src = string.Empty;
                }
                else if (IdPozadavku > 0)
                {
                    src = AlriDor.Pozadavky.Pozadavek.BuildURLPozadavkuDetailExterni(IdPozadavku);
                }
                else
                {
                    // Outside an HTTP request HttpContext.Current is null, and the
                    // null-conditional chain then yields an empty string instead of throwing.
                    src = HttpContext.Current?.Request.Url.AbsoluteUri ?? string.Empty;
                }

                return src;
            }
        }

        public int IdPozadavku
        {
            get { return _id_pozadavku; }
            set { _id_pozadavku = value; }
        }

        public string CeleJmenoZadatele
        {
            get
            {
                // Looks up the name from OsCislo, the requester, at the time it is read.
                return AlriDor.Funkce.Pracovnik.CeleJmeno(OsCislo);
            }
        }

        public string CeleJmenoResitele
        {
            get
            {
                // Uses the logged-in user's personal number, not OsCislo, so it names whoever is
                // sending the e-mail.
                return AlriDor.Funkce.Pracovnik.CeleJmeno(Globals.OsCisloAktUser);
            }
        }

        public string KmenoveStrediskoZadatele
        {
            get
            {
                return AlriDor.Funkce.Pracovnik.KmenStr(OsCislo);
            }
        }

        public ASNotifEmailPozadavkySettings ASNotifEmailPozadavky
        {
            get { return _ASNotifEmailPozadavkySettings; }
            set { _ASNotifEmailPozadavkySettings = value; }
        }

        /// <summary>
        /// Only stored and exposed here; CreateBody does not read it.
        /// </summary>
        public bool PotlacitOdeslani
        {
            get { return _potlacitOdeslani; }
            set { _potlacitOdeslani = value; }
        }

        #endregion

        #region private


        private void GetLogo(string soubor)
        {


        }


        /// <summary>
        /// Chooses by the _style field, returning the helpdesk CSS block or an empty string for any
        /// other style.
        /// </summary>
        private string GetStyle(Styles styl)
        {
            string st = "";
            if (_style == Styles.helpdesk)
            {
                st = " <style type=\"text/css\">";
                st += "                      .body {font-size: 12px; font-family: Arial, Helvetica, sans-serif;";
                st += "                      \tbackground-color: #ffffff; color: #000000;";
                st += "                      \tmin-width: 750px; max-width: 1000px;}";
                st += "                      .body h1 {font-size: 14px; text-align: center;}";
                st += "                      .warning {color: red; font-size: 14px; font-weight: normal; text-align: center;}";
                st += "                      .box {border:1px solid #ddd;}";
                st += "                      .header {width:100%; height: 50px; background-color: #0653b1;}";
                st += "                      .content-header {font-weight: bold; font-size: 20px; font-family: Arial, Helvetica, sans-serif; padding: 0.75em 20px;";
                // The header text colour comes from the theme variable kscolor1text, so it follows
                // the configured colour scheme.
                st += "                      \t\t\t        color: " + F_Drawing.GetCssVar("kscolor1text") + "; text-align: left; display: contents;}";
                st += "                      .footer {text-align: center; padding: 1em;}";
                st += "                      .hr {opacity: 0.3;}";
                st += "                      .table {\tfont-size: 14px; font-family: Arial, Helvetica, sans-serif; border-collapse: collapse; width: 100%;}";
                st += "                      .table td {padding: 8px; text-align: left; border-bottom: 1px solid #ddd; font-size: 12px;}";
                st += "                      .table th {padding: 8px; text-align: left; border-bottom: 1px solid #ddd; font-size: 12px; border-right: 1px solid #ddd;}";
                st += "                      .right-border {border-right: 1px solid #ddd;}";
                st += "       </style>";
            }

            return st;
        }

        /// <summary>
        /// Fixed CSS shared by the two security e-mails. Its header text is white and
        /// right-aligned, and its table cells are centred, unlike the helpdesk style.
        /// </summary>
        private string GetStyleSecurityMail()
        {

            return " <style type=\"text/css\">" +
"                       .body {font-size: 12px; font-family: Arial, Helvetica, sans-serif;background-color: #ffffff; color: #000000; min-width: 750px; max-width: 1000px;}" +
"                      .body h1 {font-size: 14px; text-align: center;}" +
"                      .warning {color: red; font-size: 14px; font-weight: normal; text-align: center;}" +
"                      .box{border:1px solid #ddd;}" +
"                      .header{width:100%; height: 50px; background-color: #0653b1;}" +
"                      .content-header{font-weight: bold; font-size: 20px; font-family: Arial, Helvetica, sans-serif; padding: 0.75em 20px;color: white; text-align: right; display: contents;}" +
"                      .hr{opacity: 0.3;}" +
"                      .footer{text-align: center; padding: 1em;}" +
"                      .table {font-size: 12px; font-family: Arial, Helvetica, sans-serif; border-collapse: collapse; width: 100%;}" +
"                      .table th, td {padding: 8px; text-align: center;}" +
"       </style>";

        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns true when a body was produced, either from a template or as HTML in Text.
        /// Returns false when the title, detail and first generic row are all empty. Each call
        /// clears the previous output first, so one instance can be rendered again after its
        /// properties change.
        /// </summary>
        public bool CreateBody(bool potlacitSablony = false, Encoding encoding = null)
        {

            // Without an explicit encoding, the default comes from TMailClientConfig; its WebName
            // is what the HTML meta charset later declares.
            if (encoding == null)
            {
                TMailClientConfig configMail = new TMailClientConfig();
                encoding = configMail.Encoding; //initializes default encoding
            }

            // Clearing the output and flag first keeps a previous call's Text or AlternateView
            // from being read alongside a new result.
            _telo = null;
            _aview = null;
            _aview_inicializovano = false;
            _potlacitSablony = potlacitSablony;

            System.Collections.Generic.Dictionary<string, string> slovnik;


            // The template path runs only for a positive request id when templates are not
            // suppressed. If the workflow has no template id, execution falls through to the
            // built-in HTML layout.
            if (_id_pozadavku > 0 && !potlacitSablony)
            {
                _aview = null;

                var wfm = new AlriDor.Pozadavky.WorkflowMaster(_id_pozadavku, string.Empty, null);

                if (wfm.GetIdSablony > 0)
                {
                    // The template receives this instance, so it can read the properties set on
                    // it. The method returns right away, leaving Text null.
                    var sablonaMaila = new AlriDor.Workflow.SablonaEmailu(wfm.GetIdSablony.Value, this);

                    _aview = sablonaMaila.CreateSyntax(encoding);
                    _aview_inicializovano = true;
                    return true;
                }
            }


            // Year 1 marks the DateTime default, meaning no date was set.
            if (_vlozeno.Year == 1) _vlozeno = DateTime.Today;

            // Tests the raw _titulek, not Titulek. For example, a body with only Pozadavek and
            // OsCislo set returns false and Text stays null.
            if (string.IsNullOrEmpty(_titulek) && string.IsNullOrEmpty(_detail) && string.IsNullOrEmpty(_op1))
                return false;

            //SLovník ceských překladů, které se převedou do telesa e-mailu
            slovnik = new System.Collections.Generic.Dictionary<string, string>();
            // Each key maps to a bracketed marker, which the loop below replaces with text from
            // the global resources.
            slovnik.Add("pozadavek", "[%Požadavek%]");
            slovnik.Add("zadatel", "[%Žadatel%]");
            slovnik.Add("udalost", "[%Událost%]");
            slovnik.Add("detail", "[%Detail%]");
            slovnik.Add("poznamka", "[%Poznámka%]");
            slovnik.Add("autor", "[%Změnil%]");
            slovnik.Add("vlozeno", "[%Datum změny%]");
            slovnik.Add("os_cislo", "[%Osobní číslo%]");
            slovnik.Add("aut_gen", "[%Automaticky vygenerováno%]");
            slovnik.Add("neodpovidej", "[%Prosím neodpovídejte na tento e-mail%]");
            slovnik.Add("duvod", "[%Důvod%]");
            slovnik.Add("obecna_polozka", "[%Obecná položka%]");
            slovnik.Add("pokyny", "[%Pokyny%]");
            slovnik.Add("zdroj", "[%Zdroj%]");
            slovnik.Add("cislo_pom", "[%Číslo poměru%]");
            slovnik.Add("bezpec_info", "[%Upozornění. Nepřeposílejte nikomu tento email ani jeho obsah. Přeposláním by mohlo dojít k úniku citlivých dat dle Nařízení Evropského parlamentu a Rady (EU) 2016/679 a zákona č. 110/2019 Sb., o zpracování osobních údajů.%]");
            slovnik.Add("prepnout_poz", "[%Přepnout požadavek do stavu%]");

            //převod e-mailu na češtinu
            foreach (var klic in slovnik.Keys.ToList())
            {
                slovnik[klic] = ReadGlobalResource.ZmenaTextu(slovnik[klic]);
            }




            // The whole page is built by appending strings, in the order the rows must appear.
            _telo = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">";
            _telo += "<html>";
            _telo += "   <head>";
            // Declares the same charset that the caller's encoding or the configured default uses.
            _telo += "       <meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + encoding.WebName + "\">";
            _telo += "       <title>VALSANO portál</title>";
            _telo += GetStyle(_style);
            _telo += "   </head>";
            _telo += "   <body class=\"body\">";
            _telo += "    <div class=\"box\">";

            // The header background comes from the theme variable kscolor1.
            _telo += "       <div class=\"header\" style=\"padding-bottom: 20px; background: " + F_Drawing.GetCssVar("kscolor1") + "\">";
            _telo += "        <table class=\"table\" >";
            _telo += "       <tr>";
            _telo += "               <td style=\"border:none; text-align:left; padding-right:20px;\">";
            _telo += "              <p class=\"content-header\">" + Titulek.Trim() + "</p>";


            _telo += "        </td></tr></table></div>";
            _telo += "    <div class=\"content-block\" >";
            _telo += "               <table class=\"table\">";
            _telo += "                   <colgroup>";
            // Six columns: the event row fills all six cells, while the other rows use one header
            // cell plus a cell spanning five.
            _telo += "                       <col width=\"16%\">";
            _telo += "                       <col width=\"28%\">";
            _telo += "                       <col width=\"12%\">";
            _telo += "                       <col width=\"14%\">";
            _telo += "                       <col width=\"14%\">";
            _telo += "                       <col width=\"12%\">";
            _telo += "                   </colgroup>";
            _telo += "                   <tbody>";


            if (!string.IsNullOrEmpty(_pozadavek))
            {
                _telo += "                       <tr>";
                _telo += "                           <th>" + slovnik["pozadavek"] + ":</th>";
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _pozadavek + "</td>";
                _telo += "                       </tr>";
            }
            // Requester row: the bold full name, the lower-cased personal-number label and the
            // number, then the relationship label and value when _cislo_pom is set.
            if (_oscislo != 0)
            {
                _telo += "                       <tr>";
                _telo += "                           <th>" + slovnik["zadatel"] + ":</th>";
                var zadatel = "<b>" + AlriDor.Funkce.Pracovnik.CeleJmeno(_oscislo) + "</b> " + slovnik["os_cislo"].ToLower() + " " + _oscislo.ToString();

                zadatel += !_cislo_pom.HasValue ? "" : " " + slovnik["cislo_pom"] + ": " + _cislo_pom.ToString();

                // Adds the requester's home cost centre only for one customer recognised by
                // Zakaznik.IsCurrent. A null cost centre leaves empty text inside the parentheses.
                if (Zakaznik.IsCurrent("EVNODEX"))
                {
                    var kmStr = AlriDor.Funkce.Pracovnik.KmenStr(_oscislo);
                    zadatel += " ([%Kmen. středisko%] " + (kmStr == null ? String.Empty : kmStr) + ")";
                }
                

                _telo += "                           <td colspan=\"5\" class=\"s\">" + zadatel + "</td>";
                _telo += "                       </tr>";
            }

            // The event row also carries the author (the logged-in user) and the date, formatted
            // as a short date in the current culture.
            if (!string.IsNullOrEmpty(_udalost))
            {

                _telo += "                       <tr>";
                _telo += "                           <th>" + slovnik["udalost"] + ":</th>";
                _telo += "                           <td class=\"s\"><b>" + (_udalost == null ? "" : _udalost.Trim()) + "</b></td>";
                _telo += "                           <th style=\"text-align:end;\">" + slovnik["autor"] + ":</th>";
                var autor = AlriDor.Funkce.Pracovnik.CeleJmeno(Globals.OsCisloAktUser);
                _telo += "                           <td class=\"s\">" + autor + "</td>";
                _telo += "                           <th style=\"text-align:end;\">" + slovnik["vlozeno"] + ":</th>";
                _telo += "                           <td class=\"s\">" + _vlozeno.ToString("d") + "</td>";
                _telo += "                       </tr>";
            }

            if (!string.IsNullOrEmpty(_detail))
            {

                _telo += "                       <tr>";
                _telo += "                           <th>" + slovnik["detail"] + ":</th>";
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _detail + "</td>";
                _telo += "                       </tr>";
            }

            // A value of "!" (surrounding spaces allowed) suppresses the row; for example, " ! "
            // trims to "!" and is skipped.
            if (!string.IsNullOrEmpty(_duvod) && _duvod.Trim() != "!")
            {
                _telo += "                       <tr>";

                // A custom label from DuvodT wins over the translated default label.
                if (string.IsNullOrEmpty(_duvodt))
                {

                    _telo += "                           <th>" + slovnik["duvod"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _duvodt + ":</th>";
                }

                _telo += "                           <td colspan=\"5\" class=\"s\">" + _duvod + "</td>";
                _telo += "                       </tr>";
            }

            if (!string.IsNullOrEmpty(_poznamka) && _poznamka.Trim() != "!")
            {
                _telo += "                       <tr>";
                if (string.IsNullOrEmpty(_poznamkat))
                {

                    _telo += "                           <th>" + slovnik["poznamka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _poznamkat + ":</th>";
                }

                _telo += "                           <td colspan=\"5\" class=\"s\">" + _poznamka + "</td>";
                _telo += "                       </tr>";

            }
            // The nine generic rows all repeat this pattern: the row is skipped when its value is
            // empty, and the label comes from the matching "t" field or the translated generic
            // label.
            if (!string.IsNullOrEmpty(_op1))
            {
                _telo += "                       <tr>";

                if (string.IsNullOrEmpty(_op1t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op1t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op1 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op2))
            {
                _telo += "                       <tr>";

                if (string.IsNullOrEmpty(_op2t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op2t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op2 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op3))
            {
                _telo += "                       <tr>";

                if (string.IsNullOrEmpty(_op3t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op3t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op3 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op4))
            {
                _telo += "                       <tr>";
                if (string.IsNullOrEmpty(_op4t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op4t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op4 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op5))
            {
                _telo += "                       <tr>";

                if (string.IsNullOrEmpty(_op5t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op5t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op5 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op6))
            {
                _telo += "                       <tr>";

                if (string.IsNullOrEmpty(_op6t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op6t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op6 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op7))
            {
                _telo += "                       <tr>";
                if (string.IsNullOrEmpty(_op7t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op7t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op7 + "</td>";
                _telo += "                       </tr>";

            }

            if (!string.IsNullOrEmpty(_op8))
            {
                _telo +=
                    "                       <tr>";
                if (string.IsNullOrEmpty(_op8t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op8t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op8 + "</td>";
                _telo += "                       </tr>";
            }

            if (!string.IsNullOrEmpty(_op9))
            {
                _telo += "                       <tr>";
                if (string.IsNullOrEmpty(_op9t))
                {

                    _telo += "                           <th>" + slovnik["obecna_polozka"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _op9t + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _op9 + "</td>";
                _telo += "                       </tr>";

            }

            // Instructions follow the generic rows and use their own translated default label.
            if (!string.IsNullOrEmpty(_pokyny))
            {
                _telo += "                       <tr>";
                if (string.IsNullOrEmpty(_pokynyt))
                {
                    _telo += "                           <th>" + slovnik["pokyny"] + ":</th>";
                }
                else
                {
                    _telo += "                           <th>" + _pokynyt + ":</th>";
                }
                _telo += "                           <td colspan=\"5\" class=\"s\">" + _pokyny + "</td>";
                _telo += "                       </tr>";
            }

            // Runs exactly when the event row was skipped, so the author and date always appear
            // once, either in the event row or here.
            if (string.IsNullOrEmpty(_udalost))
            {
                _telo += "                       <tr>";
                _telo += "                           <th>" + slovnik["autor"] + ":</th>";
                _telo += "                           <td colspan=\"3\" class=\"s\">" + AlriDor.Funkce.Pracovnik.CeleJmeno(Globals.OsCisloAktUser) + "</td>";
                _telo += "                           <th>" + slovnik["vlozeno"] + ":</th>";
                _telo += "                           <td class=\"s\">" + _vlozeno.ToString("d") + "</td>";
                _telo += "                       </tr>";
            }

            // One row holding all the state-switch buttons, in list order.
            if (Tlacitka != null && Tlacitka.Count > 0)
            {
                _telo += "                       <tr>";
                _telo += "                           <th>" + slovnik["prepnout_poz"] + ":</th>";
                _telo += "                           <td colspan=\"5\" class=\"s\">";
                foreach (var tlacitko in Tlacitka)
                {
                    var stav = tlacitko.Item1;
                    var url = tlacitko.Item2;
                    // Inline styles place each link as a fixed-width button; the label is Item1
                    // and the target is Item2.
                    _telo += "        <a href=\"" + url + "\" style=\"display: inline-block; margin: 5px; padding: 10px 20px; background-color: #007bff; color: white; text-decoration: none; border-radius: 5px; width: 150px; text-align: center; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; font-weight: bold; font-size: 14px;\">" + stav + "</a>";
                }
                _telo += "                           </td>";
                _telo += "                       </tr>";
            }

            if (ASNotifEmailPozadavky != null)
            {
                // The message is built at render time, and an empty result adds no row.
                var infoPozadavky = ASNotifEmailPozadavky.CreateMessage();
                if (!string.IsNullOrEmpty(infoPozadavky))
                {

                    _telo += "                       <tr>";
                    _telo += "                           <td colspan=\"6\" class=\"s\"><b>" + infoPozadavky + "</b></td>";
                    _telo += "                       </tr>";
                }
            }

            // The source row is always present. With UrlOdkaz null and ZdrojEmailu empty (Param
            // "bezodkazu"), it holds an empty link.
            _telo += "                       <tr>";
            _telo += "                           <th>" + slovnik["zdroj"] + ":</th>";
            // ZdrojEmailu is evaluated twice, once for the href and once for the text, so both
            // come from the same rules.
            _telo += "                           <td colspan=\"5\" class=\"s\"><a href=\"" + (UrlOdkaz == null ? ZdrojEmailu : UrlOdkaz) + "\" target=\"obveria\">" + (UrlOdkaz == null ? ZdrojEmailu : UrlOdkaz) + "</a></td>";
            _telo += "                       </tr>";
            _telo += "                       <tr>";
            // Data-protection notice spanning all six columns, taken from the translated
            // bezpec_info text.
            _telo += "<td colspan=\"6\" style=\"font-style: italic;\">" + slovnik["bezpec_info"] + "</td>";
            _telo += "                       </tr>";
            _telo += "                   </tbody>";
            _telo += "           </table>";
            _telo += "  <p class=\"warning\">" + slovnik["aut_gen"] + ". " + slovnik["neodpovidej"] + "!</p>";
            _telo += "       <p class=\"footer\">" + "Copyright © " + DateTime.Now.Year + " VALSANO - program, spol. s.r.o.</p>";
            _telo += "   </div>";
            _telo += "   </div>";
            _telo += "   </body>";
            _telo += "</html>";

            return true;

        }


        /// <summary>
        /// Builds a standalone HTML e-mail showing the code kod in large spaced letters. It does
        /// not use any instance fields, and it always declares UTF-8 whatever encoding the mail is
        /// sent with.
        /// </summary>
        public string SecurityCodeEmailBody(string kod)
        {
            string telo = "";
            telo = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">";
            telo += "<html>";
            telo += "   <head>";
            telo += "       <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">";
            telo += "       <title>VALSANO portál</title>";
            telo += GetStyleSecurityMail();
            telo += "   </head>";
            telo += "   <body class=\"body\">";
            telo += "       <div class=\"box\" >";
            telo += "       <div class=\"header\" style=\"padding-bottom: 20px;\" >";
            telo += "          <table class=\"table\" bgcolor=\"#0653b1\"> ";
            telo += "               <tr>";
            telo += "               <td style=\"border: none; text-align: left; padding-left: 20px;\">";
            // Every visible label goes through ReadGlobalResource.ZmenaTextu, so the text follows
            // the portal's language resources.
            telo += "       <p class=\"content-header\">" + ReadGlobalResource.ZmenaTextu("[%Autorizační kód%]") + "</p>";
            telo += "       </td>";
            telo += "       </tr></table></div>";
            telo += "       <div class=\"content-block\" style=\" padding: 20px 20px 0px 20px;\">";
            telo += "           <table class=\"table\"> <tbody><tr>";
            telo += "             <td style=\"font-size: 25px; font-weight: bold; letter-spacing:0.5em;\">" + kod + "</td></tr>";
            telo += "            <tr><td>" + ReadGlobalResource.ZmenaTextu("[%Tento kód zadejte v portálu%]") + " </td></tr>";
            telo += "           </tbody></table>";
            telo += "       <hr class=\"hr\"> ";
            telo += "       <p class=\"warning\">" + ReadGlobalResource.ZmenaTextu("[%Automaticky vygenerováno%]") + "." + ReadGlobalResource.ZmenaTextu("[%Prosím neodpovídejte na tento e-mail%]") + "!</p>";
            telo += "       <p class=\"footer\">" + "Copyright © " + DateTime.Now.Year + " VALSANO Program s.r.o.</p>";
            telo += "      </div></div>";
            telo += "     </body></html>";
            return telo;
        
    }

        
        /// <summary>
        /// Builds a standalone HTML e-mail with a QR image and the secret key as text, for setting
        /// up an authenticator app; like SecurityCodeEmailBody, it ignores the instance fields.
        /// </summary>
        public string AuthenticatorSecretKeySend(string img, string secretKey)
        {
            string telo = "";
            telo = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">";
            telo += "<html>";
            telo += "   <head>";
            telo += "       <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">";
            telo += "       <title>VALSANO portál</title>";
            telo += GetStyleSecurityMail();
            telo += "   </head>";
            telo += "   <body class=\"body\">";
            telo += "       <div class=\"box\" >";
            telo += "       <div class=\"header\" style=\"padding-bottom: 20px;\" >";
            telo += "          <table class=\"table\" bgcolor=\"#0653b1\"> ";
            telo += "               <tr>";
            telo += "               <td style=\"border: none; text-align: left; padding-left: 20px;\">";
            telo += "       <p class=\"content-header\">" + ReadGlobalResource.ZmenaTextu("[%Tajný klíč pro Authenticator%]") + "</p>";
            telo += "       </td>";
            telo += "       </tr></table></div>";
            telo += "       <div class=\"content-block\" style=\" padding: 20px 20px 0px 20px;\">";
            telo += "           <table class=\"table\"> <tbody><tr>";
            telo += "            <tr><td>" + ReadGlobalResource.ZmenaTextu("[%Do Vámi vybrané aplikace Authenticator ve vašem telefonu načtěte QR kód, nebo zadejte tajný klíč ručně.%]") + " </td></tr>";
            // img is written unquoted as the src value, so it must contain no spaces or quotes for
            // the browser to read the attribute whole.
            telo += "             <tr><td><img style='width:250px;height:250px;' src=" + img + " alt='Red dot'/></ td ></tr>";
            // The secret key is shown as given, so the user can type it in by hand if the QR code
            // cannot be scanned.
            telo += "             <tr><td style=\"font-size: 25px; font-weight: bold;\">" + secretKey + "</td></tr>";
            telo += "            <tr><td>" + ReadGlobalResource.ZmenaTextu("[%Nyní můžete ověřovat přihlášení pomocí číselného kódu generovaného ve Vaší mobilní aplikaci.%]") + " </td></tr>";
            telo += "           </tbody></table>";
            telo += "       <hr class=\"hr\"> ";
            telo += "       <p class=\"warning\">" + ReadGlobalResource.ZmenaTextu("[%Automaticky vygenerováno%]") + "." + ReadGlobalResource.ZmenaTextu("[%Prosím neodpovídejte na tento e-mail%]") + "!</p>";
            telo += "       <p class=\"footer\">" + "Copyright © " + DateTime.Now.Year + " VALSANO Program s.r.o.</p>";
            telo += "      </div></div>";
            telo += "     </body></html>";
            return telo;
        }

        #endregion

        /// <summary>
        /// Sets only the title and the helpdesk style; every other value is left at its default
        /// until a property sets it.
        /// </summary>
        public TMailBody(String Titulek)
        {
            _titulek = Titulek;
            _style = Styles.helpdesk;
        }
    }
}
