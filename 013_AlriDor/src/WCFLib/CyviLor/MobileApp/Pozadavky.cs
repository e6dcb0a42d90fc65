/*
 * Builds request lists for the mobile app. Each method fills a CyviLor_Parameters for item group
 * SeznamPozadavku with its own JSON options and column list. It then fetches a DataTable through
 * the caller-supplied func_dataRequest delegate and returns the table as JSON via BelvaRia with
 * Microsoft date format. All three methods share _upravaPoNacteni, which drops rows outside the
 * requested range, sorts them by DatumOd descending and rewrites the Text of absence rows.
 */
using AlriDor.Extensions;
using AlriDor.PriveNor;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace WCFLib.CyviLor.MobileApp
{
    public class Pozadavky
    {

        #region GetPozadavkyKReseni

        public static string GetPozadavkyKReseni
            (decimal adc_os_cislo,
            DateTime datumod,
            DateTime datumdo,
            string verification,
            Func<AlriDor.AS.WCF.CyviLor_Parameters, string, DataTable> func_dataRequest)
        {
            // 1) Priprava Dat
            var dod = datumod.PrvniDen().Date;
            var ddo = datumdo.PosledniDen().Date;

            BelvaRia wBelvaRia = new BelvaRia(APIType.CyviLor, "");
            AlriDor.AS.WCF.CyviLor_Parameters param = new AlriDor.AS.WCF.CyviLor_Parameters();
            param.ItemGroup = "SeznamPozadavku";
            param.Items = "OsCislo,IdPoz,Typ, Text, DatumOd, DatumDo, PulDen, Stav, Typp, Jmeno, Prijmeni";
            // The options are a hand-built JSON array of one-key objects. In yyyy-MM-dd 000000 the
            // zeros are no date specifier, so they are copied literally, and the concatenation
            // leaves a space before each closing quote.
            param.JsonOptions =
                "[{\"PozadavkyOsCisloZpr\":\"" + adc_os_cislo.ToString() + "\"}" +
                                            ",{\"PozadavkyZadatel\":\"kvyrizeni\"}" +
                                            ",{\"PozadavkyTypy\":\"dovol,absence,sluzc\"}" +
                                            ",{\"DatumOd\":\"" + datumod.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"DatumDo\":\"" + datumdo.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            " ]";

            // The delegate does the data access. The post-processing below needs the returned
            // table to have DatumOd, DatumDo, Text and Typp columns.
            var table = func_dataRequest(param, verification);

            // The table is passed by ref because filtering and sorting replace it with new
            // DataTable instances.
            _upravaPoNacteni(ref table, datumod,datumdo);

            return wBelvaRia.GetJson(table, DateFormatHandling.MicrosoftDateFormat);
        }

        #endregion

        #region GetMyPozadavky

        public static string GetMyPozadavky(
            decimal adc_os_cislo,
            DateTime datumod,
            DateTime datumdo,
            string verification,
            Func<AlriDor.AS.WCF.CyviLor_Parameters, string, DataTable> func_dataRequest)
        {
            // 1) Priprava Dat
            var dod = datumod.PrvniDen().Date;
            var ddo = datumdo.PosledniDen().Date;

            BelvaRia wBelvaRia = new BelvaRia(APIType.CyviLor, "");
            AlriDor.AS.WCF.CyviLor_Parameters param = new AlriDor.AS.WCF.CyviLor_Parameters();
            param.ItemGroup = "SeznamPozadavku";
            // Unlike the other two lists, these options send the number under both OsCisla and
            // PozadavkyOsCisloZpr, add ObdobiOd and ObdobiDo, and take their dates from dod and
            // ddo.
            param.JsonOptions = 
                "[{\"OsCisla\":\"" + adc_os_cislo.ToString() + "\"}" +
                ",{\"PozadavkyOsCisloZpr\": \"" + adc_os_cislo.ToString() + "\"},{\"PozadavkyZadatel\":\"mepozadavky\"}" +
                                            ",{\"PozadavkyTypy\":\"dovol,absence,sluzc\"}" +
                                            ",{\"DatumOd\":\"" + dod.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"DatumDo\":\"" + ddo.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"ObdobiOd\":\"" + dod.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"ObdobiDo\":\"" + ddo.ToString("yyyy-MM-dd 000000") + " \"}]";
            // Omits OsCislo, Jmeno and Prijmeni, so this JSON has fewer columns than the other two
            // lists.
            param.Items = "IdPoz,Typ, Text, DatumOd, DatumDo, PulDen, Stav, Typp";

            var table = func_dataRequest(param, verification);

            _upravaPoNacteni(ref table, datumod, datumdo);

            return wBelvaRia.GetJson(table, DateFormatHandling.MicrosoftDateFormat);
        }
        #endregion

        internal static string GetPozadavkyOstatnich(
            decimal adc_os_cislo,
            DateTime datumod,
            DateTime datumdo,
            string verification,
            Func<AlriDor.AS.WCF.CyviLor_Parameters, string, DataTable> func_dataRequest)
        {
            // 1) Priprava Dat
            var dod = datumod.PrvniDen().Date;
            var ddo = datumdo.PosledniDen().Date;

            BelvaRia wBelvaRia = new BelvaRia(APIType.CyviLor, "");
            AlriDor.AS.WCF.CyviLor_Parameters param = new AlriDor.AS.WCF.CyviLor_Parameters();
            param.ItemGroup = "SeznamPozadavku";
            // Requests only dovol and absence, with an extra PozadavkySysStavy option.
            param.JsonOptions = "[{\"PozadavkyOsCisloZpr\": \"" + adc_os_cislo.ToString() + "\"},{\"PozadavkyZadatel\":\"primy\"}" +
                                            ",{\"PozadavkyTypy\":\"dovol,absence\"}" +
                                            ",{\"DatumOd\":\"" + dod.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"DatumDo\":\"" + ddo.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"ObdobiOd\":\"" + dod.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"ObdobiDo\":\"" + ddo.ToString("yyyy-MM-dd 000000") + " \"}" +
                                            ",{\"PozadavkySysStavy\": \"o\"} ]";

            param.Items = "OsCislo,IdPoz,Typ, Text, DatumOd, DatumDo, PulDen, Stav, Typp, Jmeno, Prijmeni";

            var table = func_dataRequest(param, verification);

            _upravaPoNacteni(ref table, datumod,  datumdo);

            return wBelvaRia.GetJson(table, DateFormatHandling.MicrosoftDateFormat);
        }

        #region Upravy pozadavků

        private static void _upravaPoNacteni(ref DataTable atable, DateTime aod, DateTime ado)
        {
            // Filtering runs first so that the sort works on the reduced rows. ToTable then turns
            // the sorted view into a new table, and the text rewrite edits that copy.
            _filtrujPozadavkyPodleData(ref atable, aod, ado);
            atable.DefaultView.Sort = "DatumOd desc";
            atable = atable.DefaultView.ToTable();
            _upravTextPozadavku(ref atable);
        }

        private static void _filtrujPozadavkyPodleData(ref DataTable atable, DateTime aod, DateTime ado)
        {
            if (atable.Rows.Count > 0 ) {
                // Keeps a row when its span overlaps the range. For a range of day 10 to day 20, a
                // row from day 5 to day 12 stays and one from day 21 to day 25 goes.
                // Field<DateTime> needs both dates to be non-null in every row.
                var query = atable.AsEnumerable()
                        .Where(aa => aa.Field<DateTime>("DatumOd") <= (ado)
                           && aa.Field<DateTime>("DatumDo") >= aod);
                // Kdyz je na to nejake query stavene tak to zkopirujem
                if (query.Any())
                {
                    // CopyToDataTable throws on an empty sequence, hence the Any check.
                    atable = query.CopyToDataTable();
                }
                else {
                    // With no match, the table is cleared rather than replaced, so its columns
                    // remain for the sort on DatumOd.
                    atable.Clear();
                }
            } 
        }

        private static void _upravTextPozadavku(ref DataTable table)
        {
            // Select returns rows of this same table, so setting Text edits it in place. Rows of
            // other Typp values keep their Text.
            var rows = table.Select("Typp='absence'");
            for (int i = 0; i < rows.Count(); i++)
            {
                string wText = string.Empty;
                DateTime? wDatumDo = null;

                string wNepritomnostTyp = string.Empty;
                if (rows[i]["Text"] != DBNull.Value)
                {
                    wNepritomnostTyp = rows[i]["Text"].ToString();
                }

                DateTime wDatumOd = Convert.ToDateTime(rows[i]["DatumOd"]);
                if (rows[i]["DatumDo"] != DBNull.Value)
                {
                    wDatumDo = Convert.ToDateTime(rows[i]["DatumDo"]);
                }

                // A missing or equal DatumDo gives "od type"; otherwise the label is "od - do
                // type", using the current culture's short date. A null Text leaves a trailing
                // space.
                if (wDatumDo == null || wDatumDo == wDatumOd)
                {
                    wText = wDatumOd.ToString("d") + " " + wNepritomnostTyp;
                }
                else
                {
                    wText = wDatumOd.ToString("d") + " - " + wDatumDo.Value.ToString("d") + " " + wNepritomnostTyp;
                }

                rows[i]["Text"] = wText;
            }
        }
        #endregion

    }
}
