/*
 * Builds an overview report with one row per employment for a date interval inside one month. It
 * pivots summed time records into grid columns that are created at run time. On the first load,
 * OnLoad presets the interval and NeedDataSource binds an empty table. On postbacks,
 * NeedDataSource checks the interval and the chosen units, queries dch_cisty_vykaz joined with
 * employment data, removes the dynamic grid columns left from an earlier request and adds one
 * column per code from dch_kody and per surcharge flag. It then fills each row with durations, the
 * monthly load and a workflow state. ItemCommand stores the clicked employment in Globals and
 * Session and opens RW_Sumace for that one response.
 */
namespace ObveRia.ZakSpec
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using AlriDor;
    using AlriDor.Data;
    using AlriDor.Extensions;
    using AlriDor.Funkce;
    using AlriDor.Pozadavky;
    using AlriDor.WebControls;
    using Telerik.Web.UI;
    
    public class PrehledovyVykaz : TPage
    {
        protected RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected StrSkupDiv str_skup_div;
        protected TRadGrid TRG_PrehledovyVykaz;
        protected RadWindow RW_Sumace;

        public PrehledovyVykaz()
        {
            IdPrava = 464; //Přehledový výkaz
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                this.TRG_PrehledovyVykaz.Datum.SelectedDatumOd=DateTime.Now.AddDays(-1).PrvniDen();
                this.TRG_PrehledovyVykaz.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
            }
            // The window is hidden on every request, so setting it visible in ItemCommand shows it
            // only on the response to that command.
            RW_Sumace.VisibleOnPageLoad = false;
        }        

        protected void TRG_PrehledovyVykaz_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            // On the first render no query runs; data appears only after a postback.
            if (!IsPostBack)
            {                
                TRG_PrehledovyVykaz.DataSource = new DataTable();
            }
            else
            {
                DateTime? zaInterval = this.TRG_PrehledovyVykaz.Datum.SelectedDatumOd;
                DateTime? salesOrder2 = this.TRG_PrehledovyVykaz.Datum.SelectedDatumDo;

                if (!zaInterval.HasValue)
                {
                    MessageBox.Alert(this.Page, WebControlHelper.ZmenaTextu("[%Není vyplněn začátek intervalu%]."));
                    TRG_PrehledovyVykaz.DataSource = new DataTable();
                    return;
                }
                if (!salesOrder2.HasValue)
                {
                    MessageBox.Alert(this.Page, WebControlHelper.ZmenaTextu("[%Není vyplněn konec intervalu%]."));
                    TRG_PrehledovyVykaz.DataSource = new DataTable();
                    return;
                }

                DateTime from = zaInterval.Value;
                DateTime to = salesOrder2.Value;
                // The interval must lie in one calendar month because the query uses a single
                // @obdobi (from.PrvniDen()) and one employment source; for example, 28 Jan to 3
                // Feb is rejected.
                if (from.Month != to.Month || from.Year != to.Year)
                {
                    MessageBox.Alert(this.Page, WebControlHelper.ZmenaTextu("[%Zvolený interval zasahuje do více období. Zvolte prosím jiný interval%]."));
                    TRG_PrehledovyVykaz.DataSource = new DataTable();
                    return;
                }

                DateTime tObdobi = Globals.AktObdobi;                

                string strs_sel = str_skup_div.GetStred();

                if (string.IsNullOrEmpty(strs_sel))
                {
                    MessageBox.Alert(this.Page, WebControlHelper.ZmenaTextu("[%Není vybrané žádné středisko, nebo jiná jednotka%]."));
                    TRG_PrehledovyVykaz.DataSource = new DataTable();
                    return;
                }

                // The inner subquery sums doba for each employment, code, flag, workplace and day
                // within [dat_od, dat_do]; a NULL @dat_do would remove the upper bound.
                string cmd = "select vyk.os_cislo, vyk.cislo_pom, zam.prijmeni, zam.jmeno, kmen_str, vyk.prac_str, pom.model_pd model, pom.hod_uvazek, kod, prizn, doba, model.nazev modn, vyznam druh, oso.nazev agentura, zam.id_podniku, zam.datum_nastupu, zam.datum_vystupu, typ_kal, smena, zak_uvazek, fond_prac, fond_svat " +
                    "from pracovnici zam " +
                    " join (select os_cislo, cislo_pom, kod, prizn, prac_str, datum, sum(doba) doba from dch_cisty_vykaz where @dat_od <= datum and (datum <= @dat_do or @dat_do is null) group by os_cislo, cislo_pom, kod, prizn, prac_str,datum) vyk " +
                    "on zam.os_cislo = vyk.os_cislo";

                //pracovni pomery dochazkove                
                if (from >= tObdobi)
                {
                    // From the current period on, the live prac_pom and dch_modely tables are
                    // joined. Earlier periods use the pom_zal and dch_modely_zal snapshots whose
                    // datum equals @obdobi.
                    cmd += " join prac_pom pom on pom.os_cislo = vyk.os_cislo and pom.cislo_pom = vyk.cislo_pom";
                    cmd += " left join dch_modely model on pom.model_pd = model.id";
                }
                else
                {
                    cmd += " join pom_zal pom on pom.os_cislo = vyk.os_cislo and pom.cislo_pom = vyk.cislo_pom and @obdobi = pom.datum";
                    cmd += " left join dch_modely_zal model on pom.model_pd = model.id and @obdobi = model.datum";
                }

                cmd += " join cis_druh_pom on pom.druh_pom = uziv_druh" +
                    " left join osoby oso on zam.id_agentury = oso.id_osoby" +
                    " left join dch_zpracovani zpr on zpr.os_cislo = pom.os_cislo and zpr.cislo_pom = pom.cislo_pom and zpr.obdobi = @obdobi";

                cmd += " where kmen_str in (" + strs_sel + ")";


                ParametryPrikazu parametryPrikazu = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(parametryPrikazu, "dat_od", DbType.DateTime, from);
                SqlPrikaz.AddInParametr(parametryPrikazu, "dat_do", DbType.DateTime, to);
                SqlPrikaz.AddInParametr(parametryPrikazu, "obdobi", DbType.DateTime, from.PrvniDen());
                
                DataTable castecnosti = SqlPrikaz.ExecuteCommand(cmd, true, ref parametryPrikazu);
                
                // When there are no time records, the grid is bound empty and no columns are
                // rebuilt.
                if (castecnosti.Rows.Count<1)
                {
                    TRG_PrehledovyVykaz.DataSource = new DataTable();
                    return;
                }

                //Zakládání první tabulky
                DataTable hotDataTable = new DataTable();

                hotDataTable.Columns.Add("os_cislo");
                hotDataTable.Columns.Add("cislo_pom");
                hotDataTable.Columns.Add("jmenoCele");
                hotDataTable.Columns.Add("id_podniku");
                hotDataTable.Columns.Add("stav");
                hotDataTable.Columns.Add("kmen_str");
                hotDataTable.Columns.Add("prac_str");
                hotDataTable.Columns.Add("model");
                hotDataTable.Columns.Add("druh");
                hotDataTable.Columns.Add("agentura");
                hotDataTable.Columns.Add("hod_uvazek");
                hotDataTable.Columns.Add("mes_uvazek");                

                //Mazání starších výkazů
                GridTableView tabData = this.TRG_PrehledovyVykaz.MasterTableView;
                // Finds the last static column, mes_uvazek, and removes every column after it,
                // because dynamic columns from an earlier request would otherwise stay in the
                // grid. If no column has that UniqueName, iOdkud becomes 0 and every column is
                // removed.
                int iOdkud = -1;

                for (int i = 0; i < tabData.Columns.Count; i++)
                {
                    if (tabData.Columns[i].UniqueName == "mes_uvazek")
                    {
                        iOdkud = i;
                        break;
                    }
                }
                iOdkud++;
                while (tabData.Columns.Count > iOdkud)
                {
                    tabData.Columns.Remove(tabData.Columns[iOdkud]);
                }

                //Zakládání sloupců pro výkaz 
                cmd = "select vyr_kod, nazev from dch_kody";

                DataTable kody = SqlPrikaz.ExecuteCommand(cmd);                
                foreach (DataRow kod in kody.Rows)
                {
                    short? iKod = kod["vyr_kod"].GetInt16();
                    string strNazev = kod["nazev"].GetString();
                    if (string.IsNullOrEmpty(strNazev) || !iKod.HasValue) continue;
                    ZalozSloupec(strNazev, "kod" + iKod.ToString(), ref hotDataTable);                    
                }
                
                // The five surcharge flags get columns named "prz" plus the flag, for example
                // "przpnocni", with captions from CiselnikPriznaku.
                List<string> sPriznaky = new List<string> { "pnocni", "podpoledni", "psvatek", "pprescas25", "pprescas" };
                foreach (string sPriz in sPriznaky) {
                if (!string.IsNullOrEmpty(sPriz)) ZalozSloupec(CiselnikPriznaku(sPriz), "prz"+sPriz, ref hotDataTable);
                }

                //Načtení stavů
                List<Str_workfl_stavy> sWS = new List<Str_workfl_stavy>();
                sWS = workfl_stavy.NactiStavy(3);                


                castecnosti.DefaultView.Sort = "os_cislo, cislo_pom, kod, prizn";
                // Distinct compares the anonymous objects by both properties, giving each
                // employment once, in the order of its first record.
                var pomery = castecnosti.AsEnumerable().Select(row => new {
                    os_cis = decimal.Parse(row["os_cislo"].ToString().Trim()),
                    c_pom = short.Parse(row["cislo_pom"].ToString().Trim())
                }).Distinct();
                
                foreach (var zam in pomery)
                {
                    DataRow row = hotDataTable.NewRow();

                    if (!Globals.RadkovePrava.OsCislo(zam.os_cis)) continue;

                    // Field<decimal> and Field<short> require the provider to return os_cislo as
                    // decimal and cislo_pom as short; other types throw InvalidCastException.
                    DataRow[] out_rows = castecnosti.AsEnumerable().Where(row2 => row2.Field<decimal>("os_cislo") == zam.os_cis && row2.Field<short>("cislo_pom") == zam.c_pom).ToArray();

                    if (out_rows.Count() < 1) continue;
                    // Person and employment attributes repeat on every record of the employment,
                    // so they are taken from the first one.
                    var first = out_rows[0];
                    row["os_cislo"] = zam.os_cis;
                    row["cislo_pom"] = zam.c_pom;
                    row["jmenoCele"] = first["prijmeni"].ToString().Trim() + " " + first["jmeno"].ToString().Trim();
                    row["id_podniku"] = first["id_podniku"];
                    row["kmen_str"] = first["kmen_str"];
                    row["prac_str"] = first["prac_str"];
                    row["model"] = first["modn"];
                    row["druh"] = first["druh"];
                    row["agentura"] = first["agentura"];
                    // The hourly load is converted to minutes; 8 hours gives 480, shown as "8:00".
                    row["hod_uvazek"] = PrepocetDoby(Convert.ToInt32(decimal.Parse(first["hod_uvazek"].ToString().Trim()) * 60));


                    //PrepocetMesicnihoUvazku
                    if (from.PrvniDen() >= tObdobi)
                    {
                    DateTime? DatNast = first["datum_nastupu"].GetDateTime();
                    DateTime? DatVyst = first["datum_vystupu"].GetDateTime();
                        if (DatNast == null || DatNast < from.PrvniDen()) DatNast = from.PrvniDen();
                        if (DatVyst == null || DatVyst > to.PosledniDen()) DatVyst = to.PosledniDen();
                    short? typKal = first["typ_kal"].GetInt16();
                    short? Smen = first["smena"].GetInt16();
                    decimal? Zakuvaz = first["zak_uvazek"].GetDecimal();
                    decimal? PrHod = first["hod_uvazek"].GetDecimal();
                        PracdnySvatky Mesic = new PracdnySvatky(DatNast.Value, DatVyst.Value, typKal, Smen, Zakuvaz, PrHod);
                    StrPracdnySvatky strMesic = Mesic.Vypocet();

                    // Prhod is in hours and is multiplied by 60 so that PrepocetDoby receives
                    // minutes.
                    row["mes_uvazek"] = PrepocetDoby(Convert.ToInt32(strMesic.Prhod.Value*60));
                    }
                    else
                    {
                    int? fond = first["fond_prac"].GetInt32();
                    if (fond!=null) row["mes_uvazek"] = PrepocetDoby((int)fond);
                    }
                    //dohledání kódů                    
                    foreach (DataRow cast in out_rows)
                    {
                        short? kod = cast["kod"].GetInt16();
                        string priz = cast["prizn"].GetString();
                        if (!kod.HasValue && string.IsNullOrEmpty(priz)) continue;
                        string sloupec=!kod.HasValue? "prz"+priz.Trim():"kod"+ kod.ToString();
                        row[sloupec] = PrepocetDoby(int.Parse(cast["doba"].ToString().Trim()));
                    }

                    //dohledán stavu
                    string stav = "";
                    int pozadavek = 0;
                    if (Pozadavek.Exists(zam.os_cis, zam.c_pom, "dochazka", from.PrvniDen(), ref stav, ref pozadavek))
                    {
                        foreach (Str_workfl_stavy sWf in sWS)
                        {
                            if (sWf.stav == stav)
                            {
                                row["stav"] = sWf.popis;
                                break;
                            }
                        }
                    }

                    hotDataTable.Rows.Add(row);
                }
                TRG_PrehledovyVykaz.DataSource = hotDataTable;
            }
        }

        /// <summary>
        /// Vytvoří a vloží nový sloupec.
        /// </summary>
        /// <param name="nazev">Nezpracovaný název sloupce.</param>
        /// <param name="ID">ID sloupce.</param>
        /// <param name="tab">Odkaz na tabulku.</param>
        private void ZalozSloupec(string nazev, string ID, ref DataTable tab)
        {
            tab.Columns.Add(ID);
            GridBoundColumn gridBoundColumn = new GridBoundColumn();
            this.TRG_PrehledovyVykaz.MasterTableView.Columns.Add(gridBoundColumn);
            gridBoundColumn.HeaderText = "[%" + nazev + "%]";
            gridBoundColumn.DataField = ID;
            gridBoundColumn.SortExpression = ID;
            gridBoundColumn.UniqueName = ID;
        }

        /// <summary>
        /// Turns minutes into hours and two-digit minutes without wrapping at 24, for example 125
        /// as "2:05" and 1500 as "25:00".
        /// </summary>
        private string PrepocetDoby(int minuty)
        {
            TimeSpan time = TimeSpan.FromMinutes(minuty);
            return string.Format("{0}:{1:D2}", (int)time.TotalHours, time.Minutes);
        }

        private string CiselnikPriznaku(string priz)
        {
            switch (priz)
            {
                case ("pnocni"):
                    return "[%Příplatek za noční%]";
                case ("podpoledni"):
                    return "[%Příplatek za odpolední%]";
                case ("psvatek"):
                    return "[%Příplatek za svátek%]";
                case ("pprescas25"):
                    return "[%Příplatek za přesčas 25%%]";
                case ("pprescas"):
                    return "[%Příplatek za přesčas%]";
            }
            return priz;
        }

        /// <summary>
        /// Reads the employment keys from the clicked data row's cells. For SumaceShow it stores
        /// them in Globals.OsCisloPomer, puts the interval start (or the current time when it is
        /// unset) into Session["ObdobiPrehledVykaz"] and shows RW_Sumace.
        /// </summary>
        protected void TRG_PrehledovyVykaz_ItemCommand(object sender, GridCommandEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                decimal os_cislo = decimal.Parse(item["os_cislo"].Text.Trim());
                short cis_pom = short.Parse(item["cislo_pom"].Text.Trim());
                if (e.CommandName == "SumaceShow")
                {
                    Globals.OsCisloPomer = new AlriDor.Systemizace.StrPracPom() { OsCislo = os_cislo, CisloPom = cis_pom};
                    DateTime? Od = TRG_PrehledovyVykaz.Datum.SelectedDatumOd;
                    Session["ObdobiPrehledVykaz"] = Od != null ? Od : DateTime.Now;                    
                    RW_Sumace.VisibleOnPageLoad = true;
                }                
            }
        }

        /// <summary>
        /// Makes the jmenoCele column visible so that the full name is part of exported data.
        /// </summary>
        protected void On_Exporting(object sender, ExportGridButtonArgs args)
        {
                TRG_PrehledovyVykaz.MasterTableView.Columns.FindByUniqueName("jmenoCele").Visible = true;
        }
    }
}
