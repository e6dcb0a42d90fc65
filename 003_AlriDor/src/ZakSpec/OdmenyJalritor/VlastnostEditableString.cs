/*
 * Abstract base that fixes VlastnostSetable to string. A stored null counts as unset in GetValue.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public abstract class VlastnostEditableString : VlastnostSetable<string>
    {

        public VlastnostEditableString(string default_value, VlastnostLevelSetting level) : base (default_value, level)
        {
        }

    }

}
