/*
 * Builds DataTables of holiday entitlement, holiday requests and absences for the employee in
 * Globals.OsCislo, as a data-bound object for the UI. Pomery and Pomer run the same query for
 * employment relations that overlap the current period, skip relations the user has no row rights
 * for, and fill each remaining row from a Dovolena built for that relation. Pomer keeps only one
 * relation. It gets approved and requested items from DovolenaZustatek, picks an hours, days or
 * combined layout from Dov21Popis, and then trims trailing zero decimals from its string columns.
 * GetCerpani lists absence records in a date range. Every method reads Globals, so that state must
 * be set before the call.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using static AlriDor.Pozadavky.Pozadavekdovol;

namespace AlriDor.Personal
{
	/// <summary>
	/// Back end Dovolena na zotaveni
	/// </summary>
	[Author("MD", "2006-05-24")]
    [DataObject]
    public class DovolenaNaZotav
	{
        /// <summary>
        /// Vraci pomery zamestnance
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Pomery()
        {
            // The query keeps relations that started on or before the last day of AktObdobi and
            // that end on or after AktObdobi or have no end date. They are ordered by cislo_pom,
            // so rows come out in relation order.
            string sql = "select cislo_pom from prac_pom where os_cislo = " + Globals.OsCislo + " and " +
                "datum_nastupu <= " + SqlPrikaz.DateTimeToString(Globals.AktObdobi.PosledniDen()) + " and " +
                "(datum_ukonc >= " + SqlPrikaz.DateTimeToString(Globals.AktObdobi) + " or datum_ukonc is null) order by cislo_pom";

            // Apart from cislo_pom, every column is decimal; poz_zustatek is computed here rather
            // than read from Dovolena.
            DataTable tab = new DataTable("dovolena");
            tab.Columns.Add("cislo_pom", typeof (short));
            tab.Columns.Add("dov_predmin", typeof (decimal));
            tab.Columns.Add("dov_min", typeof (decimal));
            tab.Columns.Add("rd_letos", typeof (decimal));
            tab.Columns.Add("dodatkova", typeof (decimal));
            tab.Columns.Add("cerpana", typeof (decimal));
            tab.Columns.Add("kracena", typeof (decimal));
            tab.Columns.Add("zbyvajici", typeof (decimal));
            tab.Columns.Add("poz_schvaleno", typeof (decimal));
            tab.Columns.Add("poz_zazadano", typeof (decimal));
            tab.Columns.Add("poz_zustatek", typeof (decimal));
            tab.Columns.Add("sick_days", typeof (decimal));

            using (IDataReader rW = SqlPrikaz.ExecuteReader(sql))
            {
                while (rW.Read())
                {
                    short cp = (short)GetNullOrData.GetInt16(rW, "cislo_pom");

                    // A relation without row rights gives no row, so the table can be empty even
                    // when the query finds relations.
                    if (Globals.RadkovePrava.OsCislo(Globals.OsCislo, cp))
                    {
						DataRow row = tab.Rows.Add();
                        row["cislo_pom"] = cp;
                        // One Dovolena per relation supplies DovInfo, Schvalena, Zazadana and
                        // SickDays for that row.
                        Dovolena d = new Dovolena(Globals.OsCislo, cp);

                        StrDovolena info = d.DovInfo();

                        row["dov_predmin"] = info.NarokPredmin;
                        row["dov_min"] = info.NarokMin;
                        row["rd_letos"] = info.NarokLetos;
                        row["dodatkova"] = info.Dodatkova;
                        row["cerpana"] = info.CerpanaCelkem;
                        row["kracena"] = info.Kracena;
                        row["zbyvajici"] = info.Zbyvajici;
                        decimal schv = d.Schvalena();
                        decimal zaza = d.Zazadana();
                        row["poz_schvaleno"] = schv;
                        row["poz_zazadano"] = zaza;
                        // Remaining minus approved minus requested, with no lower bound; for
                        // example 10 remaining, 2 approved and 1.5 requested gives 6.5, while 1
                        // remaining and 2 approved gives -1.
                        row["poz_zustatek"] = info.Zbyvajici - schv - zaza;
                        row["sick_days"] = d.SickDays();
                    }
                }

                rW.Close();
            }

            return tab;
        }

        /// <summary>
        /// Uses the same relation query as Pomery but keeps only the relation equal to pomer. If
        /// pomer is not active in the period, or the user lacks row rights for it, the table is
        /// empty. Most entitlement columns are strings because the combined layout stores
        /// "hours/days" pairs in them.
        /// </summary>
        public DataTable Pomer(short pomer)
        {
            string sql = "select cislo_pom from prac_pom where os_cislo = " + Globals.OsCislo + " and " +
                "datum_nastupu <= " + SqlPrikaz.DateTimeToString(Globals.AktObdobi.PosledniDen()) + " and " +
                "(datum_ukonc >= " + SqlPrikaz.DateTimeToString(Globals.AktObdobi) + " or datum_ukonc is null) order by cislo_pom";

            DataTable tab = new DataTable("dovolena");
            tab.Columns.Add("cislo_pom", typeof(short));
            tab.Columns.Add("dov_min", typeof(string));
            tab.Columns.Add("rd_letos", typeof(string));
            tab.Columns.Add("dodatkova", typeof(string));
            tab.Columns.Add("cerpana", typeof(string));
            tab.Columns.Add("kracena", typeof(string));
            tab.Columns.Add("zbyvajici", typeof(string));

            // These four decimal columns keep hour-based totals whatever layout is chosen below.
            tab.Columns.Add("poz_schvaleno", typeof(decimal));
            tab.Columns.Add("poz_zazadano", typeof(decimal));
            tab.Columns.Add("poz_zustatek", typeof(decimal));
            tab.Columns.Add("sick_days", typeof(decimal));

            // These string columns take the request totals in the layout chosen by Dov21Popis.
            tab.Columns.Add("poz_schvaleno21", typeof(string));
            tab.Columns.Add("poz_zazadano21", typeof(string));
            tab.Columns.Add("poz_zustatek21", typeof(string));


            tab.Columns.Add("navyseni", typeof(string));
            tab.Columns.Add("dov21popis", typeof(string));
            tab.Columns.Add("dovolena_ke_dni", typeof(string));

            using (IDataReader rW = SqlPrikaz.ExecuteReader(sql))
            {
                while (rW.Read())
                {
                    var cp = (short)GetNullOrData.GetInt16(rW, "cislo_pom");

                    // The filtering to the one relation happens here in code; the SQL still
                    // returns every active relation.
                    if (cp == pomer)
                    {
                        if (Globals.RadkovePrava.OsCislo(Globals.OsCislo, cp)) 
                        {
                            DataRow row = tab.Rows.Add();
                            row["cislo_pom"] = cp;
                            Dovolena d = new(Globals.OsCislo, cp);

                            var info = d.DovInfo();

                            decimal mimoHod = 0;
                            decimal mimoDny = 0;
                            decimal schvHod = 0;
                            decimal schvDny = 0;
                            decimal zazaHod = 0;
                            decimal zazaDny = 0;
                            // dovolenaKeDni starts as the default DateTime and is passed by ref,
                            // so the date shown is whatever DovolenaZustatek leaves in it. info is
                            // also passed by ref, so the values the switch reads are the ones
                            // after that call.
                            DateTime dovolenaKeDni = new();

                            Pozadavky.Pozadavekdovol.DovolenaZustatek(
                                null,
                                Globals.OsCislo,
                                cp,
                                null,
                                out var zaplan,
                                out var mimo,
                                ref dovolenaKeDni,
                                ref info,
                                out var schvalInfo,
                                out var zazaInfo,
                                "dovol");

                            // The "d" format is the short date pattern of the current culture.
                            row["dovolena_ke_dni"] = dovolenaKeDni.ToString("d");

                            // In ObrorenDays mode only hour totals are summed, and only for type
                            // 0 or NovaDovolHodiny. The day totals and mimoDny stay 0, so in this
                            // mode the "dny" case shows 0 for approved and requested.
                            if (Dovolena.ObrorenDays())
                            {
                                mimoHod = mimo.Where(aa => aa.TypVolna == SpecVolna.NovaDovolHodiny).Sum(a => a.Hod);
                                schvHod = schvalInfo.Where(aa => aa.TypVolna == 0 || aa.TypVolna == SpecVolna.NovaDovolHodiny).Sum(aa => aa.Hod);
                                zazaHod = zazaInfo.Where(aa => aa.TypVolna == 0 || aa.TypVolna == SpecVolna.NovaDovolHodiny).Sum(aa => aa.Hod);
                            }
                            else
                            {
                                // Outside that mode, every request type counts, and both day and
                                // hour totals are filled.
                                schvDny = schvalInfo.Sum(a => a.Dny);
                                zazaDny = zazaInfo.Sum(a => a.Dny);
                                schvHod = schvalInfo.Sum(aa => aa.Hod);
                                zazaHod = zazaInfo.Sum(a => a.Hod);
                            }

                            // If reading or converting Dov21Popis throws, or the result is blank,
                            // the layout falls back to "dny".
                            string dov21popis = null;
                            try
                            {
                                dov21popis = info.Dov21Popis.ToString().Trim();
                                if (string.IsNullOrEmpty(dov21popis))
                                    dov21popis = "dny";
                            }
                            catch
                            {
                                dov21popis = "dny";
                            }

                            // Only "hod/dny", "hod" and "dny" fill the entitlement columns. With
                            // any other value those columns stay DBNull, but the decimal columns
                            // after the switch are still set.
                            switch (dov21popis)
                            {
                                case "hod/dny":
                                    {
                                        row["dov_min"] = info.Dov21MinRok;

                                        // Dov21Letos may hold one number or an "hours/days" pair.
                                        // Only the first part is reduced by the constant and the
                                        // increase; for example "160/20" with Dov21NarokKonst 8
                                        // and Dov21NarokNavys 0 becomes "152/20".
                                        // Convert.ToDecimal parses with the current culture and
                                        // throws on text that is not a number.
                                        string x21Let = info.Dov21Letos;
                                        string x21;
                                        if (x21Let.Contains("/"))
                                        {
                                            string[] xarr = x21Let.Split('/');
                                            decimal value = Convert.ToDecimal(xarr[0]) - info.Dov21NarokKonst - info.Dov21NarokNavys;
                                            x21 = value.ToString() + "/" + xarr[1];
                                        }
                                        else
                                        {
                                            x21 = (Convert.ToDecimal(x21Let) - info.Dov21NarokKonst - info.Dov21NarokNavys).ToString();
                                        }

                                        row["rd_letos"] = x21;

                                        row["dodatkova"] = info.Dodatkova;
                                        row["cerpana"] = info.Dov21Cerpana;
                                        row["kracena"] = info.Dov21Kracena;
                                        row["zbyvajici"] = info.Dov21Zbyvajici;
                                        // navyseni shows the two amounts that were taken out of
                                        // rd_letos as one sum.
                                        row["navyseni"] = info.Dov21NarokKonst + info.Dov21NarokNavys;
                                        row["dov21popis"] = dov21popis;

                                        // Pairs are written with hours first and days second. In
                                        // ObrorenDays mode the day part is 0 because no day totals
                                        // were summed.
                                        row["poz_schvaleno21"] = schvHod.DecimalToString() + "/" + schvDny.DecimalToString();
                                        row["poz_zazadano21"] = zazaHod.DecimalToString() + "/" + zazaDny.DecimalToString();

                                        if (Dovolena.ObrorenDays())
                                        {
                                            row["poz_zustatek21"] = mimoHod.DecimalToString() + "/" + mimoDny.DecimalToString();
                                        }
                                        else
                                        {
                                            // Outside ObrorenDays mode, remaining hours come from
                                            // info.Zustatek and remaining days from
                                            // info.ZustatekDny, each minus its approved and
                                            // requested total.
                                            row["poz_zustatek21"] = (info.Zustatek - schvHod - zazaHod).DecimalToString() + "/" + (info.ZustatekDny - schvDny - zazaDny).DecimalToString();
                                        }

                                        break;
                                    }
                                case "hod":
                                    {
                                        row["dov_min"] = info.NarokMin;
                                        // This layout, like "dny", reduces NarokLetos by the same
                                        // two amounts that navyseni shows.
                                        row["rd_letos"] = info.NarokLetos - info.Dov21NarokKonst - info.Dov21NarokNavys;
                                        row["dodatkova"] = info.Dodatkova;
                                        row["cerpana"] = info.CerpanaCelkem;
                                        row["kracena"] = info.Kracena;
                                        row["zbyvajici"] = info.Zbyvajici;
                                        row["navyseni"] = info.Dov21NarokKonst + info.Dov21NarokNavys;
                                        row["dov21popis"] = dov21popis;
                                        // The hours layout stores the hour totals; the decimals
                                        // are kept as text because these columns are strings.
                                        row["poz_schvaleno21"] = schvHod;
                                        row["poz_zazadano21"] = zazaHod;

                                        if (Dovolena.ObrorenDays())
                                            row["poz_zustatek21"] = mimoHod.DecimalToString();
                                        else
                                            row["poz_zustatek21"] = (info.Zbyvajici - schvHod - zazaHod).DecimalToString();

                                        break;
                                    }
                                case "dny":
                                    {
                                        row["dov_min"] = info.NarokMin;
                                        row["rd_letos"] = info.NarokLetos - info.Dov21NarokKonst - info.Dov21NarokNavys;
                                        row["dodatkova"] = info.Dodatkova;
                                        row["cerpana"] = info.CerpanaCelkem;
                                        row["kracena"] = info.Kracena;
                                        row["zbyvajici"] = info.Zbyvajici;
                                        row["navyseni"] = info.Dov21NarokKonst + info.Dov21NarokNavys;
                                        row["dov21popis"] = dov21popis;
                                        // The days layout stores the day totals in the same
                                        // columns the hours layout fills with hours.
                                        row["poz_schvaleno21"] = schvDny;
                                        row["poz_zazadano21"] = zazaDny;

                                        if (Dovolena.ObrorenDays())
                                            row["poz_zustatek21"] = mimoDny.DecimalToString();
                                        else
                                            row["poz_zustatek21"] = (info.Zbyvajici - schvDny - zazaDny).DecimalToString();

                                        break;
                                    }
                            }

                            // These columns always hold hour totals, restricted in ObrorenDays
                            // mode to the request types filtered above, whichever layout was
                            // chosen.
                            row["poz_schvaleno"] = schvHod;
                            row["poz_zazadano"] = zazaHod;
                            row["poz_zustatek"] = info.Zbyvajici - schvHod - zazaHod;
                            row["sick_days"] = d.SickDays();
                        }
                    }
                }

                rW.Close();
            }

            // This pass works on comma-decimal strings. For example "12,00" becomes "12", "8,0"
            // becomes "8", and "152,00/20" becomes "152/20". Non-string cells are left unchanged.
            foreach (DataRow r in tab.Rows)
            {
                int j = 0;
                // ItemArray gives a copy of the values, so writing r[j] does not change rod. j
                // follows the column index so that each write goes back to the right cell.
                foreach (object rod in r.ItemArray)
                {
                    if (rod is string)
                    {
                        // Each pass tests rod, the value before any change, for ",00" and "/", but
                        // the trailing ",0" checks read the current cell, so the second pass works
                        // on the result of the first.
                        for (int i = 0; i < 2; i++)
                        {
                            if (rod.ToString().Contains(",00"))
                                r[j] = rod.ToString().Replace(",00", "");

                            if (rod.ToString().Contains("/"))
                            {
                                // The parts before and after the slash are checked for a trailing
                                // ",0". If either has one, every ",0" in the cell is removed; for
                                // example "8,0/2" becomes "8/2".
                                string pred = Funkce.F_String.Right(r[j].ToString().Split('/')[0], 2);
                                string za = Funkce.F_String.Right(r[j].ToString().Split('/')[1], 2);
                                if (pred == ",0" || za == ",0")
                                    r[j] = r[j].ToString().Replace(",0", "");
                            }
                            else if (Funkce.F_String.Right(r[j].ToString(), 2) == ",0")
                            {
                                r[j] = r[j].ToString().Replace(",0", "");
                            }

                        }
                    }
                    j++;
                }
            }

            return tab;
        }

        /// <summary>
        /// Vraci cerpani podle zadaneho datumu
        /// </summary>
        public DataTable GetCerpani(DateTime Dat_od, DateTime Dat_do)
        {
            // The columns follow the SELECT order, and the rows are filled by reader index 0 to 7,
            // so the query and these indexes must change together.
            DataTable dt = new();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("vyznam", typeof(string));
            dt.Columns.Add("dat_do", typeof(DateTime));
            dt.Columns.Add("dat_od", typeof(DateTime));
            dt.Columns.Add("dny", typeof(decimal));
            dt.Columns.Add("hodiny", typeof(decimal));
            dt.Columns.Add("datum", typeof(DateTime));

            using IDataReader dr = SqlPrikaz.ExecuteReader("SELECT p.os_cislo, p.cislo_pom, c.vyznam, p.dat_do, p.dat_od, p.dny, p.hodiny, p.datum FROM pichacky p LEFT join ciselnik c on p.kod = c.kod where p.os_cislo = " + SqlPrikaz.ValueToString(Globals.OsCislo) + " and datum >= " + SqlPrikaz.ValueToString(Dat_od) + " and datum <= " + SqlPrikaz.ValueToString(Dat_do) + " and p.kod in (SELECT kod FROM ciselnik where ind_abs = '1') order by dat_od desc");

            // Rows come from pichacky when their kod is marked ind_abs '1' in ciselnik and their
            // datum lies between Dat_od and Dat_do inclusive, newest dat_od first. Because of the
            // LEFT join, vyznam can be null, which is why it is read through GetNullOrData.
            while (dr.Read())
            {
                var cp = (short)GetNullOrData.GetInt16(dr, "cislo_pom");

                // As in Pomery, a row is added only when the user has row rights for that
                // relation.
                if (Globals.RadkovePrava.OsCislo(Globals.OsCislo, cp))
                {
                    DataRow row = dt.Rows.Add();
                    row["os_cislo"] = GetNullOrData.GetDecimal(dr[0]);
                    row["cislo_pom"] = GetNullOrData.GetInt16(dr[1]);
                    row["vyznam"] = GetNullOrData.GetString(dr[2]);
                    row["dat_do"] = GetNullOrData.GetDbDateTime(dr, 3);
                    row["dat_od"] = GetNullOrData.GetDbDateTime(dr, 4);
                    row["dny"] = GetNullOrData.GetDecimal(dr[5]);
                    row["hodiny"] = GetNullOrData.GetDecimal(dr[6]);
                    row["datum"] = GetNullOrData.GetDbDateTime(dr, 7);
                }
            }

            // The using declaration also disposes the reader when the method ends.
            dr.Close();

            return dt;
        }

        /// <summary>
        /// Testovaciu pre JS webservice
        /// </summary>
        public StrDovolena DovInfo()
        {
            // Builds a Dovolena from fixed arguments instead of Globals, so the result does not
            // depend on the current employee or period. The info object is serialized twice with
            // different serializers, and that same object is returned.
            Dovolena d = new(1, 0, new DateTime(2020, 10, 01));
            StrDovolena info = d.DovInfo();
            JavaScriptSerializer json = new JavaScriptSerializer();
            var jsonData = info;
            json.Serialize(jsonData);
            var strData = JsonConvert.SerializeObject(jsonData);
            return info;
        }
    }
}
