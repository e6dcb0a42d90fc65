/*
 * Reads issued documents from dok_agenda and loads their stored content from info_blob, converting
 * it to another format through Word when asked. It also manages the signature processes attached
 * to a request. GetDokument is the shared loader. GetPocetPodpisu counts signature placeholders in
 * the text it returns, and InsertProcesPodpisu uses that count when it creates a dok_podpisy row
 * plus one dok_podpisy_proc row per signer. InsertProcesPodpisu first calls DeletePodpisy, so each
 * call replaces the request's earlier signature processes. The request-state helpers read the
 * workflow's following states and advance the request through WorkflowProces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;

namespace AlriDor.Dokument
{
    /// <summary>
    /// Vystavené dokumenty (dok_agenda): obsah uložený v info_blob (dok_agenda.vazba_blob, přípona
    /// typ_souboru) a procesy podpisu (dok_podpisy, dok_podpisy_proc) navázané na požadavek.
    /// </summary>
    public static class DokumentyVystavene
    {
        /// <summary>
        /// Obsah vystaveného dokumentu; s format jiným, než v jakém je uložen, se převede (Word).
        /// Prázdný format vrátí dokument v uloženém formátu a do format dá jeho příponu.
        /// </summary>
        public static byte[] GetDokument(int id_dok_agenda, out string nazev, ref string format, ref bool soubor_uz_existuje)
        {
            nazev = null;
            var pars = new ParametryPrikazu { new VelmeZo("id", DbType.Int32, id_dok_agenda) };
            DataTable dt = SqlPrikaz.ExecuteCommand("SELECT da.vazba_blob, da.typ_souboru, d.nazev FROM dok_agenda da LEFT OUTER JOIN dokumenty d ON d.id = da.id_dokumenty WHERE da.id = @id", ref pars);
            // A missing dok_agenda row reports the file as absent and leaves nazev null.
            if (dt.Rows.Count == 0) { soubor_uz_existuje = false; return null; }
            // Falls back to the numeric id as the name when the joined dokumenty row or its name
            // is missing.
            nazev = dt.Rows[0]["nazev"].GetString(true) ?? id_dok_agenda.ToString();
            int? id_blob = GetNullOrData.GetInt32(dt.Rows[0]["vazba_blob"]);
            // The stored extension is normalised, so ".DOCX" becomes "docx"; the comparison below
            // and the format handed back therefore carry no dot.
            string pripona = (dt.Rows[0]["typ_souboru"].GetString(true) ?? string.Empty).TrimStart('.').ToLower();
            byte[] data = id_blob.HasValue ? SqlPrikaz.LoadByteFromInfoBlob(id_blob.Value) : null;
            // A row without vazba_blob, or whose blob loads as null, also counts as a missing
            // file.
            soubor_uz_existuje = data != null;
            if (data == null) return null;
            // An empty format means "as stored", and writing the extension back into format lets
            // the caller learn the real type.
            if (string.IsNullOrEmpty(format) || string.Equals(format, pripona, StringComparison.OrdinalIgnoreCase))
            {
                format = pripona;
                return data;
            }
            // Conversion is attempted only for types Word can import; on success format keeps the
            // caller's requested value.
            if (Word.CanImport(pripona) && Word.TryLoad(data, out Word doc, pripona))
            {
                using (doc)
                {
                    if (doc.TrySaveTo(format.ToLower(), out byte[] prevedeno)) return prevedeno;
                }
            }
            // A failed load or save falls through to the original bytes, and format is reset to
            // the stored extension so the caller can tell that no conversion happened.
            format = pripona;
            return data;
        }

        /// <summary>
        /// Overload for callers that do not need to know whether the file existed.
        /// </summary>
        public static byte[] GetDokument(int id_dok_agenda, out string nazev, ref string format)
        {
            bool existuje = true;
            return GetDokument(id_dok_agenda, out nazev, ref format, ref existuje);
        }

        /// <summary>
        /// Počet různých podpisových míst {sign1} až {signN} v textu dokumentu.
        /// </summary>
        public static int GetPocetPodpisu(int id_dok_agenda)
        {
            string format = string.Empty;
            // With an empty format the document comes back in its stored form, and format is set
            // to its extension for the Word checks.
            byte[] data = GetDokument(id_dok_agenda, out _, ref format);
            if (data == null || !Word.CanImport(format) || !Word.TryLoad(data, out Word doc, format)) return 0;
            using (doc)
            {
                // Counts distinct numbers, not occurrences: text containing {sign1}, {sign1} and
                // {sign3} gives 2. Numbers are compared as text, so {sign01} and {sign1} count
                // separately.
                return Regex.Matches(doc.ToText(), @"\{sign(\d+)\}").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().Count();
            }
        }

        /// <summary>
        /// Stavy, do kterých může požadavek z aktuálního kroku přejít: stav -> (popis, akce).
        /// </summary>
        public static Dictionary<string, (string, string)> GetNasledneStavyPozadavku(int id_poz, bool jenPristupne)
        {
            // The workflow type is read from the request's header row before the workflow is
            // built.
            var wf = new WorkflowMaster(id_poz, new workfl_hl().NaplnStrukturu(id_poz).typ);
            var stavy = jenPristupne ? wf.StavyAktPristupne : wf.StavyAkt.Stavy;
            var result = new Dictionary<string, (string, string)>();
            foreach (Str_workfl_stavy s in stavy ?? new List<Str_workfl_stavy>())
            {
                // Skips states without a name, the koncept state and repeats, so the first
                // occurrence of a state decides its description and action.
                if (s.stav == null || s.stav == "koncept" || result.ContainsKey(s.stav)) continue;
                // A missing action is stored as an empty string.
                result.Add(s.stav, (s.popis, s.akce ?? string.Empty));
            }
            return result;
        }

        /// <summary>
        /// Provede krok procesu požadavku do stavu stav, bez stavu do prvního následného.
        /// </summary>
        public static void PosunPozadavekDoDalsihoKroku(int id_poz, string stav)
        {
            if (string.IsNullOrEmpty(stav))
            {
                // Takes the first key of all following states, not only the accessible ones; if
                // there are none, the request stays where it is.
                stav = GetNasledneStavyPozadavku(id_poz, false).Keys.FirstOrDefault();
                if (stav == null) return;
            }
            WorkflowProces.KrokProcesu(id_poz, stav, 0m, string.Empty, string.Empty);
        }

        /// <summary>
        /// Založí proces podpisu dokumentu pro požadavek: podepisují osCisla, prázdný seznam se doplní
        /// adresáty požadavku. Externí je dokument s externí cestou (dok_agenda.externi_cesta).
        /// </summary>
        public static int InsertProcesPodpisu(int id_dok_agenda, int id_poz, out string kod_podpisu, ref List<decimal> osCisla, ref bool isExternal)
        {
            var pars = new ParametryPrikazu { new VelmeZo("id", DbType.Int32, id_dok_agenda) };
            DataTable dt = SqlPrikaz.ExecuteCommand("SELECT da.vazba_blob, da.typ_souboru, da.externi_cesta, d.nazev FROM dok_agenda da LEFT OUTER JOIN dokumenty d ON d.id = da.id_dokumenty WHERE da.id = @id", ref pars);
            if (dt.Rows.Count == 0) throw new NoticeException("Vystavený dokument " + id_dok_agenda + " neexistuje.");
            // Only a non-blank externi_cesta marks the document as external, and this flag is set
            // before any check that can throw.
            isExternal = !string.IsNullOrWhiteSpace(dt.Rows[0]["externi_cesta"].GetString(true));
            // Because osCisla is passed by reference, the caller receives the addressee list that
            // was used.
            if (osCisla == null || osCisla.Count == 0) osCisla = WorkflAdresat.GetOsCislaAdresatu(id_poz);
            if (osCisla.Count == 0) throw new NoticeException("Dokument nemá žádného podepisujícího.");

            // One 32-hex-digit code, shared by every signer row of this process.
            kod_podpisu = Guid.NewGuid().ToString("N");
            // Removes all earlier signature processes of the request, child rows first, before the
            // new one is inserted.
            DeletePodpisy(null, id_poz);
            // pocet_podpisu loads the document again through GetPocetPodpisu; it is 0 when the
            // content is missing or Word cannot read it.
            var ins = new ParametryPrikazu
            {
                new VelmeZo("nazev", DbType.String, dt.Rows[0]["nazev"].GetString(true)),
                new VelmeZo("typ_souboru", DbType.String, dt.Rows[0]["typ_souboru"].GetString(true)),
                new VelmeZo("pocet_podpisu", DbType.Int32, GetPocetPodpisu(id_dok_agenda)),
                new VelmeZo("id_infoblob", DbType.Int32, GetNullOrData.GetInt32(dt.Rows[0]["vazba_blob"])),
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("id_dok_agenda", DbType.Int32, id_dok_agenda)
            };
            int id_podpisu = SqlPrikaz.InsertWithSerial("INSERT INTO dok_podpisy (id_podpisu, nazev, typ_souboru, pocet_podpisu, id_infoblob, id_poz, id_dok_agenda)" +
                " VALUES ({0}, @nazev, @typ_souboru, @pocet_podpisu, @id_infoblob, @id_poz, @id_dok_agenda)", "dok_podpisy", "id_podpisu", ref ins, true);
            // Each signer gets status 0 and a local creation time stored as text.
            foreach (decimal os_cislo in osCisla)
            {
                var pp = new ParametryPrikazu
                {
                    new VelmeZo("id_podpisu", DbType.Int32, id_podpisu),
                    new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                    new VelmeZo("kod_podpisu", DbType.String, kod_podpisu),
                    new VelmeZo("system_status", DbType.Int32, (object)0),
                    new VelmeZo("datum_zalozeni", DbType.String, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                };
                SqlPrikaz.ExecuteNonQuery("INSERT INTO dok_podpisy_proc (id_podpisu, os_cislo, kod_podpisu, system_status, datum_zalozeni)" +
                    " VALUES (@id_podpisu, @os_cislo, @kod_podpisu, @system_status, @datum_zalozeni)", ref pp, true);
            }
            return id_podpisu;
        }

        /// <summary>
        /// Smaže podpisy: daný podpis, nebo všechny podpisy požadavku.
        /// </summary>
        public static void DeletePodpisy(int? id_podpisu, int? id_poz)
        {
            // With neither id given there is nothing to delete.
            if (!id_podpisu.HasValue && !id_poz.HasValue) return;
            var pars = new ParametryPrikazu
            {
                new VelmeZo("id_podpisu", DbType.Int32, id_podpisu ?? 0),
                new VelmeZo("id_poz", DbType.Int32, id_poz ?? 0)
            };
            // id_podpisu takes precedence when both ids are given; the unused parameter is still
            // bound, as 0.
            string kde = id_podpisu.HasValue ? "id_podpisu = @id_podpisu" : "id_poz = @id_poz";
            // Child rows go first because their selection depends on the dok_podpisy rows that the
            // next line deletes.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM dok_podpisy_proc WHERE id_podpisu IN (SELECT id_podpisu FROM dok_podpisy WHERE " + kde + ")", ref pars, true);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM dok_podpisy WHERE " + kde, ref pars, true);
        }
    }
}
