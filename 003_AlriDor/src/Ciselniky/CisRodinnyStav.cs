/*
 * Maps marital-status codes "1" to "5" and "9" to labels and lists them. Nazev and Seznam each
 * hold their own copy of the same code-label pairs, so a new code must be added to both.
 */
using AlriDor.Data;
using AlriDor.Obecne;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Ciselniky
{
    [DataObject]
    public class CisRodinnyStav
    {
        /// <summary>
        /// The code is trimmed before matching, so " 2 " finds the same label as "2". Null, empty
        /// or unknown codes give "".
        /// </summary>
        public static string Nazev(string cislo)
        {
            if (string.IsNullOrEmpty(cislo)) return "";
            switch (cislo.Trim())
            {
                case "1":
                    return ReadGlobalResource.ZmenaTextu("[%svobodný(á)%]");
                case "2":
                    return ReadGlobalResource.ZmenaTextu("[%ženatý (vdaná)%]");
                case "3":
                    return ReadGlobalResource.ZmenaTextu("[%rozvedený(á)%]");
                case "4":
                    return ReadGlobalResource.ZmenaTextu("[%ovdovělý(á)%]");
                case "5":
                    return ReadGlobalResource.ZmenaTextu("[%partner(ka)%]");
                case "9":
                    return ReadGlobalResource.ZmenaTextu("[%neuvedeno%]");
                default:
                    return "";
            }
        }

        public static string CelyNazev(string cislo)
        {
            // The input is kept untrimmed in the result. "2" gives "2 - " plus its label, "7"
            // gives just "7", and null gives null.
            string result = cislo;
            string nazev = CisRodinnyStav.Nazev(cislo);
            if (nazev.Length > 0)
            {
                result += " - " + nazev;
            }
            return result;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Seznam(bool pridatPrazdnyRadek)
        {
            // Unlike the other lists this table has no cely_nazev column. It holds only the code
            // and the label.
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            if (pridatPrazdnyRadek)
            {
                dt.Rows.Add();
            }
            var dr = dt.Rows.Add();
            dr["cislo"] = "1";
            dr["nazev"] = ReadGlobalResource.ZmenaTextu("[%svobodný(á)%]");
            var dr1 = dt.Rows.Add();
            dr1["cislo"] = "2";
            dr1["nazev"] = ReadGlobalResource.ZmenaTextu("[%ženatý (vdaná)%]");
            var dr2 = dt.Rows.Add();
            dr2["cislo"] = "3";
            dr2["nazev"] = ReadGlobalResource.ZmenaTextu("[%rozvedený(á)%]");
            var dr3 = dt.Rows.Add();
            dr3["cislo"] = "4";
            dr3["nazev"] = ReadGlobalResource.ZmenaTextu("[%ovdovělý(á)%]");
            var dr4 = dt.Rows.Add();
            dr4["cislo"] = "5";
            dr4["nazev"] = ReadGlobalResource.ZmenaTextu("[%partner(ka)%]");
            var dr5 = dt.Rows.Add();
            dr5["cislo"] = "9";
            dr5["nazev"] = ReadGlobalResource.ZmenaTextu("[%neuvedeno%]");
            return dt;
        }
    }
}
