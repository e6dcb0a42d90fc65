/*
 * Defines a typed DataTable with a fixed schema of roughly seventy columns, all added in the
 * parameterless constructor, and no rows, keys or constraints of its own. Most columns get a Czech
 * caption for display. Several values are stored as pairs: a raw column next to a "_display"
 * column, or a date column next to a separate string time column. The class is marked serializable
 * and has the matching protected constructor, so instances can be rebuilt from serialized data.
 */
using System;

namespace AlriDor.Sluzebky
{
    [Serializable]
    [System.ComponentModel.DesignerCategory("Code")]
    public class DataTableSlcHlavicka : System.Data.DataTable
    {
        /// <summary>
        /// Columns appear in the order they are added. AllowDBNull is left at its default, so every
        /// column accepts DBNull and rows can be only partly filled.
        /// </summary>
        public DataTableSlcHlavicka()
        {
            // Columns.Add returns the new DataColumn, which lets the caption be set in the same
            // statement. Columns added without a caption show their ColumnName, because
            // DataColumn.Caption falls back to it.
            Columns.Add("ev_cislo", typeof(int)).Caption = "ID CP";
            Columns.Add("par_ev_cislo", typeof(int)).Caption = "ID Parent CP";
            Columns.Add("cislo", typeof(string)).Caption = "Číslo SC";

            Columns.Add("os_cislo", typeof(decimal)).Caption = "os_cislo";
            Columns.Add("cislo_pom", typeof(decimal)).Caption = "Číslo poměru";
            Columns.Add("zamestnanec", typeof(string));
            Columns.Add("bu", typeof(string));
            Columns.Add("bydliste", typeof(string));
            Columns.Add("kmen_str_nazev", typeof(string));

            Columns.Add("typ", typeof(string)).Caption = "Typ";
            Columns.Add("typ_vyznam", typeof(string));

            Columns.Add("poc_misto", typeof(string)).Caption = "Počátek cesty - Místo";
            // The date is a DateTime, but the time of day sits in the separate string column
            // cas_od. A full timestamp has to be assembled by parsing that string; the same split
            // holds for dat_do and cas_do.
            Columns.Add("dat_od", typeof(DateTime)).Caption = "Počátek cesty - Datum";
            Columns.Add("cas_od", typeof(string)).Caption = "Počátek cesty - Čas";

            Columns.Add("kon_misto", typeof(string)).Caption = "Konec cesty - Místo";
            Columns.Add("dat_do", typeof(DateTime)).Caption = "Konec cesty - Datum";
            Columns.Add("cas_do", typeof(string)).Caption = "Konec cesty - Čas";

            Columns.Add("cil", typeof(string)).Caption = "Místo jednání";
            Columns.Add("cil_zeme", typeof(string)).Caption = "Země";
            // This column and cil_zeme share the caption "Země". Looking a column up by caption is
            // therefore ambiguous, so code should address columns by ColumnName. The same
            // duplicate-caption pattern repeats for druh/druh_display and id_proj/id_proj_display.
            Columns.Add("cil_zeme_display", typeof(string)).Caption = "Země";

            Columns.Add("ucel", typeof(string)).Caption = "Účel cesty";

            Columns.Add("spolucestujici", typeof(string)).Caption = "Spolucestující";
            // Ten fixed decimal slots, spolu1 to spolu10, sit beside the free-text spolucestujici
            // column. An eleventh entry has no column to go into.
            Columns.Add("spolu1", typeof(decimal)).Caption = "Spolucestující 1";
            Columns.Add("spolu2", typeof(decimal)).Caption = "Spolucestující 2";
            Columns.Add("spolu3", typeof(decimal)).Caption = "Spolucestující 3";
            Columns.Add("spolu4", typeof(decimal)).Caption = "Spolucestující 4";
            Columns.Add("spolu5", typeof(decimal)).Caption = "Spolucestující 5";
            Columns.Add("spolu6", typeof(decimal)).Caption = "Spolucestující 6";
            Columns.Add("spolu7", typeof(decimal)).Caption = "Spolucestující 7";
            Columns.Add("spolu8", typeof(decimal)).Caption = "Spolucestující 8";
            Columns.Add("spolu9", typeof(decimal)).Caption = "Spolucestující 9";
            Columns.Add("spolu10", typeof(decimal)).Caption = "Spolucestující 10";

            Columns.Add("druh_dopr", typeof(string)).Caption = "Určený dopravní prostředek";
            Columns.Add("druh_dopr_display", typeof(string)).Caption = "Určený dopravní prostředek - Názvy";

            Columns.Add("voz_nazev", typeof(string)).Caption = "Název vozidla";
            Columns.Add("spz", typeof(string)).Caption = "SPZ";

            Columns.Add("pohonna_hmota", typeof(string)).Caption = "Pohonná hmota";
            Columns.Add("prum_spotreba", typeof(decimal)).Caption = "Prům. spotřeba";

            Columns.Add("spotreba_mesto", typeof(decimal)).Caption = "Spotřeba město";
            Columns.Add("spotreba_mimo", typeof(decimal)).Caption = "Spotřeba mimo město";

            // A second full set of fuel type and consumption columns, mirroring pohonna_hmota,
            // prum_spotreba, spotreba_mesto and spotreba_mimo for a second fuel.
            Columns.Add("ph2", typeof(string)).Caption = "Pohonná hmota 2";
            Columns.Add("spotr_komb2", typeof(decimal)).Caption = "Prům. spotřeba PH 2";
            Columns.Add("spotr_mesto2", typeof(decimal)).Caption = "Spotřeba město PH 2";
            Columns.Add("spotr_mimo2", typeof(decimal)).Caption = "Spotřeba mimo město PH 2";

            Columns.Add("cislo_poj", typeof(string)).Caption = "Číslo poj.";
            Columns.Add("platne_poj", typeof(bool)).Caption = "Platné hav. poj.";

            Columns.Add("vytvor_dne", typeof(DateTime)).Caption = "Datum vytvoření";
            Columns.Add("vytvoril", typeof(string)).Caption = "Vytvořil (login)";
            Columns.Add("souhl_dne", typeof(DateTime)).Caption = "Datum souhlasu";
            Columns.Add("souhlasil", typeof(string)).Caption = "Souhlasil";
            Columns.Add("povolil_osc", typeof(decimal)).Caption = "Povolil os.č.";
            Columns.Add("povolil_dne", typeof(DateTime)).Caption = "Datum povolení";
            Columns.Add("povolil", typeof(string)).Caption = "Povolil";
            Columns.Add("pzn", typeof(string)).Caption = "Poznámka";

            Columns.Add("kapes_proc", typeof(int)).Caption = "Kapesné zahraničí";
            Columns.Add("kapes_t_proc", typeof(int)).Caption = "Kapesné tuzemsko";

            Columns.Add("druh", typeof(string)).Caption = "Druh";
            Columns.Add("druh_display", typeof(string)).Caption = "Druh";

            Columns.Add("predp_nakl", typeof(decimal)).Caption = "Předpokládané náklady";
            Columns.Add("predp_nakl_mena", typeof(string)).Caption = "Předp. náklady - měna";

            Columns.Add("id_proj", typeof(int)).Caption = "Projekt";
            Columns.Add("id_proj_display", typeof(string)).Caption = "Projekt";

            // These flag, date and text columns have no caption, so grids show the raw column
            // names.
            Columns.Add("let", typeof(bool));
            Columns.Add("let_o", typeof(DateTime));
            Columns.Add("let_p", typeof(DateTime));
            Columns.Add("let_oti", typeof(string));
            Columns.Add("let_pti", typeof(string));
            Columns.Add("ubyt", typeof(bool));
            Columns.Add("aut_puj", typeof(bool));
            Columns.Add("mdata", typeof(bool));
            Columns.Add("vizum", typeof(bool));
            Columns.Add("ost", typeof(string));
        }

        /// <summary>
        /// Used when deserializing. The base constructor restores the columns and rows from
        /// SerializationInfo and the parameterless constructor does not run, so the schema comes
        /// from the stream. The column list above is not added a second time.
        /// </summary>
        protected DataTableSlcHlavicka(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
