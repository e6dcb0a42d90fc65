/*
 * Builds a typed DataTable for the detail rows of a request, laid out as a fixed set of columns.
 * The columns cover the absence period, the start, continuation and end action flags, and the
 * payment period. They also hold reason and relationship codes, each with a matching "_display"
 * text column, a run of yes/no flags on household and care circumstances, and five numbered care
 * date ranges with five matching ids. The captions give the text a grid or form can show in place
 * of the raw column name, and the serialization constructor lets a serialized copy be rebuilt.
 */
#pragma warning disable 1591

namespace AlriDor.CSSZ.Ednp {
	
	
	/// <summary>
	///Represents the strongly named DataTable class.
	///</summary>
	[global::System.Serializable()]
	[global::System.ComponentModel.DesignerCategoryAttribute("Code")]
	public class DataTableEdnpZadostUdaje : global::System.Data.DataTable {
		
		/// <summary>
		/// Creates the whole schema. Columns get their ordinals in the order they are added here,
		/// so moving a line changes positional access but not access by name. No column sets
		/// AllowDBNull to false, so every column, including the bool and DateTime ones, also
		/// accepts DBNull.Value.
		/// </summary>
		public DataTableEdnpZadostUdaje() {
			this.Columns.Add("id_zadost_detail", typeof(int)).Caption = "id_zadost_detail";
			this.Columns.Add("id_zadosti", typeof(int)).Caption = "id_zadosti";
			this.Columns.Add("poradi", typeof(int)).Caption = "poradi";
			this.Columns.Add("nepritomen_od", typeof(global::System.DateTime)).Caption = "Nepřítomnost od";
			this.Columns.Add("nepritomen_do", typeof(global::System.DateTime)).Caption = "Nepřítomnost do";
			this.Columns.Add("akce_vznik", typeof(bool)).Caption = "Vznik";
			this.Columns.Add("akce_trvani", typeof(bool)).Caption = "Trvání";
			this.Columns.Add("akce_ukonceni", typeof(bool)).Caption = "Ukončení";
			this.Columns.Add("zdroj", typeof(string)).Caption = "Zdroj";
			this.Columns.Add("vyplneno_dne", typeof(global::System.DateTime)).Caption = "Vyplněno dne";
			this.Columns.Add("obdobi", typeof(global::System.DateTime)).Caption = "obdobi";
			this.Columns.Add("davka_od", typeof(global::System.DateTime)).Caption = "Žádost o výplatu od-do";
			this.Columns.Add("davka_do", typeof(global::System.DateTime)).Caption = "davka_do";
			this.Columns.Add("vztah_k_osetrovane", typeof(string)).Caption = "Vztah k ošetřované osobě";
			// No caption is set here, so Caption falls back to the column name, unlike its
			// neighbours.
			this.Columns.Add("vztah_k_osetrovane_display", typeof(string));
			this.Columns.Add("duvod_osetrovani", typeof(string)).Caption = "Důvod ošetřování - Kód";
			this.Columns.Add("duvod_osetrovani_display", typeof(string)).Caption = "Důvod ošetřování";
			this.Columns.Add("ic_zarizeni", typeof(string)).Caption = "IČ_zařízení";
			this.Columns.Add("nazev_zarizeni", typeof(string)).Caption = "nazev_zarizeni";
			this.Columns.Add("spolecna_domacnost", typeof(bool)).Caption = "Ve společné domácnosti";
			this.Columns.Add("je_osamely", typeof(bool)).Caption = "Je osamělý";
			this.Columns.Add("v_peci_dite", typeof(bool)).Caption = "V péči dítě do 16 let";
			this.Columns.Add("jinaos_ppm_rp", typeof(bool)).Caption = "Jiná osoba PPM / RP";
			this.Columns.Add("jinaos_ppm_nec_vol", typeof(bool)).Caption = "Jiná osoba zaměstnána";
			this.Columns.Add("jinaos_ppm_nemoc", typeof(bool)).Caption = "Jiná osoba onemocněla";
			this.Columns.Add("pecoval_celoudobu", typeof(bool)).Caption = "Pečoval osobně po celou dobu";
			// This relationship code is a short, while vztah_k_osetrovane above holds its code as
			// a string, so values must be converted before they are stored in this column.
			this.Columns.Add("spolecna_kod_vztah", typeof(short)).Caption = "Vztah k ošetřované osobě - Kód";
			this.Columns.Add("spolecna_kod_vztah_display", typeof(string)).Caption = "Vztah k ošetřované osobě";
			this.Columns.Add("stridani", typeof(bool)).Caption = "Střídání ošetřujících osob";
			this.Columns.Add("duvod_pece_ppm", typeof(string)).Caption = "Důvod péče o dítě - Kód";
			this.Columns.Add("duvod_pece_ppm_display", typeof(string)).Caption = "Důvod péče o dítě";
			this.Columns.Add("dat_predp_porodu", typeof(global::System.DateTime)).Caption = "Datum předpokládaného porodu";
			this.Columns.Add("hospital_dite", typeof(bool)).Caption = "Hospitalizace dítěte";
			this.Columns.Add("duvod_otcovske", typeof(string)).Caption = "Důvod otcovské - Kód";
			this.Columns.Add("duvod_otcovske_display", typeof(string)).Caption = "Důvod otcovské";
			// Care periods are flattened into five fixed od/do pairs, numbered 1 to 5, rather than
			// kept in a child table. A sixth period has no column to go in.
			this.Columns.Add("pece_od1", typeof(global::System.DateTime)).Caption = "pece_od1";
			this.Columns.Add("pece_do1", typeof(global::System.DateTime)).Caption = "pece_do1";
			this.Columns.Add("pece_od2", typeof(global::System.DateTime)).Caption = "pece_od2";
			this.Columns.Add("pece_do2", typeof(global::System.DateTime)).Caption = "pece_do2";
			this.Columns.Add("pece_od3", typeof(global::System.DateTime)).Caption = "pece_od3";
			this.Columns.Add("pece_do3", typeof(global::System.DateTime)).Caption = "pece_do3";
			this.Columns.Add("pece_od4", typeof(global::System.DateTime)).Caption = "pece_od4";
			this.Columns.Add("pece_do4", typeof(global::System.DateTime)).Caption = "pece_do4";
			this.Columns.Add("pece_od5", typeof(global::System.DateTime)).Caption = "pece_od5";
			this.Columns.Add("pece_do5", typeof(global::System.DateTime)).Caption = "pece_do5";
			// Each id_peceN goes with the pece_odN/pece_doN pair of the same number.
			this.Columns.Add("id_pece1", typeof(int)).Caption = "id_pece1";
			this.Columns.Add("id_pece2", typeof(int)).Caption = "id_pece2";
			this.Columns.Add("id_pece3", typeof(int)).Caption = "id_pece3";
			this.Columns.Add("id_pece4", typeof(int)).Caption = "id_pece4";
			this.Columns.Add("id_pece5", typeof(int)).Caption = "id_pece5";
		}
		
		/// <summary>
		/// DataTable implements ISerializable, so this protected constructor is what
		/// deserialization calls. The parameterless constructor does not run on that path, so the
		/// columns come from the serialized data that base restores, not from the list above.
		/// </summary>
		protected DataTableEdnpZadostUdaje(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
				base(info, context) {
		}
		
	}
}

#pragma warning restore 1591
