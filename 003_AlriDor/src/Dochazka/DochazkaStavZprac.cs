using System;

namespace AlriDor.Dochazka
{
    public enum DochazkaStavZpracType { Nic, AutDoplneni }

    /// <summary>
    /// What the user's attendance processing is doing now (Globals.ZpracDochazky, kept in the session).
    /// </summary>
    [Serializable]
    public class DochazkaStavZprac
    {
        private DochazkaStavZpracType _hromZprac;

        /// <summary>
        /// Setting it stores the state in the session, as Globals.ZpracDochazky hands out a new object
        /// while none is stored.
        /// </summary>
        public DochazkaStavZpracType HromZprac
        {
            get { return _hromZprac; }
            set { _hromZprac = value; Globals.ZpracDochazky = this; }
        }
    }
}
