// Stand-in for Syncfusion.XPS.XPSToPdfConverter: converting XPS pages needs an XPS renderer, which is not
// rebuilt here; Convert refuses (NotSupportedException), and callers report that the file cannot be converted.
using System;
using System.IO;
using Syncfusion.Pdf;

namespace Syncfusion.XPS
{
    public class XPSToPdfConverter
    {
        public PdfDocument Convert(Stream xps)
        {
            throw new NotSupportedException("XPS documents cannot be converted to PDF here.");
        }
    }
}
