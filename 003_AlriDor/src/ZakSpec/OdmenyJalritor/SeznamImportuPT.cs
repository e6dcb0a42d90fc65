/*
 * Lists the imported files recorded for one period. Retrieve puts the date in RetrieveArgs.OAD1
 * and calls the base Retrieve. DataBind overrides the base class and fills Table from
 * pt_s_porizovani with one row per template and file pair. GetSloupce declares the four columns
 * those rows use.
 */
using AlriDor.Data;
using AlriDor.Pozadavky;
using AlriDor.Sestavy;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class SeznamImportuPT : SestavaParent
    {
        /// <summary>
        /// Marked as the select method for ASP.NET data source controls.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.OAD1 = obdobi;
            return base.Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            var sablony = new SablonaPTCollection();
            ParametryPrikazu Params = new ParametryPrikazu
                    {
                         new VelmeZo("datum", DbType.Date, args.OAD1)
                    };
            // Grouping by template and file gives one row per pair, with its latest datum_cas;
            // rows without imp_soubor are skipped.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(@"select distinct sablona, imp_soubor, max(datum_cas) " +
  "  from pt_s_porizovani " +
  "   where datum = @datum and imp_soubor is not null " +
  "   group by sablona, imp_soubor", Params))
            {
                while (dr.Read())
                {
                    string soubor = GetNullOrData.GetString(dr, 1).Trim();
                    // typ_importu is the second part of the file name split on underscores. For
                    // example, "a_mzdy_b.csv" gives "mzdy"; a name with no underscore leaves the
                    // column unset.
                    string[] cast_soubor = soubor.Split('_');
                    var row = Table.Rows.Add();
                    string sablona = GetNullOrData.GetString(dr, 0).Trim();
                    // An empty template code leaves "sablona" unset instead of looking up a label.
                    if (!string.IsNullOrEmpty(sablona))
                    {
                        row["sablona"] = sablony.GetPopisek(sablona);
                    }

                    // The max(datum_cas) value is converted by GetDateTimeFromString17.
                    row["cas"] = GetNullOrData.GetDateTimeFromString17(dr, 2);
                    row["soubor"] = soubor;
                    if (cast_soubor.Length >= 2)
                    {
                        row["typ_importu"] = cast_soubor[1];
                    }
                }
            }
            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            // These column names are the keys DataBind writes into each row.
            return new SestavaSloupce() 
            {
                {"sablona", typeof (string)}
               ,{"typ_importu", typeof (string)}
                ,{"soubor", typeof(string)}
                ,{"cas", typeof(DateTime)}
            };
        }
   }
}
