/*
 * Stores per-person settings in prtl_obj_setting, keyed by os_cislo, objekt and klic. Short values
 * live in the hodnota column through SaveValue and LoadValue. Longer ones go into an info blob
 * whose id sits in id_blobu, through SaveBlobValue and LoadBlobValue. The item helpers treat a
 * blob value as a ';'-separated list: they read the whole value, change it and write it back
 * through SaveBlobValue. GetUlozenaNastaveni lists saved blob settings with person, centre and
 * decoded page version data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using Telerik.Windows.Zip;

namespace AlriDor.Obecne
{
    [AuthorAttribute("XY", "2014-05-22")]
    public class ObjSetting 
    {
        /// <summary>
        /// Usage id passed to SqlPrikaz.SaveTextToInfoBlob for every blob written here.
        /// </summary>
        private const int ID_POUZITI = 55;
        /// <summary>
        /// Separator for item lists in blob values; an item containing it would be read back as
        /// several items.
        /// </summary>
        private const char ITEM_SEPARATOR = ';';

        public decimal os_cislo { get; set; }
        public string jmeno { get; set; }
        public string prijmeni { get; set; }
        public string kmen_str { get; set; }
        public string stred_nazev { get; set; }
        public string objekt { get; set; }
        public string klic { get; set; }
        public string cesta { get; set; }
        public int? id_blob_v { get; set; }
        public int? id_blob_s { get; set; }
        /// <summary>
        /// Raw blob bytes of the matching '_verzeStranky' row, decoded into verze by NactiNastaveni
        /// using kodovani and komprese.
        /// </summary>
        public byte[] b_verze { get; set; } 
        public string verze { get; set; }
        public string aktual_verze { get; set; }
        public int? kodovani { get; set; }
        public short? komprese { get; set; }

        /// <summary>
        /// Writes hodnota into the setting's blob and keeps the table row in step. An existing blob
        /// id is reused, and an unchanged non-empty value returns at once without writing. The blob
        /// is written first, and the row's id_blobu is updated if the id changed. An empty value
        /// then deletes the row and returns null. A row is inserted only when none exists yet.
        /// </summary>
        public static int? SaveBlobValue(decimal os_cislo, string obj, string klic, string hodnota)
        {
            int? id_blobu = null;
            int? id_blobu_original = null;

            var hodnota_orig = LoadBlobValue(os_cislo, obj, klic, ref id_blobu_original);

            // LoadBlobValue reports a missing row as 0 rather than null, so the > 0 test is what
            // decides whether a blob already exists.
            if (id_blobu_original != null && id_blobu_original > 0)
            {
                id_blobu = id_blobu_original;
            }

            if (!String.IsNullOrEmpty(hodnota) && hodnota == hodnota_orig)
            {
                return id_blobu;
            }


            // id_blobu is passed by ref so the helper can hand back a different id; the comparison
            // below detects that.
            SqlPrikaz.SaveTextToInfoBlob(
                ref id_blobu,
                os_cislo, null, ID_POUZITI, null, null, hodnota, true, null, null, null
            );

            // When the id changed, an existing row is pointed at the new blob. If there is no row
            // yet, this update matches nothing and the insert below creates the row.
            if (id_blobu != id_blobu_original)
            {
                SqlPrikaz.ExecuteNonQuery("UPDATE prtl_obj_setting SET id_blobu = " + SqlPrikaz.ValueToString(id_blobu) +
                                          " where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic), true);
                id_blobu_original = id_blobu;
            }



            // An empty value has still gone through the blob write above; only then is the row
            // removed and null returned.
            if (String.IsNullOrEmpty(hodnota))
            {
                SqlPrikaz.ExecuteNonQuery("delete from prtl_obj_setting  where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic), true);
                return null;
            }

            if (!id_blobu.HasValue)
                return id_blobu;

            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prtl_obj_setting where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic)) == 0)
            {
                SqlPrikaz.ExecuteNonQuery("insert into prtl_obj_setting(os_cislo, objekt, klic, id_blobu)  values (" + SqlPrikaz.ValueToString(os_cislo) + "," + SqlPrikaz.ValueToString(obj) + "," + SqlPrikaz.ValueToString(klic) + "," + SqlPrikaz.ValueToString(id_blobu) + ")", true);
            }

            return id_blobu;
        }

        public static string LoadBlobValue(decimal os_cislo, string obj, string klic)
        {
            int? id_blobu = null;

            return LoadBlobValue(os_cislo, obj, klic, ref id_blobu);
        }

        /// <summary>
        /// Returns the blob text for the setting and passes its id out through ref. An id of 0 is
        /// taken as no stored blob and gives an empty string.
        /// </summary>
        public static string LoadBlobValue(decimal os_cislo, string obj, string klic, ref int? id_blobu)
        {
            string cp_retVal = "";
            id_blobu = null;

            string ls_sql = "select id_blobu from prtl_obj_setting  where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic);
            id_blobu = SqlPrikaz.ExecuteScalarInt32(ls_sql);
            if (id_blobu == 0)
                return cp_retVal;

            return SqlPrikaz.ExecuteScalarBlobString(id_blobu.Value);
        }

        /// <summary>
        /// Trims the whole value before splitting; an empty or whitespace-only value gives an empty
        /// list. The items themselves are not trimmed.
        /// </summary>
        public static List<string> LoadBlobValues(decimal os_cislo, string obj, string klic)
        {
            List<string> cp_retVal = new List<string>();

            string ls_map = LoadBlobValue( os_cislo,obj, klic);
            if (ls_map != null)
                ls_map = ls_map.Trim();
            if (String.IsNullOrEmpty(ls_map))
                return cp_retVal;
            
            cp_retVal = ls_map.Split(ObjSetting.ITEM_SEPARATOR).ToList();
            return cp_retVal;
        }

        /// <summary>
        /// Stores a short value in hodnota. An empty value deletes the row; otherwise a count check
        /// decides between update and insert.
        /// </summary>
        public static void SaveValue(decimal os_cislo, string obj, string klic, string hodnota)
        {
            if (String.IsNullOrEmpty(hodnota))
            {
                SqlPrikaz.ExecuteNonQuery("delete from prtl_obj_setting  where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic), true);
                return;
            }
            int li = (int)SqlPrikaz.ExecuteScalarInt32("select count(*) from prtl_obj_setting  where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic));
            string cs_sql = "";
            if (li == 0)
            {
                cs_sql = "insert into prtl_obj_setting(os_cislo, objekt, klic, hodnota)  values (" + SqlPrikaz.ValueToString(os_cislo) + "," + SqlPrikaz.ValueToString(obj) + "," + SqlPrikaz.ValueToString(klic) + "," + SqlPrikaz.ValueToString(hodnota) + ")";
            }
            else
            {
                cs_sql = "update prtl_obj_setting set hodnota=" + SqlPrikaz.ValueToString(hodnota) + " where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic);
            }
            SqlPrikaz.ExecuteNonQuery(cs_sql, true);
            
        }

        public static string LoadValue(decimal os_cislo, string obj, string klic)
        {
            // SqlPrikaz.TrimStart and TrimEnd wrap the column in SQL, and the result is trimmed
            // again in C#; a missing row yields the "" default.
            string cs_hodnota = SqlPrikaz.ExecuteScalarString("select "+SqlPrikaz.TrimStart+"hodnota"+SqlPrikaz.TrimEnd+" from prtl_obj_setting  where os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and objekt=" + SqlPrikaz.ValueToString(obj) + " and klic=" + SqlPrikaz.ValueToString(klic), "").Trim();

            return cs_hodnota;
        }

        /// <summary>
        /// List.Remove drops only the first matching item, e.g. removing "a" from "a;b;a" gives
        /// "b;a". Removing the last item leaves an empty string, which makes SaveBlobValue delete
        /// the row.
        /// </summary>
        public static void RemoveItemFromBlobValue(decimal os_cislo, string obj, string klic, string hodnota)
        {
            string cs_retVal = "";

            string ls_map = ObjSetting.LoadBlobValue(os_cislo, obj, klic);
            if (String.IsNullOrEmpty(ls_map))
            {
                return;
            }

            List<string> ls_list = ls_map.Split(ObjSetting.ITEM_SEPARATOR).ToList();
            ls_list.Remove(hodnota);
            cs_retVal = String.Join(ObjSetting.ITEM_SEPARATOR.ToString(), ls_list.ToArray());

            ObjSetting.SaveBlobValue(os_cislo, obj, klic, cs_retVal);
        }

        /// <summary>
        /// Appends hodnota unless an equal item already exists, e.g. "a;b" plus "c" gives "a;b;c",
        /// while "a;b" plus "b" writes nothing.
        /// </summary>
        public static void AddItemIntoBlobValue(decimal os_cislo, string obj, string klic, string hodnota)
        {
            string cs_retVal = "";

            string ls_map = ObjSetting.LoadBlobValue(os_cislo, obj, klic);
            if(!String.IsNullOrEmpty(ls_map) && ls_map.Split(ObjSetting.ITEM_SEPARATOR).Contains(hodnota))
            {
                return; //jinak hodnota je uz ulozena pod danym klicem
            }

            if (String.IsNullOrEmpty(ls_map))
            {
                cs_retVal = hodnota;
            }
            else
            {
                cs_retVal = ls_map + ObjSetting.ITEM_SEPARATOR + hodnota;
            }

            ObjSetting.SaveBlobValue(os_cislo, obj, klic, cs_retVal);
        }


        /// <summary>
        /// Like LoadBlobValues but without trimming, so leading spaces stay in the first item and
        /// trailing spaces in the last.
        /// </summary>
        public static List<string> GetItemsFromBlobValue(decimal os_cislo, string obj, string klic)
        {
            List<string> ret = new List<string>();

            string ls_map = ObjSetting.LoadBlobValue(os_cislo, obj, klic);
            if (String.IsNullOrEmpty(ls_map))
            {
                return ret;
            }

            string[] ls_items = ls_map.Split(ObjSetting.ITEM_SEPARATOR);
            if (ls_items.Length == 0)
            {
                return ret;
            }

            return ls_items.ToList();
        }

        /// <summary>
        /// The inner joins keep only settings whose person and objekt also have a '_verzeStranky'
        /// row, whose person and centre exist, and whose two blobs exist. info_blob2 is
        /// outer-joined, so kodovani and komprese may be null. The WHERE clause leaves the version
        /// rows themselves out of the result.
        /// </summary>
        public static List<ObjSetting> GetUlozenaNastaveni()
        {
            var parametry = new ParametryPrikazu();
            
            var list = SqlPrikaz.ExecuteToList<ObjSetting>(
            @"SELECT s.os_cislo
                        ,p.jmeno
                        ,p.prijmeni
                        ,p.kmen_str
                        ,st.nazev AS stred_nazev
                        ,s.objekt
                        ,s.klic
                        ,v.id_blobu AS id_blob_v
                        ,s.id_blobu AS id_blob_s
                        ,bv.informace AS b_verze
                        ,bv2.kodovani
                        ,bv2.komprese
                    FROM prtl_obj_setting s
                    INNER JOIN prtl_obj_setting v ON s.os_cislo = v.os_cislo AND s.objekt = v.objekt AND v.klic = '_verzeStranky'
                    INNER JOIN pracovnici p ON s.os_cislo = p.os_cislo
                    INNER JOIN stred st ON p.kmen_str = st.str
                    INNER JOIN info_blob bv ON v.id_blobu = bv.id
                    INNER JOIN info_blob bs ON s.id_blobu = bs.id
                    LEFT OUTER JOIN info_blob2 bv2 ON bv.id = bv2.id
                    WHERE s.klic <> '_verzeStranky'", true, ref parametry);
            // Fills the display fields after loading: cesta from the site map path for objekt,
            // passed through ReadGlobalResource.ZmenaTextu, and verze from the version blob bytes.
            list.ForEach(x =>
            {
                x.cesta = ReadGlobalResource.ZmenaTextu(SiteMapHelper.NajdiCestuStranky(x.objekt));
                x.verze = NactiNastaveni(x.b_verze, x.kodovani, x.komprese);
            });

            return list;
        }

        /// <summary>
        /// Turns stored blob bytes into text with the given encoding and compression, then unzips
        /// that text from Base64 with Deflate. Any exception is swallowed. If the first step fails,
        /// the result is null; if only the unzipping fails, the undecoded blob string is returned.
        /// </summary>
        public static string NactiNastaveni(byte[] b_setting, int? kodovani_setting, short? komprese_setting)
        {
            string cs_retVal = null;
            try
            {
                cs_retVal = GetNullOrData.GetBlobString(b_setting, kodovani_setting, komprese_setting);
                cs_retVal = StringExtensions.UnZipFromBase64(cs_retVal, CompressionMethod.Deflate);
            }
            catch { }
            
            return cs_retVal;
        }
    }
}
