/*
 * Builds a report of workflow requests whose type is 'odmenypt' for one period and a
 * comma-separated list of centres. Retrieve packs its two arguments into RetrieveArgs and hands
 * them to the inherited Retrieve overload. DataBind reads the joined request rows, drops rows that
 * fail the row-level rights check, and adds one table row per remaining record. It then appends a
 * second row for each request still waiting on a resolver, listing the resolved people by name.
 * Finally it marks every row of a request that has a record with sys_stav "o" as ended. GetSloupce
 * declares the columns that DataBind fills by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Sestavy;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Pozadavky;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Report over the shared Table from SestavaParent; the column names in GetSloupce and in
    /// DataBind must stay identical.
    /// </summary>
    public class PrubeznaSestavaPT : SestavaParent
    {
        /// <summary>
        /// Marks Retrieve as the select method that data source controls can bind to.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi, string stred_retez)
        {
            RetrieveArgs args = new RetrieveArgs();

            args.OAD1 = obdobi;
            // PracStr is split on ',' in DataBind, so it holds centre codes such as "A,B".
            args.PracStr = stred_retez;

            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {            
            // With no centres given, the table is returned as it is and no query runs.
            if (string.IsNullOrEmpty(args.PracStr))
            {
                return Table;
            }

            // The state list loaded for 42 is used below to turn each (faze, stav) pair into a
            // description.
            List<Str_workfl_stavy> stavy = workfl_stavy.NactiStavy(42);
            // Collects requests that still need a resolver; they become extra rows after the
            // reader is closed.
            List<item> kontrola_stejnych_adresatu = new List<item>();

            // The reader reads columns by position, so the indexes below follow this select order:
            // for example 10 is C.sys_stav, 11 is C.adresat, 12 is C.archiv and 16 is P.kmen_str.
            // Reordering the list shifts every index.
            string sql = "select H.os_cislo, H.cislo_pom, P.prijmeni, P.jmeno, C.stav, C.faze, C.zapsal, P2.prijmeni, P2.jmeno, H.id_poz, C.sys_stav, C.adresat, C.archiv, C.datum, C.cas, H.agenda, P.kmen_str, C.duvod " +
                            " from workfl_hl H " +
                            " inner join workfl_body B on B.id_poz=H.id_poz " +
                            " inner join workfl_proc C on C.id_poz = B.id_poz " +
                            " inner join pracovnici P on P.os_cislo = H.os_cislo " +
                            " left outer join pracovnici P2 on P2.os_cislo = C.zapsal " +
                            " where H.typ = 'odmenypt' " +
                            " and B.obdobi=@obdobi " +
                            " and P.kmen_str IN (@stred)";

            // The split list is bound to the single @stred placeholder used in IN (...). Split
            // does not trim, so "A, B" yields " B".
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("obdobi", DbType.Date, args.OAD1),
                new VelmeZo("stred", DbType.String, args.PracStr.Split(',').ToList())
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, parametry))
            {
                while (reader.Read())
                {
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(reader, 0);
                    short cislo_pom = (short)GetNullOrData.GetInt16(reader, 1);
                    string kmen_str = GetNullOrData.GetString(reader, 16, string.Empty).Trim();

                    // The rights check runs before Rows.Add, so a skipped record leaves no empty
                    // row behind.
                    if (!Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, kmen_str))
                    {
                        continue;
                    }

                    int faze = (int)GetNullOrData.GetInt32(reader, 5);
                    string stav = GetNullOrData.GetString(reader, 4, "").Trim();

                    // Looks for an exact phase and state match first, then falls back to the first
                    // description with the same stav in any phase. For example, faze 3 with stav
                    // "s" takes the first "s" entry if phase 3 has none. If neither lookup
                    // matches, the result is null.
                    string stav_text = stavy.Where(aa => aa.faze == faze && aa.stav == stav).Select(aa => aa.popis).FirstOrDefault();

                    if (string.IsNullOrEmpty(stav_text))
                    {
                        stav_text = stavy.Where(aa => aa.stav == stav).Select(aa => aa.popis).FirstOrDefault();
                    }

                    DataRow row = Table.Rows.Add();

                    string prijmeni = GetNullOrData.GetString(reader, 2, string.Empty).Trim();
                    string jmeno = GetNullOrData.GetString(reader, 3, string.Empty).Trim();
                    string adresat = GetNullOrData.GetString(reader, 12);
                    int id_poz = (int)GetNullOrData.GetInt32(reader, 9);
                    DateTime cas = (DateTime)GetNullOrData.GetDateTime(reader, 13);
                    string cas_s = GetNullOrData.GetString(reader, 14, string.Empty).Trim();
                    string sys_stav = GetNullOrData.GetString(reader, 10, string.Empty).Trim();
                    string sablona = GetNullOrData.GetString(reader, 15, string.Empty).Trim();

                    if (!string.IsNullOrEmpty(cas_s))
                    {
                        // Joins the date part of C.datum with the trimmed time text from C.cas as
                        // "yyyy-MM-dd <time>" and parses the combined text.
                        cas = F_DateTime.String17ToDateTime(cas.ToString("yyyy-MM-dd " + cas_s));
                    }

                    row["os_cislo"] = os_cislo;
                    row["cislo_pom"] = cislo_pom;
                    row["jmeno"] = prijmeni + " " + jmeno;
                    row["stav"] = stav_text;
                    row["id_poz"] = id_poz;
                    row["cas"] = cas;
                    row["stav"] = stav_text;
                    row["faze"] = faze;
                    row["sablona"] = sablona;

                    if (sys_stav != null)
                    {
                        row["sys_stav"] = sys_stav;
                    }

                    row["duvod"] = GetNullOrData.GetString(reader, 17, string.Empty).Trim();

                    decimal os_cislo_resitele = (decimal)GetNullOrData.GetDecimal(reader, 6);

                    // Only a positive C.zapsal fills the resolver columns. The names come from a
                    // left join, so they may be absent.
                    if (os_cislo_resitele > 0)
                    {
                        string jmeno_resitele = GetNullOrData.GetString(reader, 7) + " " + GetNullOrData.GetString(reader, 8);

                        row["os_cislo_resitele"] = os_cislo_resitele;

                        if (jmeno_resitele != null)
                        {
                            row["jmeno_resitele"] = jmeno_resitele;
                        }
                    }

                    // A record is queued when sys_stav is not "o" and reader index 12 (C.archiv)
                    // is null; the value queued is the addressee from index 11.
                    if (sys_stav != "o" && adresat == null)
                    {
                        string adresat_id = GetNullOrData.GetString(reader, 11, string.Empty).Trim();

                        kontrola_stejnych_adresatu.Add(new item
                        {
                            os_cislo = os_cislo,
                            cislo_pom = cislo_pom,
                            prijmeni = prijmeni,
                            jmeno = jmeno,
                            adresat = adresat_id,
                            id_poz = id_poz,
                            sablona = sablona
                        });
                    }
                }
            }

            // Each distinct addressee string is resolved only once, and the resulting list is
            // shared by every queued item with that addressee.
            foreach (string adresat in kontrola_stejnych_adresatu.Select(aa => aa.adresat).Distinct().ToList())
            {
                var vypoctenirdici = WorkflAdresat.GetAdresati(null, AdresatZdrojVolani.Nespecifikovano, adresat, new OSC_POMER { Os_cislo = 0, Cislo_pom = 0 }, null, true, true, false, null);

                var radky = kontrola_stejnych_adresatu.FindAll(aa => aa.adresat == adresat);

                foreach (item radek in radky)
                {
                    radek.adresat_vypocteny = vypoctenirdici;
                }
            }

            // Caches personal number to display name, so each person's name is looked up once
            // across all items.
            List<Tuple<decimal, string>> uz_vyskytly_se = new List<Tuple<decimal, string>>();

            foreach (item kontrola in kontrola_stejnych_adresatu)
            {
                string resitel = string.Empty;

                // Names are joined with a trailing space. Two resolved people give "name1 name2 ".
                foreach (var v in kontrola.adresat_vypocteny)
                {
                    int index = uz_vyskytly_se.FindIndex(aa => aa.Item1 == v.OsCislo);

                    if (index > -1)
                    {
                        resitel += uz_vyskytly_se[index].Item2 + " ";
                        continue;
                    }

                    string v_text = Pracovnik.OsCisloPrijmeniJmeno(v.OsCislo);

                    Tuple<decimal, string> pridej = Tuple.Create(v.OsCislo, v_text);
                    uz_vyskytly_se.Add(pridej);

                    resitel += v_text + " ";
                }

                // The extra row carries only identity columns and resolver names. stav, cas, faze
                // and sys_stav stay DBNull, so this row alone never counts as ended.
                var radek = Table.Rows.Add();
                radek["os_cislo"] = kontrola.os_cislo;
                radek["cislo_pom"] = kontrola.cislo_pom;
                radek["jmeno"] = kontrola.prijmeni + " " + kontrola.jmeno;
                radek["id_poz"] = kontrola.id_poz;
                radek["sablona"] = kontrola.sablona;

                if (!string.IsNullOrEmpty(resitel))
                {
                    radek["jmeno_resitele"] = resitel;
                }
            }

            // Collects the id_poz of every row with sys_stav "o" and flags all rows sharing that
            // id, including the extra rows added above.
            Table.AsEnumerable().Where(aa => aa.Field<string>("sys_stav") == "o").Select(aa => aa.Field<int>("id_poz")).ToList().ForEach(OznacUkoncene);

            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                { "os_cislo", typeof(decimal) },
                { "cislo_pom", typeof(Int16) },
                { "jmeno", typeof(string) },
                { "sablona", typeof(string) },
                { "duvod", typeof(string) },
                { "id_poz", typeof(int) },
                { "os_cislo_resitele", typeof(decimal) },
                { "jmeno_resitele", typeof(string) },
                { "stav", typeof(string) },
                { "sys_stav", typeof(string) },
                { "cas", typeof(DateTime) },
                { "faze", typeof(int) },
                { "ukonceno", typeof(bool) }
            };
        }

        /// <summary>
        /// Uses a DataTable filter expression on the integer id. The same id can appear in several
        /// rows, and each one is flagged.
        /// </summary>
        private void OznacUkoncene(int id_poz)
        {
            foreach (var row in Table.Select(string.Format("id_poz={0}", id_poz)))
            {
                row["ukonceno"] = true;
            }
        }

        /// <summary>
        /// Carries a queued request from the reader loop to the name resolution pass.
        /// adresat_vypocteny is filled in the distinct-addressee loop for every item.
        /// </summary>
        private class item
        {
            public int id_poz { get; set; }
            public decimal os_cislo { get; set; }
            public short cislo_pom { get; set; }
            public string sablona { get; set; }
            public string prijmeni { get; set; }
            public string jmeno { get; set; }
            public string adresat { get; set; }
            public List<Adresat> adresat_vypocteny { get; set; }
        }
    }
}
