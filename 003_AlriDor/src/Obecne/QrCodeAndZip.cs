/*
 * Converts text to and from QR code images, optionally running it through Deflate compression and
 * Base64 first. GenerateQRCode renders text with a Telerik RadBarcode into a PNG data URI. If
 * saving that image fails, it encodes the compressed exception text as a second QR code, and if
 * that fails too it returns a fixed embedded image. ReadQRCode decodes the first QR symbol found
 * in an image. The NetBridge pair chains these steps: compress, Base64, encode on the way out, and
 * read, un-Base64, decompress on the way back.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Telerik.Windows.Zip;
using AlriDor.Obecne;
using System.Drawing;
using Telerik.Web.UI;
using AlriDor.Extensions;

namespace AlriDor.Obecne
{
    public class QrCodeAndZip
    {
        /// <summary>
        /// Compress and Decompress are used as a pair by the NetBridge methods, both with
        /// CompressionMethod.Deflate.
        /// </summary>
        public static byte[] Compress(string text)
        {
            return text.Zip(CompressionMethod.Deflate);
        }

        public static string Decompress(byte[] data)
        {
            return data.UnZipToString(CompressionMethod.Deflate);
        }

        /// <summary>
        /// Loads the bytes as an image, casts it to Bitmap (so the decoded image must be a Bitmap)
        /// and returns the text of the first decoded symbol.
        /// </summary>
        public static string ReadQRCode(byte[] fileData)
        {
            using (var fileStream = new MemoryStream(fileData))
            {
                var image = System.Drawing.Image.FromStream(fileStream);

                System.Drawing.Bitmap x = (Bitmap)image;
                var deco = new Genesis.QRCodeLib.QRDecoder();

                var str = Genesis.QRCodeLib.QRCode.ByteArrayToStr(deco.ImageDecoder(x)[0]);

                return str;
            }
        }

        public static string GenerateQRCode(string data)
        {
            byte[] fileData = null;
            string fileDataString = null;
            // The ID only names the control; the content to encode goes in Text.
            var barcode = new RadBarcode() { ID = "ErrorQR", Text = data, Type = BarcodeType.QRCode };

            System.Drawing.Image image = barcode.GetImage();
            try
            {
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    fileData = ms.ToArray();
                    // This prefix names image without a subtype, whereas the last-resort value
                    // below uses image/png.
                    fileDataString = "data:image;base64," + Convert.ToBase64String(fileData);
                }
            }
            catch (Exception e)
            {
                // On the error path the exception text gets the same Deflate and Base64 encoding
                // that GenerateQRNetBridge applies. DecodeQRNetBridge can therefore read the
                // resulting image back into the exception text.
                string text = Convert.ToBase64String(QrCodeAndZip.Compress(e.ToString()));
                var barcode2 = new RadBarcode() { ID = "Chyba", Text = text, Type = BarcodeType.QRCode };
                System.Drawing.Image image2 = barcode2.GetImage();
                try
                {
                    using (var ms = new MemoryStream())
                    {
                        image2.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        fileData = ms.ToArray();
                        fileDataString = "data:image;base64," + Convert.ToBase64String(fileData);
                    }
                }
                catch
                {
                    // Last resort when the error QR cannot be saved either: a constant PNG data
                    // URI is returned directly.
                    return "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAMgAAADICAYAAACtWK6eAAANg0lEQVR4Xu2d0XbbyK5Er///o3OXohyPLUskNlggRXrP64BooFAFoNtO8vHnz58//+d/IiACTxH4UCAyQwReI6BAZIcILCCgQKSHCCgQOSACPQScID3c/OqXIKBAfkmhTbOHgALp4eZXvwQBBfJLCm2aPQQUSA83v/olCCiQX1Jo0+whoEB6uPnVL0FAgfySQptmD4GWQD4+Pnqn7fxV6vcwU/nSeFLnUtjPEud0Xjf/CqSAcoqoZyHeWeIslO6bCc1LgRQRViDLQKXwKZajbaZAHqDrAPIM/RQBaDypcymjzhLndF5OkCLCKaKehXhnibNYvk8zmpcCKSKsQFyxilS5m70iTEeh6OAXxjSeowhPc53O61W9UueehQ9LdYm+Yp0FEAVyp4QCWW9ZCmQdo5cW0w0h1clfJaBA1ouvQNYxUiD/EEgJagPkpU9pY3HFekDAFcsVq6S09E/Sp1eOV0nRjqFAFMhbCWSakFQgVGjvtsNP50sbHY3nLHz4+2Lb+YvjrgoILVxqJ0/hOU1s2lgoPtWu/j876p/io0A23k1SBVIgVBrZFfHwSzrtzNMrDe2E0/EoEAXSQ+Dhq1THViB3BKgwKW60XpQk1L8rVlFQtNBOkGXqUqGdZaP4tXcQWlDa2VIEoOdS+1QHpnim8EnF7x2keBnvjOBn4KYIQAlP7VMEUyAbCZYizFEFpcRL5UvPpfZH4ZnCJxW/E2SjwCnxUgSg51L7FMGcIBsJliLMUQWlxEvlS8+l9kfhmcInFb8TZKPAKfFSBKDnUvsUwZwgGwmWIkyqoJRIlAD0GZnmRZ+dp/Ol+JyJD/4uVoE9lAAK5I5ASvi0IaTqdTtXgSiQHwhQgqXsC6X4ZkIF2HnGVyCFqlACOEGcIE85QBVd4ObuHeNZTAqkR/gr8MEJUlCpAlEgBZr8Z5IiDDp0wZjGM/2KQlesFA60Y3d28skJm8KB8mHp3F0mSCpxSjxKGBonJVhKmEe+6iiQAkuSCi0ct2pC40kRVYHcS0PxXy3oRoNkPE6QDcVQIArkKX2SCt3Az89PaTxOkOVLN60JxZ/6p/bJeJwgFP0v9k4QJwiaIBu4NvIpvaRr3yN8aiKPkGBDQ/t7v0r+vVjTCVL/Ej5LeIonrde0PZ34CuShIpQA2i8LcJrw1L8CkfBoJZ4WOCXwtL0CUSAKZEFlCkSBKJB3EMj0KDzKP32NmV5ROh2PYJfKl5x5NtvWK9bZkqzGmyIM/UEVta/ms2aXynftnDP/fwXypXopwlDCU/sU4VL5puJ5Rz8KRIGUeTm98pUD2dFQgSiQMt0USBmqaxqmVg66MlH7FPqpfFPxvKOf1gShwKYSp69G0+e+8k8Jn8KTdvhUnLQuR9l3+KBACqgdRbxCaN9MjorzKMJTgVM8b/YKpIDaUcQrhKZAnoBE67WEswIpsJACTjubK9a9CCncaL0USEEESyYU8FShadhHxemK9VCpVMdLEWA6nqOIl8Jn+jFBgRQFQolECUA7c4oYNM7pc1MNgRL7VV5H+aHndvgZvYN0AiDkUyDLuzrB8mZLCaZAiginiFo87tMsdW7Kz7vFT+NRIOuIOUG+YHT2Cbhe7u8WCmQdMQWiQH6whN5xjhIaPbfTABWIAlEgC4PkLQVC7wjUfn2wfreg/lP2Z78U0/inX/9o3W/2CqSAWorwdCWgBJtejabjVyAFMv5V7cfHU0taoM7O+ezg6XimiZ0SGsWfnqtAFMhTBBTIMjFogyrSrGTmilWAiRYoZU878LTQnCAFsnRWoKLbT7MUwVyxlpGnhKf2VOCuWEWlUIFQYN+tcKl8i/DGzd5tcqUa42VesRRInPPIoQJ5gGu646X8pwpHBUg7WCpfxOqgcQpnigO176R8iUs6JbArVocqr79RIE4Q9DzrBDn2cYDivxStE+QLOhTY1IhP+cnOhbo3J8jOE2R6ZaIFpSsZJfx0PNN41qW0bHkUDqebINMFnS6EAulJZrounajecsVSIJ1Svv4jtNN49qL9+ZUC2YgkBTD1k19XrDsC9I5Gy03rS+tC47nZO0E6qP37hgqQ2tPQKIEpIal/Gj+NR4EUHwcoUNOF8A5CpXG3n65LJ6roBOkE8Oyb6U5Fd/LpeKigaPy0LnTSUftUQ6PnduqoQL5UK0VUSsjUudMdmMZJ40kRnsa5VC8FokB+8GOaqE4Q2kIf7DujcOORizvwdDypjkc79lFEPercTh2dIE4QJ8hCd1UgCkSBpAWSWGc6PugKkdqlO7GSb2hedEUhsSw9t9IVheb1jvVqTRAKeMr+CoA/w4LmpUDuCFDBdnioQL6gtgfgCuQ1TZ0gHQkX7gi0o6ZejTam8/m5E2R5IhxZLyeIE+SHzlOEpMJ3gmxsuVcA3BXrF69Y79Z5XpViWmjTKx/FOWVP8zoL/kt9O7pi0UJMAzjtf1poqZWD1iWV11nwVyAPCKQIMO1HgfQu76lJd/PjBCnciyhRaYFSHZ7GSe1pXk6QYmemP19IdeazFEiBLHepo4TsBClMj5vJdIEUyMUEkurw1E+Rz22zlBDaAez8IZ3sNLzp+tJ6dfJt3UFo4jQRWoiU/VninM435Z/yhJ5L66VAKMIP9hTwjccd/nmHMCRoBVJE6yzEO0ucRdhXzRTIKkS9Z17aGc5CvLPEuV7WmoUCWcfJO8gXjBTIOmGIBW2kxHfndbHTEKICmSZYJ8FnoKeeVV8VlMY5HQ+Nc5rYNJ5X9hQ3KsCbvQIZmCAKpENF/icEFUjxlYmWgwJLO6oCoRW520/j1onKCeIE+cEb2hA6xHv2jQLZiCQFMLW7UsLQOKcnGt35ab4by/r5+TRunTidIE4QJ8iCck4lkE4HIN/QV7jpjpeaLGeJk046UtuurQLZMEHOQryzxKlAujLe6TsnyB3o6clF7zhU4Em6OEGcIOU7SKqBKJAHyCkgyQ5AfKUIMP16dtU4XbEIWw+wvSrx6IriivUf+XZZsWhHTXWS6cmVEhSNkxJ+utek4qfCnM7r733sTwPtVCIpYFMCpIArkOVLPW10KV7ROi7ZK5ANaCoQBfKUPimlO0GyBNug9U2fpuqY4tWmZB4fmFyx+nA6QbICVyAbn3/pdYl2NioVBaJAIitWqjNQwlNBUYHQeKh/KsDUpZjGmbKn+U7Xd7dXLAXSoxAljALp4Xz4K5YC6RVOgSyvcE6Qne8slMauWBSxZXvaEBSIAkF3QFesrGC9g2zE0wmyEcCHzy8zQbKw7O9t+k60x+hPoEYFnsqL4k/jpJM0fklPFOdIH7RAr2JN+TkKC0o8BXJUpXY+N0XslJ+d0/88ToGsI9/6ZcV1t+9tkSJ2ys9RaCmQdeQVyBeM6AqhQNYJ9syC4kaF7B2kV5fV1UKBLANL8Und3U4nkFTAG3m++vlRz4ZnwWcVwKFnWDpBaJxJ+9aKdRYCKJAkVfi/9nsU/smsFciGOwhdIZKFO8JXivBOkCOq9+TMVEFpOmeZsDSvFJ4KhCI/ZJ8qKA1PgdwROwp/Wq8le1csV6wyn1KE/7UTJPUMWK7YP8NpwM/uP3VXStWXTtiUMCmvbvbRCZICkCZydgJPx69AKKP+s1cgBeymCTztX4EUivzCRIEUsJsm8LR/BVIosgLZANLHx9OPUyulAlmujXeQPnf/fjlNsLP7d4L0CbbLikVfLV6lk+okNJ6zTIpUXtRPn37fv0zhnIpnt1esFOAKZLn0FGeKZ5J4z3wpkI0I04JSezq5aDpHrWo0Lyo0igONJ+W/48cVq4BaqrMpkN5lvFCiMRMFUoBWgRRACpikcA6E8ulCgRTQTBXOCeIEeYpAaqeldwpqP70bp3AoaPqbCcUh1RBonBSfPfJyghSqmCIMJUAhtJLJHkQqBbJiRPHZIy8FUqisAimAFDBRIBtBTHWMVCFoOvRc6p+uiNN3Iho/xSfFh6U4nSCFKjpBCiAFTBTIRhBTHSNVCJoOPZf6d4LcEUhORidIgYV0gqQKRAVFGwgV1Ct7GmcB8rd5hVMghWopkGWQFMgDPrRDpgCkHZLaT3fUlNBonBT/6TgLPckJQkG62VPCU3tKPLpyTBPv3fLt1PjZNzQvirOvWMUJqEDuCFCC0QlFhaNAioilgKIFTREm5YcK+ah8i2VdNUvVffWgJwa7XNI7gZFvjroTUaLSlYxg0FlBafxUaCn/CoQyobgyUWA3hvH5+fSkSBFv2k/KP60jxf/wO0iKeLQDU2BTcdICHdWZUwSmuNG6pOxpnDd7V6wOaivfKJBlgFKEp6t1p9QKpIOaAtmEmgLZBB//mHaS1EpDVxS6IlIkKPFo/CncaJwpe4pnfMXqBDD5DQWWxjK9SlH/NP7pxpLCfxqH3S7ptEDT9qkC0U6bmhTTxFAg6wyM3kHWj9vXQoEs461A1vmoQNYxemlBOzzd4al/mooCWUdMgaxjpED+IZASeMrPhtKVP1UgZah+GtIO/27EcIKsF78lkHW3WojANRBQINeoo1kMIaBAhoDV7TUQUCDXqKNZDCGgQIaA1e01EFAg16ijWQwhoECGgNXtNRBQINeoo1kMIaBAhoDV7TUQUCDXqKNZDCGgQIaA1e01EFAg16ijWQwhoECGgNXtNRD4f3f9lrekeh6TAAAAAElFTkSuQmCC";
                }
            }

            // Reaching this line means one of the two saves succeeded and set fileDataString.
            return fileDataString;
        }

        public static string GenerateQRNetBridge(string data)
        {
            // The compressed bytes become Base64 text because the barcode takes its content as a
            // string.
            data = Convert.ToBase64String(QrCodeAndZip.Compress(data));
            data = QrCodeAndZip.GenerateQRCode(data);
            return data;
        }

        public static string DecodeQRNetBridge(byte[] data)
        {
            // Reverses GenerateQRNetBridge step by step: read the QR text, decode Base64, then
            // inflate. Text that is not valid Base64 throws FormatException.
            return QrCodeAndZip.Decompress(Convert.FromBase64String(QrCodeAndZip.ReadQRCode(data)));           
        }

    }
}
