/*
 * Maps source-system codes to target codes through fixed switch tables. GetDruhPom converts the
 * string codes "0" to "7", with several inputs sharing one output, and GetEvidStav converts
 * integer status codes.
 */
using System;

namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia
{
    class Ciselniky
    {

        /// <summary>
        /// Any input outside "0" to "7", including null, falls through the switch and returns an
        /// empty string. For example, "3" gives "30", the same result as "2".
        /// </summary>
        public static string GetDruhPom(String aDruhPom)
        {
            string lDruhPom = "";
            switch (aDruhPom)
            {
                case "0": lDruhPom = "90";
                break;
                case "1": lDruhPom = "10";
                break;
                case "2": lDruhPom = "30";
                break;
                case "3": lDruhPom = "30";
                break;
                case "4": lDruhPom = "60";
                break;
                case "5": lDruhPom = "50";
                break;
                case "6": lDruhPom = "60";
                break;
                case "7": lDruhPom = "50";
                break;
            }
            return lDruhPom;
        }
        /// <summary>
        /// Unlisted codes take the default "13", so the result is never empty. Codes 630 and 634
        /// both map to "10".
        /// </summary>
        public static string GetEvidStav(int aKod) {
            string lEvidStav = "";
            switch (aKod) {
                case 514: lEvidStav = "3"; break;
        	    case 852: lEvidStav = "4"; break;
                case 510: lEvidStav = "5"; break;
        	    case 503: lEvidStav = "7"; break;
        	    case 515: lEvidStav = "8"; break;
        	    case 518: lEvidStav = "9"; break;
        	    case 630: lEvidStav = "10"; break;
        	    case 634: lEvidStav = "10"; break;
        	    case 711: lEvidStav = "11"; break;
        	    case 540: lEvidStav = "14"; break;
                default: lEvidStav = "13"; break;
            }
            return lEvidStav;
        }
    }
}
