/*
 * Report definition for arrivals and departures that declares its columns and accepts a period,
 * but whose DataBind adds no rows itself.
 */
using System;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using System.Data;

namespace AlriDor.Sestavy
{
    public class DefSestavy_dch008 : SestavaParent
    {

        #region Sestava Prichody a odchody

        /// <summary>
        /// Columns of the report; cislo_pom is typed int here.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
                {                   
                    { "os_cislo", typeof(decimal) },
                    { "cislo_pom", typeof(int) },
                    { "jmeno", typeof(string) },
                    { "prijmeni", typeof(string) },
                    { "datum_cas", typeof(string) },
                    { "prac_str", typeof(string) },
                    { "kmen_str", typeof(string) },
                    { "kod", typeof(int) }
                };
        }  
        
        /// <summary>
        /// Stores only the start date in the arguments before running the base retrieve.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            return Retrieve(args);
        }

        /// <summary>
        /// Returns the table as it stands without querying anything.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            return Table;
        }

        #endregion
    }
}
