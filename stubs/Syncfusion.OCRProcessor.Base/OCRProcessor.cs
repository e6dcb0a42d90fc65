// Stand-in for Syncfusion.OCRProcessor (OCRProcessor, its settings and layout result): OCR needs Tesseract
// driven over rendered page images, which this machine does not have; PerformOCR refuses
// (NotSupportedException), and callers treat that as an OCR failure.
using System;
using System.Collections.Generic;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.OCRProcessor
{
    public enum OCREngineMode { Default, LSTMOnly, TesseractOnly }

    public enum TesseractVersion { Version3_02, Version3_05, Version4_0 }

    public class OCRSettings
    {
        public OCREngineMode OCREngineMode { get; set; }
        public TesseractVersion TesseractVersion { get; set; }
        public string Language { get; set; }
    }

    public class OCRProcessor : IDisposable
    {
        public OCRSettings Settings { get; } = new OCRSettings();
        public string TessDataPath { get; set; }
        public string TesseractPath { get; set; }

        /// <summary>
        /// Nothing is recognised: layoutResult is set to null before the throw. The settings, both
        /// paths and the memory flag are read nowhere in this stub.
        /// </summary>
        public string PerformOCR(PdfLoadedDocument document, string tessDataPath, bool isMemoryOptimized, out OCRLayoutResult layoutResult)
        {
            layoutResult = null;
            throw new NotSupportedException("OCR is not available (no OCR engine).");
        }

        public void Dispose()
        {
        }
    }

    public class OCRLayoutResult
    {
        public List<Page> Pages { get; } = new List<Page>();
    }

    public class Page
    {
        public System.Drawing.Rectangle Rectangle { get; set; }
        public List<Line> Lines { get; } = new List<Line>();
    }

    public class Line
    {
        public string Text { get; set; }
        public System.Drawing.Rectangle Rectangle { get; set; }
        public List<Word> Words { get; } = new List<Word>();
    }

    public class Word
    {
        public string Text { get; set; }
        public System.Drawing.Rectangle Rectangle { get; set; }
    }
}
