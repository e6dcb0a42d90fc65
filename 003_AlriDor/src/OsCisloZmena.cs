/*
 * Passes a new personal number to the current page by reflection, calling the page's public
 * OsCisloNastav or OsCisloPomNastav method, and writes a trace line before and after the call.
 */
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.Diagnostics;
using System.Web.UI;

namespace AlriDor
{
	/// <summary>
	/// Statické funkce pro zajištění zpětné kompatibility při změně osoboého čísla
	/// </summary>
	///
	[Author("XY","2010-01-08")]
	public class OsCisloZmena
	{
		public static void Nastavit(Control ctrl, decimal os_cislo)
		{
			BraneVio.WriteLine("OsCisloZmena", "Nastavit(ctrl, os_cislo) start");
			// If the page type has no public method of that name, GetMethod returns null and
			// Invoke throws NullReferenceException, so the end trace line is not written.
			ctrl.Page.GetType().GetMethod("OsCisloNastav").Invoke(ctrl.Page, new object[] { os_cislo });
			BraneVio.WriteLine("OsCisloZmena", "Nastavit(ctrl, os_cislo) end");
		}


        public static void Nastavit(Control ctrl, decimal os_cislo, short cislo_pom)
        {
            BraneVio.WriteLine("OsCisloZmena", "Nastavit(ctrl, os_cislo, cislo_pom) start");
            ctrl.Page.GetType().GetMethod("OsCisloPomNastav").Invoke(ctrl.Page, new object[] { os_cislo, cislo_pom });
            BraneVio.WriteLine("OsCisloZmena", "Nastavit(ctrl, os_cislo, cislo_pom) end");
        }
    }


}
