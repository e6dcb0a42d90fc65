using Telerik.Web.UI;
using System.ComponentModel;
using Telerik.Web.UI.Grid;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Nastavuje Práva u RadToggleButtonu
    /// </summary>
    public class TRadToggleButton : RadToggleButton
    {
        /// <summary>
        /// Defaults to 0, as declared by DefaultValue(0); the value is only stored here and never
        /// checked.
        /// </summary>
        private int _idPrava;


        /// <summary>
        /// vrátí nebo nastaví ID Práva 
        /// </summary>
        [Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public int IdPrava
        {
            get { return _idPrava; }
            set
            {
                _idPrava = value;
            }
        }
    }
}
