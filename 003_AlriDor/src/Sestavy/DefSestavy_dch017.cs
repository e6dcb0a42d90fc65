/*
 * Builds a monthly shift grid with one row per employee and contract. For each day 1 to 31 the row
 * holds two slots for each of the three shifts r, o and n, filled with code abbreviations, plus
 * fond and saldo. DataBind reads the month's report records that are not in the
 * Globals.DchKody.KodyPrac and KodPrac codes, with the code abbreviation, the planned shift start
 * and the fond from dch_den_suma. Records are merged into one Table row per pair and passed one by
 * one to _doplnPrizn, which picks the shift column from the start hour and the slot from the
 * duration. Fond and saldo come from DefSestavy_dch015.NacistFondy, matched on the key built by
 * klic.
 */
namespace AlriDor.Sestavy
{
    using AlriDor.Ciselniky;
    using AlriDor.Data;
    using AlriDor.Dochazka;
    using AlriDor.Extensions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Text;

    public class DefSestavy_dch017 : SestavaParent
    {
		[DataObjectMethod(DataObjectMethodType.Select)]
		public override SestavaSloupce GetSloupce()
		{
			SestavaSloupce sloupce = new SestavaSloupce();
			SestavaSloupec sloupec = new SestavaSloupec();
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "os_cislo";
			sloupec.Typ = typeof(decimal);
			sloupce.Add(sloupec);
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "cislo_pom";
			sloupec.Typ = typeof(Int16);
			sloupce.Add(sloupec);
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "prijmeni";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "jmeno";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "prac_str";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "kmen_str";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec.Nazev = "druh_pom";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "agentura";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);

			// Day columns are named d{day}{shift}{slot}, e.g. day 5, shift r, slot 1 gives "d5r1";
			// 31 days × 2 slots × 3 shifts give 186 string columns.
			for (int den = 1; den <= 31; den++)
			{
				for (int i = 1; i <= 2; i++)
				{
					sloupec = new SestavaSloupec();
					sloupec.Nazev = string.Format("d{0}r{1}", den, i);
					sloupec.Typ = typeof(string);
					sloupce.Add(sloupec);
					sloupec = new SestavaSloupec();
					sloupec.Nazev = string.Format("d{0}o{1}", den, i);
					sloupec.Typ = typeof(string);
					sloupce.Add(sloupec);
                    sloupec = new SestavaSloupec();
                    sloupec.Nazev = string.Format("d{0}n{1}", den, i);
                    sloupec.Typ = typeof(string);
                    sloupce.Add(sloupec);
                }
            }

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "fond";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);
            sloupec = new SestavaSloupec();
            sloupec.Nazev = "saldo";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);
            return sloupce;
		}


		/// <summary>
		/// Only the period is set; DataBind derives the month bounds from DatumOd and never reads
		/// DatumDo.
		/// </summary>
		public DataTable Retrieve(DateTime obdobi, string str, string prizn)
		{
			RetrieveArgs args = new RetrieveArgs();
			args.DatumOd = obdobi;
			args.OAS1 = str;
			args.OAS2 = prizn;

			return this.Retrieve(args);
		}
		protected override DataTable DataBind(RetrieveArgs args)
		{
            Table.DefaultView.Sort = "os_cislo, cislo_pom";
            // Key for matching fond rows, e.g. os_cislo 1234 and cislo_pom 2 give "1234-2"; it
            // must produce the same text as the keys in the NacistFondy list.
            Func<decimal, Int16, string> klic = (a, b) => $"{a}-{b}";

            Table.DefaultView.Sort = "os_cislo, cislo_pom";


            // KodyPrac is a '|' separated list of integers, and Convert.ToInt32 throws on any
            // non-numeric part; together with KodPrac they form the @odprac_kody list excluded by
            // NOT IN.
            var kody = Globals.DchKody.KodyPrac.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => Convert.ToInt32(aa)).ToList();
            kody.Add(Globals.DchKody.KodPrac);
            var fondInc = DefSestavy_dch015.NacistFondy(args, klic);

            CisPracAgentur agentury = new CisPracAgentur();
            string tab_pracov = "prac_pom";
			string tab_pp = "pracovnici";
			// A period before the current one reads the archive tables.
			if (args.DatumOd < Globals.AktObdobi)
			{
				tab_pracov = "pom_zal";
				tab_pp = "prac_zal";
			}

            // do is PosledniDen of the period and datum its PrvniDen, which selects the archive
            // snapshot.
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu
            {
                new Data.VelmeZoDatum("od", args.DatumOd),
                new Data.VelmeZoDatum("do", args.DatumOd.PosledniDen()),
                new Data.VelmeZoDatum("datum", args.DatumOd.PrvniDen()),
                new Data.VelmeZoDatum("odprac_kody", kody)
            };

            // The outer joins keep contracts with no records in the month, which then yield a row
            // with null P and K columns. Contracts must start by @do and have no end or end on or
            // after @do. S is joined only where a planned start exists.
            string sql = $" select R.os_cislo, R.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, R.prac_str, R.druh_pom, P.datum, K.zkratka, S.pl_sm_od, sum(P.doba), R.id_agentury, S.fond " +
                  $"   from {tab_pp} A {Data.DbPlatforma.NoLockUse} inner join {tab_pracov} R {Data.DbPlatforma.NoLockUse} on A.os_cislo = R.os_cislo " +
                  $"  left outer join v_dch_cisty_vykaz P  {Data.DbPlatforma.NoLockUse} " +
                  $"  on (R.os_cislo = P.os_cislo and R.cislo_pom = P.cislo_pom and P.datum between @od and @do and P.kod NOT IN(@odprac_kody)) " +
                  $"  left outer join dch_kody K {Data.DbPlatforma.NoLockUse} on P.kod=K.vyr_kod " +
                  $"  left outer join dch_den_suma S {Data.DbPlatforma.NoLockUse} on R.os_cislo=S.os_cislo and R.cislo_pom=S.cislo_pom and S.datum=P.datum and " +
                  $" S.pl_sm_od is not null where R.datum_nastupu<=@do " +
                  $" and (R.datum_ukonc is null or R.datum_ukonc>=@do )";
            if (tab_pracov == "pom_zal")
            {
                sql += " and R.datum=@datum and A.datum=@datum";
            }
            if (!String.IsNullOrEmpty(args.OAS1))
            {
                pars.Add(new Data.VelmeZoString("str", args.OAS1.ReplaceAll("'", "").Split(',')));
                if (args.OAS2 == "prac_str")
                {
                    sql += " and R.prac_str in(@str)";
                }
                else
                {
                    sql += " and A.kmen_str in(@str)";
                }

            }
            // Dch_vse_podminka receives a doch_karta condition aimed at R when PO_POMERECH is set
            // and at A otherwise; the text it returns is appended as is.
            sql += $"{DochazkaFunkce.Dch_vse_podminka(" and " + (ParametryDochazky.PO_POMERECH ? "R" : "A") + ".doch_karta='a'")}";

            sql += " group by R.os_cislo, R.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, R.prac_str, R.druh_pom, P.datum, K.zkratka, S.pl_sm_od, R.id_agentury, S.fond ";
            // Ordering by pair and date makes each pair's day records arrive together and in date
            // order.
            sql += " order by R.os_cislo, R.cislo_pom, P.datum";

			using (IDataReader rdr = Data.SqlPrikaz.ExecuteReader(sql, pars))
			{
				while (rdr.Read())
				{
					Int16 cislo_pom;
					decimal os_cislo = (decimal)Data.GetNullOrData.GetDecimal(rdr, 0);
					// Records of employees that fail the row-rights check are skipped entirely, so
					// they get no row.
					if (Globals.RadkovePrava.OsCislo(os_cislo))
					{
						cislo_pom = Data.GetNullOrData.GetInt16(rdr, 1, -1);
						string prijmeni = Data.GetNullOrData.GetString(rdr, 2, "").Trim();
						string jmeno = Data.GetNullOrData.GetString(rdr, 3, "").Trim();
						string kmen = Data.GetNullOrData.GetString(rdr, 4, "").Trim();
						string prac = Data.GetNullOrData.GetString(rdr, 5, "").Trim();
						string druh = Data.GetNullOrData.GetString(rdr, 6, "").Trim();
						DateTime den = Data.GetNullOrData.GetDateTime(rdr, 7, new DateTime());
						string zkr = Data.GetNullOrData.GetString(rdr, 8, "").Trim();
						TimeSpan zacatek = Data.GetNullOrData.GetDateTimeFromString15(rdr, 9).TimeOfDay;
						int vyk_doba = Data.GetNullOrData.GetInt32(rdr, 10, 0);
						int? agentura = Data.GetNullOrData.GetInt32(rdr, 11);
						int fond = Data.GetNullOrData.GetInt32(rdr, 12, 0);

						// The first record of a pair creates its row with the identity columns,
						// fond, saldo and agency; later records reuse that row.
						DataRow[] drs = this.Table.Select($"os_cislo={os_cislo} and cislo_pom={cislo_pom}");
						DataRow dr;
						if (drs.Length == 0)
						{
							dr = Table.Rows.Add();
							dr["os_cislo"] = os_cislo;
							dr["cislo_pom"] = cislo_pom;
							dr["prijmeni"] = prijmeni;
							dr["jmeno"] = jmeno;
							dr["kmen_str"] = kmen;
							dr["prac_str"] = prac;
							dr["druh_pom"] = druh;

                            var fondrow = fondInc.FirstOrDefault(aa => aa.Item1 == klic.Invoke(os_cislo, cislo_pom));
                            if (fondrow != null)
                            {
                                dr["fond"] = fondrow.Item2;
                                dr["saldo"] = fondrow.Item3;
                                // Each pair is looked up once, so the matched tuple is removed to
                                // shorten later searches.
                                fondInc.Remove(fondrow);
                            }

                            if (agentura != null)
								dr["agentura"] = agentury.Nazev(agentura.Value, 0);

						}
						else
						{
							dr = drs[0];
						}

						// Every record of the pair, including the one that created the row, is
						// merged into the day columns.
						_doplnPrizn(dr, den, zkr, zacatek, fond, vyk_doba);                        



					}
				}

			}

			return Table;
		}

		private void _doplnPrizn (DataRow r,  DateTime den, string zkratka, TimeSpan zac_sm, int den_fond, int vyk_doba)
		{
			// Records from the outer join with no code return here, so a contract without records
			// keeps all day columns empty.
			if (String.IsNullOrEmpty(zkratka))
				return;
			// Integer division runs before the conversion to float, e.g. a fond of 451 gives 225.
			float polovina_fondu = den_fond / 2;
			string smena;
			int smena_inicialu = zac_sm.Hours ;

            // Start hour 6–13 maps to r, 14–21 to o, and everything else to n, e.g. 05:30 → n,
            // 14:00 → o, 22:00 → n.
            if (smena_inicialu <14 && smena_inicialu >= 6)
                smena = "r";
			else if (smena_inicialu<22 && smena_inicialu >=14 )
				smena = "o";
			else
				smena = "n";
			int day = den.Day;
			string prizn_smeny1 = r[$"d{day}{smena}1"].SafeString();
			string prizn_smeny2 = r[$"d{day}{smena}2"].SafeString();

            // With a fond of 480 the half is 240: a duration of 300 writes the code into both
            // slots of that shift, while 120 goes into slot 1 if it is empty and otherwise
            // overwrites slot 2.
            if (vyk_doba > polovina_fondu)
            {
                r[$"d{day}{smena}1"] = zkratka;
                r[$"d{day}{smena}2"] = zkratka;
            }
            else if (String.IsNullOrEmpty(prizn_smeny1))
            {
                r[$"d{day}{smena}1"] = zkratka;
            }
            else
            {
                r[$"d{day}{smena}2"] = zkratka;
            }
		}

	}

}
