namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Nastavení pro automatické generování odpracované doby (okamžitá operace).
    /// </summary>
    public class AutomatickeGenerovaniSettingD4
    {
        private int? _kod;
        private AutomatickeGenerovaniOdprDobyVariantaEnum _varianta;
        /// <summary>
        /// Typ absence pro automatické generování.
        /// </summary>
        public int? Kod { get { return _kod; } }
        /// <summary>
        /// Aplikovat automatické generování?
        /// </summary>
        public bool Aplikovat { get { return (_kod != null && _varianta != AutomatickeGenerovaniOdprDobyVariantaEnum.Neaplikovat); } }
        /// <summary>
        /// Varianta pro automatické generování.
        /// </summary>
        public AutomatickeGenerovaniOdprDobyVariantaEnum Varianta { get { return _varianta; } }

        /// <summary>
        /// Instacnuje objekt třídy s nastavením automatického generování zpracovávané absence.
        /// </summary>
        public AutomatickeGenerovaniSettingD4() {  _kod = null; }
        /// <summary>
        /// <para>Instacnuje objekt třídy s nastavením automatického generování zpracovávané absence.</para>
        /// <example>Použití: 
        /// <code>
	    ///     var aktSett = new AutomatickeGenerovaniSettingD4(14, AutomatickeGenerovaniOdprDobyVariantaEnum.PoUjeti);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="kod">{M} Kód absence</param>
        /// <param name="varianta">{M} Varianta automatického generování, <see cref="AutomatickeGenerovaniOdprDobyVariantaEnum"/></param>
        public AutomatickeGenerovaniSettingD4(int? kod, AutomatickeGenerovaniOdprDobyVariantaEnum varianta)
        {
            // A null code is accepted here. It simply makes Aplikovat false whatever variant is
            // given.
            _kod = kod;
            _varianta = varianta;
        }
    }
}
