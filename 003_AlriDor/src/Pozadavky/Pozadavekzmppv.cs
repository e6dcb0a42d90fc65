/*
 * Exposes a workflow request's old and new employee data, read from workfl_hodnoty by IdPoz, as
 * properties marked WFProperty, and derives change flags and differences from them. Old values
 * come mostly from keys prefixed old_, which hold display text that is mapped back to codes
 * through lookup tables. New values come from the unprefixed keys. Most New getters fall back to
 * the old value when nothing new is stored, so a matching JeZmena flag turns true only when a
 * different new value exists. Missing values surface as -1 or 0 rather than null.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace AlriDor.Pozadavky
{
	public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
		#region Konstruktory
		public Pozadavekzmppv()
			: base()
		{
		}

		public Pozadavekzmppv(int id_poz)
			:base(id_poz)
		{
		} 
		#endregion

		#region Fields
		private WorkflowStavy _stav;
		#endregion
		#region Override

		public override int? IdPravaProhlizeni
		{
			// Holders of PravaAkce.PravaNaCitlivePozadavky get a fixed right id in place of the
			// inherited one.
			get
			{
				if (PravaAkce.PravaNaCitlivePozadavky)
				{
					return 335;
				}
				else
				{
					return base.IdPravaProhlizeni;
				}
			}
		}

		public override int IdPracMista
		{
			// An unsaved request (IdPoz below 1) and a missing lookup both give -1, so two missing
			// sides compare equal in JeZmenaPracMista.
			get { return IdPoz < 1 ? -1 : getIdPracMist(IdPoz) ?? -1; }
		}

		[WFProperty]
		public int NoveIdPracMista
		{
			get { return IdPoz < 1 ? -1 : getIdNewPracMist(IdPoz) ?? -1; }
		}

		[WFProperty]
		public int NovaPracDiv
		{
			// Falls back to the old division when no new workplace is stored, so JeZmenaPracDiv
			// stays false; -1 only when both sides are missing.
			get { return getNovaPracDiv(IdPoz) ?? getPracDiv(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public int NovaPracSkupStr
		{
			get { return getNovaPracSkupStr(IdPoz) ?? getPracSkupStr(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public string NovaPracStr
		{
			get
			{
				string str = workfl_hodnoty.GetString(IdPoz, "prac_str");
				// An empty new value means unchanged, so the old PracStr is returned.
				return string.IsNullOrEmpty(str) ? PracStr : str;
			}
		}

		[WFProperty]
		public string NovaKmenStr
		{
			get
			{
				string str = workfl_hodnoty.GetString(IdPoz, "kmen_str_p");
				return string.IsNullOrEmpty(str) ? KmenStr : str;
			}
		}

		[WFProperty]
		public int PracDiv
		{
			get { return getPracDiv(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public int PracSkupStr
		{
			get { return getPracSkupStr(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public bool JeZmenaPracMista
		{
			get { return IdPracMista != NoveIdPracMista; }
		}

		[WFProperty]
		public bool JeZmenaPracDiv
		{
			get { return PracDiv != NovaPracDiv; }
		}

		[WFProperty]
		public bool JeZmenaPracSkupStr
		{
			get { return PracSkupStr != NovaPracSkupStr; }
		}

		[WFProperty]
		public bool JeZmenaKmenStr
		{
			get { return KmenStr != NovaKmenStr; }
		}

		[WFProperty]
		public bool JeZmenaPracStr
		{
			get { return PracStr != NovaPracStr; }
		}

		[WFProperty]
		public short NovaPracKateg
		{
			// Same new-then-old-then-minus-one chain as NovaPracDiv; the -1 literal is treated as
			// a short here.
			get { return getNovaPracKateg(IdPoz) ?? getPracKateg(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public override int PracKateg
		{
			get { return getPracKateg(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public bool JeZmenaPracKateg
		{
			get { return PracKateg != NovaPracKateg; }
		}

		[WFProperty]
		public short NovyTypMzdy
		{
			get { return getNovyTypMzdy(IdPoz) ?? getTypMzdy(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public short TypMzdy
		{
			get { return getTypMzdy(IdPoz) ?? (-1); }
		}

		[WFProperty]
		public bool JeZmenaTypMzdy
		{
			get { return TypMzdy != NovyTypMzdy; }
		}

		[WFProperty]
		public override string KmenStr
		{
			get
			{
				// Only an IdPoz of exactly zero short-circuits to null; otherwise the employee is
				// found through the stored os_cislo, and a missing or non-decimal value also
				// yields null.
				return IdPoz == 0 ?
					null :
					workfl_hodnoty.GetDecimal(IdPoz, "os_cislo") is decimal os_cislo
					? Pracovnik.KmenStr(os_cislo) : null;
			}

		}

		[WFProperty]
		public override int KmenDiv
		{
			get
			{
				// A missing division from CisDivize is reported as 0, not -1 as for the other
				// divisions.
				return IdPoz == 0
					? 0
					: workfl_hodnoty.GetDecimal(IdPoz, "os_cislo") is decimal os_cislo
						? CisStredisko.CisDivize(Pracovnik.KmenStr(os_cislo)) ?? 0 : 0;
			}
		}

		[WFProperty]
		public override int KmenSkupStr
		{
			get
			{
				return IdPoz == 0
					? 0
					: workfl_hodnoty.GetDecimal(IdPoz, "os_cislo") is decimal os_cislo
						? CisStredisko.Get_skup_stred(Pracovnik.KmenStr(os_cislo)) : 0;
			}
		}

		[WFProperty]
		public decimal Tarif
		{
			get { return getTarif(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PuvodniTarif
		{
			get { return getStaryTarif(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal ZmenaTarifu
		{
			// Absent values count as 0, so a new Tarif of 25000 with no stored old one gives a
			// change of 25000.
			get { return Tarif - PuvodniTarif; }
		}

		[WFProperty]
		public decimal OsPriplatek
		{
			get { return getOsPriplatek(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PuvodniOsPriplatek
		{
			get { return getStaryOsPriplatek(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PriplVedeni
		{
			get { return getPriplatekVedeni(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PuvodniPriplVedeni
		{
			get { return getStaryPriplatekVedeni(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PriplZvlastni
		{
			get { return getPriplatekZvlastni(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PuvodniPriplZvlastni
		{
			get { return getStaryPriplatekZvlastni(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal ZmenaOsPrilatku
		{
			get { return OsPriplatek - PuvodniOsPriplatek; }
		}

		#region Prémie

		[WFProperty]
		public decimal CastkaPremii
		{
			get { return getCastkaPramii(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal PuvodniCastkaPremii
		{
			get { return getStaraCastkaPramii(IdPoz) ?? 0m; }
		}

		[WFProperty]
		public decimal ZmenaCastkyPremii
		{
			get { return CastkaPremii - PuvodniCastkaPremii; }
		}

		[WFProperty]
		public short TypPremii
		{
			get { return getTypPremii(IdPoz) ?? 0; }
		}

		[WFProperty]
		public short PuvodniTypPremii
		{
			get { return getStaryTypPremii(IdPoz) ?? 0; }
		}

		[WFProperty]
		public bool JeZmenaTypuPremii
		{
			get { return TypPremii != PuvodniTypPremii; }
		}
		#endregion
		#region Prílatky
		[WFProperty]
		public bool JeZmenaPriplatku =>
			getPriplatky(IdPoz)?.Exists(p => !string.IsNullOrEmpty(p.zmena)) ?? false;

		[WFProperty]
		public decimal PriplatkySumZmena =>
			getPriplatky(IdPoz) is List<priplatek> priplatky
			? priplatky.FindAll(p => !string.IsNullOrEmpty(p.zmena)).Sum(x => (x.castka ?? 0) - (x.castka_old ?? 0))
			: 0;
		#endregion
		#region nemění
		[WFProperty]
		public override int IdPodniku
		{
			get { return IdPoz == 0 ? 0 : (workfl_hodnoty.GetDecimal(IdPoz, "os_cislo") is decimal os_cislo) ? Pracovnik.IdPodniku(os_cislo) : 0; }

		}
		#endregion
		#endregion
		/// <summary>
		/// The new workplace is stored as text passed straight to CisDivize; an empty value gives
		/// null so callers fall back to the old one.
		/// </summary>
		private int? getNovaPracDiv(int id_poz)
		{
			string prac_str = workfl_hodnoty.GetString(id_poz, "prac_str");
			return string.IsNullOrEmpty(prac_str) ? null : CisStredisko.CisDivize(prac_str);
		}

		private int? getPracDiv(int id_poz)
		{
			// The old workplace is stored as display text in the form "str - nazev", so the code
			// has to be recovered by matching that text.
			string prac_str = workfl_hodnoty.GetString(id_poz, "old_prac_str");
			if (string.IsNullOrEmpty(prac_str))
			{
				return null;
			}
			else
			{
				CisStredisko cisStredisko = new CisStredisko();

				// Searches every centre valid between 1900 and 2100 for a row whose "str - nazev"
				// text equals the stored value, then passes that row's str code to CisDivize; with
				// no match, "xxx" is passed instead.
				return CisStredisko.CisDivize(cisStredisko.VsechnaStrediska(new DateTime(1900, 1, 1), new DateTime(2100, 1, 1))
								.AsEnumerable()
								.Where(str => (GetNullOrData.GetString(str["str"], true) + " - " + GetNullOrData.GetString(str["nazev"], true)) == prac_str)
								.Select(str => GetNullOrData.GetString(str["str"])).FirstOrDefault() ?? "xxx");
			}
		}

		private short? getNovyTypMzdy(int id_poz)
		{
			return workfl_hodnoty.GetInt16N(id_poz, "typ_mzdy");
		}


		private short? getTypMzdy(int id_poz)
		{
			return workfl_hodnoty.GetInt16N(id_poz, "old_k_typ_mzdy");
		}

		private int? getNovaPracSkupStr(int id_poz)
		{
			string prac_str = workfl_hodnoty.GetString(id_poz, "prac_str");
			// A group of 0 is turned into null so that NovaPracSkupStr falls back to the old
			// group.
			return string.IsNullOrEmpty(prac_str) ? null : (CisStredisko.Get_skup_stred(prac_str) is int skup_st && skup_st != 0) ? skup_st : (int?)null;
		}

		private int? getPracSkupStr(int id_poz)
		{
			string prac_str = workfl_hodnoty.GetString(id_poz, "old_prac_str");
			if (string.IsNullOrEmpty(prac_str))
			{
				return null;
			}
			else
			{
				CisStredisko cisStredisko = new CisStredisko();

				// Same text matching as getPracDiv, resolving the stored display text to a centre
				// code.
				string mojeStredisko = cisStredisko.VsechnaStrediska(new DateTime(1900, 1, 1), new DateTime(2100, 1, 1))
								.AsEnumerable()
								.Where(str => (GetNullOrData.GetString(str["str"], true) + " - " + GetNullOrData.GetString(str["nazev"], true)) == prac_str)
								.Select(str => GetNullOrData.GetString(str["str"])).FirstOrDefault() ?? "xxx";
				return CisStredisko.Get_skup_stred(mojeStredisko) is int skup_st && skup_st != 0 ? skup_st : (int?)null;
			}
		}

		private short? getNovaPracKateg(int id_poz)
		{
			// GetDbInt16 returns an object, so DBNull has to be excluded before it is unboxed to
			// short.
			return workfl_hodnoty.GetDbInt16(id_poz, "prac_kateg") is object o && o != DBNull.Value ? (short?)o : null;
		}
		private short? getPracKateg(int id_poz)
		{
			string prac_kateg_t = workfl_hodnoty.GetString(id_poz, "old_prac_kateg");
			if (string.IsNullOrEmpty(prac_kateg_t))
			{
				return null;
			}
			else
			{
				// The old category is stored as its full name (cely_nazev) and mapped back to its
				// number (cislo) through the category list.
				return CisPracKateg.Seznam(false).AsEnumerable()
													.Where(pr => GetNullOrData.GetString(pr["cely_nazev"], true) == prac_kateg_t)
													.Select(pr => GetNullOrData.GetInt16(pr["cislo"])).FirstOrDefault();
			}
		}

		public static string getPosledniUlice(string rc)
		{
			var parametry = new ParametryPrikazu { new VelmeZo("rodne_cislo", DbType.String, rc) };
			// Sorts rows with no exit date first, then the latest exit and entry dates, so a
			// current employment wins over past ones. The street of the first row is returned
			// without diacritics and in lower case, or "" when no row or street exists.
			var ulice = SqlPrikaz.ExecuteCommand("SELECT ulice_trv, datum_vystupu, datum_nastupu FROM pracovnici WHERE rodne_cislo = @rodne_cislo ORDER BY CASE WHEN datum_vystupu IS NULL THEN 0 ELSE 1 END, datum_vystupu DESC, datum_nastupu DESC", true, ref parametry).ToList(new { ulice_trv = "" }).FirstOrDefault()?.ulice_trv?.RemoveDiacritics()?.ToLower() ?? "";
			return ulice;
		}
	}
}
