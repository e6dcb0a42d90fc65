/*
 * Declares PorizPolozkaEnum with four members numbered 0 to 3; Hodiny is the default.
 */
namespace AlriDor.Odmenysl
{
    using System.Dynamic;
    using System.Data.Common;
    using System.Web.Hosting;
    using System.Web.UI.WebControls;

    public enum PorizPolozkaEnum
    {
        Hodiny = 0,
        Dny = 1,
        Castka = 2,
        Sazba = 3
    }
}
