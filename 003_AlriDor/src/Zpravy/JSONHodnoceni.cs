/*
 * Holds two decimal values, a short and an int as public read-write properties; its only
 * constructor takes no arguments.
 */
using System.Web.UI.WebControls;

namespace AlriDor.Zpravy
{
    public class JSONHodnoceni
    {
        public decimal os_cislo_ho { get; set; }
        public decimal os_cislo_hy { get; set; }
        public short cislo_pom { get; set; }
        public int id_pracmist { get; set; }

        public JSONHodnoceni()
        {
        }

    }
}
