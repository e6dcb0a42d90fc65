/*
 * Carries a PozadavekTyp, the Stav, Adresat and Poznamka strings, and a VyriditDo date.
 */
namespace AlriDor.Pozadavky
{
	using System;

	public class NadrizenyObecnePar
	{
		public PozadavekTyp Typ { get; set; }

		public string Stav { get; set; }

		public string Adresat { get; set; }

		public string Poznamka { get; set; }

		public DateTime VyriditDo { get; set; }
	}
}
