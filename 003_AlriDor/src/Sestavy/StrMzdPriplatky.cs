/*
 * Holds one wage bonus row built by DefSestavy_mzd_priplatky.Get: label, amounts, validity dates
 * and period.
 */
using System;
namespace AlriDor.Sestavy
{
	public class StrMzdPriplatky
	{
		public string polozka
		{
			get;
			set;
		}

		public decimal? castka
		{
			get;
			set;
		}

		public decimal? mes_castka
		{
			get;
			set;
		}

		public DateTime? dat_od
		{
			get;
			set;
		}

		public DateTime? dat_do
		{
			get;
			set;
		}

		public short? perioda
		{
			get;
			set;
		}
	}
}
