/*
 * String codes for kinds of training events; a standalone event has no code, so its constant is
 * null.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using Telerik.Web.UI;
using AlriDor.Vzdelavani;

namespace AlriDor.Vzdelavani
{
    public class SysTypyAkce
    {
        public const string SamostatnaAkce = null;
        public const string PredbeznePlanovanaAkce = "PP";
        public const string HromadnaAkce = "HA";
        /// <summary>
        /// T1 and T2 mark dates of a bulk event and of a cycle.
        /// </summary>
        public const string TerminHromadneAkce = "T1";
        public const string VzdelavaciCyklus = "VC";
        public const string TerminVzdelavacihoCyklu = "T2";
        public const string SkupinaAkci = "SA";
    }
}
