/*
 * Builds a vacation-balance report with one row per employment, for employees in the chosen
 * kmen_str codes who are active in the current period. Retrieve packs a comma-separated list of
 * quoted codes into RetrieveArgs and passes it to the inherited Retrieve overload. DataBind
 * queries employments that overlap the period and drops those that the current user's row rights
 * reject or that carry no vacation entitlement. For each remaining employment it takes entitlement
 * figures from one shared Dovolena instance and pending request totals from
 * Pozadavekdovol.DovolenaZustatek, then lays them out by unit: hours/days, hours or days.
 * GetSloupce lists the column names and types that DataBind writes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using static AlriDor.Pozadavky.Pozadavekdovol;
using AlriDor.Prava;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Report definition that fills the inherited Table with per-employment vacation entitlement,
    /// drawn vacation, request totals and remaining balance.
    /// </summary>
    public class DefSestavy_mn007 : SestavaParent
    {
        /// <summary>
        /// Marks Retrieve as the select method for declarative data-source binding.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string stred)
        {
            // Empty input becomes the single quoted code "'0'", so the IN filter built later still
            // has one value to work with.
            if (string.IsNullOrEmpty(stred)) stred = "'0'";

            var args = new RetrieveArgs { KmenStr = stred };
            return Retrieve(args);
        }

        /// <summary>
        /// Reads the period, queries active employments and appends one filled row per qualifying
        /// employment to Table.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The current period value is the start date (@datumOd), and its PosledniDen result is
            // the end date (@datumDo).
            var mesic = Globals.AktObdobi;
            var mesDo = mesic.PosledniDen();

            string kmenStr = args.KmenStr;

            if (string.IsNullOrEmpty(kmenStr)) kmenStr = "'-1'";

            // Strips the first and last character of each comma-separated item to drop the quotes,
            // so "'12','15'" becomes ["12","15"]. An item shorter than two characters makes
            // Substring throw.
            var kmena = kmenStr.Split(',').ToList().Select(x => x.Substring(1, x.Length - 2)).ToList<object>();
            // A person and an employment pass only if both start on or before the period end and
            // end on or after the period start, with a NULL end date treated as still open.
            // Ordering by os_cislo then cislo_pom keeps each person's employments together.
            string sqlPrikaz =
                "SELECT p.os_cislo, z.prijmeni, z.jmeno, z.titul, p.cislo_pom, p.prac_str, p.druh_pom,  p.druh_pom_j, cis_druh_pom.vyznam " +
                " FROM prac_pom p inner join pracovnici z on p.os_cislo=z.os_cislo" +
                " left outer join cis_druh_pom on p.druh_pom_j=cis_druh_pom.uziv_druh" +
                " WHERE z.datum_nastupu <= @datumDo AND (z.datum_vystupu >= @datumOd OR z.datum_vystupu IS NULL)" +
                " AND p.datum_nastupu <= @datumDo AND (p.datum_ukonc >= @datumOd OR p.datum_ukonc IS NULL) AND " +
                SqlPrikaz.GetINclause("z.kmen_str", kmena, true) +
                " ORDER BY p.os_cislo, p.cislo_pom";

            // Parameter names match the @datumDo and @datumOd placeholders in the query text.
            ParametryPrikazu parms = new ParametryPrikazu
            {
                new VelmeZo("datumDo", DbType.DateTime, mesDo),
                new VelmeZo("datumOd", DbType.DateTime, mesic)
            };
            RadkovePrava prava = Globals.RadkovePrava;
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlPrikaz, ref parms))
            {
                // One Dovolena object serves every row and is re-targeted with NastavCloveka
                // before DovInfo is read, so the order of these two calls matters.
                Dovolena dovolena = new Dovolena();
                while (rdr.Read())
                {
                    // Ordinals follow the SELECT list: 0 os_cislo, 4 cislo_pom, 6 druh_pom. NULLs
                    // become 0 or an empty string.
                    decimal oscislo = GetNullOrData.GetDecimal(rdr, 0, 0);
                    short cpom = GetNullOrData.GetInt16(rdr, 4, (short)0);
                    var druhPom = GetNullOrData.GetString(rdr, 6, "").Trim();

                    // Employments that the row rights reject are skipped before any vacation data
                    // is loaded.
                    if (prava.OsCislo(oscislo, cpom))
                    {
                        dovolena.NastavCloveka(oscislo, cpom);
                        StrDovolena dovInfo = dovolena.DovInfo();

                        // A row is added only if the employment type grants vacation or an
                        // external setting does, so other employments are left out of the report.
                        if (Dovolena.JeNarokNaDovolPodleDruhuPomeru(druhPom) || dovolena.JeNarokNaDovolPodleExternihoZadani())
                        {
                            DataRow r = Table.Rows.Add();

                            r["os_cislo"] = oscislo;
                            r["prijmeni"] = GetNullOrData.GetDbString(rdr, 1);
                            r["jmeno"] = GetNullOrData.GetDbString(rdr, 2);
                            r["titul"] = GetNullOrData.GetDbString(rdr, 3);
                            r["cislo_pom"] = cpom;
                            r["prac_str"] = GetNullOrData.GetDbString(rdr, 5);

                            // Columns 7 and 8 are druh_pom_j and the meaning from the left-joined
                            // cis_druh_pom. When no meaning is found, druh_pom_j stays unset.
                            string dpom = GetNullOrData.GetString(rdr, 7, "").Trim();
                            string ddpom = GetNullOrData.GetString(rdr, 8, "").Trim();
                            if (!string.IsNullOrEmpty(ddpom))
                                r["druh_pom_j"] = dpom + " - " + ddpom;

                            // All four totals start at zero. When ObrorenDays is true, the day
                            // totals are never summed and stay zero.
                            decimal schvalenoDny = 0, schvalenoHod = 0, zazadanoDny = 0, zazadanoHod = 0;
                            DateTime min = DateTime.MinValue;
                            // Fills the lists of approved and requested "dovol" items for this
                            // employment. dovInfo is passed by ref, so values read later may
                            // reflect this call.
                            Pozadavekdovol.DovolenaZustatek(null, oscislo, cpom, null, out var dlHod, out var dlDny,
                                ref min, ref dovInfo, out var dlSchvaleno, out var dlZazadano, "dovol");

                            // With ObrorenDays true, only hour totals are kept, and only items
                            // whose TypVolna is 0 or NovaDovolHodiny count. Otherwise every item
                            // adds to both hour and day totals.
                            if (Dovolena.ObrorenDays())
                            {
                                zazadanoHod = dlZazadano.Where(x => x.TypVolna == 0 || x.TypVolna == SpecVolna.NovaDovolHodiny).Select(aa => aa.Hod).Sum();
                                schvalenoHod = dlSchvaleno.Where(x => x.TypVolna == 0 || x.TypVolna == SpecVolna.NovaDovolHodiny).Select(aa => aa.Hod).Sum();
                            }
                            else
                            {
                                schvalenoHod = dlSchvaleno.Select(aa => aa.Hod).Sum();
                                schvalenoDny = dlSchvaleno.Select(aa => aa.Dny).Sum();
                                zazadanoDny = dlZazadano.Select(aa => aa.Dny).Sum();
                                zazadanoHod = dlZazadano.Select(aa => aa.Hod).Sum();
                            }

                            // The unit defaults to "dny". Any exception while reading Dov21Popis,
                            // and an empty result, also fall back to "dny".
                            string jednotka = "dny";
                            try
                            {
                                jednotka = dovInfo.Dov21Popis.ToString().Trim();
                                if (string.IsNullOrEmpty(jednotka)) jednotka = "dny";
                            }
                            catch
                            {
                                jednotka = "dny";
                            }
                            // The stored unit text is translated through a "[%...%]" resource
                            // token, while the switch below still uses the raw value.
                            r["jednotka"] = ReadGlobalResource.ZmenaTextu($"[%{jednotka}%]");

                            decimal zustatek = 0;
                            decimal zustatekDny = 0;

                            // A unit other than the three handled cases leaves all entitlement and
                            // request columns empty, but the row is kept and sick_days is still
                            // written.
                            switch (jednotka)
                            {
                                // Combined unit: request totals are written as "hours/days" text,
                                // and the string columns hold these pairs.
                                case "hod/dny":
                                    #region ***
                                    r["zak_narok"] = dovInfo.NarokZakonny;
                                    r["dov_min"] = dovInfo.Dov21MinRok;
                                    r["dodatkova"] = dovInfo.Dodatkova;
                                    r["cerpana"] = dovInfo.Dov21Cerpana;
                                    r["kracena"] = dovInfo.Dov21Kracena;
                                    r["zbyv_min"] = dovInfo.Dov21MinRok;
                                    r["zbyv_celkem"] = dovInfo.Dov21Zbyvajici;
                                    r["poz_schvaleno"] = schvalenoHod.DecimalToString() + "/" + schvalenoDny.DecimalToString();
                                    r["poz_zazadano"] = zazadanoHod.DecimalToString() + "/" + zazadanoDny.DecimalToString();

                                    // For example, Dov21NarokLetos 20 plus Dov21ZustMinZam 4 gives
                                    // 24, written as "24/-".
                                    decimal rdLetos = dovInfo.Dov21NarokLetos + dovInfo.Dov21ZustMinZam;
                                    r["rd_letos"] = rdLetos.ToString("##0.##") + "/-";
                                    decimal navyseni = dovInfo.Dov21NarokKonst + dovInfo.Dov21NarokNavys;
                                    r["navyseni"] = navyseni;
                                    // Total entitlement is the minimum entitlement plus this
                                    // year's share, the increase and the additional days.
                                    decimal narokCelkem = dovInfo.NarokMin + rdLetos + navyseni + dovInfo.Dodatkova;
                                    r["narok_celkem"] = narokCelkem;

                                    string zustatekStr = string.Empty;
                                    // Remaining hours are the balance minus approved and requested
                                    // hours, for example 40 - 8 - 4 = 28.
                                    zustatek = dovInfo.Zustatek - schvalenoHod - zazadanoHod;
                                    // The day part is appended only when NarokMinDny is positive.
                                    // For example, ZustatekDny 5 minus 1 approved and 0.5
                                    // requested gives "28/3.5".
                                    if (dovInfo.NarokMinDny > 0)
                                    {
                                        zustatekDny = dovInfo.ZustatekDny - schvalenoDny - zazadanoDny;
                                        zustatekStr = zustatek.ToString("##0.##") + "/" + zustatekDny.ToString("#0.#");
                                    }
                                    else
                                        zustatekStr = zustatek.ToString("##0.##");

                                    r["poz_zustatek"] = zustatekStr;
                                    // Flags the row as holding paired hour/day values.
                                    r["kombinovane_hodnoty"] = "a";
                                    #endregion
                                    break;

                                // Hours unit: request totals and the balance use hour sums.
                                case "hod":
                                    #region ***
                                    r["zak_narok"] = dovInfo.NarokZakonny;
                                    r["dov_min"] = dovInfo.NarokMin;
                                    r["dodatkova"] = dovInfo.Dodatkova;
                                    // narok_celkem and navyseni are assigned again further down
                                    // this case, and those later values are the ones kept.
                                    r["narok_celkem"] = dovInfo.NarokCelkem + dovInfo.Dodatkova;
                                    r["cerpana"] = dovInfo.CerpanaCelkem;
                                    r["kracena"] = dovInfo.Kracena;
                                    r["zbyv_min"] = dovInfo.ZbyvajiciZMinObdobi;
                                    r["zbyv_celkem"] = dovInfo.Zbyvajici;
                                    r["zbyv_celkem_dec"] = dovInfo.Zbyvajici;
                                    r["navyseni"] = dovInfo.Dov21NarokKonst + dovInfo.Dov21NarokNavys;
                                    r["poz_schvaleno"] = schvalenoHod;
                                    r["poz_zazadano"] = zazadanoHod;
                                    // rdLetos, navyseni and narokCelkem were declared in the first
                                    // case section. Switch sections share one scope, so they are
                                    // reassigned here before use.
                                    rdLetos = dovInfo.Dov21NarokLetos + dovInfo.Dov21ZustMinZam;
                                    r["rd_letos"] = rdLetos;
                                    navyseni = dovInfo.Dov21NarokKonst + dovInfo.Dov21NarokNavys;
                                    r["navyseni"] = navyseni;
                                    narokCelkem = dovInfo.NarokMin + rdLetos + navyseni + dovInfo.Dodatkova;
                                    r["narok_celkem"] = narokCelkem;
                                    zustatek = dovInfo.Zustatek - schvalenoHod - zazadanoHod;
                                    zustatekStr = zustatek.ToString("##0.##");
                                    r["poz_zustatek"] = zustatekStr;
                                    r["poz_zustatek_dec"] = zustatek;
                                    #endregion
                                    break;

                                // Days unit: the increase is forced to 0 and left out of the total
                                // entitlement.
                                case "dny":
                                    #region ***
                                    r["zak_narok"] = dovInfo.NarokZakonny;
                                    r["dov_min"] = dovInfo.NarokMin;
                                    r["dodatkova"] = dovInfo.Dodatkova;
                                    r["cerpana"] = dovInfo.CerpanaCelkem;
                                    r["kracena"] = dovInfo.Kracena;
                                    r["zbyv_min"] = dovInfo.ZbyvajiciZMinObdobi;
                                    r["zbyv_celkem"] = dovInfo.Zbyvajici;
                                    r["zbyv_celkem_dec"] = dovInfo.Zbyvajici;
                                    r["navyseni"] = 0;
                                    r["poz_schvaleno"] = schvalenoDny;
                                    r["poz_zazadano"] = zazadanoDny;

                                    rdLetos = dovInfo.Dov21NarokLetos + dovInfo.Dov21ZustMinZam;
                                    r["rd_letos"] = rdLetos;
                                    narokCelkem = dovInfo.NarokMin + rdLetos + dovInfo.Dodatkova;
                                    r["narok_celkem"] = narokCelkem;
                                    // Subtracts day totals, which are zero when ObrorenDays is
                                    // true, so in that mode the balance equals Zustatek.
                                    zustatek = dovInfo.Zustatek - schvalenoDny - zazadanoDny;
                                    zustatekStr = zustatek.ToString("#0.#");
                                    r["poz_zustatek"] = zustatekStr;
                                    r["poz_zustatek_dec"] = zustatek;
                                    #endregion
                                    break;
                            }

                            // Sick days are written for every added row, whatever the unit.
                            r["sick_days"] = dovolena.SickDays();
                        }
                    }
                }
                // Closes the reader explicitly before the using block disposes it.
                rdr.Close();
            }

            // Returns the inherited Table with the rows appended in this call.
            return Table;
        }

        /// <summary>
        /// Column names must match the keys DataBind writes. Several value columns are strings so
        /// that hours/days text such as "24/-" fits, while the *_dec columns keep plain decimal
        /// balances.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
                   {
                       { "os_cislo", typeof(decimal) },
                       { "prijmeni", typeof(string) },
                       { "jmeno", typeof(string) },
                       { "titul", typeof(string) },
                       { "cislo_pom", typeof(short) },
                       { "druh_pom_j", typeof(string) },
                       { "prac_str", typeof(string) },
                       { "zak_narok", typeof(decimal) },
                       { "dov_predmin", typeof(decimal) },
                       { "dov_min", typeof(string) },
                       { "rd_letos", typeof(string) },
                       { "dodatkova", typeof(decimal) },
                       { "narok_celkem", typeof(string) },
                       { "cerpana", typeof(string) },
                       { "kracena", typeof(string) },
                       { "zbyv_min", typeof(string) },
                       { "zbyv_celkem", typeof(string) },
                       { "zbyv_celkem_dec", typeof(decimal) },
                       { "sick_days", typeof(decimal) },
                       { "jednotka", typeof(string) },
                       { "navyseni", typeof(decimal) },
                       { "poz_schvaleno", typeof(string) },
                       { "poz_zazadano", typeof(string) },
                       { "poz_zustatek", typeof(string) },
                       { "poz_zustatek_dec", typeof(decimal) },
                       { "kombinovane_hodnoty", typeof(string) },
                   };
        }
    }
}
