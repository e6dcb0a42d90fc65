/*
 * Summarises working time per activity for one month. Daily records from PorizeniDen.NacistDen are
 * grouped by employee, employment number, centre, zeme and activity label, and their doba minutes
 * are summed. The totals are then formatted as days, hours and minutes. The activity label joins
 * the code with its name from CisCinnosti.CinnostiProZemi, looked up through Nazev. Retrieve
 * supplies only the period start and the condition string, and DataBind derives the end date
 * itself.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.Extensions;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using AlriDor.Ciselniky;

namespace AlriDor.Sestavy
{
    public class DefSestavy_rekap_cinnosti : SestavaParent
    {
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // jmeno, prijmeni, stredisko, nazev cinnosti, doba, cas
            CisCinnosti cc = new CisCinnosti();
            DataTable dtCinnosti = CisCinnosti.CinnostiProZemi("");
            DateTime obd_od = args.DatumOd;
            // The end date is derived from the start with PosledniDen.
            DateTime obd_do = obd_od.PosledniDen();
            // args.OAS1 carries the condition passed to Retrieve straight into NacistDen.
            DataTable tableZdroj = PorizeniDen.NacistDen(0, 0, obd_od,
                obd_do, null, true, args.OAS1);

            for (int i = 0; i < tableZdroj.Rows.Count; i++)
            {
                decimal os_cislo = Convert.ToDecimal(tableZdroj.Rows[i]["os_cislo"]);
                int cislo_pom = Convert.ToInt32(tableZdroj.Rows[i]["cislo_pom"]);
                string str = "";
                if (tableZdroj.Rows[i]["prac_str"] != DBNull.Value)
                    str = tableZdroj.Rows[i]["prac_str"].ToString().Trim();
                string cislo_cinnosti = "";
                if (tableZdroj.Rows[i]["c_pole1"] != DBNull.Value)
                    cislo_cinnosti = tableZdroj.Rows[i]["c_pole1"].ToString().Trim();
                string zeme = "";
                if (tableZdroj.Rows[i]["c_pole2"] != DBNull.Value)
                    zeme = tableZdroj.Rows[i]["c_pole2"].ToString().Trim();  // trochu nemilé přejmenování. ale aby se to zachovalo v DEN pro export jako position, ponechávám název zeme

                // The lookup key matches the grouping, so a source row joins an existing row only
                // if all five values agree. Single quotes in the activity label are doubled so
                // that the filter expression parses.
                var rows = Table.Select("os_cislo=" + os_cislo + " and cislo_pom=" + cislo_pom
                                        + " and prac_str='" + str + "' and zeme='" + zeme + "' and cinnost='"
                                        + (cislo_cinnosti + "-" + Nazev(dtCinnosti, cislo_cinnosti).Trim()).Replace("'", "''") + "'"
                 );

                if (rows.Length > 0)
                {
                    Int32 doba = 0;
                    if (tableZdroj.Rows[i]["doba"] != DBNull.Value)
                        doba = Convert.ToInt32(tableZdroj.Rows[i]["doba"]);
                    // Adds this row's minutes to the running total; a missing doba counts as 0.
                    rows[0]["doba"] = (Int32)GetNullOrData.ObjPlusLongRovnaseLong(rows[0]["doba"], doba);
                }
                else
                {
                    DataRow dr_table = Table.Rows.Add();
                    dr_table["os_cislo"] = tableZdroj.Rows[i]["os_cislo"];
                    dr_table["cislo_pom"] = tableZdroj.Rows[i]["cislo_pom"];
                    dr_table["jmeno"] = tableZdroj.Rows[i]["jm"];
                    dr_table["prijmeni"] = tableZdroj.Rows[i]["pr"];
                    dr_table["prac_str"] = str;
                    // The first row's doba is copied as is and may be DBNull; the formatting loop
                    // below turns that into zero time.
                    dr_table["doba"] = tableZdroj.Rows[i]["doba"];
                    string nazev_cinnosti = Nazev(dtCinnosti, cislo_cinnosti);
                    dr_table["cinnost"] = cislo_cinnosti + "-" + nazev_cinnosti.Trim();
                    dr_table["zeme"] = zeme;
                }
            }

            // This second pass runs once all sums are final. doba minutes become dd:hh:mm text,
            // e.g. 1500 minutes is 1 day 1 hour, giving "01:01:00"; a missing doba gives
            // "00:00:00".
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                if (Table.Rows[i]["doba"] == DBNull.Value)
                    Table.Rows[i]["cas_doba"] = new TimeSpan().ToString(@"dd\:hh\:mm");
                else
                {
                    Int32 min = Convert.ToInt32(Table.Rows[i]["doba"]);
                    TimeSpan cas_doba = new TimeSpan(0, min, 0);
                    Table.Rows[i]["cas_doba"] = cas_doba.ToString(@"dd\:hh\:mm");
                }
            }
            return Table;
        }

        /// <summary>
        /// Returns the vyznam of the first row whose cislo equals the given code, or an empty
        /// string when none matches, so an unknown code 12 yields the label "12-".
        /// </summary>
        public String Nazev(DataTable table, String cislo)
        {
            String nazev = "";
            DataRow[] row = table.Select("cislo='" + cislo + "'");
            if (row.Length > 0)
            {
                nazev = row[0]["vyznam"].ToString();
            }
            return nazev;
        }

        /// <summary>
        /// Only the period start and the condition are set; the end is computed in DataBind.
        /// </summary>
        public DataTable Retrieve(DateTime ad_obdobi, String podminka)
        {
            RetrieveArgs args;
            args = new RetrieveArgs();
            args.DatumOd = ad_obdobi;
            args.OAS1 = podminka;
            return Retrieve(args);
        }

        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce ss = new SestavaSloupce();
            ss.Add("os_cislo", typeof(Decimal));
            ss.Add("cislo_pom", typeof(int));
            ss.Add("prijmeni", typeof(string));
            ss.Add("jmeno", typeof(string));
            ss.Add("prac_str", typeof(string));
            ss.Add("zeme", typeof(string));
            ss.Add("cinnost", typeof(string));
            ss.Add("cas_doba", typeof(string));
            ss.Add("doba", typeof(int));

            return ss;
        }
    }
}
