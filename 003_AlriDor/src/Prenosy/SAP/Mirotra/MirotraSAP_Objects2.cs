using System;
using AlriDor.Prenosy.SAP.Mirotra;

namespace AlriDor.Prenosy.SAP.Mirotra
{
    /// <summary>
    /// Organizační jednotka.
    /// </summary>
    public class Department
    {
        /// <summary>
        /// Číslo org. jednotky.
        /// </summary>
        public string cisOJ { get; set; }

        /// <summary>
        /// Název org. jednotky.
        /// </summary>
        public string nazevOJ { get; set; }

        /// <summary>
        /// Datum platnosti od.
        /// </summary>
        public DateTime? platnostOd { get; set; }

        /// <summary>
        /// Datum platnosti do.
        /// </summary>
        public DateTime? platnostDo { get; set; }

        /// <summary>
        /// Nadřízená org. jednotka (cislo_oj) daného řádku. U vrcholových org. jednotek je hodnota '1'.
        /// </summary>
        public string nadrizOJ { get; set; }

        /// <summary>
        /// Je v systemizaci. 1=ano
        /// </summary>
        public bool jeVSystemizaci { get; set; }
    }

    /// <summary>
    /// Střdiskoe nákladů.
    /// </summary>
    public class CostCenter
    {
        /// <summary>
        /// Číslo střediska nákladů.
        /// </summary>
        public string cisNS;

        /// <summary>
        /// Název střediska nákladů.
        /// </summary>
        public string nazevNS;

        /// <summary>
        /// Datum platnosti od.
        /// </summary>
        public DateTime? platnostOd;

        /// <summary>
        /// Datum platnosti do.
        /// </summary>
        public DateTime? platnostDo;
    }

    /// <summary>
    /// Logovací tabulka.
    /// </summary>
    public class DbArch
    {
        /// <summary>
        /// Primární klíč.
        /// </summary>
        public int id;

        /// <summary>
        /// Osobní číslo zaměstnance.
        /// </summary>
        public decimal? osCislo;

        /// <summary>
        /// Pořadové číslo pracovní smlouvy.
        /// </summary>
        public short? cisloPom;

        /// <summary>
        /// Název tabulky, do které se zapisuje změna.
        /// </summary>
        public string tabulka;

        /// <summary>
        /// Název sloupce.
        /// </summary>
        public string sloupec;

        /// <summary>
        /// Příznak vzniku záznamu. I=Insert, U=Update.
        /// </summary>
        public string druhZmeny;

        /// <summary>
        /// Hodnota před změnou.
        /// </summary>
        public string oldHodnota;

        /// <summary>
        /// Hodnota po změně.
        /// </summary>
        public string newHodnota;

        /// <summary>
        /// Podmínka, která identifikuje, do kterého záznamu se promítla změna.
        /// </summary>
        public string podminka;

        /// <summary>
        /// Datum změny (datum)
        /// </summary>
        public DateTime datumZmeny;

        /// <summary>
        /// Čas změny (cas)
        /// </summary>
        public string casZmeny;

        /// <summary>
        /// Klíč do tabulk obdobi.
        /// </summary>
        public DateTime vObdobi;
    }

    /// <summary>
    /// Pracovní místo systemizované pozice. 
    /// </summary>
    public class JobPlacement
    {
        /// <summary>
        /// Osobní číslo zaměstnance.
        /// </summary>
        public decimal OsCislo { get; set; }

        /// <summary>
        /// Pořadové číslo pracovní smlouvy.
        /// </summary>
        public short CisloPom { get; set; }

        /// <summary>
        /// Datum platnosti pracovního místa od.
        /// </summary>
        public DateTime PlatnostOd { get; set; }

        /// <summary>
        /// Datum platnosti pracovního místa do.
        /// </summary>
        public DateTime? PlatnostDo { get; set; }

        /// <summary>
        /// Id expertního atributu, ze kterého se bere hodnota expertního atributu.
        /// </summary>
        public int IdJob { get; set; }

    }
}
