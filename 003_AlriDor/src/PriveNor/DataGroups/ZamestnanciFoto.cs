/*
 * Returns employee photos as Base64 strings keyed by personal number, optionally shrunk to fit a
 * size limit. GetData rejects search conditions on Foto and reads the MaxWidth and MaxHeight
 * options. It then selects from fotografie with the optional WHERE clause and passes each image
 * through ResizeJpg when both options are present. ResizeJpg returns the input unchanged when it
 * already fits, a new JPEG of exactly the requested size when it does not, and an empty array on
 * any error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AlriDor.Data;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    public class ZamestnanciFoto : DataRead
    {
        private APIType _APIType;

        public ZamestnanciFoto(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
            // Only these two option names are allowed for GetData; they are read below with
            // GetOption.
            AllowedOptionsForGetData = new List<string>() { "MaxWidth", "MaxHeight" };
        }

        public override string ItemGroup => "ZamestnanciFoto";

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            if (SearchCondition != null) // Nemohou být požadovány obrázky ve WHERE podmínce - je to blob s potenciálně velkým obsazímím, tazto nepovolena
            {
                if(SearchCondition.ItemList.Exists(x => x.ItemName == "Foto"))
                {
                    throw new Exception("Ve vyhledávací podmínce nemůže být uvedena položka 'Foto'!");
                }
            }

            // Ovlivňují o náhled
            int? lOptionMaxWidth = null;
            // Each option may be absent. The casts expect GetOption to return the MaxWidth and
            // MaxHeight option types for these names.
            AlriDor.PriveNor.Options.Option lOpt1 = (AlriDor.PriveNor.Options.Option)Options.GetOption("MaxWidth", false); // Max width
            if (lOpt1 != null)
            {
                lOptionMaxWidth = ((MaxWidth)lOpt1).GetValue<int>();
            }

            int? lOptionMaxHeight = null;
            AlriDor.PriveNor.Options.Option lOpt2 = (AlriDor.PriveNor.Options.Option)Options.GetOption("MaxHeight", false); // Max height
            if(lOpt2 != null)
            {
                lOptionMaxHeight = ((MaxHeight)lOpt2).GetValue<int>();
            }

            DataTable result = new DataTable(ItemGroup);
            result.Columns.Add("OsCislo", typeof(decimal));
            result.Columns.Add("Foto", typeof(string));
            string lcmSQL = "SELECT os_cislo, foto FROM fotografie";


            if (!String.IsNullOrEmpty(SearchCondition?.SQlWhereClauseWithoutParams))
            {
                lcmSQL += $" WHERE {SearchCondition?.SQlWhereClauseWithoutParams}";
            }

            using (IDataReader dr = Data.SqlPrikaz.ExecuteReader(lcmSQL))
            {
                while (dr.Read())
                {
                    DataRow row = result.NewRow();
                    decimal ldOsCislo = GetNullOrData.GetDecimal(dr, "os_cislo", decimal.Zero);
                    row["OsCislo"] = ldOsCislo;

                    byte[] blob = GetNullOrData.GetBlob(dr, "foto", null);
                    // Resizing needs both limits; a single limit on its own is ignored.
                    if (lOptionMaxWidth != null && lOptionMaxHeight != null)
                    {
                        blob = ResizeJpg(blob, lOptionMaxWidth.Value, lOptionMaxHeight.Value);
                    }

                    // Rows with an empty byte array are not added, which also drops photos whose
                    // resize failed.
                    if (blob.Length > 0) // Bez fotky - záznam se nepřidává
                    {
                        string lBlob = Convert.ToBase64String(blob);
                        row["Foto"] = lBlob;
                        result.Rows.Add(row);
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// 'Zmenší' JPG (uloží jako jpg) do jiných rozměrů
        /// </summary>
        public static byte[] ResizeJpg(byte[] aOriginal, int aWidth, int aHeight)
        {
            try
            {
                MemoryStream lNewFile = new MemoryStream();
                bool lIsResized = false;
                // Decoding bytes that are not an image throws, which leads to the catch and an
                // empty result.
                Bitmap lEditableOriginal = new Bitmap(new MemoryStream(aOriginal));

                /** Pokud fotka obsahuje menší rozměry - nesahá se na ní*/
                if(lEditableOriginal.Width > aWidth ||
                    lEditableOriginal.Height > aHeight)
                {
                    lIsResized = true; // Je větší - musí se zmenšit
                }

                // An image within both limits, such as 150 x 100 against limits of 200 x 200, is
                // returned as the original bytes without re-encoding.
                if (!lIsResized)
                {
                    lEditableOriginal.Dispose();
                    return aOriginal; // Beze změn
                }

                /** Úprava  */
                using (Bitmap lNewPicture = new Bitmap(aWidth, aHeight))
                {
                    using (Graphics lPainter = Graphics.FromImage(lNewPicture))
                    {
                        // Draws into exactly aWidth by aHeight, so the aspect ratio is not kept.
                        // For example, 800 x 600 with limits of 200 x 200 becomes 200 x 200.
                        lPainter.DrawImage(lEditableOriginal, 0, 0, aWidth, aHeight);
                    }

                    /// Codec pro JPG
                    var lJpgEncoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(ie => ie.MimeType == "image/jpeg");
                    var lMyEncoderParameters = new EncoderParameters(1);
                    // Quality 100 is the highest JPEG quality setting.
                    lMyEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                    lNewPicture.Save(lNewFile, lJpgEncoder, lMyEncoderParameters);
                }
                lEditableOriginal.Dispose();
                return lNewFile.ToArray();
            }
            catch
            {
                // Any failure during decoding, drawing or saving yields an empty array.
                return new MemoryStream().ToArray(); // Nic
            }
        }
    }
}
