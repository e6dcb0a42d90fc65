/*
 * Builds the "RMKS" payroll template for customer "JALRITOR" and fills and confirms its values per
 * employee. Both constructors run the base setup, then `_polozky` builds the ordered column list
 * and `_secondHeader` builds the header groups those columns point to through `SecondHeaderEnum`.
 * `DoplneniPocatecnichDat` first runs the base initialisation. It then sums the valid allowance
 * records with code 259 into "priplatekdoprava" and refreshes the activity tariff.
 * `PotvrzenaDoMezd` reads the confirmed rows of one position and period and hands selected
 * columns, one by one, to `OdmenyZapisPrepare`.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
	public class Sablona_RMKS : SablonaBaseJalritorPT
	{
		#region constructors

		/// <summary>
		/// Both constructors populate `Polozky` and `SecondHeaderSeznam` in the same order and set
		/// the same customer abbreviation. A change to one constructor must be repeated in the
		/// other.
		/// </summary>
		public Sablona_RMKS(int? id_mista, DateTime? obdobi)
			: base("RMKS", "RMKS", id_mista, obdobi)
		{
			_polozky();
			_secondHeader();

			this.ZakaznikZkratka = "JALRITOR";
		}
		public Sablona_RMKS()
			: base("RMKS", "RMKS")
		{
			_polozky();
			_secondHeader();

			this.ZakaznikZkratka = "JALRITOR";
		}

		#endregion
		#region metody

		protected override void _polozky()
		{
			// The base items are added first, so the items below always come after them in
			// `Polozky`. The order of the `Add` calls is the column order of the template.
			base._polozky();

			this.Polozky.Add(new PolozkaZaklMzda(this));
			this.Polozky.Add(new PolozkaOSOHSmlouvaPT(this));
			this.Polozky.Add(new PolozkaOSOHSrazkyPT(this));
			this.Polozky.Add(new PolozkaOSOHVypoctenyPT(this));
			this.Polozky.Add(new PolozkaOSOHKorekcePT(this));
			this.Polozky.Add(new PolozkaOSOHFinalPT(this));
			// Setting `SecondHeader` to null keeps the transport allowance column out of every
			// header group in this template. In the "Ridici" template the same item keeps its
			// default.
			this.Polozky.Add(new PolozkaPriplatekDopravaPT(this) { SecondHeader = null});

			this.Polozky.Add(new PolozkaPriplatekSvatekPT(this));
			this.Polozky.Add(new PolozkaPriplatekSoNePT(this));
			this.Polozky.Add(new PolozkaPriplatekSvatekSobotaPT(this));
			this.Polozky.Add(new PolozkaPrescasSvatekSobotaPT(this));

			this.Polozky.AddRange(new PolozkyAktivitaPT(this));

			// imp/exp
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "obratdleid",
				Popisek = new VlastnostPopisek("Obrat dle ID"),
				Editable = new VlastnostEditable(true),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.regionalnimanagerkoupelnovychstudii,
				Typ = TypPolozkyEnum.IMPORTOVANA
			});
			// The calculated premium is a summing column built with a default `VlastnostEditable`,
			// unlike the import and edit columns around it, which pass true.
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "premievypoc",
				Popisek = new VlastnostPopisek("Prémie vypočítaná"),
				Editable = new VlastnostEditable(),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.regionalnimanagerkoupelnovychstudii,
				Typ = TypPolozkyEnum.SUMACNI
			});
			// This editable column is the only one here that carries a `DuvodValidationPT`, built
			// with the arguments (false, true).
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "odmenyrealizzak",
				Popisek = new VlastnostPopisek("Odměny z realizovaných zakázek"),
				Editable = new VlastnostEditable(true),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				SecondHeader = SecondHeaderEnum.regionalnimanagerkoupelnovychstudii,
				Typ = TypPolozkyEnum.EDITOVATELNA,
				DuvodValidation = new DuvodValidationPT(false, true)
			});
			// The premium column carries payroll code 332. The correction item on the next line
			// takes the same header and the same code, and `PotvrzenaDoMezd` writes only one of
			// the two.
			this.Polozky.Add(new PolozkaPT(this)
			{
				NameId = "premie",
				Popisek = new VlastnostPopisek("Prémie"),
				Editable = new VlastnostEditable(),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				MzdyZapis = new MzdyZapisPT(332),
				SecondHeader = SecondHeaderEnum.regionalnimanagerkoupelnovychstudii,
				Typ = TypPolozkyEnum.SUMACNI
			});
			// The correction item takes the header key and the payroll code through its
			// constructor instead of through initialiser properties.
			this.Polozky.Add(new PolozkaPremieKorekce(this, SecondHeaderEnum.regionalnimanagerkoupelnovychstudii, 332));
			// The inventory column sets no `SecondHeader`, so it belongs to none of the groups
			// created in `_secondHeader`.
			this.Polozky.Add(new PolozkaPT(this)
			{
				//import
				NameId = "inventury",
				Popisek = new VlastnostPopisek("335 - Inventury"),
				Editable = new VlastnostEditable(true),
				Visible = new VlastnostVisible(true),
				Width = new VlastnostWidth(),
				ObsahHodnoty = ObsahHodnotyPTEnum.CASTKA,
				MzdyZapis = new MzdyZapisPT(335),
				Typ = TypPolozkyEnum.IMPORTOVANA
			});

			// The shared groups of extra rewards, guarantee, gross and net wage, pension, notes,
			// grouping and initials are appended after the template-specific columns.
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
			// A new collection replaces whatever the base class held, so only these six groups
			// exist for this template.
			this.SecondHeaderSeznam = new SecondHeaderCollection();
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.osoh, Popisek = "175-Osobní ohodnocení" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.priplatky, Popisek = "Příplatky" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.aktivita, Popisek = "Aktivita" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.regionalnimanagerkoupelnovychstudii, Popisek = "Regionální manažer koupelnových studií" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.mimorodmena, Popisek = "Mimořádná odměna" });
			this.SecondHeaderSeznam.Add(new SecondHeader { Key = SecondHeaderEnum.garance, Popisek = "Garance mzdy" });
		}

		/// <summary>
		/// Runs the base initialisation for one employee and employment number before overwriting
		/// the transport allowance column with the value valid on the period date.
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
			*/
			using (IDataReader reader = SqlPrikaz.ExecuteReader(@"select sum(castka) from priplatky where kod=259 " +
				" and os_cislo=@os_cislo" +
				" and cislo_pom=@cislo_pom " +
				" and (plati_od<=@datum or plati_od is null) " +
				" and (plati_do>=@datum or plati_do is null)"
				, parametry))
			{
				// An aggregate without GROUP BY always returns one row, and that row holds NULL
				// when no record matches. The default 0 turns that NULL into 0, so the column is
				// reset to 0 when no code 259 record applies. Example: records of 500 and 300
				// valid on the date give 800.
				if (reader.Read())
				{
					decimal castka = Data.GetNullOrData.GetDecimal(reader, 0, 0);
					this._updatePolozky(os_cislo, cislo_pom, this.TableName, castka, "priplatekdoprava");
				}
			}
			// The activity tariff is refreshed after the allowance, for the same employee and
			// employment number.
			this._aktualizaceTarifuAktivita(os_cislo, cislo_pom);
		}

		/// <summary>
		/// Extends the base allowance refresh with the holiday, Saturday/Sunday, holiday-Saturday
		/// and overtime holiday-Saturday allowances.
		/// </summary>
		protected override void _aktualizacePriplatku(decimal os_cislo, short cislo_pom)
		{
			base._aktualizacePriplatku(os_cislo, cislo_pom);

			this.AktualizacePriplatku_Svatek_SoNe_SvatekSobota_PrescSvatekSobota(os_cislo, cislo_pom);
		}

		/// <summary>
		/// zapis do historie od
		/// </summary>
		/// <param name="id_poz"></param>
		/// <param name="obdobi"></param>
		public override void PotvrzenaDoMezd(int id_poz, DateTime obdobi)
		{
			// Only rows confirmed with `potvrzeno`=1 for the given position and exact period date
			// are read. Column positions 0 to 10 must match the reads below.
			string sql = @"select os_cislo, cislo_pom, prac_str, 
							osohfinal, aktivitacastka, premievypoc, premie, premiekorekce, inventury, 
							mimorodmenacelkem, garancedopocet
							from " + this.TableName + @" where id_poz=@id_poz and potvrzeno=1 and datum=@datum ";
			ParametryPrikazu parametry = new ParametryPrikazu {
										 new VelmeZo("id_poz", DbType.Int32, id_poz),
										 new VelmeZo("datum", DbType.Date, obdobi)};
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, parametry))
			{
				while (reader.Read())
				{
					// A NULL personal number or employment number becomes 0. The workplace string
					// becomes "" and is trimmed before it is passed on.
					decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
					short cislo_pom = GetNullOrData.GetInt16(reader, 1, 0);
					string prac_str = GetNullOrData.GetString(reader, 2, "").Trim();

					// The amounts stay nullable and are passed on unchanged, so
					// `OdmenyZapisPrepare` receives NULL column values as null.
					decimal? polOSOH = GetNullOrData.GetDecimal(reader, 3);
					decimal? polAktivita = GetNullOrData.GetDecimal(reader, 4);
					decimal? polPremieVypoc = GetNullOrData.GetDecimal(reader, 5);
					decimal? polPremie = GetNullOrData.GetDecimal(reader, 6);
					decimal? polPremieKorekce = GetNullOrData.GetDecimal(reader, 7);
					decimal? polInventury = GetNullOrData.GetDecimal(reader, 8);
					decimal? polMoCelkem = GetNullOrData.GetDecimal(reader, 9);
					decimal? polGarance = GetNullOrData.GetDecimal(reader, 10);

					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "osohfinal", polOSOH);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "aktivitacastka", polAktivita);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premievypoc", polPremieVypoc);
					// The correction wins over the premium. Premie 5000 with korekce 4500 writes
					// only "premiekorekce" 4500. Korekce null or 0 with premie 5000 writes
					// "premie" 5000. When both are 0 or null, neither is written. "premievypoc" is
					// always written.
					if (polPremieKorekce.GetValueOrDefault() != 0)
						this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premiekorekce", polPremieKorekce);
					else if (polPremie.GetValueOrDefault() != 0)
						this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "premie", polPremie);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "inventury", polInventury);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "mimorodmenacelkem", polMoCelkem);
					this.OdmenyZapisPrepare(os_cislo, cislo_pom, prac_str, id_poz, obdobi, "garancedopocet", polGarance);

				}
			}
		}

		#endregion

	}
}
