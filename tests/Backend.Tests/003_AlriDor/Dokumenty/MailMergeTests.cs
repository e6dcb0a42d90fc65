/*
 * Builds a small Word document in memory with the Open XML SDK, imports it with Telerik's DOCX
 * provider and checks that NahradSlucovaciPole fills its merge fields from a DynamicDataObject
 * record. The document holds one real MERGEFIELD and one field written only as plain text, split
 * across two runs.
 */
using System.Collections.Generic;
using System.IO;
using AlriDor.Data;
using AlriDor.Personal;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;
using Xunit;

namespace Backend.Tests.Dokumenty
{
    /// <summary>AlriDor.Personal.DocumentyExtensions: merge fields of a Word document filled from data.</summary>
    public class MailMergeTests
    {
        private static byte[] Docx()
        {
            using (var output = new MemoryStream())
            {
                using (WordprocessingDocument word = WordprocessingDocument.Create(output, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    word.AddMainDocumentPart().Document = new Document(new Body(
                        new Paragraph(new Run(new Text("Jméno: ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                            new SimpleField(new Run(new Text("«Jmeno»"))) { Instruction = " MERGEFIELD Jmeno " }),
                        new Paragraph(new Run(new Text("Příjmení: { MERGE")), new Run(new Text("FIELD Prijmeni }")))));
                }
                // The bytes are read after the WordprocessingDocument is disposed, since disposing
                // is what writes the package into the stream.
                return output.ToArray();
            }
        }

        [Fact]
        public void NahradSlucovaciPole_FillsFieldsAndLeftoverMarkersFromTheFirstRecord()
        {
            var record = new DynamicDataObject();
            record.Set("Jmeno", "Jan");
            record.Set("Prijmeni", "Novák");

            var merged = new DocxFormatProvider().Import(Docx()).NahradSlucovaciPole(new List<DynamicDataObject> { record });

            // The test expects both paragraphs joined with nothing between them, and "Jméno: "
            // keeps its trailing space because of Space = Preserve.
            Assert.Equal("Jméno: JanPříjmení: Novák", merged.ToText());
        }
    }
}
