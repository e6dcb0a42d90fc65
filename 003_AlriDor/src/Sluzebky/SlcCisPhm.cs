/*
 * Reads the fuel catalogue slc_cis_phm and its price history slc_ceny_phm. Select feeds a
 * data-bound selector with a leading empty row followed by the catalogue rows. Nazev and NazevToID
 * translate between id and name with parameterised queries, and IfNazevConvertToId builds on
 * NazevToID to accept either form. Cena finds the price of a fuel, identified by name, in effect
 * on a given date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor;
using AlriDor.Security;

namespace AlriDor.Sluzebky
{
    [DataObject]
	public class SlcCisPhm
	{
        /// <summary>
        /// This is an instance method, unlike the other members. Without the module, the table
        /// holds only the empty first row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Select()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(Int16));
            dt.Columns.Add("nazev", typeof(String));

            // v prvnim zaznamu zadnou hodnotu pro to, aby se v selectoru editacniho pole reklo nedodano, resp. aby to nemelo zadnou hodnotu
            DataRow dr1 = dt.NewRow();
            dr1["id"] = DBNull.Value;
            dr1["nazev"] = DBNull.Value;
            dt.Rows.Add(dr1);

            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                const string sel = "select id,nazev from slc_cis_phm order by nazev";
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sel))
                {
                    while (dr.Read())
                    {
                        dr1 = dt.NewRow();
                        dr1["id"] = GetNullOrData.GetDbInt16(dr, "id");
                        dr1["nazev"] = GetNullOrData.GetDbString(dr, "nazev");
                        dt.Rows.Add(dr1);
                    }
                    dr.Close();
                }
            }

            return dt;
        }

        public static string Nazev(int id)
        {
            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZo("id", id),
            };
            // The empty-string default covers an id with no row; the name comes back with trailing
            // spaces removed.
            return SqlPrikaz.ExecuteScalar<string>("select nazev from slc_cis_phm where id=@id", string.Empty, ref p).TrimEnd();
        }

        public static Int32? NazevToID(string nazev)
        {
            // Both the name as given and its trimmed form are compared. Input with surrounding
            // spaces therefore still matches a stored name without them, and a stored padded name
            // still matches exactly. A null name throws at Trim.
            string trim_nazev = nazev.Trim();

            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZoString("n1", nazev),
                new VelmeZoString("n2", trim_nazev)
            };

            var id = SqlPrikaz.ExecuteScalar<Int16?>("select id from slc_cis_phm where (nazev=@n1 or nazev=@n2) ", ref p);
            if (!id.HasValue)
                return null;

            // The Int16 id is widened to Int32; null is returned when no row matches.
            return id.GetValueOrDefault();
        }

        /// <summary>
        /// Pokusi se prevest zadanou hodnotu nebo na ID nebo z nazvu prevest na ID, pokud se to nepovede, vraci NULL
        /// </summary>
        public static string IfNazevConvertToId(string nazevOrId)
        {
            // Numeric input is taken as an id without checking the table and is normalised by
            // parsing, so "007" becomes "7". Any other text is looked up by name. Null, empty
            // input or an unknown name give null.
            string ret = null;

            if (!string.IsNullOrEmpty(nazevOrId))
            {
                int id;
                if (int.TryParse(nazevOrId, out id))
                {
                    ret = id.ToString();
                }
                else
                {
                    var suffId= SlcCisPhm.NazevToID(nazevOrId);
                    if (suffId.HasValue)
                    {
                        ret = suffId.ToString();
                    }
                }
            }

            return ret;
        }

        public static decimal Cena(DateTime ld_date, string ls_phm)
        {
            // The name passes through InputChecker.Text with 20 and "phm" before it is used in the
            // queries.
            ls_phm = InputChecker.Text(ls_phm, 20, "phm");

            string trim_phm = ls_phm.Trim();

            // The price is found in two steps. The first query gets the latest plati_od not after
            // the requested date for this fuel, matched by raw or trimmed name. The second reads
            // prum_cena stored for that exact date. For example, with prices valid from day 1 and
            // day 40, a request for day 25 uses the day-1 price, and a request for day 40 uses the
            // day-40 price.
            string sel = "select max(plati_od) from slc_ceny_phm, slc_cis_phm where " +
                         "slc_ceny_phm.phm = slc_cis_phm.id and " +
                         "(slc_cis_phm.nazev = @phm or slc_cis_phm.nazev = @trim_phm) and " +
                         "slc_ceny_phm.plati_od <= @datum";

            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZoString("phm", ls_phm),
                new VelmeZoString("trim_phm", trim_phm),
                new VelmeZoDatum("datum", ld_date)
            };
            DateTime? plati_od = SqlPrikaz.ExecuteScalar<DateTime?>(sel, ref p);
            if (plati_od != null)
            {
                sel = "select prum_cena from slc_ceny_phm, slc_cis_phm where " +
                      "slc_ceny_phm.phm = slc_cis_phm.id and " +
                      "(slc_cis_phm.nazev = @phm or slc_cis_phm.nazev = @trim_phm) and " +
                      "slc_ceny_phm.plati_od = @datum";
                p = new ParametryPrikazu
                {
                    new VelmeZoString("phm", ls_phm),
                    new VelmeZoString("trim_phm", trim_phm),
                    new VelmeZoDatum("datum", plati_od)
                };
                return SqlPrikaz.ExecuteScalar<decimal>(sel, 0.0m, ref p);
            }
            // Returns 0 when no price is valid on or before the date; the second query also
            // defaults to 0.
            return 0.0m;
        }
	}
}
