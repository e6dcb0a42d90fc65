/*
 * Holds the ten specifikum_1 to specifikum_10 values of a cis_notifikaci row as strings, plus ten
 * Vyznam strings. NotifInfoData._GetData fills the Specifikum values, and NotifInfo.InsertIntoDB
 * writes them into a new row.
 */
using Newtonsoft.Json.Linq;

namespace ASServer
{

	public class TaskParametersType
	{
		/// <summary>
		/// Specifikum01 to Specifikum10 map in order onto specifikum_1 to specifikum_10, so
		/// renumbering a property would swap values between columns.
		/// </summary>
		public string Specifikum01 { get; set; }
		public string Specifikum02 { get; set; }
		public string Specifikum03 { get; set; }
		public string Specifikum04 { get; set; }
		public string Specifikum05 { get; set; }
		public string Specifikum06 { get; set; }
		public string Specifikum07 { get; set; }
		public string Specifikum08 { get; set; }
		public string Specifikum09 { get; set; }
		public string Specifikum10 { get; set; }
		public string Vyznam01 { get; set; }
		public string Vyznam02 { get; set; }
		public string Vyznam03 { get; set; }
		public string Vyznam04 { get; set; }
		public string Vyznam05 { get; set; }
		public string Vyznam06 { get; set; }
		public string Vyznam07 { get; set; }
		public string Vyznam08 { get; set; }
		public string Vyznam09 { get; set; }
		public string Vyznam10 { get; set; }

		public void GetData(int aKod)
		{

		}
	}
}
