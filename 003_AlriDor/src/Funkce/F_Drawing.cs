/*
 * Collects colour and image helpers: conversions between integers, HTML strings and Color, HLS and
 * RGB conversions, WCAG-style contrast ratios, searches for readable text colours, a CSS filter
 * that shifts one colour towards another, and a lookup of portal style values. Several methods
 * forward to Color extension methods. The contrast searches build candidates with ColorFromHLS and
 * test them until a ratio threshold is met. GetCssVar reads a database parameter first, then an
 * application setting, then a built-in default.
 */
using AlriDor.Extensions;
using System;
using System.Drawing;
using System.Linq;

namespace AlriDor.Funkce
{
    public class F_Drawing
    {
        /// <summary>
        /// converts a color to 32bit integer where R, G and B component values are 0..255
        /// </summary>
        /// <param name="color">The color to convert</param>
        /// <returns></returns>
        public static int ColorToInt32(Color color)
        {
            return color.ToInt32();
        }
        /// <summary>
        /// Converts an integer to a color
        /// </summary>
        /// <param name="color">int color</param>
        public static Color Int32ToColor(int color)
        {
            // Splits the value byte by byte from the low end: the lowest byte becomes red, the
            // next green and the third blue, and any higher bits are dropped. For 255 this gives b
            // = 255, g = 0, r = 0 and FromArgb(255, 0, 0), which is pure red. A negative input
            // yields negative remainders, which FromArgb rejects with an exception.
            int b = color % 256;
            color = (color - b) / 256;
            int g = color % 256;
            color = (color - g) / 256;
            int r = color % 256;
            return Color.FromArgb(b, g, r);
        }
        /// <summary>
        /// Converts a color to a html string
        /// </summary>
        /// <param name="color">Converts this color to html string</param>
        /// <returns></returns>
        public static string ColorToHtmlString(Color color)
        {
            return color.ToHtmlString();
        }
        /// <summary>
        /// Pokusí se převést řetězec htmlcolor na barvu.
        /// </summary>
        /// <param name="htmlcolor">Html Barva ve formátu #XXXXXX, nebo anglický název barvy.</param>
        /// <returns></returns>
        public static Color HtmlStringToColor(string htmlcolor)
        {
            return System.Drawing.ColorTranslator.FromHtml(htmlcolor);
        }
        /// <summary>
        /// Zesvlití dodanou barvu
        /// </summary>
        /// <param name="color"></param>
        /// <param name="procento"></param>
        /// <returns></returns>
        public static Color ZesvetlitBarvu(Color color, decimal procento)
        {
            return color.ZesvetlitBarvu(procento);
        }
        /// <summary>
        /// Ztmaví dodanou barvu
        /// </summary>
        /// <param name="color"></param>
        /// <param name="procento"></param>
        /// <returns></returns>
        public static Color ZtmavitBarvu(Color color, decimal procento)
        {
            return color.ZtmavitBarvu(procento);
        }
        /// <summary>
        /// Změní dodanou barvu na svtlost 0-20 pouze pokud je její aktuální světlost vysoká
        /// </summary>
        /// <param name="color">barva k uprav</param>
        /// <param name="svetlost">svetlosti 0-20</param>
        /// <returns></returns>
        public static Color UpravBarvuNaSvetlost(Color color, int svetlost)
        {
            return color.UpravBarvuNaSvetlost(svetlost);
        }
        /// <summary>
        /// Změní dodanou barvu na svtlost svetlost 0-20 pouze pokud je její aktuální světlost vysoká
        /// </summary>
        /// <param name="color">barva k úpravě</param>
        /// <param name="svetlost">svetlost</param>
        /// <returns></returns>
        public static Color UpravBarvuNaSvetlost(Color color, Color svetlost)
        {
            return color.UpravBarvuNaSvetlost(svetlost);
        }
        /// <summary>
        /// Změní dodanou barvu na svtlost 0-20 pouze pokud je její aktuální světlost vysoká
        /// </summary>
        /// <param name="color">barva k upravě</param>
        /// <param name="svetlost">svetlost</param>
        /// <returns></returns>
        public static string UpravBarvuNaSvetlost(string color, int svetlost)
        {
            return HtmlStringToColor(color).UpravBarvuNaSvetlost(svetlost).ToHtmlString();
        }
        /// <summary>
        /// Compares the leading bytes, written as upper-case hex, with the standard signatures of
        /// JPEG, BMP, GIF and PNG. It returns an empty string when none match, including for an
        /// empty array.
        /// </summary>
        public static string GetImageType(byte[] image)
        {
            var sb = new System.Text.StringBuilder();
            // For arrays longer than 16 bytes, the loop stops once the text passes 16 characters,
            // that is after 9 bytes (18 characters), which still covers the 8-byte PNG signature.
            if (image.Length > 16)
            {
                foreach (byte b in image)
                {
                    if (sb.Length > 16)
                    { break; }
                    sb.Append(b.ToString("X2"));
                }
            }
            else
            {
                foreach (byte b in image)
                {
                    sb.Append(b.ToString("X2"));
                }
            }
            string hexStr = sb.ToString();

            if (hexStr.StartsWith("FFD8")) return "JPG";
            if (hexStr.StartsWith("424D")) return "BMP";
            if (hexStr.StartsWith("474946")) return "GIF";
            if (hexStr.StartsWith("89504E470D0A1A0A")) return "PNG";
            return "";
        }
        /// <summary>
        /// Metoda vraci i-tou barvu z postupne zhustovaneho seznamu odstinu.
        /// </summary>
        /// <param name="i">poradi barvy</param>
        /// <param name="l">svetlost</param>
        /// <param name="s">sytost</param>
        /// <returns></returns>
        public static Color ZeSeznamuBarev(int i, double l, double s)
        {
            // Hues start at 0, 120 and 240 degrees, and indexes 0 to 2 return one of them
            // directly.
            var list = new System.Collections.Generic.List<double>
            {
                0d,
                120d,
                240d
            };
            if (i < list.Count)
                return ColorFromHLS(list[i], l, s);

            // Each pass halves the step and appends, for every hue already listed, that hue plus
            // the step, so gaps fill evenly. Step 60 adds 60, 180 and 300 (indexes 3 to 5), and
            // step 30 adds 30, 150, 270, 90, 210 and 330 (indexes 6 to 11). A negative i passes
            // the first check and makes the list indexer throw.
            double seed = 120;
            do
            {
                seed /= 2;
                int cnt = list.Count();
                // cnt is fixed before the loop, so only hues present before this pass are offset;
                // entries appended during the pass wait for the next, smaller step.
                for (int j = 0; j < cnt; j++)
                {
                    list.Add(list[j] + seed);
                    if (i < list.Count)
                        return ColorFromHLS(list[i], l, s);
                }
            }
            while (list.Count <= i);

            return ColorFromHLS(list[i], l, s);
        }

        /// <summary>
        /// Delegates to the FromHLS extension on an empty Color; callers in this file pass hue in
        /// degrees and lightness and saturation between 0 and 1.
        /// </summary>
        public static Color ColorFromHLS(double h, double l, double s)
        {
            return default(Color).FromHLS(h, l, s);
        }

        /// <summary>
        /// Takes components 0..255 and outputs hue in degrees from 0 up to 360, and lightness and
        /// saturation between 0 and 1.
        /// </summary>
        public static void RgbToHls(int r, int g, int b, out double h, out double l, out double s)
        {
            double red = r / 255.0;
            double green = g / 255.0;
            double blue = b / 255.0;

            // Find greatest and smallest color values
            double max_color = red;
            if (max_color < green)
                max_color = green;
            if (max_color < blue)
                max_color = blue;
            double min_color = red;
            if (min_color > green)
                min_color = green;
            if (min_color > blue)
                min_color = blue;

            double delta_color = max_color - min_color;
            l = (max_color + min_color) / 2.0;

            // When the largest and smallest channels are almost equal, the colour is grey and hue
            // and saturation are 0; this also avoids dividing by a zero delta below.
            if (Math.Abs(delta_color) < 0.00001)
            {
                // It's gray
                s = 0.0;
                h = 0.0;
            }
            else
            {
                // See if light is <= 0.5.
                if (l <= 0.5)
                    s = (delta_color) / (max_color + min_color);
                else
                    s = (delta_color) / (2 - max_color - min_color);

                // Calculate hue.
                double dred = (max_color - red) / delta_color;
                double dgreen = (max_color - green) / delta_color;
                double dblue = (max_color - blue) / delta_color;
                // Hue is measured in sixths from the dominant channel, with green adding 2 and
                // blue adding 4. For pure red, dblue and dgreen are both 1, so h = 0. For pure
                // blue, h = 4 + 1 - 1 = 4, which becomes 240 degrees.
                if (red == max_color)
                    h = dblue - dgreen;
                else if (green == max_color)
                    h = 2 + dred - dblue;
                else
                    h = 4 + dgreen - dred;

                // Convert hue to degrees.
                h = h * 60;
                // Red-dominant colours leaning towards blue give a negative h, which is moved into
                // 0..360.
                if (h < 0) h = h + 360;
            }
        }
        /// <summary>
        /// Inverse of RgbToHls: p1 and p2 are the low and high channel levels, and QqhToRgb places
        /// each channel between them by hue, with red read at h + 120 and blue at h - 120. For h =
        /// 0, l = 0.5, s = 1: p2 = 1 and p1 = 0, giving (255, 0, 0).
        /// </summary>
        public static void HlsToRgb(double h, double l, double s, out int r, out int g, out int b)
        {
            double p2;
            if (l <= 0.5)
                p2 = l * (1 + s);
            else
                p2 = l + s - l * s;
            double p1 = 2 * l - p2;
            double red, green, blue;
            if (s == 0)
            {
                red = l;
                green = l;
                blue = l;
            }
            else
            {
                red = QqhToRgb(p1, p2, h + 120);
                green = QqhToRgb(p1, p2, h);
                blue = QqhToRgb(p1, p2, h - 120);
            }

            // The cast truncates rather than rounds, so 0.999 becomes 254.
            r = (int)(red * 255.0);
            g = (int)(green * 255.0);
            b = (int)(blue * 255.0);
        }

        /// <summary>
        /// Wraps the hue only once, so inputs must lie between -360 and 720. A hue of 360 stays as
        /// it is and yields q1, the same as 0.
        /// </summary>
        private static double QqhToRgb(double q1, double q2, double hue)
        {
            if (hue > 360)
                hue -= 360;
            else if (hue < 0)
                hue += 360;

            // Return r, g, or b.
            if (hue < 60)
                return q1 + (q2 - q1) * hue / 60;
            else if (hue < 180)
                return q2;
            else if (hue < 240)
                return q1 + (q2 - q1) * (240 - hue) / 60;
            else
                return q1;
        }

        /// <summary>
        /// Only sixteen keys are known; any other key returns an empty string without consulting
        /// the database or the settings.
        /// </summary>
        public static string GetCssVar(string key)
        {
            switch (key)
            {
                default:
                    return "";
                    
                case "ksmenu":
                case "ksrohy":
                case "ksmenutext":
                case "kscolor1":
                case "ksmenutop":
                case "kspozadi":
                case "ksnadpis":
                case "kscolor2":
                case "stin":
                case "kszahlavi":
                case "kszahlavitext":
                case "kscolor1text":
                case "ksmenutoptext":
                case "kscolor2text":
                case "stinMenu":
                case "kspozaditext":
                    string value = "";
                    // The portal parameter is read only when a database connection exists and one
                    // of the three checks passes. Otherwise, or when that parameter is empty, the
                    // application setting with the same key is used.
                    bool isAccesing = Globals.IsDbConected && (Globals.RAActive("STYLOVANI_PORTALU") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"));

                    if (isAccesing)
                        value = Parametry.ParametrCti(key);

                    if (isAccesing && !string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                    else
                    {
                        value = AppConfiguration.GetAppSetting(key, "");
                        // When the setting is also empty, a built-in default is used. A key absent
                        // from this inner switch, such as kspozaditext, returns the empty string.
                        if (string.IsNullOrEmpty(value))
                        {
                            switch (key)
                            {
                                case "kscolor1":
                                case "kszahlavitext":
                                case "ksmenu":
                                    value = "#213D71";
                                    break;

                                case "kszahlavi":
                                case "ksmenutext":
                                case "kscolor1text":
                                    value = "white";
                                    break;

                                case "kscolor2":
                                    value = "white";
                                    break;

                                case "kscolor2text":
                                    value = "#4f4f4f";
                                    break;

                                case "ksmenutop":
                                    value = "white";
                                    break;

                                case "ksmenutoptext":
                                    value = "#4f4f4f";
                                    break;

                                case "kspozadi":
                                    value = "#eee";
                                    break;

                                case "ksnadpis":
                                    value = "#213D71";
                                    break;

                                case "stin":
                                    value = "rgba(0, 0, 0, 0.15) 0px 15px 15px";
                                    break;

                                case "stinMenu":
                                    value = " inset rgba(0, 0, 0, 0.15) 0px 15px 15px";
                                    break;

                                case "ksrohy":
                                    value = "0";
                                    break;

                                default:
                                    break;
                            }
                        }
                        return value;
                    }
            }
        }

        /// <summary>
        /// Returns "none" when either string is null or empty or fails TryParseColor; otherwise the
        /// Color overload builds the filter.
        /// </summary>
        public static string FromToCssFilter(string from, string to)
        {
            if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to)) return "none";

            Color fromColor;
            Color toColor;
            if (from.TryParseColor(out fromColor) && to.TryParseColor(out toColor) && fromColor != null && toColor != null)
                return FromToCssFilter(fromColor, toColor);
            
            return "none";
        }

        /// <summary>
        /// Generates CSS filter that transforms input color to target color (e.g. red image shyft to blue)
        /// </summary>
        /// <param name="from">Color to transform from</param>
        /// <param name="to">Color to transform to</param>
        public static string FromToCssFilter(Color from, Color to)
        {
            var fromHue = from.GetHue();
            var fromSat = from.GetSaturation();
            var fromBrg = from.GetBrightness();

            var toHue = to.GetHue();
            var toSat = to.GetSaturation();
            var toBrg = to.GetBrightness();

            // hue-rotate
            var hueRotate = toHue - fromHue;
            // Moves the hue difference into 0..360: going from green (120) to red (0) gives -120,
            // which is emitted as 240deg.
            hueRotate = (hueRotate < 0) ? hueRotate + 360 : hueRotate;

            // saturate
            // spočitat procentuální kolik se saturation lze pohnout nahoru a dolů a výsledek aplikovat v procentech pro saturation
            double saturationIncrementUpPercent = fromSat == 0 ? toSat : Math.Pow(toSat / fromSat, 1.2);
            // brightness
            // spočitat procentuální kolik se brightness lze pohnout nahoru a dolů a výsledek aplikovat v procentech pro brightness
            double brightnessIncrementUpPercent = fromBrg == 0 ? toBrg : Math.Pow(toBrg / fromBrg, 1.5);

            // Saturate and brightness are the target-to-source ratio raised to 1.2 and 1.5, or the
            // target value alone when the source value is 0. The en-US culture makes CSS get a
            // decimal point, and the hue is rounded to whole degrees. Red to blue, both with
            // saturation 1 and brightness 0.5, gives hue-rotate(240deg) saturate(1) brightness(1).
            var plc = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            var cssToColor = string.Format("hue-rotate({0}deg) saturate({1}) brightness({2})",
                hueRotate.ToString("0", plc), saturationIncrementUpPercent.ToString(plc), brightnessIncrementUpPercent.ToString(plc));
            return cssToColor;
        }

        private static double computeContrast(double lum1, double lum2)
        {
            // Relative luminances with 0.05 added to each; with lum1 the larger, the result runs
            // from 1 up to 21 for white against black.
            return (lum1 + 0.05) / (lum2 + 0.05);
        }
        /// <summary>
        /// Linearises one sRGB channel: values up to 0.03928 are scaled linearly, and larger ones
        /// follow the 2.4 power curve.
        /// </summary>
        private static double getComposantValue(byte rgbComponent)
        {
            var value = rgbComponent / 255.0;
            if (value <= 0.03928)
            {
                return value / 12.92;
            }
            return Math.Pow((value + 0.055) / 1.055, 2.4);
        }
        private static double GetLuminocity(Color color)
        {
            // Weighted sum of the linear channels, giving 1 for white and 0 for black.
            return getComposantValue(color.R) * 0.2126 + getComposantValue(color.G) * 0.7152 + getComposantValue(color.B) * 0.0722;
        }
        /// <summary>
        /// Returns contrast ratio between two colors
        /// </summary>
        /// <param name="color1">Color 1</param>
        /// <param name="color2">Color 2</param>
        /// <returns></returns>
        public static double GetContrastRatio(Color color1, Color color2)
        {
            // The brighter luminance always becomes the numerator, so the ratio is never below 1.
            var lum1 = GetLuminocity(color1);
            var lum2 = GetLuminocity(color2);
            //wcag respective
            if (lum1 > lum2)
                return computeContrast(lum1, lum2);
            return computeContrast(lum2, lum1);
        }

        /// <summary>
        /// Vypočítá nejvhodnější barvu pro zadanou barvu pozadí v rámci cele hue spektra
        /// </summary>
        /// <param name="color">Barva "pozadí"</param>
        /// <param name="hueStep">Doladovací parametr</param>
        public static Color? GetContrastColor(Color color, int hueStep = 15)
        {
            // For each hue step, looks for a fully saturated colour reaching ratio 7.0 against the
            // background by moving lightness away from 0.5, and keeps the one needing the smallest
            // shift. Returns null when no hue reaches 7.0.
            Color? result = null;
            // 51.0 exceeds any possible shift, which is at most 0.5, so the first qualifying hue
            // always beats it.
            var minImprove = 51.0;
            var maxRatio = 0.0;

            // hueStep must be positive, or the loop never ends; the default of 15 tests 24 hues.
            for (int hue = 0; hue < 360; hue += hueStep)
            {
                Color? resultNormal = null;
                var normalImprove = 51.0;
                var normalRatioAA = 0.0;
                Color? resultBolder = null;
                var bolderImprove = 51.0;
                var bolderRatioAAA = 0.0;

                // Each step tests a lighter candidate (colorBlue) and a darker one (colorRed) at
                // the same distance from 0.5, lighter first. Reaching 7.0 ends the scan for this
                // hue, and the first candidate reaching 4.5 along the way is kept as resultNormal.
                for (double lightenPercent = 0.0; lightenPercent <= 0.5; lightenPercent += 0.01)
                {
                    var colorBlue = ColorFromHLS(hue, 0.5 + lightenPercent, 1.0);
                    var colorRed = ColorFromHLS(hue, 0.5 - lightenPercent, 1.0);
                    var ratioNormalBlue = color.GetContrastRatio(colorBlue);
                    var ratioNormalRed = color.GetContrastRatio(colorRed);

                    if (resultBolder == null && ratioNormalBlue >= 7.0)
                    {
                        resultBolder = colorBlue;
                        bolderImprove = lightenPercent;
                        bolderRatioAAA = ratioNormalBlue;
                        break;
                    }

                    if (resultBolder == null && ratioNormalRed >= 7.0)
                    {
                        resultBolder = colorRed;
                        bolderImprove = lightenPercent;
                        bolderRatioAAA = ratioNormalRed;
                        break;
                    }

                    if (resultNormal == null && ratioNormalBlue >= 4.5)
                    {
                        resultNormal = colorBlue;
                        normalImprove = lightenPercent;
                        normalRatioAA = ratioNormalBlue;
                    }
                    else if (resultNormal == null && ratioNormalRed >= 4.5)
                    {
                        resultNormal = colorRed;
                        normalImprove = lightenPercent;
                        normalRatioAA = ratioNormalRed;
                    }
                }

                // A hue replaces the current best only if it needs a strictly smaller shift and
                // also gives a higher ratio. resultNormal is considered only when this hue also
                // found a 7.0 candidate that failed this test.
                if (resultBolder != null && minImprove > bolderImprove && maxRatio < bolderRatioAAA)
                {
                    minImprove = bolderImprove;
                    maxRatio = bolderRatioAAA;
                    result = resultBolder;
                }
                else if (resultBolder != null && resultNormal != null && minImprove > normalImprove && maxRatio < normalRatioAA)
                {
                    minImprove = normalImprove;
                    maxRatio = normalRatioAA;
                    result = resultNormal;
                }
            }
            return result;
        }

        /// <summary>
        /// Vypočítá nejvhodnější barvu pro zadanou barvu pozadí v rámci určeného hue spektra
        /// </summary>
        /// <param name="color">Barva "pozadí"</param>
        /// <param name="minimumRatio">Minimální kontrast</param>
        /// <param name="hueRadius">Poloměr spektra</param>
        /// <param name="hue">Určené Hue, pokud není zadáno, použije se hue barvy pozadí</param>
        public static Color? GetContrastColorInHue(Color color, double minimumRatio = 7, int hueRadius = 15, double? hue = null)
        {
            // With no hue given, the background's own hue is used, and the search widens one
            // degree at a time up to hueRadius on both sides.
            hue = hue ?? color.GetHue();
            for (int slow = 0; slow <= hueRadius; slow++)
            {
                for (double lightenPercent = 0.0; lightenPercent <= 0.5; lightenPercent += 0.01)
                {
                    // Within one offset and shift, the order is: hue + slow lighter, hue + slow
                    // darker, hue - slow lighter, then hue - slow darker. Because the hue loop is
                    // outermost, a closer hue wins over a smaller lightness shift.
                    var colors = new Color[]
                    {
                         ColorFromHLS(hue.Value + slow, 0.5 + lightenPercent, 1.0),
                         ColorFromHLS(hue.Value + slow, 0.5 - lightenPercent, 1.0),
                         ColorFromHLS(hue.Value - slow, 0.5 + lightenPercent, 1.0),
                         ColorFromHLS(hue.Value - slow, 0.5 - lightenPercent, 1.0)
                    };

                    for (int j = 0; j < 4; j++)
                        if (color.GetContrastRatio(colors[j]) >= minimumRatio)
                            return colors[j];

                }
            }
            return null;
        }
    }
}
