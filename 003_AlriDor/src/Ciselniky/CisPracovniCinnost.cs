/*
 * Builds work descriptions from katalog_praci, where each code and class has numbered points (bod)
 * in several catalogue versions. PopisCinnosti joins the texts of all points, or of selected
 * points, into one newline-separated string. Ciselnik lists the points of a code and class as
 * hodnota/text pairs. Both pick the version from a date, "2011" for years before 2018 and "2018"
 * otherwise, and the shorter overloads use today's date. Both throw a NoticeException when the
 * chosen version contains no rows at all.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Funkce/metody pro obsluhu číselníku Pracovní činnost.
    /// </summary>
    public class CisPracovniCinnost
    {
        /// <summary>
        /// Popis činnosti z katalog_praci
        /// </summary>
        /// <param name="kod">Kod</param>
        /// <param name="trida">Trida</param>
        /// <param name="body">Pole bodu</param>
        /// <returns></returns>
        public static string PopisCinnosti(string kod, string trida, string[] body)
        {
            return PopisCinnosti(kod, trida, body, DateTime.Now.Date);
        }

        /// <summary>
        /// Popis činnosti z katalog_praci
        /// </summary>
        /// <param name="kod">Kod</param>
        /// <param name="trida">Trida</param>
        /// <param name="body">Pole bodu</param>
        /// <param name="datumVerze">Datum verze katalogu prací</param>
        /// <returns></returns>
        public static string PopisCinnosti(string kod, string trida, string[] body, DateTime datumVerze)
        {
            string popisCinnosti = string.Empty;
            // When kod or trida is null, no query runs and the method returns null. body must not
            // be null whenever both are given, because its Length is read.
            if (kod != null && trida != null)
            {
                kod = kod.Trim();
                trida = trida.Trim();
                // No points, or a single empty entry, means the whole description: every point of
                // the code and class, in bod order.
                if (body.Length == 0 || (body.Length == 1 && string.IsNullOrEmpty(body[0])))
                {
                    const string str = @"SELECT popis FROM katalog_praci WHERE verze = @verze AND kod = @kod AND trida = @trida ORDER BY bod";
                    ParametryPrikazu pm = new ParametryPrikazu
                    {
                        new VelmeZo("verze",datumVerze.Year<2018?"2011":"2018",DbType.String),
                        new VelmeZo("kod",kod,DbType.String),
                        new VelmeZo("trida",trida,DbType.String)
                    };
                    // Each returned text is trimmed and appended on a new line, so points with
                    // texts "A" and "B" give "A\nB".
                    foreach (string polozka in SqlPrikaz.ExecuteScalarList<string>(str, "", ref pm, true))
                    {
                        string item = polozka;
                        // An empty text leads to a check of whether the version has any rows at
                        // all. Only then is it an error; otherwise the empty point is skipped.
                        if (!string.IsNullOrEmpty(item))
                        {
                            item = item.Trim();
                            if (string.IsNullOrEmpty(popisCinnosti))
                                popisCinnosti = item;
                            else
                                popisCinnosti = popisCinnosti + "\n" + item;
                        }
                        else if (SqlPrikaz.ExecuteScalar<int>(@"SELECT COUNT(*) FROM katalog_praci WHERE verze = @verze", ref pm) == 0)
                            throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Pravděpodobně nejsou naplněny číselníky „Povolání dle MPSV ČR“ a „Katalog prací dle MPSV ČR“. Číselníky naplníte v aplikaci PeltaTix (Pis/Popisy pracovních míst/Číselníky) v každém z číselníků tlačítkem „Naplnit data pro KS portál“.%]"));
                    }
                }
                else
                {
                    // Points are queried one by one in the order given, and entries that do not
                    // parse as a short are skipped. For example, {"2", "x", "5"} reads only points
                    // 2 and 5.
                    foreach (string sBod in body)
                    {
                        short bod;
                        if (short.TryParse(sBod, out bod))
                        {
                            const string str = @"SELECT popis FROM katalog_praci WHERE verze = @verze AND kod = @kod AND trida = @trida AND bod = @bod";
                            ParametryPrikazu pm = new ParametryPrikazu
                            {
                                new VelmeZo("verze",datumVerze.Year<2018?"2011":"2018",DbType.String),
                                new VelmeZo("kod",kod,DbType.String),
                                new VelmeZo("trida",trida,DbType.String),
                                new VelmeZo("bod",bod,DbType.Int16)
                            };
                            // A missing point yields an empty text, which is skipped unless the
                            // whole version is empty.
                            string item = SqlPrikaz.ExecuteScalar<string>(str, "", ref pm).Trim();
                            if (!string.IsNullOrEmpty(item))
                            {
                                item = item.Trim();
                                if (string.IsNullOrEmpty(popisCinnosti))
                                    popisCinnosti = item;
                                else
                                    popisCinnosti = popisCinnosti + "\n" + item;
                            }
                            else if (SqlPrikaz.ExecuteScalar<int>(@"SELECT COUNT(*) FROM katalog_praci WHERE verze = @verze", ref pm) == 0)
                                throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Pravděpodobně nejsou naplněny číselníky „Povolání dle MPSV ČR“ a „Katalog prací dle MPSV ČR“. Číselníky naplníte v aplikaci PeltaTix (Pis/Popisy pracovních míst/Číselníky) v každém z číselníků tlačítkem „Naplnit data pro KS portál“.%]"));
                        }
                    }
                }
            }
            // When nothing was collected, the result is null rather than an empty string; a
            // non-empty result is trimmed once more.
            if (string.IsNullOrEmpty(popisCinnosti))
                return null;
            else
                return popisCinnosti.Trim();
        }

        /// <summary>
        /// Bod a popis z katalog_praci
        /// </summary>
        /// <param name="kod">Kod</param>
        /// <param name="trida">Trida</param>
        /// <returns></returns>
        public static DataTable Ciselnik(string kod, string trida)
        {
            return Ciselnik(DateTime.Now.Date, kod, trida);
        }

        /// <summary>
        /// Bod a popis z katalog_praci
        /// </summary>
        /// <param name="kod">Kod</param>
        /// <param name="trida">Trida</param>
        /// <returns></returns>
        public static DataTable Ciselnik(DateTime datumVerze, string kod, string trida)
        {
            // Unlike PopisCinnosti, this method passes kod and trida to the query without trimming
            // them.
            string str = @"SELECT bod, popis FROM katalog_praci WHERE verze = @verze AND kod = @kod AND trida = @trida ORDER BY bod";
            ParametryPrikazu pm = new ParametryPrikazu
            {
                new VelmeZo("verze",datumVerze.Year<2018?"2011":"2018",DbType.String),
                new VelmeZo("kod",kod,DbType.String),
                new VelmeZo("trida",trida,DbType.String)
            };


            // Each row becomes hodnota = bod as text and text = "bod - popis", with a null bod
            // read as 0. For example, bod 3 with popis "Cleaning" gives "3 - Cleaning".
            DataTable dtz = SqlPrikaz.ExecuteCommand(str, true, ref pm).AsEnumerable()
                .Select(radek => new { hodnota = GetNullOrData.GetInt16(radek["bod"], (short)0).ToString(), text = GetNullOrData.GetInt16(radek["bod"], (short)0).ToString() + " - " + GetNullOrData.GetString(radek["popis"], true) }).ToDataTable();
            // An empty list is an error only when the version itself has no rows; a code or class
            // without points in a filled version returns an empty table.
            if (dtz.Rows.Count == 0 && SqlPrikaz.ExecuteScalar<int>(@"SELECT COUNT(*) FROM katalog_praci WHERE verze = @verze", ref pm) == 0)
                throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Pravděpodobně nejsou naplněny číselníky „Povolání dle MPSV ČR“ a „Katalog prací dle MPSV ČR“. Číselníky naplníte v aplikaci PeltaTix (Pis/Popisy pracovních míst/Číselníky) v každém z číselníků tlačítkem „Naplnit data pro KS portál“.%]"));
            return dtz;
        }
    }
}
