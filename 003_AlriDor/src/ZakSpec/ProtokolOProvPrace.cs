/*
 * Builds a printable work-report protocol as a WebForms Table for one project and one period. The
 * constructor does all the work through _createTable, which adds rows in a fixed order: a header
 * with two images and the company contact block, the project number and name, a title with month
 * and year, a three-column grid of workers with hours and amounts plus a totals row, a statement,
 * two signature blocks and a closing note. Small helpers create plain, bordered or gray-backed
 * label cells. The three border properties give the outer table, the bordered cells and the
 * vertical dividers the same look. Project data, worker records, rates and company details are all
 * looked up while the control is being built.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Funkce;

namespace AlriDor.ZakSpec
{
    /// <summary>
    /// table obsahující popis protokolu opp
    /// </summary>
    [Author("AB", "2014-11-19")]
    public class ProtokolOProvPrace : Table
    {
        /// <summary>
        /// Shared border settings, read by the outer table, by every cell made with _createTdsRamem
        /// and by the left-border dividers; changing one value changes all of them together.
        /// </summary>
        protected string border_width { get { return "2px"; } }
        protected string border_color { get { return "lightgray"; } }
        protected string border_style { get { return "solid"; } }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ProtokolOProvPrace(string projekt, DateTime obdobi)
        {
            // Every row and lookup happens here, so creating the control queries the project name,
            // the worker records and the rates at once, and the page only has to add it.
            _createTable(projekt, obdobi);
        }

        /// <summary>
        /// Returns a row holding one centered, small-font cell whose label shows text; padding is
        /// in pixels, so 7 becomes "7px" of top padding.
        /// </summary>
        private TableRow _createFirmaTextInRow(string text, int padding)
        {

            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Style.Add(HtmlTextWriterStyle.PaddingTop, padding.ToString() + "px");

            Label label = new Label();
            label.Text = text;
            tableCell.Controls.Add(label);

            // vytvoření řádku
            TableRow tableRowDestiny = new TableRow();
            tableRowDestiny.Cells.Add(tableCell);
            // The cell is already in the row, but these styles still apply because the row holds
            // the same cell object.
            tableCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            tableCell.Style.Add(HtmlTextWriterStyle.FontSize, "0.8em");
            return tableRowDestiny;
        }
        /// <summary>
        /// obrázek a kontakt na zhotovitele
        /// </summary>
        /// <returns></returns>
        private Table _createTableImages()
        {
            // Header table with one row and two cells: the left cell nests a table with the
            // contractor image and contact lines, and the right cell holds a second image behind a
            // left-border divider.
            Table table = new Table();

            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            table.Style.Add(HtmlTextWriterStyle.Width, "100%");
            table.Style.Add(HtmlTextWriterStyle.PaddingTop, "10px");
            table.Style.Add(HtmlTextWriterStyle.PaddingBottom, "10px");


            TableRow row = new TableRow();
            table.Rows.Add(row);


            TableCell cell = new TableCell();

            cell.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");

            row.Cells.Add(cell);
            // The image is only added at the nested table's first cell further down, and the same
            // variable is then reused for the right-hand image.
            Image imgLeft = new Image();
            imgLeft.ImageUrl = "~/Images/jalralix_zhotovitel_m.png";
            #region pravy sloupec

            Table tableZhotovitel = new Table();
            tableZhotovitel.Width = Unit.Percentage(100);


            TableRow row_sub = new TableRow();
            TableCell cell_child = new TableCell();

            tableZhotovitel.Rows.Add(row_sub);
            row_sub.Cells.Add(cell_child);

            cell_child.Controls.Add(imgLeft);


            // Name and address are looked up for Globals.ViceIcoInfo.IdPodnikuAktZamestnance, so
            // this block depends on that global value and not on the projekt argument.
            TableRow rowDestiny = _createFirmaTextInRow(Ciselniky.CisPodniky.Nazev(Globals.ViceIcoInfo.IdPodnikuAktZamestnance), 7);
            tableZhotovitel.Rows.Add(rowDestiny);

            var adresa = Ciselniky.CisPodniky.Adresa(Globals.ViceIcoInfo.IdPodnikuAktZamestnance);
            // Street line format: ulice, a space, cislo_domu, ", ", psc; for example "Nova", "5"
            // and "11000" give "Nova 5, 11000".
            rowDestiny = _createFirmaTextInRow(adresa.ulice + " " + adresa.cislo_domu + ", " + adresa.psc, 7);
            tableZhotovitel.Rows.Add(rowDestiny);

            rowDestiny = _createFirmaTextInRow(adresa.misto, 7);
            tableZhotovitel.Rows.Add(rowDestiny);

            // The ICO comes from Globals.ICO and not from the company lookup above.
            rowDestiny = _createFirmaTextInRow("IČO " + Globals.ICO, 7);
            tableZhotovitel.Rows.Add(rowDestiny);

            // The larger 23px top padding sets the italic ZHOTOVITEL caption apart from the
            // contact lines above it.
            rowDestiny = _createFirmaTextInRow("ZHOTOVITEL", 23);
            rowDestiny.Cells[0].Style.Add(HtmlTextWriterStyle.FontStyle, "italic");
            tableZhotovitel.Rows.Add(rowDestiny);

            // Top alignment keeps the contact block at the top of the row when the right-hand
            // image is taller.
            cell.VerticalAlign = VerticalAlign.Top;
            cell.Controls.Add(tableZhotovitel);
            #endregion

            cell = new TableCell();

            cell.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");

            // The left border of the second cell draws the vertical line between the two halves of
            // the header.
            cell.Style.Add("border-left-style", border_style);
            cell.Style.Add("border-left-width", border_width);
            cell.Style.Add("border-left-color", border_color);


            row.Cells.Add(cell);

            imgLeft = new Image();
            imgLeft.ImageUrl = "~/Images/jalralix_odberatel.png";
            cell.Controls.Add(imgLeft);
            return table;
        }
        /// <summary>
        /// zakázkové změny
        /// </summary>
        /// <returns></returns>
        private Table _createTableZhotovitel(string projekt)
        {
            // Two label/value rows showing the project number and its name. Both values are bold
            // and left-aligned, and each cell has 4px padding.
            Table table = new Table();
            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            table.Style.Add(HtmlTextWriterStyle.MarginTop, "15px");
            table.Style.Add(HtmlTextWriterStyle.MarginBottom, "15px");
            TableRow row = new TableRow();

            table.Rows.Add(row);
            var cell = _createTd("Zakázkové číslo ZHOTOVITELE:");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "4px");
            row.Cells.Add(cell);

            cell = _createTd(projekt);
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "4px");

            row.Cells.Add(cell);


            row = new TableRow();
            table.Rows.Add(row);
            cell = _createTd("Název zakázky ZHOTOVITELE:");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "4px");
            row.Cells.Add(cell);

            // The name is looked up by the projekt string passed to the constructor.
            var nazev = Vyr_zakazky.NazevProjektu(projekt);
            cell = _createTd(nazev);
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "4px");

            row.Cells.Add(cell);

            return table;
        }

        private void _createTable(string projekt, DateTime obdobi)
        {
          
            this.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            // Fixed 570px width so the printed protocol has the same size whatever the page
            // layout.
            this.Style.Add(HtmlTextWriterStyle.Width, "570px");

            this.Style.Add(HtmlTextWriterStyle.BorderStyle, border_style);
            this.Style.Add(HtmlTextWriterStyle.BorderWidth, border_width);
            this.Style.Add(HtmlTextWriterStyle.BorderColor, border_color);
            TableRow row = null;

            row = new TableRow();
            TableCell cell = new TableCell();
            // Full-width rows span 3 columns to line up with the three-column worker grid built
            // below.
            cell.ColumnSpan = 3;
            Table tableHeader = _createTableImages();

            cell.Style.Add(HtmlTextWriterStyle.BorderStyle, border_style);
            cell.Style.Add(HtmlTextWriterStyle.BorderWidth, border_width);
            cell.Style.Add(HtmlTextWriterStyle.BorderColor, border_color);
            cell.Controls.Add(tableHeader);

            row.Cells.Add(cell);
            this.Rows.Add(row);


            row = new TableRow();
            cell = new TableCell();
            cell.Style.Add(HtmlTextWriterStyle.BorderStyle, border_style);
            cell.Style.Add(HtmlTextWriterStyle.BorderWidth, border_width);
            cell.Style.Add(HtmlTextWriterStyle.BorderColor, border_color);
            cell.ColumnSpan = 3;
            Table tableZhotovitel = _createTableZhotovitel(projekt);
            cell.Controls.Add(tableZhotovitel);
            row.Cells.Add(cell);

            this.Rows.Add(row);

            row = new TableRow();
            cell = new TableCell();
            cell.ColumnSpan = 3;
            cell.Style.Add(HtmlTextWriterStyle.BorderStyle, border_style);
            cell.Style.Add(HtmlTextWriterStyle.BorderWidth, border_width);
            cell.Style.Add(HtmlTextWriterStyle.BorderColor, border_color);

            Label label = new Label();
            label.Font.Bold = true;
            label.Font.Size = FontUnit.XLarge;
            // "MM" gives a two-digit month, so month 3 is shown as "03", followed by "/ " and the
            // four-digit year.
            label.Text = "Protokol o provedení práce za " + obdobi.ToString("MM") + "/ " + obdobi.ToString("yyyy");
            cell.Controls.Add(label);
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "20px");

            row.Cells.Add(cell);

            this.Rows.Add(row);

            //subheader
            #region subheader row
            row = new TableRow();

            // These three bordered header cells set up the three-column grid that the worker rows
            // and the totals row follow.
            cell = _createTdsRamem("Pracovníci");
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            row.Cells.Add(cell);

            cell = _createTdsRamem("Odpracované hodiny");
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            row.Cells.Add(cell);

            cell = _createTdsRamem("Kč");
            cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
            row.Cells.Add(cell);
            
            Rows.Add(row);

            #endregion subheader row
            {
                // Running totals for the "Celkem" row, kept inside this block.
                decimal soucetHod = 0;
                decimal soucetKc = 0;
                // One row is added per returned record; if none come back, only the totals row
                // appears, showing 0.00 and 0.
                var dsPracovnici = Dochazka.Dch_kody_suma.RetrieveProStred(projekt, obdobi);
                for (int i = 0; i < dsPracovnici.Count; i++)
                {
                    row = new TableRow();
                    
                    cell = _createTd(Funkce.Pracovnik.PrijmeniJmeno(dsPracovnici[i].os_cislo));
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    row.Cells.Add(cell);

                    // delka is divided by 60 to get hours; for example 450 becomes 7.5 and is
                    // shown as "7.50" with the current culture's separators.
                    decimal delkaHod = Convert.ToDecimal(dsPracovnici[i].delka)/Convert.ToDecimal(60);
                    cell = _createTd(delkaHod.ToString("N2"));
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    row.Cells.Add(cell);
                    // The rate is read as text from the notes stored for this os_cislo and
                    // cislo_pom, under the keys "POMERY" and "sazba zam".
                    var sazba = AlriDor.Personal.Poznamky.Get(dsPracovnici[i].os_cislo, dsPracovnici[i].cislo_pom, "POMERY", "sazba zam");
                    decimal sazbaDec = 0;
                    decimal soucetKcDec = 0;
                    // A missing rate, or one that does not parse in the current culture, leaves
                    // the amount at 0; the hours still count toward the total.
                    if (!string.IsNullOrEmpty(sazba) && decimal.TryParse(sazba, out sazbaDec))
                    {
                        // For example 7.5 hours at a rate of 200 gives 1500. N0 only rounds what
                        // is shown, so the total is summed at full precision and can differ from
                        // the sum of the rounded row values.
                        soucetKcDec = delkaHod * sazbaDec;
                    }
                    soucetKc += soucetKcDec;
                    soucetHod += delkaHod;
                    cell = _createTd(soucetKcDec.ToString("N0"));
                    cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    row.Cells.Add(cell);

                    Rows.Add(row);
                }
                row = new TableRow();
                cell = _createTdsRamem("Celkem");
                cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                cell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                row.Cells.Add(cell);

                // The totals use the gray-text helper, which puts a LightGray background on the
                // label inside the bordered cell.
                cell = _createTdsRamemASedytext(soucetHod.ToString("N2"));
                cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                cell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                row.Cells.Add(cell);

                cell = _createTdsRamemASedytext(soucetKc.ToString("N0"));
                cell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                cell.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                row.Cells.Add(cell);
                Rows.Add(row);
            }

            #region dva radky bile
            row = new TableRow();
            // Empty bordered row, 10px high and three columns wide, that acts as a spacer.
            cell = _createTdsRamem("");

            cell.ColumnSpan = 3;
            cell.Style.Add(HtmlTextWriterStyle.Height, "10px");
            row.Cells.Add(cell);
            Rows.Add(row);
            #endregion

            row = new TableRow();
            // The statement spans all three columns and is centered in bold.
            cell = _createTdsRamem("Na základě odsouhlasení tohoto projektu Objednatel prohlašuje, že došlo ke splnění podmínek pro vystavení faktury Zhotovitele ve smyslu výše uvedené SMLOUVY a předmětu tohoto protokolu.");
            cell.Style.Add("text-align", "center");
            cell.Style.Add(HtmlTextWriterStyle.Padding, "3px");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            cell.ColumnSpan = 3;
            row.Cells.Add(cell);

            Rows.Add(row);

            #region last 3 rory for input

            // Nested full-width table: the first row holds two empty bordered cells and the second
            // holds the two signature blocks.
            Table tableLast = new Table();
            tableLast.Style.Add(HtmlTextWriterStyle.Width, "100%");

            TableRow rowlast = new TableRow();
            TableCell cellsemet = _createTdsRamem("");
            tableLast.Rows.Add(rowlast);
            rowlast.Cells.Add(cellsemet);

            cellsemet = new TableCell();

            cellsemet = _createTdsRamem("");
            rowlast.Cells.Add(cellsemet);
            // The first row was already added to tableLast above; this new row is added only after
            // both signature cells are filled.
            rowlast = new TableRow();

            TableCell cell3tri = new TableCell();
            cell3tri.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");

            // Centering uses the HTML align attribute so the nested signature table is centered
            // inside the cell.
            cell3tri.Attributes.Add("align", "center");

            rowlast.Cells.Add(cell3tri);

            // The third argument "input" makes the block's last row an editable text box instead
            // of a text label.
            Table subTable = _3_radkovyTable("Za Objednatel Alfa s. r. o.", "......................................................", "input");
            cell3tri.Controls.Add(subTable);

            TableCell cell33ctri = new TableCell();
            cell33ctri.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            // Left border draws the divider between the two signature blocks.
            cell33ctri.Style.Add("border-left-style", border_style);
            cell33ctri.Style.Add("border-left-width", border_width);
            cell33ctri.Style.Add("border-left-color", border_color);

            cell33ctri.Attributes.Add("align", "center");
            rowlast.Cells.Add(cell33ctri);

            Table subTable2 = _3_radkovyTable("Za Objednatel Beta a. s.", "......................................................", "projektový manažer");
            cell33ctri.Controls.Add(subTable2);

            tableLast.Rows.Add(rowlast);

            cell = new TableCell();
            cell.ColumnSpan = 3;
            // 50px of top padding leaves space above the signature area.
            cell.Style.Add(HtmlTextWriterStyle.PaddingTop, "50px");
            cell.Controls.Add(tableLast);

            row = new TableRow();
            row.Cells.Add(cell);

            Rows.Add(row);
            #endregion


            row = new TableRow();
            // Closing note, padded 15px above and below and spanning all three columns.
            cell = _createTdsRamem("Tento protokol je vystaven ve dvou exemplářích, z nichž každá strana obdrží jeden výtisk ");
            cell.Style.Add("text-align", "center");
            cell.Style.Add(HtmlTextWriterStyle.PaddingTop, "15px");
            cell.Style.Add(HtmlTextWriterStyle.PaddingBottom, "15px");
            cell.ColumnSpan = 3;
            row.Cells.Add(cell);

            Rows.Add(row);
        }
        /// <summary>
        /// udela tri malicke
        /// </summary>
        /// <returns></returns>
        private Table _3_radkovyTable(string jeden, string druhy, string treti)
        {
            // Three stacked rows: the heading, a dotted line with 70px top padding for
            // handwriting, and a last row that is a TextBox when treti is exactly "input" (a
            // case-sensitive match) and otherwise a label showing treti.
            Table table = new Table();
            table.Style.Add(HtmlTextWriterStyle.TextAlign, "center");

            TableRow row = new TableRow();
            TableCell cell = _createTd(jeden);
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
           
            cell = _createTd(druhy);
          
            cell.Style.Add(HtmlTextWriterStyle.PaddingTop, "70px");
           
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
          
            if (treti == "input")
            {
              
                TextBox input = new TextBox();
           
                // The int converts implicitly to a Unit in pixels, so the text box is 200px wide.
                input.Width = 200;
                input.CssClass = "tiskNoBorder";
            
                input.Style.Add("text-align", "center");
                cell = new TableCell();
                cell.Controls.Add(input);
            }
            else
            {
              
                cell = _createTd(treti);
            }
            row.Cells.Add(cell);
            table.Rows.Add(row);

            return table;
        }
        /// <summary>
        /// Plain cell holding one Label; the other two helpers build on the same pattern.
        /// </summary>
        private TableCell _createTd(string data)
        {
            TableCell cell = new TableCell();
            Label label = new Label();
            label.Text = data;
            cell.Controls.Add(label);
            return cell;
        }

        /// <summary>
        /// Same as _createTd, but adds the shared border style, width and color.
        /// </summary>
        private TableCell _createTdsRamem(string data)
        {
            TableCell cell = new TableCell();
            Label label = new Label();
            label.Text = data;
            cell.Controls.Add(label);
            cell.Style.Add(HtmlTextWriterStyle.BorderStyle, border_style);
            cell.Style.Add(HtmlTextWriterStyle.BorderWidth, border_width);
            cell.Style.Add(HtmlTextWriterStyle.BorderColor, border_color);
            return cell;
        }
        private TableCell _createTdsRamemASedytext(string data)
        {
            // The cast relies on _createTdsRamem having added the Label as the cell's first
            // control.
            TableCell cell = _createTdsRamem(data);
            ((Label)cell.Controls[0]).Style.Add(HtmlTextWriterStyle.BackgroundColor, "LightGray");


            return cell;
        }
    }
}
