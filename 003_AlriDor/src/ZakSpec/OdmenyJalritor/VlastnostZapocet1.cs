/*
 * Nullable bool property settable only at app level, defaulting to false when the argument is null
 * or none is given.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class VlastnostZapocet1 : VlastnostEditableBooleanNulable
    {
        static bool _impleZapocet = false;
        public VlastnostZapocet1(bool? default_value)
            : base(default_value, VlastnostLevelSetting.APP)
        {
            // The base receives the raw argument, and a null is replaced by false here.
            _default_value = default_value ?? _impleZapocet;
        }

        public VlastnostZapocet1()
            : base(_impleZapocet, VlastnostLevelSetting.APP)
        {
            _default_value = _impleZapocet;
        }
    }
}
