/*
 * Builds and then adjusts the primary attendance records (DataPrimarni) for one employee and
 * period. _load_vykaz_z_db reads the cleaned report and walks it day by day. It turns each coded,
 * unspecified entry into an IntervaloveD4 carrying its overlapping afternoon, night and break-free
 * intervals, and chains the entries' end codes. The other methods edit DataPrimarni in place.
 * _remove_pruchody_k_ignorovani drops real worked passages under one auto-generation variant,
 * _upravitKonceSluzebek stretches _kod_slc record ends by break time, and
 * _upravitKonceSluzebekEltavel splits multi-day _kod_slc records into per-day records through
 * _vytvorSluzebkuProDen.
 */
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
	public partial class DochazkaD4 : IDochazkaD4
	{
		private void _load_vykaz_z_db()
		{
			// Returns a new collection holding only the periods of the second argument that
			// overlap the given interval. The source collection is left as it is.
			Func<TimeRange, TimePeriodCollection, TimePeriodCollection> _p =
				(TimeRange interval, TimePeriodCollection interval_col1) =>
				{
					var col = new TimePeriodCollection();
					foreach (var aa in interval_col1)
					{
						if (aa.OverlapsWith(interval))
						{
							col.Add(aa);
						}
					}

					return col;
				};

			// Absence codes come from a pipe-separated string of integers. Empty pieces are
			// skipped, but any non-numeric piece makes int.Parse throw.
			var kody_abs = Globals.DchKody.KodyAbs.
				Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).
				Select(int.Parse).ToList();
			// The output lists are recreated, so a reload replaces earlier results instead of
			// appending to them.
			DataPrimarni = new List<IntervaloveD4>();
			DataPoDnech = new DataPoDnech();
			_int_s_prestavkama = new List<IntervalSPrestavkami>();

			var data = new DchCistyVykazD4(OsCislo, CisloPom);
			var view = FunkceD4.DchCistyVykazTableOrView(Obdobi, Obdobi.PosledniDen());
			CistyVykaz = data.Retrieve(Obdobi, Obdobi.PosledniDen(), all_zaznamy: true, table: view);
			var neupraveneData = DchChybaD4.Retrieve(OsCislo, CisloPom, Obdobi);

			// Each calendar day of the period is handled on its own. Records are matched to a day
			// by DenPrislSmeny, not by their start date.
			for (var ld_den = Obdobi; ld_den <= Obdobi.PosledniDen(); ld_den = ld_den.AddDays(1))
			{
				var odpol_prest_int =
					CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Prizn == DchCistyVykazTyp.podpoledni).
					Select(aa => aa.Interval).ToList();
				var nocni_prest_int =
					CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Prizn == DchCistyVykazTyp.pnocni).
					Select(aa => aa.Interval).ToList();
				var pohot_prest_int =
					CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Prizn == DchCistyVykazTyp.pohotovost).
					Select(aa => aa.Interval).ToList();
				var abs_prest_int =
					CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Kod != null && kody_abs.Contains((int)aa.Kod)).
					Select(aa => aa.Interval).ToList();
				var zad_prest_int =
					CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Kod != null && !kody_abs.Contains((int)aa.Kod)).
					Select(aa => aa.Interval).ToList();
				var bez_prest_int =
					CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Kod != null && aa.Prizn == DchCistyVykazTyp.nespecifikovano).
					Select(aa => aa.Interval).ToList();
				var co_prest_int =
					CistyVykaz.Where(aa => aa.Prizn == DchCistyVykazTyp.prestavka && aa.DenPrislSmeny == ld_den).
					Select(aa => aa.Interval).ToList();
				var prest_int =
					CistyVykaz.Where(aa => aa.Prizn == DchCistyVykazTyp.prestavka && aa.DenPrislSmeny == ld_den).
					Select(aa => aa.Interval);

				// Holds the day's break intervals with an empty TimeRange as its interval.
				var int_prestavky = new IntervalSPrestavkami()
				{
					DenPrislSmeny = ld_den,
					Interval = new TimeRange(),
					Prestavky = new TimePeriodCollection(prest_int),
				};

				// Only coded entries with the unspecified type become primary records. They are
				// ordered by start so that the end-code chaining below compares neighbours.
				var prest_cur = CistyVykaz.Where(aa => aa.DenPrislSmeny == ld_den && aa.Kod != null && aa.Prizn == DchCistyVykazTyp.nespecifikovano).
					OrderBy(aa => aa.Interval.Start).ToList();
				var bez_prest_cur = new List<IntervaloveD4>();
				for (int aa = 0; aa < prest_cur.Count; aa++)
				{
					var prest_curr_i = prest_cur[aa];
					var bez_prest_i = new IntervaloveD4();

					bez_prest_i.KodStart = prest_curr_i.Kod.Value;
					bez_prest_i.CPole1 = prest_curr_i.CPole1;
					bez_prest_i.CPole2 = prest_curr_i.CPole2;
					bez_prest_i.NPole1 = prest_curr_i.NPole1;
					bez_prest_i.NPole2 = prest_curr_i.NPole2;
					bez_prest_i.Interval = prest_curr_i.Interval;
					bez_prest_i.DenPrislSmeny = prest_curr_i.DenPrislSmeny;
					bez_prest_i.Generovano = false;
					bez_prest_i.IdPozadavku = prest_curr_i.IdPoz;
					// Each filter gets a fresh copy of the day's intervals. BezPrestavekIntervaly
					// draws on the same unspecified entries as prest_cur, so it holds this
					// record's own interval plus any other such entry of the day that overlaps it.
					bez_prest_i.OdpoledniIntervaly = _p(bez_prest_i.Interval, new TimePeriodCollection(odpol_prest_int));
					bez_prest_i.NocniIntervaly = _p(bez_prest_i.Interval, new TimePeriodCollection(nocni_prest_int));
					bez_prest_i.BezPrestavekIntervaly = _p(bez_prest_i.Interval, new TimePeriodCollection(bez_prest_int));
					bez_prest_i.ExtTerminal = prest_curr_i.ExtTerminal;
					// The first matching code test wins, in this order. A code that passes none
					// becomes NEDEFINOVANO.
					bez_prest_i.TypZaznamu =
						ParDoch.IsKodNV(bez_prest_i.KodStart) ? TypDchZaznamu.NEMOC_VYR_L :
						ParDoch.IsKodNVN(bez_prest_i.KodStart) ? TypDchZaznamu.NEMOC_VYR_N :
						ParDoch.IsKodAbs(bez_prest_i.KodStart) ? TypDchZaznamu.ABSENCE :
						ParDoch.IsKodPrac(bez_prest_i.KodStart) ? TypDchZaznamu.ODPRAC_DOBA :
						ParDoch.IsKodPohot(bez_prest_i.KodStart) ? TypDchZaznamu.POHOTOVOST :
						TypDchZaznamu.NEDEFINOVANO;

					// One record is appended per iteration, so the last element and index aa-1 are
					// the same previous record. Example: 8:00-12:00 code A then 12:00-16:00 code B
					// gives A the end code B. If B started at 12:30, A would get the first
					// departure code instead.
					if (aa > 0)
					{
						if (bez_prest_cur[bez_prest_cur.Count - 1].Interval.End == bez_prest_i.Interval.Start)
						{
							bez_prest_cur[aa - 1].KodKonec = bez_prest_i.KodStart;
						}
						else
							bez_prest_cur[aa - 1].KodKonec = _kodyOdchodu[0];
					}

					_int_s_prestavkama.Add(int_prestavky);
					bez_prest_cur.Add(bez_prest_i);
				}

				// The day's break intervals go only onto the day's last record, and that record
				// always ends with the first departure code.
				if (bez_prest_cur.Count > 0)
				{
					bez_prest_cur[bez_prest_cur.Count - 1].PrestavkyIntervaly = new TimePeriodCollection(co_prest_int);
					bez_prest_cur[bez_prest_cur.Count - 1].KodKonec = _kodyOdchodu[0];
				}

				DataPrimarni.AddRange(bez_prest_cur);
			}
		}

		private void _remove_pruchody_k_ignorovani()
		{
			// Applies only when automatic generation is on with the IgnorovatRealnePruchody
			// variant. Otherwise the list is left untouched.
			if (AutGenerovaniOdpracDobySettings.Aplikovat &&
				AutGenerovaniOdpracDobySettings.Varianta == AutomatickeGenerovaniOdprDobyVariantaEnum.IgnorovatRealnePruchody)
			{
				for (int ai = 0; ai < DataPrimarni.Count(); ai++)
				{
					// Removes worked-time records except _kod_slc and home-office codes, and
					// removes every entered break.
					if ((DataPrimarni[ai].TypZaznamu == TypDchZaznamu.ODPRAC_DOBA && DataPrimarni[ai].KodStart != _kod_slc && !_kod_home_office.Contains(DataPrimarni[ai].KodStart)) ||
						DataPrimarni[ai].TypZaznamu == TypDchZaznamu.PrestavkaZadana)
					{
						DataPrimarni.RemoveAt(ai);
						// Stepping back after RemoveAt keeps the element that has just moved into
						// this index from being skipped.
						ai--;
					}
				}
			}
		}


		private void _upravitKonceSluzebek()
		{
			// End adjustment needs positive first-break interval and length settings, and GenPrest
			// set on the DchKody entry for _kod_slc. A missing entry counts as false.
			var plan_rozum = PrestavkySettings.PrvniIntervalPodleNastaveni > TimeSpan.Zero &&
				PrestavkySettings?.PrvniDelkaPodleNastaveni > TimeSpan.Zero &&
				(DchKody.FirstOrDefault(aa => aa.Vyr_kod == _kod_slc)?.GenPrest ?? false);

			if (plan_rozum && !IsEltavel)
			{
				foreach (var sluzebka in DataPrimarni.Where(aa => aa.KodStart == _kod_slc).OrderBy(aa => aa.Interval.Start))
				{
					// Looks in the unadjusted passages for the first one with the same start code
					// whose span covers the whole record, and takes its end time.
					var kod_s_timto_startem = PruchodyNeupravene.Where(bb => bb.KodStart == sluzebka.KodStart).
						Where(aa => aa.CasOd <= sluzebka.Interval.Start && aa.CasDo >= sluzebka.Interval.End).
						Select(aa => aa.CasDo).FirstOrDefault();

					if (kod_s_timto_startem is DateTime Konec)
					{
						TimeSpan mezera = Konec - sluzebka.Interval.End;
						double mezera_min = mezera.TotalMinutes;
						// Only a raw end later than the record's end leads to a change.
						if (mezera_min > 0)
						{
							double uprav_o = sluzebka.PrestavkyIntervaly.TotalDuration.TotalMinutes;

							if (uprav_o >= 0)
							{
								var sluzebka_upd = sluzebka;

								// The end moves by the smaller of the gap and the total break
								// minutes. Example: gap 40, breaks 30 gives +30 minutes. Interval
								// and the break-free collection are reference objects, so the
								// record stored in DataPrimarni changes.
								sluzebka_upd.Interval.End = sluzebka_upd.Interval.End.AddMinutes((mezera_min > uprav_o) ? uprav_o : mezera_min);
								// The last break-free interval is lengthened by the same amount,
								// so it stays aligned with the new record end.
								var interval1 = sluzebka_upd.BezPrestavekIntervaly[sluzebka_upd.BezPrestavekIntervaly.Count - 1];
								var new_interval = new TimeRange(interval1.Start, interval1.End.AddMinutes((uprav_o > mezera_min) ? mezera_min : uprav_o), false);
								sluzebka_upd.BezPrestavekIntervaly[sluzebka_upd.BezPrestavekIntervaly.Count - 1] = new_interval;
							}
						}
					}
				}
			}

			// Runs whether or not an adjustment happened, so every _kod_slc record ends with the
			// first departure code.
			DataPrimarni.Where(aa => aa.KodStart == _kod_slc).ToList().ForEach((aa) => aa.KodKonec = _kodyOdchodu[0]);
		}

		private void _upravitKonceSluzebekEltavel()
		{
			if (IsEltavel == false)
				return;

			//všechny služebky z primárních dat
			List<IntervaloveD4> all_slc = DataPrimarni.Where(aa => aa.KodStart == _kod_slc).ToList();

			//plánované směny z daného měsíce v minutách seskupeno podle dne příslušnosti
			var plan_for_slc = Smeny.GroupBy(aa => aa.DenPrisl).ToDictionary(gg => gg.Key, gg => gg.Select((bb) => bb.Delka.TotalMinutes).FirstOrDefault());

			//nastavení pro typ příslušnosti směny
			PRISL_SMENY_TYP typ_prisl_sm = ParametryDochazky.PRISL_SMENY;

			//pomocné pole výstupních služebek jako reference
			List<IntervaloveD4> all_slc_out = new List<IntervaloveD4>();

			foreach (var slc in all_slc)
			{
				//pokud je služebka v rámci jednoho dne, tak se přidá do výstupního pole
				if (slc.Interval.Start.Date == slc.Interval.End.Date)
				{
					all_slc_out.Add(slc);
				}
				else
				{
					//služebka s překresem do jiného dne, necháme ji dojít jen do maximální délky dne, zbylou část převedeme k dalším dny
					double smena_for_day_min = 0;
					// With no DenPrislSmeny or no planned shift that day, the planned minutes stay
					// 0.
					if (slc.DenPrislSmeny is DateTime smena_for_day)
						plan_for_slc.TryGetValue(smena_for_day, out smena_for_day_min);

					//celkový odpracovaný čas ve všech záznamech, do dne kdy by měla skončit , aktuální stav
					double akt_cas_min_total = DataPrimarni
						.Where(aa => aa.Interval.Start.Date == slc.Interval.Start.Date && aa.Interval.End.Date == slc.Interval.Start.Date && aa.Interval.End <= slc.Interval.Start)
						.Where(bb => bb.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA)
						.Sum(bb => bb.Odpracovano.TotalMinutes);

					//časový rozdíl, kolik minut mě chybí v dni, do max. možné délky ve dne
					double rozdil_min = smena_for_day_min - akt_cas_min_total;

					//pojistka, kdyby moc dat, moc se priblizuje k max že by to přešlo max
					if (rozdil_min < 0)
						rozdil_min = 0;

					// The first part of a multi-day record is capped at what is left of the
					// planned day. Example: 480 planned, 240 already worked, start 12:00 gives an
					// end of 16:00.
					DateTime new_slc_end = slc.Interval.Start.AddMinutes(rozdil_min);

					//odektení prestávek
					double prest_min_plan = PrestavkySettings.PrvniIntervalPodleNastaveni.TotalMinutes;
					bool prest_bool = false;
					// The first break length is added only when the worked minutes exactly equal
					// the first-break interval setting. Example: 240 worked with a 240-minute
					// interval and a 30-minute break gives 16:30 instead of 16:00.
					if (akt_cas_min_total == prest_min_plan)
					{
						prest_bool = true;
						new_slc_end = new_slc_end.AddMinutes(PrestavkySettings.PrvniDelkaPodleNastaveni.TotalMinutes); //délka prestávek 
					}

					//zabránit uprava přesahu
					DateTime new_slc_end_max = (slc.Interval.End < new_slc_end) ? slc.Interval.End : new_slc_end;

					//služebka pro dané aktuální období
					var range = new TimeRange(slc.Interval.Start, new_slc_end_max, false);
					// True when the cap cut the record short, so the remainder must be spread over
					// the following days.
					bool range_pres_obd = new_slc_end_max < slc.Interval.End;

					// Passing prest_bool stops _vytvorSluzebkuProDen from adding the break time a
					// second time.
					_vytvorSluzebkuProDen(slc, range, all_slc_out, typ_prisl_sm, prest_bool);

					if (range_pres_obd)
					{
						//je tady minimálně jeden den nový, nemelo by ostávat polootevřené, všechen konec musí být zakryt, iterace už o den výš
						for (DateTime den = new_slc_end_max.Date.AddDays(1); den <= slc.Interval.End; den = den.AddDays(1))
						{
							//naplánovaná směna pro aktuální den
							var smena = Smeny.FirstOrDefault(aa => aa.DenPrisl == den);
							// Days without a planned shift get no part of the record.
							if (smena == null)
								continue;

							//nastavení začátku od začátku pracovní doby daný den
							DateTime range_start = den.AddMinutes(Zamestnanec.ParametryDochazky.Zac_smeny);
							// Each later day runs from the configured shift start for the shift's
							// length. On the record's last date it ends at the record's real end
							// instead.
							DateTime range_end = range_start.Add(smena.Delka);
							if (range_end.Date == slc.Interval.End.Date)
								range_end = slc.Interval.End;

							//od toho by se člověk mohl odchýlit, pokud by nastavil špatně začátek pracovní doby a tím by se vytížil nepotřebný iterací týhle metody v právě onom daném dni, kdy mám přeskočit protože by v tom dni už ostával 0 čas potřebný
							if (range_start >= range_end)
								continue;

							var range2 = new TimeRange(range_start, range_end, false);
							_vytvorSluzebkuProDen(slc, range2, all_slc_out, typ_prisl_sm);

							//proběhla služebka na aktuální dny bez ničeho, kontrola nuluje for
							if (range_end >= slc.Interval.End)
								break;
						}
					}
				}
			}


			// The originals are replaced only when at least one output exists. Single-day records
			// are carried over as the same objects.
			if (all_slc_out.Count > 0)
			{
				DataPrimarni.RemoveAll(aa => aa.KodStart == _kod_slc);
				DataPrimarni.AddRange(all_slc_out);
			}

			DataPrimarni.Where(aa => aa.KodStart == _kod_slc).ToList().ForEach((aa) => aa.KodKonec = _kodyOdchodu[0]);
		}

		private void _vytvorSluzebkuProDen(IntervaloveD4 vzor, TimeRange range, List<IntervaloveD4> cil, PRISL_SMENY_TYP prislSm, bool presBool = false)
		{
			// A null or non-positive range produces no record.
			if(range == null || range.Duration <= TimeSpan.Zero)
				return;

			var pom = new PrestavkyGenerovaniD4(OsCislo, CisloPom, Obdobi);
			// The generator splits the range into break-free intervals with their breaks. These
			// fill the new record's collections below.
			var interval_split = pom.Generuj(range);

			var nova_slc = new IntervaloveD4()
			{
				KodStart = vzor.KodStart,
				KodKonec = _kodyOdchodu[0],
				Interval = new TimeRange(range.Start, range.End, false),
				IdPozadavku = vzor.IdPozadavku,
				CPole1 = vzor.CPole1,
				CPole2 = vzor.CPole2,
				PracStr = vzor.PracStr,
				TypZaznamu = vzor.TypZaznamu,

				NocniIntervaly = new TimePeriodCollection(),
				OdpoledniIntervaly = new TimePeriodCollection(),
				BezPrestavekIntervaly = new TimePeriodCollection(),
				PrestavkyIntervaly = new TimePeriodCollection(),
			};

			foreach (var aa in interval_split)
			{
				if(aa.Interval != null)
					nova_slc.BezPrestavekIntervaly.Add(aa.Interval);

				if (aa.Prestavky != null && aa.Prestavky.Count > 0)
					nova_slc.PrestavkyIntervaly.Add(aa.Prestavky);
			}

			if (nova_slc.PrestavkyIntervaly.TotalDuration > TimeSpan.Zero && nova_slc.BezPrestavekIntervaly.Count > 0)
			{
				var nove_bez_prest = new TimePeriodCollection();

				var ProvozVsechPrest = new TimePeriodCollection();

				ProvozVsechPrest.AddAll(nova_slc.PrestavkyIntervaly);
				// A part that ends before the original record's end date is pushed later by the
				// total break minutes, unless breaks were already added by the caller. The
				// break-free intervals are not extended by this.
				if (nova_slc.Interval.End.Date != vzor.Interval.End.Date && presBool == false)
				{
					//je nutné předsunout konec o délku prestávek pro upravení služebky, protože už by mohl prosvitnout a nepočítat
					nova_slc.Interval.End = nova_slc.Interval.End.AddMinutes(ProvozVsechPrest.Sum(aa => aa.Duration.TotalMinutes));
				}

				//pokud jsou prestávky v serverovém neředěném intervalu, tak je nutných je vyřadit, tím se vytvoří nové podřezané intervaly bez prestávek

				var IntervalyProSubtract1 = new TimePeriodSubtractor<TimeRange>();
				foreach (var IntervalyProOdecist_1_aa in nova_slc.BezPrestavekIntervaly)
				{
					var interval_priprava = new TimeRange(IntervalyProOdecist_1_aa.Start, IntervalyProOdecist_1_aa.End);
					var TimeRangeList = new TimePeriodCollection() { interval_priprava };
					// Subtracting the breaks splits each break-free interval around them. Example:
					// 8:00-16:00 minus 12:00-12:30 gives 8:00-12:00 and 12:30-16:00.
					var mezera_vymaz = IntervalyProSubtract1.SubtractPeriods(TimeRangeList, ProvozVsechPrest, true);

					//jen proudem do výstupu
					foreach (var aa in mezera_vymaz)
					{
						nove_bez_prest.Add(aa);
					}
				}

				//už jen vše v obecném kontejneru přesunu do toho druhého , aby normální schéma čtených intervalů vyhovělo
				nova_slc.BezPrestavekIntervaly = nove_bez_prest;
			}

			// The day the record belongs to follows the shift-assignment setting. With any other
			// setting DenPrislSmeny is left unset.
			if (prislSm == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
			{
				nova_slc.DenPrislSmeny = range.Start.Date;
			}
			else if (prislSm == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
			{
				nova_slc.DenPrislSmeny = range.End.Date;
			}

			//tady služebku standardně vložím
			cil.Add(nova_slc);

			// Called only after the new record has been added to the output list.
			_vyk_cele_smeny_uprava(nova_slc);
		}
	}
}
