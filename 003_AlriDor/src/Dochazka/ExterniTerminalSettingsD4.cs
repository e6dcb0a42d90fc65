/*
 * Wraps a terminal name that is set once through the constructor, and derives an Enabled flag from
 * whether that name is present.
 */
namespace AlriDor.Dochazka
{
    public class ExterniTerminalSettingsD4
    {
        public ExterniTerminalSettingsD4(string terminal)
        {
            Terminal = terminal;
        }
        public string Terminal { get; internal set; }
        public bool Enabled
        {
            get
            {
                // An empty string disables the terminal just as null does.
                return !string.IsNullOrEmpty(Terminal);
            }
        }
    }
}
