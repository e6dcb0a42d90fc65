/*
 * Draws one box of a system schema as an absolutely positioned HTML table whose rows are described
 * by StrSystemSchemaParam. All data loading happens in the constructor. For Typ 1, getTextRadku
 * builds each configured row of a workplace from its attributes, employee names or a six-column
 * code summary; for Typ 4, the box shows a tree name. Every row yields a list of strings plus its
 * row code, kept in two parallel lists. Render then turns each row into a cell holding a nested
 * one-row table, one inner cell per string. Extra height needed by wrapped employee lists is
 * summed into KorekceVysky while the rows are built, so it is known before rendering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using AlriDor.PracovniMista;
using AlriDor.Data;
using AlriDor.Funkce;


namespace AlriDor.Systemizace
{
    public class SystemSchemaChlivek : WebControl
    {
        #region constructor and fields

        /// <summary>
        /// Set once in the constructor; Param exposes it without a setter.
        /// </summary>
        StrSystemSchemaParam _param;
        List<SystemSchemaChlivek> _podrizene;
        /// <summary>
        /// One entry per row of Param.Radky, in the same order. Each entry is a List&lt;string&gt;
        /// stored as object, and Render casts it back.
        /// </summary>
        List<object> _radky;
        /// <summary>
        /// Row code (StrSystemSchemaRadek.Cislo) for each entry of _radky; Typ 4 rows always get 0.
        /// Render uses an all-zero list to choose the background.
        /// </summary>
        List<int> _cisla;
        #endregion
        #region properties
        public List<SystemSchemaChlivek> Podrizene
        {
            get { return _podrizene; }
            set { _podrizene = value; }
        }
        public StrSystemSchemaParam Param
        {
            get { return _param; }
        }

        /// <summary>
        /// Left, Top and the two height corrections live in ViewState so they survive postbacks. An
        /// unset value reads as Unit.Empty, which Render leaves out of the styles.
        /// </summary>
        public Unit Left
        {
            get { if (ViewState["Left"] != null)
                    return (Unit)ViewState["Left"];
                else
                    return Unit.Empty;
            }
            set 
            {
                ViewState["Left"] = value;
            }
        }
        public Unit Top
        {
            get
            {
                if (ViewState["Top"] != null)
                    return (Unit)ViewState["Top"];
                else
                    return Unit.Empty;
            }
            set { ViewState["Top"] = value; }
        }
        
        /// <summary>
        /// Pixel height added for wrapped rows. getTextRadku adds to it for codes 32 and 33,
        /// starting from Unit.Empty, whose Value is 0.
        /// </summary>
        public Unit KorekceVysky
        {
            get
            {
                if(ViewState["KorekceVysky"] != null)
                    return (Unit)ViewState["KorekceVysky"];
                else
                    return Unit.Empty;
            }
            set
            {
                ViewState["KorekceVysky"] = value;
            }
        }

        public Unit KorekceVyskyPodrizenych
        {
            get
            {
                if(ViewState["KorekceVyskyPodrizenych"] != null)
                    return (Unit)ViewState["KorekceVyskyPodrizenych"];
                else
                    return Unit.Empty;
            }
            set
            {
                ViewState["KorekceVyskyPodrizenych"] = value;
            }
        }
        #endregion
        #region much_informations

        /// <summary>
        /// Loads all row data at once, so the database queries run when the control is created, not
        /// when it renders.
        /// </summary>
        public SystemSchemaChlivek(StrSystemSchemaParam param)
        {
            this._param = param;
            this._radky = new List<object>();
            this._cisla = new List<int>();
            this.DataProRadky(
            ref this._radky, ref this._cisla, param);
        }

        /// <summary>
        /// Fills both lists in step, one text list and one code per row. Only Typ 1 and Typ 4 add
        /// entries. Render reads one entry per row of Param.Radky, so a box with configured rows
        /// needs one of these two types.
        /// </summary>
        public void DataProRadky(ref List<object> radky, ref List<int> cislaRadku, StrSystemSchemaParam param)
        {
            if (param.Typ == 1)
            {
                // For Typ 1, IdPracmista identifies the workplace and Datum is the date it is read
                // for.
                PracMisto pmSource = new PracMisto(param.IdPracmista, param.Datum);

                // The loop index is passed as the row's order number; getParamRadku matches it
                // against Poradi, not against the list position.
                for (Int16 i = 0; i < param.Radky.Count; i++)
                {
                    int cislo;
                    radky.Add(this.getTextRadku(i, pmSource, param.Datum, out cislo));
                    cislaRadku.Add(cislo);
                }
            }
            if (param.Typ == 4)
            {
                for(Int16 i=0; i<param.Radky.Count; i++)
                {
                    List<string> tmp = new List<string>();

                    // A Typ 4 box shows the tree name only on its first row. The other rows hold a
                    // non-breaking space so they keep their height.
                    if (i == 0)
                    {
                        // Falls back to an empty string when no tree matches; the id is formatted
                        // by SqlPrikaz.ValueToString.
                        string tmp1 = SqlPrikaz.ExecuteScalarString("select naz_stromu from system_stromy where id_stromu =" + SqlPrikaz.ValueToString(param.IdPracmista), string.Empty, true);

                        tmp.Add(tmp1);
                    }
                    else
                    {
                        tmp.Add("&nbsp;");
                    }
                    cislaRadku.Add(0);
                    radky.Add(tmp);
                }
            }
        }
        #endregion
        #region rendering

        protected override void Render(HtmlTextWriter writer)
        {
            bool minulost = false;
            // Also true for a box with no rows, because an empty FindAll result has the same count
            // as an empty list. Typ 4 boxes always take this branch.
            if (_cisla.FindAll(delegate(int pp) 
                {
                    return pp == 0; 
                }).Count == _cisla.Count)
            {
                minulost = true;
            }
            Table tb1 = new Table();

            tb1.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
            tb1.Style.Add(HtmlTextWriterStyle.BorderWidth, "2px");
            tb1.Style.Add(HtmlTextWriterStyle.BorderColor, "black");

            // The first colour marks boxes whose every row code is 0; all others get the second.
            if (minulost)
            {
                tb1.Style.Add(HtmlTextWriterStyle.BackgroundColor,
                         ColorTranslator.ToHtml(Color.FromArgb(197, 236, 79)));
            }
            else
            {
                tb1.Style.Add(HtmlTextWriterStyle.BackgroundColor,
                ColorTranslator.ToHtml(Color.FromArgb(255, 255, 192)));
            }

            tb1.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            // Absolute positioning with Left and Top places the box relative to its positioned
            // container. The z-index keeps it above lower layers.
            tb1.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            tb1.Style.Add(HtmlTextWriterStyle.ZIndex, "11");
            if (!Left.IsEmpty)
                tb1.Style.Add(HtmlTextWriterStyle.Left, Left.ToString());
            if (!Top.IsEmpty)
                tb1.Style.Add(HtmlTextWriterStyle.Top, Top.ToString());

            if (!Height.IsEmpty)
                tb1.Style.Add(HtmlTextWriterStyle.Height, Height.ToString());
            if (!Width.IsEmpty)     
                tb1.Style.Add(HtmlTextWriterStyle.Width, Width.ToString());

            for (Int16 i = 0; i < Param.Radky.Count; i++)
            {
                List<string> texty = (List<string>)this._radky[i];
                int cislo = this._cisla[i];

                TableRow tr = new TableRow();
                TableCell td = this._createTd();
                // The cell returned by createCell replaces the one from _createTd, so the outer
                // cell carries only the styles createCell sets.
                td = createCell(texty, Param.Radky[i], writer, cislo);

                tr.Cells.Add(td);
                tb1.Rows.Add(tr);
            }

            tb1.RenderControl(writer);
        }
        /// <summary>
        /// Template for inner cells: a fixed 15px height, the box width SirkaChlivku in pixels, and
        /// no wrapping.
        /// </summary>
        private TableCell _createTd()
        {
            TableCell td = new TableCell();
            td.Style.Add(HtmlTextWriterStyle.Height, "15px");
            td.Style.Add(HtmlTextWriterStyle.Width, this._param.SirkaChlivku.ToString() + "px");
            td.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            return td;
        }
        /// <summary>
        /// Builds the outer cell as a wrapper around a full-width one-row table. Every non-empty
        /// string becomes its own inner cell, holding a LinkButton clipped by a nowrap panel. For
        /// code 102, empty strings are kept as well and shown as a non-breaking space, so its six
        /// columns stay aligned.
        /// </summary>
        private TableCell createCell(List<string> texty, StrSystemSchemaRadek polozka, HtmlTextWriter writer, int cislo)
        {
            bool napis = false;
            TableCell td = new TableCell();

            td.Style.Add(HtmlTextWriterStyle.FontFamily, "'Arial CE', Arial, 'Helvetica CE', Helvetica, sans-serif");
            td.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            Table hl = new Table();
            hl.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            hl.Attributes.Add("width", "100%");

            TableRow tr = new TableRow();
            hl.Rows.Add(tr);
            for (int i = 0; i < texty.Count; i++)
            {
                string text = texty[i];

                if ((!string.IsNullOrEmpty(text)) || (cislo == 102))
                {
                    TableCell tdHor = this._createTd();
                    
                    LinkButton lb = null;

                    lb = new LinkButton();
                    lb.Text = text;
                    lb.ToolTip = text;
                    if (cislo == 102 && lb.Text == "")
                        lb.Text = "&nbsp;";

                    Panel pnl = new Panel();
                    pnl.Style.Add(HtmlTextWriterStyle.Overflow, "hidden");
                    pnl.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");

                    // Code 102 draws bordered, centred mini-columns. Column 2, which holds the
                    // attribute 63 code list, is SirkaChlivku/6 + 5 wide and the others
                    // SirkaChlivku/6 - 1, using integer division. With SirkaChlivku 120 that gives
                    // 25px plus five columns of 19px, 120px in total.
                    if (cislo == 102)
                    {
                        td.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                        tdHor.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                        tdHor.Style.Add(HtmlTextWriterStyle.BorderColor, "black");
                        tdHor.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
                        tdHor.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
                        tdHor.Attributes.Add("align", "center");

                        if (i == 2)
                        {

                            pnl.Style.Add(HtmlTextWriterStyle.Width, ((this._param.SirkaChlivku / 6) + 5).ToString() + "px");
                            tdHor.Style.Add(HtmlTextWriterStyle.Width, ((this._param.SirkaChlivku / 6) + 5).ToString() + "px");
                        }
                        else
                        {
                            pnl.Style.Add(HtmlTextWriterStyle.Width, ((this._param.SirkaChlivku / 6) - 1).ToString() + "px");
                            tdHor.Style.Add(HtmlTextWriterStyle.Width, ((this._param.SirkaChlivku / 6) - 1).ToString() + "px");
                        }
                    }
                    else
                        pnl.Style.Add(HtmlTextWriterStyle.Width, this._param.SirkaChlivku.ToString() + "px");

                    pnl.Controls.Add(lb);
                    tdHor.Controls.Add(pnl);
                    tr.Cells.Add(tdHor);
                    napis = true;
                }
            }

            // If no string was shown, a single spacer cell keeps the row from collapsing.
            if (!napis)
            {
                TableCell td1 = _createTd();
                td1.Text = "&nbsp;";
                tr.Cells.Add(td1);
            }

            td.Controls.Add(hl);
            return td;
        }
        /// <summary>
        /// Estimates the rendered width as 5.52px per character. If the text fits sirkaChlivku,
        /// retez is left unchanged and 0 is returned. Otherwise retez is rewritten with &lt;br&gt;
        /// breaks and 13px per line is returned. Example: 'Novak Jan,Svoboda Petr,Dvorak Eva' is 33
        /// chars, about 182px. In a 100px box that allows 18 characters per line, so it becomes
        /// 'Novak Jan,Svoboda&lt;br&gt;Petr,Dvorak Eva' and the method returns 26.
        /// </summary>
        private int _zjistiKorekci(ref string retez, int sirkaChlivku)
        {
            List<string> napisy = null;
            int vyskaRetezu = (int)(retez.Length * 5.52f);
            int korekceVysky = 0;
            if (vyskaRetezu <= sirkaChlivku)
                return 0;

            int pocetZnaku = (int)(sirkaChlivku / 5.52f);
            string pomRetez = retez;
            napisy = new List<string>();

            while (pomRetez.Length > 0)
            {
                string s = "";
                int pp1 = -1, typ = -1;

                // Scans indices 0 to pocetZnaku and remembers the last space or comma. The loop
                // does not run when the remainder already fits, so the remainder then goes whole
                // to the else branch below.
                for (int i = 0; i < pomRetez.Length && pomRetez.Length > pocetZnaku; i++)
                {
                    char pp = Convert.ToChar(pomRetez[i]);
                    if (pp == ' ')
                    {
                        pp1 = i;
                        typ = 0;
                    }
                    else if (pp == ',')
                    {
                        pp1 = i;
                        typ = 1;
                    }
                    if (i >= pocetZnaku)
                        break;
                }

                if (pp1 > -1)
                {
                    // A space is dropped at the break, while a comma stays at the end of the line.
                    // With no separator found, the whole remainder becomes one line even if it is
                    // too long.
                    if (typ == 0)
                    {
                        s = pomRetez.Substring(0, pp1);
                        pomRetez = pomRetez.Substring(pp1 + 1);
                    }
                    else
                    {
                        s = pomRetez.Substring(0, pp1 + 1);
                        pomRetez = pomRetez.Substring(pp1 + 1);
                    }
                }
                else
                {
                    s = pomRetez;
                    pomRetez = "";
                }
                napisy.Add(s);
            }

            string noveRetez = "";
            for (int i = 0; i < napisy.Count; i++)
            {
                noveRetez += napisy[i];
                if (i < (napisy.Count - 1))
                    noveRetez += "<br>";
            }
            retez = noveRetez;
            korekceVysky = napisy.Count * 13;

            return korekceVysky;
        }
        /// <summary>
        /// Code 20 becomes a LinkButton posting back to Zamestnanec/PracMistoZam.aspx with
        /// idprmista set to IdPracmista; every other code becomes a Label. The text doubles as the
        /// tooltip.
        /// </summary>
        private WebControl _createCellControl(StrSystemSchemaRadek polozka, string str)
        {
            if (polozka.Cislo == 20)
            {
                return new LinkButton() { Text = str, ToolTip = str, PostBackUrl = "Zamestnanec/PracMistoZam.aspx?idprmista=" + _param.IdPracmista.ToString() };
            }
            return new Label() { Text = str, ToolTip = str };
        }

        #endregion
        #region query_result_and_data_TEXT 
        /// <summary>
        /// Returns the strings for the row whose Poradi equals poradi and reports that row's code
        /// through cislo. Most codes read attributes of misto by number and skip empty values. An
        /// unrecognised code yields an empty list, which createCell draws as a spacer.
        /// </summary>
        protected virtual List<string> getTextRadku(Int16 poradi, PracMisto misto, DateTime ad_datum, out int cislo)
        {
            List<string> retezce = new List<string>();
            StrSystemSchemaRadek polozka = this.getParamRadku(poradi);
            cislo = polozka.Cislo;
            if (polozka.Cislo == 0)
            {
                // Code 0 gives one empty string, which createCell also turns into a spacer cell.
                retezce.Add("");
            }
            else if (polozka.Cislo == 10)
            {
                // Codes 10 and 11 produce the same output: attribute 57 first, then attribute 1,
                // each only when non-empty.
                string str1 = misto.AtributZCis(57);
                string str2 = misto.AtributZCis(1);
                if (!string.IsNullOrEmpty(str1))
                    retezce.Add(str1);
                if (!string.IsNullOrEmpty(str2))
                    retezce.Add(str2);
            }
            else if (polozka.Cislo == 11)
            {
                string str1 = misto.AtributZCis(57);
                string str2 = misto.AtributZCis(1);
                if (!string.IsNullOrEmpty(str1))
                    retezce.Add(str1);
                if (!string.IsNullOrEmpty(str2))
                    retezce.Add(str2);
            }
            else if (polozka.Cislo == 20)
            {
                // Reads the full name through Param.IdPracmista rather than through misto.
                string celyNazev = PracovniMista.PracMisto.CelyNazev(this.Param.IdPracmista);

                retezce.Add(celyNazev);
            }
            else if (polozka.Cislo == 40)
            {
                string kat = misto.AtributZCis(3);

                if (!string.IsNullOrEmpty(kat))
                    retezce.Add(kat);
            }
            else if (polozka.Cislo == 15)
            {
                string s = misto.AtributZCis(15);
                if (!string.IsNullOrEmpty(s))
                    retezce.Add(s);
            }
            else if (polozka.Cislo == 32)
            {
                // Variant 1 of _zamestnanci keeps only people for whom Dny_Mimo.Get returned 0;
                // code 33 uses variant 2, which keeps only those with a positive count. Names are
                // joined by commas without spaces and then wrapped to the box width.
                List<decimal> zamestnanci = new List<decimal>();
                List<bool> mesice = new List<bool>();
                this._zamestnanci(ad_datum, misto.Id, ref zamestnanci, ref mesice, 1);

                string str = "";
                for (int i = 0; i < zamestnanci.Count; i++)
                {
                    str += Pracovnik.CeleJmeno(zamestnanci[i]);
                    if (i < (zamestnanci.Count - 1))
                        str += ",";
                }

                int korekce = this._zjistiKorekci(ref str, this._param.SirkaChlivku);
                // Accumulates, so several wrapped rows in one box add their heights together.
                this.KorekceVysky = (Unit)(int)(this.KorekceVysky.Value + korekce);

                if (!string.IsNullOrEmpty(str))
                    retezce.Add(str);
            }
            else if (polozka.Cislo == 33)
            {
                List<decimal> zamestnanci = new List<decimal>();
                List<bool> mesice = new List<bool>();
                this._zamestnanci(ad_datum, misto.Id, ref zamestnanci, ref mesice, 2);

                string str = "";
                for (int i = 0; i < zamestnanci.Count; i++)
                {
                    str += Pracovnik.CeleJmeno(zamestnanci[i]);
                    if (i < (zamestnanci.Count - 1))
                        str += ",";
                }

                int korekce = this._zjistiKorekci(ref str, this._param.SirkaChlivku);
                this.KorekceVysky = (Unit)(int)(this.KorekceVysky.Value + korekce);

                if (!string.IsNullOrEmpty(str))
                    retezce.Add(str);
            }
            else if (polozka.Cislo == 63)
            {
                List<StrPracmistVlastnostiPropojene> vlPropoj = misto.VlastnostiAtributuPropojene(63);

                StringBuilder sb = new StringBuilder();

                // Each pair is written as value, colon and linked value, followed by a space.
                // Pairs with an empty main value are skipped, and an empty result still adds one
                // empty string.
                foreach (StrPracmistVlastnostiPropojene p in vlPropoj)
                {
                    if (!string.IsNullOrEmpty(p.Vlastnost.HodnotaText))
                        sb.Append(p.Vlastnost.HodnotaText + ":" + p.Propojena1.HodnotaText + " ");
                }

                retezce.Add(sb.ToString());
            }
            else if (polozka.Cislo == 44)
            {
                StringBuilder sb = new StringBuilder();

                List<StrPracmistoVlastnost> vl = misto.VlastnostiAtributu(26);

                for (Int32 i = 0; i < vl.Count; i++)
                {
                    // Each attribute 26 code is looked up as translated text among the typ '3'
                    // entries of sko_cisl, with single quotes doubled inside the literal. Codes
                    // without a text are dropped, and the trailing comma is removed below.
                    string hodnota = SqlPrikaz.ExecuteScalarStringPreklad("select text_osve from sko_cisl where typ='3' and cislo='" + (vl[i].Hodnota ?? "").ToString().Trim().Replace("'", "''") + "'", "").Trim();
                    if (!string.IsNullOrEmpty(hodnota))
                        sb = sb.Append(hodnota + ",");
                }
                if (sb.Length > 0)
                {
                    sb = sb.Remove(sb.Length - 1, 1);
                }

                retezce.Add(sb.ToString());
            }
            else if (polozka.Cislo == 73)
            {
                List<StrPracmistVlastnostiPropojene> vlPropoj = misto.VlastnostiAtributuPropojene(73);

                StringBuilder sb = new StringBuilder();

                foreach (StrPracmistVlastnostiPropojene p in vlPropoj)
                {
                    // Appends the fixed prefix with the linked value inserted, once per linked
                    // property that has a value; the last comma is trimmed below.
                    if (!string.IsNullOrEmpty(p.Vlastnost.HodnotaText))
                        sb.Append("ŘP skup. B:praxe " + p.Propojena1.HodnotaText.Trim() + " let,");
                }
                if (sb.Length > 0)
                {
                    sb = sb.Remove(sb.Length - 1, 1);
                }
                retezce.Add(sb.ToString());
            }
            else if (polozka.Cislo == 102)
            {
                // Code 102 produces exactly six strings, one for each column createCell draws. In
                // order: the shortened first attribute 15 value, a 0/1 flag for code 011 in
                // attribute 73, the attribute 63 codes, a 0/1 flag for a typ 3 code in attribute
                // 26, the urednik value of the attribute 6 category, and a 0/1 flag for anyone
                // assigned on the date.
                string zepseps = "";
                List<StrPracmistoVlastnost> vl;

                vl = misto.VlastnostiAtributu(15);                       // Vzdělání
                if (vl.Count > 0)
                {
                    zepseps = vl[0].Hodnota.Trim();
                    // 'R' is checked first. Otherwise CompareTo orders the code: 'T' gives 'VŠ',
                    // 'K' or 'S' gives 'SŠ', and 'H' or anything sorting before it gives an empty
                    // string.
                    if (zepseps == "R")                                     //Vyšší odborné
                    {
                        zepseps = "Bak";
                    }
                    else
                        if (zepseps.CompareTo("S") > 0)                     //Vysokoškolské
                        {
                            zepseps = "VŠ";
                        }
                        else
                            if (zepseps.CompareTo("H") > 0)                 //Středoškolské
                            {
                                zepseps = "SŠ";
                            }
                            else
                            {
                                zepseps = "";
                            }
                }
                retezce.Add(zepseps);
                zepseps = "0";
                vl = misto.VlastnostiAtributu(73);                       //Řidičký průkaz
                foreach (StrPracmistoVlastnost pr in vl)
                {
                    // Stops at the first value equal to '011', so duplicates do not matter.
                    if (!string.IsNullOrEmpty(pr.Hodnota.Trim()))
                        if (pr.Hodnota.Trim() == "011")
                        {
                            zepseps = "1";
                            break;
                        }
                }
                retezce.Add(zepseps);
                zepseps = "";
                List<StrPracmistVlastnostiPropojene> vlPropoj;
                vlPropoj = misto.VlastnostiAtributuPropojene(63);          // Výmeěr Osv
                if (vlPropoj.Count > 0)
                {
                    foreach (StrPracmistVlastnostiPropojene pr in vlPropoj)
                    {
                        // Code and linked value are joined without a separator, so 'A' and '2'
                        // give 'A2'; pairs are separated by commas.
                        string kod = pr.Vlastnost.Hodnota.Trim();
                        string doplNum = pr.Propojena1.Hodnota.Trim();
                        if (zepseps == "")
                        {
                            zepseps = kod + doplNum;
                        }
                        else
                        {
                            zepseps = zepseps + "," + kod + doplNum;
                        }
                    }
                }
                retezce.Add(zepseps);
                vl = misto.VlastnostiAtributu(26);                       // Zvláštní způsob osvobození    Vylučujíciho se - zavazující ne
                zepseps = "0";
                if (vl.Count > 0)
                {
                    foreach (StrPracmistoVlastnost vm in vl)
                    {
                        string kod = vm.Hodnota;
                        // The sko_cisl lookup filters only by cislo. The flag is 1 when the typ
                        // read back is '3'.
                        int zV = SqlPrikaz.ExecuteScalarString("select typ from sko_cisl where cislo ='" + (kod ?? "").Replace("'", "''") + "'", "").Trim() == "3" ? 1 : 0;
                        if (zV == 1)
                        {
                            zepseps = "1";
                            break;
                        }
                    }
                }
                retezce.Add(zepseps);
                {                                                       // Kategorie
                    int os_pr = 0;
                    vl = misto.VlastnostiAtributu(6);             
                    if (vl.Count > 0)
                    {
                        zepseps = vl[0].Hodnota.Trim();
                        // Convert.ToInt32 throws FormatException for non-numeric text. A value of
                        // 0 or less leaves os_pr at 0, as does a missing p_kateg row through the
                        // default 0.
                        int idx = Convert.ToInt32(zepseps);

                        if (idx > 0)     // doplňující data
                        {
                            os_pr = SqlPrikaz.ExecuteScalarInt32("select urednik from p_kateg where cis_kat = " + idx.ToString(), 0);
                        }
                    }
                    retezce.Add(os_pr.ToString());
                {
                    {                                                   // Rozvrh v dtm prac.
                        List<decimal> zam = new List<decimal>();
                        List<bool> bol = new List<bool>();
                        // Variant 0 counts everyone assigned on the date, whatever Dny_Mimo.Get
                        // returns.
                        this._zamestnanci(ad_datum, misto.Id, ref zam, ref bol, 0);
                        int hh = zam.Count > 0 ? 1 : 0;
                        retezce.Add(hh.ToString());
                    }
                    }
                }
                

            }
            return retezce;
        }

        /// <summary>
        /// Fills adc_osc with the personal numbers of people assigned to workplace al_id on
        /// ad_datum, split by whether Dny_Mimo.Get reports a positive count for that day. Variant 1
        /// returns only the zero-count people and variant 2 only the positive ones; any other value
        /// returns both, zero-count first. adc_osc is replaced by a new list, and ab_mes is not
        /// touched.
        /// </summary>
        private void _zamestnanci(DateTime ad_datum, int al_id, ref List<decimal> adc_osc, ref List<bool> ab_mes, int ai_varianta)
        {
            List<decimal> adc_zam = new List<decimal>();
            List<decimal> adc_hr = new List<decimal>();

            decimal ldc_os_cislo;
            DateTime ld_plati_od;
            string ls_mist = al_id.ToString();
            Int32 li_cislo_pom;

            //zamestnánci

            using (var ir = SqlPrikaz.ExecuteReader(
            "select os_cislo, cislo_pom " +
                    "from prac_pom " +
                    "where id_pracmist = " + al_id.ToString() + " " +
                        "and datum_nastupu <= " + SqlPrikaz.DateTimeToString(ad_datum) + " " +
                        "and (datum_ukonc >= " + SqlPrikaz.DateTimeToString(ad_datum) + " " +
                            "or datum_ukonc is null) " +
                    "order by os_cislo"
            ,(ParametryPrikazu)null))
            {
            while (ir.Read())
            {
                ldc_os_cislo = GetNullOrData.GetDecimal(ir, 0, 0);
                li_cislo_pom = GetNullOrData.GetInt32(ir, 1, 0);

                ld_plati_od = new DateTime();
                // Applies only to dates at least one month after Globals.AktObdobi. It finds the
                // earliest pending timer change after AktObdobi that moves this relationship to
                // another workplace; if there is none, the default DateTime comes back.
                if (ad_datum >= Globals.AktObdobi.AddMonths(1))
                {
                    ld_plati_od = SqlPrikaz.ExecuteScalarDateTime(
                        "select min(plati_od) " +
                                "from timer_data, timer_sez " +
                                "where timer_data.id = timer_sez.id " +
                                    "and provedeno = 'n' " +
                                    "and plati_od > " + SqlPrikaz.DateTimeToString(Globals.AktObdobi) + " " +
                                    "and os_cislo = " + ldc_os_cislo.ToString() + " " +
                                    "and cislo_pom = " + li_cislo_pom.ToString() + " " +
                                    "and ( tabulka = 'prac_pom' and polozka = 'id_pracmist' " +
                                        "and hodnota <> '" + ls_mist + "')", new DateTime());
                }
                // Keeps the relationship unless such a move takes effect before ad_datum. A move
                // dated ten days before ad_datum drops the person; one ten days after it, or none
                // at all, keeps them.
                if (!(ld_plati_od < ad_datum) || 
                    (!(ld_plati_od > new DateTime())))
                {
                    var dm = AlriDor.Funkce.Dny_Mimo.Get(
                        ldc_os_cislo, li_cislo_pom, ad_datum, ad_datum);
                    if (dm > 0)
                    {
                        adc_hr.Add(ldc_os_cislo);
                    }
                    else
                    {
                        adc_zam.Add(ldc_os_cislo);
                    }
                }
            }
            }

            //zamestnánci, kterým tento pracoviště bude nebo bylo přiřazeno

            if (ad_datum >= Globals.AktObdobi.AddMonths(1))
            {
                // Also adds people whose pending timer changes, effective on or before ad_datum,
                // assign them to this workplace, split the same way.
                using (var ir1 = SqlPrikaz.ExecuteReader(
                    "select os_cislo, cislo_pom " +
                              "from timer_data, timer_sez " +
                              "where timer_data.id = timer_sez.id " +
                                  "and provedeno = 'n' and " +
                                  " plati_od <= " + SqlPrikaz.DateTimeToString(ad_datum) + " and " +
                                  " ( tabulka = 'prac_pom' and polozka = 'id_pracmist' and hodnota = '" + ls_mist + "') " +
                                  " order by os_cislo"
                    , (ParametryPrikazu)null))
                {
                while (ir1.Read())
                {
                    ldc_os_cislo = GetNullOrData.GetDecimal(ir1, 0, 0);
                    li_cislo_pom = GetNullOrData.GetInt32(ir1, 1, 0);
                    var dm = AlriDor.Funkce.Dny_Mimo.Get(ldc_os_cislo, li_cislo_pom, ad_datum, ad_datum);
                    if (dm > 0)
                    {
                        adc_hr.Add(ldc_os_cislo);
                    }
                    else
                    {
                        adc_zam.Add(ldc_os_cislo);
                    }
                }
                }
            }


            // Variant 2 discards the zero-count list, so only the positive-count people remain.
            if (ai_varianta == 2)
                adc_zam.Clear();

            adc_osc = adc_zam;
            // Variant 1 leaves out the positive-count people.
            if (ai_varianta != 1)
            {
                for (int i = 0; i < adc_hr.Count; i++)
                {
                    adc_osc.Add(adc_hr[i]);
                }
            }
        }
        #endregion
        /// <summary>
        /// Linear search by Poradi; when no row matches, the type's default value is returned.
        /// </summary>
        protected virtual StrSystemSchemaRadek getParamRadku(Int16 radek)
        {
            for (int i = 0; i < this.Param.Radky.Count; i++)
            {
                if (this.Param.Radky[i].Poradi == radek)
                {
                    return this.Param.Radky[i];
                }
            }
            return default(StrSystemSchemaRadek);
        }
    }
}
