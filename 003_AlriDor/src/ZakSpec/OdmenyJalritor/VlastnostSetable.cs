/*
 * Holds one property value in three layers: a default, an app value and a PPM value. _level
 * decides which layers may be set and read, and the getter or setter of a disallowed layer throws.
 * GetValue resolves PPM before app before default, treating default(T) as not set. The virtual
 * IsOn methods report which layers are editable, and subclasses narrow them.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class VlastnostSetable<T>
    {
        /// <summary>
        /// Readable through GetDefault at every level.
        /// </summary>
        protected T _default_value;
        protected T _app_value;
        protected T _ppm_value;
        /// <summary>
        /// APP, PPM, BOTH or DEFAULT; DEFAULT or any other value allows neither the app nor the PPM
        /// layer.
        /// </summary>
        protected VlastnostLevelSetting _level;

        public VlastnostSetable(T default_value, VlastnostLevelSetting level_setting)
        {
            _default_value = default_value;
            _level = level_setting;
        }

        /// <summary>
        /// Throws at any level other than APP or BOTH.
        /// </summary>
        public void SetApp(T val)
        {
            if (_level == VlastnostLevelSetting.APP || _level == VlastnostLevelSetting.BOTH)
            {
                _app_value = val;
            }
            else
            {
                throw new Exception("Nastavovat vlastnost na aplikační úrovni není povoleno");
            }
        }
        public T GetApp()
        {
            if (_level == VlastnostLevelSetting.APP || _level == VlastnostLevelSetting.BOTH)
            {
                return _app_value;
            }
            throw new Exception("Číst vlastnost na aplikační úrovni není povoleno");
        }

        public T GetDefault()
        {
            return _default_value;
        }

        /// <summary>
        /// Throws at any level other than PPM or BOTH.
        /// </summary>
        public void SetPPM(T val)
        {
            if (_level == VlastnostLevelSetting.PPM || _level == VlastnostLevelSetting.BOTH)
            {
                _ppm_value = val;
            }
            else
            {
                throw new Exception(string.Format("Nastavovat vlastnost typu'{0}' na PPM úrovni není povoleno", this.GetType()));
            }
        }

        public T GetPPM()
        {
            if (_level == VlastnostLevelSetting.PPM || _level == VlastnostLevelSetting.BOTH)
            {
                return _ppm_value;
            }
            throw new Exception(string.Format("Číst vlastnost typu '{0}' na PPM úrovni není povoleno", this.GetType()));
        }

        /// <summary>
        /// Reads the PPM layer, so it throws wherever PPM is not allowed. For a non-nullable T the
        /// null check always passes and the PPM value is returned.
        /// </summary>
        public T GetPPMORDefault()
        {
            T val = GetPPM();
            if (val != null)
            {
                return val;
            }
            return GetDefault();
        }

        public virtual bool IsOnPPMVlastnostEditable()
        {
            return _level == VlastnostLevelSetting.PPM || _level == VlastnostLevelSetting.BOTH;
        }

        public virtual bool IsOnAppVlastnostditable()
        {
            return _level == VlastnostLevelSetting.APP || _level == VlastnostLevelSetting.BOTH;
        }

        /// <summary>
        /// Example with bool? at BOTH: PPM null, app true and default false returns true, while PPM
        /// false returns false. At DEFAULT, the default is returned.
        /// </summary>
        public virtual T GetValue()
        {
            if (_level == VlastnostLevelSetting.BOTH)
            {
                if (!EqualityComparer<T>.Default.Equals(_ppm_value, default(T)))
                {
                    return _ppm_value;
                }
                else if (!EqualityComparer<T>.Default.Equals(_app_value, default(T)))
                {
                    return _app_value;
                }
            }
            else if (_level == VlastnostLevelSetting.APP)
            {
                if (!EqualityComparer<T>.Default.Equals(_app_value, default(T)))
                {
                    return _app_value;
                }
            }
            else if (_level == VlastnostLevelSetting.PPM)
            {
                if (!EqualityComparer<T>.Default.Equals(_ppm_value, default(T)))
                {
                    return _ppm_value;
                }
            }
            return _default_value;
        }
    }


}
