/*
 * Carries one clock event for the passages report: code, abbreviation, time, duration text, colour
 * and Ident marker.
 */
using System;
namespace AlriDor.Sestavy
{
	public class StrPruchodyBarva
	{
		public short Kod
		{
			get;
			set;
		}

		public string Zkratka
		{
			get;
			set;
		}

		public DateTime Cas
		{
			get;
			set;
		}

		public string Doba
		{
			get;
			set;
		}

		public string Barva
		{
			get;
			set;
		}

		public short Ident
		{
			get;
			set;
		}
	}
}
