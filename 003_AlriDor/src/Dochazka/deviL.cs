/*
 * Defines the attendance settings and the attendance-code model. ParDoch is a serializable set of
 * fields covering shift limits, supplement entitlements, overtime balancing-period settings and a
 * nested StrParDochazkyPrenos, which its constructor creates. DchKod fills itself by copying the
 * settable properties of the matching item in Globals.DchKody.Polozky. It then derives labels that
 * depend on the UI culture, plus kind flags that come from ParametryDochazky. StrParDochazkyPrenos
 * keeps some transfer codes as fields and reads the others through Parametr_cti.Get for a given
 * period and id_podniku.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Odbc;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Security.Cryptography;
using AlriDor.Funkce;
using DocumentFormat.OpenXml.ExtendedProperties;
using System.Linq.Expressions;
using Telerik.Web.UI.Calendar;

namespace AlriDor.Dochazka
{
	[Serializable]
	public class ParDoch
	{
		public short Zac_smeny;
		public short Kon_smeny;
		public Int16 Mes_zpet;//AKTUALNEUZAVRENE
		public Int16 Mes_vpred;//VPRED
		public StrParamPrestavky Prestavka; //"Odpocitat" nebo "Nerozlisovat"
		public Int16 Ranni_od;
		public Int16 Odpol_od;
		public Int16 Nocni_od;
		public Int16 PrislusnostSmeny;
		public Int16? Ppd_od;
		public Int16? Ppd_do;
		public int? KodMimoradneOdmenyMistoPrescasu;//dle parsys dp
		public string ExterniTerminal;
		public List<Tuple<string, string>> NestrukturovanaData;
		public int? GenOdprDoby;
		public int? PrichodZaokr;
		public int? OdchodZaokr;
		public StrParDochazkyPrenos ParametryPrenosu;
		public bool NarokNaOdpoledniPripl;
		public string OdpoledniPriplDny;
		public int NarokNaOdpoledniPriplPoOdprac { get; internal set; }
		public bool NarokNaNocniPripl;
		public string NocniPriplDny;
		public int NarokNaNocniPriplPoOdprac { get; internal set; }
		public NarokZaPraciVeSvatek NarokNaPriplZaPraciVeSvatek;
		public bool NarokNaPriplZaSobotu;
		public bool NarokNaPriplZaNedeli;
		public ZpusobZpracPrescasu ZpusobZpracPrescasu;
		public WORKFLOW_DOCHAZKA WorkflowDochazka;
		public int EditDnyZpet;
		public bool AutSvatek;
		public int Stravne1Po;
		public int Stravne2Po;
		public int? KodStravneho;
		public decimal? CenaStravneho;
		public int? KodPrispStrav;
		public decimal? CenaPrispStrav;

		#region Parametry přesčasů a jejich vypočtu/vyrovnání

		public int PrescasyPocetVyrovnavacichObdobi;
		public int Prescasy1mesicVyrovnavacihoObdobi;
		public VYROVNAVACI_OBDOBI_TYP PrescasyJednotka;
		public DateTime PrescasyStartDatum;
		public int PrescasyDelka;
		public int? PrescasyLimitNeplacenych;
		public bool PrescasyOdecetProplacenych;
		public bool PrescasyNabizetVse;
		public bool? PotlOrezAbsence { get; set; }
		public bool PrescasyZkraceneUvazkyTydne;

		#endregion

		#region FondExp

		public bool FondExp;
		public bool GenCastDne;
		public bool AutGenNe;
		public bool SchvalNe;
		public int? GenKod;

		#endregion

		public short Pf_jiny;
		public string Pf_jednotka;
		public int? Pf_delka;
		public DateTime? Pf_start_datum;
		public CoSHodinamiNadFond CoSHodinamiNadFond;
		public bool Slc_neorez;
		public bool RizikoPorizovaniEnabled;
		public short Stav;
		public string Chyba;

		public ParDoch()
		{
			// The nested transfer parameters are created here, so a new ParDoch never has a null
			// ParametryPrenosu.
			ParametryPrenosu = new StrParDochazkyPrenos();
		}
	}

	public class DchKod
	{
		public DchKod()
		{
		}

		public DchKod(int kod)
		{
			// Code 0 skips the lookup and leaves an instance with all default values, so only
			// nonzero codes must exist in the global list.
			if (kod == 0)
				return;

			// If several items share the same Vyr_kod, the first one in list order is copied; a
			// nonzero code with no match throws.
			var polozka = Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == kod).FirstOrDefault();
			if (polozka == null)
				throw new ArgumentException("kod");

			// The loop copies only properties that have a setter, so computed getters such as
			// Idents, Zkratka, Nabizet or IsAbsence are derived again from the copied values
			// rather than copied.
			foreach (var prop in polozka.GetType().GetProperties().Where(aa => aa.SetMethod != null).ToArray())
				prop.SetValue(this, prop.GetValue(polozka));
		}

		public int Vyr_kod { get; set; }
		public Int16 Ident { get; set; }
		public Int16? Ident2 { get; set; }
		public Int16? Ident3 { get; set; }
		/// <summary>
		/// Each read builds a new set, and matching identifiers collapse into one, e.g. Ident=3,
		/// Ident2=3, Ident3=null gives {3}.
		/// </summary>
		public HashSet<Int16> Idents
		{
			get
			{
				var idents = new HashSet<Int16> { Ident };
				if (Ident2.HasValue)
					idents.Add(Ident2.Value);
				if (Ident3.HasValue)
					idents.Add(Ident3.Value);
				return idents;
			}
		}
		public Int16? MzdKod1 { get; set; }
		public Int16? MzdKod2 { get; set; }
		public Int16? MzdKod3 { get; set; }
		public string ZkratkaCS { get; set; }
		public string ZkratkaEN { get; set; }
		public string Zkratka
		{
			// Any UI culture whose uppercased name contains "EN" picks the English text, e.g.
			// "en-US" becomes "EN-US" and selects ZkratkaEN; every other culture gets ZkratkaCS.
			get => Thread.CurrentThread.CurrentUICulture.Name.ToUpper().Contains("EN") ? ZkratkaEN : ZkratkaCS;
		}
		public string Zpusob { get; set; }
		public string NazevCS { get; set; }

		public string Nazev
		{
			// Uses the same culture test as Zkratka, so the name and the abbreviation always
			// switch language together.
			get => Thread.CurrentThread.CurrentUICulture.Name.ToUpper().Contains("EN") ? NazevEN : NazevCS;
		}
		public string NazevEN { get; set; }
		public Int16 Sumace { get; set; }
		public Int16 Term_poradi { get; set; }
		public bool Terminal { get; set; }
		public bool MesSumace { get; set; }
		public Int16 PlanSmen { get; set; }
		public Int16 Prestavka { get; set; }
		public bool PrestavkaRucni { get; set; }
		public bool PPD { get; set; }
		public string BarvaFore { get; set; }
		public string BarvaBack { get; set; }
		public int Prenaset { get; set; }
		public int Kalendar { get; set; }
		public int? Strava { get; set; }
		public string Podniky { get; set; }
		public string DruhyPom { get; set; }
		public string ExtTerminal { get; set; }
		public bool Evidencni { get; set; }
		public DateTime? PlatnostDo { get; set; }
		/// <summary>
		/// Only the value 1 counts as a generated break; any other Prestavka value, including other
		/// nonzero ones, gives false.
		/// </summary>
		public bool GenPrest { get => Prestavka == 1; }
		/// <summary>
		/// Each read of these three flags creates a new ParametryDochazky and asks it to classify
		/// Vyr_kod, so nothing is cached between reads.
		/// </summary>
		public bool IsAbsence { get => new ParametryDochazky().IsKodAbs(Vyr_kod); }
		public bool IsOdprac { get => new ParametryDochazky().IsKodPrac(Vyr_kod); }
		public bool IsOdchod { get => new ParametryDochazky().IsKodOdchod(Vyr_kod); }
		public bool Nabizet
		{
			get
			{
				// The comparison is against today's date at midnight, so a code whose PlatnostDo
				// is today is still offered for the whole day; a code without MesSumace is never
				// offered.
				return MesSumace && (PlatnostDo == null || PlatnostDo >= DateTime.Now.Date);
			}
		}
		/// <summary>
		/// These properties only alias other members, so changing the source member also changes
		/// what they return.
		/// </summary>
		public string Chr_znacka { get => Zkratka; }
		public int? MzdKod { get => MzdKod1; }
		public bool PrichodKod { get => IsOdprac; }
		public bool OdchodKod { get => IsOdchod; }
		public ParVystupSloupec Promenna { get; set; }
		public short PriplDPP { get; set; }
		public short PriplCasCelou { get; set; }
		public short Mzdzpm { get; set; }
	}
	[Serializable]
	public class StrParDochazkyPrenos
	{
		public int KodOdpoledni;
		public int KodNocni;
		public int KodZaklMzdy;
		public int KodPriplSvatek;//prescasu (+ priplatky v sobotu a v nedeli: dn.kod_ps, dn.kod_pn)
		public int KodPriplPrescBezny;
		public int KodPriplPrescSvatek;//prescasu (+ priplatky v sobotu a v nedeli: dn.kod_ps, dn.kod_pn)
		public int KodPriplPrescBezny_n;//priplatky v sobotu a v nedeli v noci
		public int KodPriplPrescSobota_n;
		public int KodPriplPrescNedele_n;
		public int KodPriplPrescSvatek_n;//prescasu (+ priplatky v sobotu a v nedeli: dn.kod_ps, dn.kod_pn)
		public int KodPrescNepl;
		public int KodNadHodiny;
		public bool NarokNaNocniPripl;
		public bool NarokNaOdpoledniPripl;
		public bool NarokNaPriplZaSobotu;
		public bool NarokNaPriplZaNedeli;
		public NarokZaPraciVeSvatek NarokNaPriplZaPraciVeSvatek;
		public CoSHodinamiNadFond CoSHodinamiNadFond;
		public ZpusobZpracPrescasu ZpusobZpracPrescasu;
		public PrenasetOdpracDobuType PrenasetOdpracDobu;
		public int KodStravneho;
		public int KodPrispStrav;

		/// <summary>
		/// The parameter is read for the given period and id_podniku. If it is missing or not
		/// numeric, TryParse writes 0 to Kod, so the caller gets 0 rather than an exception.
		/// </summary>
		public int KodPriplPrescNedele(DateTime obdobi, int id_podniku)
		{
			int Kod = 0;
			int.TryParse(Parametr_cti.Get("kod_prescn", obdobi, id_podniku), out Kod);
			return Kod;
		}

		/// <summary>
		/// Unlike the stored fields above, the Saturday, Sunday, afternoon and night supplement
		/// codes are read through Parametr_cti.Get on every call, each with its own parameter key.
		/// </summary>
		public int KodPriplSobota(DateTime obdobi, int id_podniku)
		{
			int Kod = 0;
			int.TryParse(Parametr_cti.Get("kod_sobota", obdobi, id_podniku), out Kod);
			return Kod;
		}

		public int KodPriplNedele(DateTime obdobi, int id_podniku)
		{
			int Kod = 0;
			int.TryParse(Parametr_cti.Get("kod_nedele", obdobi, id_podniku), out Kod);
			return Kod;
		}

		/// <summary>
		/// Only the daytime Saturday overtime code comes from a parameter here; the night variant
		/// stays in the field KodPriplPrescSobota_n.
		/// </summary>
		public int KodPriplPrescSobota(DateTime obdobi, int id_podniku)
		{
			int Kod = 0;
			int.TryParse(Parametr_cti.Get("kod_prescs", obdobi, id_podniku), out Kod);
			return Kod;
		}
		public int KodPriplOdpoledni(DateTime obdobi, int id_podniku)
		{
			int Kod = 0;
			int.TryParse(Parametr_cti.Get("kod_odpoledni", obdobi, id_podniku), out Kod);
			return Kod;
		}
		/// <summary>
		/// The night supplement code is read by this method on each call. NarokNaNocniPripl only
		/// records whether there is an entitlement, and the two are kept separately.
		/// </summary>
		public int KodPriplNocni(DateTime obdobi, int id_podniku)
		{
			int Kod = 0;
			int.TryParse(Parametr_cti.Get("kod_nocni", obdobi, id_podniku), out Kod);
			return Kod;
		}
	}
}
