// Stand-in for Syncfusion.Pdf.Interactive.PdfField and PdfSignatureField: form fields. A new signature field
// becomes an AcroForm /Sig widget on its page when the document is saved. Bounds are in points from the
// page's top left corner, as in Syncfusion; PDF rectangles are converted on the way.
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Security;

namespace Syncfusion.Pdf.Interactive
{
    public enum PdfBorderStyle { Solid, Dashed, Beveled, Inset, Underline, Dot }

    public abstract class PdfField
    {
        public string Name { get; protected set; }

        public PdfPageBase Page { get; protected set; }

        public virtual bool ReadOnly { get; set; }

        /// <summary>PDF rectangle (lower left origin) of a top-left based rectangle on the page.</summary>
        internal static PdfRectangle ToPdf(PdfPageBase page, System.Drawing.RectangleF r)
        {
            double h = page.Page.Height.Point;
            return new PdfRectangle(new PdfSharp.Drawing.XRect(r.X, h - r.Y - r.Height, r.Width, r.Height));
        }

        internal static System.Drawing.RectangleF FromPdf(PdfPageBase page, PdfRectangle r)
        {
            double h = page?.Page.Height.Point ?? 0;
            return new System.Drawing.RectangleF((float)r.X1, (float)(h - r.Y2), (float)r.Width, (float)r.Height);
        }

        internal static void SetBorder(PdfDictionary widget, PdfColor color, PdfBorderStyle style, float width)
        {
            var mk = widget.Elements.GetDictionary("/MK");
            if (mk == null)
            {
                mk = new PdfDictionary();
                widget.Elements["/MK"] = mk;
            }
            var bc = new PdfArray();
            bc.Elements.Add(new PdfReal(color.R / 255.0));
            bc.Elements.Add(new PdfReal(color.G / 255.0));
            bc.Elements.Add(new PdfReal(color.B / 255.0));
            mk.Elements["/BC"] = bc;
            var bs = new PdfDictionary();
            bs.Elements.SetReal("/W", width);
            // Only Dashed and Dot give a dashed border (/D), with no dash array, while Beveled,
            // Inset and Underline are written as solid (/S); Syncfusion writes the beveled (/B),
            // inset (/I) and underline (/U) styles for them.
            bs.Elements.SetName("/S", style == PdfBorderStyle.Dot || style == PdfBorderStyle.Dashed ? "/D" : "/S");
            widget.Elements["/BS"] = bs;
        }
    }

    public class PdfSignatureField : PdfField
    {
        public PdfSignatureField(PdfPageBase page, string name)
        {
            Page = page;
            Name = name;
        }

        public System.Drawing.RectangleF Bounds { get; set; }
        public PdfColor BorderColor { get; set; } = new PdfColor(System.Drawing.Color.Black);
        public PdfBorderStyle BorderStyle { get; set; }
        public float BorderWidth { get; set; } = 1;
        public PdfSignature Signature { get; set; }

        /// <summary>True once the widget is in the document.</summary>
        internal bool Added { get; private set; }

        internal void AddWidget(PdfSharp.Pdf.PdfDocument document)
        {
            Added = true;
            var widget = new PdfDictionary(document);
            document.Internals.AddObject(widget);
            widget.Elements.SetName("/Type", "/Annot");
            widget.Elements.SetName("/Subtype", "/Widget");
            widget.Elements.SetName("/FT", "/Sig");
            widget.Elements.SetString("/T", Name);
            widget.Elements.SetInteger("/F", 4);
            if (ReadOnly)
                widget.Elements.SetInteger("/Ff", 1);
            widget.Elements["/Rect"] = ToPdf(Page, Bounds);
            widget.Elements["/P"] = Page.Page.Reference;
            SetBorder(widget, BorderColor, BorderStyle, BorderWidth);
            var annots = Page.Page.Elements.GetArray("/Annots");
            if (annots == null)
            {
                annots = new PdfArray(document);
                Page.Page.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(widget.Reference);
            var catalog = document.Internals.Catalog;
            var acroForm = catalog.Elements.GetDictionary("/AcroForm");
            if (acroForm == null)
            {
                acroForm = new PdfDictionary(document);
                document.Internals.AddObject(acroForm);
                catalog.Elements["/AcroForm"] = acroForm.Reference;
            }
            var fields = acroForm.Elements.GetArray("/Fields");
            if (fields == null)
            {
                fields = new PdfArray(document);
                acroForm.Elements["/Fields"] = fields;
            }
            fields.Elements.Add(widget.Reference);
        }
    }
}
