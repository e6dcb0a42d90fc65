namespace AlriDor.ZakSpec {
    using System;
    
    
    /// <summary>
    /// Struktura pro načítání smenovnic
    /// </summary>
    public struct Str_smenovnice {
        
        /// <remarks/>
        public int Id;
        
        /// <remarks/>
        public decimal Os_cislo;
        
        /// <remarks/>
        public short Cislo_pom;
        
        /// <remarks/>
        public long Id_vazby;
        
        /// <remarks/>
        public long Id_smen_pol;
        
        /// <remarks/>
        public System.Nullable<decimal> Dny;
        
        /// <remarks/>
        public System.Nullable<decimal> Hodiny;
        
        /// <remarks/>
        public System.Nullable<decimal> Castka;
        
        /// <remarks/>
        public System.DateTime Den;
        
        /// <remarks/>
        public System.Nullable<int> Davka;
        
        /// <remarks/>
        public string Inf;
        
        /// <remarks/>
        public System.Nullable<int> Id_poz;
    }
}
