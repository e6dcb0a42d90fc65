/*
 * Builds one employee's monthly attendance sheet as a server-side Table, and all of the work
 * happens inside the constructor. Each constructor first sets _obdobi and then calls nacti_zam to
 * load the employee record, because every builder reads _zamest. A customer test then picks one
 * layout. The grid layout works from SesumujMesic rows and keeps its running totals in local
 * lists. The standard layout calls CreateDny before it builds the recap, because CreateDny fills
 * the monthly minute sums that the recap and PrescasCelkem read.
 */
using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.ZakSpec;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Printable monthly work sheet for one employee, built as a Table. The JALRALIX customer gets
    /// a per-order grid from CreateTableJalralix. Everyone else gets CreateTable: a header, a
    /// day-by-day attendance grid, order and overtime recaps and a signature footer.
    /// </summary>
    public class PracList : Table
    {
        /// <summary>
        /// Employee snapshot for the printed month, filled once by nacti_zam. Both layouts take the
        /// personal number, employment number, contract hours, cost centre and the attendance
        /// parameters from here.
        /// </summary>
        private StrZam _zamest;

        /// <summary>
        /// Month being printed. Both day loops run from this value up to its PosledniDen,
        /// inclusive. The decimal/short constructor moves it to the 1st; the OSC_POMER constructor
        /// stores the date it is given.
        /// </summary>
        private DateTime _obdobi;

        /// <summary>
        /// Monthly totals, mostly in minutes, filled by CreateDny and read by CreateTable.
        /// stravenky_suma is a count of meal vouchers. rozdil_suma can go negative. CreateDny
        /// resets the first eight of these at its start. The last five (odpoledni to svatek_odpr)
        /// start from the field default of zero, because each sheet is a new object.
        /// </summary>
        private int fond_suma, odprac_suma, absence_suma, rozdil_suma, prest_suma, pohotovost_suma, prescas_suma, stravenky_suma, odpoledni_suma, nocni_suma, sobota_suma, nedele_suma, svatek_odpr_suma;

        /// <summary>
        /// Overtime balance in minutes. CreateTable sets it to overtime carried in plus the month's
        /// overtime and difference. The grid layout does not touch it.
        /// </summary>
        private int _prescasCelkem;

        /// <summary>
        /// Width for pass labels when passes are printed one per row: 120 when full code names are
        /// shown, 30 for short codes. When passes are printed inline it is 0.
        /// </summary>
        public static int PopisekWidth
        {
            get
            {
                if (ParametryDochazky.PRACOVNI_LIST_PRUCHOD_NA_RADEK)
                {
                    if (ParametryDochazky.PRACOVNI_LIST_NAZEV_KODU)
                    {
                        return 120;
                    }
                    return 30;
                }
                return 0;
            }
        }

        /// <summary>
        /// Public so a caller can read the balance once construction has finished. Reading it
        /// before CreateTable has run gives 0.
        /// </summary>
        public int PrescasCelkem
        {
            get
            {
                return _prescasCelkem;
            }
            set
            {
                _prescasCelkem = value;
            }
        }

        /// <summary>
        /// Takes the personal and employment numbers from an OSC_POMER record. Cislo_pom.Value
        /// throws InvalidOperationException when Cislo_pom has no value. The period is stored
        /// without moving it to the 1st of the month.
        /// </summary>
        public PracList(AlriDor.Funkce.OSC_POMER zam, DateTime obdobi)
        {
            _obdobi = obdobi;
            nacti_zam(zam.Os_cislo, zam.Cislo_pom.Value);
            // JALRALIX gets only the per-order grid. The return skips the standard layout, so
            // PrescasCelkem stays 0 for that customer.
            if (Zakaznik.IsCurrent("JALRALIX"))
            {
                CreateTableJalralix();
                return;
            }
            CreateTable();
        }

        /// <summary>
        /// Switches the standby column on or off in three places: the CreateDny header, each day
        /// row and the totals row. All three read this same property, so the cells stay under their
        /// headers.
        /// </summary>
        public bool PohotovostExists
        {
            get
            {
                return Globals.DchKody.KodyPohot.Length > 2;
            }
        }

        /// <summary>
        /// Gates the overtime header cell, each day's overtime cell and the blank overtime total
        /// cell. It also decides whether daily overtime is added to prescas_suma. When it is off,
        /// prescas_suma stays 0, and the recap balance is made only of carried-in overtime plus
        /// rozdil_suma.
        /// </summary>
        public bool PrescasyExists
        {
            get
            {
                return ParametryDochazky.PRESCASY_PRAC_LIST_COLUMN;
            }
        }

        /// <summary>
        /// Gates the meal-voucher column of CreateDny. When it is true, CreateDny needs a
        /// 'stravanarok' table in the detail data set and throws if that table is absent.
        /// </summary>
        public bool StravenkyExists
        {
            get
            {
                // OBVIRO always shows meal vouchers. Others need the parameter set to "a" and the
                // flat-rate meal allowance mode switched off.
                return Zakaznik.IsCurrent("OBVIRO") || (Parametry.ParametrCti("StravenkyDoPracListu") == "a" && !ParametryDochazky.STRAVNE_PAUSAL_ALA_OBROREN);
            }
        }

        public PracList(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            _obdobi = obdobi;
            _obdobi = new DateTime(obdobi.Year, obdobi.Month, 1);
            // Must run after _obdobi is set, because nacti_zam uses the period both to resolve the
            // employment and to fill the employee structure.
            nacti_zam(os_cislo, cislo_pom);
            if (Zakaznik.IsCurrent("JALRALIX"))
            {
                CreateTableJalralix();
                return;
            }
            CreateTable();
        }

        /// <summary>
        /// Builds the grid layout. It loads the month's rows from SesumujMesic and splits their
        /// values into order columns (list) and attendance-code columns (list4). The header is
        /// emitted on the 1st, then one row per day, then a Σ row after each Sunday and after the
        /// month's last day, then a ΣΣ month row. A final pass rewrites one total column, and a
        /// summary table is appended below.
        /// </summary>
        private void CreateTableJalralix()
        {
            SesumujMesic jalralixSum = new SesumujMesic();
            DataTable jalralixDataTable = jalralixSum.Retrieve(_zamest.Os_cislo, _zamest.PracPom.Cislo_pom, _obdobi, "");
            // Select returns every row whose code is null, but only the first of them is deleted.
            DataRow[] array = jalralixDataTable.Select("kod is null");
            if (array.Length != 0)
            {
                array[0].Delete();
            }
            // Work-day and holiday calendar for the month. It is passed by ref into every
            // HodnotyASoucty call and into ZjistiSmenuPodleData for the shift length, and finally
            // into SummaryTable.
            StrPracdnySvatky svatky = PracdnySvatky.Get(_zamest.Os_cislo, _obdobi, _obdobi.PosledniDen(), _obdobi, null);
            List<string> list = new List<string>();
            List<int> list2 = new List<int>();
            List<int> list3 = new List<int>();
            List<string> list4 = new List<string>();
            // list2/list3 are weekly and monthly minute totals per order column. list5/list6 are
            // the same totals per code column. Index k in them belongs to list[k] or list4[k].
            List<int> list5 = new List<int>();
            List<int> list6 = new List<int>();
            // num is the weekly difference against shift length and num2 the monthly one. num4 is
            // the part of the difference worked on holidays. num3 is only passed by ref to
            // HodnotyASoucty and then on to SummaryTable.
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;
            // Column and row positions for the rewrite pass after the loop. They start at -1 and
            // are set while the header is built on the 1st.
            int num5 = -1;
            int num6 = -1;
            int num7 = -1;
            int num8 = -1;
            // Marker string passed to RozdelPouziteKody, which leaves an equal prac_str out of the
            // order columns, and to the code-column HodnotyASoucty call.
            string rez_projekt = "xx--xx";
            RozdelPouziteKody(jalralixDataTable, rez_projekt, ref list4, ref list);
            // Zero-filled so the weekly and monthly accumulators have one slot per column before
            // HodnotyASoucty adds into them by index.
            for (int j = 0; j < list.Count; j++)
            {
                list2.Add(0);
                list3.Add(0);
            }
            for (int i = 0; i < list4.Count; i++)
            {
                list5.Add(0);
                list6.Add(0);
            }
            base.Style.Add(System.Web.UI.HtmlTextWriterStyle.BorderWidth, "2px");
            base.Style.Add(System.Web.UI.HtmlTextWriterStyle.BorderStyle, "solid");
            base.Style.Add("font-size", "0.85em");
            // rules=all draws lines between all cells. The pageBreakAfter class starts each sheet
            // on a new printed page.
            base.Attributes.Add("rules", "all");
            base.Attributes.Add("class", "pageBreakAfter");

            for (DateTime date = _obdobi; date <= _obdobi.PosledniDen(); date = date.AddDays(1.0))
            {
                // Header rows are built inside the loop, just before the first day's row, once the
                // column lists are known.
                if (date.Date.Day == 1)
                {
                    TableRow tableRow3 = new TableRow();
                    Rows.Add(tableRow3);
                    TableCell tableCell = new TableCell();
                    tableRow3.Cells.Add(tableCell);
                    Label label3 = new Label();
                    label3.Text = "PRACOVNÍ VÝKAZ";
                    label3.Font.Size = FontUnit.Medium;
                    label3.Font.Bold = true;
                    tableCell.Controls.Add(label3);
                    // The title spans two columns per order plus three. For example, 3 orders give
                    // 9 columns. This matches the two cells that CreateHeaderTableCell returns for
                    // each order in the header row below.
                    tableCell.ColumnSpan = list.Count * 2 + 3;
                    tableCell.Style.Add("border-right", "2px solid");
                    TableCell tableCell2 = new TableCell();
                    tableCell2.ColumnSpan = 10;
                    label3 = new Label();
                    label3.Text = "Období " + _obdobi.Month + "/" + _obdobi.Year;
                    label3.Font.Size = FontUnit.Medium;
                    label3.Font.Bold = true;
                    tableCell2.Controls.Add(label3);
                    tableRow3.Cells.Add(tableCell2);
                    TableRow tableRow4 = new TableRow();
                    tableRow4.Height = 150;
                    Rows.Add(tableRow4);
                    System.Collections.Generic.List<TableCell> list7 = PracListFunkce.CreateHeaderTableCell("Číslo zakázky- název zakázky", "", 1, 2, false);
                    tableRow4.Cells.Add(list7[0]);
                    list7 = PracListFunkce.CreateHeaderTableCell("Den v měsíci", "", 2, 2, true);
                    tableRow4.Cells.Add(list7[0]);
                    for (int k = 0; k < list.Count; k++)
                    {
                        // Each order header shows the order number and its project name, looked up
                        // per column.
                        string nazevProjektu = Vyr_zakazky.NazevProjektu(list[k]);
                        list7 = PracListFunkce.CreateHeaderTableCell(list[k], nazevProjektu, 2 + k + 1, 2, false);
                        tableRow4.Cells.Add(list7[0]);
                        tableRow4.Cells.Add(list7[1]);
                    }
                    list7 = PracListFunkce.CreateHeaderTableCell("Celkem hodin - Práce na zakázku", "", 2 + list.Count + 2, 2, true);
                    tableRow4.Cells.Add(list7[0]);
                    // Column index that the rewrite pass reads as the value to subtract. With 3
                    // orders it is 5.
                    num5 = 2 + list.Count;
                    // Index of the first day row. At this point the table holds the title row and
                    // this header row, so Rows.Count is 2 and num6 is 3. Index 2 goes to the
                    // code-header row added next, so the first day row gets 3.
                    num6 = Rows.Count + 1;
                    // The person table sits in the same header row, to the right of the order
                    // headers.
                    tableRow4.Cells.Add(PracListFunkce.CreateOsobaTabulka(_zamest.Os_cislo));
                    tableRow4 = new TableRow();
                    Rows.Add(tableRow4);
                    for (int l = 0; l < list4.Count; l++)
                    {
                        // Code headers show the code's name. list4 holds codes as strings, so they
                        // are converted back to short for the lookup.
                        list7 = PracListFunkce.CreateHeaderTableCell(CisDchKody.GetNazev(Convert.ToInt16(list4[l])), "", 2 + list.Count + l + 1, 0, false);
                        tableRow4.Cells.Add(list7[0]);
                    }
                    list7 = PracListFunkce.CreateHeaderTableCell("Celkem režie a absence", "", 2 + list.Count + list4.Count + 1, 0, false);
                    tableRow4.Cells.Add(list7[0]);
                    // Column index whose label the rewrite pass overwrites. With 3 orders and 4
                    // codes it is 2+3+4+1 = 10.
                    num7 = 2 + list.Count + list4.Count + 1;
                    list7 = PracListFunkce.CreateHeaderTableCell("Celkem hodiny", "", 2 + list.Count + list4.Count + 2, 0, false);
                    tableRow4.Cells.Add(list7[0]);
                    list7 = PracListFunkce.CreateHeaderTableCell("Přesčas/Napracováno", "", 2 + list.Count + list4.Count + 3, 0, false);
                    tableRow4.Cells.Add(list7[0]);
                }
                TableRow tableRow5 = new TableRow();
                Rows.Add(tableRow5);
                // Every day row starts with the short weekday name and the day number. The thick
                // right border separates these from the data columns.
                TableCell tableCell3 = PracListFunkce.CreateTableCell(date.NazevDneZkracenyCs());
                tableRow5.Cells.Add(tableCell3);
                tableCell3 = PracListFunkce.CreateTableCell(date.Date.Day.ToString());
                tableCell3.Style.Add("border-right", "2px solid");
                tableRow5.Cells.Add(tableCell3);
                // Adds the order cells for this date and adds into the weekly (list2) and monthly
                // (list3) order totals by ref. The return value is not used here.
                PracListFunkce.HodnotyASoucty("prac_str", "", date, jalralixDataTable, tableRow5, list, ref list3, ref list2, ref svatky, ref num3);
                // Adds the code cells for this date. Its return value, num9, is the day's total in
                // minutes, shown in the next cell and used for the difference.
                int num9 = PracListFunkce.HodnotyASoucty("kod", rez_projekt, date, jalralixDataTable, tableRow5, list4, ref list6, ref list5, ref svatky, ref num3);
                TableCell tableCell4 = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(num9));
                tableRow5.Cells.Add(tableCell4);
                StrDelkySmen strDelkySmen = PracdnySvatky.ZjistiSmenuPodleData(ref svatky, date);
                // Difference against the scheduled shift. The shift length is in hours and is
                // turned into minutes, so 540 minutes on an 8-hour shift gives 540 - 480 = 60.
                // Week and month totals both take it, and holidays also add it to num4.
                int num10 = num9 - (int)(Convert.ToDecimal(strDelkySmen.Delka) * 60m);
                num += num10;
                num2 += num10;
                if (strDelkySmen.Svatek)
                {
                    num4 += num10;
                }
                TableCell tableCell5 = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(num10));
                tableRow5.Cells.Add(tableCell5);
                // The loop goes on unless the day is a Sunday or the month's last day. A month
                // that ends on a Wednesday therefore closes with a partial-week Σ row.
                if (date.DayOfWeek != DayOfWeek.Sunday && !(date == date.PosledniDen()))
                {
                    continue;
                }
                tableRow5 = new TableRow();
                Rows.Add(tableRow5);
                TableCell tableCell6 = PracListFunkce.CreateTableCell("Σ");
                tableCell6.Style.Add("font-weight", "bold");
                tableRow5.Cells.Add(tableCell6);
                tableCell6 = new TableCell();
                tableCell6.Style.Add("border-right", "2px solid");
                tableRow5.Cells.Add(tableCell6);
                // Weekly Σ row: order totals from list2, then code totals from list5 (the returned
                // sum is shown in its own cell), then the weekly difference.
                PracListFunkce.SumaceCell("z", list2, tableRow5);
                tableCell6 = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(PracListFunkce.SumaceCell("k", list5, tableRow5)));
                tableCell6.Style.Add("font-weight", "bold");
                tableRow5.Cells.Add(tableCell6);
                tableCell6 = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(num));
                tableCell6.Style.Add("font-weight", "bold");
                tableRow5.Cells.Add(tableCell6);
                // Only the weekly accumulators are cleared. list3, list6, num2 and num4 keep
                // running for the ΣΣ row and the summary.
                for (int m = 0; m < list4.Count; m++)
                {
                    list5[m] = 0;
                }
                for (int n = 0; n < list2.Count; n++)
                {
                    list2[n] = 0;
                }
                num = 0;
            }
            // Month ΣΣ row, built from the monthly lists with the same layout as the weekly rows
            // and given a thick bottom border.
            TableRow tableRow6 = new TableRow();
            Rows.Add(tableRow6);
            TableCell tableCell7 = PracListFunkce.CreateTableCell("ΣΣ");
            tableCell7.Style.Add("font-weight", "bold");
            tableRow6.Cells.Add(tableCell7);
            tableCell7 = new TableCell();
            tableCell7.Style.Add("border-right", "2px solid");
            tableRow6.Cells.Add(tableCell7);
            PracListFunkce.SumaceCell("z", list3, tableRow6);
            tableCell7 = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(PracListFunkce.SumaceCell("k", list6, tableRow6)));
            tableCell7.Style.Add("font-weight", "bold");
            tableRow6.Cells.Add(tableCell7);
            tableCell7 = PracListFunkce.CreateTableCell(PracListFunkce.MinutyNaHodiny(num2));
            tableCell7.Style.Add("font-weight", "bold");
            tableRow6.Cells.Add(tableCell7);
            foreach (TableCell cell in tableRow6.Cells)
            {
                cell.Style.Add("border-bottom", "2px solid black");
            }
            num8 = Rows.Count;
            // Walks from the first day row to the ΣΣ row, Σ rows included. It reads the labels in
            // columns num5 and num7 as hours and writes back (num7 - num5) in minutes. For
            // example, "8" and "6" give 480 - 360 = 120. Text that does not parse counts as 0.
            // decimal.TryParse uses the current culture, and the cells are cast to Label.
            for (int num11 = num6; num11 < num8; num11++)
            {
                TableRow tableRow7 = Rows[num11];
                decimal result;
                decimal num12 = 0m;
                decimal num13 = 0m;
                string text = ((Label)tableRow7.Cells[num5].Controls[0]).Text;
                string text2 = ((Label)tableRow7.Cells[num7].Controls[0]).Text;
                if (decimal.TryParse(text, out result))
                {
                    num12 = result;
                }
                if (decimal.TryParse(text2, out result))
                {
                    num13 = result;
                }
                // Hours are turned into minutes and truncated, so 7.99 hours gives 479.4 and
                // becomes 479 minutes.
                int num14 = Convert.ToInt32(Math.Truncate((num13 * 60m)));
                int num15 = Convert.ToInt32(Math.Truncate((num12 * 60m)));
                ((Label)tableRow7.Cells[num7].Controls[0]).Text = PracListFunkce.MinutyNaHodiny(num14 - num15);
            }
            // Final row with one cell spanning 20 columns. It holds the summary table, fed with
            // contract hours, the calendar, the month difference num2, the holiday part num4 and
            // num3.
            TableRow tableRow8 = new TableRow();
            TableCell tableCell8 = new TableCell();
            tableCell8.ColumnSpan = 20;
            tableRow8.Cells.Add(tableCell8);
            Rows.Add(tableRow8);
            tableCell8.Controls.Add(PracListFunkce.SummaryTable(_zamest.PracPom.Hod_uvazek, _zamest.Os_cislo, _zamest.PracPom.Cislo_pom, _obdobi, svatky, num2, num4, num3));
        }

        /// <summary>
        /// One pass over the summary rows. Rows with a null code are skipped. Distinct prac_str
        /// values that Vyr_zakazky.IsProjekt accepts and that differ from rez_projekt become
        /// orders. Every distinct non-null code is collected as a string, including codes from
        /// order rows. Both lists are cleared first, then sorted as strings, so code "10" sorts
        /// before "9".
        /// </summary>
        private void RozdelPouziteKody(DataTable tab, string rez_projekt, ref List<string> kody, ref List<string> zakazky)
        {
            kody.Clear();
            zakazky.Clear();
            for (int i = 0; i < tab.Rows.Count; i++)
            {
                string text = tab.Rows[i]["prac_str"].ToString();
                if (tab.Rows[i]["kod"] == DBNull.Value)
                {
                    continue;
                }
                int num = Convert.ToInt32(tab.Rows[i]["kod"]);
                if (Vyr_zakazky.IsProjekt(text) && rez_projekt != text && !zakazky.Contains(text))
                {
                    zakazky.Add(text);
                }
                if (!kody.Contains(num.ToString()))
                {
                    kody.Add(num.ToString());
                }
            }
            zakazky.Sort();
            kody.Sort();
        }

        /// <summary>
        /// Resolves the employment and fills _zamest. When cislo_pom is -1, Platny_Pomer supplies
        /// the employment valid at _obdobi and its other outputs are dropped. NaplnStrukturuStrZam
        /// then fills the structure for that period.
        /// </summary>
        private void nacti_zam(decimal os_cislo, short cislo_pom)
        {
            StrZam zam;
            if (cislo_pom == -1)
            {
                string obdobi_od;
                Prac_pom.Platny_Pomer(os_cislo, _obdobi, out cislo_pom, out var _, out obdobi_od);
            }
            zam = default(StrZam);
            new DochazkaFunkce().NaplnStrukturuStrZam(_obdobi, os_cislo, cislo_pom, ref zam);
            _zamest = zam;
        }

        /// <summary>
        /// Four-column block of employee name and personal number. An optional company row follows
        /// when the parameter PracListZobrPodnik is "a", then the cost centre and the approver.
        /// Values from the database are HTML-encoded because Label.Text is rendered without
        /// encoding.
        /// </summary>
        private Table CreateSubHlavicku()
        {
            Table table = new Table();
            Label child = new Label();
            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();
            System.Web.UI.WebControls.TableRow tableRow = new System.Web.UI.WebControls.TableRow();
            child = new Label();
            child.Text = "[%Zaměstnanec%]: ";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            child = new Label();
            child.Text = System.Web.HttpUtility.HtmlEncode(Pracovnik.PrijmeniJmeno(_zamest.Os_cislo));
            child.Font.Bold = false;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            child = new Label();
            child.Text = "[%Osobní číslo%]:";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            child = new Label();
            child.Text = _zamest.Os_cislo.ToString();
            child.Font.Bold = false;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            table.Rows.Add(tableRow);
            // The company row adds two empty cells after the name so it keeps the four-column
            // shape of the other rows.
            if (Parametry.ParametrCti("PracListZobrPodnik") == "a")
            {
                tableRow = new System.Web.UI.WebControls.TableRow();
                child = new Label();
                child.Text = "[%Podnik%]: ";
                child.Font.Bold = true;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.Controls.Add(child);
                tableRow.Cells.Add(tableCell);
                child = new Label();
                string text = CisPodniky.Nazev(ViceIco.GetIdPodnikuZamestnance(_zamest.Os_cislo));
                child.Text = System.Web.HttpUtility.HtmlEncode(text);
                child.Font.Bold = false;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.Controls.Add(child);
                tableRow.Cells.Add(tableCell);
                child = new Label();
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.Controls.Add(child);
                tableRow.Cells.Add(tableCell);
                child = new Label();
                child.Text = "";
                child.Font.Bold = false;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tableCell.Controls.Add(child);
                tableRow.Cells.Add(tableCell);
                table.Rows.Add(tableRow);
            }
            tableRow = new System.Web.UI.WebControls.TableRow();
            child = new Label();
            child.Text = "[%Středisko%]: ";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            child = new Label();
            child.Text = System.Web.HttpUtility.HtmlEncode(CisStredisko.CelyNazev(_zamest.PracPom.Prac_str));
            child.Font.Bold = false;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            child = new Label();
            child.Text = "[%Potvrdil%]:";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            child = new Label();
            child.Text = "";
            // A positive result is used as the request number. The approver's name is shown only
            // when IsFinischedOK reports the attendance request as finished and a resolver is set.
            // In every other case the cell stays blank.
            int num = Pozadavek.Exists(_zamest.Os_cislo, _zamest.PracPom.Cislo_pom, "dochazka", _obdobi);
            if (num > 0)
            {
                Str_workfl_proc item;
                item = default(Str_workfl_proc);
                if (new Pozadavekdochazka().IsFinischedOK(num, ref item) && item.resitel.HasValue)
                {
                    child.Text = System.Web.HttpUtility.HtmlEncode(Pracovnik.PrijmeniJmeno(item.resitel.Value));
                }
            }
            child.Font.Bold = false;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            tableCell.Controls.Add(child);
            tableRow.Cells.Add(tableCell);
            table.Rows.Add(tableRow);
            return table;
        }

        /// <summary>
        /// Title with the printed month and year. The title cell is 100% wide, which pushes the
        /// date cell to the right edge.
        /// </summary>
        private Table CreateHlavicku()
        {
            Label child = new Label();
            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();
            Table table = new Table();
            System.Web.UI.WebControls.TableRow item = new System.Web.UI.WebControls.TableRow();
            child.Text = "[%Pracovní výkaz zaměstnance%] " + _obdobi.Month + "/ " + _obdobi.Year;
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Medium;
            tableCell.Controls.Add(child);
            tableCell.Style.Add(System.Web.UI.HtmlTextWriterStyle.Width, "100%");
            item.Cells.Add(tableCell);
            tableCell = new System.Web.UI.WebControls.TableCell();
            Label label = new Label();
            // The date the sheet is printed, not the period.
            label.Text = DateTime.Today.ToString("dd.MM.yyyy");
            tableCell.Controls.Add(label);
            item.Cells.Add(tableCell);
            table.Rows.Add(item);
            return table;
        }

        /// <summary>
        /// Builds the day grid: a header row whose columns depend on flags, one row per day from
        /// GetSumaci, a totals row and a break-total row. Header, day rows and totals test the same
        /// flags in the same order, so each cell lands under its header. As a side effect it fills
        /// the monthly sum fields that CreateTable reads afterwards.
        /// </summary>
        private Table CreateDny()
        {
            new ParametryDochazky();
            fond_suma = 0;
            odprac_suma = 0;
            absence_suma = 0;
            rozdil_suma = 0;
            prest_suma = 0;
            pohotovost_suma = 0;
            prescas_suma = 0;
            stravenky_suma = 0;
            Table table = new Table();
            table.Style.Add("border-collapse", "collapse");
            System.Web.UI.WebControls.TableRow tableRow = new System.Web.UI.WebControls.TableRow();
            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();
            Label child = new Label();
            tableRow.Cells.Add(tableCell);
            tableCell.Controls.Add(child);
            tableCell.Width = 30;
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            tableCell.Style.Add("border-bottom-style", "solid");
            tableCell.Style.Add("border-bottom-color", "Black");
            tableCell.Style.Add("border-bottom-width", "1px");
            child.Text = "[%Den%]";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            // The passes header spans two columns, covering the day-name cell and the passes cell
            // of each day row.
            tableCell.ColumnSpan = 2;
            child = new Label();
            tableRow.Cells.Add(tableCell);
            tableCell.Controls.Add(child);
            tableCell.Width = 140;
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            tableCell.Style.Add("border-bottom-style", "solid");
            tableCell.Style.Add("border-bottom-color", "Black");
            tableCell.Style.Add("border-bottom-width", "1px");
            child.Text = "[%Průchody%]";
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            if (ParametryDochazky.GenPrestVisible)
            {
                tableCell = new System.Web.UI.WebControls.TableCell();
                child = new Label();
                tableRow.Cells.Add(tableCell);
                tableCell.Controls.Add(child);
                tableCell.Width = 90;
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tableCell.Style.Add("border-bottom-style", "solid");
                tableCell.Style.Add("border-bottom-color", "Black");
                tableCell.Style.Add("border-bottom-width", "1px");
                child.Text = "[%Přestávky%]";
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                child.Font.Bold = true;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            }
            tableCell = new System.Web.UI.WebControls.TableCell();
            child = new Label();
            tableRow.Cells.Add(tableCell);
            tableCell.Controls.Add(child);
            child.Text = "[%Odprac.%]";
            tableCell.Width = 70;
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            tableCell.Style.Add("border-bottom-style", "solid");
            tableCell.Style.Add("border-bottom-color", "Black");
            tableCell.Style.Add("border-bottom-width", "1px");
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            tableCell = new System.Web.UI.WebControls.TableCell();
            child = new Label();
            tableRow.Cells.Add(tableCell);
            tableCell.Controls.Add(child);
            tableCell.Width = 70;
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            tableCell.Style.Add("border-bottom-style", "solid");
            tableCell.Style.Add("border-bottom-color", "Black");
            tableCell.Style.Add("border-bottom-width", "1px");
            child.Text = "[%Absence%]";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            if (PohotovostExists)
            {
                tableCell = new System.Web.UI.WebControls.TableCell();
                child = new Label();
                tableRow.Cells.Add(tableCell);
                tableCell.Controls.Add(child);
                tableCell.Width = 70;
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.Style.Add("border-bottom-style", "solid");
                tableCell.Style.Add("border-bottom-color", "Black");
                tableCell.Style.Add("border-bottom-width", "1px");
                child.Text = "[%Pohotov.%]";
                child.Font.Bold = true;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            }
            if (PrescasyExists)
            {
                tableCell = new System.Web.UI.WebControls.TableCell();
                child = new Label();
                tableRow.Cells.Add(tableCell);
                tableCell.Controls.Add(child);
                tableCell.Width = 70;
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.Style.Add("border-bottom-style", "solid");
                tableCell.Style.Add("border-bottom-color", "Black");
                tableCell.Style.Add("border-bottom-width", "1px");
                child.Text = "[%Přesčas%]";
                child.Font.Bold = true;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            }
            tableCell = new System.Web.UI.WebControls.TableCell();
            child = new Label();
            tableRow.Cells.Add(tableCell);
            tableCell.Controls.Add(child);
            tableCell.Width = 70;
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            tableCell.Style.Add("border-bottom-style", "solid");
            tableCell.Style.Add("border-bottom-color", "Black");
            tableCell.Style.Add("border-bottom-width", "1px");
            child.Text = "[%Rozdíl%]";
            child.Font.Bold = true;
            child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            if (StravenkyExists)
            {
                tableCell = new System.Web.UI.WebControls.TableCell();
                child = new Label();
                tableRow.Cells.Add(tableCell);
                tableCell.Controls.Add(child);
                tableCell.Width = 70;
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.Style.Add("border-bottom-style", "solid");
                tableCell.Style.Add("border-bottom-color", "Black");
                tableCell.Style.Add("border-bottom-width", "1px");
                child.Text = "[%Stravenky%]";
                child.Font.Bold = true;
                child.Font.Size = System.Web.UI.WebControls.FontUnit.Small;
            }
            table.Rows.Add(tableRow);
            TDataSet dataSet = new TDataSet();
            DateTime date = _obdobi;
            DateTime dateTime = _obdobi.PosledniDen();
            // Returns one summary row per day. It also fills dataSet, which supplies the
            // 'pruchody', 'prestavky' and 'stravanarok' tables read for each day below.
            TDataTable sumaci = Dochazka.GetSumaci(_obdobi, dateTime, ref _zamest, true, ref dataSet, false, true);
            for (; date <= dateTime; date = date.AddDays(1.0))
            {
                bool flag = false;
                // Weekend days and holidays, weekend holidays included, get a bold day number and
                // name.
                flag = date.DayOfWeek == DayOfWeek.Sunday || date.DayOfWeek == DayOfWeek.Saturday;
                PlanovaciKalendar planovaciKalendar = new PlanovaciKalendar();
                planovaciKalendar.Reset(_obdobi);
                bool flag2 = planovaciKalendar.JeSvatekVcetneVikendoveho(date);
                string text = "";
                string text2 = "";
                string text3 = "";
                string text4 = "";
                string text5 = "";
                string text6 = "";
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                int num4 = 0;
                int num5 = 0;
                int num6 = 0;
                int num7 = 0;
                int num8 = 0;
                int num9 = 0;
                int num10 = 0;
                int num11 = 0;
                int num12 = 0;
                System.Collections.Generic.List<Pruchod> list = new System.Collections.Generic.List<Pruchod>();
                System.Collections.Generic.List<Pruchod> list2 = new System.Collections.Generic.List<Pruchod>();
                // A day without a summary row keeps zeros and empty texts, so its cells stay blank
                // and no passes are listed, because passes are only loaded inside this branch.
                DataRow[] array = sumaci.Select("den=#" + date.ToString("yyyy-MM-dd 00:00") + "#");
                if (array.Length != 0)
                {
                    num3 = Convert.ToInt32(array[0]["odprac"]);
                    num2 = Convert.ToInt32(array[0]["absence"]);
                    num4 = Convert.ToInt32(array[0]["rozdil"]);
                    num = Convert.ToInt32(array[0]["prestavky"]);
                    num5 = Convert.ToInt32(array[0]["pohotovost"]);
                    num6 = Convert.ToInt32(array[0]["prescas"]);
                    num8 = Convert.ToInt32(array[0]["nocni"]);
                    num7 = Convert.ToInt32(array[0]["odpoledni"]);
                    num9 = Convert.ToInt32(array[0]["sobota"]);
                    num10 = Convert.ToInt32(array[0]["nedele"]);
                    num11 = Convert.ToInt32(array[0]["svatek_odpr"]);
                    text4 = Convert.ToString(array[0]["zkratka"]).Trim();
                    // Controls which days enter the monthly totals. The default setting counts
                    // every day. KPredchozimuDni counts only days before today and KAktualnimuDni
                    // counts through today. Printing the current month on the 10th under
                    // KPredchozimuDni sums days 1 to 9. Each day's own cells show its values
                    // either way.
                    if (ParametryDochazky.MES_SUMACE_CELOMESICNI_ROZDILY == default(CELOMES_ROZDILY) || (date < DateTime.Now.Date && ParametryDochazky.MES_SUMACE_CELOMESICNI_ROZDILY == CELOMES_ROZDILY.KPredchozimuDni) || (date <= DateTime.Now.Date && ParametryDochazky.MES_SUMACE_CELOMESICNI_ROZDILY == CELOMES_ROZDILY.KAktualnimuDni))
                    {
                        fond_suma += Convert.ToInt32(array[0]["fond"]);
                        odprac_suma += num3;
                        absence_suma += num2;
                        rozdil_suma += num4;
                        prest_suma += num;
                        pohotovost_suma += num5;
                        odpoledni_suma += num7;
                        nocni_suma += num8;
                        // Overtime enters the month total only when its column is shown, which
                        // keeps the recap balance consistent with the visible grid.
                        if (PrescasyExists)
                        {
                            prescas_suma += num6;
                        }
                        sobota_suma += num9;
                        nedele_suma += num10;
                        svatek_odpr_suma += num11;
                    }
                    text = Cas_na_min.GetCas(num3, "0:00");
                    text2 = Cas_na_min.GetCas(num2, "0:00");
                    text3 = Cas_na_min.GetCas(num4, "0:00");
                    Cas_na_min.GetCas(num, "0:00");
                    text5 = Cas_na_min.GetCas(num5, "0:00");
                    text6 = Cas_na_min.GetCas(num6, "0:00");
                    list = new System.Collections.Generic.List<Pruchod>();
                    list2 = new System.Collections.Generic.List<Pruchod>();
                    // The detail data set must contain 'pruchody'. Without it this throws instead
                    // of printing a day with no passes.
                    DataTable dataTable = dataSet.Tables["pruchody"];
                    if (dataTable == null)
                    {
                        throw new Exception("V DataSetu pro detail nebyla nalezena tabulka 'pruchody'");
                    }
                    // Passes stamped from midnight to 23:59:59 of the day, both ends inclusive.
                    DataRow[] array2 = dataTable.Select("cas<=#" + date.ToString("yyyy-MM-dd 23:59:59") + "# AND (cas>=#" + date.ToString("yyyy-MM-dd 00:00") + "# )");
                    for (int num13 = 0; num13 < array2.Length; num13++)
                    {
                        Pruchod pruchod = new Pruchod();
                        int num14 = Convert.ToInt32(array2[num13]["kod"]);
                        pruchod.Kod = num14;
                        pruchod.Cas = Convert.ToDateTime(array2[num13]["cas"]);
                        pruchod.Operace = Convert.ToString(array2[num13]["operace"]).Trim();
                        // Passes whose operation is neither "t" nor "w" are underlined in the
                        // inline listing.
                        pruchod.Underline = (pruchod.Operace != "t" && pruchod.Operace != "w");
                        if (array2[num13]["doba"] != DBNull.Value)
                        {
                            pruchod.Doba = Convert.ToInt32(array2[num13]["doba"]);
                        }
                        // Shows the code's full name when PRACOVNI_LIST_NAZEV_KODU is set,
                        // otherwise its abbreviation. An empty label falls back to the day
                        // summary's zkratka.
                        pruchod.Popisek = ((!ParametryDochazky.PRACOVNI_LIST_NAZEV_KODU) ? array2[num13]["zkratka"].ToString() : array2[num13]["nazev"].ToString());
                        if (string.IsNullOrEmpty(pruchod.Popisek))
                        {
                            pruchod.Popisek = text4;
                        }
                        pruchod.Poznamka = Convert.ToString(array2[num13]["poznamka"]).Trim();
                        pruchod.Operace = Convert.ToString(array2[num13]["operace"]).Trim();
                        pruchod.Stredisko = ((array2[num13]["prac_str"] == DBNull.Value) ? "" : array2[num13]["prac_str"].ToString().Trim());
                        pruchod.Zpusob = CisDchKody.GetZpusob(num14);
                        list.Add(pruchod);
                    }
                }
                tableRow = new System.Web.UI.WebControls.TableRow();
                table.Rows.Add(tableRow);
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                tableRow.Cells.Add(tableCell);
                child = new Label();
                child.Text = date.Day.ToString();
                if (flag || flag2)
                {
                    child.Font.Bold = true;
                }
                tableCell.Controls.Add(child);
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
                tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                tableCell.Style.Add("padding-left", "2px");
                tableCell.Style.Add("padding-right", "3px");
                tableRow.Cells.Add(tableCell);
                child = new Label();
                child.Text = date.NazevDneZkracenyCs();
                if (flag || flag2)
                {
                    child.Font.Bold = true;
                }
                tableCell.Controls.Add(child);
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.Style.Add("text-align", "left");
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                tableRow.Cells.Add(tableCell);
                // Two ways to show passes: one per row through PruchodyNaRadek, or one inline
                // comma-separated list of labels in this cell.
                if (ParametryDochazky.PRACOVNI_LIST_PRUCHOD_NA_RADEK)
                {
                    PracListFunkce.PruchodyNaRadek(list, tableCell);
                }
                else
                {
                    // default(DateTime) means no break is open. It is declared for each day, so an
                    // open break never carries over to the next day.
                    DateTime zacatek_prest = default(DateTime);
                    ParametryDochazky parametryDochazky = new ParametryDochazky();
                    for (int num15 = 0; num15 < list.Count; num15++)
                    {
                        Pruchod pruchod2 = list[num15];
                        // Break pairing. A zero-length pass with a break code opens a break, and
                        // the next zero-length pass of any code closes it. The minutes between are
                        // added to num, shown in brackets in the absence column. TELREVIA skips
                        // this pairing. An open break left at the end of the day adds nothing.
                        if (pruchod2.Doba == 0 && (parametryDochazky.IsKodPrest(pruchod2.Kod) || zacatek_prest != default(DateTime)) && !Zakaznik.IsCurrent("TELREVIA"))
                        {
                            if (zacatek_prest == default(DateTime))
                            {
                                zacatek_prest = pruchod2.Cas;
                            }
                            else
                            {
                                DateTime cas = pruchod2.Cas;
                                // num already holds the day's prestavky minutes from the summary
                                // row, so paired break time is added on top. A break from 12:00 to
                                // 12:30 adds 30.
                                num = num + (int)F_DateTime.MinutesAfter(zacatek_prest, cas);
                                zacatek_prest = default(DateTime);
                            }
                        }
                        // A time is appended only for passes whose Zpusob is "i" or whose code
                        // counts as a departure. Other passes show only their label. Cas_to_String
                        // prints 23:59:59 as 24:00.
                        string text7 = ((pruchod2.Zpusob == "i" || parametryDochazky.IsKodOdchod(pruchod2.Kod)) ? (System.Web.HttpUtility.HtmlEncode(pruchod2.Popisek) + " " + Cas_to_String(pruchod2.Cas)) : System.Web.HttpUtility.HtmlEncode(pruchod2.Popisek));
                        if (!string.IsNullOrEmpty(pruchod2.Poznamka))
                        {
                            // A note is appended after "=" and the cost centre in brackets when
                            // EDIT_STRED is on. Every piece is HTML-encoded before it goes into
                            // the label.
                            text7 = text7 + "=" + System.Web.HttpUtility.HtmlEncode(pruchod2.Poznamka);
                        }
                        if (ParametryDochazky.EDIT_STRED && !string.IsNullOrEmpty(pruchod2.Stredisko))
                        {
                            text7 = text7 + "[" + System.Web.HttpUtility.HtmlEncode(pruchod2.Stredisko) + "]";
                        }
                        // Every pass but the last gets a trailing comma, so the inline list reads
                        // as one sentence.
                        if (num15 < list.Count - 1)
                        {
                            text7 += ", ";
                        }
                        Label label2 = new Label();
                        label2.Text = text7;
                        if (pruchod2.Underline)
                        {
                            label2.Style.Add("text-decoration", "underline");
                        }
                        tableCell.Controls.Add(label2);
                    }
                }
                // Lists the generated breaks whose start falls on this day, formatted as
                // HH:mm-HH:mm and joined with <br /> so each break takes its own line.
                if (ParametryDochazky.GenPrestVisible)
                {
                    string text8 = "";
                    DataRow[] array3 = dataSet.Tables["prestavky"].Select("cas_od<=#" + date.ToString("yyyy-MM-dd 23:59") + "# AND (cas_od>=#" + date.ToString("yyyy-MM-dd 00:00") + "# )");
                    for (int num18 = 0; num18 < array3.Length; num18++)
                    {
                        DataRow dataRow = array3[num18];
                        DateTime dateTime2 = Convert.ToDateTime(dataRow["cas_od"]);
                        DateTime dateTime3 = Convert.ToDateTime(dataRow["cas_do"]);
                        text8 = text8 + dateTime2.Hour.ToString("00") + ":" + dateTime2.Minute.ToString("00") + "-" + dateTime3.Hour.ToString("00") + ":" + dateTime3.Minute.ToString("00");
                        if (num18 < array3.Length - 1)
                        {
                            text8 += "<br />";
                        }
                    }
                    Label label3 = new Label();
                    label3.Text = text8;
                    tableCell = new System.Web.UI.WebControls.TableCell();
                    tableCell.Style.Add("text-align", "center");
                    tableCell.Style.Add("vertical-align", "top");
                    tableRow.Cells.Add(tableCell);
                    tableCell.Controls.Add(label3);
                }
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                tableRow.Cells.Add(tableCell);
                child = new Label();
                // A zero value leaves the cell empty, so on the sheet a blank cell means zero.
                if (num3 != 0)
                {
                    child.Text = text;
                }
                tableCell.Controls.Add(child);
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                tableRow.Cells.Add(tableCell);
                child = new Label();
                // The absence cell shows absence time followed by the break time in parentheses.
                // When there is no absence, only the bracketed break time appears.
                if (num2 != 0 || num != 0)
                {
                    string text9 = "";
                    if (num2 != 0)
                    {
                        text9 = text2;
                    }
                    if (num != 0)
                    {
                        text9 = text9 + "(" + Cas_na_min.GetCas(num, "0:00") + ")";
                    }
                    child.Text = text9;
                }
                tableCell.Controls.Add(child);
                if (PohotovostExists)
                {
                    tableCell = new System.Web.UI.WebControls.TableCell();
                    tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                    tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                    tableRow.Cells.Add(tableCell);
                    child = new Label();
                    if (num5 != 0)
                    {
                        string text10 = "";
                        if (num5 != 0)
                        {
                            text10 = text5;
                        }
                        child.Text = text10;
                    }
                    tableCell.Controls.Add(child);
                }
                if (PrescasyExists)
                {
                    tableCell = new System.Web.UI.WebControls.TableCell();
                    tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                    tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                    tableRow.Cells.Add(tableCell);
                    child = new Label();
                    if (num6 != 0)
                    {
                        string text11 = "";
                        if (num6 != 0)
                        {
                            text11 = text6;
                        }
                        child.Text = text11;
                    }
                    tableCell.Controls.Add(child);
                }
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableRow.Cells.Add(tableCell);
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                child = new Label();
                if (num4 != 0)
                {
                    child.Text = text3;
                }
                tableCell.Controls.Add(child);
                if (StravenkyExists)
                {
                    // The meal-voucher count comes from the 'ks' column for that date. It stays 0
                    // when there is no row or the value is null. It is added to stravenky_suma
                    // whatever the day-cutoff setting says.
                    DataTable dataTable2 = dataSet.Tables["stravanarok"];
                    if (dataTable2 == null)
                    {
                        throw new Exception("V DataSetu pro detail nebyla nalezena tabulka 'stravanarok'");
                    }
                    DataRow[] array5 = dataTable2.Select("datum=#" + date.ToString("yyyy-MM-dd 00:00") + "#");
                    if (array5.Length != 0 && array5[0]["ks"] != DBNull.Value)
                    {
                        num12 = Convert.ToInt32(array5[0]["ks"]);
                    }
                    tableCell = new System.Web.UI.WebControls.TableCell();
                    tableRow.Cells.Add(tableCell);
                    tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                    tableCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                    child = new Label();
                    child.Text = num12.ToString();
                    tableCell.Controls.Add(child);
                    stravenky_suma += num12;
                }
            }
            // Work fund in hours is fond_suma / 60. Days are hours divided by the daily contract
            // hours, when those are positive. For example, 10080 minutes give 168 hours, and at 8
            // hours a day that is 21.0 days. Without contract hours the day count stays 0.
            decimal num16 = default(decimal);
            num16 = fond_suma;
            num16 /= 60m;
            decimal num17 = default(decimal);
            if (_zamest.PracPom.Hod_uvazek.GetValueOrDefault() > 0m && _zamest.PracPom.Hod_uvazek.HasValue)
            {
                num17 = num16 / _zamest.PracPom.Hod_uvazek.Value;
            }
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell = new System.Web.UI.WebControls.TableCell();
            // Spans the day, passes (two) and optional break columns, so the totals start under
            // the worked-time column: 1 + 2 + 1 = 4, or 3 without breaks.
            if (ParametryDochazky.GenPrestVisible)
            {
                tableCell.ColumnSpan = 4;
            }
            else
            {
                tableCell.ColumnSpan = 3;
            }
            tableRow.Cells.Add(tableCell);
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            child = new Label();
            child.Text = ReadGlobalResource.ReadString("_Fond_32_pracovní_32_doby") + " :" + num17.ToString("0.0") + " " + ReadGlobalResource.ReadString("dní") + "             " + num16 + " " + ReadGlobalResource.ReadString("hodin");
            tableCell.Controls.Add(child);
            tableCell.Style.Add("border-top-style", "solid");
            tableCell.Style.Add("border-top-color", "Black");
            tableCell.Style.Add("border-top-width", "2px");
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow.Cells.Add(tableCell);
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            child = new Label();
            child.Text = Cas_na_min.GetCas(odprac_suma);
            tableCell.Controls.Add(child);
            tableCell.Style.Add("border-top-style", "solid");
            tableCell.Style.Add("border-top-color", "Black");
            tableCell.Style.Add("border-top-width", "2px");
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow.Cells.Add(tableCell);
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            child = new Label();
            child.Text = Cas_na_min.GetCas(absence_suma);
            tableCell.Controls.Add(child);
            tableCell.Style.Add("border-top-style", "solid");
            tableCell.Style.Add("border-top-color", "Black");
            tableCell.Style.Add("border-top-width", "2px");
            if (PohotovostExists)
            {
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableRow.Cells.Add(tableCell);
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                child = new Label();
                child.Text = Cas_na_min.GetCas(pohotovost_suma);
                tableCell.Controls.Add(child);
                tableCell.Style.Add("border-top-style", "solid");
                tableCell.Style.Add("border-top-color", "Black");
                tableCell.Style.Add("border-top-width", "2px");
            }
            if (PrescasyExists)
            {
                // The overtime total cell gets no text but keeps the column count. Overtime for
                // the month shows in the recap balance instead.
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableRow.Cells.Add(tableCell);
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
                child = new Label();
                tableCell.Controls.Add(child);
                tableCell.Style.Add("border-top-style", "solid");
                tableCell.Style.Add("border-top-color", "Black");
                tableCell.Style.Add("border-top-width", "2px");
            }
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow.Cells.Add(tableCell);
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            child = new Label();
            child.Text = Cas_na_min.GetCas(rozdil_suma);
            tableCell.Controls.Add(child);
            tableCell.Style.Add("border-top-style", "solid");
            tableCell.Style.Add("border-top-color", "Black");
            tableCell.Style.Add("border-top-width", "2px");
            if (StravenkyExists)
            {
                tableCell = new System.Web.UI.WebControls.TableCell();
                tableRow.Cells.Add(tableCell);
                tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                child = new Label();
                child.Text = stravenky_suma.ToString();
                tableCell.Controls.Add(child);
                tableCell.Style.Add("border-top-style", "solid");
                tableCell.Style.Add("border-top-color", "Black");
                tableCell.Style.Add("border-top-width", "2px");
            }
            table.Rows.Add(tableRow);
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow.Cells.Add(tableCell);
            // Spans day, passes, optional breaks, worked time and absence, 6 or 5 columns. Right
            // alignment puts the bracketed break total at the edge of the absence column, where
            // the daily break times appear.
            if (ParametryDochazky.GenPrestVisible)
            {
                tableCell.ColumnSpan = 6;
            }
            else
            {
                tableCell.ColumnSpan = 5;
            }
            tableCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
            child = new Label();
            child.Text = "(" + Cas_na_min.GetCas(prest_suma) + ")";
            tableCell.Controls.Add(child);
            table.Rows.Add(tableRow);
            return table;
        }

        /// <summary>
        /// Formats a time as HH:mm and drops the seconds, so 07:05:30 becomes "07:05". A time of
        /// 23:59:59 is shown as "24:00" so an end-of-day stamp reads as midnight.
        /// </summary>
        public static string Cas_to_String(DateTime cas)
        {
            if (cas.Hour == 23 && cas.Minute == 59 && cas.Second == 59)
            {
                return "24:00";
            }
            return cas.Hour.ToString("00") + ":" + cas.Minute.ToString("00");
        }

        private System.Collections.Generic.List<Label> _zprac_pruchody_radkove(ref DataTable table_pruchody)
        {
            return new System.Collections.Generic.List<Label>();
        }

        /// <summary>
        /// Stacks the sheet into outer rows: title, sub-header, day grid, an empty spacer row, a
        /// flex row holding the order list and the recap, and the signature footer. CreateDny must
        /// run before the recap block because the recap reads the sums it fills.
        /// </summary>
        private void CreateTable()
        {
            base.Style.Add("page-break-after", "always");
            base.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            base.Style.Add("color", "var(--kscolor2text)");
            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();
            Label label = new Label();
            System.Web.UI.WebControls.TableRow tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell.Controls.Add(CreateHlavicku());
            tableRow.Cells.Add(tableCell);
            Rows.Add(tableRow);
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell.Controls.Add(CreateSubHlavicku());
            tableRow.Cells.Add(tableCell);
            Rows.Add(tableRow);
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell.Controls.Add(CreateDny());
            tableRow.Cells.Add(tableCell);
            Rows.Add(tableRow);
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableRow.Cells.Add(tableCell);
            Rows.Add(tableRow);
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableCell.Attributes.Add("collspan", "100%");

            // A flex row places the order table and the recap table side by side.
            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Style.Add(HtmlTextWriterStyle.Display, "flex");
            div.Style.Add("flex-direction", "row");

            SesumujMesic sesumujMesic = new SesumujMesic();
            // Same monthly summary source as the grid layout. Here each row is simply listed with
            // its code, name, optional cost centre, days and duration.
            DataTable dtZakazky = sesumujMesic.Retrieve(_zamest.Os_cislo, _zamest.PracPom.Cislo_pom, _obdobi, "");
            Table tbZakazky = new Table
            {
                Style = {
                    [HtmlTextWriterStyle.BorderCollapse] = "collapse",
                    [HtmlTextWriterStyle.Height] = "fit-content",
                }
            };

            // Two empty header cells sit over the code and name columns. The cost-centre header
            // appears only with EDIT_STRED, matching the data cell added under the same flag.
            TableRow trZakazky = new TableRow();
            trZakazky.Cells.Add(new TableCell());
            trZakazky.Cells.Add(new TableCell());

            TableCell tcHeader = new TableCell();
            if (ParametryDochazky.EDIT_STRED)
            {
                tcHeader = new TableCell();
                tcHeader.Text = "[%Střed.%]";
                tcHeader.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                trZakazky.Cells.Add(tcHeader);
            }

            tcHeader = new TableCell();
            tcHeader.Text = "[%Dny%]";
            tcHeader.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
            trZakazky.Cells.Add(tcHeader);

            tcHeader = new TableCell();
            tcHeader.Text = "[%Hodiny%]";
            tcHeader.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
            trZakazky.Cells.Add(tcHeader);

            tbZakazky.Rows.Add(trZakazky);
            foreach (DataRow dataRow in dtZakazky.Rows)
            {
                long delka = Convert.ToInt32(dataRow["delka"]);
                int num = AlriDor.Funkce.Cas_na_min.GetHod(delka) ?? 0;
                int num2 = AlriDor.Funkce.Cas_na_min.GetMin(delka) ?? 0;
                var trZakazka = new TableRow();
                tbZakazky.Rows.Add(trZakazka);

                TableCell tcCell = new TableCell();
                tcCell.Text = System.Web.HttpUtility.HtmlEncode(dataRow["kod"].ToString());
                trZakazka.Cells.Add(tcCell);

                tcCell = new TableCell();
                tcCell.Text = System.Web.HttpUtility.HtmlEncode(dataRow["nazev"].ToString());
                trZakazka.Cells.Add(tcCell);
                if (ParametryDochazky.EDIT_STRED)
                {
                    tcCell = new TableCell();
                    tcCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
                    tcCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                    tcCell.Text = System.Web.HttpUtility.HtmlEncode(Convert.ToString(dataRow["prac_str"]));
                    trZakazka.Cells.Add(tcCell);
                }

                tcCell = new TableCell();
                tcCell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                tcCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                // Days are shown with at most one decimal, so 2.50 shows as "2.5" and 3 as "3".
                tcCell.Text = Convert.ToDecimal(dataRow["dny"]).ToString("0.#");
                trZakazka.Cells.Add(tcCell);

                tcCell = new TableCell();
                // delka is turned into whole minutes; any fraction is truncated before formatting.
                tcCell.Text = Cas_na_min.GetCas((int)Convert.ToDecimal(dataRow["delka"]));
                tcCell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                tcCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
                trZakazka.Cells.Add(tcCell);
            }
            div.Controls.Add(tbZakazky);

            Table tbRekapitulace = new Table();
            tbRekapitulace.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");

            // Overtime already sent in earlier periods, truncated to whole minutes. It is the
            // starting point of the balance.
            int prescasMesicOdeslany = (int)Prtl_prescasy.GetSumaPresc(_zamest.Os_cislo, _zamest.PracPom.Cislo_pom, _obdobi);
            tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Suma přesčasů z min. období%]", Cas_na_min.GetCas(prescasMesicOdeslany, "0:00")));
            // Current balance is carried overtime plus the month's overtime plus the month's
            // difference. For example, 120 + 60 + (-30) = 150 minutes. The month parts follow the
            // day-cutoff rule used in CreateDny.
            tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Aktuální stav přesčasů%]", Cas_na_min.GetCas(prescasMesicOdeslany + prescas_suma + rozdil_suma, "0:00")));
            PrescasCelkem = 0;
            PrescasCelkem = prescasMesicOdeslany + prescas_suma + rozdil_suma; //pro vsechny

            // Only for employees whose hours above the fund are processed. A trial run of the
            // transfer splits the month into three lists. Each list's Hodiny sum is shown in
            // minutes only when positive, so 2.5 hours shows as 150 minutes and an empty list adds
            // no row.
            if (_zamest.ParametryDochazky.CoSHodinamiNadFond == CoSHodinamiNadFond.Zpracovavat)
            {
                List<StrDchSumace> mesicZpracovaneVver = new List<StrDchSumace>();
                List<StrDchSumace> mesicZpracovanevZmenu50 = new List<StrDchSumace>();
                List<StrDchSumace> mesicZpracovaneNeZmenuNevyplac = new List<StrDchSumace>();
                PrenosDochazky.ZpracujZamestnanceNaNecisto(_zamest, _obdobi, ref mesicZpracovaneVver, ref mesicZpracovanevZmenu50, ref mesicZpracovaneNeZmenuNevyplac);
                decimal? hodinyProplatit = mesicZpracovanevZmenu50.Sum(aa => aa.Hodiny);
                decimal? hodinyProZamek = mesicZpracovaneNeZmenuNevyplac.Sum(aa => aa.Hodiny);
                decimal? hodinyZmena = mesicZpracovaneVver.Sum(aa => aa.Hodiny);

                if (hodinyProplatit > 0)
                {
                    tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Přesčas k proplacení%]", Cas_na_min.GetCas((int)((hodinyProplatit ?? 0) * 60), "0:00")));
                }

                if (hodinyProZamek > 0)
                {
                    tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Základ přesčasu%]", Cas_na_min.GetCas((int)((hodinyProZamek ?? 0) * 60), "0:00")));
                }

                if (hodinyZmena > 0)
                {
                    tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Přesúvazek%]", Cas_na_min.GetCas((int)((hodinyZmena ?? 0) * 60), "0:00")));
                }
            }

            // Each allowance row needs both the employee's entitlement flag and a positive monthly
            // sum. The sums come from CreateDny under the same day-cutoff rule.
            if (_zamest.ParametryDochazky.NarokNaOdpoledniPripl && odpoledni_suma > 0)
            {
                tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Odpolední příplatek%]", Cas_na_min.GetCas(odpoledni_suma, "0:00")));
            }

            if (_zamest.ParametryDochazky.NarokNaNocniPripl && nocni_suma > 0)
            {
                tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Noční příplatek%]", Cas_na_min.GetCas(nocni_suma, "0:00")));
            }

            if (_zamest.ParametryDochazky.NarokNaPriplZaSobotu && sobota_suma > 0)
            {
                tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Příplatek za sobotu%]", Cas_na_min.GetCas(sobota_suma, "0:00")));
            }

            if (_zamest.ParametryDochazky.NarokNaPriplZaNedeli && nedele_suma > 0)
            {
                tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Příplatek za neděli%]", Cas_na_min.GetCas(nedele_suma, "0:00")));
            }

            // This entitlement is a number, not a flag. Any non-zero value enables the
            // holiday-work row.
            if (_zamest.ParametryDochazky.NarokNaPriplZaPraciVeSvatek != 0 && svatek_odpr_suma > 0)
            {
                tbRekapitulace.Rows.Add(PracListFunkce.RekapRow("[%Práce ve svátek%]", Cas_na_min.GetCas(svatek_odpr_suma, "0:00")));
            }

            div.Controls.Add(tbRekapitulace);

            tableCell.Controls.Add(div);
            tableRow.Controls.Add(tableCell);
            Rows.Add(tableRow);
            tableRow = new System.Web.UI.WebControls.TableRow();
            tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow.Cells.Add(tableCell);
            // The signature footer is the last row of the sheet.
            tableCell.Controls.Add(Paticka());
            Rows.Add(tableRow);
        }

        /// <summary>
        /// Full-width block 100 pixels tall. A right-aligned nested table holds a dotted signature
        /// line above the employee-signature caption.
        /// </summary>
        private WebControl Paticka()
        {
            Table table = new Table();
            table.Style.Add(HtmlTextWriterStyle.Width, "100%");
            table.Style.Add(HtmlTextWriterStyle.Height, "100px");
            System.Web.UI.WebControls.TableRow tableRow = new System.Web.UI.WebControls.TableRow();
            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();
            tableRow.Cells.Add(tableCell);
            table.Rows.Add(tableRow);
            tableCell.Attributes.Add("align", "right");
            Table table2 = new Table();
            System.Web.UI.WebControls.TableRow item = new System.Web.UI.WebControls.TableRow();
            table2.Rows.Add(item);
            System.Web.UI.WebControls.TableCell tableCell2 = new System.Web.UI.WebControls.TableCell();
            Label label = new Label();
            label.Text = "...............................";
            item.Cells.Add(tableCell2);
            tableCell2.Controls.Add(label);
            item = new System.Web.UI.WebControls.TableRow();
            table2.Rows.Add(item);
            tableCell2 = new System.Web.UI.WebControls.TableCell();
            label = new Label();
            label.Text = "[%Podpis zaměstnance%]";
            item.Cells.Add(tableCell2);
            tableCell2.Controls.Add(label);
            tableCell.Controls.Add(table2);
            return table;
        }
    }
}
