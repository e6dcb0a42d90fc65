// Stand-in for Telerik.WinForms.Documents (commercial, served by no registry here): the rich text document that
// the application server keeps its templates in (sections, paragraphs, spans of text), stored as XAML and shown
// as HTML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Telerik.WinForms.Documents.Model;

namespace Telerik.WinForms.Documents.Model
{
    public class RadDocument
    {
        public List<Section> Sections { get; } = new List<Section>();
    }

    public abstract class Block
    {
    }

    public abstract class Inline
    {
    }

    public class Section
    {
        public List<Block> Blocks { get; } = new List<Block>();
    }

    public class Paragraph : Block
    {
        public List<Inline> Inlines { get; } = new List<Inline>();
    }

    public class Span : Inline
    {
        public Span()
        {
        }

        public Span(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}

namespace Telerik.WinForms.Documents.FormatProviders.Xaml
{
    /// <summary>Writes and reads the document as XAML: RadDocument, Section, Paragraph and Span elements, the text in Span's Text attribute.</summary>
    public class XamlFormatProvider
    {
        private static readonly XNamespace Model = "clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents";

        public void Export(RadDocument document, Stream output)
        {
            var root = new XElement(Model + "RadDocument", new XAttribute(XNamespace.Xmlns + "t", Model),
                document.Sections.Select(section => new XElement(Model + "Section",
                    section.Blocks.OfType<Paragraph>().Select(paragraph => new XElement(Model + "Paragraph",
                        paragraph.Inlines.OfType<Span>().Select(span => new XElement(Model + "Span", new XAttribute("Text", span.Text ?? string.Empty))))))));
            var bytes = new UTF8Encoding(false).GetBytes(root.ToString(SaveOptions.DisableFormatting));
            output.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads the sections, paragraphs and spans of a XAML document by their element names; other elements are skipped.</summary>
        public RadDocument Import(string input)
        {
            var document = new RadDocument();
            foreach (XElement sectionElement in XElement.Parse(input).Elements().Where(e => e.Name.LocalName == "Section"))
            {
                var section = new Section();
                document.Sections.Add(section);
                foreach (XElement paragraphElement in sectionElement.Elements().Where(e => e.Name.LocalName == "Paragraph"))
                {
                    var paragraph = new Paragraph();
                    section.Blocks.Add(paragraph);
                    foreach (XElement spanElement in paragraphElement.Elements().Where(e => e.Name.LocalName == "Span"))
                        paragraph.Inlines.Add(new Span((string)spanElement.Attribute("Text") ?? spanElement.Value));
                }
            }
            return document;
        }
    }
}

namespace Telerik.WinForms.Documents.FormatProviders.Html
{
    public enum DocumentExportLevel
    {
        Document,
        Fragment,
    }

    public enum StylesExportMode
    {
        Classes,
        Inline,
    }

    public class HtmlExportSettings
    {
        public DocumentExportLevel DocumentExportLevel { get; set; }

        public StylesExportMode StylesExportMode { get; set; }
    }

    public class HtmlFormatProvider
    {
        public HtmlExportSettings ExportSettings { get; set; } = new HtmlExportSettings();

        /// <summary>The style block of the paragraphs, then each paragraph as a p element with its text encoded; a whole
        /// html page unless a fragment is asked for. The template engine (004) opens its row loop right after the style block.</summary>
        public string Export(RadDocument document)
        {
            var html = new StringBuilder("<style type=\"text/css\">p { margin-top: 0px; margin-bottom: 0px; }</style>");
            foreach (Section section in document.Sections)
                foreach (Paragraph paragraph in section.Blocks.OfType<Paragraph>())
                    html.Append("<p>").Append(string.Concat(paragraph.Inlines.OfType<Span>().Select(s => WebUtility.HtmlEncode(s.Text)))).Append("</p>");
            if (ExportSettings.DocumentExportLevel == DocumentExportLevel.Fragment)
                return html.ToString();
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>" + html + "</body></html>";
        }
    }
}
