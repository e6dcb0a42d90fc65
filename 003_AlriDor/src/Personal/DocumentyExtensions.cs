/*
 * Extension methods for Telerik's RadFlowDocument. One fills a document's merge fields from a list
 * of data rows, and the other flattens a document to plain text.
 */
using System.Collections.Generic;
using AlriDor.Data;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;

namespace AlriDor.Personal
{
    public static class DocumentyExtensions
    {
        /// <summary>
        /// Nahradí slučovací pole v document fromatu za hodnoty ze zadaného seznamu dat
        /// </summary>
        public static RadFlowDocument NahradSlucovaciPole(this RadFlowDocument inputDoc, List<DynamicDataObject> data)
        {
            // MailMerge returns a new document, and UpdateFields then recalculates the field
            // results in that copy.
            RadFlowDocument documentWithData = inputDoc.MailMerge(data);
            documentWithData.UpdateFields();

            // Only the first row feeds the text replacement, and an empty list skips it, so
            // data[0] is never read.
            if (data.Count > 0)
            {
                var documentEditor = new RadFlowDocumentEditor(documentWithData);

                foreach (var propertyName in data[0].GetColumnNames())
                {
                    // Any literal "{ MERGEFIELD Name }" text left after merging is replaced with
                    // the first row's value, without matching case or whole words.
                    documentEditor.ReplaceText("{ MERGEFIELD " + propertyName + " }",
                        data[0].Get(propertyName).ToString(),
                        false,
                        false);
                }
            }

            return documentWithData;
        }

        public static string ToText(this RadFlowDocument document)
        {
            string wholeText = "";

            // Only Run inlines contribute text. Paragraphs are joined with no separator, so "Ahoj"
            // and "svete" give "Ahojsvete".
            foreach (var par in document.EnumerateChildrenOfType<Paragraph>())
            {
                var sb = new System.Text.StringBuilder();

                foreach (var inline in par.Inlines)
                {
                    if (inline is Run run)
                    {
                        sb.Append(run.Text);
                    }
                }

                wholeText += sb.ToString();
            }

            return wholeText;
        }
    }
}
