/*
 * Builds a printable monthly work report for one employee as an ASP.NET WebForms Table, filled
 * from an IDochazkaD4 data object. The constructor only stores the source and reads one display
 * parameter; Create must be called afterwards to add the rows. Create stacks the rows in this
 * order: a header, an employee sub-header, a day-by-day grid, a surcharge summary, and then
 * absence and overtime summaries side by side. Overloads of _td append one cell to a row, holding
 * either a text label or a nested table. Two computed flags decide whether full-time overtime
 * columns or weekly part-time columns appear.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace AlriDor.Dochazka.D4
{
    public class PracListD4 : Table
    {
        /// <summary>
        /// Set only in the constructor. It is true only when parameter "PL_cely_nazev_kodu" reads
        /// exactly "a", and it chooses KodStartCelyNazev over KodStartNazev in passage cells.
        /// </summary>
        private readonly bool _zobrazovatCelyNazevKodu;

        /// <summary>
        /// The single data source that every builder method reads. It is assigned in the
        /// constructor and is never checked for null.
        /// </summary>
        private IDochazkaD4 _dochazka { get; set; }
        /// <summary>
        /// True when the employee is not processed by the weekly part-time rule and the overtime
        /// mode is not Zadny. It adds the ordered-overtime column and the full-time rows of the
        /// overtime summary. It is re-evaluated on every access, and the cast throws
        /// InvalidCastException if the source is not a DochazkaD4.
        /// </summary>
        private bool _zobrazovaFullTimePrescasy => !_dochazka.Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne((DochazkaD4)this._dochazka)
                                                        && (int)this._dochazka.PrescasySetting.ZpusobZpracPrescasu != (int)ZpusobZpracPrescasu.Zadny;
        /// <summary>
        /// The weekly counterpart of the flag above: the part-time rule applies and the overtime
        /// mode is not Zadny. When the weekly check returns the same answer both times, the two
        /// flags exclude each other, and both are false under Zadny.
        /// </summary>
        private bool _zobrazovatTydenniPrescasy => _dochazka.Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne((DochazkaD4)this._dochazka)
        && (int)this._dochazka.PrescasySetting.ZpusobZpracPrescasu != (int)ZpusobZpracPrescasu.Zadny;
        /// <summary>
        /// Read-only view of the value fixed in the constructor.
        /// </summary>
        private bool ZobrazovatCelyNazevKodu { get => _zobrazovatCelyNazevKodu;  }

        /// <summary>
        /// No rows are built here, so the table stays empty until Create runs.
        /// </summary>
        public PracListD4(IDochazkaD4 doch)
        {
            _dochazka = doch;
            _zobrazovatCelyNazevKodu = Parametry.ParametrCti("PL_cely_nazev_kodu") == "a";
        }

        /// <summary>
        /// A label styled as inline-block, used for every text cell produced by _td.
        /// </summary>
        private class LabelInlineBlock : Label
        {
            public LabelInlineBlock()
                : base()
            {
                this.Style.Add("display", "inline-block");
            }
        }

        /// <summary>
        /// Shorthand for a text cell with no CSS class and no column span.
        /// </summary>
        private TableCell _td(TableRow row, string val)
        {
            return _td(row, val, string.Empty, 1);
        }

        /// <summary>
        /// Adds the cell to the row before filling it, so cells appear in call order. ColumnSpan is
        /// set only for values above 1; 1, 0 or a negative value leave the default single column.
        /// </summary>
        private TableCell _td(TableRow row, string val, string css, int collspan = 1)
        {
            TableCell cell = new TableCell();
            cell.VerticalAlign = VerticalAlign.Top;
            if (collspan > 1)
            {
                cell.ColumnSpan = collspan;
            }

            row.Cells.Add(cell);
            LabelInlineBlock lb = new LabelInlineBlock();
            lb.Text = val;
            cell.Controls.Add(lb);
            cell.CssClass = css;
            return cell;
        }

        /// <summary>
        /// Builds a cell holding an inner table with one row per passage, written as "code
        /// start-end". The code name is trimmed, and a null name leaves only a leading space before
        /// the times. Unlike the text overload, the cell is added to the row after its content is
        /// built.
        /// </summary>
        private TableCell _td(TableRow row, List<PruchodD4> ciste, string css)
        {
            TableCell cell = new TableCell();
            Table tb = new Table();
            tb.CssClass = "ks-pl-inner-table";
            ciste.ForEach(aa => {
                TableRow tr = new TableRow();
                tb.Rows.Add(tr);
                string z = ZobrazovatCelyNazevKodu ? aa.KodStartCelyNazev?.Trim() : aa.KodStartNazev?.Trim();
                _td(tr, z + " " + aa.StartTime + "-" + aa.EndTime);
            });
            cell.Controls.Add(tb);
            row.Cells.Add(cell);
            cell.CssClass = css;
            return cell;
        }

        /// <summary>
        /// Returns an empty cell, already added to the row, when the collection is empty or its
        /// total duration is zero minutes. Otherwise only the first element is read, and it must
        /// itself be a TimePeriodCollection; each of its periods becomes a row such as
        /// "08:00-11:30".
        /// </summary>
        private TableCell _td(TableRow row, Itenso.TimePeriod.TimePeriodCollection intervaly, string css)
        {
            TableCell cell = new TableCell();
            if (intervaly.Count==0 || intervaly.Duration.TotalMinutes==0) { row.Cells.Add(cell); return cell; }
            Itenso.TimePeriod.TimePeriodCollection intervaly2 = intervaly.First() as Itenso.TimePeriod.TimePeriodCollection;

            Table tb = new Table();
            tb.CssClass = "ks-pl-inner-table";
            foreach (Itenso.TimePeriod.ITimePeriod ci in intervaly2)
            {
                TableRow tr = new TableRow();
                tb.Rows.Add(tr);
                _td(tr, ci.Start.ToString("HH:mm") + "-" + ci.End.ToString("HH:mm"));
            };

            cell.Controls.Add(tb);
            row.Cells.Add(cell);
            cell.CssClass = css;
            return cell;            
        }

        /// <summary>
        /// A null value still adds an empty cell, so the columns stay aligned. Otherwise it builds
        /// six rows in fixed order: VykazanoWithLabel, RozdilWithLabel, NadFondWithLabel,
        /// PrescasWithLabel, PrijatoWithLabel and OdvedenoWithLabel. The CSS class is applied to
        /// both the inner table and the cell.
        /// </summary>
        private TableCell _td(TableRow row, ZkraceneUvazkyTydenniD4 zkr, string css)
        {
            TableCell cell = new TableCell();
            if( zkr == null) { row.Cells.Add(cell); return cell; };

            Table tb = new Table();
            tb.CssClass = css;
            TableRow tr = new TableRow();
            tb.Rows.Add(tr);
            _td(tr, zkr.VykazanoWithLabel);
            tr = new TableRow();
            tb.Rows.Add(tr);
            _td(tr, zkr.RozdilWithLabel);
            tr = new TableRow();
            tb.Rows.Add(tr);
            _td(tr, zkr.NadFondWithLabel);
            tr = new TableRow();
            tb.Rows.Add(tr);
            _td(tr, zkr.PrescasWithLabel);
            tr = new TableRow();
            tb.Rows.Add(tr);
            _td(tr, zkr.PrijatoWithLabel);
            tr = new TableRow();
            tb.Rows.Add(tr);
            _td(tr, zkr.OdvedenoWithLabel);

            cell.Controls.Add(tb);
            row.Cells.Add(cell);
            cell.CssClass = css;
            return cell;
        }

        /// <summary>
        /// Builds three rows of four cells, each row holding two label/value pairs. Row one shows
        /// the employee name and personal number, row two the company and agency, and row three the
        /// cost centre and the approver. Every row keeps four cells so the pairs line up in
        /// columns.
        /// </summary>
        private Table CreateSubHlavicku()
        {
            Table tbl = new Table();
            Label lbl = new Label();
            TableCell tc = new TableCell();
            TableRow tr = new TableRow();
            lbl = new Label();
            lbl.Text = "[%Zaměstnanec%]: ";
            lbl.Font.Bold = true;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = Funkce.Pracovnik.PrijmeniJmeno(_dochazka.Zamestnanec.Os_cislo);
            lbl.Font.Bold = false;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);            

            lbl = new Label();
            lbl.Text = "[%Osobní číslo%]:";
            lbl.Font.Bold = true;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);            

            lbl = new Label();
            lbl.Text = _dochazka.Zamestnanec.Os_cislo.ToString();
            lbl.Font.Bold = false;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);            
            tbl.Rows.Add(tr);

            tr = new TableRow();
            lbl = new Label();
            lbl.Text = "[%Podnik%]: ";
            lbl.Font.Bold = true;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = Ciselniky.CisPodniky.Nazev(_dochazka.Zamestnanec.IdPodniku);
            lbl.Font.Bold = false;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);

            // Both agency cells are always added, and they stay blank when IdAgentury has no
            // value, which keeps four cells in this row.
            lbl = new Label();
            if (_dochazka.Zamestnanec.IdAgentury.HasValue)
            {
                lbl.Text = "Agentura".Preloz();
                lbl.Font.Bold = true;
                lbl.Font.Size = FontUnit.Small;
            }
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);

            lbl = new Label();
            if (_dochazka.Zamestnanec.IdAgentury.HasValue)
            {
                lbl.Text = new Ciselniky.CisPracAgentur().Nazev(_dochazka.Zamestnanec.IdAgentury.Value);
            }
            lbl.Font.Bold = false;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.HorizontalAlign = HorizontalAlign.Left;
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);

            tr = new TableRow();
            lbl = new Label();
            lbl.Text = "[%Středisko%]: ";
            lbl.Font.Bold = true;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = Ciselniky.CisStredisko.CelyNazev(_dochazka.Zamestnanec.PracPom.Prac_str);
            lbl.Font.Bold = false;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);

            lbl = new Label();
            lbl.Text = "[%Potvrdil%]:";
            lbl.Font.Bold = true;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);

            lbl = new Label();
            lbl.Text = "";

            // Looks up an attendance request for this employee, employment and period. An id above
            // zero means one exists, and zero or less leaves the approver blank.
            int idposp = Pozadavky.Pozadavek.Exists(this._dochazka.Zamestnanec.Os_cislo, this._dochazka.Zamestnanec.PracPom.Cislo_pom,
                "dochazka", this._dochazka.Obdobi);
            if (idposp > 0)
            {
                Pozadavky.Str_workfl_proc wfl_form;
                wfl_form = new Pozadavky.Str_workfl_proc();
                Pozadavky.Pozadavekdochazka poz = new Pozadavky.Pozadavekdochazka();
                // IsFinischedOK fills wfl_form by reference. The approver name is shown only when
                // the request finished OK and resitel has a value.
                if (poz.IsFinischedOK(idposp, ref wfl_form))
                {
                    if (wfl_form.resitel != null) { lbl.Text = Funkce.Pracovnik.PrijmeniJmeno(wfl_form.resitel.Value); }
                }
            }

            lbl.Font.Bold = false;
            lbl.Font.Size = FontUnit.Small;
            tc = new TableCell();
            tc.HorizontalAlign = HorizontalAlign.Left;
            tc.Controls.Add(lbl);
            tr.Cells.Add(tc);
            tbl.Rows.Add(tr);
            return tbl;
        }

        /// <summary>
        /// Builds a one-row header. The title shows the period as month and year, and the month is
        /// not zero-padded, so March appears as "3/". The title cell's 100% width pushes the second
        /// cell, which holds today's date as dd.MM.yyyy, to the right edge.
        /// </summary>
        private Table CreateHlavicku()
        {
            Label lbl = new Label();
            TableCell tc = new TableCell();
            Table tbl = new Table();
            TableRow tr = new TableRow();
            lbl.Text = $"[%Pracovní výkaz zaměstnance%] {_dochazka.Obdobi.Month.ToString()}/ {_dochazka.Obdobi.Year.ToString()}";
            lbl.Font.Bold = true;
            lbl.Font.Size = FontUnit.Medium;
            tc.Controls.Add(lbl);
            tc.Style.Add(HtmlTextWriterStyle.Width, "100%");
            tr.Cells.Add(tc);

            TableCell tc2 = new TableCell();
            Label lb = new Label();
            lb.Text = DateTime.Today.ToString("dd.MM.yyyy");
            tc2.Controls.Add(lb);
            tr.Cells.Add(tc2);           
            tbl.Rows.Add(tr);

            return tbl;
        }

        /// <summary>
        /// Fills this table in a fixed row order. page-break-after makes each report start a new
        /// printed page when several are rendered together. Every call appends rows, so calling it
        /// twice duplicates the whole report.
        /// </summary>
        public void Create()
        {
            this.Style.Add("page-break-after", "always");
            this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            this.Style.Add("color", "var(--kscolor2text)");
            TableCell tc = new TableCell();
            Label lb = new Label();
            TableRow tr;

            tr = new TableRow();
            tc.Controls.Add(CreateHlavicku());
            tr.Cells.Add(tc);
            this.Rows.Add(tr);

            tc = new TableCell();
            tr = new TableRow();
            tc.Controls.Add(CreateSubHlavicku());
            tr.Cells.Add(tc);
            this.Rows.Add(tr);

            tc = new TableCell();
            tr = new TableRow();
            tc.Controls.Add(CreateDny());
            tr.Cells.Add(tc);
            this.Rows.Add(tr);

            // The surcharge summary gets its own padded row. SlouceniZobrvMS chooses one merged
            // weekend value or separate Saturday and Sunday values.
            tr = new TableRow();
            this.Rows.Add(tr);
            tc = new TableCell();
            tc.Style.Add(HtmlTextWriterStyle.PaddingTop, "20px");
            tr.Cells.Add(tc);
            Table pripl = CreateRekapitulaciPriplatku(this._dochazka.PriplatkyVikendoveSettings.SlouceniZobrvMS);
            tc.Controls.Add(pripl);

            // A nested one-row table holds two 50% cells, so the absence summary and the overtime
            // summary sit next to each other.
            tr = new TableRow();
            this.Rows.Add(tr);
            TableCell tl2col = new TableCell();
            tr.Cells.Add(tl2col);

            Table l2col = new Table();
            tl2col.Controls.Add(l2col);
            TableRow l2row = new TableRow();
            l2col.Rows.Add(l2row);


            tr = new TableRow();
            this.Rows.Add(tr);

            tc = new TableCell();
            l2row.Cells.Add(tc);
            tc.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            tc.Style.Add(HtmlTextWriterStyle.PaddingTop, "20px");
            tc.Style.Add(HtmlTextWriterStyle.Width, "50%");
            tc.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            tc.Controls.Add(CreateRekapitulaci());

            tc = new TableCell();
            l2row.Cells.Add(tc);
            tc.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            tc.Style.Add(HtmlTextWriterStyle.PaddingTop, "20px");
            tc.Style.Add(HtmlTextWriterStyle.Width, "50%");
            tc.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            tc.Controls.Add(CreateRekapPrescasu());
        }


        /// <summary>
        /// Builds a six-column overtime grid. Rows for full-time overtime, ordered overtime, excess
        /// workload and the balance appear only under the full-time flag. The yearly row is always
        /// present, and the holiday row depends on the holiday handling variant. The two border
        /// classes visually join a label cell with its value cell.
        /// </summary>
        private Table CreateRekapPrescasu()
        {
            Table tbl = new Table();
            tbl.Style.Add(HtmlTextWriterStyle.Width, "100%");           
            tbl.CssClass = "ks-pl-rekap-prescasu";

            if (_zobrazovaFullTimePrescasy)            
            {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);
                _td(tr, "");
                _td(tr, "Celkem".Preloz());
                _td(tr, "Převedeno".Preloz());
                _td(tr, "", "ks-no-right-border", 1);
                _td(tr, "", "ks-no-left-border", 1);
                _td(tr, "Zbývá".Preloz());

                tr = new TableRow();
                tbl.Rows.Add(tr);
                _td(tr, "Přesčas za NV".Preloz());
                _td(tr, _dochazka.PrescasySumy.Cas);
                _td(tr, _dochazka.PrescasySumy.CasPrevedeno);
                _td(tr, "K proplacení".Preloz() + ":", "ks-no-right-border", 1);
                _td(tr, _dochazka.PrescasySumy.CasKProplaceni, "ks-no-left-border", 1);
                _td(tr, _dochazka.PrescasySumy.CasZbyva);
            }
            {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);
                _td(tr, "Roční".Preloz());

            
                _td(tr, _dochazka.PrescasySumy.CasSumaZaRok);
                _td(tr, _dochazka.PrescasySumy.CasPrevedeno);
                _td(tr, "Limit".Preloz() + ":", "ks-no-right-border", 1);
                _td(tr, _dochazka.PrescasySumy.CasLimitRok, "ks-no-left-border", 1);
                _td(tr, _dochazka.PrescasySumy.CasZbytekLimituRok);
            }

            {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);
                // Without the full-time flag, the row is still added with six empty cells instead
                // of the ordered-overtime figures.
                if (_zobrazovaFullTimePrescasy)
                {
                    _td(tr, "Nařízený".Preloz());
                    _td(tr, _dochazka.PrescasySumy.CasNarizeny);
                    _td(tr, "");
                    _td(tr, "Limit neplacených".Preloz() + ":", "ks-no-right-border", 1);
                    _td(tr, _dochazka.PrescasySumy.CasLimitNeplacenych, "ks-no-left-border", 1);
                    _td(tr, _dochazka.PrescasySumy.CasZbytekLimituRok);
                }
                else
                {
                    _td(tr, "");
                    _td(tr, "");
                    _td(tr, "");
                    _td(tr, "");
                    _td(tr, "");
                    _td(tr, "");                    
                }
            }

            // The balance label spans 2 columns, so this row still covers six columns: 1+1+1+2+1.
            if (_zobrazovaFullTimePrescasy)
            {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);                
                _td(tr, "Přesúvazek".Preloz());

                _td(tr, _dochazka.PrescasySumy.CasPresUvazek);
                _td(tr, "", "", 1);
                _td(tr, "Saldo ke dni".Preloz() + " " + _dochazka.PrescasySumy.SaldoKDatu.CisloDne.ToString() + ".", "ks-no-right-border", 2);
                _td(tr, _dochazka.PrescasySumy.SaldoKDatu.CasSaldo);
            }

            // This row is rendered only when holiday work is handled by the variant that transfers
            // it and pays it out in set months.
            if (_dochazka.PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);                
                _td(tr, "Práce ve svátek".Preloz());
                
                _td(tr, _dochazka.SvatkySumy.Cas);
                _td(tr, _dochazka.SvatkySumy.CasPrevedeno);
                _td(tr, "K proplacení".Preloz() + ":", "ks-no-right-border", 1);
                _td(tr, _dochazka.SvatkySumy.CasKProplaceni, "ks-no-left-border", 1);
                _td(tr, _dochazka.SvatkySumy.CasZbyva);
            }
            return tbl;
        }        

        /// <summary>
        /// Adds one row per Rekapitulace item, in list order. Each row has "Zkratka Nazev:" on the
        /// left and DobaFormat right-aligned; an empty list gives an empty table.
        /// </summary>
        private Table CreateRekapitulaci()
        {
            Table tbl = new Table();
            tbl.CssClass = "ks-pl-rekap";           
            _dochazka.Rekapitulace.ForEach(aa => {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);
                _td(tr, aa.Zkratka + " " + aa.Nazev + ":", "ks-no-right-border ks-text-align-left", 1);
                _td(tr, aa.DobaFormat, "ks-no-left-border ks-text-align-right", 1);                
            });

            return tbl;
        }

        /// <summary>
        /// Builds a single row of label/value pairs. Any surcharge type missing from
        /// RekapitulacePriplatku shows "00:00", because FirstOrDefault returns null and ?. followed
        /// by ?? supplies the default. The merged weekend value spans 3 columns, so label plus
        /// value fills the same four cells as the separate Saturday and Sunday pairs.
        /// </summary>
        private Table CreateRekapitulaciPriplatku(bool sloucit_vikend_pripl)
        {
            Table tbl = new Table();
            tbl.CssClass = "ks-pl-rekap-pripl";
            TableRow tr1 = new TableRow();
            tbl.Rows.Add(tr1);
            _td(tr1, "[%Odpolední%]:", "ks-no-right-border", 1);
            _td(tr1,_dochazka.RekapitulacePriplatku.FirstOrDefault(aa => aa.Typ == DchCistyVykazTyp.podpoledni)?.DobaFormat ?? "00:00",
                "ks-text-align-left ks-no-left-border", 1);

            _td(tr1, "[%Noční%]:", "ks-no-right-border", 1);
            _td(tr1, _dochazka.RekapitulacePriplatku.FirstOrDefault(aa => aa.Typ == DchCistyVykazTyp.pnocni)?.DobaFormat ?? "00:00",
                "ks-text-align-left ks-no-left-border", 1);

            if (sloucit_vikend_pripl)
            {
                _td(tr1, "[%Víkend%]:", "ks-no-right-border", 1);
                _td(tr1, _dochazka.RekapitulacePriplatku.FirstOrDefault(aa => aa.Typ == DchCistyVykazTyp.pvikend)?.DobaFormat ?? "00:00",
                "ks-text-align-left ks-no-left-border", 3);
            }            
            else
            {
                _td(tr1, "[%Sobota%]:", "ks-no-right-border", 1);
                _td(tr1, _dochazka.RekapitulacePriplatku.FirstOrDefault(aa => aa.Typ == DchCistyVykazTyp.psobota)?.DobaFormat ?? "00:00",
                    "ks-text-align-left ks-no-left-border", 1);

                _td(tr1, "[%Neděle%]:", "ks-no-right-border", 1);
                _td(tr1, _dochazka.RekapitulacePriplatku.FirstOrDefault(aa => aa.Typ == DchCistyVykazTyp.pnedele)?.DobaFormat ?? "00:00",
                    "ks-text-align-left ks-no-left-border", 1);
            }
            _td(tr1, "[%Svátek%]:", "ks-no-right-border", 1);
            _td(tr1, _dochazka.RekapitulacePriplatku.FirstOrDefault(aa => aa.Typ == DchCistyVykazTyp.psvatek)?.DobaFormat ?? "00:00",
                "ks-text-align-left ks-no-left-border", 1);
            
            return tbl;
        }



        /// <summary>
        /// Builds the day grid. It has a header row, one row per calendar day from Obdobi to DatDo
        /// inclusive, and a totals row. The optional ordered-overtime and weekly columns are added
        /// in the header, the day rows and the totals row under the same flags, so the columns stay
        /// aligned.
        /// </summary>
        private Table CreateDny()
        {
            Table tbl = new Table();
            tbl.CssClass = "ks-pl-dny";
            tbl.Style.Add("border-collapse", "collapse");
            TableRow tr1 = new TableRow();

            _td(tr1, "[%Den%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Fond%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Výkaz%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Přestávky%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Odprac.%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Absence%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Pohotovost%]", "ks-pl-hlavicka ks-text-align-right", 1);
            if (_zobrazovaFullTimePrescasy)
            {
                _td(tr1, "[%Nařízený přesčas%]", "ks-pl-hlavicka ks-text-align-right", 1);
            }            
            _td(tr1, "[%Odpolední%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Noční%]", "ks-pl-hlavicka ks-text-align-right", 1);
            _td(tr1, "[%Rozdíl%]", "ks-pl-hlavicka ks-text-align-right", 1);
            if (_zobrazovatTydenniPrescasy)
            {
                _td(tr1, "[%Týden%]", "ks-pl-hlavicka ks-text-align-right", 1);
            }            

            tbl.Rows.Add(tr1);

            DateTime d_data = _dochazka.Obdobi;
            // The planning calendar is reset to the report period before it is asked whether each
            // day is a holiday.
            PlanovaciKalendar pk = new PlanovaciKalendar();
            pk.Reset(_dochazka.Obdobi);
            while (d_data <= _dochazka.DatDo)
            {
                bool svatek_vikend = false;

                svatek_vikend = d_data.DayOfWeek == DayOfWeek.Sunday || d_data.DayOfWeek == DayOfWeek.Saturday;

                bool svatek = pk.JeSvatekVcetneVikendoveho(d_data);
                // The DateTime match compares full values, so each date in the range needs an
                // entry whose Den equals it exactly. Without one, den is null and the next line
                // throws.
                DenD4 den = (DenD4)this._dochazka.DataPoDnech.Dny.FirstOrDefault(aa => aa.Den == d_data);
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);
                // Saturdays, Sundays and days the calendar marks as holidays are shown in bold.
                _td(tr, den.CDne + ". " + d_data.NazevDneZkracenyCs(), (svatek_vikend || svatek) ? "bold" : "", 1);
                _td(tr, den.Fond);
                _td(tr, den.IntervalyProZobrazeni, "ks-pr-intervaly");
                _td(tr, den.PrestavkyIntervaly, "ks-pr-intervaly");
                _td(tr, den.Odprac);
                // Breaks are appended in parentheses only when non-zero, using TimeSpan.ToString,
                // so thirty minutes prints as "(00:30:00)".
                _td(tr, den.Absence + " " + (den.PrestavkyRucniIGenerovaneTS == TimeSpan.Zero ? "" : "(" + den.PrestavkyRucniIGenerovaneTS.ToString() + ")"));
                _td(tr, den.Pohotovost);
                if (_zobrazovaFullTimePrescasy)
                {
                    _td(tr, den.NarizenyPrescas);
                }

                _td(tr, den.Odpoledni);
                _td(tr, den.Nocni);
                _td(tr, den.Rozdil);

                if (_zobrazovatTydenniPrescasy)
                {
                    _td(tr, den.ZkraceneUvazkyTydenni, "ks-pl-inner-table-right");
                }                
                
                // Steps one day at a time; the loop ends once d_data passes DatDo.
                d_data = d_data.AddDays(1);
            }

            {
                TableRow tr = new TableRow();
                tbl.Rows.Add(tr);

                // The totals caption combines a resource text, the shift count used as the number
                // of days, and the monthly fund in hours.
                string hlavicka = AlriDor.Obecne.ReadGlobalResource.ReadString("_Fond_32_pracovní_32_doby") + ": " +
                    _dochazka.Smeny.Count.ToString() + " " + AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%dnů%]") + " " +
                                        _dochazka.DataPoDnech.Sumy.Fond + " " + AlriDor.Funkce.WebControlHelperProxy.ZmenaTextu("[%hodin%]");

                // Spanning 4 columns covers Den, Fond, Výkaz and Přestávky, so the next total
                // lines up under Odprac.
                _td(tr, hlavicka, "ks-pl-sumy", 4);

                _td(tr, _dochazka.DataPoDnech.Sumy.Odprac, "ks-pl-sumy", 1);
                _td(tr, _dochazka.DataPoDnech.Sumy.Absence, "ks-pl-sumy", 1);
                _td(tr, _dochazka.DataPoDnech.Sumy.Pohotovost, "ks-pl-sumy", 1);
                if (_zobrazovaFullTimePrescasy)
                {
                    _td(tr, _dochazka.DataPoDnech.Sumy.NarizenyPrescas, "ks-pl-sumy", 1);
                }
                _td(tr, _dochazka.DataPoDnech.Sumy.Odpoledni, "ks-pl-sumy", 1);
                _td(tr, _dochazka.DataPoDnech.Sumy.Nocni, "ks-pl-sumy", 1);
                // The total Rozdil gets the break total appended in parentheses only when
                // PrestavkaTS is non-zero.
                _td(tr, _dochazka.DataPoDnech.Sumy.Rozdil + (_dochazka.DataPoDnech.Sumy.PrestavkaTS != TimeSpan.Zero ?
                    "(" + _dochazka.DataPoDnech.Sumy.Prestavka + ")" : ""), "ks-pl-sumy", 1);
                if (_zobrazovatTydenniPrescasy)
                {
                    _td(tr, _dochazka.DataPoDnech.Sumy.ZkraceneUvazkyTydenni, "ks-pl-inner-table-right");
                }                
            }
            return tbl;
        }

    }

}
