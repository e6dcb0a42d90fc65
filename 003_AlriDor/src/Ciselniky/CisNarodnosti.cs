/*
 * Maps a nationality code to its name. When the universal code table holds list 26, the name comes
 * from CisUniv; otherwise a fixed fallback covers codes "0" to "10". CelyNazev joins the code and
 * the name with a hyphen.
 */
using AlriDor.Data;
using System;

namespace AlriDor.Ciselniky
{

    [Author("AB", "2010-12-02")]
    public class CisNarodnosti : CisBaseDb
    {

        public override string Nazev(string cislo)
        {
            // IsDb runs a count query on each access, so every Nazev call queries the database at
            // least once.
            if (!IsDb)
            {
                if (cislo == "0")
                    return "nezjištěna";
                else if (cislo == "1")
                    return "česká";
                else if (cislo == "2")
                    return "moravská";
                else if (cislo == "3")
                    return "slovenská";
                else if (cislo == "4")
                    return "ukrajinská";
                else if (cislo == "5")
                    return "ruská";
                else if (cislo == "6")
                    return "polská";
                else if (cislo == "7")
                    return "maďarská";
                else if (cislo == "8")
                    return "německá";
                else if (cislo == "9")
                    return "bulharská";
                else if (cislo == "10")
                    return "ostatní";
            }
        else return CisUniv.Nazev(26, cislo);
            // Codes outside the fallback list, including null, reach this line and give an empty
            // name.
            return "";
        }

        public override string CelyNazev(string cislo)
        {
            // For example, "1" gives "1-česká". An unknown code such as "11" gives "11-".
            return cislo + "-" + Nazev(cislo);
        }

        public bool IsDb
        {
            get
            {
                return SqlPrikaz.ExecuteScalarInt16(@"select count(*) from univ_cisel where id=26", 0) > 0;
            }
        }

        public override string SelectNazev
        {
            get { throw new NotSupportedException(); }
        }
    }
}
