/*
 * Abstract base that fixes VlastnostSetable to int. A stored 0 counts as unset in GetValue.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public abstract class VlastnostEditableInt : VlastnostSetable<int>
    {

        public VlastnostEditableInt(int default_value, VlastnostLevelSetting level) : base (default_value, level)
        {
        }

    }

}
