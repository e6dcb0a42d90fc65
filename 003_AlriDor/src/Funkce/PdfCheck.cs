/*
 * Loads a PDF, either from a byte array or from a file with a password, and reports whether its
 * extracted text contains a control string. The control string is either a security code from the
 * caller or one built from the company id and personal number as _{id}_{number}%>. The overloads
 * without aPdf forward to the full overloads with null bytes; those pick the source, call MakeFile
 * and then the string Check. Failures in loading or checking are caught and turned into false plus
 * an error message, and CurrentCulture is restored in finally, so a change made to it during the
 * call does not outlive it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Web;
using AlriDor.Dokument;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Trida se stara o resse PDF souboru
    /// </summary>
    public class PdfCheck
    {
        /// <summary>
        /// Z aFileName nacte pdf soubor a vyhleda v nem kontrolni radek odpovidajici Lohn potvrzeni.
        /// </summary>
        public bool CheckVl(string aFileName, string aFilePsw, decimal aOsCislo, int aIdPodniku, string aFlag, out string aErr)
        {
            // Passes null bytes, so the file at aFileName is opened with aFilePsw.
            return this.CheckVl(null, aFileName, aFilePsw, aOsCislo, aIdPodniku, aFlag, out aErr);
        }

        /// <summary>
        /// Overloading metody CheckVl. Z aFileName nacte pdf soubor a vyhleda v nem aSecurityCode.
        /// </summary>
        public bool CheckVl(string aFileName, string aFilePsw, string aSecurityCode, string aFlag)
        {
            // The error message from the full overload is discarded here, so callers only see the
            // result.
            String aErr;
            return CheckVl(null, aFileName, aFilePsw, aSecurityCode, aFlag, out aErr);
        }

        /// <summary>
        /// Odemkne vstupni PDF soubor a zjisti zda je označen pro uživatele s  aIdPodniku, aOsCislo, pokud ano vrati true
        /// </summary>
        public bool CheckVl(byte[] aPdf, string aFileName, string aFilePsw, decimal aOsCislo, int aIdPodniku, string aFlag, out string aErr)
        {
            bool vyhledano = false; string kontrolni_radek = "";
            System.Globalization.CultureInfo oldCI = System.Globalization.CultureInfo.CurrentCulture;
            aErr = "";
            try
            {
                AlriDor.Dokument.PDF aDokument;
                // Bytes take precedence: the file name and password are used only when aPdf is
                // null.
                if (aPdf != null)
                {
                    aDokument = MakeFile(aPdf);
                }
                else
                {
                    aDokument = MakeFile(aFileName, aFilePsw);
                }
                // e.g. aIdPodniku 12 and aOsCislo 345 give _12_345%>.
                kontrolni_radek = string.Format("_{0}_{1}%>", aIdPodniku, aOsCislo);
                vyhledano = Check(aDokument, kontrolni_radek, aFlag);
                // On a miss the message carries the searched string and the full extracted text; a
                // null file name shows as NULL.
                if (vyhledano == false) aErr = "Kontrolní řetězec: " + kontrolni_radek + " nebyl nalezen v souboru " + (aFileName == null ? "NULL" : aFileName) + ". Řetězec textu::: " + aDokument.Text + ".";

                return vyhledano;
            }
            catch (Exception ex)
            {
                // Also catches the exception MakeFile throws for a document that did not load;
                // aErr gets the outer message and any non-empty inner one.
                aErr = ex.Message;
                if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                {
                    aErr += ex.InnerException.Message;
                }
                return false;
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = oldCI;
            }
        }

        /// <summary>
        /// Odemkne vstupni PDF soubor a zjisti zda je označen pro uživatele s securityCode, pokud ano vrati true
        /// </summary>
        public bool CheckVl(byte[] aPdf, string aFileName, string aFilePsw, string aSecurityCode, string aFlag, out string aErr)
        {
            bool vyhledano = false;
            System.Globalization.CultureInfo oldCI = System.Globalization.CultureInfo.CurrentCulture;
            aErr = "";
            try
            {
                AlriDor.Dokument.PDF aDokument;
                if (aPdf != null)
                {
                    aDokument = MakeFile(aPdf);
                }
                else
                {
                    aDokument = MakeFile(aFileName, aFilePsw);
                }
                // Unlike the other full overload, a miss leaves aErr empty; only exceptions fill
                // it.
                vyhledano = Check(aDokument, aSecurityCode, aFlag);

                return vyhledano;
            }
            catch (Exception ex)
            {
                aErr = ex.Message;
                if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                {
                    aErr += ex.InnerException.Message;
                }
                return false;
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = oldCI;
            }
        }

        /// <summary>
        /// Zjisti, zda PDF soubor obsahuje alespon jeden retezec ze seznamu aSearchStrings.
        /// </summary>
        private bool Check(AlriDor.Dokument.PDF aPdf, List<string> aSearchStrings)
        {
            bool bRet = false;
            // Matches when FindText returns any result; the two false arguments are passed as they
            // stand.
            if (aPdf.FindText(aSearchStrings, false, false).Count > 0)
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Zjisti, zda text PDF obsahuje aSearchString. Pri aFlag "1" zapisuje prubeh do logu.
        /// </summary>
        private bool Check(AlriDor.Dokument.PDF aPdf, string aSearchString, string aFlag)
        {
            // The log object is created on every call, but it is written to only when aFlag is
            // "1".
            AlriDor.Diagnostics.KSLogProcess log =
                    new AlriDor.Diagnostics.KSLogProcess((AlriDor.Extensions.EnumExtensions.GetAttributeOfType<AlriDor.Diagnostics.FileNameAttribute>(AlriDor.Diagnostics.KSLogPro.SeznamLogProcesu.PDFCheckXml)).Value);
            if (aFlag == "1")
            {
                log.WriteLine(aPdf.DokumentName ?? "");
            };
            bool bRet = false;
            string pdfText = aPdf.Text;
            // An empty text or an empty search string gives false, and under flag "1" each case is
            // logged separately.
            if (string.IsNullOrEmpty(pdfText) || string.IsNullOrEmpty(aSearchString))
            {
                if (string.IsNullOrEmpty(pdfText) && (aFlag == "1"))
                {
                    log.WriteLine("PDF.Text je NULL or EMPTY");
                }
                if (string.IsNullOrEmpty(aSearchString) && (aFlag == "1"))
                {
                    log.WriteLine("Security kód je NULL or EMPTY");
                }
                bRet = false;
            }
            else
            {
                // string.Contains with a string argument does an ordinal, case-sensitive search.
                if (pdfText.Contains(aSearchString))
                {
                    bRet = true;
                }
                else
                {
                    if (aFlag == "1")
                    {
                        // On a miss the full text is logged, so the log shows what was searched.
                        log.WriteLine(pdfText);
                    }
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// nacte PDF byte[]
        /// </summary>
        private AlriDor.Dokument.PDF MakeFile(byte[] aPdf)
        {
            AlriDor.Dokument.PDF aDokument = new AlriDor.Dokument.PDF(aPdf);

            // A document that fails to load throws, and the CheckVl callers turn that into false
            // and aErr.
            if (aDokument.IsLoaded == false)
            {
                throw new System.Exception("Soubor nebyl načten, je pravděpodobně poškozen.");
            }
            return aDokument;
        }

        /// <summary>
        /// nacte PDF ze path
        /// </summary>
        private AlriDor.Dokument.PDF MakeFile(string aFileName, string aFilePsw)
        {
            AlriDor.Dokument.PDF aDokument = new AlriDor.Dokument.PDF(aFileName, aFilePsw);

            if (aDokument.IsLoaded == false)
            {
                throw new System.Exception("Soubor " + aFileName + " nebyl načten, je pravděpodobně poškozen.");
            }
            return aDokument;
        }

    }
}
