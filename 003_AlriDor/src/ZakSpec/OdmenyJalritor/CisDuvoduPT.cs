/*
 * Reads and maintains the pt_cis_duvodu table of reason texts, each tied to a template (sablona),
 * an item (polozka), a sort order (poradi) and a garance_no flag. NabidkaDuvodu offers the reason
 * strings that apply to one template and item. Retrieve, Update, Insert and Delete list and edit
 * single rows through DuvodPTItem objects. Retrieve also resolves a display label for each item
 * from the template definitions, and that label is not stored in the table. All SQL goes through
 * SqlPrikaz with named parameters, and string columns are trimmed on reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AlriDor.Data;
using System.Data;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class CisDuvoduPT
    {
        /// <summary>
        /// Matches three kinds of row: those for exactly this template and item, those with no
        /// template for this item, and those for this template with no item, so generic reasons
        /// appear alongside specific ones. For example, with sablona S and polozka P, rows (S,P),
        /// (null,P) and (S,null) qualify but (null,null) does not. Rows with a null duvod are
        /// dropped, and the order follows poradi.
        /// </summary>
        public List<string> NabidkaDuvodu(string sablona, string polozka)
        {
            List<string> res = new List<string>();

            ParametryPrikazu par = new ParametryPrikazu() {
                new VelmeZo("sablona", DbType.String, sablona),
                new VelmeZo("polozka", DbType.String, polozka),
            };

            using (IDataReader dr = SqlPrikaz.ExecuteReader("select duvod from pt_cis_duvodu " +
                " where ((sablona=@sablona and polozka=@polozka) OR (sablona is null and polozka=@polozka ) " +
                " OR (sablona=@sablona and polozka is null )) " +
                " and duvod is not null " +
                " order by poradi", par))
            {
                while (dr.Read())
                {
                    res.Add(GetNullOrData.GetString(dr, 0, "").Trim());
                }
            }
            return res;
        }

        public List<DuvodPTItem> Retrieve()
        {
            List<DuvodPTItem> list = new List<DuvodPTItem>();
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select id, sablona, polozka, poradi, duvod, garance_no " +
                " from pt_cis_duvodu order by poradi", null))
            {
                while (dr.Read())
                {
                    DuvodPTItem item = new DuvodPTItem();
                    item.Id = GetNullOrData.GetInt32(dr, 0, 0);
                    item.SablonaNameId = GetNullOrData.GetString(dr, 1, "").Trim();
                    item.Polozka = GetNullOrData.GetString(dr, 2, "").Trim();
                    item.Poradi = GetNullOrData.GetInt32(dr, 3, 0);
                    item.Duvod = GetNullOrData.GetString(dr, 4, "").Trim();
                    // garance_no is stored as an integer, and only 1 reads as true; NULL falls
                    // back to 0 and so reads as false.
                    item.GaranceNo = GetNullOrData.GetInt32(dr, 5, 0) == 1;

                    // A row bound to a template looks the item up only in that template, and
                    // PolozkaText stays null when the item or its label is missing there.
                    if (!string.IsNullOrEmpty(item.SablonaNameId))
                    {
                        SablonaPT sablona = SablonaPT.Create(item.SablonaNameId);
                        var pol= sablona.Polozky.FirstOrDefault(aa => aa.NameId == item.Polozka);
                        item.PolozkaText = pol?.Popisek?.GetApp();
                      
                    }
                    else
                    {
                        // A row without a template searches a collection of templates for the
                        // item, and an unknown item gets the marker text instead of null.
                        var kol =new SablonaPTCollection();
                        var pol = kol.FindPolozku(item.Polozka);
                        if (pol != null)
                            item.PolozkaText = pol.Popisek.GetApp();
                        else
                            item.PolozkaText = "[nenalezena]";
                    }

                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Overwrites every editable column of the row whose id is original_id, leaving the id
        /// unchanged; GaranceNo is written back as 1 or 0.
        /// </summary>
        public void Update(int original_id, string SablonaNameId, string Polozka, int Poradi, string Duvod, bool GaranceNo)
        {
            ParametryPrikazu par = new ParametryPrikazu() {
                new VelmeZo("id", DbType.Int32, original_id),
                new VelmeZo("sablona", DbType.String, SablonaNameId),
                new VelmeZo("polozka", DbType.String, Polozka),
                new VelmeZo("poradi", DbType.Int32, Poradi),
                new VelmeZo("duvod", DbType.String, Duvod),
                new VelmeZo("garance_no", DbType.Int32, GaranceNo ? 1 : 0),
            };

            SqlPrikaz.ExecuteNonQuery("update pt_cis_duvodu set sablona=@sablona, polozka=@polozka, poradi=@poradi, duvod=@duvod, garance_no=@garance_no " +
                " where id=@id", true, par);
        }

        public void Insert(string SablonaNameId, string Polozka, int Poradi, string Duvod, bool GaranceNo)
        {
            ParametryPrikazu par = new ParametryPrikazu() {
                new VelmeZo("sablona", DbType.String, SablonaNameId),
                new VelmeZo("polozka", DbType.String, Polozka),
                new VelmeZo("poradi", DbType.Int32, Poradi),
                new VelmeZo("duvod", DbType.String, Duvod),
                new VelmeZo("garance_no", DbType.Int32, GaranceNo ? 1 : 0),
            };



            // The {0} in the values list takes the id, for which InsertWithSerial receives the
            // table and column names, so callers never pass an id.
            SqlPrikaz.InsertWithSerial("insert into pt_cis_duvodu (id, sablona, polozka, poradi, duvod, garance_no) " +
                "values({0}, @sablona, @polozka, @poradi, @duvod, @garance_no) ", "pt_cis_duvodu", "id", true, par);
        }

        public void Delete(int original_id)
        {
            ParametryPrikazu par = new ParametryPrikazu() {
                new VelmeZo("id", DbType.Int32, original_id),
            };

            SqlPrikaz.ExecuteNonQuery("delete from pt_cis_duvodu  where id=@id", true, par);
        }
    }

    /// <summary>
    /// Carries one pt_cis_duvodu row to and from the editing methods; PolozkaText is filled only by
    /// Retrieve and is never written to the table.
    /// </summary>
    public class DuvodPTItem
    {
        public int Id
        {
            get;
            set;
        }

        public string SablonaNameId
        {
            get;
            set;
        }

        public string Polozka
        {
            get;
            set;
        }

        public string PolozkaText
        {
            get;
            set;
        }

        public int Poradi
        {
            get;
            set;
        }

        public string Duvod
        {
            get;
            set;
        }

        public bool GaranceNo
        {
            get;
            set;
        }
    }
}
