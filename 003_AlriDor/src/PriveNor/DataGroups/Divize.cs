/*
 * Write-side "Divize" data group keyed by the single column cis_divize. Because the key is also
 * listed as not updatable, a division's number can't change through an update. No initial values,
 * serial columns or initial-value hooks are defined.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.ServiceModel;
using AlriDor.Funkce;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class Divize : DataWrite
    {
        public Divize(APIType aAPIType) : base(aAPIType)
        {
        }
        public override List<string> InitialValues
        {
            get
            {
                return new List<string>() { };
            }
        }

        public override string ItemGroup
        {
            get
            {
                return "Divize";
            }
        }
        /// <summary>
        /// cis_divize alone identifies a row, so every write must supply it.
        /// </summary>
        public override List<string> KeyColumns
        {
            get
            {
                return new List<string>()
                    {
                        "cis_divize"
                    };
            }
        }
        /// <summary>
        /// Repeating the key here means updates may change only the non-key columns.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>()
                    {
                        "cis_divize"
                    };
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new List<string>()
                    {
                    };
            }
        }

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

    }
}
