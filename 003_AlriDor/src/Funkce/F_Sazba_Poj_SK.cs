/*
 * Returns an insurance rate for a fund code from a caller-owned gstable_par_mzdy_sk table, and
 * also fills that table. Type "f" returns the employer (_pod) rate and "z" returns the employee
 * (_zam) rate, while "s1" and "s2" load every rate from Parametr_cti into the table and then
 * derive assessment ceilings from dc_vvz and the period. Here only "s1" and "s2" write the rate
 * fields, so "f" and "z" read whatever an earlier call left there. An unknown fund code returns -2
 * and an unknown type returns -1.
 */
using System;
using AlriDor.Obecne;
using AlriDor.Exceptions;
using Google.Authenticator;
using AlriDor.Extensions;
using AlriDor.Email;
using AlriDor.Pozadavky;
namespace AlriDor.Funkce
{
	/// <summary>Převzato z funkcí F_Sazba_Poj_SK.PRG - SK</summary>
	public class F_Sazba_Poj_SK
	{
		/// <summary>Funkce F_Sazba_Poj_SK.PRG - SK získá a vrátí sazbu pojištění podle kódu fondu a typu
		/// (f - podnik, z - zaměstnanec); typy s1 a s2 načtou parametry sazeb.
		/// </summary>
		public static decimal? Get(int ai_kod, DateTime ad_obdobi, string as_typ, string as_druh_pom, ref gstable_par_mzdy_sk astable_par_mzdy_sk)
		{
			// These two are sentinel results: cii_no_ref marks a fund code the chosen type does
			// not handle, and cii_error marks an unknown type. The other constants are multipliers
			// and the 12-month divisor used for the ceilings.
			const int cii_no_ref = -2;
			const int cii_error = -1;
			const int cii_mesice = 12;
			const int cii_cetyri = 4;
			const int cii_tri = 3;
			const int cii_dva = 2;
			const int cii_peti = 5;
			const int cii_nekterou_z_daní_snížené_základny_ZP = 9999999;
			decimal? lm_return;
			decimal? ld_vvz;
			string ls_dpp_dpc;

			// Because the result starts at 0, "s1" and "s2", which set no rate, return 0.
			lm_return = 0;
			ls_dpp_dpc = null;
			// ls_dpp_dpc is "n" for periods before 1 March 2022. From then on it is "a" when
			// as_druh_pom trims to "1", "2" or "3" and stays null otherwise, so only older periods
			// can match the "n" test under fund 986.
			if (ad_obdobi >= new DateTime(2022, 3, 1))
			{
				if (as_druh_pom != null && (as_druh_pom.Trim() == "1" || as_druh_pom.Trim() == "2" || as_druh_pom.Trim() == "3"))
				{
					ls_dpp_dpc = "a";
				}
			}
			else
			{
				ls_dpp_dpc = "n";
			}

			switch (as_typ.SafeTrim())
			{
				case "f":
					switch (ai_kod) // Fond pojištění
					{

						case 906: // Fond NEMOCENSKÉHO POJIŠTĚNÍ
						case 996:
							lm_return = astable_par_mzdy_sk.dc_nem_poj_pod;
							break;
						case 900: // Fond STAROBNÍHO POJIŠTĚNÍ
						case 990:
							lm_return = astable_par_mzdy_sk.dc_star_poj_pod;
							break;
						case 901: // Fond INVALIDNÍHO POJIŠTĚNÍ
						case 992:
							lm_return = astable_par_mzdy_sk.dc_inv_poj_pod;
							break;
						case 997: // Fond Úrazové poj.
							lm_return = astable_par_mzdy_sk.dc_uraz_poj_pod;
							break;
						case 986: // Fond Projekt dohoda
							lm_return = astable_par_mzdy_sk.dc_financ_podp_pod;
							// For example, a February 2022 period forces the employer rate for 986
							// to 0, while March 2022 or later returns dc_financ_podp_pod whatever
							// as_druh_pom holds.
							if (ls_dpp_dpc == "n")
							{
								lm_return = 0;
							}

							break;
						case 988: // Garanční pojištění
							lm_return = astable_par_mzdy_sk.dc_gar_poj_pod;
							break;
						case 905: // Fond NEZAMĚSTNANOSTI
						case 994:
							lm_return = astable_par_mzdy_sk.dc_nezam_poj_pod;
							break;
						case 998: // Fond Rez.Poj
							lm_return = astable_par_mzdy_sk.dc_rez_poj_pod;
							break;
						case 902:
						case 999: // Fond ZDRAVOTNÍHO POJIŠTĚNÍ
							lm_return = astable_par_mzdy_sk.dc_zdr_poj_pod;
							break;
						case 904:
						case 989: // Fond ZDRAVOTNÍHO POJIŠTĚNÍ II.
							lm_return = astable_par_mzdy_sk.dc_zdr_poj_pod2;
							break;
						case 1941: // Sociálni fond
							lm_return = astable_par_mzdy_sk.dc_soc_fond;
							break;

						default: // Jiné složky
							lm_return = new decimal(cii_no_ref);
							break;
					} /* switch */
					break;
				case "z":
					switch (ai_kod) // Fond pojištění
					{
						case 906: // Fond NEMOCENSKÉHO POJIŠTĚNÍ
						case 996:
							lm_return = astable_par_mzdy_sk.dc_nem_poj_zam;
							break;
						case 900: // Fond STAROBNÍHO POJIŠTĚNÍ
						case 990:
							lm_return = astable_par_mzdy_sk.dc_star_poj_zam;
							break;
						case 901: // Fond INVALIDNÍHO POJIŠTĚNÍ
						case 992:
							lm_return = astable_par_mzdy_sk.dc_inv_poj_zam;
							break;
						case 905: // Fond NEZAMĚSTNANOSTI
						case 994:
							lm_return = astable_par_mzdy_sk.dc_nezam_poj_zam;
							break;
						case 902:
						case 999: // Fond ZDRAVOTNÍHO POJIŠTĚNÍ
							lm_return = astable_par_mzdy_sk.dc_zdr_poj_zam;
							break;
						case 904:
						case 989: // Fond ZDRAVOTNÍHO POJIŠTĚNÍ II.
							lm_return = astable_par_mzdy_sk.dc_zdr_poj_zam2;
							break;
						// These funds have no employee rate and return 0, not the -2 sentinel, so
						// they count as known funds with a zero rate.
						case 988: // Garanční pojištění
						case 997: // Fond Úrazové poj.
						case 998: // Fond Rez.Poj
						case 1941: // Sociálni fond
							lm_return = 0;
							break;

						default: // Jiné složky
							lm_return = new decimal(cii_no_ref);
							break;
					} /* switch */
					break;
				case "s1":
					// "s1" reads each key without a period, while "s2" reads the same keys with
					// ad_obdobi and 0. Each value is converted by F_String.StrDecNum into the
					// matching field.
					astable_par_mzdy_sk.dc_vvz = F_String.StrDecNum(Parametr_cti.Get("vvz"));
					astable_par_mzdy_sk.dc_star_poj_zam = F_String.StrDecNum(Parametr_cti.Get("star_poj_zam"));
					astable_par_mzdy_sk.dc_star_poj_pod = F_String.StrDecNum(Parametr_cti.Get("star_poj_pod"));
					astable_par_mzdy_sk.dc_inv_poj_zam = F_String.StrDecNum(Parametr_cti.Get("inv_poj_zam"));
					astable_par_mzdy_sk.dc_inv_poj_pod = F_String.StrDecNum(Parametr_cti.Get("inv_poj_pod"));
					astable_par_mzdy_sk.dc_nezam_poj_zam = F_String.StrDecNum(Parametr_cti.Get("nezam_poj_zam"));
					astable_par_mzdy_sk.dc_nezam_poj_pod = F_String.StrDecNum(Parametr_cti.Get("nezam_poj_pod"));
					astable_par_mzdy_sk.dc_financ_podp_pod = F_String.StrDecNum(Parametr_cti.Get("financ_podp_pod"));
					astable_par_mzdy_sk.dc_gar_poj_pod = F_String.StrDecNum(Parametr_cti.Get("gar_poj_pod"));
					astable_par_mzdy_sk.dc_uraz_poj_pod = F_String.StrDecNum(Parametr_cti.Get("uraz_poj_pod"));
					astable_par_mzdy_sk.dc_rez_poj_pod = F_String.StrDecNum(Parametr_cti.Get("rez_poj_pod"));
					astable_par_mzdy_sk.dc_zdr_poj_zam = F_String.StrDecNum(Parametr_cti.Get("zdr_poj_zam"));
					astable_par_mzdy_sk.dc_zdr_poj_pod = F_String.StrDecNum(Parametr_cti.Get("zdr_poj_pod"));
					// For periods from 1 January 2005 on, both this value and dc_max_vz_zp are
					// replaced below by derived values.
					astable_par_mzdy_sk.dc_zdr_poj_pod2 = F_String.StrDecNum(Parametr_cti.Get("zdr_poj_pod2"));
					astable_par_mzdy_sk.dc_min_vz_zp = F_String.StrDecNum(Parametr_cti.Get("min_vz_zp"));
					astable_par_mzdy_sk.dc_min_vz_zp1 = F_String.StrDecNum(Parametr_cti.Get("min_vz_zp1"));
					astable_par_mzdy_sk.dc_min_vz_zp2 = F_String.StrDecNum(Parametr_cti.Get("min_vz_zp2"));
					astable_par_mzdy_sk.dc_max_vz_zp = F_String.StrDecNum(Parametr_cti.Get("max_vz_zp"));
					// The sickness fields take their values from the proc_soc_zam and proc_soc_pod
					// keys, not from keys named after them.
					astable_par_mzdy_sk.dc_nem_poj_zam = F_String.StrDecNum(Parametr_cti.Get("proc_soc_zam"));
					astable_par_mzdy_sk.dc_nem_poj_pod = F_String.StrDecNum(Parametr_cti.Get("proc_soc_pod"));
					break;
				case "s2":
					astable_par_mzdy_sk.dc_vvz = F_String.StrDecNum(Parametr_cti.Get("vvz", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_star_poj_zam = F_String.StrDecNum(Parametr_cti.Get("star_poj_zam", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_star_poj_pod = F_String.StrDecNum(Parametr_cti.Get("star_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_inv_poj_zam = F_String.StrDecNum(Parametr_cti.Get("inv_poj_zam", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_inv_poj_pod = F_String.StrDecNum(Parametr_cti.Get("inv_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_nezam_poj_zam = F_String.StrDecNum(Parametr_cti.Get("nezam_poj_zam", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_nezam_poj_pod = F_String.StrDecNum(Parametr_cti.Get("nezam_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_financ_podp_pod = F_String.StrDecNum(Parametr_cti.Get("financ_podp_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_gar_poj_pod = F_String.StrDecNum(Parametr_cti.Get("gar_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_uraz_poj_pod = F_String.StrDecNum(Parametr_cti.Get("uraz_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_rez_poj_pod = F_String.StrDecNum(Parametr_cti.Get("rez_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_zdr_poj_zam = F_String.StrDecNum(Parametr_cti.Get("zdr_poj_zam", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_zdr_poj_pod = F_String.StrDecNum(Parametr_cti.Get("zdr_poj_pod", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_zdr_poj_pod2 = F_String.StrDecNum(Parametr_cti.Get("zdr_poj_pod2", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_min_vz_zp = F_String.StrDecNum(Parametr_cti.Get("min_vz_zp", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_min_vz_zp1 = F_String.StrDecNum(Parametr_cti.Get("min_vz_zp1", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_min_vz_zp2 = F_String.StrDecNum(Parametr_cti.Get("min_vz_zp2", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_max_vz_zp = F_String.StrDecNum(Parametr_cti.Get("max_vz_zp", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_nem_poj_zam = F_String.StrDecNum(Parametr_cti.Get("proc_soc_zam", ad_obdobi, 0));
					astable_par_mzdy_sk.dc_nem_poj_pod = F_String.StrDecNum(Parametr_cti.Get("proc_soc_pod", ad_obdobi, 0));
					break;
				default: // Chybné zadání typu příjmu
					lm_return = new decimal(cii_error);
					break;
			} /* switch */

			// The date blocks run in ascending order, so a later block overrides what an earlier
			// one set. A null dc_vvz carries null through the lifted decimal? arithmetic.
			if (as_typ.SafeTrim() == "s1" || as_typ.SafeTrim() == "s2")
			{
				// Here TCastka.Round is applied before the division by 12, unlike the other
				// ceilings; dc_vvz 1200 gives Round(1800) / 12 = 150.
				astable_par_mzdy_sk.dc_max_vz_sp1 = TCastka.Round((decimal)1.5 * astable_par_mzdy_sk.dc_vvz) / (decimal)cii_mesice;
				// With dc_vvz 1200, dc_max_vz_sp2 becomes Round(4800 / 12) = 400 from 2008 on and
				// Round(3600 / 12) = 300 before that.
				if (ad_obdobi >= new DateTime(2008, 1, 1))
				{
					// od 2008 byla zmena strop
					astable_par_mzdy_sk.dc_max_vz_sp2 = TCastka.Round(((decimal)cii_cetyri * astable_par_mzdy_sk.dc_vvz) / (decimal)cii_mesice);
				}
				else
				{
					astable_par_mzdy_sk.dc_max_vz_sp2 = TCastka.Round(((decimal)cii_tri * astable_par_mzdy_sk.dc_vvz) / (decimal)cii_mesice);
				}

				// From 2005 the health ceiling is three twelfths of dc_vvz (1200 gives 300), and
				// the second health rates are half the full ones, so a rate of 10 gives 5.
				if (ad_obdobi >= new DateTime(2005, 1, 1))
				{
					astable_par_mzdy_sk.dc_max_vz_zp = TCastka.Round(((decimal)cii_tri * astable_par_mzdy_sk.dc_vvz) / (decimal)cii_mesice);
					astable_par_mzdy_sk.dc_zdr_poj_pod2 = TCastka.Round(astable_par_mzdy_sk.dc_zdr_poj_pod / (decimal)cii_dva);
					astable_par_mzdy_sk.dc_zdr_poj_zam2 = TCastka.Round(astable_par_mzdy_sk.dc_zdr_poj_zam / (decimal)cii_dva);
				}

				if (ad_obdobi >= new DateTime(2013, 1, 1))
				{
					// Od 1.1.2013 se pro rozvazky nad dohodu zavadi treti alternativni zaklad - 5x VVZ
					astable_par_mzdy_sk.dc_max_vz_zp = TCastka.Round(((decimal)cii_peti * astable_par_mzdy_sk.dc_vvz) / (decimal)cii_mesice);
				// Tyto dve promenne jsou zde pouzivany pro dny pracovni neschopnosti
					astable_par_mzdy_sk.dc_max_vz_sp1 = astable_par_mzdy_sk.dc_max_vz_zp;
					astable_par_mzdy_sk.dc_max_vz_sp2 = astable_par_mzdy_sk.dc_max_vz_zp;
					// This test uses Globals.AktObdobi, not ad_obdobi. If that period is a
					// December and the clock year has already passed it, ld_vvz comes from the
					// following January's parameter; otherwise it is the table's dc_vvz. For
					// example, December 2020 processed in 2021 reads vvz for January 2021.
					if (Globals.AktObdobi.Month == 12)
					{
						if (DateTime.Now.Year > Globals.AktObdobi.Year)
						{
							ld_vvz = F_String.StrDecNum(Parametr_cti.Get("vvz", Globals.AktObdobi.AddMonths(1), 0));
						}
						else
						{
							ld_vvz = astable_par_mzdy_sk.dc_vvz;
						}
					}
					else
					{
						ld_vvz = astable_par_mzdy_sk.dc_vvz;
					}

					// This is five times ld_vvz with no division by 12 (1200 gives 6000), unlike
					// the 2013 ceilings above, which are five twelfths (1200 gives 500).
					astable_par_mzdy_sk.dc_max_vz_zp_div = TCastka.Round((decimal)cii_peti * ld_vvz);
				}

				// From 2017 both sickness ceilings become seven twelfths of dc_vvz (1200 gives
				// 700), and dc_max_vz_zp takes the fixed constant. dc_max_vz_zp_div keeps its 2013
				// result.
				if (ad_obdobi >= new DateTime(2017, 1, 1))
				{
					// Od 1.1.2017 byly sjednoceny obe sniz. zakl (nem i zdr.)
					astable_par_mzdy_sk.dc_max_vz_sp1 = TCastka.Round(((decimal)7 * astable_par_mzdy_sk.dc_vvz) / (decimal)cii_mesice);
					astable_par_mzdy_sk.dc_max_vz_sp2 = astable_par_mzdy_sk.dc_max_vz_sp1;
					astable_par_mzdy_sk.dc_max_vz_zp = cii_nekterou_z_daní_snížené_základny_ZP;
				}

				// Sociálni fond
				astable_par_mzdy_sk.dc_soc_fond = F_String.StrDecNum(Parametr_cti.Get("sf_percento", ad_obdobi, 1));
			}


			// For "s1" and "s2" the table has been updated in place and 0 is returned; the result
			// is a rate only for "f" and "z".
			return lm_return;

		} /* f_sazba_poj_sk */


	} /* class */
}
