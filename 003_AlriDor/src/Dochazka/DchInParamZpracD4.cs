/*
 * Input parameters for one processing pass, gathered in a plain property bag: settings objects,
 * lists of records and a few scalar values, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;

namespace AlriDor.Dochazka
{
	public class DchInParamZpracD4
	{
		public ParametryDochazky ParDoch { get; set; }
		/// <summary>
		/// The getter is public but the setter is internal, so only code in this assembly can
		/// assign it.
		/// </summary>
		public StrZam Zamestnanec
		{
			get;
			internal set;
		}
		public SmennePriplatkySettingD4 SmennePriplatkySetting { get; set; }
		public PriplatekSvatekSettingD4 PriplatekSvatekSettings { get; set; }
		public AbsenceSettingD4 AbsenceSettings { get; set; }
		public PrestavkySettingD4 PrestavkySetting { get; set; }
		public StravenkySettingD4 StravenkySetting { get; set; }
		public AutomatickeGenerovaniSettingD4 AutGenerovaniOdpracDobySettings { get; set; }
		public AutomatickySvatekSettingD4 AutSvatek { get; set; }

		/// <summary>
		/// None of these properties has an initializer, so each list and settings object is null
		/// until something assigns it.
		/// </summary>
		public List<IntervalyHrubeD4> PruchodyNeupravene { get; set; }
		public List<PrtlPrescasyD4Res> PrescasyPrevedene { get; set; }
		public List<PrtlPrescasyD4Res> PrescasyUrceneKPropl { get; set; }
		public List<SmenaPlanovana> Smeny { get; set; }
		public List<DchKod> DchKody { get; set; }

		public bool PrenasetOdpracDobu { get; set; }
		public int KodZaklMzdy { get; set; }
		public PrescasySettingD4 PrescasySetting
		{
			get;
			internal set;
		}
		/// <summary>
		/// Like the employee and overtime settings, this list can be assigned only from inside the
		/// assembly.
		/// </summary>
		public List<DateTime> Svatky
		{
			get;
			internal set;
		}
		#region "dopocitavane"


		/// <summary>
		/// Both properties in this region also have internal setters.
		/// </summary>
		public PriplatekNedeleSettingD4 PriplatekNedeleSettings
		{
			get;
			internal set;
		}
		public PriplatekSobotaSettingD4 PriplatekSobotaSettings
		{
			get;
			internal set;
		}
		#endregion 
	}
}
