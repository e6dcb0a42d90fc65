using System.Collections.Generic;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// A value type, so an assignment copies every field, although the string fields still point to
    /// the same text.
    /// </summary>
    public struct Polozky
    {
        #region 1. úroveì - Pøedané parametry kterými je ovlivnìna modifikace výstupní formy 

        /// <summary>
        /// Kód výrobní jednotky/pracovištì/útvaru, ve kterém se èinnost vykonává (kód je uveden v tabulce Pracoviste)
        /// </summary>
        public int Vyr_kod;

        #endregion

        #region 2. úroveň - parametry které ovlivňují obsah výstupní formy

        /// <summary>
        /// Identifikaèní kód èinnosti, který musí být jedineèný (všechny kódy jsou uvedeny v tabulce Tab_cinnosti) 
        /// </summary>
        public short Ident;

        /// <summary>
        /// Identifikaèní kód náhradní èinnosti
        /// </summary>
        public short? Ident2;

        /// <summary>
        /// Identifikaèní kód náhradní èinnosti
        /// </summary>
        public short? Ident3;

        /// <summary>
        /// Mzdový kód èinnosti se kterým mùžete pracovat v konfiguraci
        /// </summary>
        public short? MzdKod1;

        /// <summary>
        /// Mzdový kód náhradní èinnosti se kterým mùžete pracovat v konfiguraci
        /// </summary>
        public short? MzdKod2;

        /// <summary>
        /// Mzdový kód druhé náhradní èinnosti se kterým mùžete pracovat v konfiguraci
        /// </summary>
        public short? MzdKod3;

        /// <summary>
        /// Zkratka èinnosti
        /// </summary>
        public string Zkratka;

        /// <summary>
        /// Zpùsob evidence èinnosti
        /// </summary>
        public string Zpusob;

        /// <summary>
        /// Název èinnosti
        /// </summary>
        public string Nazev;

        /// <summary>
        /// Priorita zobrazení na terminálu
        /// </summary>
        public short Sumace;

        /// <summary>
        /// Priorita èinnosti v terminálu
        /// </summary>
        public short Term_poradi;

        /// <summary>
        /// Indikátor, zda se bude èinnost zobrazovat v aplikaci Terminál ?
        /// </summary>
        public bool Terminal;

        /// <summary>
        /// Pøenositelnost èinnosti v plánu smìn
        /// </summary>
        public short PlanSmen;

        /// <summary>
        /// Délka pøestávky.
        /// </summary>
        public short Prestavka;

        /// <summary>
        /// Barva popisu èinnosti na pohledu docházky
        /// </summary>
        public string BarvaFore;

        /// <summary>
        /// Barva pozadí buòky èinnosti na pohledu docházky
        /// </summary>
        public string BarvaBack;

        /// <summary>
        /// Není zaimplementováno
        /// </summary>
        public int Prenaset; //Yes/No

        /// <summary>
        /// Použitý kalendáø pro danou èinnost
        /// </summary>
        public int Kalendar;

        /// <summary>
        /// Není zaimplementováno
        /// </summary>
        public int? Strava;

        /// <summary>
        /// Výèet podnikù pro tuto èinnost.
        /// </summary>
        public string Podniky;

        /// <summary>
        /// Výèet druhù pomìrù pro tuto èinnost.
        /// </summary>
        public string DruhyPom;

        /// <summary>
        /// Vrátí dostupná id èinností
        /// </summary>
        public List<short> Idents
        {
            // Returns a new list on every call, so changing it does not change the struct.
            get
            {
                // Ident always comes first; Ident2 and then Ident3 are added only when they have a
                // value, so the list holds one to three items.
                List<short> _vys = new List<short> { Ident };

                // The values are not checked for duplicates, so an Ident2 equal to Ident appears
                // twice.
                if (Ident2.HasValue)
                    _vys.Add(Ident2.Value);
                if (Ident3.HasValue)
                    _vys.Add(Ident3.Value);

                return _vys;
            }
        }

        #endregion
    }
}
