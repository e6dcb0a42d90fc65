namespace AlriDor.Funkce
{
	/// <summary>
	/// Převzato z #gstable_par_mzdy_sk.prg - SK
	/// clsGlobVarsTable_ExtSK in C#
	/// </summary>
	public class gstable_par_mzdy_sk
	{
		/// <summary>
		/// Null when a parameter could not be read; every derived cap then becomes null too.
		/// </summary>
		public /* real */decimal? dc_vvz { get; set; }
		public /* real */decimal? dc_star_poj_zam { get; set; }
		public /* real */decimal? dc_star_poj_pod { get; set; }
		public /* real */decimal? dc_inv_poj_zam { get; set; }
		public /* real */decimal? dc_inv_poj_pod { get; set; }
		public /* real */decimal? dc_nezam_poj_zam { get; set; }
		public /* real */decimal? dc_nezam_poj_pod { get; set; }
		public /* real */decimal? dc_financ_podp_pod { get; set; }
		public /* real */decimal? dc_gar_poj_pod { get; set; }
		public /* real */decimal? dc_uraz_poj_pod { get; set; }
		public /* real */decimal? dc_rez_poj_pod { get; set; }
		public /* real */decimal? dc_zdr_poj_zam { get; set; }
		public /* real */decimal? dc_zdr_poj_pod { get; set; }
		public /* real */decimal? dc_zdr_poj_pod2 { get; set; }
		public /* real */decimal? dc_min_vz_zp { get; set; }
		public /* real */decimal? dc_min_vz_zp1 { get; set; }
		public /* real */decimal? dc_min_vz_zp2 { get; set; }
		public /* real */decimal? dc_max_vz_zp { get; set; }
		/// <summary>
		/// Get never sets this value.
		/// </summary>
		public /* real */decimal? dc_min_vz_sp { get; set; }
		public /* real */decimal? dc_max_vz_sp1 { get; set; }
		public /* real */decimal? dc_max_vz_sp2 { get; set; }

		/// <summary>
		/// Filled only by the cap derivation for periods from 2005 on; Get never loads it from a
		/// parameter.
		/// </summary>
		public /* real */decimal? dc_zdr_poj_zam2 { get; set; }
		public /* real */decimal? dc_nem_poj_zam { get; set; }
		public /* real */decimal? dc_nem_poj_pod { get; set; }
		public /* real */decimal? dc_soc_fond { get; set; }
		/// <summary>
		/// A yearly amount, unlike the monthly caps.
		/// </summary>
		public /* real */decimal? dc_max_vz_zp_div { get; set; }
	} /* class */
}
