/*
 * Generates captcha codes and renders them as images. Codes that must be checked later are kept in
 * a session dictionary keyed by a random code-page key. GenerateCodePage registers a key with no
 * code, GetImgUrl points the image page at that key, and GetImageFromCodePage creates the code on
 * the first render and reuses it afterwards. Compare then checks user input against it, and
 * GenerateNewCodeForCodePage replaces it. GetImage and GetImageByte return their code only to the
 * caller. Code characters come from a cryptographic generator, while fonts and styles come from
 * System.Random.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;
using System.Web.UI;

namespace AlriDor.Obecne
{
    public class TCaptcha
    {
        public const string SessionName = "TCaptchaDirectory";

        /// <summary>
        /// Used only to pick fonts and styles; code characters come from secureRandom.
        /// </summary>
        private static Random random = new Random();

        private static readonly RandomNumberGenerator secureRandom = RandomNumberGenerator.Create();

        /// <summary>
        /// The dictionary maps each code-page key to its current code. It is created and stored on
        /// first use, so later calls in the same session share that instance.
        /// </summary>
        private static Dictionary<string, string> GetDictionary()
        {
            var dictionary = SessionInfo.GetVariable(SessionName);
            if (dictionary != null)
            {
                return (Dictionary<string, string>)dictionary;
            }
            else
            {
                //Pokud Dictionary ve storage neexistuje, vytvoříme nové a uložíme.
                Dictionary<string, string> newdict = new Dictionary<string, string>();
                SessionInfo.SetVariable(SessionName, newdict);
                return newdict;
            }
        }

        /// <summary>
        /// Returns null both for an unknown key and for a key registered without a code yet.
        /// </summary>
        private static string GetCodeFromDictionary(string codePage)
        {
            if(string.IsNullOrWhiteSpace(codePage))
            {
                throw new ArgumentNullException("codePage");
            }

            var dictionary = GetDictionary();

            if (dictionary.Keys.Contains(codePage))
            {
                return dictionary[codePage];
            }

            return null;
        }

        /// <summary>
        /// Stores a fresh six-character code under the key and overwrites any earlier one, so an
        /// image already shown stops matching.
        /// </summary>
        private static string SetCodeToDictionary(string codePage)
        {
            if(string.IsNullOrWhiteSpace(codePage))
            {
                throw new ArgumentNullException("codePage");
            }

            var dictionary = GetDictionary();
            var code = RandomString(6);

            if (dictionary.Keys.Contains(codePage))
            {
                dictionary[codePage] = code;
            }
            else
            {
                dictionary.Add(codePage, code);
            }

            SessionInfo.SetVariable(SessionName, dictionary);

            return code;
        }

        /// <summary>
        /// The code is not stored in the session, so the caller must keep it in order to check the
        /// answer.
        /// </summary>
        public static Image GetImage(int length, out string code)
        {
            code = RandomString(length);

            return DrawText(code, 12f);
        }

        public static Image GetImageFromCodePage(string codePage)
        {
            if (string.IsNullOrWhiteSpace(codePage))
            {
                throw new ArgumentNullException("codePage");
            }

            // Reusing the stored code makes a reloaded image show the same code. Only a missing or
            // blank code triggers generation.
            var code = GetCodeFromDictionary(codePage);
            if (!string.IsNullOrWhiteSpace(code))
            {
                return DrawText(code, 14f);
            }

            return DrawText(SetCodeToDictionary(codePage), 14f);
        }

        public static byte[] GetImageByte(int length, out string code)
        {
            code = RandomString(length);

            return (byte[])new ImageConverter().ConvertTo(DrawText(code, 12f), typeof(byte[]));
        }

        public static string GenerateNewCodeForCodePage(string codePage)
        {
            // Only keys created earlier in this session are refreshed. The result is returned as a
            // string: "true" or an error message.
            if(GetDictionary().Keys.Contains(codePage))
            {
                SetCodeToDictionary(codePage);
                return "true";
            }

            return "Kód zadané stránky neexistuje";
        }

        public static string GenerateCodePage()
        {
            var dictionary = GetDictionary();
            string result;
            // Draws keys until one is unused, then stores it with a null code that the first image
            // request fills in.
            do
            {
                result = RandomString(10);
            }
            while (dictionary.Keys.Contains(result));

            dictionary.Add(result, null);
            //Zapíšeme nově vygenerovanou CodePageKey do storage
            SessionInfo.SetVariable(SessionName, dictionary);

            return result;
        }

        public static bool Compare(string codePage, string code)
        {
            var dictionaryCode = GetCodeFromDictionary(codePage);
            if (string.IsNullOrWhiteSpace(dictionaryCode))
            {
                return false;
            }

            // The comparison ignores case. A key whose code has not been generated yet always
            // fails.
            return dictionaryCode.ToUpper() == code.ToUpper();
        }

        public static string GetImgUrl(string codePage, Page page)
        {
            return page.ResolveUrl("~/Public/TCaptchaImg.aspx") + "?codepage=" + codePage;
        }

        public static string RandomString(int length)
        {
            return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
              .Select(s => s[SecureNext(s.Length)]).ToArray());
        }

        /// <summary>
        /// Rejection sampling. limit is the largest multiple of maxValue that fits in a uint, and
        /// any draw at or above it is retried, so every remainder is equally likely. For maxValue
        /// 10, uint.MaxValue % 10 is 5, limit is 4294967290, and only the six highest values are
        /// redrawn.
        /// </summary>
        private static int SecureNext(int maxValue)
        {
            var buffer = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;
            do
            {
                secureRandom.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);

            return (int)(value % (uint)maxValue);
        }

        private static string GetFont()
        {
             switch (random.Next(0,3)) 
            {
                 case 0:     
                     return "Comic Sans MS";
                 case 1:    
                     return "Arial";
                 case 2:    
                     return "Times New Roman";
                 case 3:    
                     return "Serif";
                default:     
                    return "Arial";
             }  
        }

        private static FontStyle GetStyle()
        {
             switch (random.Next(0,3)) 
            {
                 case 0:     
                     return FontStyle.Bold;
                 case 1:    
                     return FontStyle.Italic;
                 case 2:    
                     return FontStyle.Regular;
                 case 3:    
                     return FontStyle.Underline;
                default:     
                    return FontStyle.Italic;
             }  
        }

        /// <summary>
        /// Works in two passes. A throwaway 1x1 bitmap supplies a Graphics object just for
        /// measuring. The real bitmap is sized to the summed widths and the tallest height plus 8.
        /// </summary>
        private static Image DrawText(string text, float emSize)
        {
            Color backColor = Color.Black;
            Color textColor = Color.White;
            Font fontD = new Font("Arial", 12);

            List<Tuple<Font, SizeF>> fontSizes = new List<Tuple<Font, SizeF>>();
            
            //první pokus
            Image img = new Bitmap(1, 1);
            Graphics drawing = Graphics.FromImage(img);
            
            float maxHeight = 0;
            float sumWidth = 0;

            foreach(var chr in text)
            {
                var font = new Font(GetFont(), emSize, GetStyle());
                // Each character is measured in 12-point Arial whatever font is chosen for
                // drawing. These widths set both the bitmap width and the character spacing.
                var textSize = drawing.MeasureString(chr.ToString(), fontD);
                fontSizes.Add(Tuple.Create(font, textSize));

                maxHeight = textSize.Height > maxHeight ? textSize.Height : maxHeight;
                sumWidth += textSize.Width;           
            }

            SizeF totalSize = new SizeF(sumWidth, maxHeight + 8);

            img.Dispose();
            drawing.Dispose();

            // druhý pokus - od této chvíle můžeme vypsat text
            img = new Bitmap((int)totalSize.Width, (int)totalSize.Height);
            drawing = Graphics.FromImage(img);

            // The background is filled with white (textColor) and the characters are drawn with
            // the black brush.
            drawing.Clear(textColor);
            Brush textBrush = new SolidBrush(backColor);

            //vypíšeme text znak po znaku
            float ypos = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // ypos is passed as the x coordinate and advances by each measured width. y stays
                // at 2 pixels inside the extra height.
                drawing.DrawString(text[i].ToString(), fontSizes[i].Item1, textBrush, ypos, 2);
                ypos += fontSizes[i].Item2.Width;
            }

            drawing.Save();
            textBrush.Dispose();
            drawing.Dispose();
            return img;
        }
    }
}
