using AlriDor.Data;


namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Sada parametrů pro zkrácení absence na základě doby odpracované.
    /// </summary>
    public class AbsenceOrezavaniSettingsD4
    {
        /// <summary>
        /// Orezávat pulední dny?
        /// </summary>
        public bool OrezavatPulDny { get; private set; }

        /// <summary>
        /// Orezávat celé dny?
        /// </summary>
        public bool OrezavatCeleDny { get; private set; }

        /// <summary>
        /// Instacnuje objekt třídy s nastavením parametrů.
        /// </summary>
        /// <param name="orezavatPuldny">{O} Orezávat pulední dny?</param>
        /// <param name="orezavatCeleDny">{O} Orezávat celé dny?</param>
        public AbsenceOrezavaniSettingsD4(bool orezavatPuldny, bool orezavatCeleDny)
        {
            // Both flags are fixed at construction and cannot be changed afterwards from outside
            // the class.
            this.OrezavatPulDny = orezavatPuldny;
            this.OrezavatCeleDny = orezavatCeleDny;
        }
    }
}
