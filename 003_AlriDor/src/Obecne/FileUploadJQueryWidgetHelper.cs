/*
 * Backs a file-upload widget that lists, uploads, deletes, downloads and previews the attachments
 * of an owner record. It also links an attachment to an extra item. Every public method except
 * RequiresConversion and ConvertToPdfPreview first calls _checkFileUploadAccess, which throws
 * unless uploads are enabled and a user is logged in. Attachment rows in prilohy are looked up by
 * id, their bytes are loaded through their id_info_blob, and results go back as anonymous objects
 * carrying base64 data. The link is stored in vazba_vlastnik_dw as text such as "idPruchodu=42".
 * SetExtraUploadItem and DeleteExtraUploadItem write that text and _createExtraUploadText parses
 * it when listing.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Dokument;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace AlriDor.Obecne
{
    public static class FileUploadJQueryWidgetHelper
    {
        private static readonly string[] ConvertibleExtensions = new[] { ".doc", ".docx" };

        public static bool RequiresConversion(string fileName)
        {
            // The extension is lower-cased, so "Zprava.DOCX" matches. A name without an extension
            // gives an empty string and a null name gives null, and neither is in the list.
            var ext = Path.GetExtension(fileName)?.ToLowerInvariant();
            return Array.IndexOf(ConvertibleExtensions, ext) >= 0;
        }

        public static object ConvertToPdfPreview(int idInfoBlob, string fileName)
        {
            var data = SqlPrikaz.LoadByteFromInfoBlob(idInfoBlob);
            // A missing blob yields null instead of a preview object.
            if (data == null) return null;
            return ConvertToPdfPreview(data, fileName);
        }

        public static object ConvertToPdfPreview(byte[] fileData, string fileName)
        {
            if (fileData == null) return null;
            // The leading dot is stripped and the text lower-cased, so "Zprava.DOC" passes "doc".
            var ext = Path.GetExtension(fileName)?.TrimStart('.').ToLowerInvariant();
            using (Word word = new Word(fileData, ext))
            {
                using (PDF pdf = word.ToPDF(true))
                {
                    // The caller receives an object whose only property, base64, holds the PDF
                    // bytes.
                    return new { base64 = Convert.ToBase64String(pdf.Bytes) };
                }
            }
        }

        private static void _checkFileUploadAccess(bool enableFileUpload)
        {
            // The enabled flag is checked before the logged-in user, so a disabled upload reports
            // that first.
            if (!enableFileUpload)
                throw new UnauthorizedAccessException("Nahrávání souborů není povoleno.");
            if (String.IsNullOrEmpty(Globals.User))
                throw new UnauthorizedAccessException("Uživatel není přihlášen.");
        }

        public static List<object> GetFiles(bool enableFileUpload, string vlastnik, int vlastnikId, string typVazby)
        {
            _checkFileUploadAccess(enableFileUpload);
            return Prilohy.Retrieve(vlastnik, vlastnikId).Select(p =>
                new
                {
                    p.Id,
                    p.Nazev_soubor,
                    p.Poznamka,
                    p.Poridil,
                    p.Datum_porizeni,
                    Slozka = p.Id_info_blob,
                    ExtraUploadText = _createExtraUploadText(typVazby, p.Vazba_vlastnik_dw, p.Id)
                }).ToList<object>();
        }

        private static object _createExtraUploadText(string typVazby, string vazba_vlastnik_dw, int idVazba)
        {
            // idVazba here is the attachment id, and a non-positive id gives no extra text.
            if (String.IsNullOrEmpty(typVazby) || idVazba <= 0)
                return null;

            int idPruchodu;
            // Only the "idPruchodu" link type is handled. "idPruchodu=42" parses 42, while the
            // "idPruchodu=0" written by DeleteExtraUploadItem parses 0 and gives an object whose
            // Text is null.
            if (typVazby == "idPruchodu" && vazba_vlastnik_dw != null && vazba_vlastnik_dw.StartsWith(typVazby + "=") && int.TryParse(vazba_vlastnik_dw.Substring((typVazby + "=").Length), out idPruchodu))
                return _createExtraTextPruchodu(idPruchodu);

            return null;
        }

        private static object _createExtraTextPruchodu(int idVazba)
        {
            string text = null;

            if (idVazba != 0)
            {
                // The id is passed as a parameter, not built into the SQL text.
                var cmdText = "select C.cas, C.kod from dch_casy C where C.id=@id";
                
                ParametryPrikazu cmdParams = new ParametryPrikazu
                    {
                        new VelmeZo("id", DbType.Int32, idVazba)
                    };

                using (IDataReader dr = SqlPrikaz.ExecuteReader(cmdText, cmdParams))
                {
                    if (dr.Read())
                    {
                        DateTime cas = (DateTime)GetNullOrData.GetDateTimeFromString17(dr, 0);
                        int kod = (int)GetNullOrData.GetInt32(dr, 1);
                        // When no code matches, nazev is null and the text ends with only the
                        // separating space.
                        string nazev = Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == kod).FirstOrDefault()?.Nazev;

                        // The time is formatted with day and month without leading zeros and a
                        // 24-hour clock.
                        text = cas.ToString("d.M.yyyy HH:mm") + " " + nazev;
                    }
                }
            }

            return new { idVazba = idVazba, Text = text };
        }

        public static void UploadFile(bool enableFileUpload, string vlastnik, int vlastnikId, string poznamka, string fileName, string base64Data)
        {
            _checkFileUploadAccess(enableFileUpload);

            // Convert.FromBase64String throws FormatException for input that is not valid base64.
            byte[] data = System.Convert.FromBase64String(base64Data);
            int? id;
            // The id of the inserted attachment is received but not returned.
            Prilohy.Insert(vlastnik, vlastnikId, string.Empty, fileName, ref data, out id, poznamka);
        }

        public static void DeleteFile(bool enableFileUpload, int id)
        {
            _checkFileUploadAccess(enableFileUpload);
            Prilohy.Delete(id);
        }

        public static object DownloadFile(bool enableFileUpload, int id, string docName)
        {
            _checkFileUploadAccess(enableFileUpload);
            var cmdText = $"select id_info_blob from prilohy where id=@id";
            ParametryPrikazu cmdParams = new ParametryPrikazu { new VelmeZoInt32("id", id) };
            var data = SqlPrikaz.LoadByteFromInfoBlob(SqlPrikaz.ExecuteScalar<int>(cmdText, 0, ref cmdParams));

            if (data == null)
                return new object();

            return new
                {
                        base64data = Convert.ToBase64String(data),
                        filename = docName,
                        mimetype = "application/octet-stream"
                    };
        }

        public static object PreviewFile(bool enableFileUpload, int id, string fileName)
        {
            _checkFileUploadAccess(enableFileUpload);

                var cmdText = $"select id_info_blob from prilohy where id=@id";
            ParametryPrikazu cmdParams = new ParametryPrikazu { new VelmeZoInt32("id", id) };
            // The attachment id is first resolved to its blob id, then the blob is converted the
            // same way as in ConvertToPdfPreview.
            return ConvertToPdfPreview(SqlPrikaz.ExecuteScalar<int>(cmdText, 0, ref cmdParams), fileName);

        }

        public static void DeleteExtraUploadItem(bool enableFileUpload, int idPriloha, string typVazby, int idVazba)
        {
            _checkFileUploadAccess(enableFileUpload);

            var cmdText = "update prilohy set vazba_vlastnik_dw=@vazba where id=@idPriloha";
            ParametryPrikazu cmdParams = new ParametryPrikazu
            {
                new VelmeZo("vazba", DbType.String, typVazby + "=0"),
                new VelmeZo("idPriloha", DbType.Int32, idPriloha)
            };
            SqlPrikaz.ExecuteNonQuery(cmdText, true, cmdParams);
        }

        public static void SetExtraUploadItem(bool enableFileUpload, int idPriloha, string typVazby, int idVazba)
        {
            _checkFileUploadAccess(enableFileUpload);

            var cmdText = "update prilohy set vazba_vlastnik_dw=@vazba where id=@idPriloha";
            ParametryPrikazu cmdParams = new ParametryPrikazu
            {
                new VelmeZo("vazba", DbType.String, $"{typVazby}={idVazba}"),
                new VelmeZo("idPriloha", DbType.Int32, idPriloha)
            };
            SqlPrikaz.ExecuteNonQuery(cmdText, true, cmdParams);
        }
    }
}
