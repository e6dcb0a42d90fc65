/*
 * Builds the "Ridici" payroll template, displayed as "Řidiči", for customer "JALRITOR" and fills
 * and confirms its values per employee. The constructors add the ordered columns, then the header
 * groups those columns reference. `DoplneniPocatecnichDat` loads allowances valid on the period
 * date, grouped by code, then refreshes the activity and Saturday tariffs. `_aktualizacePriplatku`
 * sums the pichacky records of the period by code into the matching columns and then refreshes the
 * night-shift allowance. `AktualizacePodlePichacek` also finishes with that night-shift step.
 * `PotvrzenaDoMezd` passes each confirmed row's columns to `OdmenyZapisPrepare` without any
 * selection between them.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
	public class Sablona_Ridici : SablonaBaseJalritorPT
	{
		#region constructors

		/// <summary>
		/// Both constructors build the columns and headers in the same order. Changes must be kept
		/// in step in both.
		/// </summary>
		public Sablona_Ridici(int? id_mista, DateTime? obdobi)
			: base("Ridici", "Řidiči", id_mista, obdobi)
		{
			_polozky();
			_secondHeader();


			this.ZakaznikZkratka = "JALRITOR";
		}
		public Sablona_Ridici()
			: base("Ridici", "Řidiči")
		{
			_polozky();
			_secondHeader();

			this.ZakaznikZkratka = "JALRITOR";
		}

		#endregion
		#region metody

		protected override void _polozky()
		{
			// Base items come first. The order below is the column order of the template.
			base._polozky();

			this.Polozky.Add(new PolozkaZaklMzda(this));
			this.Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
			this.Polozky.Add(new PolozkaOSOHSrazkyPT(this));
			this.Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
			this.Polozky.Add(new PolozkaOSOHKorekcePT(this));
			this.Polozky.Add(new PolozkaOSOHFinalPT(this));
			this.Polozky.Add(new PolozkaOPOPT(this));

			this.Polozky.Add(new PolozkaPriplatekSvatekPT(this));
			this.Polozky.Add(new PolozkaPriplatekSoNePT(this));
			// The loyalty allowance column is filled by `DoplneniPocatecnichDat` from allowance
			// code 260. Its `NameId` is the column name passed to `_updatePolozky`.
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "priplatekvernostni",
				Popisek = new VlastnostPopisek("260 - Věrnostní"),
				Editable = new VlastnostEditable(),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.priplatky,
				Typ = TypPolozkyEnum.NATAZENOZMEZD
			});
			// The expertise column is written from allowance code 262 in `DoplneniPocatecnichDat`
			// and again from pichacky code 262 in `_aktualizacePriplatku`. Whichever call runs
			// last sets the value.
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "priplatekodbornost",
				Popisek = new VlastnostPopisek("262 - Odbornost"),
				Editable = new VlastnostEditable(),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.priplatky,
				Typ = TypPolozkyEnum.NATAZENOZMEZD
			});
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "priplateknoc",
				Popisek = new VlastnostPopisek("261, 264, 268 - Příplatek - Noc"),
				Editable = new VlastnostEditable(),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.priplatky,
				Typ = TypPolozkyEnum.NATAZENOZMEZD
			});
			this.Polozky.Add(new PolozkaPriplatekDopravaPT(this));
			this.Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
			// The 25% overtime column is filled in `_aktualizacePriplatku` from pichacky code 215.
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "prescas",
				Popisek = new VlastnostPopisek("215 - Přesčas 25%"),
				Editable = new VlastnostEditable(),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.priplatky,
				Typ = TypPolozkyEnum.NATAZENOZMEZD
			});

			// The Saturday rewards group is backed by the "odmenysobota" header and by
			// `_aktualizaceTarifuSobota`, which runs in `DoplneniPocatecnichDat`.
			this.Polozky.AddRange(new PolozkyAktivitaPT(this));
			this.Polozky.AddRange(new PolozkyOdmenySobotaPT(this));

			// import / exporty
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "inventury",
				Popisek = new VlastnostPopisek("335 - Inventury"),
				Editable = new VlastnostEditable(true),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				MzdyZapis = new MzdyZapisPT(335),
				Typ = TypPolozkyEnum.IMPORTOVANA
			});
			// Unlike the other amount columns, the sick-leave column sets no `ObsahHodnoty`. It
			// carries payroll code 341 and is written in `PotvrzenaDoMezd`.
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "beznemoc",
				Popisek = new VlastnostPopisek("341 - Beznemoc"),
				Editable = new VlastnostEditable(true),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				MzdyZapis = new MzdyZapisPT(341),
				Typ = TypPolozkyEnum.IMPORTOVANA
			});

			this.Polozky.AddRange(new PolozkyMimoOdmenyPT(this));
			this.Polozky.Add(new PolozkaGaranceDopocetPT(this));
			this.Polozky.AddRange(new PolozkyHrubaCistaNaUcetMzdaPT(this));
			this.Polozky.AddRange(new PolozkyGarancePT(this));
			this.Polozky.Add(new PolozkaPenzPripPT(this));
			this.Polozky.Add(new PolozkaPoznamkaPT(this));
			this.Polozky.Add(new PolozkaPoznamkaMPT(this));
			this.Polozky.AddRange(new PolozkyKatGrupovaniPT(this));
			this.Polozky.AddRange(new PolozkyParafaPT(this));
		}

		protected override void _secondHeader()
		{
			// A new collection replaces the base one. "odmenysobota" takes the place that RMKS
			// gives to its regional manager group.
			this.SecondHeaderSeznam = new SecondHeaderCollection();
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.osoh, Popisek = "175-Osobní ohodnocení" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.priplatky, Popisek = "Příplatky" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.aktivita, Popisek = "Aktivita" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.odmenysobota, Popisek = "336-Odměny sobota" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.mimorodmena, Popisek = "Mimořádná odměna" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.garance, Popisek = "Garance mzdy" });
		}

		/// <summary>
		/// Runs the base initialisation, then loads the allowances valid on the period date per
		/// code, then the activity and Saturday tariffs.
		/// </summary>
		public override void DoplneniPocatecnichDat(decimal os_cislo, short cislo_pom, int id_poz, SablonaPTCollection.InicializaceNeboAktualizaceSablonyPT aktualizace_incicializace)
		{
			base.DoplneniPocatecnichDat(os_cislo, cislo_pom, id_poz, aktualizace_incicializace);

			ParametryPrikazu parametry = new ParametryPrikazu {
										new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
										new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
										new VelmeZo("datum", DbType.Date, this.Obdobi) };
			/*
				259 = priplatek doprava
				260 = priplatek vernostni
				262 = priplatek odbornost
			*/
			using (IDataReader reader = SqlPrikaz.ExecuteReader(@"select sum(castka), kod from priplatky where kod in(259,260,262,772) " +
				" and os_cislo=@os_cislo" +
				" and cislo_pom=@cislo_pom " +
				" and (plati_od<=@datum or plati_od is null) " +
				" and (plati_do>=@datum or plati_do is null) " +
				" group by kod "
				, parametry))
			{
				// GROUP BY returns one row per code that has valid records. A code without records
				// returns no row, so its column keeps its earlier value instead of being reset to
				// 0. Example: 260 with 200 and 100, plus 262 with 400, gives the rows (300, 260)
				// and (400, 262).
				while (reader.Read())
				{
					// The sum column comes first and the code second, the reverse of the column
					// order in `_aktualizacePriplatku`.
					decimal castka = Data.GetNullOrData.GetDecimal(reader, 0, 0);
					int kod = Data.GetNullOrData.GetInt32(reader, 1, 0);
					// Codes 259, 260 and 262 go through `_updatePolozky`. Code 772 goes through
					// `_updatePolozkyOPO` into "prispevekopo".
					if (kod == 259)
						this._updatePolozky(os_cislo, cislo_pom, this.TableName, castka, "priplatekdoprava");
					else if (kod == 260)
						this._updatePolozky(os_cislo, cislo_pom, this.TableName, castka, "priplatekvernostni");
					else if (kod == 262)
						this._updatePolozky(os_cislo, cislo_pom, this.TableName, castka, "priplatekodbornost");
					else if (kod == 772)//prispevek_opo
						this._updatePolozkyOPO(os_cislo, cislo_pom, this.TableName, castka, "prispevekopo");
				}
			}
			// The activity tariff and then the Saturday tariff are refreshed only after the
			// allowances have been written.
			this._aktualizaceTarifuAktivita(os_cislo, cislo_pom);
			this._aktualizaceTarifuSobota(os_cislo, cislo_pom);
		}

		/// <summary>
		/// Runs the base clocking update, then refreshes the night-shift allowance for the same
		/// employee.
		/// </summary>
		public override void AktualizacePodlePichacek(decimal os_cislo, short cislo_pom)
		{
			base.AktualizacePodlePichacek(os_cislo, cislo_pom);

			this._aktualizacePriplNocniSmena(os_cislo, cislo_pom);
		}

		protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
		{
			base._aktualizacePriplatku(os_cislo, cislo_pom);

			// Unlike `DoplneniPocatecnichDat`, this matches pichacky records whose date equals the
			// period exactly, with no validity range.
			string sql = "select P.kod, sum(P.castka) " +
				" from pichacky P " +
				" where P.os_cislo=@os_cislo" +
				" and P.cislo_pom=@cislo_pom " +
				" and P.datum =@datum " +
				" and P.kod in(215, 217, 219, 222, 262, 772) group by P.kod ";

			// `Obdobi.Value` throws `InvalidOperationException` when the period is null, so this
			// path needs a template created with a period.
			ParametryPrikazu parametry = new ParametryPrikazu {
										new VelmeZo("datum", DbType.Date, this.Obdobi.Value),
										new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
										new VelmeZo("cislo_pom", DbType.Int16, cislo_pom) };
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, parametry))
			{
				while (reader.Read())
				{
					int kod = Data.GetNullOrData.GetInt32(reader, 0, 0);
					// The sum stays nullable and is passed on as it is.
					decimal? castka = Data.GetNullOrData.GetDecimal(reader, 1);
					// `name` would stay "" only for an unmapped code, but the query returns just
					// the six codes mapped below, so every row gets a column name.
					string name = "";
					if (kod == 217)
						name = "priplateksvatek";
					else if (kod == 215)
						name = "prescas";
					else if (kod == 219)
						name = "priplateksvateksobota";
					else if (kod == 222)
						name = "priplateksone";
					else if (kod == 262)
						name = "priplatekodbornost";
					else if (kod == 772)
						name = "prispevekopo";

					this._updatePolozky(os_cislo, cislo_pom, this.TableName, castka, name);
				}
			}
			// The night-shift allowance is refreshed after the per-code columns.
			this._aktualizacePriplNocniSmena(os_cislo, cislo_pom);
		}

		/// <summary>
		/// zapis do historie od
		/// </summary>
		/// <param name="id_poz"></param>
		/// <param name="obdobi"></param>
		public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
		{
			// Only confirmed rows of the position and exact period are read. Column positions 0 to
			// 9 must match the reads below.
			string sql = @"select os_cislo, cislo_pom, prac_str, 
							osohfinal, aktivitacastka, inventury, odmenysobotacastka, beznemoc, mimorodmenacelkem, garancedopocet
							from " + this.TableName + @" where id_poz=@id_poz and potvrzeno=1 and datum=@datum";
			ParametryPrikazu parametry = new ParametryPrikazu {
										 new VelmeZo("id_poz", DbType.Int32, id_poz),
										 new VelmeZo("datum", DbType.Date, obdobi)};
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, parametry))
			{
				while (reader.Read())
				{
					// A NULL personal number or employment number becomes 0. The workplace string
					// is trimmed.
					decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
					short cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
					string prac_str = GetNullOrData.GetString(reader, 2, "").Trim();

					decimal? polOSOH = GetNullOrData.GetDecimal(reader, 3);
					decimal? polAktivita = GetNullOrData.GetDecimal(reader, 4);
					decimal? polInventury = GetNullOrData.GetDecimal(reader, 5);
					decimal? polSobota = GetNullOrData.GetDecimal(reader, 6);
					decimal? polBeznemoc = GetNullOrData.GetDecimal(reader, 7);
					decimal? polMoCelkem = GetNullOrData.GetDecimal(reader, 8);
					decimal? polGarance = GetNullOrData.GetDecimal(reader, 9);

					// Every column is passed unconditionally, null values included. Unlike RMKS,
					// there is no choice between a premium and its correction.
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", polOSOH);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "aktivitacastka", polAktivita);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", polInventury);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "odmenysobotacastka", polSobota);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "beznemoc", polBeznemoc);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", polMoCelkem);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", polGarance);
				}
			}
		}


		#endregion
	}
}
