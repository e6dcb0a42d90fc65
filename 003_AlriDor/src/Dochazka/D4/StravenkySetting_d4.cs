/*
 * Holds the meal voucher settings of one employee's attendance record. These are the contribution
 * code, type, rate and two worked-time thresholds. Vypocet turns one day's worked time into a
 * count of 0, 1 or 2 vouchers. The customer-aware constructor reads the code, rate and thresholds
 * from the employee's attendance parameters. NarokNaStrav and NarokPodleOdpracDoby decide whether
 * vouchers are offered at all, based on the thresholds and how long the employee has been on
 * record. StravenkySettingD4Eltavel reuses the default constructor but makes ZapisDoMezd always
 * read false.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AlriDor.Dochazka.D4
{
	public class StravenkySettingD4 : BaseSettingD4
	{
		public int? Kod { get; set; }

		public TypStravnehoEnum TypPrispevku { get; internal set; }

		public decimal? Sazba { get; private set; }
		public TimeSpan? JednaStravenkaPoOdpracDobe { get; internal set; }

		public TimeSpan? DruhaStravenkaPoOdpracDobe { get; internal set; }
		public SazbyStravnehoDochazkaD4 StravneMimoSmenuANaSLCSetting { get; internal set; }

		public virtual Boolean NarokNaStrav
		{
			get
			{
				if (NarokPodleOdpracDoby)
				{
					// NarokNaStrav is true only if the tenure rule passes and at least one
					// threshold is above zero. A null first threshold compares as false.
					return (JednaStravenkaPoOdpracDobe > TimeSpan.Zero ||
						(DruhaStravenkaPoOdpracDobe ?? TimeSpan.Zero) > TimeSpan.Zero);
				}
				return false;
			}
		}

		/// <summary>Vrací, zda se mají na dochozce stravenky navrhnout.
		/// (Na základě parametru Mesce v evidenci pro nárok na stravenky.)</summary>
		public virtual Boolean NarokPodleOdpracDoby
		{
			get
			{
				Boolean res = true;
				if (ParametryDochazky.MES_V_EVIDENCI_PRO_NAROK_STRAV > 0)
				{
					// osoba je v evidenci dostatečně dlouho
					if (Dochazka.Zamestnanec.Datum_nastupu.HasValue)
					{
						// Example: start date 15 January, a 3-month parameter and a 5-day
						// tolerance. This gives d1 = 15 April and d2 = 11 April. If Obdobi is
						// before 11 April, there is no claim.
						DateTime d1 = Dochazka.Zamestnanec.Datum_nastupu.Value.AddMonths(ParametryDochazky.MES_V_EVIDENCI_PRO_NAROK_STRAV);
						DateTime d2 = (d1.AddDays((ParametryDochazky.MES_V_EVIDENCI_PRO_NAROK_STRAV_TOLERANCE_DNI - 1) * -1));

						if (d2.Date > Dochazka.Obdobi)
						{
							res = false;
						}
					}
				}
				return res;
			}
		}

		/// <summary>
		/// Returns the voucher count as the first item. The second item is null on every path.
		/// </summary>
		public virtual (int, decimal?) Vypocet(DenD4 den)
		{
			// For the VELNEVIO customer, any SC vouchers already on the day give 0. Otherwise,
			// business-trip worked time is added in full before the comparison with the first
			// threshold.
			if (Zakaznik.IsCurrent("VELNEVIO"))
			{
				TimeSpan odDochazy = den.OdpracProStravTS;
				if (den.StravenkySC > 0)
				{
					return (0, null);
				}
				odDochazy += den.OdpracProStravneSlcTS;
				if (odDochazy >= JednaStravenkaPoOdpracDobe)
				{
					// This collects absence intervals from primary records of half-day or full-day
					// holiday up to this day. Only intervals lasting exactly half the day's fund
					// count, for example 240 minutes when the fund is 8 hours.
					var pulIntervalyDovolena = ((DochazkaD4)Dochazka).DataPrimarni.Where(aa => aa.DenPrislSmeny <= den.Den && (aa.KodStart == Globals.DchKody.KodDovolPulDen || aa.KodStart == Globals.DchKody.KodDovolCelyDen))
						.SelectMany(aa => aa.AbsenceIntervaly)
						.Where(aa => aa.Duration == TimeSpan.FromMinutes(den.FondTS.TotalMinutes / 2)).OrderByDescending(aa => aa.Start).ToList() ?? new List<ITimePeriod>();
					var pulIntervalDoDny = pulIntervalyDovolena.Where(aa => aa.Start.Date == den.Den.Date).ToList();
					if(pulIntervalDoDny == null || pulIntervalDoDny.Count == 0)
					{
						return (1, null);
					}
					// If such a half interval starts on this day, the total count across the days
					// decides the result. An odd count gives 1 voucher and an even count gives 0.
					return (pulIntervalyDovolena.Count().IsEven() ? 0 : 1, null);
				}
				return (0, null);
			}
			// When the out-of-shift setting applies and the day has no fund, no vouchers are
			// given.
			if ((StravneMimoSmenuANaSLCSetting?.LzeAplikovatMimoSmenu() ?? false) && den.FondTS == TimeSpan.Zero)
			{
				return (0, null);
			}
			TimeSpan odpracProStrav = den.OdpracProStravTS;
		
			if (den.OdpracProStravneSlcTS > TimeSpan.Zero)
			{
				if (StravneMimoSmenuANaSLCSetting.Modul_SLUZCESTY)
				{
					// If the business-trip module is active and a travel rate above zero exists
					// for the trip hours, the day gets 0 vouchers.
					if (StravneMimoSmenuANaSLCSetting.GetSazbu(den.Den, "", (decimal)den.OdpracProStravneSlcTS.TotalHours, out _, false) > 0)
					{
						return (0, null);
					}
				}
				else if (den.OdpracProStravneSlcTS.TotalHours < 5)
				{
					// Without that module, trip time is counted as worked time only when it is
					// under 5 hours.
					odpracProStrav += den.OdpracProStravneSlcTS;

				}
			}

			// The second threshold is tested first. The extra check stops a null or zero threshold
			// from granting vouchers. Example: thresholds of 4 h and 11 h with 6 h worked plus 3 h
			// of trip time give 9 h, which yields 1.
			if (odpracProStrav >= DruhaStravenkaPoOdpracDobe && (DruhaStravenkaPoOdpracDobe ?? TimeSpan.Zero) > TimeSpan.Zero)
			{
				return (2, null);
			}
			if (odpracProStrav >= JednaStravenkaPoOdpracDobe && (JednaStravenkaPoOdpracDobe ?? TimeSpan.Zero) > TimeSpan.Zero)
			{
				return (1, null);
			}
			return (0, null);
		}

		public virtual Boolean ZapisDoMezd { get; set; }

		/// <summary>
		/// Stores all values exactly as given, without any customer-specific lookup.
		/// </summary>
		public StravenkySettingD4(IDochazkaD4 doch, TypStravnehoEnum typ_prispevku, int? kod, decimal? sazba, TimeSpan? jedna_strav_po, TimeSpan? druha_strav_po, SazbyStravnehoDochazkaD4 stravne_mimo_smenu) : base(doch)
		{
			Kod = kod;
			TypPrispevku = typ_prispevku;
			Sazba = sazba;
			JednaStravenkaPoOdpracDobe = jedna_strav_po;
			DruhaStravenkaPoOdpracDobe = druha_strav_po;
			StravneMimoSmenuANaSLCSetting = stravne_mimo_smenu;
		}

		/// <summary>Konstruktor pro výchozí nastavení.</summary>
		/// <remarks>Aplikace by měla nastavovat hodnoty s uvědoměním o konkrétním zákazníkovi.
		/// Ostatní implementace by měly dostat kód už s přednastaveným zákaznickým nastavením, ale stejně je hlavní atribut public setter.</remarks>
		public StravenkySettingD4(IDochazkaD4 doch, SazbyStravnehoDochazkaD4 stravne_mimo_smenu) : base(doch)
		{
			string stravovani_prac;
			// In SR, the worker's meal code "p" selects the meal-contribution code and price,
			// while "a" selects the meal-allowance code and price. Any other code leaves Kod and
			// Sazba null.
			if (Zakaznik.IsSR())
			{
				stravovani_prac = AlriDor.Funkce.Pracovnik.GetStravovani(Dochazka.OsCislo);
				if (stravovani_prac == "p")
				{
					Kod = PrenosDochazky.StravnyPrispKod(Dochazka.Zamestnanec);
					TypPrispevku = TypStravnehoEnum.FinancniPrispevek;
					Sazba = Dochazka.Zamestnanec.ParametryDochazky.CenaPrispStrav;
				}
				else if (stravovani_prac == "a")
				{
					Kod = PrenosDochazky.StravneKod(Dochazka.Zamestnanec);
					TypPrispevku = TypStravnehoEnum.FinancniPrispevek;
					Sazba = Dochazka.Zamestnanec.ParametryDochazky.CenaStravneho;
				}
			}
			else
			{
				// Outside SR, TypPrispevku is not set here and keeps its default enum value.
				Kod = PrenosDochazky.StravneKod(Dochazka.Zamestnanec);
				Sazba = Dochazka.Zamestnanec.ParametryDochazky.CenaStravneho;
			}
			if (Dochazka.Zamestnanec.ParametryDochazky.Stravne1Po > 0)
			{
				// The parameters are in minutes, so for example 240 becomes a 4-hour threshold.
				JednaStravenkaPoOdpracDobe = TimeSpan.FromMinutes(Dochazka.Zamestnanec.ParametryDochazky.Stravne1Po);
			}
			if (Dochazka.Zamestnanec.ParametryDochazky.Stravne1Po > 0)
			{
				DruhaStravenkaPoOdpracDobe =TimeSpan.FromMinutes(Dochazka.Zamestnanec.ParametryDochazky.Stravne2Po);
			}

			if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
			{
				ZapisDoMezd = false;
			}
			else
			{
				ZapisDoMezd = true;
			}

				StravneMimoSmenuANaSLCSetting = stravne_mimo_smenu;
		}
	}

	public class StravenkySettingD4Eltavel : StravenkySettingD4
	{
		public StravenkySettingD4Eltavel(IDochazkaD4 doch, SazbyStravnehoDochazkaD4 sazby) : base(doch, sazby)
		{ }
		/// <summary>
		/// The setter is inherited and still stores the value, but the getter always returns false.
		/// </summary>
		public override bool ZapisDoMezd => false;

	}
}
