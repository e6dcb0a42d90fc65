using System;
using System.Collections.Generic;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// One argument bag for every report; the numbered OA fields are general slots whose meaning
    /// depends on the report picked by IdSestavy.
    /// </summary>
    public struct RetrieveArgs
    {
        public Decimal OsCislo;
        public Int16 CisloPom;
        public Int32 IdPracmista;
        public DateTime DatumOd;
        public DateTime DatumDo;
        public string Obdobi;
        public string OdObdobi;
        public string DoObdobi;
        public string KmenStr;
        public string PracStr;
        /// <summary>
        /// Division and centre group are nullable, so null can mean no filter, apart from a real
        /// value.
        /// </summary>
        public int? Divize;
        public int? SkupStred;
        public int IdSestavy;

        /// <summary>
        /// OAS0 to OAS9 are general text arguments; each report reads only the ones it needs.
        /// </summary>
        public String OAS0;
        public String OAS1;
        public String OAS2;
        public String OAS3;
        public String OAS4;
        public String OAS5;
        public String OAS6;
        public String OAS7;
        public String OAS8;
        public String OAS9;
        public Int32 OAI1;
        public Int16 OAI2;
        public Int32 OAI3;
        public Boolean OAB1;
        public Boolean OAB2;
        public Boolean OAB3;
        public Boolean OAB4;
        public Boolean OAB5;
        public Boolean OAB6;
        public Boolean OAB7;
        public DateTime OAD1;
        public DateTime OAD2;
        public Decimal OADec1;
        /// <summary>
        /// Being a struct, a copy of these arguments shares this same list.
        /// </summary>
        public List<Int32> OALI1;

        /// <summary>
        /// Sorting, filtering and paging settings for the returned rows; StartRowIndex and
        /// MaximumRows set the slice.
        /// </summary>
        public string SortExpression;
        public string FilterExpression;
        public int StartRowIndex;
        public int MaximumRows;
    }
    /// <summary>
    /// Role of a column in a chart; None is zero, so a default value marks an unused column.
    /// </summary>
    public enum GrafColumn { None = 0, Label = 1, Hodnota = 2, Label_legenda = 3 }
    /// <summary>
    /// Položka evidenčního seznamu
    /// </summary>
    public struct Zamel
    {
        /// <summary>
        /// Id podniku
        /// </summary>
        public int id_podniku;
        /// <summary>
        /// Kmenové střediko
        /// </summary>
        public string kmen_str;
        /// <summary>
        /// Název
        /// </summary>
        public string nazev;
        /// <summary>
        /// IČO
        /// </summary>
        public string ico;
        /// <summary>
        /// Var symbol
        /// </summary>
        public string var_symbol;
        /// <summary>
        /// Ulice
        /// </summary>
        public string ulice;
        /// <summary>
        /// Číslo popisné
        /// </summary>
        public string cp;
        /// <summary>
        /// Obec
        /// </summary>
        public string obec;
        /// <summary>
        /// PSČ
        /// </summary>
        public string psc;
        /// <summary>
        /// Stát
        /// </summary>
        public string stat;
        /// <summary>
        /// Email
        /// </summary>        
        public string email;
        /// <summary>
        /// Telefon
        /// </summary>
        public string telefon;
        /// <summary>
        /// id datové schránky
        /// </summary>
        public string id_ds;
        /// <summary>
        /// IČ OSSZ
        /// </summary>
        public string kod_ossz;
        /// <summary>
        /// Název OSSZ
        /// </summary>
        public string nazev_ossz;
    }
}
