/*
 * Builds the ASP.NET WebForms table controls for a monthly attendance sheet and adds up minutes
 * into day, week and month totals. PracListCollection holds one Table per employee and contract
 * and places them all on a parent control. PracListFunkce supplies the parts. Header cells are
 * built first. HodnotyASoucty fills one day row per call and adds its minutes into running weekly
 * and monthly lists that the caller owns. SumaceCell then writes a row of those totals, and
 * SummaryTable adds the work-fund, overtime and holiday blocks under the sheet. Every minute count
 * is shown as decimal hours through MinutyNaHodiny.
 */
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Keeps an ordered list of sheet tables so they can be built up front and attached to a page
    /// in one step.
    /// </summary>
    public class PracListCollection
    {
        /// <summary>
        /// Tables in the order they were added; AddToParentControl renders them in this same order.
        /// </summary>
        List<Table> _tables;
        public PracListCollection()
        {
            _tables = new List<Table>();
        }
        /// <summary>
        /// Makes one PracList per OSC_POMER entry, all for the same month; an empty list gives an
        /// empty collection.
        /// </summary>
        public PracListCollection(List<OSC_POMER> aos_cisla, DateTime datum) : this()
        {
            // Moves the date to the first day of its month, so any day in a month gives the same
            // period for every sheet.
            datum = new DateTime(datum.Year, datum.Month, 1);
            foreach (OSC_POMER os_pom in aos_cisla)
            {
                PracList pl = new PracList(os_pom, datum);
                _tables.Add(pl);
            }
        }
        /// <summary>
        /// Pairs the two lists by index: aos_cisla[i] goes with acisla_pom[i]. acisla_pom needs at
        /// least as many items as aos_cisla or indexing throws, and extra items are ignored. Unlike
        /// the other constructor, datum is passed on unchanged.
        /// </summary>
        public PracListCollection(List<decimal> aos_cisla, List<short> acisla_pom, DateTime datum) : this()
        {
            for (int i = 0; i < aos_cisla.Count; i++)
            {
                decimal os_cislo = aos_cisla[i];
                short cislo_pom = acisla_pom[i];
                PracList pl = new PracList(os_cislo, cislo_pom, datum);
                _tables.Add(pl);
            }
        }
        public void AddItem(Table table)
        {
            _tables.Add(table);
        }
        public void RemoveItem(Table table)
        {
            throw new Exception("Není implementováno");
        }
        /// <summary>
        /// Appends every held table to Parent.Controls in list order.
        /// </summary>
        public void AddToParentControl(Control Parent)
        {
            foreach (Table t in _tables)
            {
                Parent.Controls.Add(t);
                
            }
        }

    }
    public class PracListFunkce
    {
        /// <summary>
        /// Returns one or two vertically written header cells for a column. One text gives a single
        /// 50 px cell. Two texts give two 25 px cells whose shared border is removed so they read
        /// as one 50 px header. text1 must not be null because Contains is called on it. poradi is
        /// not read.
        /// </summary>
        public static List<TableCell> CreateHeaderTableCell(string text1, string text2, int poradi, int rowspan, bool border_right)
        {
            List<TableCell> cells = new List<TableCell>();
            bool prac_zak = false;
            if (text1.Contains("Práce na zakázku"))
            {
                prac_zak = true;
            }
            TableCell cell1 = _createHeaderCell(text1, rowspan);
            cell1.Width = Unit.Pixel(50);

            cells.Add(cell1);
            if (!string.IsNullOrEmpty(text2))
            {
                TableCell cell2 = _createHeaderCell(text2, rowspan);
                cells.Add(cell2);
            }
            // Only the two-cell case goes through here, so cells[1] exists whenever it is indexed.
            if (cells.Count > 1)
            {
                foreach (TableCell c in cells)
                {
                    c.Width =  Unit.Pixel(25);
                }
                cells[0].Style.Add("border-right", "0px");
                cells[1].Style.Add("border-left", "0px");
            }
            // A thick right edge on the first cell marks the end of a column group.
            if (border_right)
            {
                cells[0].Style.Add("border-right", "2px solid" );
                    
            }
            // Headers whose first text contains the phrase checked above are shown bold.
            if (prac_zak)
            {
                cells[0].Font.Bold = true;
            }
            return cells;
        }
        /// <summary>
        /// Builds the footer block. The first row holds the "daily fund" and "monthly fund" labels
        /// and, spanning two rows each, the overtime and holiday sub-tables. The second row holds
        /// the two fund values. The suma_ arguments are minutes for the current month, and the
        /// sub-tables add them to amounts carried over from the previous month.
        /// </summary>
        public static Table SummaryTable(decimal? hod_uvazek, decimal os_cislo, short cislo_pom, DateTime obdobi, StrPracdnySvatky str_fond, int suma_prescasy, int suma_pr_svatky, int suma_svatku)
        {
            Table table = new Table();
            table.Height = Unit.Pixel(35);
            table.Width = Unit.Percentage(100);
            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            table.Attributes.Add("rules", "all");
            TableRow row = new TableRow();

            TableCell cell = new TableCell();

            cell = CreateTableCell("Denní fond");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            

            cell = CreateTableCell("Měsíční fond");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.RowSpan = 2;
            cell.Controls.Add(_createTablePrescasy(os_cislo, cislo_pom, obdobi, suma_prescasy, suma_pr_svatky));

            row.Cells.Add(cell);

            table.Rows.Add(row);

            cell = new TableCell();
            cell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            cell.RowSpan = 2;
            cell.Controls.Add(_createTableSvatky(os_cislo, cislo_pom, obdobi, suma_svatku));
            row.Cells.Add(cell);
            table.Rows.Add(row);
            


            row = new TableRow();
            // A missing hod_uvazek is shown as "0" instead of an empty cell.
            cell = CreateTableCell((hod_uvazek.HasValue) ? hod_uvazek.ToString() : "0");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);

            // Monthly fund is work hours plus holiday hours from str_fond. If these are nullable
            // and either one is null, the lifted sum is null and the cell text is empty.
            decimal? prac_mesic = str_fond.Prhod + str_fond.Svhod;
            cell = CreateTableCell(prac_mesic.ToString());
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            table.Rows.Add(row);


            return table;
        }
        /// <summary>
        /// Four-row overtime table. Each value cell shows "all overtime/ holiday part of it" in
        /// hours. The rows are: a header, the amount carried from the previous month, that carry
        /// plus this month's prescas_celkem and svatek_prescas, and the amount marked for payout.
        /// Example: a carry of 90 and 30 this month gives "1.5/ ..." and "2/ ..." in the total row.
        /// </summary>
        private static Table _createTablePrescasy(decimal os_cislo, short cislo_pom, DateTime obdobi, int prescas_celkem, int svatek_prescas)
        {
            Table table = new Table();
            table.Width = Unit.Percentage(100);
            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            table.Attributes.Add("rules", "all");
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell = CreateTableCell("Přesčasy/Z toho ve svátek");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "Bold");
            cell.Attributes.Add("align", "center");
            cell.ColumnSpan = 2;
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
            cell = CreateTableCell("Z minulého měsíce:");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            // Previous-month overtime minutes for this employee, contract and period, as a whole
            // number of minutes.
            Int32 prac_presc = (int)Prtl_prescasy.GetSumaPresc(os_cislo, cislo_pom, obdobi);
            Int32 prac_presc_svatek = (int)Prtl_prescasy.GetSumaPrescVeSvatek(os_cislo, cislo_pom, obdobi);

            cell = CreateTableCell(PracListFunkce.MinutyNaHodiny(prac_presc) + "/ " + PracListFunkce.MinutyNaHodiny(prac_presc_svatek));
            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.Width = Unit.Pixel(50);
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
            cell = CreateTableCell("Celkem:");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "Bold");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            cell = CreateTableCell(PracListFunkce.MinutyNaHodiny(prac_presc + prescas_celkem) + "/ " + PracListFunkce.MinutyNaHodiny(prac_presc_svatek + svatek_prescas));
            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "Bold");
            cell.Width = Unit.Pixel(50);
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
            cell = CreateTableCell("Z toho k proplacení:");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            DataTable tabDelka = Prescasy.GetPrescasy(obdobi, os_cislo, cislo_pom);
            decimal decDelka = 0;
            // Compute returns DBNull when no rows match. Its ToString is empty, so TryParse fails
            // and leaves decDelka at 0, and the cell shows "0". The same applies to the holiday
            // sum below.
            decimal.TryParse(tabDelka.Compute("Sum(delka)", "").ToString(), out decDelka);
            DataTable tabDelkaVeSvatek = Prescasy.GetPrescasyVeSvatek(obdobi, os_cislo, cislo_pom);
            decimal decDelkaSvatek = 0;
            decimal.TryParse(tabDelkaVeSvatek.Compute("Sum(delka)", "").ToString(), out decDelkaSvatek);
            // Convert.ToInt32 rounds a fractional minute sum to the nearest whole number, with
            // halves going to the even neighbour, before it is formatted.
            cell = CreateTableCell(PracListFunkce.MinutyNaHodiny(Convert.ToInt32(decDelka)) + "/ " + PracListFunkce.MinutyNaHodiny(Convert.ToInt32(decDelkaSvatek)));
            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.Width = Unit.Pixel(50);
            row.Cells.Add(cell);
            table.Rows.Add(row);

            return table;
        }        
        /// <summary>
        /// Four-row table for work on public holidays: a header, minutes carried from the previous
        /// month, that carry plus this month's svatek_celkem, and a blank row. The blank row gives
        /// it the same four rows as the overtime table beside it.
        /// </summary>
        private static Table _createTableSvatky(decimal os_cislo, short cislo_pom, DateTime obdobi, int svatek_celkem)
        {
            Table table = new Table();
            table.Width = Unit.Percentage(100);
            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            table.Attributes.Add("rules", "all");
            TableRow row = new TableRow();

            TableCell cell = new TableCell();
            cell = CreateTableCell("Práce ve svátek");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "Bold");
            cell.Attributes.Add("align", "center");
            cell.ColumnSpan = 2;
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
            cell = CreateTableCell("Z minulého měsíce:");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);

            DataTable tab = Prtl_prescasy.RetrieveOdprSv(os_cislo, cislo_pom, obdobi);
            Decimal presc_celk = 0;
            // Sums the minuty_celk column. With no rows the result stays 0, as in the overtime
            // table.
            Decimal.TryParse(tab.Compute("Sum(minuty_celk)", "").ToString(), out presc_celk);
            // The cast to int drops any fractional minutes of the carried sum.
            cell = CreateTableCell(PracListFunkce.MinutyNaHodiny((int)presc_celk));
            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.Width = Unit.Pixel(50);
            row.Cells.Add(cell);
            table.Rows.Add(row);

            row = new TableRow();
            cell = CreateTableCell("Celkem:");
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "Bold");
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            RozdeleniPrescasu.GetPraceSvPodnech(obdobi, os_cislo, cislo_pom);
            
            cell = CreateTableCell(PracListFunkce.MinutyNaHodiny((int)presc_celk + svatek_celkem));
            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "Bold");
            cell.Width = Unit.Pixel(50);
            row.Cells.Add(cell);
            table.Rows.Add(row);

            // The empty two-cell row matches the overtime table's payout row, which has no holiday
            // counterpart here.
            row = new TableRow();
            cell = new TableCell();
            cell.VerticalAlign = VerticalAlign.Bottom;
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.VerticalAlign = VerticalAlign.Bottom;
            cell.Width = Unit.Pixel(50);
            row.Cells.Add(cell);
            table.Rows.Add(row);
            
            return table;
        } 
        /// <summary>
        /// Wraps the text in two nested panels with the vertical-text CSS classes, so the
        /// stylesheet can rotate the label. A rowspan of 0 or less leaves the cell's default span.
        /// </summary>
        private static TableCell _createHeaderCell(string text, int rowspan)
        {
            TableCell cell = new TableCell();
            Panel panelV = new Panel();
            Panel panelVIn = new Panel();
            Label label = new Label();
            
            panelVIn.CssClass = "vertical-text__inner";
            panelV.CssClass = "vertical-text";

            label.Text = text;
            panelVIn.Controls.Add(label);
            panelV.Controls.Add(panelVIn);
            cell.Controls.Add(panelV);
            if (rowspan > 0)
            {
                cell.RowSpan = rowspan;
            }
            return cell;
        }
        /// <summary>
        /// Plain label cell centred through the HTML align attribute; most value cells on the sheet
        /// are built here.
        /// </summary>
        public static TableCell CreateTableCell(string text)
        {
            TableCell cell = CreateTableCellBezStylu(text);
            cell.Attributes.Add("align", "center");
            return cell;
        }
        /// <summary>
        /// Label-only cell with no alignment, for callers such as RekapRow that set their own
        /// styling.
        /// </summary>
        public static TableCell CreateTableCellBezStylu(string text)
        {
            TableCell cell = new TableCell();
            Label label = new Label();

            label.Text = text;
            cell.Controls.Add(label);
            return cell;
        }
        /// <summary>
        /// Returns a cell spanning 10 columns that holds a 2x2 table of name and personal number.
        /// The name is looked up by os_cislo through Pracovnik.CeleJmeno.
        /// </summary>
        public static TableCell CreateOsobaTabulka(decimal os_cislo)
        {
            Table table = new Table();
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            Label label = new Label();
            label.Text = "Jméno";
            cell.Controls.Add(label);
            row.Cells.Add(cell);
            cell = new TableCell();
            label = new Label();
            label.Text = Pracovnik.CeleJmeno(os_cislo);
            label.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            cell.Controls.Add(label);
            row.Cells.Add(cell);


            table.Rows.Add(row);
            row = new TableRow();

            cell = new TableCell();
            label = new Label();
            label.Text = "Osobní číslo";
            label.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            cell.Controls.Add(label);
            row.Cells.Add(cell);


            cell = new TableCell();
            label = new Label();
            label.Text = os_cislo.ToString();

            cell.Controls.Add(label);
            row.Cells.Add(cell);

            table.Rows.Add(row);

            TableCell c = new TableCell();
            c.ColumnSpan = 10;
            c.Controls.Add(table);
            return c;
        }
        /// <summary>
        /// Appends one bold cell per entry of kody_soucty (minutes) and then one bold grand-total
        /// cell, and returns the grand total in minutes. Example: [60, 90] writes "1", "1.5", "2.5"
        /// and returns 150. An empty list writes only a "0" cell and returns 0. With co "z" the
        /// layout matches the two-column job headers.
        /// </summary>
        public static int SumaceCell( string co, List<int> kody_soucty, TableRow row)
        {
            TableCell cell = new TableCell();
            int delka = 0;
            for (int k = 0; k < kody_soucty.Count; k++)
            {
                delka += kody_soucty[k];
                
                cell = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(kody_soucty[k]));
                cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");

                row.Cells.Add(cell);
                if (co == "z") // u zakazek jsou dve policka - hodiny v kancelari a v terenu
                {
                    cell.ColumnSpan = 2;
                    
                }

            }
            
            // The grand total is always written, even when kody_soucty is empty.
            cell = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(delka));
            cell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            if (co == "z") // u zakazek jsou dve policka - hodiny v kancelari a v terenu
            {
                cell.Style.Add("border-right", "2px solid");
            }
            row.Cells.Add(cell);


            return delka;
        }
        /// <summary>
        /// Fills one day row. For each value in list it sums delka from the tab rows whose klic
        /// column equals that value and whose datum equals ad_den. It adds that sum into index i of
        /// soucty_tyden and soucty_mesic, so both lists must have at least list.Count items in the
        /// same order as list. It then writes the cell and returns the day total in minutes.
        /// Example: two codes with 120 and 60 minutes write "2", "1" and a total cell "3", and
        /// return 180.
        /// </summary>
        public static int HodnotyASoucty( string klic, string rez_projekt, DateTime ad_den, DataTable tab, TableRow row, List<string> list, ref List<int> soucty_mesic, ref List<int> soucty_tyden, ref StrPracdnySvatky str_fond, ref int odprac_svatek)
        {
            ParametryDochazky param = new ParametryDochazky();
            
            // Shift data for this date; its Svatek flag decides whether work minutes also count as
            // holiday work.
            StrDelkySmen strSmena = PracdnySvatky.ZjistiSmenuPodleData(ref str_fond, ad_den);
            TableCell cell = new TableCell();
            int soucet = 0;
            int sv_soucet = 0;
            for (int i = 0; i < list.Count; i++)
            {
                int delka = 0;
                int svatek_softdelka = 0;
                // Format "s" writes the date as yyyy-MM-ddTHH:mm:ss, so only rows whose datum
                // equals ad_den exactly, time of day included, are selected.
                string f1 = klic +  "='" + list[i] + "' and datum='" + ad_den.ToString("s") + "'";
                
                foreach (DataRow r in tab.Select(f1))
                {
                    int kod = Convert.ToInt32(r["kod"]);
                    // When grouping by prac_str, absence codes are left out so that only work
                    // counts toward a job column.
                    if (!(klic == "prac_str" && param.IsKodAbs(kod)))
                    {
                        delka += Convert.ToInt32(r["delka"]);
                        // When grouping by code on a holiday, minutes of work codes are also
                        // collected as holiday work.
                        if (klic == "kod" && strSmena.Svatek && param.IsKodPrac(kod))
                        {
                            svatek_softdelka += Convert.ToInt32(r["delka"]);
                        }
                    }
                    
                }
                // Codes in the NV group are still shown in their cell but are kept out of the day,
                // week, month and holiday totals. Here list values must be numeric text, otherwise
                // Convert.ToInt16 throws.
                if (!(klic == "kod" && param.IsKodNV(Convert.ToInt16(list[i]))))
                {
                    soucet += delka;
                    soucty_tyden[i] += delka;
                    soucty_mesic[i] += delka;
                    sv_soucet += svatek_softdelka;
                }
                cell = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(delka));
                row.Cells.Add(cell);
                if (klic == "prac_str") // pouze u zakazek jsou sloupce dva
                {
                    cell.ColumnSpan = 2;

                }

            }
            
            // Day total cell; for job columns its thick right border closes the job group.
            cell = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(soucet));
            if (klic == "prac_str")
            {
                cell.Style.Add("border-right", "2px solid");
            }
            row.Cells.Add(cell);
            // Holiday minutes for the day are added to the caller's running total through the ref
            // parameter.
            odprac_svatek += sv_soucet;
            return soucet;
        }
        /// <summary>
        /// Converts minutes to hours, rounded to two decimals and written in the current culture:
        /// 90 gives 1.5, 100 gives 1.67, 20 gives 0.33, and -30 gives -0.5.
        /// </summary>
        public static string MinutyNaHodiny(int minuty)
        {
            return Decimal.Round((decimal)(minuty / 60f),2).ToString();
        }
        /// <summary>
        /// Rows with the four listed codes get the employee's prac_str for the period. Later
        /// filtering by prac_str then counts them under that value. tab is changed in place.
        /// </summary>
        public static void UpravZakazkyNaPracStr(decimal os_cislo, short cislo_pom, DateTime obdobi, ref DataTable tab)
        {
            string prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom, obdobi);
            for (int i = 0; i < tab.Rows.Count; i++)
            {
                int kod_i = Convert.ToInt32(tab.Rows[i]["kod"]);
                if (kod_i == 167 || kod_i == 600 || kod_i == 603 || kod_i == 604)
                {
                    tab.Rows[i]["prac_str"] = prac_str;
                }
            }
        }

        /// <summary>
        /// Adds a nested table of attendance events to cell. Entries with Zpusob "i" are paired in
        /// list order: an even index opens an interval and the next odd index sets its CasDo. Times
        /// 7:00, 11:00, 11:30 and 15:30 give the rows 7:00–11:00 and 11:30–15:30. The list is not
        /// sorted here, so the pairs are only right if it arrives in time order. An odd last entry
        /// keeps its existing CasDo.
        /// </summary>
        internal static void PruchodyNaRadek(List<Pruchod> ast_pruchody, TableCell cell)
        {
            Table table = new Table();
            List<Pruchod> pr_prtl = new List<Pruchod>();
            for (int i = 0; i < ast_pruchody.Where(pp => pp.Zpusob == "i").ToList().Count; i++)
            {
                var p = ast_pruchody.Where(pp => pp.Zpusob == "i").ToList()[i];
                if (i % 2 == 0)
                {
                    pr_prtl.Add(p);
                }
                else
                {
                    // Writes into the shared Pruchod object, so the caller's list sees the changed
                    // CasDo.
                    pr_prtl.Last().CasDo = p.Cas;
                }
            }
            for (int i = 0; i < pr_prtl.Count; i++)
            {
                // A null note is set to empty on the shared object before it is shown.
                if (pr_prtl[i].Poznamka == null)
                {
                    pr_prtl[i].Poznamka = "";
                }
                TableRow rr = new TableRow();
                table.Rows.Add(rr);
                TableCell c = new TableCell();
                rr.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl_pop = new Label();
                lbl_pop.Text = pr_prtl[i].Popisek;
                lbl_pop.Style.Add("white-space", "nowrap");
                Panel p = new Panel();
                p.Controls.Add(lbl_pop);
                c.Controls.Add(p);
                // A positive PopisekWidth fixes the label width and hides any overflow, so long
                // labels do not widen the column.
                if (PracList.PopisekWidth > 0)
                {
                    p.Width = PracList.PopisekWidth;
                    p.Style.Add("overflow", "hidden");
                }
                c = new TableCell();
                rr.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl_str = new Label();
                // The cost-centre tag in brackets appears only when editing of cost centres is on
                // and the entry has one.
                if (ParametryDochazky.EDIT_STRED && !string.IsNullOrEmpty(pr_prtl[i].Stredisko))
                {
                    lbl_str.Text = "[" + pr_prtl[i].Stredisko + "]";
                }
                c.Controls.Add(lbl_str);
                c = new TableCell();
                rr.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl_prtl = new Label();
                lbl_prtl.Text = PracList.Cas_to_String(pr_prtl[i].Cas);
                // Only the opening entry's Underline flag is read, and it styles both the start
                // and end time.
                if (pr_prtl[i].Underline)
                {
                    lbl_prtl.Style.Add(HtmlTextWriterStyle.TextDecoration, "underline");
                }
                c.Controls.Add(lbl_prtl);
                c = new TableCell();
                rr.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl_odej = new Label();
                lbl_odej.Text = PracList.Cas_to_String(pr_prtl[i].CasDo);
                if (pr_prtl[i].Underline)
                {
                    lbl_odej.Style.Add(HtmlTextWriterStyle.TextDecoration, "underline");
                }
                c.Controls.Add(lbl_odej);
                c = new TableCell();
                rr.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl = new Label();
                // The note is HTML-encoded so characters such as < show as text.
                lbl.Text = HttpUtility.HtmlEncode(pr_prtl[i].Poznamka);
                c.Controls.Add(lbl);

            }
            // Entries whose Zpusob is not "i", null included, each get their own row. A single
            // centred cell spanning the two time columns shows Doba formatted by
            // Cas_na_min.GetCasString.
            foreach (Pruchod p in ast_pruchody.Where(pp => pp.Zpusob != "i").ToList())
            {
                TableRow row = new TableRow();
                table.Rows.Add(row);
                TableCell c = new TableCell();
                row.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl = new Label();
                lbl.Text = p.Popisek;
                lbl.Style.Add("white-space", "nowrap");
                Panel panel = new Panel();
                panel.Controls.Add(lbl);
                c.Controls.Add(panel);
                if (PracList.PopisekWidth > 0)
                {
                    panel.Width = PracList.PopisekWidth;
                    panel.Style.Add("overflow", "hidden");
                }
                c = new TableCell();
                row.Cells.Add(c);
                c.CssClass = "val_top";
                Label lblStr = new Label();
                if (ParametryDochazky.EDIT_STRED && !string.IsNullOrEmpty(p.Stredisko))
                {
                    lblStr.Text = "[" + p.Stredisko + "]";
                }
                c.Controls.Add(lblStr);
                c = new TableCell();
                row.Cells.Add(c);
                c.CssClass = "val_top";
                c.Attributes.Add("align", "center");
                c.ColumnSpan = 2;
                Label lbl2 = new Label();
                lbl2.Text = Cas_na_min.GetCasString(p.Doba);
                c.Controls.Add(lbl2);
                c = new TableCell();
                row.Cells.Add(c);
                c.CssClass = "val_top";
                Label lbl3 = new Label();
                lbl3.Text = HttpUtility.HtmlEncode(p.Poznamka);
                c.Controls.Add(lbl3);
            }
            cell.Controls.Add(table);


        }
        /// <summary>
        /// Two-cell recap row: an indented label and a right-aligned value, both given as
        /// ready-made text.
        /// </summary>
        internal static TableRow RekapRow(string popisek, string hodnota)
        {
            TableRow row = new TableRow();
            TableCell c = CreateTableCellBezStylu(popisek);
            c.Style.Add(HtmlTextWriterStyle.PaddingLeft, "20px");
            row.Cells.Add(c);
            c = CreateTableCellBezStylu(hodnota);
            c.Style.Add(HtmlTextWriterStyle.PaddingLeft, "10px");
            c.Style.Add(HtmlTextWriterStyle.TextAlign, "Right");
            row.Cells.Add(c);
            return row;
        }



    }
    /// <summary>
    /// One attendance event as used by PruchodyNaRadek. Zpusob "i" entries are shown as Cas to
    /// CasDo intervals, and other entries show Doba. Underline, Popisek, Stredisko and Poznamka
    /// control how the event is displayed.
    /// </summary>
    public class Pruchod
    {
        public string Popisek { get; set; }
        public int Kod { get; set; }
        public DateTime Cas { get; set; }
        public DateTime CasDo { get; set; }
        public int Doba { get; set; }
        public string Poznamka { get; set; }
        public string Stredisko { get; set; }
        public string Zpusob { get; set; }
        public string Operace { get; set; }
        public bool Underline { get; set; }



    }

    /// <summary>
    /// The DataObject attribute, with the Select method mark on Nacist, lets an ObjectDataSource
    /// find and bind to this class.
    /// </summary>
    [System.ComponentModel.DataObject]
    class PrehledPrihlasenych
    {
       
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable Nacist(string stred, DateTime cas, int? pruchod, string rozsah)
        {
            return _createTable();
        }
        private static DataTable _createTable()
        {
            return new DataTable();
        }
        
    }
}
