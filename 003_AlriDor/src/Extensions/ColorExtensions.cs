using System;
using System.Drawing;
using System.Linq;
using System.Web;

namespace AlriDor.Extensions
{
    /// <summary>
    /// A static class for adding extensions to the System.Drawing.Color class. Usefull for converting
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Converts a System.Drawing.Color to a single integer.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static int ToInt32(this Color color)
        {
            // Packs the channels little-endian as R + G*256 + B*65536; alpha is dropped. Example:
            // R=1, G=2, B=3 gives 1 + 512 + 196608 = 197121.
            return (int)color.R + 256 * (int)color.G + 65536 * (int)color.B; //Vrací pouze RGB. Nevrací alfu!
        }

        /// <summary>
        /// Converts a System.Drawing.Color to an HTML string
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ToHtmlString(this Color color)
        {
            return ColorTranslator.ToHtml(color);
        }

        /// <summary>
        /// ZesvetlitBarvu
        /// </summary>
        /// <param name="color"></param>
        /// <param name="procento">hodnota z rozsahu 0 až 1</param>
        /// <returns></returns>
        public static Color ZesvetlitBarvu(this Color color, decimal procento)
        {
            // Any failure from FromArgb (a procento outside 0..1 pushing a channel past 0..255) is
            // swallowed and the input colour comes back unchanged.
            try
            {
                // Moves each channel toward 255 by the given fraction, and alpha is reset to
                // opaque. Example: R=100, procento 0.5 gives 100 + 155*0.5 = 177 after truncation.
                color = Color.FromArgb( //tmp
                    (int)(color.R + (255 - color.R) * procento),
                    (int)(color.G + (255 - color.G) * procento),
                    (int)(color.B + (255 - color.B) * procento));
            }
            catch
            {
                
            }

            return color;
        }

        /// <summary>
        /// ZtmavitBarvu
        /// </summary>
        /// <param name="color"></param>
        /// <param name="procento">hodnota z rozsahu 0 až 1</param>
        /// <returns></returns>
        public static Color ZtmavitBarvu(this Color color, decimal procento)
        {
            Color newColor = color;
            // As with lightening, an out-of-range result is swallowed and the original colour is
            // returned.
            try
            {
                // Scales each channel toward 0. Example: R=200, procento 0.25 gives 150.
                newColor = Color.FromArgb( //tmp
                    (int)(color.R * (1 - procento)),
                    (int)(color.G * (1 - procento)),
                    (int)(color.B * (1 - procento)));
            }
            catch
            {

            }

            return newColor;
        }

        /// <summary>
        /// UpravBarvuNaSvetlost
        /// </summary>
        /// <param name="color"></param>
        /// <param name="svetlost">hodnota z rozsahu 0 až 100</param>
        /// <returns></returns>
        public static Color UpravBarvuNaSvetlost(this Color color, int svetlost)
        {
            // Converts the 0..100 target into the 0..255 channel scale. Example: 50 gives 127.5.
            decimal finalniHodnota = svetlost * 0.01M * 255.0M; //255 - maximální světlost v hexa, 0.01 - procentuální hodnota

            // The current lightness is taken as the plain mean of R, G and B.
            decimal prumer = ((decimal)color.R + (decimal)color.G + (decimal)color.B) / 3M;

            // When darkening, each channel is scaled down by target/mean. When lightening, the
            // channel's distance from 255 is scaled by (255-target)/(255-mean). A black colour
            // (mean 0) with target 0 divides by zero, and so does white (mean 255) when the target
            // is above 255.
            decimal finalniHodnotaR = prumer >= finalniHodnota ? finalniHodnota / prumer * color.R : (255M - (Math.Abs((finalniHodnota - 255M) / (prumer - 255M) * (color.R - 255M))));
            decimal finalniHodnotaG = prumer >= finalniHodnota ? finalniHodnota / prumer * color.G : (255M - (Math.Abs((finalniHodnota - 255M) / (prumer - 255M) * (color.G - 255M))));
            decimal finalniHodnotaB = prumer >= finalniHodnota ? finalniHodnota / prumer * color.B : (255M - (Math.Abs((finalniHodnota - 255M) / (prumer - 255M) * (color.B - 255M))));

            // Truncates toward zero. A target above 100 can push a channel past 255, and then
            // FromArgb throws.
            return Color.FromArgb((int)finalniHodnotaR, (int)finalniHodnotaG, (int)finalniHodnotaB);
        }

        /// <summary>
        /// Změní světlost dané barvy na danou hodnotu
        /// </summary>
        /// <param name="color">Barva</param>
        /// <param name="svetlost">Světlost v barvě na kterou chceme danou barvu změnit</param>
        /// <returns></returns>
        public static Color UpravBarvuNaSvetlost(this Color color, Color svetlost)
        {
            decimal prumerSvetlost = ((decimal)svetlost.R + (decimal)svetlost.G + (decimal)svetlost.B) / 3M;

            // Turns the reference colour's mean channel (0..255) into the 0..100 scale. Example: a
            // mean of 127.5 gives 50.
            return UpravBarvuNaSvetlost(color, (int)Math.Round(prumerSvetlost / 2.55M));
        }

        /// <summary>
        /// Převede barvu zadanou v HLS na Color
        /// </summary>
        /// <param name="color"></param>
        /// <param name="h"></param>
        /// <param name="l"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static System.Drawing.Color FromHLS(this System.Drawing.Color color, double h, double l, double s)
        {
            int r;
            int g;
            int b;

            Funkce.F_Drawing.HlsToRgb(h, l, s, out r, out g, out b);

            return System.Drawing.Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Převede barvu zadanou v RGB na HLS
        /// </summary>
        /// <param name="color"></param>
        /// <param name="h"></param>
        /// <param name="l"></param>
        /// <param name="s"></param>
        public static void ToHLS(this System.Drawing.Color color, out double h, out double l, out double s)
        {
            AlriDor.Funkce.F_Drawing.RgbToHls((int)color.R, (int)color.G, (int)color.B, out h, out l, out s);
        }

        /// <summary>
        /// Vypočítá z dané cílové a zdrojové barvy filtr pro CSS vlastnost filter
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static string ToCssFilter(this Color from, Color to)
        {
            return AlriDor.Funkce.F_Drawing.FromToCssFilter(from, to);
        }

        /// <summary>
        /// Vypočítá z dané cílové a zdrojové barvy filtr pro CSS vlastnost filter
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static string ToCssFilter(this Color from, string to)
        {
            Color toColor;

            // If the string cannot be parsed, the filter is built from the colour to itself.
            if (StringExtensions.TryParseColor(to, out toColor))
                return AlriDor.Funkce.F_Drawing.FromToCssFilter(from, toColor);

            return AlriDor.Funkce.F_Drawing.FromToCssFilter(from, from);
        }

        /// <summary>
        /// Vrací kontrastní poměr dvou barev. Lze použít pro výpočet kontrastu barvy textu a jejího pozadí
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <returns></returns>
        public static double GetContrastRatio(this Color color1, Color color2)
        {
            return AlriDor.Funkce.F_Drawing.GetContrastRatio(color1, color2);
        }

        /// <summary>
        /// A thin wrapper; the result can be null when F_Drawing finds no colour.
        /// </summary>
        public static Color? GetContrastColor(this Color color, int hueStep = 15)
        {
            return AlriDor.Funkce.F_Drawing.GetContrastColor(color, hueStep);
        }

        /// <summary>
        /// Wrapper; minimumRatio defaults to 7.0, hueRadius to 15, and a null hue is passed through
        /// as given.
        /// </summary>
        public static Color? GetContrastColorInHue(this Color color, double minimumRatio = 7.0, int hueRadius = 15, double? hue = null)
        {
            return AlriDor.Funkce.F_Drawing.GetContrastColorInHue(color, minimumRatio, hueRadius, hue);
        }
    }
}
