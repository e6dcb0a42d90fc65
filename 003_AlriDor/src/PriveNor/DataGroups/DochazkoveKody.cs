/*
 * Reads this data group and, only when the KodyProPozadavekNepritomnost option equals "a", narrows
 * the rows to the vyr_kod values listed in the AbsenceKody parameter. PreGetData runs the base
 * preparation first and then adds an IN condition to Options.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    public class DochazkoveKody : DataRead
    {
        private APIType _APIType;

        public DochazkoveKody(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            AllowedOptionsForGetData = new List<string>
            {
                "KodyProPozadavekNepritomnost",
            };
        }

        public override string ItemGroup => "DochazkoveKody";

        protected override void PreGetData()
        {
            base.PreGetData();

            KodyProPozadavekNepritomnost lOptionKodyProPozadavekNepritomnost = (KodyProPozadavekNepritomnost)Options.GetOption("KodyProPozadavekNepritomnost");
            if (lOptionKodyProPozadavekNepritomnost != null && lOptionKodyProPozadavekNepritomnost.GetValue<string>() == "a")
            {
                List<object> lKodyAbsence = new List<object>();
                string lAbsenceKody = Parametry.ParametrCti("AbsenceKody").SafeTrim();
                if (!string.IsNullOrEmpty(lAbsenceKody))
                {
                    // A parameter value such as "1,2" becomes two list items, "1" and "2", each
                    // kept as a string.
                    lKodyAbsence = lAbsenceKody.Split(',').ToList().ConvertAll(s => (object)s);
                }
                else
                {
                    // When no codes are configured, -1 becomes the only IN value, so the condition
                    // is still added and the IN list is never empty.
                    lKodyAbsence.Add(-1);
                }
                Options.AddSQLCondition(SqlPrikaz.GetINclause("vyr_kod", lKodyAbsence));
            }
        }
    }
}
