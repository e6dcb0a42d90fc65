/*
 * Editable flag holding a nullable bool, settable at both app and PPM level. A default of false
 * turns editing off completely: GetValue returns false and both editable checks return false,
 * whatever values are stored.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class VlastnostEditable : VlastnostEditableBooleanNulable
    {
        


        public VlastnostEditable(bool def_value)
            : base(def_value, VlastnostLevelSetting.BOTH)
        {
            // The level is BOTH in every case; this assignment does not change it.
            if (!def_value)
            {
                _level = VlastnostLevelSetting.BOTH;
            }
        }

        public VlastnostEditable()
            : base(false, VlastnostLevelSetting.BOTH)
        {
            _level = VlastnostLevelSetting.BOTH;
        }

        /// <summary>
        /// With a default of true, a stored PPM value wins, then an app value, else true. For
        /// example, a PPM value of false gives false even when the app value is true, because false
        /// differs from null.
        /// </summary>
        public override bool? GetValue()
        {
            if (_default_value == false)
            {
                return false;
            }
            return (bool)base.GetValue();
        }

        /// <summary>
        /// Editing at PPM level additionally requires editing at app level.
        /// </summary>
        public override bool IsOnPPMVlastnostEditable()
        {
            if (!IsOnAppVlastnostditable())
            {
                return false;
            }
            return base.IsOnPPMVlastnostEditable();
        }

        public override bool IsOnAppVlastnostditable()
        {
            if (_default_value == false)
            {
                return false;
            }
            return base.IsOnAppVlastnostditable();
        }


    }
}
