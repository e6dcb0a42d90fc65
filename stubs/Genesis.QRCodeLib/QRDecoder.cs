// Stand-in for Genesis.QRCodeLib (no registry here serves it): decodes the QR codes of an image, handing on to
// ZXing.Net; the decoded data of each symbol as UTF-8 bytes, and their text again.
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ZXing;

namespace Genesis.QRCodeLib
{
    public class QRDecoder
    {
        /// <summary>The data of every QR code found in the image; none found gives an empty array.</summary>
        public byte[][] ImageDecoder(Bitmap bitmap)
        {
            BarcodeReader reader = new BarcodeReader();
            reader.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
            reader.Options.TryHarder = true;
            Result[] results = reader.DecodeMultiple(bitmap) ?? new Result[0];
            byte[][] data = new byte[results.Length][];
            for (int i = 0; i < results.Length; i++)
                data[i] = Encoding.UTF8.GetBytes(results[i].Text);
            return data;
        }
    }

    public static class QRCode
    {
        public static string ByteArrayToStr(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
