/*
 * Three report definitions fill a DataTable about employments that are valid in a period. Each one
 * declares its columns in GetSloupce. Its Retrieve overload packs the arguments into RetrieveArgs
 * and passes them to the inherited Retrieve. DataBind builds and runs an SQL query and adds one
 * row per result record to the inherited Table. Employment data comes from prac_pom, or from the
 * snapshot table pom_zal when the period starts before Globals.AktObdobi. The first report sums
 * worked time against the working-time fund, the second lists error records, and the third lists
 * time records changed after processing. Each DataBind keeps a per-call cache of agency names and
 * can restrict employments to a comma-separated list of centres through SeznamParametru.
 */
using System;
using System.Data;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.Extensions;
using System.Linq;
using System.ComponentModel;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// bilance prace - agentura
    /// </summary>
    public class DefSestavy_dch011 : SestavaParent
    {
        /// <summary>
        /// Declares the thirteen output columns. DataBind writes row values by these exact names,
        /// so renaming or removing a column here requires the matching change in DataBind.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce seznam = new SestavaSloupce();
            SestavaSloupec slp = new SestavaSloupec();
            seznam.Add(new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(Decimal) });
            seznam.Add(new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(Int16) });
            seznam.Add(new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "jmeno", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "prac_str", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "kmen_str", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "druh_pom", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "podnik", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "dch_model", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "agentura", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "odpracovano", Typ = typeof(int) });
            seznam.Add(new SestavaSloupec { Nazev = "fond", Typ = typeof(int) });
            seznam.Add(new SestavaSloupec { Nazev = "pomer", Typ = typeof(int) });
            return seznam;
        }

        /// <summary>
        /// DatumOd and DatumDo bound the range. OAS1 carries an optional comma-separated list of
        /// centres. OAS2 chooses the column that list filters: "prac_str" filters the working
        /// centre and any other value filters kmen_str.
        /// </summary>
        public DataTable Retrieve(DateTime adOd, DateTime adDo, string str, string prizn)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = adOd;
            args.DatumDo = adDo;
            args.OAS1 = str;
            args.OAS2 = prizn;
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            var par = new ParametryPrikazu {
                new VelmeZoDatum("datum", args.DatumOd.PrvniDen())
            };
            // Finds the latest archived model date on or before the first day of the start month.
            // The check below compares against this date to decide whether models must be read
            // from dch_modely_zal.
            DateTime datumZal = SqlPrikaz.ExecuteScalar<DateTime>("select max(datum) from dch_modely_zal where datum<=@datum", ref par);
            // The valid companies are loaded once per call and matched by Id for every row, so no
            // company query runs inside the reader loop.
            List<PodnikInfo2> _aPodniky = ViceIco.PlatnePodnikyInfo2();
			// Replaces the earlier parameter set. @datum stays the first day of the start month
			// and serves both the pom_zal snapshot filter and the archived-model join.
			par = new ParametryPrikazu {
				new VelmeZoDatum("od", args.DatumOd),
				new VelmeZoDatum("do", args.DatumDo),
				new VelmeZoDatum("datum", args.DatumOd.PrvniDen())
			};
            string tabPomSpec = "prac_pom";
            // A period before the current one reads employments from pom_zal. That table holds
            // dated snapshots, which is why the query later adds B.datum=@datum.
            if (args.DatumOd < Globals.AktObdobi)
            {
                tabPomSpec = "pom_zal";
            }
            string tabModel = "dch_modely";
            string fil = "";
            
            // When the first day of the start month is not after the latest archived model date,
            // the archived model table is used and restricted to the same first-day date.
            if (args.DatumOd.PrvniDen() <= datumZal)
            {
                tabModel = "dch_modely_zal";
                // The fragment is placed right after the ON clause of the left outer join to E, so
                // it narrows the join and not the WHERE. An employment with no model row for that
                // date is still listed, with an empty model name.
                fil = " and E.datum = @datum ";
            }
            // Caches agency id–name pairs for this call only. The list is searched with FindIndex,
            // so each agency name query runs at most once per call.
            List<KeyValuePair<int, string>> agentury = new List<KeyValuePair<int, string>>();

            var parModel = new ParametryPrikazu {
                new VelmeZoDatum("datum", args.DatumOd.PrvniDen())
            };
            // Reads the name of the default model (def_model=1), from the archive on @datum when
            // that table is in use. A row whose own model name is empty shows this name instead.
            string mdl = SqlPrikaz.ExecuteScalar<string>("select nazev from "+tabModel+" where def_model=1 " + (tabModel=="dch_modely_zal"?" and datum=@datum":""), ref parModel);
            // The codes are pasted into the SQL text inside in(...). A missing parameter becomes
            // -1 so the list is never empty and the statement stays valid.
            string kody = Parametry.ParametrCti("ProduktivitaKody");
            if (string.IsNullOrEmpty(kody))
            {
                kody = "-1";
            }
            // Reader indexes 0–11 follow this column order. Index 10 is the sum of doba for codes
            // in kody between @od and @do, and index 11 is the sum of fond in the same range. An
            // employment qualifies when it started by @do and ended on or after @od, or has no end
            // date.
            string sqlcom = "select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, E.nazev, A.id_agentury, A.id_podniku, " +
                "(select sum(doba) from v_dch_cisty_vykaz V " + DbPlatforma.NoLockUse + " where V.os_cislo=B.os_cislo and V.cislo_pom=B.cislo_pom and V.datum between @od and @do " +
                " and V.kod in(" + kody + ") ),  " +
                " (select sum(fond) from dch_den_suma D " + DbPlatforma.NoLockUse + " where D.os_cislo=B.os_cislo and D.cislo_pom=B.cislo_pom and D.datum between @od and @do ) " +
				" from pracovnici A " + DbPlatforma.NoLockUse + " inner join "+tabPomSpec+" B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) " + 
				" left outer join " + tabModel + " E " + DbPlatforma.NoLockUse + " on (B.model_pd=E.id) "+
				fil + 
				" where B.datum_nastupu<=@do " + 
				" and (B.datum_ukonc>=@od or B.datum_ukonc is null) ";
            // Snapshot rows in pom_zal exist per date, so only the snapshot dated @datum is
            // joined. Without this an employment would appear once per snapshot.
            if (tabPomSpec == "pom_zal")
            {
                sqlcom += " and B.datum=@datum ";
            }
            // In this report the non-"prac_str" filter tests A.kmen_str from pracovnici, while the
            // other two reports test B.kmen_str.
            if (!string.IsNullOrEmpty(args.OAS1))
            {
                // SeznamParametru adds its @strN parameters into par, so it must run before
                // ExecuteReader receives the same par.
                string strSeznam = SeznamParametru(args.OAS1, par);
                if (args.OAS2 == "prac_str")
                    sqlcom += " and B.prac_str in(" + strSeznam + ")";
                else
                    sqlcom += " and A.kmen_str in(" + strSeznam + ")";
            }

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlcom, par))
            {
                while (reader.Read())
                {
                    // The casts assume os_cislo and cislo_pom are never null in the result.
                    decimal osCislo = (decimal)GetNullOrData.GetDecimal(reader, 0);
                    short cisloPom = (short)GetNullOrData.GetInt16(reader, 1);
                    // Rows.Add() with no arguments appends an empty row at once. The fields are
                    // then set on that row in place.
                    DataRow row = Table.Rows.Add();
                    row["os_cislo"] = osCislo;
                    row["cislo_pom"] = cisloPom;
                    row["prijmeni"] = GetNullOrData.GetString(reader, 2).Trim();
                    row["jmeno"] = GetNullOrData.GetString(reader, 3).Trim();
                    row["kmen_str"] = GetNullOrData.GetString(reader, 4).Trim();
                    row["prac_str"] = GetNullOrData.GetString(reader, 5).Trim();
                    row["druh_pom"] = GetNullOrData.GetString(reader, 6).Trim();

                    string model = GetNullOrData.GetString(reader, 7).Trim();
                    if (string.IsNullOrEmpty(model))
                    {
                        model = mdl;
                    }
                    // A null agency id leaves the agentura column unset for this row.
                    int? idAgentury = GetNullOrData.GetInt32(reader, 8);
                    if (idAgentury != null)
                    {
                        string agentura = string.Empty;
                        int idx = agentury.FindIndex(aa => aa.Key == idAgentury.Value);
                        if (idx > -1)
                        {
                            agentura = agentury[idx].Value;
                        }
                        else
                        {
                            ParametryPrikazu par1 = new ParametryPrikazu { new VelmeZo("id", System.Data.DbType.Int32, idAgentury) };
                            // The result is cached whatever it holds, so an id with no matching
                            // 'pa' row is not queried again in this call.
                            agentura = SqlPrikaz.ExecuteScalar<string>("select nazev from osoby O, osoby_typ T " +
                                " where O.id_osoby = T.id_osoby " +
                                " and T.typ = 'pa' and T.id_osoby = @id", ref par1).SafeTrim();
                            KeyValuePair<int, string> kv = new KeyValuePair<int, string>(idAgentury.Value, agentura);
                            agentury.Add(kv);
                        }
                        row["agentura"] = agentura;
                    }
                    row["dch_model"] = model;
                    // A null sum, such as from no matching records, is read as 0.
                    int odpracovano = GetNullOrData.GetInt32(reader, 10, 0);
                    row["odpracovano"] = odpracovano;
                    int fond = GetNullOrData.GetInt32(reader, 11, 0);
                    row["fond"] = fond;
                    // The ratio is rounded to two decimals before multiplying by 100, so it is a
                    // whole percentage. Example: 451 worked over a fund of 600 gives 0.7516,
                    // rounded to 0.75, stored as 75. A fund of 0 or less leaves 0 and avoids
                    // dividing by zero.
                    decimal pomer = 0;
                    if (fond > 0)
                        pomer = Math.Round(((decimal)odpracovano / (decimal)fond), 2) * 100;
                    row["pomer"] = pomer;
                    // Index 9 is the company id, read as 0 when null. An id not in _aPodniky gives
                    // an empty name.
                    row["podnik"] = _aPodniky.FirstOrDefault(aa => aa.Id == GetNullOrData.GetInt32(reader, 9, 0))?.Nazev ?? string.Empty;
                }
            }
            // The filled table is replaced by the result of RadkovePrava(false) before return.
            // Unlike the two reports below, this one does not check Globals.RadkovePrava per row
            // while reading.
            Table = Table.RadkovePrava(false);
            return Table;
        }

        private static string SeznamParametru(string seznam, ParametryPrikazu par)
        {
            List<string> nazvy = new List<string>();
            foreach (string polozka in seznam.Split(','))
            {
                string nazev = "str" + nazvy.Count;
                par.Add(new VelmeZo(nazev, System.Data.DbType.String, polozka.Trim().Trim('\'')));
                nazvy.Add("@" + nazev);
            }
            return string.Join(", ", nazvy);
        }
    }

    /// <summary>
    /// zalisting zdroju v modelu
    /// </summary>
    public class DefSestavy_dch012 : SestavaParent
    {
        /// <summary>
        /// Unlike the first report, podnik here holds the company id as Int32, not the company
        /// name.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce seznam = new SestavaSloupce();
            SestavaSloupec slp = new SestavaSloupec();
            seznam.Add(new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(Decimal) });
            seznam.Add(new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(Int16) });
            seznam.Add(new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "jmeno", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "prac_str", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "kmen_str", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "druh_pom", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "podnik", Typ = typeof(Int32) });
            seznam.Add(new SestavaSloupec { Nazev = "agentura", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "datum", Typ = typeof(DateTime) });
            seznam.Add(new SestavaSloupec { Nazev = "cas", Typ = typeof(string) });
            seznam.Add(new SestavaSloupec { Nazev = "prizn", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "chyba", Typ = typeof(String) });
            return seznam;
        }

        public DataTable Retrieve(DateTime obdobi, string str, string prizn)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.OAS1 = str;
            args.OAS2 = prizn;
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The sort is set on DefaultView, so it orders what consumers of the view see. The
            // order of rows in Table itself is not changed.
            Table.DefaultView.Sort = "os_cislo, cislo_pom, datum, chyba";
            var par = new ParametryPrikazu {
                new VelmeZoDatum("od", args.DatumOd),
                new VelmeZoDatum("do", args.DatumOd.PosledniDen()),
                new VelmeZoDatum("datum", args.DatumOd)};
            string tabPomSpec = "prac_pom";
            if (args.DatumOd < Globals.AktObdobi)
            {
                tabPomSpec = "pom_zal";
            }
            List<KeyValuePair<int, string>> agentury = new List<KeyValuePair<int, string>>();
            // Joins each qualifying employment to its dch_chyby records dated within the month.
            // The reader returns one record per error, with the time at index 9, the text at 10
            // and the number at 12.
            string sqlcom = "select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, D.datum, D.cas, D.text_chyby, A.id_podniku, D.cislo_chyby " +
                " from pracovnici A " + DbPlatforma.NoLockUse + " inner join " + tabPomSpec + " B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) " +
				" inner join dch_chyby D " + DbPlatforma.NoLockUse + " on (B.os_cislo = D.os_cislo and B.cislo_pom=D.cislo_pom ) " +
				"  where B.datum_nastupu<=@do " +
                " and (B.datum_ukonc>=@od or B.datum_ukonc is null) " +
                " and D.datum between @od and @do ";
            if (tabPomSpec == "pom_zal")
            {
                sqlcom += " and B.datum=@datum ";
            }
            if (!string.IsNullOrEmpty(args.OAS1))
            {
                string strSeznam = SeznamParametru(args.OAS1, par);
                if (args.OAS2 == "prac_str")
                    sqlcom += " and B.prac_str in(" + strSeznam + ")";
                else
                    sqlcom += " and B.kmen_str in(" + strSeznam + ")";
            }
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlcom, par))
            {
                while (reader.Read())
                {
                    decimal osCislo = (decimal)GetNullOrData.GetDecimal(reader, 0);
                    short cisloPom = (short)GetNullOrData.GetInt16(reader, 1);
                    // Employments for which Globals.RadkovePrava.OsCislo returns false are skipped
                    // before any row is built.
                    if (Globals.RadkovePrava.OsCislo(osCislo))
                    {
                        DateTime datum = (DateTime)GetNullOrData.GetDateTime(reader, 8);
                        string chyba = GetNullOrData.GetString(reader, 10, "", true);
                        int cisloChyby = (int)GetNullOrData.GetInt32(reader, 12);
                        // Keeps a single row per employment, day and error text. A later record
                        // with the same four values is dropped, even if its time or number
                        // differs. The date is written as a #yyyy-MM-dd# literal for
                        // DataTable.Select.
                        DataRow[] radky = Table.Select($"os_cislo={ osCislo } and cislo_pom={ cisloPom } and datum=#{ datum.ToString("yyyy-MM-dd") }# and chyba='{chyba}'");
                        if (radky.Length == 0)
                        {
                            DataRow row = Table.Rows.Add();
                            row["os_cislo"] = osCislo;
                            row["cislo_pom"] = cisloPom;
                            row["prijmeni"] = GetNullOrData.GetString(reader, 2).Trim();
                            row["jmeno"] = GetNullOrData.GetString(reader, 3).Trim();
                            row["kmen_str"] = GetNullOrData.GetString(reader, 4).Trim();
                            row["prac_str"] = GetNullOrData.GetString(reader, 5).Trim();
                            row["druh_pom"] = GetNullOrData.GetString(reader, 6).Trim();
                            row["datum"] = datum;
                            // When the helper returns default(DateTime), cas stays null. Otherwise
                            // the time is turned into minutes of the day, for example 07:30
                            // becomes 450, and formatted by Cas_na_min.GetCas.
                            DateTime cas15 = GetNullOrData.GetDateTimeFromString15(reader, 9);
                            if (cas15 != default(DateTime))
                            {
                                row["cas"] = Cas_na_min.GetCas(cas15.Hour * 60 + cas15.Minute);
                            }
                            row["chyba"] = chyba;
                            // Error numbers below 10000 are marked "ch" and all others "v".
                            row["prizn"] = cisloChyby < 10000 ? "ch" :"v";
                            row["podnik"] = GetNullOrData.GetInt32(reader, 11, 0);
                            int? idAgentury = GetNullOrData.GetInt32(reader, 7);
                            if (idAgentury != null)
                            {
                                string agentura = string.Empty;
                                int idx = agentury.FindIndex(aa => aa.Key == idAgentury.Value);
                                if (idx > -1)
                                {
                                    agentura = agentury[idx].Value;
                                }
                                else
                                {
                                    ParametryPrikazu par1 = new ParametryPrikazu { new VelmeZo("id", System.Data.DbType.Int32, idAgentury) };
                                    agentura = SqlPrikaz.ExecuteScalar<string>("select nazev from osoby O, osoby_typ T " +
                                        " where O.id_osoby = T.id_osoby " +
                                        " and T.typ = 'pa' and T.id_osoby = @id", ref par1).SafeTrim();
                                    KeyValuePair<int, string> kv = new KeyValuePair<int, string>(idAgentury.Value, agentura);
                                    agentury.Add(kv);
                                }
                                row["agentura"] = agentura;
                            }
                        }
                    }
                }
            }
            return Table;
        }

        private static string SeznamParametru(string seznam, ParametryPrikazu par)
        {
            List<string> nazvy = new List<string>();
            foreach (string polozka in seznam.Split(','))
            {
                string nazev = "str" + nazvy.Count;
                par.Add(new VelmeZo(nazev, System.Data.DbType.String, polozka.Trim().Trim('\'')));
                nazvy.Add("@" + nazev);
            }
            return string.Join(", ", nazvy);
        }

    }

    /// <summary>
    /// zalistingu casu k pracovnikum
    /// </summary>
    public class DefSestavy_dch013 : SestavaParent
    {
        /// <summary>
        /// Declares the output columns. cas, cas_zmeny and cas_zpracovani are DateTime values,
        /// while kod holds a text label.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce seznam = new SestavaSloupce();
            SestavaSloupec slp = new SestavaSloupec();
            seznam.Add(new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(Decimal) });
            seznam.Add(new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(Int16) });
            seznam.Add(new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "jmeno", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "prac_str", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "kmen_str", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "druh_pom", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "agentura", Typ = typeof(String) });
            seznam.Add(new SestavaSloupec { Nazev = "datum", Typ = typeof(DateTime) });
            seznam.Add(new SestavaSloupec { Nazev = "kod", Typ = typeof(string) });
            seznam.Add(new SestavaSloupec { Nazev = "cas", Typ = typeof(DateTime) });
            seznam.Add(new SestavaSloupec { Nazev = "cas_zmeny", Typ = typeof(DateTime) });
            seznam.Add(new SestavaSloupec { Nazev = "uzivatel", Typ = typeof(string) });
            seznam.Add(new SestavaSloupec { Nazev = "cas_zpracovani", Typ = typeof(DateTime) });
            return seznam;
        }

        public DataTable Retrieve(DateTime obdobi, string str, string prizn)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.OAS1 = str;
            args.OAS2 = prizn;
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // As in the error report, the month runs from obdobi to its PosledniDen, and @datum is
            // obdobi itself. Here @datum also selects the dch_zpracovani period.
            var par = new ParametryPrikazu {
                new VelmeZoDatum("od", args.DatumOd),
                new VelmeZoDatum("do", args.DatumOd.PosledniDen()),
                new VelmeZoDatum("datum", args.DatumOd)};
            string tabPomSpec = "prac_pom";
            if (args.DatumOd < Globals.AktObdobi)
            {
                tabPomSpec = "pom_zal";
            }
            List<KeyValuePair<int, string>> agentury = new List<KeyValuePair<int, string>>();
            // The first part lists time records that are not deleted (status null or not 'D') and
            // were changed after the employment's processing time for the period. dch_kody
            // supplies a short name for each code.
            string sqlcom = "select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, " +
                " D.cas, D.kod, D.cas_zmeny, D.uzivatel, Z.zpr_datum_cas, K.zkratka " +
				" from pracovnici A " + DbPlatforma.NoLockUse + " inner join " + tabPomSpec + " B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) " +
				" inner join v_dch_casy D " + DbPlatforma.NoLockUse + " on (B.os_cislo = D.os_cislo and B.cislo_pom=D.cislo_pom and (D.status is null or D.status<>'D')) " +
				" inner join dch_zpracovani Z " + DbPlatforma.NoLockUse + " on(B.os_cislo = Z.os_cislo and B.cislo_pom= Z.cislo_pom ) " +
				" inner join dch_kody K " + DbPlatforma.NoLockUse + " on(D.kod = K.vyr_kod ) " +
				" where B.datum_nastupu<=@do " +
                " and (B.datum_ukonc>=@od or B.datum_ukonc is null) " +
                " and D.cas_zmeny>Z.zpr_datum_cas " +
                " and Z.zpr_datum_cas is not null " +
                " and Z.obdobi=@datum ";
            if (tabPomSpec == "pom_zal")
            {
                sqlcom += " and B.datum=@datum ";
            }
            // The placeholder list is kept so the second half of the union reuses the same @strN
            // parameters. Calling SeznamParametru again would add duplicate parameter names to
            // par.
            string strSeznam = string.Empty;
            if (!string.IsNullOrEmpty(args.OAS1))
            {
                strSeznam = SeznamParametru(args.OAS1, par);
                if (args.OAS2 == "prac_str")
                    sqlcom += " and B.prac_str in(" + strSeznam + ")";
                else
                    sqlcom += " and B.kmen_str in(" + strSeznam + ")";
            }

            // The second part must match the first in column count and order. cas and kod are
            // null, the overtime-split time and user take indexes 10 and 11, and a fixed label
            // fills index 13. It returns periods whose overtime split happened after processing.
            // UNION also removes rows that are fully identical.
            sqlcom += " union select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury,  " +
                " null, null, Z.rpr_datum_cas, Z.rpr_uzivatel, Z.zpr_datum_cas, 'rozdělení přesčasů' " +
				" from pracovnici A " + DbPlatforma.NoLockUse + " inner join " + tabPomSpec + " B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) " +
				" inner join dch_zpracovani Z " + DbPlatforma.NoLockUse + " on (B.os_cislo = Z.os_cislo and B.cislo_pom= Z.cislo_pom ) " +
				" where B.datum_nastupu<=@do " + 
                " and (B.datum_ukonc>=@od or B.datum_ukonc is null) " +
                " and Z.zpr_datum_cas < Z.rpr_datum_cas " +
                " and Z.obdobi=@datum ";
            if (tabPomSpec == "pom_zal")
            {
                sqlcom += " and B.datum=@datum ";
            }
            if (!string.IsNullOrEmpty(args.OAS1))
                if (args.OAS2 == "prac_str")
                    sqlcom += " and B.prac_str in(" + strSeznam + ")";
                else
                    sqlcom += " and B.kmen_str in(" + strSeznam + ")";

            // Orders the combined result by its first column, os_cislo.
            sqlcom += " order by 1 ";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlcom, par))
            {
                while (reader.Read())
                {
                    decimal osCislo = (decimal)GetNullOrData.GetDecimal(reader, 0);
                    short cisloPom = (short)GetNullOrData.GetInt16(reader, 1);
                    if (Globals.RadkovePrava.OsCislo(osCislo))
                    {
                        DataRow row = Table.Rows.Add();
                        row["os_cislo"] = osCislo;
                        row["cislo_pom"] = cisloPom;
                        row["prijmeni"] = GetNullOrData.GetString(reader, 2).Trim();
                        row["jmeno"] = GetNullOrData.GetString(reader, 3).Trim();
                        row["kmen_str"] = GetNullOrData.GetString(reader, 4).Trim();
                        row["prac_str"] = GetNullOrData.GetString(reader, 5).Trim();
                        row["druh_pom"] = GetNullOrData.GetString(reader, 6).Trim();
                        // Index 8 is null for rows from the second half of the union. When the
                        // helper returns default(DateTime), cas stays null.
                        DateTime cas15 = GetNullOrData.GetDateTimeFromString15(reader, 8);
                        if (cas15 != default(DateTime))
                        {
                            row["cas"] = cas15;
                        }
                        // The displayed code comes from index 13, which holds the short name or
                        // the fixed label, not the raw D.kod at index 9.
                        row["kod"] = GetNullOrData.GetString(reader, 13).Trim();
                        // Unlike cas, these two times are stored even when the helper returns its
                        // default value.
                        row["cas_zmeny"] = GetNullOrData.GetDateTimeFromString15(reader, 10);
                        row["uzivatel"] = GetNullOrData.GetString(reader, 11).Trim();
                        row["cas_zpracovani"] = GetNullOrData.GetDateTimeFromString15(reader, 12);

                        int? idAgentury = GetNullOrData.GetInt32(reader, 7);
                        if (idAgentury != null)
                        {
                            string agentura = string.Empty;
                            int idx = agentury.FindIndex(aa => aa.Key == idAgentury.Value);
                            if (idx > -1)
                            {
                                agentura = agentury[idx].Value;
                            }
                            else
                            {
                                ParametryPrikazu par1 = new ParametryPrikazu { new VelmeZo("id", System.Data.DbType.Int32, idAgentury) };
                                agentura = SqlPrikaz.ExecuteScalar<string>("select nazev from osoby O, osoby_typ T " +
                                    " where O.id_osoby = T.id_osoby " +
                                    " and T.typ = 'pa' and T.id_osoby = @id", ref par1).SafeTrim();
                                KeyValuePair<int, string> kv = new KeyValuePair<int, string>(idAgentury.Value, agentura);
                                agentury.Add(kv);
                            }
                            row["agentura"] = agentura;
                        }
                    }
                }
            }
            return Table;
        }

        /// <summary>
        /// Same as the helper in the first report. It appends parameters str0, str1 and so on to
        /// par and returns their placeholders separated by commas, so par must not already hold
        /// parameters with those names.
        /// </summary>
        private static string SeznamParametru(string seznam, ParametryPrikazu par)
        {
            List<string> nazvy = new List<string>();
            foreach (string polozka in seznam.Split(','))
            {
                string nazev = "str" + nazvy.Count;
                par.Add(new VelmeZo(nazev, System.Data.DbType.String, polozka.Trim().Trim('\'')));
                nazvy.Add("@" + nazev);
            }
            return string.Join(", ", nazvy);
        }


    }
}
