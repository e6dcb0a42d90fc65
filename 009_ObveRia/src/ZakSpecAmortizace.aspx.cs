/*
 * Supplies the amortization grid with one row per issued, unreturned aid held in an employment
 * that ended within the selected month. Rows are skipped when the user lacks row rights for the
 * employee, when the aid has no current price, or when its period ends before the employment's end
 * date. For each kept row the code derives the period end, the whole months still left and the
 * amortized value of the unused part. Pomucky.DalsiVydej sets the period end.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Data;
using AlriDor.Data;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Personal;

public partial class ZakSpec_PomuckyAmortizace : TPage
{
    protected RadCodeBlock RadScriptBlock1;
    protected RadAjaxManagerProxy RadAjaxManagerProxy1;
    protected AlriDor.WebControls.TRadGrid TRG_Amortizace;

    /// <summary>
    /// Left empty; the grid gets its data only through NeedDataSource.
    /// </summary>
    protected override void Page_Load(object sender, EventArgs e)
    {

    }

    protected void TRG_Amortizace_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        // With no date picked in the grid, Globals.AktObdobi is used. The date is moved to the
        // first of its month, so the query spans that whole month.
        DateTime? dat = TRG_Amortizace.Datum.SelectedDatum;
        if (dat == null) dat = Globals.AktObdobi;

        DateTime datum = (DateTime)dat;
        datum = datum.PrvniDen();

        // Only issues with no return date (dat_vrac is null) are loaded. The aid's amortizace flag
        // must be null or 'a'.
        string sql = @"select pom.os_cislo, pom.cislo_pom, jmeno, prijmeni, prac_str, datum_ukonc, skl.id_pomucky
                           , nazev pomucka, vel.hodnota velikost, vyd.mnozstvi, nar.perioda, dat_vydeje, cena_akt, pomu.perioda pomu_per
                        from prac_pom pom
                        join pracovnici zam on zam.os_cislo = pom.os_cislo
                        join pomucky_vydej vyd on vyd.os_cislo = pom.os_cislo and vyd.cislo_pom = pom.cislo_pom and dat_vrac is null
                        join pomucky_na_sklade skl on skl.id_na_sklade = vyd.id_na_sklade
                        join pomucky pomu on pomu.id_pomucky = skl.id_pomucky
                        left join pomucky_cis_vel vel on vel.id_velikosti = skl.id_velikosti
                        left join pomucky_narok nar on nar.id_narok = vyd.id_narok
                       where pom.datum_ukonc is not null and @dat_od <= pom.datum_ukonc and pom.datum_ukonc <= @dat_do
                         and (pomu.amortizace is null or pomu.amortizace = 'a')
                       order by pom.os_cislo, pom.cislo_pom, skl.id_pomucky";

        var para = new ParametryPrikazu();
        SqlPrikaz.AddInParametr(para, "dat_od", DbType.Date, datum.PrvniDen());
        SqlPrikaz.AddInParametr(para, "dat_do", DbType.Date, datum.PosledniDen());
        var data = SqlPrikaz.ExecuteCommand(sql, true, ref para);

        // Columns added without a type default to string; only the three date columns are typed.
        DataTable zAmort = new DataTable();
        zAmort.Columns.Add("os_cislo");
        zAmort.Columns.Add("cislo_pom");
        zAmort.Columns.Add("jmeno");
        zAmort.Columns.Add("prijmeni");
        zAmort.Columns.Add("prac_str");
        zAmort.Columns.Add("datum_ukonc", typeof(DateTime));
        zAmort.Columns.Add("pomucka");
        zAmort.Columns.Add("velikost");
        zAmort.Columns.Add("mnozstvi");
        zAmort.Columns.Add("perioda");
        zAmort.Columns.Add("dat_vydeje", typeof(DateTime));
        zAmort.Columns.Add("cena_akt");
        zAmort.Columns.Add("konecPer", typeof(DateTime));
        zAmort.Columns.Add("zbyva");
        zAmort.Columns.Add("amortizace");

        foreach (System.Data.DataRow row in data.Rows)
        {
            decimal os_cislo = decimal.Parse(row["os_cislo"].ToString().Trim());

            // Rows are skipped when the user has no row rights for the employee or when cena_akt
            // is null.
            if (!Globals.RadkovePrava.OsCislo(os_cislo)) continue;

            decimal? cena = GetNullOrData.GetDecimal(row["cena_akt"]);
            if (cena == null) continue;

            DateTime? pom_dat_vydej = GetNullOrData.GetDateTime(row["dat_vydeje"]);
            DateTime? datum_ukonc = GetNullOrData.GetDateTime(row["datum_ukonc"]);

            // The period comes from the claim row, which may be absent because of the left join.
            // If it is zero or cannot be parsed, the aid's own period (pomu_per) is used instead.
            short per;
            try { per = short.Parse(row["perioda"].ToString().Trim()); } catch { per = 0; }

            if (per == 0) per = short.Parse(row["pomu_per"].ToString().Trim());

            DateTime? dat_konec = Pomucky.DalsiVydej(pom_dat_vydej, per);
            if (dat_konec == null) continue;

            // Only items whose period still runs at the employment's end date go on; a missing
            // period end also drops the row.
            if (dat_konec < datum_ukonc) continue;

            System.Data.DataRow nRow = zAmort.NewRow();
            nRow["os_cislo"] = os_cislo;
            nRow["cislo_pom"] = row["cislo_pom"];
            nRow["jmeno"] = row["jmeno"];
            nRow["prijmeni"] = row["prijmeni"];
            nRow["prac_str"] = row["prac_str"];
            nRow["datum_ukonc"] = row["datum_ukonc"];
            nRow["pomucka"] = row["id_pomucky"].ToString().Trim() + " - " + row["pomucka"].ToString().Trim();
            nRow["velikost"] = row["velikost"];
            nRow["mnozstvi"] = row["mnozstvi"];
            nRow["perioda"] = row["perioda"];
            nRow["dat_vydeje"] = (DateTime)row["dat_vydeje"];
            nRow["konecPer"] = (DateTime)dat_konec;

            DateTime df = (DateTime)dat_konec;
            DateTime du = (DateTime)datum_ukonc;

            TimeSpan trvani1 = df - (DateTime)pom_dat_vydej;
            TimeSpan trvani2 = du - (DateTime)pom_dat_vydej;

            // Months left counts whole calendar months and ignores days. For an end on 2024-03-10
            // and termination on 2023-11-25, that gives 1*12 + (3 - 11) = 4.
            int rozRok = df.Year - du.Year;
            int rozMes = df.Month - du.Month;
            int zbyvajici = rozRok * 12 + rozMes;

            nRow["zbyva"] = zbyvajici;

            // The base value is the unit price times the issued quantity.
            decimal zakl = (decimal)cena * int.Parse(row["mnozstvi"].ToString().Trim());
            nRow["cena_akt"] = zakl;

            // Amortization is the base times the share of period days not used. With 360 days from
            // issue to period end, 270 days from issue to termination and a base of 1200, it is
            // 90/360 * 1200 = 300.00, rounded to two decimals.
            decimal rozDni = trvani1.Days - trvani2.Days;
            decimal perAmort = rozDni / Convert.ToDecimal(trvani1.Days);
            decimal amort = perAmort * zakl;
            amort = Math.Round(amort, 2);

            nRow["amortizace"] = amort;

            zAmort.Rows.Add(nRow);
        }

        // The grid binds to the built table, which is empty when no rows qualify.
        TRG_Amortizace.DataSource = zAmort;
    }
}
