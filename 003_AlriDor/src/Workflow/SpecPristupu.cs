namespace AlriDor.Workflow {
    
    /// <remarks/>
    public enum SpecPristupu {
        
        /// <remarks/>
        adresat,
        
        /// <remarks/>
        spravce,
        
        /// <remarks/>
        vydavatel,
        
        /// <remarks/>
        ostatni,
    }
}
