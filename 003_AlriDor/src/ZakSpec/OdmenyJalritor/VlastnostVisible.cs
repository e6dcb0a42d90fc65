/*
 * Visibility flag holding a nullable bool. A default of true allows both app and PPM settings. A
 * default of false switches the level to DEFAULT, so the value stays false, the app and PPM
 * getters and setters throw, and both editable checks return false.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class VlastnostVisible : VlastnostEditableBooleanNulable
    {
        public VlastnostVisible(bool def_value)
            : base(def_value, VlastnostLevelSetting.BOTH)
        {
            if (!def_value)
            {
                _level = VlastnostLevelSetting.DEFAULT;
            }
        }

        public VlastnostVisible()
            : base(false, VlastnostLevelSetting.DEFAULT)
        {
            _level = VlastnostLevelSetting.DEFAULT;
        }

        /// <summary>
        /// At DEFAULT the stored layers are ignored.
        /// </summary>
        public override bool? GetValue()
        {
            if (_level == VlastnostLevelSetting.DEFAULT) {
                return _default_value;
            }
            return base.GetValue();
        }

        /// <summary>
        /// PPM editing needs a true default, and at level APP an app value of false also blocks it.
        /// </summary>
        public override bool IsOnPPMVlastnostEditable()
        {
            // Both constructors pass a non-null default, so this cast holds.
            if (!(bool)_default_value)
            {
                // nemozne nastavit zadnou defaultni hodnotu
                return false;
            }
            else
            {
                if (_level == VlastnostLevelSetting.APP)
                {
                    // kdyz je nastavena na aplikacni urovni, tak se nebude zobrazovat na ppm
                    if (GetApp() == false)
                    {
                        return false;
                    }
                }
            }
            return base.IsOnPPMVlastnostEditable();
        }

        public override bool IsOnAppVlastnostditable()
        {
            if (!(bool)_default_value)
            {
                return false;
            }
            return base.IsOnAppVlastnostditable();
        }

    }
}
