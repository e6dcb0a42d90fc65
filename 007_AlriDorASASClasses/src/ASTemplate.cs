using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;

using Telerik.WinForms.Documents.FormatProviders.Xaml;
using Telerik.WinForms.Documents.Model;


namespace AlriDor.AS.ASClasses
{
public class ASTemplate
    {
    /// <summary>
    /// metoda vrací jestli je šablonovací systém nového typu
    /// </summary>
    /// <param name="aXmlData"></param>
    /// <returns></returns>
    public static bool IsNewVersionTemplate(string aXmlData)
        {
        // Any deserialization failure, including null or empty input, counts as an old-format
        // template.
        bool retVar = true;
        try
            { DeserializeFromXml<KSAS_Template>(aXmlData);
            }
        catch { retVar = false; }

        return retVar;
        }

    /// <summary>
    /// udělá serialization ASTemplate objektu do XElement
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="value"></param>
    /// <returns></returns>
    public static XElement SerializeToXml<T>(T value)
        {
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        // The empty prefix mapping stops the serializer from writing the default xsi and xsd
        // namespace attributes.
        ns.Add("", "");
        
        string xResult = string.Empty;

        XmlSerializer xSer = new XmlSerializer(typeof(T));
        StringWriter sw = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(sw))
            {
            xSer.Serialize(writer, value, ns);
			// Read inside the using block; the writer may still hold buffered output here, so the
			// text may be incomplete.
			xResult = sw.ToString ();
            }

        return XElement.Parse(xResult);
        }



    
    /// <summary>
    /// udělá deserialization ASTemplate objektu z xml textu
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static T DeserializeFromXml<T>(string xml)
        {
        XmlSerializer ser = new XmlSerializer(typeof(T));
        using (var sr = new StringReader(xml))
            {
            return (T)ser.Deserialize(sr);
            }
        }


    /// <summary>
    /// Vstup je jednoduchý Text - metoda převede text do radDokumentu
    /// </summary>
    /// <param name="aText"></param>
    /// <returns></returns>
    public static RadDocument SimpleTextToRadDocument(string aText)
        {
        //https://docs.telerik.com/devtools/winforms/rich-text-editor/getting-started
        //https://docs.telerik.com/devtools/winforms/rich-text-editor/rich-text-editor-content
        //https://docs.telerik.com/devtools/winforms/rich-text-editor/embedding-external-html-content

        RadDocument retVar = new RadDocument();

        // Null or empty text gives an empty document with no section.
        if (!String.IsNullOrEmpty (aText))
            {
            //Add a section to the document
            Section section = new Section();
            retVar.Sections.Add(section);

            //Add a paragraph to the section
            Paragraph paragraph = new Paragraph();
            section.Blocks.Add(paragraph);

            //Add a span inline to the paragraph
            Span span = new Span(aText);
            paragraph.Inlines.Add(span);
            }
        return retVar;
        }


    /// <summary>
    /// Exportuje RadDocument do string ve formátu Xaml
    /// </summary>
    /// <param name="aRadDocument"></param>
    /// <returns></returns>
    public static string ExportDocument(RadDocument aRadDocument)
        {
        string retVar = null;

        using (var ms = new System.IO.MemoryStream())
            {
            var xpro = new XamlFormatProvider();
            xpro.Export(aRadDocument, ms);
            // The stream is decoded as UTF-8 to match the encoding the XAML exporter writes.
            retVar = System.Text.Encoding.UTF8.GetString(ms.ToArray()); ;
            }
        return retVar;
        }


    /// <summary>
    /// Barvy hodnotu inputu
    /// </summary>
    /// <param name="aText"></param>
    /// <param name="aColor"></param>
    /// <returns></returns>
    public static string TextColor(string aText, string aColor)
        {
		// Neither text nor color is HTML encoded; callers must pass values already safe for
		// markup.
		return "<span style=\"color: " + aColor + ";\">" + aText + "</span>";
        }

    /// <summary>
    /// Pro dany input zajistí aby se tento text vypsal jako jeden kus a nezalomil ho na nove radce. 
    /// Bezne pro zabraneni nove radce pro custom bankovni ucty atd.
    /// </summary>
    /// <param name="aValue"></param>
    /// <returns></returns>
    public static string NoWrapText(object aValue)
    {
        // DBNull is handled too, so database values can be passed in as they are.
        if (aValue == null || aValue== DBNull.Value)
            return string.Empty;

        string s = aValue.ToString();

        if (String.IsNullOrEmpty(s))
            return s;

        //encode na mezery atd...
        s = System.Net.WebUtility.HtmlEncode(s);

        //zajisti nahrazeni mezer za neformatovateleny inputy - u mezer by se pro x dni hromadily
        s = s.Replace(" ", "&nbsp;");

        //zajisti ze se nebude pomlcka nove pletla
        s = s.Replace("-", "&#8209;");

        return "<nobr>" + s + "</nobr>";
    }

    }
}
