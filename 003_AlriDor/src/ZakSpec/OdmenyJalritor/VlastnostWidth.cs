/*
 * Column width as an int?, settable only at app level; null or no argument gives 105.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class VlastnostWidth : VlastnostEditableIntNulable

    {
        /// <summary>
        /// One default width shared by every instance.
        /// </summary>
        static int _impl_sirka = 105;
        public VlastnostWidth(int? default_value)
            : base(default_value, VlastnostLevelSetting.APP)
        {
            // For example, VlastnostWidth(80) keeps 80 and VlastnostWidth(null) gives 105.
            _default_value = default_value ?? _impl_sirka;
        }

        public VlastnostWidth()
            : base(_impl_sirka, VlastnostLevelSetting.APP)
        {
            _default_value = _impl_sirka;
        }
    }

}
