namespace AlriDor.Sestavy
{
	using System;
	using System.Text;
	using AlriDor.Data;
	using AlriDor.Ciselniky;
	using System.Linq;
	using System.Data;
	using AlriDor.Funkce;
	using AlriDor.Extensions;
	using AlriDor.Security;
	using System.ComponentModel;

	/// <summary>
	/// SS015A Stavy zaměstnanců dle kategorií
	/// </summary>
	[DataObject]
	public class DefSestavy_SS015A : SestavaParent
	{
		[DataObjectMethodAttribute(DataObjectMethodType.Select)]
		public System.Data.DataTable Retrieve(DateTime obdOd, DateTime obdDo, string co)
		{
			var a = new RetrieveArgs();
			a.DatumOd = obdOd;
			a.DatumDo = obdDo;
			a.DatumDo = a.DatumDo.PosledniDen();
			a.OAS0 = co;
			return this.Retrieve(a);
		}

		[DataObjectMethodAttribute(DataObjectMethodType.Select)]
		public System.Data.DataTable Retrieve(DateTime obdOd, DateTime obdDo, string str, string co)
		{
			var a = new RetrieveArgs();
			a.DatumOd = obdOd;
			a.DatumDo = obdDo;
			a.DatumDo = a.DatumDo.PosledniDen();
			a.OAS0 = co;
			if (co == "s")
				a.PracStr = str;
			else if (co == "d")
				a.Divize = Convert.ToInt32(str);
			else if (co == "k")
				a.SkupStred = Convert.ToInt32(str);
			if (string.IsNullOrEmpty(co) || string.IsNullOrEmpty(str))
				return Table;
			return this.Retrieve(a);
		}

		/// <summary>
		/// Načte data ze serveru na základě parametrů Args, data jsou uložena do Table
		/// </summary>
		protected override System.Data.DataTable DataBind(RetrieveArgs args)
		{
			var s = "";
			var str = "";
			var filter = "";
			int? divize = null;
			int? skupina = null;
			int? kategorie = 0;
			args.PracStr = InputChecker.Stredisko(args.PracStr, "args.pracstr");
			PrepoctenyStav p = new PrepoctenyStav();
            p.RadkovePrava = true;
			var rp = Globals.RadkovePrava;

			string prikaz = "";
			if (args.OAS0 == "s")
			{
				prikaz = "SELECT DISTINCT prac_pom.prac_str, 0, 0, p_kateg.cis_kat, p_kateg.naz_kat " +
						 "FROM p_kateg, prac_pom " +
						 "WHERE prac_pom.prac_kateg = p_kateg.cis_kat " +
						 "ORDER BY p_kateg.cis_kat";
			}
			else if (args.OAS0 == "k")
			{
				prikaz = "SELECT DISTINCT ' ', 0, stred.skup_str, p_kateg.cis_kat, p_kateg.naz_kat " +
						 "from p_kateg, prac_pom, stred " +
						 "WHERE prac_pom.prac_kateg = p_kateg.cis_kat " +
						 "AND stred.str = prac_pom.prac_str " +
						 "ORDER BY p_kateg.cis_kat";
			}
			else if (args.OAS0 == "d") 
			{
				prikaz = "SELECT DISTINCT ' ', stred.cis_divize, 0, p_kateg.cis_kat, p_kateg.naz_kat " +
						 "from p_kateg, prac_pom, stred " +
						 "WHERE prac_pom.prac_kateg = p_kateg.cis_kat " +
						 "AND stred.str = prac_pom.prac_str " +
						 "ORDER BY p_kateg.cis_kat";
			}
			else
			{
				prikaz = " select ' ', 0, 0, p_kateg.cis_kat, p_kateg.naz_kat from p_kateg ";
			}

			IDataReader q =  SqlPrikaz.ExecuteReader(prikaz);
			while (q.Read())
			{
				str = q.GetString(0);
				divize = GetNullOrData.GetInt32(q, 1);
				skupina = GetNullOrData.GetInt32(q, 2);
				kategorie = GetNullOrData.GetInt16(q, 3);
				GetNullOrData.GetString(q, 4);
				
				s = "";
				string group = "";
				if ((args.OAS0 == "s" && rp.Stredisko(str)) || args.OAS0 != "s")
				{
					if (args.OAS0 == "s")
					{
						s = "prac_str='" + str + "' and ";
						group = CisStredisko.CelyNazev(str);
					}
					else if (args.OAS0 == "k")
					{
						if (!skupina.HasValue)
							continue;
						s = " prac_pom.prac_str=stred.str and stred.skup_str='" + skupina.ToString().Trim() + "' and ";
						group = CisSkupStred.CelyNazev(skupina.Value);
						filter = "stred";
					}
					else if (args.OAS0 == "d")
					{
						if (!divize.HasValue)
							continue;
						s = " prac_pom.prac_str=stred.str and stred.cis_divize='" + divize.ToString().Trim() + "' and ";
						group = CisDivize.CelyNazev(divize.Value);
						filter = "stred";
					}

					if (args.OAS0 == "vse")
						s = "";
					s += " prac_kateg=" + kategorie.ToString();

					p.PoctyPrac(args.DatumOd, args.DatumDo, s, filter, out decimal evZeny, out decimal prZeny, out decimal mimoZeny, "Z");
					p.PoctyPrac(args.DatumOd, args.DatumDo, s, filter, out decimal evMladi, out decimal prMladi, out decimal mimoMladi, "M");
					p.PoctyPrac(args.DatumOd, args.DatumDo, s, filter, out decimal evCelkem, out decimal prCelkem, out decimal mimoCelkem, "");

					var row = Table.Rows.Add();
					row["stred"] = str;
					row["kateg"] = kategorie;
					if (divize.HasValue)
						row["divize"] = divize;
					if (skupina.HasValue)
						row["skupina"] = skupina;
					row["ev_celk"] = Math.Round(evCelkem,2);
					row["ev_zeny"] = Math.Round(evZeny,2);
					row["ev_mladi"] = Math.Round(evMladi,2);
					row["pr_celk"] = Math.Round(prCelkem, 2);
					row["pr_zeny"] = Math.Round(prZeny, 2);
					row["pr_mladi"] = Math.Round(prMladi, 2);
					row["mimo_celk"] = Math.Round(mimoCelkem, 2);
					row["mimo_zeny"] = Math.Round(mimoZeny, 2);
					row["mimo_mladi"] = Math.Round(mimoMladi, 2);
					row["group_nazev"] = group.Trim();
				}
			}
			q.Close();
			return Table;
		}

		/// <summary>
		/// Vrací kolekci sloupců sestavy
		/// </summary>
		public override SestavaSloupce GetSloupce()
		{
			var s = new SestavaSloupce();

			s.Add(new SestavaSloupec { Nazev = "stred", Hlavicka = "Středisko", Typ = typeof(string) });
			s.Add(new SestavaSloupec { Nazev = "kateg", Hlavicka = "Kategorie", Typ = typeof(Int16) });
			s.Add(new SestavaSloupec { Nazev = "divize", Hlavicka = "Divize", Typ = typeof(int) });
			s.Add(new SestavaSloupec { Nazev = "skupina", Hlavicka = "Skupina", Typ = typeof(int) });
			s.Add(new SestavaSloupec { Nazev = "ev_celk", Hlavicka = "Evid.celkem", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "ev_zeny", Hlavicka = "Evid.ženy", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "ev_mladi", Hlavicka = "Evid. mladí", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "pr_celk", Hlavicka = "Přepoč. celkem", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "pr_zeny", Hlavicka = "Přepoč. ženy", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "pr_mladi", Hlavicka = "Přepoč. mladí", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "mimo_celk", Hlavicka = "Mimo celkem", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "mimo_zeny", Hlavicka = "Mimo ženy", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec { Nazev = "mimo_mladi", Hlavicka = "Mimo mladí", Typ = typeof(decimal) });
			s.Add(new SestavaSloupec {Nazev = "group_nazev", Hlavicka = "Group by", Typ = typeof(string)});
			return s;
		}
	}
}
