/*
 * Checks rest between worked blocks and weekly rest, then writes the computed attendance results
 * to the database. The rest check merges worked intervals from the surrounding period with per-day
 * blocks built by _odprac_smena. It subtracts them from one covering range to get the free gaps,
 * flags gaps that are too short, and stores each gap's length on the day the gap ends.
 * GetAndSaveZpracovani first builds summary rows through GetZpracovani, which also fills
 * DchZpracovani. It then saves the carry-overs and, only for an open period, replaces the stored
 * summary rows and saves DchZpracovani.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Obecne;
using AlriDor.Data;
using Itenso.TimePeriod;
using AlriDor.Funkce;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using System.Data;

namespace AlriDor.Dochazka.D4
{
	public partial class DochazkaD4Old : IDochazkaD4
	{
		List<DchChybaD4> _mezismenna_volna_chyby()
		{
			// Gives the error date: the end of the next worked block, or the end of the current
			// block when it is the last one (tr is null).
			Func<DchCistyVykazD4, TimeRange, DateTime> GetDatumTydneNaslOd = (cv, tr) =>
			{
				if (tr == null)
					return cv.Interval.End.Date;
				return tr.End.Date;
			};

			List<DchChybaD4> ret = new List<DchChybaD4>();
			List<DchCistyVykazD4> odprac_smeny = new List<DchCistyVykazD4>();
			_odprac_smena(ref odprac_smeny);
			List<DchCistyVykazD4> tmpLst = new List<DchCistyVykazD4>();
			tmpLst.AddRange(OdpracovaneIntervalyOkolniObdobi);
			tmpLst.AddRange(odprac_smeny);
			tmpLst = tmpLst.OrderBy(aa => aa.Interval.Start).ToList();
			// With no worked blocks there are no errors, and no day gets VolnoPredSmenouTS set.
			if (tmpLst.Count == 0)
				return ret;
			// The covering range starts at the earlier of the first block and the first shift. It
			// ends at the last block's end, or a week past the period's last day when the blocks
			// stop earlier, so trailing free time can still count as rest.
			DateTime dtmStart = tmpLst[0].Interval.Start;
			if (Smeny.Count > 0 && dtmStart > Smeny[0].Interval.Start)
				dtmStart = Smeny[0].Interval.Start;
			DateTime dtmEnd = tmpLst[tmpLst.Count - 1].Interval.End;
			if (dtmEnd < Obdobi.PosledniDen())
				dtmEnd = Obdobi.PosledniDen().AddDays(7);

			TimePeriodCollection inverse_dezult = new TimePeriodCollection() { new TimeRange(dtmStart, dtmEnd, false) };
			TimePeriodCollection period_col = new TimePeriodCollection(tmpLst.Select(aa => aa.Interval));
			TimePeriodSubtractor<TimeRange> subtractor = new TimePeriodSubtractor<TimeRange>();
			// The gaps left after subtraction are the free periods; a gap belongs to the block
			// whose End equals the gap's Start.
			var volno = subtractor.SubtractPeriods(inverse_dezult, period_col, true);

			for (int i = 0; i < tmpLst.Count; i++)
			{
				DchCistyVykazD4 odprac = tmpLst[i];
				TimeRange odprac_nasl = null;
				if (i + 1 < tmpLst.Count)
					odprac_nasl = tmpLst[i + 1].Interval;
				var mezisvolno = volno.FirstOrDefault(aa => aa.Start == odprac.Interval.End) ?? new TimeRange();
				// There are three tiers: a gap of at least MeziSmenami1 passes, a gap between
				// MeziSmenami2 and MeziSmenami1 may pass if compensated, and anything shorter is
				// an error.
				if (mezisvolno.Duration >= MezismennaVolnaSettings.MeziSmenami1)
				{
					//ok
				}
				else if (mezisvolno.Duration >= MezismennaVolnaSettings.MeziSmenami2 && mezisvolno.Duration < MezismennaVolnaSettings.MeziSmenami1)
				{
					// Age is taken at the block's start date; at 18 or under a shortened rest is
					// never compensated and always counts as an error.
					if (F_RodneCislo.Vek(Zamestnanec.Os_cislo, odprac.Interval.Start.Date) <= 18)
					{
						ret.Add(new DchChybaD4() { Datum = GetDatumTydneNaslOd(odprac, odprac_nasl).Date, Cas = GetDatumTydneNaslOd(odprac, odprac_nasl), Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.MezismenneVolnoNesplneno });
					}
					else
					{
						var volno_nasl_den = volno.FirstOrDefault(aa => aa.Start == odprac_nasl.End) ?? new TimeRange();
						// The shortfall must be added to the gap after the next block. For
						// example, with MeziSmenami1 at 11 h and a 9 h gap, ppp is 2 h, so the
						// next gap needs at least 13 h.
						TimeSpan ppp = MezismennaVolnaSettings.MeziSmenami1 - mezisvolno.Duration;
						if (volno_nasl_den.Duration > TimeSpan.Zero && volno_nasl_den.Duration >= MezismennaVolnaSettings.MeziSmenami1 + ppp)
						{
							//OK
						}
						else
						{
							ret.Add(new DchChybaD4() { Datum = odprac_nasl.End.Date, Cas = odprac_nasl.End, Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.MezismenneVolnoNesplneno });
						}
					}
				}
				else
				{
					ret.Add(new DchChybaD4() { Datum = GetDatumTydneNaslOd(odprac, odprac_nasl).Date, Cas = GetDatumTydneNaslOd(odprac, odprac_nasl), Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.MezismenneVolnoNesplneno });
				}
			}


			// For weekly rest, each block opens a 7-day window from its start. It passes if gaps
			// of at least TydenniOdpocinek1 touching the window overlap it for at least that long.
			for (int i = 0; i < tmpLst.Count; i++)
			{
				DchCistyVykazD4 odprac = tmpLst[i];
				DateTime den = odprac.Interval.Start;
				TimeRange tmr_tyden = new TimeRange(den, odprac.Interval.Start.AddDays(7), false);
				var tmp1 = volno.Where(aa => ((aa.Start <= tmr_tyden.End && aa.Start >= tmr_tyden.Start) || (aa.End >= tmr_tyden.Start && aa.End <= tmr_tyden.End)) && aa.Duration >= MezismennaVolnaSettings.TydenniOdpocinek1);
				if (tmp1.Count() > 0)
				{
					TimePeriodCollection tmp_tpc = new TimePeriodCollection();
					tmp_tpc.AddAll(tmp1);
					tmp_tpc.Add(tmr_tyden);
					if (new TimePeriodIntersector<TimeRange>().IntersectPeriods(tmp_tpc, true).Duration >= MezismennaVolnaSettings.TydenniOdpocinek1)
						continue;
				}
				// If the 7-day test fails, the fallback is a 14-day window that needs
				// TydenniOdpocinek2.
				TimeRange tmr_2tydny = new TimeRange(den, odprac.Interval.Start.AddDays(14), false);
				var tmp2 = volno.Where(aa => ((aa.Start <= tmr_2tydny.End && aa.Start >= tmr_2tydny.Start) || (aa.End >= tmr_2tydny.Start && aa.End <= tmr_2tydny.End)) && aa.Duration >= MezismennaVolnaSettings.TydenniOdpocinek2);

				if (tmp2.Count() > 0)
				{
					TimePeriodCollection tmp_tpc = new TimePeriodCollection();
					tmp_tpc.AddAll(tmp2);
					tmp_tpc.Add(tmr_2tydny);
					if (new TimePeriodIntersector<TimeRange>().IntersectPeriods(tmp_tpc, true).Duration >= MezismennaVolnaSettings.TydenniOdpocinek2)
						continue;
				}
				// The error is dated on the latest DenPrislSmeny not after the 7-day window's end.
				// The FindIndex check keeps one weekly-rest error per date.
				DateTime datum = tmpLst.Where(aa => aa.DenPrislSmeny <= tmr_tyden.End).OrderByDescending(aa => aa.DenPrislSmeny).FirstOrDefault()?.DenPrislSmeny ?? default(DateTime);
				if (datum > default(DateTime) && ret.FindIndex(aa => aa.Datum == datum && aa.Chyba == PruchodZobrazeniD4.PruchodD4TypChyby.TydenniVolnoNesplneno) == -1)
				{
					ret.Add(new DchChybaD4() { Datum = datum, Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.TydenniVolnoNesplneno });
				}
			}
			foreach (var ttt in volno)
			{
				// Only days present in DataPoDnech get the gap length. The first error of any type
				// dated that day is attached to it.
				var idx = DataPoDnech.Dny.FindIndex(aa => aa.Den == ttt.End.Date);
				if (idx > -1)
				{
					DataPoDnech.Dny[idx].VolnoPredSmenouTS = ttt.Duration;
					var idx_cht = ret.FindIndex(aa => aa.Datum == ttt.End.Date);
					if (idx_cht > -1)
						DataPoDnech.Dny[idx].MezismenneVolnoChyba = ret[idx_cht];
				}
			}
			// Errors are filtered to DatOd..DatDo only after the day data is filled, so blocks
			// from the surrounding period serve as context only.
			return ret.Where(aa => aa.Datum <= DatDo && aa.Datum >= DatOd).ToList();
		}

		/// <summary>
		/// Builds one block per day, from the first to the last clean interval whose KodStart is a
		/// worked code. It relies on CisteIntervaly being in time order and skips a day when that
		/// start or end is null.
		/// </summary>
		void _odprac_smena(ref List<DchCistyVykazD4> odrac_smeny)
		{
			List<int> odpr_kody = this._dch_kody.Where(aa => aa.IsOdprac).Select(aa => aa.Vyr_kod).ToList() ?? new List<int>();
			foreach (DenD4 den in this.DataPoDnech.Dny)
			{
				List<PruchodD4> tmp = den.CisteIntervaly.Where(aa => odpr_kody.Contains(aa.KodStart))?.ToList() ?? new List<PruchodD4>();
				if (tmp.Count() > 0 && tmp[0].Start != null && tmp[tmp.Count() - 1].End != null)
				{
					odrac_smeny.Add(new DchCistyVykazD4(this.OsCislo, CisloPom) { Prizn = DchCistyVykazTyp.odprinter, Interval = new TimeRange(tmp[0].Start.Value, tmp[tmp.Count() - 1].End.Value), DenPrislSmeny = den.Den });
				}
			}
		}

		public void GetAndSaveCistyVykaz()
		{
			// The batch size comes from configuration and is capped at 60; a value of 0 or 1 means
			// rows are inserted one at a time.
			int cnt = AppConfiguration.GetAppSetting<int>("DchCistyVykazInsertCount", 0);
			if (cnt > 60)
				cnt = 60;
			string table = string.Empty;
			if (PrepocetPrescasuACistehoVykazu)
			{
				// When the _z table holds no rows for this employee and date range, rows go to
				// dch_cisty_vykaz; otherwise they go to dch_cisty_vykaz_z.
				if (SqlPrikaz.ExecuteScalar<int>($"select count(*) from dch_cisty_vykaz_z where os_cislo={OsCislo} and cislo_pom={CisloPom} and datum between '{F_DateTime.DateTimeToString10(DatOd)}' and '{F_DateTime.DateTimeToString10(DatDo)}'", 0) == 0)
				{
					table = "dch_cisty_vykaz";
				}
				else
				{
					table = "dch_cisty_vykaz_z";
				}
			}
			// Stored errors and statement rows for the period are deleted first, so a rerun
			// replaces rows instead of duplicating them.
			DchChybaD4.DbDelete(OsCislo, CisloPom, this.Obdobi);
			new DchCistyVykazD4(OsCislo, CisloPom).DbDelete(Obdobi, Obdobi.PosledniDen(), table);
			List<DchCistyVykazD4> data2Save = GetCistyVykaz();
			if (cnt <= 1)
			{
				data2Save.ForEach(aa => { aa.DbInsert(table); });
			}
			else
			{
				List<Tuple<string, ParametryPrikazu>> pars = new List<Tuple<string, ParametryPrikazu>>();
				int idx = 0;
				// idx is passed by ref and shared across all rows while each row appends its SQL
				// text and parameters to pars.
				data2Save.ForEach(aa => { aa.CreateInsert(ref idx, pars); });
				int take = cnt;
				// With 130 statements and cnt 60, this sends batches of 60, 60 and 10. Each batch
				// is joined with ';' and its parameters are merged into one command.
				for (int i = 0; i < pars.Count; i += take)
				{
					List<Tuple<string, ParametryPrikazu>> to_save = new List<Tuple<string, ParametryPrikazu>>();
					to_save.AddRange(pars.Skip(i).Take(take).ToList());
					var sql = string.Join(";", to_save.Select(aa => aa.Item1));
					if (string.IsNullOrEmpty(sql))
						break;
					ParametryPrikazu param = new ParametryPrikazu();
					to_save.Select(aa => aa.Item2).ToList().ForEach(bb => { param.AddRange(bb); });
					SqlPrikaz.ExecuteNonQuery(sql, false, param);
				}
			}
			PrescasySumyToDchZpracovani();
		}

		public List<PrtlPrescasyD4Res> GetPrescasyKPrevodu()
		{
			return PrescasyKPrevodu;
		}

		public void GetAndSavePrescasyKPrevodu()
		{
			DateTime nasl_obd = _naslObdobi();
			// Rows for the next period are deleted before PrescasyKPrevodu is inserted, so
			// repeated runs do not accumulate.
			PrtlPrescasyD4Res.DbDelete(OsCislo, CisloPom, nasl_obd);
			PrescasyKPrevodu.ForEach(aa =>
			{
				aa.DbInsert(OsCislo, CisloPom, aa, nasl_obd);
			});
		}

		public List<PrtlPrescasyD4Res> GetPraceVeSvatekKPrevodu()
		{
			return SvatkyKPrevodu;
		}

		public void GetAndSavePraceVeSvatekKPrevodu()
		{
			DateTime nasl_obd = _naslObdobi();
			// Holiday work for the next period is replaced in the same delete-then-insert way.
			Prtl_prescasy.DeleteOdprSv(OsCislo, CisloPom, nasl_obd);
			SvatkyKPrevodu.ForEach(aa =>
			{
				Prtl_prescasy.InsertOdprSv(OsCislo, CisloPom, aa.Datum, aa.PracStr, aa.Delka, nasl_obd);
			});
		}

		public void GetAndSaveZpracovani()
		{

			// The summary is computed before the carry-overs are saved, and the carry-overs are
			// saved even for a closed period.
			List<Dch_SumaceD4> dat_zpracovani = GetZpracovani();

			GetAndSavePrescasyKPrevodu();
			GetAndSavePraceVeSvatekKPrevodu();



			// For a closed period nothing below runs, including the Organizer call and setting
			// ZpracovaniProvedeno.
			if (UzavreneObdobi)
				return;

			Dch_SumaceD4.DbDelete(OsCislo, CisloPom, Obdobi);
			dat_zpracovani.ForEach(aa =>
			{
				Dch_SumaceD4.DbInsert(aa);
			});
			DchZpracovani.DbInsertOrUpdate();
			DchZpracovani.UpdateCasZprac();
			Organizer.DochazkaVypocet(OsCislo, CisloPom, Obdobi);
			ZpracovaniProvedeno = true;
		}

		public List<Dch_SumaceD4> GetZpracovani()
		{
			List<Dch_SumaceD4> ret = new List<Dch_SumaceD4>();
			try
			{
				// Overtime sums are calculated first; PrescasySumy is read near the end for
				// PrescasSumaRok.
				PrescasySumyVypocet();
				ret.AddRange(_smennePriplZpracovat());
				ret.AddRange(_pohotovostiZpracovat());
				ret.AddRange(_absenceZpracovat());
				ret.AddRange(_pripl_svatek_zpracovat());
				ret.AddRange(ZpracOdpracDobuAPrescasy());
				ret.AddRange(_narizene_prescasy());
				ret.AddRange(_priplatkySobotaNedeleZpracovat());
				ret.AddRange(_stravenkyZpracovat());
				// Every collected row is completed by Doplnit before DchZpracovani is built.
				ret.ForEach(aa => { aa.Doplnit(this, true);
				});
				DchZpracovani = new DchZpracovani(OsCislo, CisloPom, _od.PrvniDen());
				DchZpracovani.PlnyFondPodleZakUvazku = TimeSpan.FromMinutes(GetPlnyFond());
				DchZpracovani.FondPrac = TimeSpan.FromMinutes(Smeny.Where(aa => !aa.Svatek).Sum(aa => aa.Delka.TotalMinutes));
				DchZpracovani.FondSvat = TimeSpan.FromMinutes(Smeny.Where(aa => aa.Svatek).Sum(aa => aa.Delka.TotalMinutes));
				DchZpracovani.Absence = this.DataPoDnech.Sumy.AbsenceTS;
				DchZpracovani.Odpracovano = this.DataPoDnech.Sumy.OdpracTS;
				DchZpracovani.Rozdil = this.DataPoDnech.Sumy.RozdilTS;
				var lim_nepl = PrescasySetting.LimitNeplacenych;
				if (lim_nepl != null && lim_nepl > 0)
					DchZpracovani.NeplacPrLimitRocni = TimeSpan.FromMinutes((int)lim_nepl);
				
				// NeplacPrAkt is set only in the month where the balancing period ends.
				if (PrescasySetting.VyrovnavaciObdobi.KonecVO.PosledniDen() == DatDo.PosledniDen())
				{
					DchZpracovani.NeplacPrAkt = TimeSpan.FromMinutes(PrescasyPrepare.DelkaCerpanoLimitNeplacenych ?? 0);
				}
				DchZpracovani.NarizenyPrescas = TimeSpan.FromMinutes(NarizenyPrescasListAllMesic.Sum(aa => aa.DelkaKProplaceni));
				// Holiday work is the sum of hours on rows with wage code 217.
				DchZpracovani.OdprSvatek = TimeSpan.FromHours((double)ret.Where(aa => aa.MzdKod == 217).Sum(aa => aa.Hodiny ?? 0));
				DchZpracovani.PrPrevedeno = TimeSpan.FromMinutes(PrescasyPrevedene.Sum(aa => aa.Delka));
				DchZpracovani.PrProplaceno = TimeSpan.FromHours((double)ret.Where(aa => aa.Typ == DchCistyVykazTyp.prescas).Sum(aa => aa.Hodiny ?? 0));
				if (DchZpracovani.Rozdil.TotalMinutes > 0)
				{
					// The part of a positive Rozdil up to the full legal fund is capped at the
					// full fund minus FondPrac and FondSvat. For example, a 9600 min full fund and
					// 8400 min scheduled give a limit of 1200. A Rozdil of 1500 then gives 1200,
					// 600 gives 600, and a negative limit gives 0.
					var limit = (int)DchZpracovani.PlnyFondPodleZakUvazku.TotalMinutes - (int)(DchZpracovani.FondPrac.TotalMinutes + DchZpracovani.FondSvat.TotalMinutes);
					int do_plnyfond = 0;
					if (DchZpracovani.Rozdil.TotalMinutes > limit)
					{
						do_plnyfond = limit;
					}
					else
						do_plnyfond = (int)DchZpracovani.Rozdil.TotalMinutes;
					if (do_plnyfond <= 0)
						do_plnyfond = 0;
					DchZpracovani.NadFondDoPlnohoZakonnehoFond = TimeSpan.FromMinutes(do_plnyfond);
				}
				DchZpracovani.PrescasSumaRok = TimeSpan.FromMinutes(PrescasySumy.DelkaSumaZaRok ?? 0);
			}
			catch (Exception)
			{
				throw;
			}
			return ret;
		}


		List<Dch_SumaceD4> _stravenkyZpracovat()
		{
			List<Dch_SumaceD4> ret = new List<Dch_SumaceD4>();
			// No voucher row is produced without entitlement or without writing to payroll.
			if (!StravenkySetting.NarokNaStrav || !StravenkySetting.ZapisDoMezd)
				return ret;
			if (this.DataPoDnech == null)
				throw new Exception("DataPoDnech nebyla naplněna, proto jsou nedostupná");
			// Only days with a voucher count contribute; Castka is Sazba times the total, so 20
			// vouchers at 100 give 2000.
			int cnt_stravenky = this.DataPoDnech.Dny.Where(aa => aa.Stravenky.HasValue).Sum(aa => aa.Stravenky) ?? 0;
			if (cnt_stravenky > 0)
			{
				ret.Add(new Dch_SumaceD4() { MzdKod = StravenkySetting.Kod, PracStr = Zamestnanec.PracPom.Prac_str, Typ = DchCistyVykazTyp.stravenky, Dny = cnt_stravenky, DatOd = DatOd, DatDo = DatDo, Castka = StravenkySetting.Sazba * cnt_stravenky });
			}

			return ret;
		}

		List<Dch_SumaceD4> _narizene_prescasy()
		{
			// Covers ordered overtime for the whole month; the other arguments are fixed flags for
			// _proplatitPrescasy.
			return _proplatitPrescasy(NarizenyPrescasListAllMesic, false, SumaPrescasuEnum.nic, true);
		}
	}
}
