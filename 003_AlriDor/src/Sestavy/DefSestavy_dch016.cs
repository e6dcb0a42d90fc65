/*
 * Builds an attendance detail report for a date range, with one row per employee, contract, day,
 * code and recorded change. Each row carries the summed duration and the latest change time and
 * user of the matching time entries. DataBind binds the shared query parameters and picks current
 * or archive tables by comparing the end date with Globals.AktObdobi. It then gets the SQL text
 * from _sqlPrikaz, which picks the SQL Server variant or the generic one from the platform string.
 * Reader columns are copied into Table by position, so both SELECT lists must keep the same column
 * order.
 */
namespace AlriDor.Sestavy
{
    using AlriDor.Ciselniky;
    using AlriDor.Dochazka.D4;
    using AlriDor.Extensions;
    using AlriDor.Funkce;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    
    public class DefSestavy_dch016 : SestavaParent
    {
		public DataTable Retrieve(DateTime datOd, DateTime datDo, string str, string prizn)
		{
			RetrieveArgs args = new RetrieveArgs();
			args.DatumOd = datOd;
			args.DatumDo = datDo;
			args.OAS1 = str;
			args.OAS2 = prizn;
			return this.Retrieve(args);
		}
		protected override DataTable DataBind(RetrieveArgs args)
		{
			List<Tuple<int,int,string>> seznam3 = new List<Tuple<int,int,string>>();
			List<Tuple<string, int, string>> fond_int = new List<Tuple<string, int, string>>();

			List<Obecne.PodnikInfo2> podniky = Obecne.ViceIco.PlatnePodnikyInfo2();

			// od and do bound the days of the report rows, and datum (PrvniDen of the end date)
			// selects the archive snapshot. cas_od and cas_do are the same bounds as strings for
			// comparing the text cas column, the upper one moved to PosledniMinuta so entries late
			// on the last day still fall inside.
			Data.ParametryPrikazu pars = new Data.ParametryPrikazu
			{
				new Data.VelmeZoDatum("od", args.DatumOd),
				new Data.VelmeZoDatum("do", args.DatumDo),
				new Data.VelmeZoDatum("datum", args.DatumDo.PrvniDen()),
				new Data.VelmeZo("cas_od", DbType.String, args.DatumOd.DateTimeToString17()),
				new Data.VelmeZo("cas_do", DbType.String, args.DatumDo.PosledniMinuta().DateTimeToString17())
			};
			// Only added when a list is given; apostrophes are stripped and the text is split at
			// commas into the array bound as @str.
			if (!String.IsNullOrEmpty(args.OAS1))
				pars.Add(new Data.VelmeZoString("str", args.OAS1.ReplaceAll("'", "").Split(',')));

			string tab_pracov = "prac_pom";
			string tab_pp = "pracovnici";
			// An end date before the current period switches both table names to their archive
			// counterparts.
			if (args.DatumDo < Globals.AktObdobi)
			{
				tab_pracov = "pom_zal";
				tab_pp = "prac_zal";
			}

			CisPracAgentur agentury = new CisPracAgentur();

			// The first argument becomes alias A and the second alias B in both builders, so A
			// gets pracovnici or prac_zal and B gets prac_pom or pom_zal.
			using (IDataReader rdr = Data.SqlPrikaz.ExecuteReader(_sqlPrikaz(tab_pp, tab_pracov, args.OAS2, args.OAS1, args.DatumOd, args.DatumDo), pars))
			{
				while (rdr.Read())
				{
					// Positions follow the SELECT list; index 9 (kod) and 10 (the literal null)
					// are not read, and index 11 holds SUM(V.doba).
					decimal os_cislo = (decimal)Data.GetNullOrData.GetDecimal(rdr, 0);
					DataRow radek = this.Table.Rows.Add();

					radek["os_cislo"] = os_cislo;
					radek["cislo_pom"] = Data.GetNullOrData.GetInt16(rdr, 1);
					radek["prijmeni"] = Data.GetNullOrData.GetString(rdr, 2, "").Trim();
					radek["jmeno"] = Data.GetNullOrData.GetString(rdr, 3, "").Trim();
					radek["kmen_str"] = Data.GetNullOrData.GetString(rdr, 4, "").Trim();
					radek["prac_str"] = Data.GetNullOrData.GetString(rdr, 5, "").Trim();
					radek["druh_pom"] = Data.GetNullOrData.GetString(rdr, 6, "").Trim();
					radek["datum"] = Data.GetNullOrData.GetDbDateTime(rdr, 8);


					// Rows without an agency leave the column DBNull; a name that Nazev returns as
					// null becomes an empty string.
					int? agentura = Data.GetNullOrData.GetInt32(rdr, 7);
					if (agentura != null)
						radek["agentura"] = agentury.Nazev(agentura.Value, 2) ?? string.Empty;

					// A null company id reads as 0; when that id or any unmatched id is not in the
					// valid company list, the name is empty.
					int id_podniku = Data.GetNullOrData.GetInt32(rdr, 13, 0);
					int? prac_kateg = Data.GetNullOrData.GetInt32(rdr, 14);
					radek["podnik"] = podniky?.FirstOrDefault(aa => aa.Id == id_podniku)?.Nazev ?? string.Empty;
					if (prac_kateg != null)
						radek["prac_kateg"] = prac_kateg;

					radek["uzivatel"] = Data.GetNullOrData.GetString(rdr, 15, string.Empty).Trim();


					radek["kod_nazev"] = Data.GetNullOrData.GetString(rdr, 16);
					radek["doba"] = Data.GetNullOrData.GetInt32(rdr, 11, 0);
					// A null change time falls back to default(DateTime) instead of DBNull.
					radek["cas_zmeny"] = Data.GetNullOrData.GetDateTimeFromString15(rdr, 12, new DateTime());
				}

			}

			// The filled table is replaced by what the RadkovePrava extension returns, and that
			// result is what the caller receives.
			this.Table = this.Table.RadkovePrava(false);

			return this.Table;
		}

		private string _sqlPrikazMSSQL(string tab_pracov, string tab_pp, string par, string stred, DateTime ad_od, DateTime ad_do)
		{
			// Both sources are resolved from the date range by FunkceD4, so the query names
			// whichever table or view fits that range.
			string cisty_vykaz = FunkceD4.DchCistyVykazTableOrView(ad_od, ad_do);
			string tab_casy = FunkceD4.DchCasyTableOrView(ad_od, ad_do);

			// Column order here is the contract with the reader loop in DataBind; moving a column
			// shifts every index read there.
			string sql = "SELECT A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, V.datum, V.kod, null, SUM(V.doba), C.cas_zmeny, A.id_podniku, B.prac_kateg, C.uzivatel, K.nazev" +
						 $" FROM {tab_pracov} A {Data.DbPlatforma.NoLockUse} INNER JOIN {tab_pp} B {Data.DbPlatforma.NoLockUse} ON A.os_cislo = B.os_cislo ";
			// Only for the archive contract table: B is limited to the snapshot of @datum.
			if (tab_pp == "pom_zal")
			{
				sql += "AND B.datum = @datum ";
			}
			// V keeps positive codes inside the day range. Subquery C groups non-deleted 'r' time
			// entries by employee, contract, code, calendar day (first ten characters of cas cast
			// to DATE) and user, keeping the latest cas_zmeny. It matches V on the same day and
			// either the same code or the KodOdchod code, so one V row can meet several C rows and
			// yield several output rows.
			sql += $"INNER JOIN {cisty_vykaz} V {Data.DbPlatforma.NoLockUse} ON B.os_cislo = V.os_cislo AND B.cislo_pom = V.cislo_pom " +
						 $"AND V.datum BETWEEN @od AND @do " +
						 $"AND V.kod > 0 AND V.kod IS NOT NULL " +
						 $"AND (V.c_pole1 <> 'gho' OR V.c_pole1 IS NULL) AND ((V.c_pole2 <> 'Cominfo' AND V.c_pole2 <> 'Anet') OR V.c_pole1 IS NULL) " +
						 $"INNER JOIN dch_kody K {Data.DbPlatforma.NoLockUse} ON V.kod = K.vyr_kod " +
						 $"INNER JOIN (" +
						 $"     SELECT X.os_cislo, X.cislo_pom, X.kod, CAST(SUBSTRING(X.cas, 1, 10) AS DATE) AS dat, " +
						 $"     MAX(X.cas_zmeny) AS cas_zmeny, X.uzivatel " +
						 $"     FROM {tab_casy} X {Data.DbPlatforma.NoLockUse}" +
						 $"     WHERE X.cas BETWEEN @cas_od AND @cas_do " +
						 $"     AND (X.status IS NULL OR X.status <> 'D') " +
						 $"     AND X.operace = 'r' " +
						 $"     AND (X.c_pole1 <> 'gho' OR X.c_pole1 IS NULL) " +
						 $"     AND ((X.c_pole2 <> 'Cominfo' AND X.c_pole2 <> 'Anet') OR X.c_pole1 IS NULL) " +
						 $"     GROUP BY X.os_cislo, X.cislo_pom, X.kod, CAST(SUBSTRING(X.cas, 1, 10) AS DATE), X.uzivatel " +
						 $") C ON C.os_cislo = V.os_cislo AND C.cislo_pom = V.cislo_pom AND C.dat = CAST(V.datum AS DATE) AND (V.kod = C.kod or C.kod={Globals.DchKody.KodOdchod}) ";
			// The archive filter puts A on the same snapshot; otherwise WHERE 1 = 1 lets every
			// later filter start with AND.
			if (tab_pp == "pom_zal")
			{
				sql += "WHERE A.datum = @datum ";
			}
			else
			{
				sql += "WHERE 1 = 1 ";
			}
			// A non-empty par other than "prac_str" filters on A.kmen_str.
			if (!String.IsNullOrEmpty(par))
			{
				if (par == "prac_str")
				{
					sql += "AND B.prac_str IN(@str) ";
				}
				else
				{
					sql += "AND A.kmen_str IN(@str) ";

				}
			}

			// Because C.cas_zmeny and C.uzivatel are grouping keys, SUM(V.doba) is summed
			// separately for each distinct change time and user.
			sql += "GROUP BY A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, V.kod, V.datum, C.cas_zmeny, A.id_podniku, B.prac_kateg, C.uzivatel, K.nazev";

			return sql;
		}

		private string _sqlPrikaz(string tab_pracov, string tab_pp, string par, string stred, DateTime ad_od, DateTime ad_do)
		{
			// The platform name is compared after ToUpper, so its case does not matter; every
			// other platform gets the generic text.
			if (Globals.DbPlatformaString.ToUpper() == "SQLCLIENT")
				return _sqlPrikazMSSQL(tab_pracov, tab_pp, par, stred, ad_od, ad_do);

			return _sqlPrikazOtherThenMSSL(tab_pracov, tab_pp, par, stred, ad_od, ad_do);


		}


		/// <summary>
		/// Same columns and V and C filters as the SQL Server variant, but the joins between A, B,
		/// K and V are written as WHERE conditions and the C day key is the SUBSTRING text compared
		/// with the DATE cast of V.datum.
		/// </summary>
		private string _sqlPrikazOtherThenMSSL(string tab_pracov, string tab_pp, string par, string stred, DateTime ad_od, DateTime ad_do)
		{
			string cisty_vykaz = FunkceD4.DchCistyVykazTableOrView(ad_od, ad_do);
			string tab_casy = FunkceD4.DchCasyTableOrView(ad_od, ad_do);

			string sql = $"SELECT A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, " +
						 $" V.datum, V.kod, null, SUM(V.doba), C.cas_zmeny AS cas_zmeny, A.id_podniku, B.prac_kateg, C.uzivatel, K.nazev " +
						 $" FROM {tab_pracov} A, {tab_pp} B, dch_kody K, {cisty_vykaz}  V " +
						 $" inner JOIN(" +
						 $"  SELECT X.os_cislo, X.cislo_pom, X.kod, SUBSTRING(X.cas, 1, 10) as dat, max(X.cas_zmeny) as cas_zmeny, X.uzivatel" +
						 $"  FROM {tab_casy} X WHERE X.cas BETWEEN @cas_od and @cas_do " +
						 $" and (X.status is null or X.status<>'D') and X.operace='r' " +
						 $" and (X.c_pole1<>'gho' or X.c_pole1 is null) and ((X.c_pole2<>'Cominfo' and X.c_pole2<>'Anet') or X.c_pole1 is null) GROUP BY " +
						 $"   X.os_cislo, X.cislo_pom, X.kod, SUBSTRING(X.cas, 1, 10), X.uzivatel " +
						 $") C ON C.os_cislo = V.os_cislo and C.cislo_pom = V.cislo_pom and C.dat = CAST(V.datum AS DATE) and (V.kod = C.kod or C.kod={Globals.DchKody.KodOdchod}) " +
						 $" where A.os_cislo = B.os_cislo " +
						 $" and B.os_cislo = V.os_cislo " +
						 $" and B.cislo_pom = V.cislo_pom " +
						 $" and (V.kod=K.vyr_kod ) " +
						 $" and V.datum between @od and @do and V.kod is not null " +
						 $" and (V.c_pole1<>'gho' or V.c_pole1 is null) and ((V.c_pole2<>'Cominfo' and V.c_pole2<>'Anet') or V.c_pole1 is null) and V.kod>0 ";
			// Archive snapshot filter on both contract and employee tables, added after the fixed
			// join conditions.
			if (tab_pp == "pom_zal")
			{
				sql += " and B.datum=@datum " +
						 " and A.datum=@datum ";
			}
			if (!String.IsNullOrEmpty(par))
			{
				if (par == "prac_str")
				{
					sql += " and B.prac_str in(@str)";
				}
				else
				{
					sql += " and A.kmen_str in(@str)";

				}
			}

			// Groups by the output aliases cas_zmeny and uzivatel rather than the C-qualified
			// columns.
			sql += " group by A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, V.kod, V.datum, cas_zmeny, A.id_podniku, B.prac_kateg, uzivatel, K.nazev ";

			return sql;

		}


		/// <summary>
		/// Declares the column names and types that DataBind writes into Table.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public override SestavaSloupce GetSloupce()
		{
			SestavaSloupce sloupce = new SestavaSloupce();
			SestavaSloupec sloupec = new SestavaSloupec();
			sloupce.Add(new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(decimal) });
			sloupce.Add(new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(Int16) });
			sloupce.Add(new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(string) });
			sloupce.Add(new SestavaSloupec { Nazev = "jmeno", Typ = typeof(string) });
			sloupce.Add(new SestavaSloupec { Nazev = "prac_str", Typ = typeof(string) });
			sloupec = new SestavaSloupec();
			sloupec.Nazev = "kmen_str";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec.Nazev = "druh_pom";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec.Nazev = "podnik";
			sloupec.Typ = typeof(string);
			sloupce.Add(sloupec);
			sloupec.Nazev = "prac_kateg";
			sloupec.Typ = typeof(int);
			sloupce.Add(sloupec);
			sloupce.Add(new SestavaSloupec { Nazev = "agentura", Typ = typeof(string) });
			sloupce.Add(new SestavaSloupec { Nazev = "datum", Typ = typeof(DateTime) });
			sloupce.Add(new SestavaSloupec { Nazev = "doba", Typ = typeof(int) });
			sloupce.Add(new SestavaSloupec { Nazev = "kod_nazev", Typ = typeof(string) });
			sloupce.Add(new SestavaSloupec { Nazev = "cas_zmeny", Typ = typeof(DateTime) });
			sloupce.Add(new SestavaSloupec { Nazev = "uzivatel", Typ = typeof(string) });
			return sloupce;
		}
    }
}
