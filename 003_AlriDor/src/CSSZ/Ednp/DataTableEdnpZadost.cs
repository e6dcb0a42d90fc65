/*
 * Defines a DataTable with seventeen typed, captioned columns set up in its constructor, plus the
 * serialization constructor through which a serialized instance is rebuilt.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace AlriDor.CSSZ.Ednp
{
    [Serializable()]
    [DesignerCategory("Code")]
    public class DataTableEdnpZadost : DataTable
    {
        /// <summary>
        /// Column names are the keys for reading values from rows, while captions are only display
        /// text. Renaming a column breaks any code that reads it by name, but changing a caption
        /// does not.
        /// </summary>
        public DataTableEdnpZadost()
        {
            Columns.Add("id_zadosti", typeof(int)).Caption = "id_zadosti";
            Columns.Add("varsymb_podniku", typeof(string)).Caption = "Variab. symbol";
            Columns.Add("os_cislo", typeof(decimal)).Caption = "Zaměstnanec";
            Columns.Add("cislo_rozhodnuti", typeof(string)).Caption = "Číslo rozhodnutí";
            Columns.Add("bez_cr", typeof(bool)).Caption = "Bez čísla rozhodnutí";
            Columns.Add("druh", typeof(string)).Caption = "Druh dávky - Kód";
            Columns.Add("druh_display", typeof(string)).Caption = "Druh dávky - Význam";
            Columns.Add("id_rod_prisl", typeof(int)).Caption = "Osoba (ošetřovaná/dítě)";
            Columns.Add("rodne_cislo", typeof(string)).Caption = "Rodné číslo";
            Columns.Add("datum_narozeni", typeof(System.DateTime)).Caption = "Dat. narození";
            Columns.Add("prijmeni", typeof(string)).Caption = "Příjmení";
            Columns.Add("jmeno", typeof(string)).Caption = "Jméno";
            Columns.Add("nepritomen_od", typeof(System.DateTime)).Caption = "Nepřítomnost od";
            Columns.Add("pozdeji", typeof(string)).Caption = "pozdeji";
            Columns.Add("sluzebni", typeof(bool)).Caption = "Policista";
            Columns.Add("poznamka", typeof(string)).Caption = "Poznámka";
            Columns.Add("porizeno", typeof(string)).Caption = "porizeno";
        }

        /// <summary>
        /// Used during deserialization, where the base constructor restores the columns and rows
        /// from the serialized data. The column setup in the public constructor does not run on
        /// this path.
        /// </summary>
        protected DataTableEdnpZadost(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
