/*
 * Rounds, truncates, formats and converts money amounts, reading Globals.KodMeny at each call: for
 * "EUR" amounts keep two decimal places, for any other code whole units. The Sym variants work on
 * the absolute value and then restore the sign, so DoluSym moves toward zero and NahoruSym away
 * from zero. Dolu moves toward negative infinity and Nahoru toward positive infinity. Overloads
 * with a place count build the power of ten through double Math.Pow. Currency conversion is handed
 * to Obecne.MenaPrevod.
 */
using System;
using AlriDor.Extensions;
namespace AlriDor
{
	public class TCastka
	{
		public static decimal Truncate(decimal adc_castka, int ai_desmist)
		{
			// Truncates toward zero at the given place: for 12.3456 and 2 places, num is 100 and
			// 1234.56 truncates to 1234, giving 12.34, while -12.3456 gives -12.34. A large place
			// count can push the product past decimal's range and throw OverflowException.
			decimal num = Convert.ToDecimal(Math.Pow(10.0, (double)ai_desmist));
			return decimal.Truncate(adc_castka * num) / num;
		}

		public static string SymbolMeny
		{
			get
			{
				if (Globals.KodMeny == "EUR")
				{
					return "€";
				}
				else
				{
					return "Kč";
				}
			}
		}
		/// <summary>
		/// EUR example: -12.349 becomes 12.349, truncates to 12.34 and returns as -12.34; in whole
		/// units 7.9 gives 7.
		/// </summary>
		public static decimal DoluSym(decimal adc_castka)
		{
			bool negativ = adc_castka < 0;
			if (negativ) adc_castka = -1 * adc_castka;
			decimal res;
			if (Globals.KodMeny == "EUR")
			{
				res = decimal.Truncate(adc_castka * 100) / 100;
			}
			else
			{
				res = decimal.Truncate(adc_castka);
			}
			if (negativ) res = -1 * res;
			return res;
		}
		public static decimal DoluSym(decimal adc_castka, int ai_desmist)
		{
			bool negativ = adc_castka < 0;
			if (negativ) adc_castka = -1 * adc_castka;
			decimal res;
			decimal num = Convert.ToDecimal(Math.Pow(10.0, (double)ai_desmist));
			res = decimal.Truncate(adc_castka * num) / num;
			if (negativ) res = -1 * res;
			return res;
		}
		/// <summary>
		/// Rounds toward negative infinity: positive amounts are only truncated, and a negative
		/// amount that lost a fraction steps one unit further down. EUR example: -12.341 truncates
		/// to -12.34, is below it, so the result is -12.35; in whole units -3.2 gives -4.
		/// </summary>
		public static decimal Dolu(decimal adc_castka)
		{
			decimal trunc, res;
			if (Globals.KodMeny == "EUR")
			{
				trunc = decimal.Truncate(adc_castka * 100) / 100;
				if (adc_castka < 0 && adc_castka < trunc)
				{
					res = trunc - 0.01M;
				}
				else
				{
					res = trunc;
				}
			}
			else
			{
				trunc = decimal.Truncate(adc_castka);
				if (adc_castka < 0 && adc_castka < trunc)
				{
					res = trunc - 1;
				}
				else
				{
					res = trunc;
				}
			}
			return res;
		}
		public static decimal Dolu(decimal adc_castka, int ai_desmist)
		{
			if (adc_castka >= 0)
			{
				return Truncate(adc_castka, ai_desmist);
			}
			decimal trunc;
			decimal num = Convert.ToDecimal(Math.Pow(10.0, (double)ai_desmist));
			trunc = Truncate(adc_castka, ai_desmist);
			// Only a negative value whose fraction was cut reaches here: for -1.234 at 2 places,
			// trunc is -1.23 and the result is -1.24.
			if (adc_castka < trunc)
			{
				return trunc - 1 / num;
			}
			else
			{
				return trunc;
			}
		}
		/// <summary>
		/// Rounds away from zero: EUR -12.341 turns into 12.341, rises to 12.35 and returns as
		/// -12.35; in whole units 4.1 gives 5.
		/// </summary>
		public static decimal NahoruSym(decimal adc_castka)
		{
			bool negativ = adc_castka < 0;
			if (negativ) adc_castka = -1 * adc_castka;
			decimal trunc, res;
			if (Globals.KodMeny == "EUR")
			{
				trunc = decimal.Truncate(adc_castka * 100) / 100;
				if (adc_castka > trunc)
				{
					res = trunc + 0.01M;
				}
				else
				{
					res = trunc;
				}
			}
			else
			{
				trunc = decimal.Truncate(adc_castka);
				if (adc_castka > trunc)
				{
					res = trunc + 1;
				}
				else
				{
					res = trunc;
				}
			}
			if (negativ) res = -1 * res;
			return res;
		}
		/// <summary>
		/// Rounds toward positive infinity, because truncation already moves negatives up: EUR
		/// -12.349 truncates to -12.34 and stays there, while 12.341 rises to 12.35.
		/// </summary>
		public static decimal Nahoru(decimal adc_castka)
		{
			decimal trunc, res;
			if (Globals.KodMeny == "EUR")
			{
				trunc = decimal.Truncate(adc_castka * 100) / 100;
				if (adc_castka > trunc)
				{
					res = trunc + 0.01M;
				}
				else
				{
					res = trunc;
				}
			}
			else
			{
				trunc = decimal.Truncate(adc_castka);
				if (adc_castka > trunc)
				{
					res = trunc + 1;
				}
				else
				{
					res = trunc;
				}
			}
			return res;
		}
		public static decimal NahoruSym(decimal adc_castka, int ai_desmist)
		{
			bool negativ = adc_castka < 0;
			if (negativ) adc_castka = -1 * adc_castka;
			decimal trunc, res;
			decimal num = Convert.ToDecimal(Math.Pow(10.0, (double)ai_desmist));
			trunc = decimal.Truncate(adc_castka * num) / num;
			if (adc_castka > trunc)
			{
				res = trunc + 1 / num;
			}
			else
			{
				res = trunc;
			}
			if (negativ) res = -1 * res;
			return res;
		}
		public static decimal Nahoru(decimal adc_castka, int ai_desmist)
		{
			decimal trunc, res;
			decimal num = Convert.ToDecimal(Math.Pow(10.0, (double)ai_desmist));
			trunc = decimal.Truncate(adc_castka * num) / num;
			if (adc_castka > trunc)
			{
				res = trunc + 1 / num;
			}
			else
			{
				res = trunc;
			}
			return res;
		}

		/// <summary>
		/// AwayFromZero makes 2.5 round to 3 and -2.5 round to -3, instead of the default banker's
		/// rounding that gives 2 and -2.
		/// </summary>
		public static decimal Round(decimal number, int places)
		{
			return Math.Round(number, places, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Vrati zaokrouhlenou hodnotu podle nastaveni meny.
		/// Pokud je mena EUR, zaokrouhluje na 2 desetinna mista jinak na cela cisla.
		/// </summary>
		/// <param name="number">Zaokrouhlova hodnota</param>
		public static decimal Round(decimal number)
		{
			if (Globals.KodMeny == "EUR")
			{
				return Math.Round(number, 2, MidpointRounding.AwayFromZero);
			}
			else
			{
				return Math.Round(number, MidpointRounding.AwayFromZero);
			}
		}

		/// <summary>
		/// Vrati zaokrouhlenou hodnotu podle nastaveni meny. 
		/// </summary>
		/// <param name="number">Zaokrouhlova hodnota</param>
		public static decimal? Round(decimal? number)
		{
			if (!number.HasValue) return null;
			
			return Round(number.Value);
		}

		/// <summary>
		/// rozhodni zda se castka dolu nebo nahoru
		/// </summary>
		public static decimal CestNahrada(decimal adc_castka)
		{
			decimal result;

			// Precision is fixed at cents whatever the currency, and only the direction depends on
			// legislation: 10.123 gives 10.13 under Slovak rules and 10.12 otherwise.
			if (Zakaznik.IsSR())
            {
				result = TCastka.Nahoru(adc_castka, 2);
			}
			else
            {
				result = TCastka.Dolu(adc_castka, 2);
			}

			return result;
		}

		public static decimal MenaPrevod(decimal adc_castka, string as_mena_z, string as_mena_na,
			DateTime ad_kurzkedni)
		{
			Obecne.MenaPrevod prevod = new Obecne.MenaPrevod(false, true);
			return prevod.Prevod(adc_castka, as_mena_z, as_mena_na, ad_kurzkedni);
		}

		public static decimal MenaPrevod(decimal adc_castka, string as_mena_z, string as_mena_na,
			DateTime ad_kurzkedni, ref Obecne.KurzMeny ao_kurz1, ref Obecne.KurzMeny ao_kurz2)
		{
			Obecne.MenaPrevod prevod = new Obecne.MenaPrevod(true, true);

			return prevod.Prevod(adc_castka, as_mena_z, as_mena_na, ad_kurzkedni,
				ref ao_kurz1, ref ao_kurz2);
		}

		/// <summary>
		/// Vrati format pro zobrazeni cisel v závislosti na aktualni mene
		/// </summary>
		public static string Format()
		{
			// Composite format strings for string.Format; N adds the current culture's group
			// separators, so 1234.5 prints with two decimals for EUR and as a whole number
			// otherwise.
			if (Globals.KodMeny == "EUR") 
			{
				return "{0:N2}";
			}
			else
			{
				return "{0:N0}";
			}
		}

		/// <summary>
		/// Vrati format pro zobrazeni sazby v závislosti na aktualni mene
		/// </summary>
		public static string FormatSazba()
		{
			if (Globals.KodMeny == "EUR") 
			{
				return "{0:N4}";
			}
			else
			{
				return "{0:N2}";
			}
		}

		public static string CastkaVcetneMeny(decimal castka)
		{
			// Spaces in this custom pattern are literal characters, not group separators; at most
			// two decimals print and trailing zero decimals are dropped, so 5.50 shows as 5.5.
			return castka.ToString("### ### ##0.##") + " " + SymbolMeny;
		}

		public static decimal SocPoj(decimal adc_castka)
		{
			decimal res;
			
			if (Globals.KodMeny == "EUR")
			{
				// The cut-off is checked against the processed period in Globals.AktObdobi, not
				// today's date, so periods before it keep one decimal place.
				if (Globals.AktObdobi < new DateTime(2011, 1, 1))
				{
					res = adc_castka.TruncateMist(1);
				}
				else
				{
					res = adc_castka.TruncateMist(2); // od r. 2011 bylo změněno
				}
			}
			else
			{
				decimal trunc = adc_castka.TruncateMist(0);
				// Adds one whole unit whenever the amount is greater than its TruncateMist(0)
				// value.
				if (adc_castka > trunc)
				{
					res = trunc + 1;
				}
				else
				{
       					res = trunc;
				}
			}

			return res;
		}

		public static decimal ZdrPojSK(decimal adc_castka)
		{
			decimal res;
			
			if (Globals.KodMeny == "EUR")
			{
				// A negative EUR amount loses one more cent when it lies below its TruncateMist(2)
				// value; a non-negative amount keeps that value unchanged.
				if (adc_castka >= 0)
				{
					res = adc_castka.TruncateMist(2);
				}
				else // negativni
                {
					decimal trunc = adc_castka.TruncateMist(2);
					if (adc_castka < trunc)
					{
						res = trunc - 0.01M;
					}
					else
					{
						res = trunc;
					}
				}
			}
			else // SK
			{
				decimal trunc = adc_castka.TruncateMist(0);
				if (adc_castka > trunc)
				{
					res = trunc + 1;
				}
				else
				{
					res = trunc;
				}
			}

			return res;
		}

		public static int CastkaPocetDesMist
        {
			get
            {
				if (Globals.KodMeny == "EUR") return 2;

				return 0;
            }
        }

		public static int SazbaPocetDesMist
		{
			get
			{
				if (Globals.KodMeny == "EUR") return 4;

				return 2;
			}
		}
	}
}
