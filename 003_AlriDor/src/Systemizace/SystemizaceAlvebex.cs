/*
 * Derives a supervisor hierarchy from employee notes stored under program "POMERY" and heading
 * "BOSSNUM". A supervisor is the personal number parsed from an employee's note, and subordinates
 * are employees whose note holds the given personal number, collected recursively unless only
 * direct ones are wanted.
 */
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using System;
using System.Collections.Generic;

namespace AlriDor.Systemizace
{
	// #25040 Systemizace podle poznámek zaměstnanců
	public class SystemizaceAlvebex
	{
		const string _hlavicka = "BOSSNUM";
		const string _prog_jmeno = "POMERY";

		public List<OSC_POMER> GetNadrizene(OSC_POMER oscis_pom, Boolean zastupy)
		{
			return GetNadrizene(oscis_pom, DateTime.Now.Date, zastupy);
		}

		public List<OSC_POMER> GetNadrizene(OSC_POMER oscis_pom, DateTime datum, Boolean zastupy)
		{
			List<OSC_POMER> retVal = new List<OSC_POMER>();
			decimal bossAd;
			// A missing or non-decimal note gives an empty list; the returned entry carries only
			// the personal number.
			if (decimal.TryParse(Poznamky.Get(oscis_pom.Os_cislo, oscis_pom.Cislo_pom, _prog_jmeno, _hlavicka), out bossAd))
			{
				retVal.Add(new OSC_POMER
				{
					Os_cislo = bossAd
				});
			}
			return retVal;
		}

		public List<OSC_POMER> GetPodrizene(OSC_POMER oscis_pom, DateTime datum, Boolean jenPrime, Boolean zastupy)
		{
			List<OSC_POMER> retVal = new List<OSC_POMER>();
			get_podrizene(ref retVal, oscis_pom, datum, jenPrime);
			return retVal;

		}

		private void get_podrizene(ref List<OSC_POMER> result, OSC_POMER oscis_pom, DateTime datum, bool jenPrime)
		{

			List<OSC_POMER> oscCisla;
			oscCisla = Poznamky.GetZamSPoznamkou1Radek(_prog_jmeno, _hlavicka, oscis_pom.Os_cislo.ToString());
			foreach (var oscCislo in oscCisla)
			{
				// An employee whose note names themselves would recurse forever, so this raises a
				// notice instead.
				if (oscCislo.Os_cislo == oscis_pom.Os_cislo)
				{
					throw new Exceptions.NoticeException(string.Format("CHYBNÁ HODNOTA BOSSNUM: oč {0} čp {1} má jako nadřízeného sám sebe!", oscCislo.Os_cislo, oscCislo.Cislo_pom));
				}
			}
			result.AddRange(oscCisla);
			// Full depth is collected by recursing into each direct subordinate, appending
			// depth-first into the shared result list.
			if (!jenPrime)
			{
				foreach (var oscCislo in oscCisla)
				{
					get_podrizene(ref result, oscCislo, datum, jenPrime);
				}
			}
		}

	}
}
