// Stand-in for Syncfusion.DocToPDFConverter.DocToPDFConverter: laying out a Word document into PDF pages is a
// renderer of its own, not rebuilt here; ConvertToPDF refuses (NotSupportedException). The settings are kept.
using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;

namespace Syncfusion.DocToPDFConverter
{
    public class DocToPDFConverterSettings
    {
        public bool ApplyMatteToTransparentImages { get; set; }
        public bool EmbedFonts { get; set; }
        public bool EmbedCompleteFonts { get; set; }
        public bool RecreateNestedMetafile { get; set; }
        public bool OptimizeIdenticalImages { get; set; }
        public bool UpdateDocumentFields { get; set; }
        public PdfConformanceLevel PdfConformanceLevel { get; set; }
        public bool EnableFastRendering { get; set; }
        public bool AutoTag { get; set; }
        public int ImageQuality { get; set; } = 100;
    }

    public class DocToPDFConverter
    {
        public DocToPDFConverterSettings Settings { get; } = new DocToPDFConverterSettings();

        public PdfDocument ConvertToPDF(WordDocument document)
        {
            throw new NotSupportedException("Word documents cannot be laid out into PDF here.");
        }
    }
}
