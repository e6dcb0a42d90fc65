/*
 * Reports planned home office time per employee and employment record for the month picked in the
 * grid, or the current month when none is picked. NeedDataSource reads all employees joined with
 * their employment records and keeps only those passing row-level rights. It fetches the plan
 * records for all of them in one batch, then builds one output row per record with name, codes,
 * employment type and planned time measured against hod_uvazek.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Data;
using AlriDor.WebControls;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Collections;

public partial class Sestavy_HomeOfficePrehled : TSestavaPredek
{
    public Sestavy_HomeOfficePrehled()
    {
    }

    #region On Need Data Source
    protected void TRG_HomeOffice_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        DataTable tb = new DataTable();

        tb.Columns.Add("os_cislo", typeof(decimal));
        tb.Columns.Add("jmeno", typeof(string));
        tb.Columns.Add("wd_cislo", typeof(string));
        tb.Columns.Add("kmen_str", typeof(string));
        tb.Columns.Add("kategorie", typeof(string));
        tb.Columns.Add("pomer_text", typeof(string));
        tb.Columns.Add("uvazek", typeof(string));
        tb.Columns.Add("cerpani", typeof(string));
        tb.Columns.Add("plan", typeof(string));

        string q = @"select zam.os_cislo, jmeno, prijmeni, kmen_str, titul, cislo_pom, hod_uvazek, rozp_kateg, rez_zakazka " +
            " from pracovnici zam join prac_pom pom on pom.os_cislo = zam.os_cislo order by zam.os_cislo";

        DataTable dt = SqlPrikaz.ExecuteCommand(q);

        dt.Columns.Add("pomer_text", typeof(string));

        // The first pass collects (os_cislo, cislo_pom) keys so plans are fetched in one call. The
        // second pass applies the same rights filter, so it looks up only keys that were
        // requested.
        List<PlanovaniSmen.os_c_key> planCols = new List<PlanovaniSmen.os_c_key>();
        
        DateTime mesic = TRG_HomeOffice.Datum.SelectedDatum.HasValue ? TRG_HomeOffice.Datum.SelectedDatum.Value : DateTime.Now;
      
        foreach (System.Data.DataRow item in dt.Rows)
        {
            decimal os_cislo = GetNullOrData.GetDecimal(item["os_cislo"]).Value;

            if (!RadkovePrava.OsCislo(os_cislo))
                continue;

            short cpom = GetNullOrData.GetInt16(item["cislo_pom"]).Value;

            planCols.Add(new PlanovaniSmen.os_c_key(os_cislo, cpom));
        }

        // Only plan records with attendance codes from the HomeOffice group are counted.
        List<PlanovaniSmen.dch_kod> kody = PlanovaniSmen.GetDochKody("HomeOffice");

        var pomHash = PlanovaniSmen.GetZaznamyDchPlan(mesic.PrvniDen(), mesic.PosledniDen(), planCols, kody, true, true);

        foreach (System.Data.DataRow item in dt.Rows)
        {
            decimal os_cislo = GetNullOrData.GetDecimal(item["os_cislo"]).Value;

            if (!RadkovePrava.OsCislo(os_cislo))
                continue;

            DataRow tbRow = tb.NewRow();

            tbRow["os_cislo"] = item["os_cislo"];
            short cpom = GetNullOrData.GetInt16(item["cislo_pom"]).Value;

            string titul = item["titul"].ToString().Trim();
            // The name is built as surname, first name, then ", title" when a title exists.
            tbRow["jmeno"] = item["prijmeni"].ToString().Trim() + " " + item["jmeno"].ToString().Trim();

            if (!string.IsNullOrEmpty(titul))
            {
                tbRow["jmeno"] += ", " + titul;
            }

            tbRow["wd_cislo"] = item["rez_zakazka"];
            tbRow["kmen_str"] = item["kmen_str"];
            tbRow["kategorie"] = item["rozp_kateg"];
            tbRow["pomer_text"] = Prac_pom.Get_druh_pom_j_text(os_cislo, cpom, mesic.PrvniDen()).SafeString();

            double uvazek = double.Parse(item["hod_uvazek"].ToString().Trim());
            tbRow["uvazek"] = uvazek;

            // Plan records are keyed by os_cislo and cislo_pom joined with an underscore.
            var zaznamy = PlanovaniSmen.SmenaHashToList(pomHash[os_cislo + "_" + cpom] as Hashtable);

            List<DateTime> smeny = zaznamy.GroupBy(x => x.hod_od.Value.Date).Select(x => x.Key).ToList();

            // uv values are summed as minutes; with no records the result is 0.
            int minuty = zaznamy.Count > 0 ? zaznamy.Sum(x => x.uv.Value) : 0;

            // Integer minutes divided by a double gives a fraction. For example, 480 minutes with
            // hod_uvazek 8 gives 1.0, while a hod_uvazek of 0 gives infinity or NaN.
            double cerpano = minuty / (uvazek * 60);

            tbRow["cerpani"] = null;
            tbRow["plan"] = cerpano;

            tb.Rows.Add(tbRow);
        }

        TRG_HomeOffice.DataSource = tb;
    }
    #endregion
}
