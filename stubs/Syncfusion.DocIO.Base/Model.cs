// Stand-in for Syncfusion DocIO (NuGet serves it only with a paid licence key): sections, paragraphs, text
// ranges, formats, styles and tables of a Word document, each a view of its Open XML element.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    internal static class Paragraphs
    {
        public static string Text(OpenXmlElement element)
        {
            return string.Concat(element.Descendants<W.Text>().Select(t => t.Text));
        }

        public static W.Run TextRun(W.RunProperties properties, string text)
        {
            var run = new W.Run();
            if (properties != null)
                run.AppendChild(properties.CloneNode(true));
            run.AppendChild(new W.Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
            return run;
        }

        public static void SetText(W.Run run, string text)
        {
            run.RemoveAllChildren<W.Text>();
            run.AppendChild(new W.Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
        }

        /// <summary>Splits the runs of the paragraph so that the characters from <paramref name="start"/> on stand in one run, which it returns.</summary>
        public static W.Run Isolate(W.Paragraph paragraph, int start, int length)
        {
            var inside = new List<W.Run>();
            int offset = 0;
            foreach (W.Run run in paragraph.Descendants<W.Run>().ToList())
            {
                string text = Text(run);
                int from = Math.Max(start, offset), to = Math.Min(start + length, offset + text.Length);
                if (from < to || (length == 0 && start == offset))
                {
                    W.Run middle = run;
                    if (to < offset + text.Length)
                    {
                        var after = (W.Run)run.CloneNode(true);
                        SetText(after, text.Substring(to - offset));
                        run.InsertAfterSelf(after);
                    }
                    if (from > offset)
                    {
                        var before = (W.Run)run.CloneNode(true);
                        SetText(before, text.Substring(0, from - offset));
                        run.InsertBeforeSelf(before);
                    }
                    SetText(middle, text.Substring(from - offset, to - from));
                    inside.Add(middle);
                }
                offset += text.Length;
            }
            if (inside.Count == 0)
                return null;
            SetText(inside[0], string.Concat(inside.Select(Text)));
            inside.Skip(1).ToList().ForEach(r => r.Remove());
            return inside[0];
        }
    }

    /// <summary>A part of the document, with the part that holds it.</summary>
    public abstract class Entity
    {
        internal readonly WordDocument Document;
        internal readonly OpenXmlElement Element;

        internal Entity(WordDocument document, OpenXmlElement element)
        {
            Document = document;
            Element = element;
        }

        public Entity Owner
        {
            get
            {
                for (OpenXmlElement parent = Element.Parent; parent != null; parent = parent.Parent)
                {
                    Entity owner = Document.Wrap(parent);
                    if (owner != null)
                        return owner;
                }
                return null;
            }
        }
    }

    public class WSection : Entity
    {
        /// <summary>
        /// Every WSection here spans the whole body, and its page setup is the body's last section
        /// properties, so a document with several sections is seen as one, unlike DocIO, which has
        /// a WSection for each section.
        /// </summary>
        internal WSection(WordDocument document) : base(document, document.Body)
        {
        }

        public WPageSetup PageSetup
        {
            get { return new WPageSetup(Properties()); }
        }

        private W.SectionProperties Properties()
        {
            return Element.Elements<W.SectionProperties>().LastOrDefault() ?? Element.AppendChild(new W.SectionProperties());
        }

        /// <summary>Adds a paragraph at the end of the body.</summary>
        public IWParagraph AddParagraph()
        {
            var paragraph = new W.Paragraph();
            Element.InsertBefore(paragraph, Element.Elements<W.SectionProperties>().LastOrDefault());
            return new WParagraph(Document, paragraph);
        }
    }

    /// <summary>Page size and margins in points.</summary>
    public class WPageSetup
    {
        private readonly W.SectionProperties section;

        internal WPageSetup(W.SectionProperties section)
        {
            this.section = section;
        }

        /// <summary>
        /// This property is write-only here, whereas DocIO's PageSize can also be read.
        /// </summary>
        public SizeF PageSize
        {
            set
            {
                W.PageSize size = section.GetFirstChild<W.PageSize>() ?? section.AppendChild(new W.PageSize());
                size.Width = (uint)Math.Round(value.Width * 20);
                size.Height = (uint)Math.Round(value.Height * 20);
            }
        }

        public MarginsF Margins
        {
            get { return new MarginsF(section); }
        }
    }

    public class MarginsF
    {
        private readonly W.SectionProperties section;

        internal MarginsF(W.SectionProperties section)
        {
            this.section = section;
        }

        /// <summary>Sets all four margins, in points.</summary>
        public float All
        {
            set
            {
                W.PageMargin margin = section.GetFirstChild<W.PageMargin>() ?? section.AppendChild(new W.PageMargin());
                var twips = (uint)Math.Round(value * 20);
                margin.Top = (int)twips;
                margin.Bottom = (int)twips;
                margin.Left = twips;
                margin.Right = twips;
            }
        }
    }

    public interface IWParagraph
    {
        WParagraphFormat ParagraphFormat { get; }

        IWTextRange AppendText(string text);

        IWField AppendField(string fieldName, FieldType fieldType);
    }

    public interface IWTextRange
    {
        WCharacterFormat CharacterFormat { get; }

        void ApplyCharacterFormat(WCharacterFormat format);
    }

    public interface IWField
    {
    }

    public interface IStyle
    {
    }

    public class WParagraph : Entity, IWParagraph, IWField
    {
        internal WParagraph(WordDocument document, W.Paragraph paragraph) : base(document, paragraph)
        {
        }

        private W.Paragraph Paragraph
        {
            get { return (W.Paragraph)Element; }
        }

        public string Text
        {
            get { return Paragraphs.Text(Element); }
        }

        public WParagraphFormat ParagraphFormat
        {
            get { return new WParagraphFormat(Paragraph.ParagraphProperties ?? Paragraph.PrependChild(new W.ParagraphProperties())); }
        }

        /// <summary>The runs and fields of the paragraph.</summary>
        public EntityCollection ChildEntities
        {
            get { return new EntityCollection(Paragraph); }
        }

        public IWTextRange AppendText(string text)
        {
            return new WTextRange(Document, Paragraph.AppendChild(Paragraphs.TextRun(null, text)));
        }

        /// <summary>Adds a MERGEFIELD of that name, showing «name» until it is merged.</summary>
        public IWField AppendField(string fieldName, FieldType fieldType)
        {
            // The fieldType argument is ignored, so every call makes a MERGEFIELD, and the
            // paragraph itself is returned, whereas DocIO builds the field kind that fieldType
            // names and returns that field.
            Paragraph.AppendChild(new W.SimpleField(Paragraphs.TextRun(null, "«" + fieldName + "»")) { Instruction = " MERGEFIELD " + fieldName + " " });
            return this;
        }
    }

    public class EntityCollection
    {
        private readonly W.Paragraph paragraph;

        internal EntityCollection(W.Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        /// <summary>Removes everything but the paragraph's own properties.</summary>
        public void Clear()
        {
            paragraph.ChildElements.Where(e => !(e is W.ParagraphProperties)).ToList().ForEach(e => e.Remove());
        }
    }

    public class WTextRange : Entity, IWTextRange
    {
        internal WTextRange(WordDocument document, W.Run run) : base(document, run)
        {
        }

        private W.Run Run
        {
            get { return (W.Run)Element; }
        }

        public string Text
        {
            get { return Paragraphs.Text(Run); }
            set { Paragraphs.SetText(Run, value); }
        }

        public WParagraph OwnerParagraph
        {
            get { return new WParagraph(Document, Run.Ancestors<W.Paragraph>().First()); }
        }

        public WCharacterFormat CharacterFormat
        {
            get { return new WCharacterFormat(Run.RunProperties ?? Run.PrependChild(new W.RunProperties())); }
        }

        public void ApplyCharacterFormat(WCharacterFormat format)
        {
            if (format == null)
                return;
            Run.RunProperties?.Remove();
            Run.PrependChild((W.RunProperties)format.Properties.CloneNode(true));
        }
    }

    public class WCharacterFormat
    {
        internal readonly OpenXmlCompositeElement Properties;

        internal WCharacterFormat(OpenXmlCompositeElement properties)
        {
            Properties = properties;
        }

        private T Get<T>() where T : OpenXmlElement, new()
        {
            return Properties.GetFirstChild<T>() ?? Properties.AppendChild(new T());
        }

        public bool Bold
        {
            set { Get<W.Bold>().Val = value; }
        }

        public Font Font
        {
            set
            {
                W.RunFonts fonts = Get<W.RunFonts>();
                fonts.Ascii = fonts.HighAnsi = fonts.ComplexScript = value.Name;
                Get<W.FontSize>().Val = ((int)Math.Round(value.SizeInPoints * 2)).ToString(CultureInfo.InvariantCulture);
            }
        }

        public short LocaleIdASCII
        {
            set { Get<W.Languages>().Val = new CultureInfo(value).Name; }
        }
    }

    public class WParagraphFormat
    {
        private readonly OpenXmlCompositeElement properties;

        internal WParagraphFormat(OpenXmlCompositeElement properties)
        {
            this.properties = properties;
        }

        public HorizontalAlignment HorizontalAlignment
        {
            set
            {
                // Any value other than Center, Right or Justify is written as left alignment, so
                // Distribute and DocIO's other justification kinds are lost in this stub.
                properties.RemoveAllChildren<W.Justification>();
                properties.AppendChild(new W.Justification
                {
                    Val = value == HorizontalAlignment.Center ? W.JustificationValues.Center
                        : value == HorizontalAlignment.Right ? W.JustificationValues.Right
                        : value == HorizontalAlignment.Justify ? W.JustificationValues.Both : W.JustificationValues.Left,
                });
            }
        }

        /// <summary>The space after the paragraph, in points.</summary>
        public float AfterSpacing
        {
            set
            {
                W.SpacingBetweenLines spacing = properties.GetFirstChild<W.SpacingBetweenLines>() ?? properties.AppendChild(new W.SpacingBetweenLines());
                spacing.After = ((int)Math.Round(value * 20)).ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    public class Styles
    {
        private readonly WordDocument document;

        internal Styles(WordDocument document)
        {
            this.document = document;
        }

        internal W.Style Normal()
        {
            var part = document.Word.MainDocumentPart.StyleDefinitionsPart ?? document.Word.MainDocumentPart.AddNewPart<DocumentFormat.OpenXml.Packaging.StyleDefinitionsPart>();
            if (part.Styles == null)
                part.Styles = new W.Styles();
            W.Style normal = part.Styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId?.Value == "Normal");
            if (normal == null)
                normal = part.Styles.AppendChild(new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle())
                { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true });
            return normal;
        }

        /// <summary>The paragraph style of that name; only Normal is known to a document that has no such style yet.</summary>
        public IStyle FindByName(string name)
        {
            if (name == "Normal")
                return new WParagraphStyle(Normal());
            var part = document.Word.MainDocumentPart.StyleDefinitionsPart;
            W.Style style = part?.Styles?.Elements<W.Style>().FirstOrDefault(s => s.StyleName?.Val?.Value == name);
            return style == null ? null : new WParagraphStyle(style);
        }
    }

    public class WParagraphStyle : IStyle
    {
        private readonly W.Style style;

        internal WParagraphStyle(W.Style style)
        {
            this.style = style;
        }

        public WCharacterFormat CharacterFormat
        {
            get { return new WCharacterFormat(style.StyleRunProperties ?? style.AppendChild(new W.StyleRunProperties())); }
        }

        public WParagraphFormat ParagraphFormat
        {
            get { return new WParagraphFormat(style.StyleParagraphProperties ?? style.AppendChild(new W.StyleParagraphProperties())); }
        }
    }

    public class WTable : Entity
    {
        internal WTable(WordDocument document, W.Table table) : base(document, table)
        {
        }

        /// <summary>
        /// Each read builds a new list from the rows present at that moment, so rows added
        /// afterwards do not appear in it, unlike DocIO's row collection, which stays live.
        /// </summary>
        public IReadOnlyList<WTableRow> Rows
        {
            get { return Element.Elements<W.TableRow>().Select(r => new WTableRow(Document, r)).ToList(); }
        }

        /// <summary>Adds a row at the end, with the last row's properties when <paramref name="isCopyFormat"/>, and its cells when <paramref name="autoPopulateCells"/>.</summary>
        public WTableRow AddRow(bool isCopyFormat, bool autoPopulateCells)
        {
            W.TableRow last = Element.Elements<W.TableRow>().LastOrDefault();
            var row = new W.TableRow();
            if (isCopyFormat && last?.TableRowProperties != null)
                row.AppendChild(last.TableRowProperties.CloneNode(true));
            if (autoPopulateCells && last != null)
                foreach (W.TableCell cell in last.Elements<W.TableCell>())
                    row.AppendChild(new W.TableCell((cell.TableCellProperties?.CloneNode(true)) ?? new W.TableCellProperties(), new W.Paragraph()));
            Element.AppendChild(row);
            return new WTableRow(Document, row);
        }
    }

    public class WTableRow : Entity
    {
        internal WTableRow(WordDocument document, W.TableRow row) : base(document, row)
        {
        }

        public CellCollection Cells
        {
            get { return new CellCollection(Document, (W.TableRow)Element); }
        }

        public int GetRowIndex()
        {
            return Element.Parent.Elements<W.TableRow>().ToList().IndexOf((W.TableRow)Element);
        }
    }

    public class CellCollection
    {
        private readonly WordDocument document;
        private readonly W.TableRow row;

        internal CellCollection(WordDocument document, W.TableRow row)
        {
            this.document = document;
            this.row = row;
        }

        public int Count
        {
            get { return row.Elements<W.TableCell>().Count(); }
        }

        public WTableCell this[int index]
        {
            get { return new WTableCell(document, row.Elements<W.TableCell>().ElementAt(index)); }
        }

        public void Add(WTableCell cell)
        {
            row.AppendChild(cell.Element.Parent == null ? cell.Element : cell.Element.CloneNode(true));
        }
    }

    public class WTableCell : Entity
    {
        internal WTableCell(WordDocument document, W.TableCell cell) : base(document, cell)
        {
        }

        public WTableRow OwnerRow
        {
            get { return new WTableRow(Document, (W.TableRow)Element.Parent); }
        }

        public IReadOnlyList<WParagraph> Paragraphs
        {
            get { return Element.Elements<W.Paragraph>().Select(p => new WParagraph(Document, p)).ToList(); }
        }

        public WParagraph LastParagraph
        {
            get { return Paragraphs.LastOrDefault(); }
        }

        public IWParagraph AddParagraph()
        {
            return new WParagraph(Document, Element.AppendChild(new W.Paragraph()));
        }

        public int GetCellIndex()
        {
            return Element.Parent.Elements<W.TableCell>().ToList().IndexOf((W.TableCell)Element);
        }

        /// <summary>A copy of the cell that belongs to no row yet.</summary>
        public Entity Clone()
        {
            return new WTableCell(Document, (W.TableCell)Element.CloneNode(true));
        }
    }
}
