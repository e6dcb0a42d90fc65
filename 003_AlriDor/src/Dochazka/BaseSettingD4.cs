/*
 * Holds the IDochazkaD4 instance given to the constructor; only code in the same assembly can
 * replace it.
 */
using AlriDor.Dochazka.D4;

namespace AlriDor.Dochazka
{
    public class BaseSettingD4
    {
        public IDochazkaD4 Dochazka { get; internal set; }

        public BaseSettingD4(IDochazkaD4 d)
        {
            Dochazka = d;
        }
    }
}
