/*
 * Label text that can be set and read only at app level; its PPM getter and setter throw.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class VlastnostPopisek : VlastnostEditableString
    {

        public VlastnostPopisek(string def_value)
            : base(def_value, VlastnostLevelSetting.APP)
        {

        }

    }
}
