namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Nastavení pro automatické generování zohlednění státních svátků (okamžitá operace).
    /// </summary>
    public class AutomatickySvatekSettingD4
    {
        private int? _kod;
        private bool _aplikovat;
        /// <summary>
        /// Typ absence pro automatické generování.
        /// </summary>
        public int? Kod { get { return _kod; } }
        /// <summary>
        /// Aplikovat automatické generování?
        /// </summary>
        public bool Aplikovat { get { return  _aplikovat; } }

        /// <summary>
        /// Instacnuje objekt třídy s nastavením automatického generování zpracovávané absence pro státní sviátky.
        /// </summary>
        public AutomatickySvatekSettingD4() { _kod = null; _aplikovat = false; }
        /// <summary>
        /// Instacnuje objekt třídy s nastavením automatického generování zpracovávané absence pro státní sviátky.
        /// </summary>
        /// <param name="kod">{M} Kód absence</param>
        /// <param name="aplikaovat">{M} Automatické generování, true/false</param>
        public AutomatickySvatekSettingD4(int kod, bool aplikaovat)
        {
            // Here the code is always set. Whether it is applied depends only on the flag, not on
            // the code.
            _kod = kod;
            _aplikovat = aplikaovat;
        }
    }
}
