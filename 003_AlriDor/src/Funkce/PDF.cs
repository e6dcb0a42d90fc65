/*
 * Re-saves PDFs through the Telerik fixed-document model: a document is imported with
 * PdfFormatProvider and then exported with new export settings. The two SetPassword overloads do
 * the same work, one on file paths and one on byte arrays; each encrypts with a user password when
 * one is given and otherwise just re-exports at high image quality. Merge opens a base PDF,
 * appends further PDFs and images in the given order, and writes the result to a new file. Each
 * call creates its own provider, so calls share no state.
 */
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.Resources;
using System;
using System.IO;



namespace AlriDor.Funkce
{
    public class PDF
    {

        public static void SetPassword(string inFile, string outFile, string userPWD)
        {

            PdfFormatProvider fp = new PdfFormatProvider();
            RadFixedDocument doc = new RadFixedDocument();

            using (FileStream ms = File.OpenRead(inFile))
            {
                doc = fp.Import(ms);
            }

            PdfExportSettings pdfExportSettings = new PdfExportSettings();
            if (!string.IsNullOrEmpty(userPWD))
            {
                // Encryption is switched on only for a non-empty password; with null or empty the
                // document is written unencrypted. PDF/A compliance does not allow encryption, so
                // the compliance level is set to None.
                pdfExportSettings.IsEncrypted = true;
                pdfExportSettings.UserPassword = userPWD;
                pdfExportSettings.ComplianceLevel = PdfComplianceLevel.None;
            }
            pdfExportSettings.ImageQuality = ImageQuality.High;

            // Exportovani noveho pdf
            using (Stream stream = new FileStream(outFile, FileMode.Create))
            {
                fp.ExportSettings = pdfExportSettings;
                fp.Export(doc, stream);
            }
        }

        public static byte[] SetPassword(byte[] aInputData, string aUserPWD)
        {

            PdfFormatProvider fp = new PdfFormatProvider();
            RadFixedDocument doc = new RadFixedDocument();

            // Same steps as the file overload, but the result comes back as a byte array and
            // nothing touches the disk.
            doc = fp.Import(aInputData);

            PdfExportSettings pdfExportSettings = new PdfExportSettings();
            if (!string.IsNullOrEmpty(aUserPWD))
            {
                pdfExportSettings.IsEncrypted = true;
                pdfExportSettings.UserPassword = aUserPWD;
                pdfExportSettings.ComplianceLevel = PdfComplianceLevel.None;
            }
            pdfExportSettings.ImageQuality = ImageQuality.High;

            fp.ExportSettings = pdfExportSettings;
            return fp.Export(doc);
        }

        /// <summary>
        /// Metoda pro sloučení PDF souborů + obrázků
        /// </summary>
        public static void Merge(string inFile, string outFile, string[] PdfOrImages, string userPWD)
        {

            PdfFormatProvider fpHlavni = new PdfFormatProvider();

            RadFixedDocument mergedDocument = new RadFixedDocument();
            using (FileStream ms = File.OpenRead(inFile))
            {
                // The handler supplies userPWD whenever an encrypted PDF is opened; the same
                // provider later imports every PDF source, so those are opened with this password
                // too.
                fpHlavni.ImportSettings.UserPasswordNeeded += (sender, args) =>
                {
                    args.Password = userPWD;
                };
                mergedDocument = fpHlavni.Import(ms);
            }

            foreach (string source in PdfOrImages)
            {

                // Upper-casing makes '.pdf' and '.PDF' match alike; only the extensions listed
                // below are accepted.
                string ext = Path.GetExtension(source).ToUpper();
                if (ext.Equals(".PDF"))
                {

                    RadFixedDocument sourceDocument;
                    using (FileStream ms = File.OpenRead(source))
                    {
                        sourceDocument = fpHlavni.Import(ms);
                    }

                    mergedDocument.Merge(sourceDocument);

                }
                else if (ext.Equals(".BMP") ||
                            ext.Equals(".JPG") ||
                            ext.Equals(".JPEG") ||
                            ext.Equals(".PNG") ||
                            ext.Equals(".GIF") ||
                            ext.Equals(".TIF"))
                {

                    // Nactu obrazek a posadim ho na novou stranku
                    using (Stream stream = File.OpenRead(source))
                    {
                        RadFixedPage radFixedPage = mergedDocument.Pages.AddPage();
                        // Each image page takes the size and crop box of the merged document's
                        // first page, so image pages match the base PDF's first page.
                        radFixedPage.Size = mergedDocument.Pages[0].Size;
                        radFixedPage.CropBox = mergedDocument.Pages[0].CropBox;

                        ImageSource source1 = new ImageSource(stream);

                        Telerik.Windows.Documents.Fixed.Model.Objects.Image image = radFixedPage.Content.AddImage(source1);

                        // Zmensim obrazek, pokud je vetsi nez je stranka
                        if (source1.Width > radFixedPage.Size.Width || source1.Height > radFixedPage.Size.Height)
                        {
                            double s1 = radFixedPage.Size.Width / source1.Width;
                            double s2 = radFixedPage.Size.Height / source1.Height;
                            double scale = Math.Min(s1, s2);

                            image.Width = source1.Width * scale;
                            image.Height = source1.Height * scale;
                        }
                        else
                        {
                            image.Width = source1.Width;
                            image.Height = source1.Height;
                        }

                    }

                }
                else
                {
                    // An unsupported extension stops the merge before the output stream is opened,
                    // so no output file is written.
                    throw new Exception("Nepodporovaný typ souboru: " + ext);
                }
            }

            using (Stream stream = new FileStream(outFile, FileMode.Create))
            {
                if (!string.IsNullOrEmpty(userPWD))
                {
                    fpHlavni.ExportSettings.UserPassword = userPWD;
                }
                fpHlavni.ExportSettings.ImageQuality = ImageQuality.High;
                fpHlavni.Export(mergedDocument, stream);
            }

        }


    }

}
