/*
 * Reads, inserts, updates and deletes people's training requirements stored in pozadav_funk,
 * joined to sko_cisl for the course text. Rows have no single key column, so get_Id packs c_skol,
 * os_cislo, datum_od, druh and id_ext_vazby into a JSON string. GetOsobniPozadavky stores that
 * string in each row's id. UpdatePozadavek and DeletePozadavek decode it back to find the row as
 * it was read, even after the caller has changed those fields, so they need an object whose id was
 * set this way. The two dictionaries map druh codes to localized labels, for display and for
 * choosing the kinds a user may edit.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace AlriDor.Vzdelavani
{
    public class OsobniPozadavky
    {
        /// <summary>
        /// One row of pozadav_funk plus computed fields. GetOsobniPozadavky fills id, text_druh and
        /// editacni rather than reading them from the table, and text_osve comes from the joined
        /// sko_cisl row.
        /// </summary>
        public class osobni_pozadavek
        {
            public string id { get; set; }
            public string c_skol { get; set; }
            public decimal os_cislo { get; set; }
            public DateTime? datum_od { get; set; }
            public DateTime? datum_do { get; set; }
            public short druh { get; set; }
            public DateTime? termin { get; set; }
            public short? navedeno_z_ppm { get; set; }
            public int? id_ext_vazby { get; set; }
            public short? new_ref { get; set; }
            public string upresneni { get; set; }
            public string text_osve { get; set; }
            public string text_druh { get; set; }
            public bool editacni { get; set; }
            /// <summary>
            /// Builds the composite key by copying only the five key fields, so the other
            /// properties keep their defaults. Two rows that differ only in datum_do, termin or
            /// texts get the same id. Editing any key field after reading makes get_Id differ from
            /// the stored id, which is how UpdatePozadavek detects a key change.
            /// </summary>
            public string get_Id()
            {
                return JsonConvert.SerializeObject(new osobni_pozadavek()
                {
                    c_skol = this.c_skol,
                    os_cislo = this.os_cislo,
                    datum_od = this.datum_od,
                    druh = this.druh,
                    id_ext_vazby = this.id_ext_vazby,
                });
            }
            /// <summary>
            /// Decodes this object's stored id, so it returns the key values as they were when id
            /// was set, not the current property values.
            /// </summary>
            public osobni_pozadavek get_valsFromId()
            {
                return get_valsFromId(this.id);
            }
            public static osobni_pozadavek get_valsFromId(string id)
            {
                return JsonConvert.DeserializeObject<osobni_pozadavek>(id);
            }
        }
        /// <summary>
        /// Shortcut for one person with no date filter.
        /// </summary>
        public static List<osobni_pozadavek> GetOsobniPozadavky(decimal os_cislo)
        {
            return GetOsobniPozadavky(new List<decimal> { os_cislo }, null);
        }
        /// <summary>
        /// A null person number becomes a null list, which drops the person filter and returns rows
        /// for all people.
        /// </summary>
        public static List<osobni_pozadavek> GetOsobniPozadavky(decimal? os_cislo, DateTime? pozadavkem_ke_dni)
        {
            return GetOsobniPozadavky(os_cislo != null ? new List<decimal> { os_cislo.Value } : null, pozadavkem_ke_dni);
        }
        public static List<osobni_pozadavek> GetOsobniPozadavky(List<decimal> os_cisla, DateTime? pozadavkem_ke_dni)
        {
            List<osobni_pozadavek> method_result = new List<osobni_pozadavek>();

            // Starting with WHERE 1 = 1 lets each optional filter be appended with AND. A list of
            // exactly one uses the scalar parameter; any other count, including zero, takes the IN
            // branch. When a day is given, a row matches if that day lies within its range and a
            // null bound counts as open, so a row with neither datum_od nor datum_do always
            // matches.
            string command = "SELECT p.c_skol, c.text_osve, p.os_cislo, p.datum_od, p.datum_do, p.druh, p.termin, p.navedeno_z_ppm, p.id_ext_vazby, p.new_ref, p.upresneni " +
                             "FROM pozadav_funk p " +
                             "LEFT OUTER JOIN sko_cisl c ON c.cislo = p.c_skol " +
                             "WHERE 1 = 1 " +
                             (os_cisla != null ? (os_cisla.Count == 1 ? "AND p.os_cislo = (@os_cislo) " : "AND p.os_cislo IN (@os_cisla) ") : "") +
                             (pozadavkem_ke_dni != null ? "AND (p.datum_od IS NULL OR p.datum_od <= @ke_dni) AND (p.datum_do IS NULL OR p.datum_do >= @ke_dni) " : "");

            // All three parameters are always supplied, even when the built SQL does not reference
            // them. os_cislo gets the first list item, or null for a null or empty list.
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", os_cisla?.Count > 0 ? os_cisla?.First() : null, DbType.Decimal),
                new VelmeZo("os_cisla", os_cisla, DbType.Decimal),
                new VelmeZo("ke_dni", pozadavkem_ke_dni, DbType.DateTime)
            };

            method_result = SqlPrikaz
                .ExecuteCommand(command, true, ref parametry, null)
                .ToList<osobni_pozadavek>();

            // Read into a local once, because the property builds a new dictionary and resolves
            // its texts on every access.
            var ciselnik = CiselnikZdrojuPozadavku;

            foreach (var pozadavek in method_result)
            {
                pozadavek.id = pozadavek.get_Id();
                // A druh code missing from the dictionary gets a fixed fallback label instead of
                // causing a lookup exception.
                pozadavek.text_druh = ciselnik.ContainsKey(pozadavek.druh) ? ciselnik[pozadavek.druh] : "Neznámý druh";
                // Relies on the numeric order of ZdrojPozadavku: every code up to and including
                // DobrovolnyALzeEditovat counts as editable.
                pozadavek.editacni = pozadavek.druh <= (short)ZdrojPozadavku.DobrovolnyALzeEditovat;
                // Rows without a matching sko_cisl entry keep their null or empty text and skip
                // translation.
                if (!string.IsNullOrEmpty(pozadavek.text_osve))
                {
                    pozadavek.text_osve = Slovnik.GetPreklad(pozadavek.text_osve, (CultureInfo)null);
                }
            }

            return method_result;
        }
        /// <summary>
        /// Inserts only when no row shares the key fields. A duplicate is skipped silently, with no
        /// error or return value to tell the caller.
        /// </summary>
        public static void InsertPozadavek(osobni_pozadavek pozadavek)
        {
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("c_skol", pozadavek.c_skol, DbType.String),
                new VelmeZo("os_cislo", pozadavek.os_cislo, DbType.Decimal),
                new VelmeZo("datum_od", pozadavek.datum_od, DbType.DateTime),
                new VelmeZo("datum_do", pozadavek.datum_do, DbType.DateTime),
                new VelmeZo("druh", pozadavek.druh, DbType.Int16),
                new VelmeZo("termin", pozadavek.termin, DbType.DateTime),
                new VelmeZo("navedeno_z_ppm", pozadavek.navedeno_z_ppm, DbType.Int16),
                new VelmeZo("id_ext_vazby", pozadavek.id_ext_vazby, DbType.Int32),
                new VelmeZo("new_ref", pozadavek.new_ref, DbType.Int16),
                new VelmeZo("upresneni", pozadavek.upresneni, DbType.String),
            };

            // The existence check and the insert are separate commands that share one parameter
            // set.
            int existujePozadavek = SqlPrikaz.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM pozadav_funk WHERE c_skol = @c_skol AND os_cislo = @os_cislo AND datum_od = @datum_od AND druh = @druh AND id_ext_vazby = @id_ext_vazby", ref parametry);

            if (existujePozadavek == 0)
            {
                SqlPrikaz.ExecuteNonQuery(
                    "INSERT INTO pozadav_funk (c_skol, os_cislo, datum_od, datum_do, druh, termin, navedeno_z_ppm, id_ext_vazby, new_ref, upresneni) " +
                    $"VALUES (@c_skol, @os_cislo, @datum_od, @datum_do, @druh, @termin, @navedeno_z_ppm, @id_ext_vazby, @new_ref, @upresneni)", ref parametry, true);
            }
        }
        /// <summary>
        /// Writes the edited values back to the row found by the key decoded from id.
        /// </summary>
        public static void UpdatePozadavek(osobni_pozadavek pozadavek)
        {
            string newId = pozadavek.get_Id();
            // Proceeds when the key is unchanged, or when the new key is not already used by
            // another requirement of the person now in os_cislo. Otherwise nothing is written and
            // the caller is not told. For example, if changing druh makes the id equal to another
            // existing row's id for the same person, the update is skipped.
            if (pozadavek.id == newId || !GetOsobniPozadavky(pozadavek.os_cislo).Exists(x => x.id == newId))
            {
                // The original key finds the row even when c_skol, os_cislo, datum_od or druh were
                // edited.
                osobni_pozadavek originalItem = pozadavek.get_valsFromId();

                ParametryPrikazu parametry = new ParametryPrikazu
                {
                    new VelmeZo("original_c_skol", originalItem.c_skol, DbType.String),
                    new VelmeZo("original_os_cislo", originalItem.os_cislo, DbType.Decimal),
                    new VelmeZo("original_datum_od", originalItem.datum_od, DbType.DateTime),
                    new VelmeZo("original_druh", originalItem.druh, DbType.Int16),
                    new VelmeZo("original_id_ext_vazby", originalItem.id_ext_vazby, DbType.Int32),
                    new VelmeZo("c_skol", pozadavek.c_skol, DbType.String),
                    new VelmeZo("os_cislo", pozadavek.os_cislo, DbType.Decimal),
                    new VelmeZo("datum_od", pozadavek.datum_od, DbType.DateTime),
                    new VelmeZo("datum_do", pozadavek.datum_do, DbType.DateTime),
                    new VelmeZo("druh", pozadavek.druh, DbType.Int16),
                    new VelmeZo("termin", pozadavek.termin, DbType.DateTime),
                    new VelmeZo("navedeno_z_ppm", pozadavek.navedeno_z_ppm, DbType.Int16),
                    new VelmeZo("id_ext_vazby", pozadavek.id_ext_vazby, DbType.Int32),
                    new VelmeZo("new_ref", pozadavek.new_ref, DbType.Int16),
                    new VelmeZo("upresneni", pozadavek.upresneni, DbType.String),
                };

                // Only c_skol, os_cislo, datum_od, datum_do and druh are set; id_ext_vazby appears
                // only in the WHERE clause.
                SqlPrikaz.ExecuteNonQuery("UPDATE pozadav_funk SET " +
                                              "c_skol = @c_skol, " +
                                              "os_cislo = @os_cislo, " +
                                              "datum_od = @datum_od, " +
                                              "datum_do = @datum_do, " +
                                              "druh = @druh " +
                                              "WHERE c_skol = @original_c_skol " +
                                              "AND os_cislo = @original_os_cislo " +
                                              "AND datum_od = @original_datum_od " +
                                              "AND druh = @original_druh " +
                                              "AND id_ext_vazby = @original_id_ext_vazby", ref parametry, true);
            }
        }
        /// <summary>
        /// Deletes by the key decoded from id, so edits made to the object's key properties after
        /// reading do not change which row is removed.
        /// </summary>
        public static void DeletePozadavek(osobni_pozadavek pozadavek)
        {
            osobni_pozadavek originalPozadavek = pozadavek.get_valsFromId();

            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("original_c_skol", originalPozadavek.c_skol, DbType.String),
                new VelmeZo("original_os_cislo", originalPozadavek.os_cislo, DbType.Decimal),
                new VelmeZo("original_datum_od", originalPozadavek.datum_od, DbType.DateTime),
                new VelmeZo("original_druh", originalPozadavek.druh, DbType.Int16),
                new VelmeZo("original_id_ext_vazby", originalPozadavek.id_ext_vazby, DbType.Int32),
            };

            SqlPrikaz.ExecuteNonQuery("DELETE FROM pozadav_funk " +
                                          "WHERE c_skol = @original_c_skol " +
                                          "AND os_cislo = @original_os_cislo " +
                                          "AND datum_od = @original_datum_od " +
                                          "AND druh = @original_druh " +
                                          "AND id_ext_vazby = @original_id_ext_vazby", ref parametry, true);
        }

        /// <summary>
        /// Built fresh on every get, so each access resolves the resource texts again. The three
        /// evaluation sources share one label, so text_druh cannot tell them apart.
        /// </summary>
        public static Dictionary<short, string> CiselnikZdrojuPozadavku
        {
            get
            {
                Dictionary<short, string> ciselnik = new Dictionary<short, string>
                {
                    { (short)(ZdrojPozadavku.NutnyCIS), ReadGlobalResource.ZmenaTextu("[%Nutné požadavky%]") },
                    { (short)(ZdrojPozadavku.DobrovolnyCIS), ReadGlobalResource.ZmenaTextu("[%Dobrovolné požadavky%]") },
                    { (short)(ZdrojPozadavku.HodnoceniHlavni), ReadGlobalResource.ZmenaTextu("[%Hodnocení%]") },
                    { (short)(ZdrojPozadavku.HodnoceniVedouci), ReadGlobalResource.ZmenaTextu("[%Hodnocení%]") },
                    { (short)(ZdrojPozadavku.HodnoceniPersonalni), ReadGlobalResource.ZmenaTextu("[%Hodnocení%]") },
                    { (short)(ZdrojPozadavku.Kariera), ReadGlobalResource.ZmenaTextu("[%Kariéra%]") }
                };

                return ciselnik;
            }
        }
        /// <summary>
        /// Holds only the two CIS sources, the kinds offered for editing, with the same labels as
        /// CiselnikZdrojuPozadavku.
        /// </summary>
        public static Dictionary<short, string> CiselnikEditovatelnychZdrojuPozadavku()
        {
            Dictionary<short, string> ciselnik = new Dictionary<short, string>
                {
                    { (short)(ZdrojPozadavku.NutnyCIS), ReadGlobalResource.ZmenaTextu("[%Nutné požadavky%]") },
                    { (short)(ZdrojPozadavku.DobrovolnyCIS), ReadGlobalResource.ZmenaTextu("[%Dobrovolné požadavky%]") }
                };

            return ciselnik;
        }
    }
}
