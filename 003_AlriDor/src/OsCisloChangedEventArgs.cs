namespace AlriDor
{
    /// <summary>
    /// Event args pro event předávající změny.
    /// </summary>
    public class OsCisloChangedEventArgs
    {
        private Systemizace.StrPracPom _newOsCisloPomer;
        private Systemizace.StrPracPom _oldOsCisloPomer;

        public OsCisloChangedEventArgs(Systemizace.StrPracPom oldOsCisloPomer, Systemizace.StrPracPom newOsCisloPomer)
        {
            _newOsCisloPomer = newOsCisloPomer;
            _oldOsCisloPomer = oldOsCisloPomer;
        }

        /// <summary>
        /// Nová hodnota, osPom volaného
        /// </summary>
        public Systemizace.StrPracPom NewOsCisloPomer
        {
            get { return _newOsCisloPomer; }
        }

        /// <summary>
        /// Původní hodnota, osPom volaného
        /// </summary>
        public Systemizace.StrPracPom OldOsCisloPomer
        {
            get { return _oldOsCisloPomer; }
        }
    }
}
