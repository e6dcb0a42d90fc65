/*
 * Fills Word templates with merge values and turns templates into documents, all on byte arrays in
 * memory. The public byte-array InsertDataIntoDocument wraps the bytes in a MemoryStream and
 * passes them to the private overload. That overload opens the stream as an editable Word package
 * and looks up each MERGEFIELD name through GetMergeValue in a DataTable or a Dictionary. It
 * writes each value into text shaped «name», removes the mailMerge setting and saves. The bytes
 * are read back only after the package is disposed. LoadTemplateFromDB and SaveToFile move raw
 * bytes from the database and to disk.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Obecne
{
    public class DoctXGenerate
    {  
        /// <summary>
        /// The field name is taken from after the last occurrence of this text, spaces included, so
        /// a code " MERGEFIELD Adresat " gives "Adresat" after trimming.
        /// </summary>
        private const string FieldDelimeter = " MERGEFIELD ";

        public static byte[] ConvertDotXtoDocX(byte[] file, string filename)
        {
            // The wrapping stream is disposed here. The result is read with ToArray, which ignores
            // the stream position.
            using (var sFile = new MemoryStream(file))
            {
                return ConvertDotXtoDocX(sFile, filename).ToArray();
            }
        }

        private static MemoryStream ConvertDotXtoDocX(MemoryStream sTemplate, string fileName)
        {
            MemoryStream sResult = null;
            MemoryStream sDocument = null;

            // The template is copied so that editing the package does not change sTemplate.
            // Position is reset because CopyTo leaves the copy positioned at its end.
            sDocument = new MemoryStream((int)sTemplate.Length);
            sTemplate.CopyTo(sDocument);
            sDocument.Position = 0;

            using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(sDocument, true))
            {
                //Change document type from template to document
                wordDocument.ChangeDocumentType(WordprocessingDocumentType.Document);

                //Get MainDocumentPart and add an external relationship to the template
                MainDocumentPart mainDocumentPart = wordDocument.MainDocumentPart;
                // Adds an external relationship to the template, using fileName as a relative or
                // absolute URI.
                mainDocumentPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate", new Uri(fileName, UriKind.RelativeOrAbsolute));

                //Save MainDocumentPart
                mainDocumentPart.Document.Save();

                //Save result to stream - content in memory will be replaced
                sResult = new MemoryStream((int)mainDocumentPart.GetStream().Length);
                // The main part's stream is copied while the package is still open, so the result
                // holds that part's content.
                mainDocumentPart.GetStream().CopyTo(sResult);

                //close document and sDocument memory will be replaced
            }

            return sResult;
        }

        /// <summary>
        /// Get values from generic object type
        /// </summary>
        /// <param name="mergeValueSource">DataTable or Dictionary with values</param>
        /// <param name="FieldName"></param>
        /// <param name="emptyValue"></param>
        /// <param name="notFoundFieldError"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private static string GetMergeValue(object mergeValueSource, string FieldName, string emptyValue = "", bool notFoundFieldError = false)
        {
            // Only an exact DataTable or Dictionary<string,string> type matches. Derived types or
            // other collections fall through to the not-found handling below.
            if (mergeValueSource.GetType() == typeof(DataTable))
            {
                DataTable _dataTable = (DataTable)mergeValueSource;
                // Sets CaseSensitive on the caller's own table, so later Select calls on that
                // table are also case-insensitive.
                _dataTable.CaseSensitive = false;
                string columnName = _dataTable.Columns[0].ColumnName;
                // The first column is the key. Single quotes are doubled for the filter
                // expression, so the name O'Brien becomes the filter "col = 'O''Brien'".
                DataRow[] Find = _dataTable.Select(columnName + " = '" + FieldName.Replace("'", "''") + "'");
                if (Find.Count() > 0)
                {
                    // The value comes from the second column of the first matching row.
                    return Find[0][1].ToString();
                }
            }
            else if (mergeValueSource.GetType() == typeof(Dictionary<string, string>))
            {
                // Each lookup makes a case-insensitive copy, so "adresat" finds the key "Adresat".
                Dictionary<string, string> _dictionary = ConvertToIgnoreCaseDictionary((Dictionary<string, string>)mergeValueSource);
                if (_dictionary.Keys.Contains(FieldName))
                {
                    return _dictionary[FieldName];
                }
            }

            // Without a match, the method returns emptyValue when notFoundFieldError is false.
            // Otherwise it throws ArgumentException with the field name as the parameter name.
            if (!notFoundFieldError)
                return emptyValue;
            else
                throw new ArgumentException("Nenalezena požadovaná položka ve zdroji.", FieldName);
        }

        protected static byte[] LoadTemplateFromDB(int id)
        {
            byte[] sTemplate = SqlPrikaz.LoadByteFromInfoBlob(id);
            // A blob shorter than two bytes is rejected before its leading bytes are read.
            if (sTemplate.Length < 2)
            {
                throw new Exception("Nepodařilo se načíst blob z databáze.");
            }
            else
            {
                // FormatException is thrown only when both leading bytes differ from the expected
                // values. A match on either byte lets the blob through.
                if (sTemplate[0] != 80 && sTemplate[1] != 75)
                    throw new FormatException("Nesprávný formát documentu");
            }
            return sTemplate;
        }

        public static void SaveToFile(string fileName, byte[] fileArray)
        {
            // FileMode.Create replaces any existing file of that name.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                fs.Write(fileArray, 0, fileArray.Length);
            }
        }

        /// Insert data into document
        public static byte[] InsertDataIntoDocument(byte[] sDocument, object mergeValueSource, string emptyValue = "", bool notFoundFieldError = true)
        {
            using (MemoryStream fileArrayStream = new MemoryStream(sDocument))
            {
                InsertDataIntoDocument(fileArrayStream, mergeValueSource, emptyValue, notFoundFieldError);
                // ToArray runs after the private overload returns, because the package writes its
                // changes back into the stream when it is disposed.
                return fileArrayStream.ToArray();
            }
        }

        private static void InsertDataIntoDocument(MemoryStream sDocument, object mergeValueSource, string emptyValue = "", bool notFoundFieldError = true)
        {
            // A null stream and an empty stream both throw ArgumentNullException. A non-empty
            // stream gets the same two-byte check as LoadTemplateFromDB.
            if (sDocument == null)
                throw new ArgumentNullException("sDocument");
            else if (sDocument.Length > 0)
            {
                byte[] byte_signature_docx = sDocument.ToArray();
                if (byte_signature_docx[0] != 80 && byte_signature_docx[1] != 75)
                    throw new FormatException("Nesprávný formát documentu");
            }
            else
                throw new ArgumentNullException("sDocument");

            // This check sits before the package is opened, so GetMergeValue is never reached with
            // a null source.
            if (mergeValueSource == null)
                throw new ArgumentNullException("mergeValueSource");

            //Open document with Document converted
            using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(sDocument, true))
            {
                //Change document type from template to document
                wordDocument.ChangeDocumentType(WordprocessingDocumentType.Document);

                //Find all Fields in Document
                foreach (FieldCode item in wordDocument.MainDocumentPart.RootElement.Descendants<FieldCode>())
                {
                    //Get index of Field name
                    int pomStart = item.Text.LastIndexOf(FieldDelimeter, StringComparison.Ordinal);
                    //Get the Field name
                    string fieldname = item.Text.Substring(pomStart + FieldDelimeter.Length).Trim();
                    //Get value from source object
                    string mergedvalue = GetMergeValue(mergeValueSource, fieldname, emptyValue, notFoundFieldError);

                    // Every field code triggers a full scan of all runs. Only Text elements whose
                    // entire text equals «name» are replaced, and the field code itself stays in
                    // the document.
                    foreach (Run runPart in wordDocument.MainDocumentPart.Document.Descendants<Run>())
                    {
                        //Change value in document
                        foreach (DocumentFormat.OpenXml.Wordprocessing.Text textPart in runPart.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>().Where(a => a.Text == "«" + fieldname + "»"))
                        {
                            textPart.Text = mergedvalue;
                        }

                    }
                }
                // First() throws InvalidOperationException when the document has no settings part.
                DocumentFormat.OpenXml.Packaging.DocumentSettingsPart documentSettingsPart = wordDocument.MainDocumentPart.GetPartsOfType<DocumentFormat.OpenXml.Packaging.DocumentSettingsPart>().First();
                DocumentFormat.OpenXml.OpenXmlElement mailMerge = documentSettingsPart.Settings
                    .Where(a => a.LocalName == "mailMerge").FirstOrDefault();

                if (mailMerge != null)
                {
                    // The settings part is saved on its own, because saving the main document
                    // below does not cover it.
                    documentSettingsPart.Settings.RemoveChild(mailMerge);
                    documentSettingsPart.Settings.Save();
                }

                //Save main document
                wordDocument.MainDocumentPart.Document.Save();
            }


        }

        private static Dictionary<string, string> ConvertToIgnoreCaseDictionary(Dictionary<string, string> dictionary)
        {
            //Insert Keys to Class of Key values
            Dictionary<string, string> _outputDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string key in dictionary.Keys)
            {
                // Add throws ArgumentException when two source keys differ only by letter case,
                // such as "Adresat" and "ADRESAT".
                _outputDictionary.Add(key, dictionary[key]);
            }
            return _outputDictionary;
        }
    }
}
