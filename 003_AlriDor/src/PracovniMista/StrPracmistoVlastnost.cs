/*
 * Holds one attribute of a workplace: its value and validity, its codebook settings, and links to
 * a main attribute and attached attributes. NactiTextZCiselniku looks the value up in its codebook
 * to fill the display text. GetCiselnikDictionary returns the codebook as a value-to-text map, and
 * Clone copies the stored fields.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.PracovniMista
{
	/// <summary>
	/// struktura atributu/vlastnosti pracoviske
	/// </summary>
	public class StrPracmistoVlastnost : ICloneable
	{
		public int IdPracmist;
		public int? IdPredka;
		public string CisPracmist;
		public string NazPracmist;
		public DateTime? DatumOd;
		public DateTime? DatumDo;
		/// <summary>Rozlišovací ID atributu z databáze, ale zděděné atr. má jiné ID než je v databázi, takže se můžeme od originálu lišit</summary>
		public int Id;
		public int? IdOriginal;
		public short Cislo;
		public string Hodnota;
		public string HodnotaText;
		public DateTime? PlatnostOd;
		public DateTime? PlatnostDo;
		public short? Pripojit;
		public int? IdProvazani;
		public StrPracmistoVlastnost hlavniAtribut;
		public List<StrPracmistoVlastnost> pripojeneAtributy;
		
		public string Nazev;
		public short Skupina;
		public short Opakovani;
		public string Ciselnik;
		public int? Dddw_argument;
		public string Filtr;
		public short? PropojenoS;
		public string Propojovaci;
		public int SystemovyTyp;
		public short DatovyTyp;
		public short VazbaPomer;
		public bool Naplnen;

		/// <summary>
		/// When IdOriginal is null, int.Equals receives null and returns false, so the attribute
		/// counts as inherited. With Id 5 and IdOriginal 5 it is not inherited; with IdOriginal 7
		/// it is.
		/// </summary>
		public bool JeZdedenZPredka => !this.Id.Equals(this.IdOriginal);

		/// <summary>
		/// The lookup date defaults to today. The method returns this, so the call can be chained.
		/// </summary>
		public StrPracmistoVlastnost NactiTextZCiselniku(DateTime? ciselnikKeDni = null)
		{
			this.HodnotaText = PracMisto.AtrTextZCiselniku
				(
					this.Cislo, this.Hodnota, this.Ciselnik, this.Dddw_argument, this.Filtr, ciselnikKeDni ?? DateTime.Now.Date
				);

			return this;
		}

		public Dictionary<string, string> GetCiselnikDictionary()
		{
			return this.GetCiselnikDictionary(null);
		}

		public Dictionary<string, string> GetCiselnikDictionary(string aHodnotaTextFormatString)
		{
			// For the "dddw_profese" codebook, the argument is replaced by Cislo. The change stays
			// on the object after the call.
			if (this.Ciselnik == "dddw_profese")
				this.Dddw_argument = this.Cislo;

			// Rows are keyed by their "hodnota" column; two rows with the same value make
			// ToDictionary throw.
			return PracMisto.CiselnikHodAtr(this.Ciselnik, this.Dddw_argument, this.Filtr, aHodnotaTextFormatString).AsEnumerable().ToDictionary ( row => GetNullOrData.GetString ( row["hodnota"] ), row => GetNullOrData.GetString ( row["text"] ) );
		}
		#region ICloneable Members

		/// <summary>
		/// The copy is shallow and covers the listed fields. hlavniAtribut, pripojeneAtributy and
		/// DatovyTyp are not set, so they keep their default values in the clone.
		/// </summary>
		public object Clone()
		{
			return new StrPracmistoVlastnost()
			{
				IdPracmist = this.IdPracmist,
				IdPredka = this.IdPredka,
				SystemovyTyp = this.SystemovyTyp,
				CisPracmist = this.CisPracmist,
				NazPracmist = this.NazPracmist,
				DatumOd = this.DatumOd,
				DatumDo = this.DatumDo,
				Id = this.Id,
				IdOriginal = this.IdOriginal,
				Cislo = this.Cislo,
				Hodnota = this.Hodnota,
				HodnotaText = this.HodnotaText,
				PlatnostOd = this.PlatnostOd,
				PlatnostDo = this.PlatnostDo,
				Pripojit = this.Pripojit,
				IdProvazani = this.IdProvazani,
				Nazev = this.Nazev,
				Skupina = this.Skupina,
				Opakovani = this.Opakovani,
				Ciselnik = this.Ciselnik,
				Dddw_argument = this.Dddw_argument,
				Filtr = this.Filtr,
				VazbaPomer = this.VazbaPomer,
				Propojovaci = this.Propojovaci,
				PropojenoS = this.PropojenoS,
				Naplnen = this.Naplnen
			};
		}

		#endregion
	}
}
