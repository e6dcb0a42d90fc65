// Stand-in for Telerik.Windows.Documents.Flow (commercial, served by no registry here): a Word document read from
// .docx, its paragraphs and runs, mail merge, text replacement, handing on to the Open XML SDK.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.Windows.Documents.Flow.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telerik.Windows.Documents.Flow.Model
{
    public class RadFlowDocument
    {
        private readonly MemoryStream package = new MemoryStream();
        internal readonly WordprocessingDocument Word;

        /// <summary>Opens a copy of the .docx bytes for editing.</summary>
        internal RadFlowDocument(byte[] docx)
        {
            package.Write(docx, 0, docx.Length);
            package.Position = 0;
            Word = WordprocessingDocument.Open(package, true);
        }

        internal W.Body Body
        {
            get { return Word.MainDocumentPart.Document.Body; }
        }

        internal byte[] ToDocx()
        {
            using (var output = new MemoryStream())
            {
                Word.Clone(output).Dispose();
                return output.ToArray();
            }
        }

        /// <summary>
        /// Only paragraphs and runs can be listed here, and any other type throws
        /// NotSupportedException, whereas Telerik's method enumerates descendants of any element
        /// type; each call also wraps the Open XML elements in new Paragraph or Run objects.
        /// </summary>
        public IEnumerable<T> EnumerateChildrenOfType<T>() where T : DocumentElementBase
        {
            if (typeof(T) == typeof(Paragraph))
                return Body.Descendants<W.Paragraph>().Select(p => new Paragraph(p)).Cast<T>().ToList();
            if (typeof(T) == typeof(Run))
                return Body.Descendants<W.Run>().Select(r => new Run(r)).Cast<T>().ToList();
            throw new NotSupportedException("The stand-in lists paragraphs and runs only");
        }

        /// <summary>
        /// A new document with the body repeated once per record, each MERGEFIELD replaced by that record's value,
        /// the records divided by page breaks.
        /// </summary>
        public RadFlowDocument MailMerge(IEnumerable collection)
        {
            var result = new RadFlowDocument(ToDocx());
            W.Body body = result.Body;
            W.SectionProperties section = body.Elements<W.SectionProperties>().LastOrDefault();
            List<OpenXmlElement> template = body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e.CloneNode(true)).ToList();
            body.RemoveAllChildren();
            bool first = true;
            foreach (object record in collection)
            {
                if (!first)
                    body.AppendChild(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                first = false;
                foreach (OpenXmlElement element in template)
                {
                    OpenXmlElement copy = element.CloneNode(true);
                    MergeFields.Replace(copy, name => MergeFields.Value(record, name));
                    body.AppendChild(copy);
                }
            }
            if (section != null)
                body.AppendChild(section.CloneNode(true));
            return result;
        }

        /// <summary>Marks the fields to be recalculated when the document is next opened.</summary>
        public void UpdateFields()
        {
            // No field result is computed here: the stub only sets the flag that asks Word to
            // recalculate fields when the file is opened, so the stored field results stay as they
            // were, while Telerik's UpdateFields recalculates them in the document model.
            DocumentSettingsPart settings = Word.MainDocumentPart.DocumentSettingsPart
                ?? Word.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
            if (settings.Settings == null)
                settings.Settings = new W.Settings();
            settings.Settings.RemoveAllChildren<W.UpdateFieldsOnOpen>();
            settings.Settings.PrependChild(new W.UpdateFieldsOnOpen { Val = true });
        }
    }

    public abstract class DocumentElementBase
    {
    }

    public abstract class InlineBase : DocumentElementBase
    {
    }

    public class Paragraph : DocumentElementBase
    {
        private readonly W.Paragraph paragraph;

        internal Paragraph(W.Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        /// <summary>The text runs of the paragraph, in order.</summary>
        public IEnumerable<InlineBase> Inlines
        {
            // Telerik's inline collection holds every kind of inline, such as fields and images,
            // and can be edited; this gives a fresh list of the paragraph's runs only, including
            // runs nested inside fields or hyperlinks, and adding to that list changes nothing in
            // the document.
            get { return paragraph.Descendants<W.Run>().Select(r => (InlineBase)new Run(r)).ToList(); }
        }
    }

    public class Run : InlineBase
    {
        private readonly W.Run run;

        internal Run(W.Run run)
        {
            this.run = run;
        }

        public string Text
        {
            get { return string.Concat(run.Elements<W.Text>().Select(t => t.Text)); }
        }
    }

    internal static class MergeFields
    {
        private sealed class NameBinder : GetMemberBinder
        {
            public NameBinder(string name) : base(name, true)
            {
            }

            public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject errorSuggestion)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>The value named <paramref name="name"/> of a record: a dictionary entry, a dynamic member or a property.</summary>
        public static string Value(object record, string name)
        {
            object value = null;
            if (record is IDictionary<string, object> dictionary)
                dictionary.TryGetValue(name, out value);
            else if (record is DynamicObject dynamic)
                dynamic.TryGetMember(new NameBinder(name), out value);
            else
                value = record?.GetType().GetProperty(name)?.GetValue(record, null);
            return value?.ToString() ?? string.Empty;
        }

        private static string FieldName(string instruction)
        {
            string[] parts = instruction.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 && parts[0].Equals("MERGEFIELD", StringComparison.OrdinalIgnoreCase) ? parts[1].Trim('"') : null;
        }

        private static W.Run TextRun(W.RunProperties properties, string text)
        {
            var run = new W.Run();
            if (properties != null)
                run.AppendChild(properties.CloneNode(true));
            run.AppendChild(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve });
            return run;
        }

        /// <summary>Puts the value in place of every MERGEFIELD below <paramref name="root"/>, simple or complex.</summary>
        public static void Replace(OpenXmlElement root, Func<string, string> value)
        {
            foreach (W.SimpleField field in root.Descendants<W.SimpleField>().ToList())
            {
                string name = FieldName(field.Instruction?.Value ?? string.Empty);
                if (name != null)
                    field.InsertBeforeSelf(TextRun(field.Descendants<W.RunProperties>().FirstOrDefault(), value(name))).Parent.RemoveChild(field);
            }

            foreach (W.Paragraph paragraph in root.Descendants<W.Paragraph>().Concat(root is W.Paragraph self ? new[] { self } : new W.Paragraph[0]).ToList())
            {
                List<W.Run> fieldRuns = null;
                string instruction = string.Empty;
                foreach (W.Run run in paragraph.Descendants<W.Run>().ToList())
                {
                    W.FieldChar mark = run.GetFirstChild<W.FieldChar>();
                    if (mark != null && mark.FieldCharType?.Value == W.FieldCharValues.Begin)
                    {
                        fieldRuns = new List<W.Run>();
                        instruction = string.Empty;
                    }
                    if (fieldRuns == null)
                        continue;
                    fieldRuns.Add(run);
                    instruction += string.Concat(run.Elements<W.FieldCode>().Select(c => c.Text));
                    if (mark == null || mark.FieldCharType?.Value != W.FieldCharValues.End)
                        continue;
                    string name = FieldName(instruction);
                    if (name != null)
                    {
                        W.Run shown = fieldRuns.FirstOrDefault(r => r.Elements<W.Text>().Any()) ?? fieldRuns[0];
                        fieldRuns[0].InsertBeforeSelf(TextRun(shown.RunProperties, value(name)));
                        fieldRuns.ForEach(r => r.Remove());
                    }
                    fieldRuns = null;
                }
            }
        }
    }
}

namespace Telerik.Windows.Documents.Flow.Model.Editing
{
    public class RadFlowDocumentEditor
    {
        private readonly RadFlowDocument document;

        public RadFlowDocumentEditor(RadFlowDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Replaces every occurrence of <paramref name="searchText"/>; an occurrence split over several runs is joined
        /// into the first run of its paragraph.
        /// </summary>
        public void ReplaceText(string searchText, string replaceText, bool matchCase, bool matchWholeWord)
        {
            string pattern = Regex.Escape(searchText);
            if (matchWholeWord)
                pattern = @"\b" + pattern + @"\b";
            var regex = new Regex(pattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            string replacement = (replaceText ?? string.Empty).Replace("$", "$$");
            foreach (W.Paragraph paragraph in document.Body.Descendants<W.Paragraph>())
            {
                List<W.Text> texts = paragraph.Descendants<W.Text>().ToList();
                foreach (W.Text text in texts)
                    text.Text = regex.Replace(text.Text, replacement);
                if (texts.Count < 2 || !regex.IsMatch(string.Concat(texts.Select(t => t.Text))))
                    continue;
                texts[0].Text = regex.Replace(string.Concat(texts.Select(t => t.Text)), replacement);
                texts[0].Space = SpaceProcessingModeValues.Preserve;
                texts.Skip(1).ToList().ForEach(t => t.Text = string.Empty);
            }
        }
    }
}

namespace Telerik.Windows.Documents.Flow.FormatProviders.Docx
{
    public class DocxFormatProvider
    {
        public RadFlowDocument Import(byte[] input)
        {
            return new RadFlowDocument(input);
        }
    }
}
