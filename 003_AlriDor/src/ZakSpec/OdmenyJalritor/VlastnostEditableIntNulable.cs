/*
 * Abstract base that fixes VlastnostSetable to int?. Only null counts as unset, so a stored 0
 * takes effect.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public abstract class VlastnostEditableIntNulable : VlastnostSetable<int?>
    {

        public VlastnostEditableIntNulable(int? default_value, VlastnostLevelSetting level) : base (default_value, level)
        {
        }

    }

}
