/*
 * Reads and writes the stored records of a JMHZ answer through SqlPrikaz, and each method runs its
 * own single statement. GetXmlFromBlob looks up the blob id of a submission's latest 'resp' state
 * and decodes that blob's bytes. Both GetIdFormulare overloads only build a WHERE clause and its
 * parameters, then hand them to Najdi, which returns the id and guid of the first matching
 * jmhz_formulare row. DeleteErrorsByFormId, SaveError and UpdateForm each change one table: they
 * remove, add or mark rows in jmhz_chyby or jmhz_formulare. The methods share no state, so nothing
 * in the class enforces an order between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;

namespace AlriDor.CSSZKomunikace.Submissions
{
    /// <summary>
    /// Data of the JMHZ answer as JmhzResponse.GetJmhzResponse stores it: the answer XML of a
    /// submission (epodani_stavy, 'resp'), the forms of a package (jmhz_formulare) and the errors
    /// the office reported for them (jmhz_chyby).
    /// </summary>
    public static class DZMH25
    {
        /// <summary>The newest stored answer of the submission, or "" when none came yet.</summary>
        public static string GetXmlFromBlob(string idPodani)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("id_podani", idPodani) };
            // Rows are sorted by id_stavu descending, so the scalar comes from the state with the
            // highest id_stavu. The -1 is the value the next line treats as no stored answer.
            int idBlob = SqlPrikaz.ExecuteScalarInt32("SELECT id_info_blob FROM epodani_stavy WHERE typ_zpravy = 'resp' AND id_podani = @id_podani ORDER BY id_stavu DESC", pars, -1);
            // The stored bytes are decoded as UTF-8 to produce the XML text.
            return idBlob == -1 ? "" : Encoding.UTF8.GetString(SqlPrikaz.LoadByteFromInfoBlob(idBlob));
        }

        /// <summary>The package's summary form (cislo_pom 1) or PVPOJ form (cislo_pom 2), with its guid.</summary>
        public static (int? idFormulare, string guid) GetIdFormulare(int idBaliku, int cisloPom)
        {
            // Only rows with os_cislo -1 can match, so a form filed under any real os_cislo is
            // never returned by this overload.
            return Najdi("id_baliku = @id_baliku AND os_cislo = -1 AND cislo_pom = @cislo_pom",
                new ParametryPrikazu { new VelmeZo("id_baliku", idBaliku), new VelmeZo("cislo_pom", cisloPom) });
        }

        /// <summary>The form of the given order number (sqnr) within the packages.</summary>
        public static (int? idFormulare, string guid) GetIdFormulare(string sqnr, List<int> idBaliku)
        {
            // This guard returns (null, null) without running a query. It also keeps the IN list
            // below from being built with no values, which would give "IN ()".
            if (string.IsNullOrWhiteSpace(sqnr) || idBaliku == null || idBaliku.Count == 0)
                return (null, null);
            // The package ids are ints and are joined straight into the SQL text: for example [12,
            // 15] gives "id_baliku IN (12,15)". The sqnr is trimmed first, so " 7 " is searched as
            // "7".
            return Najdi("poradi_form = @poradi_form AND id_baliku IN (" + string.Join(",", idBaliku.Select(i => i.ToString())) + ")",
                new ParametryPrikazu { new VelmeZo("poradi_form", sqnr.Trim()) });
        }

        /// <summary>
        /// Runs the SELECT with the given WHERE and reads at most one row. If no row matches, the
        /// result is (null, null).
        /// </summary>
        private static (int? idFormulare, string guid) Najdi(string where, ParametryPrikazu pars)
        {
            // The using block disposes the reader on both exits, including the return from inside
            // the block.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT id_formulare, guid_formulare FROM jmhz_formulare WHERE " + where, pars))
            {
                // Only the first row is read, and any further matching rows are ignored.
                if (dr.Read())
                    return (GetNullOrData.GetInt32(dr, "id_formulare"), GetNullOrData.GetString(dr, "guid_formulare", true));
            }
            return (null, null);
        }

        /// <summary>
        /// Removes every error row of the form in one statement. Errors that belong to other forms
        /// are not touched.
        /// </summary>
        public static void DeleteErrorsByFormId(int idFormulare)
        {
            SqlPrikaz.ExecuteNonQuery("DELETE FROM jmhz_chyby WHERE id_formulare = @id_formulare", true, new ParametryPrikazu { new VelmeZo("id_formulare", idFormulare) });
        }

        /// <summary>
        /// Inserts exactly one jmhz_chyby row per call. idFormulare has an explicit DbType, so a
        /// null id is passed as a typed parameter. The flag varovani is stored as a smallint, 1 or
        /// 0.
        /// </summary>
        public static void SaveError(int? idFormulare, string cisPolozky, string sqnr, string typChyby, string podtyp, int cisloChyby, string popis, int idBaliku, DateTime casBrany, bool varovani)
        {
            ParametryPrikazu pars = new ParametryPrikazu {
                new VelmeZo("id_formulare", DbType.Int32, idFormulare), new VelmeZo("cis_polozky", DbType.String, cisPolozky),
                new VelmeZo("poradi_form", DbType.String, sqnr), new VelmeZo("typ_chyby", DbType.String, typChyby),
                new VelmeZo("podtyp", DbType.String, podtyp), new VelmeZo("cislo_chyby", cisloChyby),
                new VelmeZo("popis", DbType.String, popis), new VelmeZo("id_baliku", idBaliku),
                new VelmeZo("cas_brany", DbType.DateTime, casBrany), new VelmeZo("varovani", DbType.Int16, varovani ? 1 : 0) };
            SqlPrikaz.ExecuteNonQuery("INSERT INTO jmhz_chyby (id_formulare, cis_polozky, poradi_form, typ_chyby, podtyp, cislo_chyby, popis, id_baliku, cas_brany, varovani) VALUES (@id_formulare, @cis_polozky, @poradi_form, @typ_chyby, @podtyp, @cislo_chyby, @popis, @id_baliku, @cas_brany, @varovani)", ref pars);
        }

        /// <summary>Marks the form by the office's answer: "0" accepted, "1" with errors or warnings.</summary>
        public static void UpdateForm(int idFormulare, string stav)
        {
            // zpracovano_kdy is set to the local DateTime.Now of the running machine. Each call
            // overwrites both the state and this time.
            SqlPrikaz.ExecuteNonQuery("UPDATE jmhz_formulare SET chyba_odpovedi = @chyba_odpovedi, zpracovano_kdy = @zpracovano_kdy WHERE id_formulare = @id_formulare", true,
                new ParametryPrikazu { new VelmeZo("chyba_odpovedi", DbType.String, stav), new VelmeZo("zpracovano_kdy", DbType.DateTime, DateTime.Now), new VelmeZo("id_formulare", idFormulare) });
        }
    }
}
