/*
 * Abstract base that fixes VlastnostSetable to bool. Because false equals default(bool), GetValue
 * treats a stored false as unset.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public abstract class VlastnostEditableBoolean : VlastnostSetable<bool>
    {
        public VlastnostEditableBoolean(bool default_value, VlastnostLevelSetting level) : base(default_value, level)
        {

        }

    }

}
