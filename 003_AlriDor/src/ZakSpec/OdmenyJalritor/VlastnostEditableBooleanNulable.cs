/*
 * Abstract base that fixes VlastnostSetable to bool?. Only null counts as unset, so a stored false
 * takes effect.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public abstract class VlastnostEditableBooleanNulable : VlastnostSetable<bool?>
    {
        public VlastnostEditableBooleanNulable(bool? default_value, VlastnostLevelSetting level) : base(default_value, level)
        {
        }

    }
}
