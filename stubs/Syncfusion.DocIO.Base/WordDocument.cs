// Stand-in for Syncfusion DocIO (NuGet serves it only with a paid licence key): a Word document read from and
// written to .docx (and written as text or plain HTML), its styles, paragraphs and tables, mail merge, find and
// replace, handing on to the Open XML SDK. Binary .doc and RTF are not read or written: NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.DocIO.DLS;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Undefined,
        Automatic,
        Doc,
        Dot,
        Docx,
        Dotx,
        Docm,
        Dotm,
        Word2007,
        Word2010,
        Word2013,
        Rtf,
        Txt,
        Html,
    }
}

namespace Syncfusion.DocIO.DLS
{
    public enum FieldType
    {
        FieldMergeField,
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify,
    }

    public class SaveOptions
    {
        /// <summary>
        /// Read nowhere in this stub: Save writes HTML that carries no images at all. DocIO embeds
        /// images as Base64 data when this is set.
        /// </summary>
        public bool HTMLExportImageAsBase64 { get; set; }
    }

    public class WordDocument : IDisposable
    {
        private MemoryStream package = new MemoryStream();
        internal WordprocessingDocument Word;

        /// <summary>A new empty document.</summary>
        public WordDocument()
        {
            Word = WordprocessingDocument.Create(package, WordprocessingDocumentType.Document);
            Word.AddMainDocumentPart().Document = new W.Document(new W.Body());
        }

        /// <summary>Reads a .docx (any of its variants); Automatic and Undefined tell .docx from the others by its content.</summary>
        public WordDocument(Stream stream, FormatType type)
        {
            stream.CopyTo(package);
            byte[] start = package.ToArray().Take(2).ToArray();
            bool zip = start.Length == 2 && start[0] == 'P' && start[1] == 'K';
            if (type == FormatType.Txt)
            {
                string text = Encoding.UTF8.GetString(package.ToArray());
                package = new MemoryStream();
                Word = WordprocessingDocument.Create(package, WordprocessingDocumentType.Document);
                Word.AddMainDocumentPart().Document = new W.Document(new W.Body(
                    Regex.Split(text, "\r\n|\n").Select(line => new W.Paragraph(Paragraphs.TextRun(null, line)))));
                return;
            }
            if (!zip || !IsOpenXml(type))
                throw new NotSupportedException("The DocIO stand-in reads .docx and text only, not " + type);
            package.Position = 0;
            Word = WordprocessingDocument.Open(package, true);
        }

        private static bool IsOpenXml(FormatType type)
        {
            return type == FormatType.Undefined || type == FormatType.Automatic || type == FormatType.Docx || type == FormatType.Dotx
                || type == FormatType.Docm || type == FormatType.Dotm || type == FormatType.Word2007 || type == FormatType.Word2010
                || type == FormatType.Word2013;
        }

        internal W.Body Body
        {
            get { return Word.MainDocumentPart.Document.Body; }
        }

        public SaveOptions SaveOptions { get; } = new SaveOptions();

        public MailMerge MailMerge
        {
            get { return new MailMerge(this); }
        }

        public Styles Styles
        {
            get { return new Styles(this); }
        }

        /// <summary>The whole body as the one section; null while the body is empty.</summary>
        public WSection LastSection
        {
            // Unlike DocIO, which gives the last of the body's sections (one per section break),
            // this stub wraps the whole body, whatever section breaks it holds.
            get { return Body.HasChildren ? new WSection(this) : null; }
        }

        public IWParagraph LastParagraph
        {
            get
            {
                W.Paragraph last = Body.Elements<W.Paragraph>().LastOrDefault();
                return last == null ? null : new WParagraph(this, last);
            }
        }

        /// <summary>Makes sure the document has a section and a paragraph, and a Normal style.</summary>
        public void EnsureMinimal()
        {
            if (!Body.Elements<W.Paragraph>().Any())
                Body.InsertBefore(new W.Paragraph(), Body.GetFirstChild<W.SectionProperties>());
            if (Body.GetFirstChild<W.SectionProperties>() == null)
                Body.AppendChild(new W.SectionProperties());
            Styles.Normal();
        }

        public void Save(Stream stream, FormatType type)
        {
            byte[] data;
            if (type == FormatType.Txt)
                data = Encoding.UTF8.GetBytes(GetText());
            else if (type == FormatType.Html)
                data = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>"
                    + string.Concat(Body.Descendants<W.Paragraph>().Select(p => "<p>" + WebUtility.HtmlEncode(Paragraphs.Text(p)) + "</p>"))
                    + "</body></html>");
            else if (IsOpenXml(type))
                using (var copy = new MemoryStream())
                {
                    Word.Clone(copy).Dispose();
                    data = copy.ToArray();
                }
            else
                throw new NotSupportedException("The DocIO stand-in writes .docx, text and HTML only, not " + type);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>The text of every paragraph, each ended by a line break.</summary>
        public string GetText()
        {
            return string.Concat(Body.Descendants<W.Paragraph>().Select(p => Paragraphs.Text(p) + "\r\n"));
        }

        /// <summary>Replaces every match in each paragraph; returns how many were replaced.</summary>
        public int Replace(Regex pattern, string replace)
        {
            int count = 0;
            foreach (W.Paragraph paragraph in Body.Descendants<W.Paragraph>().ToList())
            {
                Match match;
                while ((match = pattern.Match(Paragraphs.Text(paragraph))).Success)
                {
                    W.Run run = Paragraphs.Isolate(paragraph, match.Index, match.Length);
                    Paragraphs.SetText(run, replace);
                    count++;
                    // Stopping once the replacement itself matches keeps the loop from running
                    // forever. It also leaves later matches in that paragraph unreplaced, unlike
                    // DocIO, which replaces every match. Example: pattern a and replacement aa on
                    // the text aaa give aaaa, and the count is 1.
                    if (match.Length == 0 || pattern.IsMatch(replace ?? string.Empty))
                        break;
                }
            }
            return count;
        }

        /// <summary>The first match, as one run of its own; null when nothing matches.</summary>
        public TextSelection Find(Regex pattern)
        {
            foreach (W.Paragraph paragraph in Body.Descendants<W.Paragraph>())
            {
                Match match = pattern.Match(Paragraphs.Text(paragraph));
                if (match.Success && match.Length > 0)
                    return new TextSelection(new WTextRange(this, Paragraphs.Isolate(paragraph, match.Index, match.Length)));
            }
            return null;
        }

        public void Close()
        {
            Word?.Dispose();
            Word = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>The wrapper of an element by its kind.</summary>
        internal Entity Wrap(OpenXmlElement element)
        {
            switch (element)
            {
                case W.TableCell cell: return new WTableCell(this, cell);
                case W.TableRow row: return new WTableRow(this, row);
                case W.Table table: return new WTable(this, table);
                case W.Paragraph paragraph: return new WParagraph(this, paragraph);
                case W.Body _: return new WSection(this);
                default: return null;
            }
        }
    }

    public class TextSelection
    {
        private readonly WTextRange range;

        internal TextSelection(WTextRange range)
        {
            this.range = range;
        }

        public WTextRange GetAsOneRange()
        {
            return range;
        }
    }

    public class MailMerge
    {
        private readonly WordDocument document;

        internal MailMerge(WordDocument document)
        {
            this.document = document;
        }

        /// <summary>The names of the document's MERGEFIELD fields (simple and complex), in order, without repeats.</summary>
        public string[] GetMergeFieldNames()
        {
            var names = new List<string>();
            foreach (W.SimpleField field in document.Body.Descendants<W.SimpleField>())
                names.Add(Fields.FieldName(field.Instruction?.Value ?? string.Empty));
            foreach (W.Paragraph paragraph in document.Body.Descendants<W.Paragraph>())
            {
                string instruction = null;
                foreach (W.Run run in paragraph.Descendants<W.Run>())
                {
                    W.FieldChar mark = run.GetFirstChild<W.FieldChar>();
                    if (mark != null && mark.FieldCharType?.Value == W.FieldCharValues.Begin)
                        instruction = string.Empty;
                    else if (mark != null && mark.FieldCharType?.Value == W.FieldCharValues.Separate && instruction != null)
                    {
                        names.Add(Fields.FieldName(instruction));
                        instruction = null;
                    }
                    else if (instruction != null)
                        instruction += string.Concat(run.Elements<W.FieldCode>().Select(c => c.Text));
                }
            }
            return names.Where(n => n != null).Distinct().ToArray();
        }

        /// <summary>One copy of the body per record, its merge fields filled from the record, divided by page breaks.</summary>
        public void Execute(IEnumerable dataSource)
        {
            W.Body body = document.Body;
            W.SectionProperties section = body.Elements<W.SectionProperties>().LastOrDefault();
            List<OpenXmlElement> template = body.ChildElements.Where(e => !(e is W.SectionProperties)).ToList();
            var merged = new List<OpenXmlElement>();
            foreach (object record in dataSource)
            {
                if (merged.Count > 0)
                    merged.Add(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                foreach (OpenXmlElement element in template)
                {
                    OpenXmlElement copy = element.CloneNode(true);
                    Fields.Replace(copy, name => Fields.Value(record, name));
                    merged.Add(copy);
                }
            }
            if (merged.Count == 0)
                return;
            body.RemoveAllChildren();
            merged.ForEach(e => body.AppendChild(e));
            if (section != null)
                body.AppendChild(section);
        }

        /// <summary>Fills each merge field named in <paramref name="fieldNames"/> with the value at the same position.</summary>
        public void Execute(string[] fieldNames, string[] fieldValues)
        {
            Fields.Replace(document.Body, name =>
            {
                int i = Array.FindIndex(fieldNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                return i >= 0 && i < fieldValues.Length ? fieldValues[i] : null;
            });
        }
    }

    internal static class Fields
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

        /// <summary>The value named <paramref name="name"/>: a dictionary entry, a dynamic member or a property; null when there is none.</summary>
        public static string Value(object record, string name)
        {
            object value = null;
            if (record is IDictionary<string, object> dictionary)
                dictionary.TryGetValue(name, out value);
            else if (record is DynamicObject dynamic)
                dynamic.TryGetMember(new NameBinder(name), out value);
            else
                value = record?.GetType().GetProperty(name)?.GetValue(record, null);
            return value?.ToString();
        }

        internal static string FieldName(string instruction)
        {
            string[] parts = instruction.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 && parts[0].Equals("MERGEFIELD", StringComparison.OrdinalIgnoreCase) ? parts[1].Trim('"') : null;
        }

        /// <summary>Puts each value in place of its MERGEFIELD below <paramref name="root"/>; a field without a value stays.</summary>
        public static void Replace(OpenXmlElement root, Func<string, string> value)
        {
            foreach (W.SimpleField field in root.Descendants<W.SimpleField>().ToList())
            {
                string name = FieldName(field.Instruction?.Value ?? string.Empty);
                string text = name == null ? null : value(name);
                // A field with no value keeps its field code and result here. DocIO, with its
                // ClearFields setting at its default of true, removes merge fields that get no
                // data.
                if (text != null)
                    field.InsertBeforeSelf(Paragraphs.TextRun(field.Descendants<W.RunProperties>().FirstOrDefault(), text)).Parent.RemoveChild(field);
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
                    string text = name == null ? null : value(name);
                    if (text != null)
                    {
                        W.Run shown = fieldRuns.FirstOrDefault(r => r.Elements<W.Text>().Any()) ?? fieldRuns[0];
                        fieldRuns[0].InsertBeforeSelf(Paragraphs.TextRun(shown.RunProperties, text));
                        fieldRuns.ForEach(r => r.Remove());
                    }
                    fieldRuns = null;
                }
            }
        }
    }
}
