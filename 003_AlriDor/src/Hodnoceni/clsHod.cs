namespace AlriDor.Hodnoceni
{
    /// <summary>
    /// Kdo údaje hodnocení edituje (hz_hod_cil.sta_edt, hz_hod_pol.sta_edt): bez sebehodnocení se zapisuje jen 2
    /// </summary>
    public enum clsHod : short
    {
        /// <summary>sebehodnocení zaměstnance</summary>
        edtSeb = 1,
        /// <summary>hodnotitel</summary>
        edtHod = 2
    }
}
