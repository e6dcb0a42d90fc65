/*
 * Builds the list of employment relationships for the spp006 report. RetrieveStr puts the
 * selection word into RetrieveArgs.OAS0, and DataBindStr uses it to pick a date filter.
 * DataBindStr then runs one query over the relationship, employee, employment-type and workplace
 * tables, sorted by personal number and relationship number. Each row passes through the row-level
 * rights check before it is turned into a str_spp006 item, so the result holds only the rows the
 * current user may see.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using AlriDor.Data;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// The DataObject attribute lets ObjectDataSource designers offer this class as a data source,
    /// with RetrieveStr as its select method.
    /// </summary>
    [DataObject]
    public class DefSestavy_spp006
    {
        /// <summary>
        /// Zadaný rok zúčtování
        /// </summary>
        [Serializable()]
        public class str_spp006
        {
            /// <summary>
            /// Osobní číslo
            /// </summary>
            public decimal os_cislo { get; set; }
            /// <summary>
            /// Číslo pracovního poměru
            /// </summary>
            public short cislo_pom { get; set; }
            /// <summary>
            /// Číslo střediska
            /// </summary>
            public string kmen_str { get; set; }
            /// <summary>
            /// Pracovní poměr
            /// </summary>
            public string prac_str { get; set; }
            /// <summary>
            /// Pracovní idkategorie
            /// </summary>
            public short? pr_kat { get; set; }
            /// <summary>
            /// Druh pracovního poměru
            /// </summary>
            public string druh_pom { get; set; }
            /// <summary>
            /// Pracovník mimo evidenci
            /// </summary>
            public bool mes { get; set; }
            /// <summary>
            /// Pracovní místo
            /// </summary>
            public string prac_misto { get; set; }
            /// <summary>
            /// Úvazek
            /// </summary>
            public decimal? hod_uvazek { get; set; }
            /// <summary>
            /// Datum nástupu
            /// </summary>
            public DateTime datum_nastupu { get; set; }
            /// <summary>
            /// Zkušební doba
            /// </summary>
            public DateTime? zk_doba { get; set; }
            /// <summary>
            /// Datum ukončení
            /// </summary>
            public DateTime? datum_ukonc { get; set; }
            /// <summary>
            /// Započítat do praxe
            /// </summary>
            public string zap_praxe { get; set; }
            /// <summary>
            /// Započítat od
            /// </summary>
            public DateTime? zap_praxe_od { get; set; }
            /// <summary>
            /// Zvýhodnění podle zákoníku práce od
            /// </summary>
            public DateTime? zvys_ps { get; set; }
            /// <summary>
            /// Plánované datum odchodu
            /// </summary>
            public DateTime? datum_plan_odchodu { get; set; }
            /// <summary>
            /// Zaměstnanec
            /// </summary>
            public string zamestnanec { get; set; }
        }
        /// <summary>
        /// Načte data na základě zadaný kritérii do seznamu
        /// </summary>
        /// <returns>Seznam pracovních poměrů</returns>
        public List<str_spp006> RetrieveStr(String vyber)
        {
            RetrieveArgs arguments = new RetrieveArgs();
            // Only "aktivni" and "ukonc" change the query. Any other value, including null,
            // returns relationships regardless of dates.
            arguments.OAS0 = vyber;
            return DataBindStr(arguments);
        }

        protected List<str_spp006> DataBindStr(RetrieveArgs args)
        {
            List<str_spp006> item = new List<str_spp006>();
            AlriDor.Prava.RadkovePrava RadkovePrava = Globals.RadkovePrava;
            String sql = "";
            // Relationships are joined twice. p supplies the employment-type name, and pp is tied
            // to p by os_cislo and cislo_pom so that the workplace columns come from the same
            // relationship. The reader below uses column positions, so the select order must not
            // change: 17 is vyznam, 18 and 19 are the workplace number and name, and 15 and 16 are
            // surname and first name.
            sql = @"SELECT z.os_cislo, p.cislo_pom, z.kmen_str, p.prac_str, p.prac_kateg, p.druh_pom_j, p.id_pracmist, " +
        @"p.hod_uvazek, p.datum_nastupu, p.datum_ukonc, p.zap_praxe, p.zap_praxe_od," +
        @"p.zvys_ps_dat, p.datum_plan_odch, p.zk_doba, z.prijmeni, z.jmeno, cis_druh_pom.vyznam," +
        @"r.cis_pracmist, r.naz_pracmist " +
        @" FROM " +
        @" prac_pom p left outer join cis_druh_pom on p.druh_pom_j=cis_druh_pom.uziv_druh," +
        @" prac_pom pp left outer join prac_mist r on pp.id_pracmist = r.id_pracmist," +
        @" pracovnici z" +
        @" WHERE p.os_cislo=z.os_cislo and pp.os_cislo=z.os_cislo " +
        @" and pp.cislo_pom=p.cislo_pom";
            // For "aktivni", a relationship must have started on or before today and must not have
            // ended before today. One ending today still counts as active, and one with no end
            // date always does.
            if (args.OAS0 == "aktivni")
            {
                sql += " AND p.datum_nastupu <= @today";
                sql += " AND (p.datum_ukonc >= @today OR p.datum_ukonc IS NULL)";
            } else if (args.OAS0 == "ukonc")
            {
                // For "ukonc", the relationship must have ended strictly before today, so one
                // ending today appears only under "aktivni".
                sql += " AND p.datum_ukonc < @today";
            }

            sql += " ORDER BY z.os_cislo, p.cislo_pom";

            ParametryPrikazu parametry = new ParametryPrikazu();
            // DateTime.Today carries no time part, so @today is midnight of the current day.
            parametry.Add(new VelmeZo("today", System.Data.DbType.DateTime, DateTime.Today));
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, 0);
                    String prac_str = GetNullOrData.GetString(dr, 3, "").Trim();
                    // The rights check needs only the key columns and the trimmed centre, so it
                    // runs before any other column is read. Rows that fail it are skipped
                    // entirely.
                    if (RadkovePrava.Pravo(os_cislo, cislo_pom, prac_str))
                    {
                        str_spp006 data = new str_spp006();
                        data.os_cislo = os_cislo;
                        data.cislo_pom = cislo_pom;
                        data.kmen_str = GetNullOrData.GetString(dr, 2, "").Trim();
                        data.prac_str = prac_str;
                        data.pr_kat = GetNullOrData.GetInt16(dr, 4);
                        String druh_pom = GetNullOrData.GetString(dr, 5, "").Trim();
                        String druh_pom_nazev = GetNullOrData.GetString(dr, 17, "").Trim();
                        // The employment type is filled only when its name was found. If the join
                        // gives no name, druh_pom stays null even when the code exists. With code
                        // "1" and name "X", the text is "1 - X".
                        if(!String.IsNullOrEmpty(druh_pom_nazev))
                        {
                            data.druh_pom = druh_pom + " - " + druh_pom_nazev;
                        }
                        // The off-register flag comes from the rights object rather than from the
                        // query.
                        data.mes = AlriDor.Globals.RadkovePrava.Mimoevidence(data.os_cislo, data.cislo_pom);
                        String prac_misto = GetNullOrData.GetString(dr, 19, "").Trim();
                        // The workplace is filled only when it has a name, giving "number name"
                        // such as "12 X". Without a name it stays null.
                        if(!String.IsNullOrEmpty(prac_misto))
                        {
                            data.prac_misto = GetNullOrData.GetString(dr, 18, "").Trim() + " " + prac_misto;
                        }
                        data.hod_uvazek = GetNullOrData.GetDecimal(dr, 7);
                        // A missing start date becomes DateTime.MinValue, because the property is
                        // not nullable.
                        data.datum_nastupu = GetNullOrData.GetDateTime(dr, 8, new DateTime());
                        data.zk_doba = GetNullOrData.GetDateTime(dr, 14);
                        data.datum_ukonc = GetNullOrData.GetDateTime(dr, 9);
                        data.zap_praxe = GetNullOrData.GetString(dr, 10);
                        data.zap_praxe_od = GetNullOrData.GetDateTime(dr, 11);
                        data.zvys_ps = GetNullOrData.GetDateTime(dr, 12);
                        // A stored 1900-01-01 counts as "no date" and becomes null. A null value
                        // also stays null, because the comparison is then true and the original
                        // value is kept.
                        data.zvys_ps = (data.zvys_ps != new DateTime(1900, 1, 1)) ? data.zvys_ps : null;
                        data.datum_plan_odchodu = GetNullOrData.GetDateTime(dr, 13);
                        // The full name is written surname first. When both parts are empty, the
                        // result is a single space.
                        data.zamestnanec = GetNullOrData.GetString(dr, 15, "").Trim()
                            + " " + GetNullOrData.GetString(dr, 16, "").Trim();
                        item.Add(data);
                    }
                }
                dr.Close();
                dr.Dispose();
            }
            // The list is empty when no row matches or when the user has rights to none of the
            // rows.
            return item;
        }
    }
}
