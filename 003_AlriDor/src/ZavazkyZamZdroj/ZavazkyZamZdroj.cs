/*
 * Reads, deletes, updates and inserts rows of the zav_zam table through parameterised SQL run by
 * SqlPrikaz, and keeps attached file content apart through InfoBlob under category 34. Select and
 * Insert bind the row's os_cislo from Globals.OsCislo, while the os_cislo argument of Update and
 * Insert reaches only the blob write. Update and Insert write the blob before the row, so the
 * id_blob that InfoBlob.Write may set through ref is the one stored.
 */
using AlriDor.Data;
using System;
using System.Data;
using System.Collections.Generic;

namespace AlriDor.ZavazkyZamZdroj
{
    public class ZavazkyZamZdroj
    {

        /// <summary>
        /// Returns all commitment columns for the current person only, so Globals.OsCislo must be
        /// set before the call.
        /// </summary>
        public static DataTable Select_Zav_Zam()
        {
            string cmdText = "SELECT os_cislo, druh, dat_od, splneno, cesta_soubor, poznamka, datum_do, nazev_soubor, id_blob, sdilene_uloziste, vyrobni_cislo, inventarni_cislo, id_zavazku FROM zav_zam WHERE os_cislo = @os_cislo";
            ParametryPrikazu pms = new ParametryPrikazu { new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCislo) };
            return SqlPrikaz.ExecuteCommand(cmdText, true, ref pms, (List<string>)null);
        }

        /// <summary>
        /// The row goes first, and the blob is removed only when the caller passes an id; a null
        /// id_blob leaves InfoBlob untouched.
        /// </summary>
        public static void Delete_Zav_Zam(int id_zavazku, int? id_blob)
        {
            string cmdText = "DELETE FROM zav_zam WHERE id_zavazku = @id_zavazku";
            ParametryPrikazu pms = new ParametryPrikazu { new VelmeZo("id_zavazku", DbType.Int32, id_zavazku) };
            SqlPrikaz.ExecuteNonQuery(cmdText, ref pms, true);
            if (id_blob.HasValue)
            {
                // Uses the same category 34 that Update and Insert write with.
                InfoBlob.InfoBlob.Delete(34, id_blob.Value);
            }
        }

        public static void Update_Zav_Zam(int id_zavazku, string druh, DateTime? dat_od, DateTime? datum_do, DateTime? splneno, String poznamka, string nazev_soubor, string vyrobni_cislo, string invertarni_cislo, int? id_blob, decimal? os_cislo, byte[] binaryData)
        {
            // A non-null file name triggers the blob write, with binaryData as content. When
            // nazev_soubor is null, no blob is written, yet the SET below still stores null in
            // nazev_soubor and the passed id_blob unchanged.
            if (nazev_soubor != null)
            {
                InfoBlob.InfoBlob.Write(ref id_blob, os_cislo, null, 34, null, null, binaryData, true, null, null, null, true);
            }

            // Parameter invertarni_cislo binds to column inventarni_cislo, so the parameter name
            // must match the one added below.
            string cmdText = "UPDATE zav_zam SET druh = @druh, dat_od = @dat_od, datum_do = @datum_do, splneno = @splneno, poznamka = @poznamka, nazev_soubor = @nazev_soubor, id_blob = @id_blob, vyrobni_cislo = @vyrobni_cislo, inventarni_cislo = @invertarni_cislo WHERE id_zavazku = @id_zavazku";
            ParametryPrikazu pms = new ParametryPrikazu
            {
                new VelmeZo("id_zavazku", DbType.Int32, id_zavazku),
                new VelmeZo("druh", DbType.String, druh),
                new VelmeZo("dat_od", DbType.DateTime, dat_od),
                new VelmeZo("datum_do", DbType.DateTime, datum_do),
                new VelmeZo("splneno", DbType.DateTime, splneno),
                new VelmeZo("poznamka", DbType.String, poznamka),
                new VelmeZo("nazev_soubor", DbType.String, nazev_soubor),
                new VelmeZo("id_blob", DbType.Int32, id_blob),
                new VelmeZo("vyrobni_cislo", DbType.String, vyrobni_cislo),
                new VelmeZo("invertarni_cislo", DbType.String, invertarni_cislo)
            };
            SqlPrikaz.ExecuteNonQuery(cmdText, ref pms, true);
        }

        public static void Insert_Zav_Zam(string druh, DateTime? dat_od, DateTime? datum_do, DateTime? splneno, String poznamka, string nazev_soubor, string vyrobni_cislo, string inventarni_cislo, int? id_blob, decimal? os_cislo, byte[] binaryData)
        {
            // Same blob rule as in Update: the possibly updated id_blob is bound into the INSERT
            // that follows.
            if (nazev_soubor != null)
            {
                InfoBlob.InfoBlob.Write(ref id_blob, os_cislo, null, 34, null, null, binaryData, true, null, null, null, true);
            }

            // The {0} slot is not a bound parameter; id_zavazku is not in the parameter list, and
            // InsertWithSerial receives the table and key column names to supply it.
            string cmdText = "INSERT INTO zav_zam (id_zavazku, os_cislo, druh, dat_od, datum_do, splneno, poznamka, nazev_soubor, id_blob, vyrobni_cislo, inventarni_cislo) VALUES ({0}, @os_cislo, @druh, @dat_od, @datum_do, @splneno, @poznamka, @nazev_soubor, @id_blob, @vyrobni_cislo, @inventarni_cislo) ";
            ParametryPrikazu pms = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCislo),
                new VelmeZo("druh", DbType.String, druh),
                new VelmeZo("dat_od", DbType.DateTime, dat_od),
                new VelmeZo("datum_do", DbType.DateTime, datum_do),
                new VelmeZo("splneno", DbType.DateTime, splneno),
                new VelmeZo("poznamka", DbType.String, poznamka),
                new VelmeZo("nazev_soubor", DbType.String, nazev_soubor),
                new VelmeZo("id_blob", DbType.Int32, id_blob),
                new VelmeZo("vyrobni_cislo", DbType.String, vyrobni_cislo),
                new VelmeZo("inventarni_cislo", DbType.String, inventarni_cislo)
            };
            SqlPrikaz.InsertWithSerial(cmdText, "zav_zam", "id_zavazku", ref pms, true);
        }
    }
}
