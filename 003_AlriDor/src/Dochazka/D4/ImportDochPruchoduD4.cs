/*
 * Imports one attendance pass into both hr_pruchody and dch_casy, then recalculates the employee's
 * monthly summary tables. ImportDochPruchodu parses the pass time and resolves the employment
 * number. It maps the incoming code to a currently valid attendance code through GetNovyDochKod.
 * It then adjusts the dch_casy time by clamping it to configured bounds, applying per-employee
 * rounding and adding a one-second offset for non-departure codes. Before inserting, any dch_casy
 * row for the same person, employment and minute is deleted; hr_pruchody is inserted first because
 * its id is stored on the dch_casy row. Errors are reported through OnZaznam before an exception
 * is thrown.
 */
using ExpressionEvaluator;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.ZakSpec.DochImportPruchodu;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using static AlriDor.ZakSpec.DochImportPruchodu.DochImportPruchodu;

namespace AlriDor.Dochazka.D4
{
    public class ImportDochPruchoduD4 : ASUlohaAbstract
    {
        /// <summary>
        /// The body is empty, so running this task imports nothing; the work happens only when
        /// ImportDochPruchodu is called.
        /// </summary>
        public override void Run()
        {
        }

        /// <summary>
        /// Within this class it is called only on error paths, just before an exception is thrown,
        /// so subscribers learn about a failure even though the caller also receives the exception.
        /// </summary>
        protected virtual void OnZaznam(ProcessZaznamArgs args)
        {
            // Event subscribers are notified first; the task progress message built below is
            // raised afterwards through OnUlohaRunning.
            ProcessZaznamEvent?.Invoke(this, args);

            string message = string.Empty;
            if (string.IsNullOrEmpty(args.Chyba))
            {
                message = "OK";
            }
            else
            {
                message = "ERROR " + args.Chyba;
            }


            // The message joins the attendance type, the hr_pruchody and dch_casy records, and
            // "OK" or "ERROR " followed by the error text.
            ASUlohaArgs ulohaargs = new ASUlohaArgs
            {
                EventName = "ZapisZaznamu",
                Time = DateTime.Now,
                Message = string.Format("{0} zapis hr_pruchodu: {1}, dch_casy={2} ", args.Dochazka, args.HrPruchod, args.DchPruchod) + message
            };

            OnUlohaRunning(ulohaargs);
        }

        /// <summary>
        /// Receives the partly filled records and the error text each time OnZaznam runs.
        /// </summary>
        public event ProcessZaznam ProcessZaznamEvent;

        /// <summary>
        /// Returns the codes from dch_kody with no end date or an end date of today or later;
        /// GetNovyDochKod accepts a resulting code only if it is in this list.
        /// </summary>
        private List<int> GetDchKody()
        {
            List<int> result = new List<int>();

            string cmdTxt = @"
                SELECT vyr_kod 
                FROM dch_kody 
                WHERE platnost_do IS NULL 
                    OR platnost_do>=@dnes";

            var par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "dnes", DbType.Date, DateTime.Now.Date);
            using (var reader = (IDataReader)SqlPrikaz.ExecuteReader(cmdTxt, ref par))
            {
                while (reader.Read())
                {
                    // A NULL vyr_kod is read as 0 and added to the list.
                    result.Add((int)GetNullOrData.GetInt32(reader, 0, 0));
                }
            }

            return result;
        }

        /// <summary>
        /// Import jednoho záznamu docházky do dch_casy a hr_pruchody
        /// </summary>
        /// <param name="aDatumCas">Datum a čas ve formátu "yyyy-MM-dd HHmmss"</param>
        /// <param name="aOsCislo">Osobní číslo pracovníka</param>
        /// <param name="aCisloPom">Číslo pracovního poměru, pokud je null, dohledá se</param>
        /// <param name="aPuvDochKod">Docházkový kód</param>
        /// <param name="aNazevZarizeni">Text uložený v hr_pruchody sloupec PAR2</param>
        /// <param name="aIdZaznamu">Id záznamu v aplikaci, kterou docházka importuje</param>
        public int ImportDochPruchodu(decimal aOsCislo, string aPuvDochKod, string aDatumCas, short? aCisloPom = null, int? aIdZaznamu = null, string aNazevZarizeni = null, string aLongitude = null, string aLatitude = null, string aExtTerminal = null)
        {
            // This runs before the try block, so a string not matching "yyyy-MM-dd HHmmss" exactly
            // escapes as the parser's own exception rather than the wrapped one below.
            var casPruchodu = DateTime.ParseExact(aDatumCas, "yyyy-MM-dd HHmmss", null);

            HrPruchody hrPruchodData = new HrPruchody();
            Dch_Casy.Str_Dch_Casy dchCasData = new Dch_Casy.Str_Dch_Casy();
            try
            {
                TimeSpan tmpSpan;
                TimeSpan? minCasPruchodu = null;
                TimeSpan? maxCasPruchodu = null;
                // If either parameter is missing or unparsable, that bound stays null and no
                // clamping happens on that side.
                if (TimeSpan.TryParse(Parametry.ParametrCti("MinCasPruchodu"), out tmpSpan))
                    minCasPruchodu = tmpSpan;
                if (TimeSpan.TryParse(Parametry.ParametrCti("MaxCasPruchodu"), out tmpSpan))
                    maxCasPruchodu = tmpSpan;

                bool defaultOperace = false;
                // Only the exact value "a" switches on the default operation passed to
                // Dch_Casy.DbInsert.
                if (Parametry.ParametrCti("ImportStartProces") == "a")
                    defaultOperace = true;

                //naplnemé data um hr_pruchody
                hrPruchodData.OsCislo = aOsCislo;
                hrPruchodData.DatumCas = casPruchodu;

                short cisloPom;
                if (aCisloPom != null)
                {
                    hrPruchodData.CisloPom = aCisloPom.Value;
                    cisloPom = aCisloPom.Value;
                }
                else
                {
                    // Platny_Pomer returning -1 means no valid employment on the pass date; that
                    // case is reported and aborts the import.
                    cisloPom = (short)Prac_pom.Platny_Pomer(hrPruchodData.OsCislo, hrPruchodData.DatumCas.Date);
                    if (cisloPom != -1)
                        hrPruchodData.CisloPom = cisloPom;
                    else
                    {
                        OnZaznam(new ProcessZaznamArgs
                        {
                            DchPruchod = dchCasData,
                            HrPruchod = hrPruchodData,
                            Dochazka = DochazkaNameOrUloha.NeznamyTyp,
                            Chyba = string.Format("Nepodařilo se zjistit číslo pomeru pracovníka, {0}.)", cisloPom)
                        });
                        // This exception is caught by the outer catch and rethrown with the common
                        // prefix.
                        throw new ArgumentException("Nepodařilo se zjistit číslo pomeru pracovníka", "CisloPom");
                    }
                }
                hrPruchodData.TypPruchodu = aPuvDochKod.ToString();
                hrPruchodData.Dochazka = DochazkaNameOrUloha.NeznamyTyp;
                // The records passed here are still mostly empty, so a conversion error is
                // reported with only the fields set so far.
                hrPruchodData.DchKod = GetNovyDochKod(aPuvDochKod.ToString(), dchCasData, hrPruchodData);

                if (aIdZaznamu != null) hrPruchodData.Par1 = aIdZaznamu.Value.ToString();

                if (!string.IsNullOrWhiteSpace(aNazevZarizeni))
                    hrPruchodData.Par2 = aNazevZarizeni;
                if (!string.IsNullOrWhiteSpace(aLatitude))
                    hrPruchodData.Latitude = aLatitude;
                if (!string.IsNullOrWhiteSpace(aLongitude))
                    hrPruchodData.Longitude = aLongitude;
                // The external terminal is the only optional value copied to both records.
                if (!string.IsNullOrWhiteSpace(aExtTerminal))
                {
                    hrPruchodData.ExtTerminal = aExtTerminal;
                    dchCasData.ExtTerminal = aExtTerminal;
                }
                dchCasData.Os_cislo = hrPruchodData.OsCislo;
                dchCasData.Cislo_pom = hrPruchodData.CisloPom;
                dchCasData.Kod = hrPruchodData.DchKod;
                dchCasData.Prac_str = Prac_pom.Get_prac_str(dchCasData.Os_cislo, dchCasData.Cislo_pom);
                dchCasData.Operace = "t";
                dchCasData.Uzivatel = "import";
                dchCasData.Cas = casPruchodu;
                // Drops the seconds, e.g. 07:08:45 becomes 07:08:00, so the clamping and rounding
                // below work on whole minutes.
                dchCasData.Cas = dchCasData.Cas.AddSeconds(0 - dchCasData.Cas.Second);
                // pokud je nadefinováno přičeme minimální/maximální čas průchodu.
                if (minCasPruchodu.HasValue)
                    if (minCasPruchodu > dchCasData.Cas.TimeOfDay)
                        dchCasData.Cas = new DateTime(dchCasData.Cas.Year, dchCasData.Cas.Month, dchCasData.Cas.Day, minCasPruchodu.Value.Hours, minCasPruchodu.Value.Minutes, 0);
                // Clamping to the maximum mirrors the minimum above and also yields zero seconds,
                // e.g. with MaxCasPruchodu 22:00 a pass at 22:37 becomes 22:00:00; a time inside
                // both bounds is left as it is.
                if (maxCasPruchodu.HasValue)
                    if (maxCasPruchodu < dchCasData.Cas.TimeOfDay)
                        dchCasData.Cas = new DateTime(dchCasData.Cas.Year, dchCasData.Cas.Month, dchCasData.Cas.Day, maxCasPruchodu.Value.Hours, maxCasPruchodu.Value.Minutes, 0);


                // The employee's attendance model is looked up for the first day of the month of
                // the adjusted time.
                ParDoch modelZam = ModelyPdZam.ModelProZamStruct(aOsCislo, (short)cisloPom, new DateTime(dchCasData.Cas.Year, dchCasData.Cas.Month, 1));

                // Arrival rounding applies to every code except the departure code, and only when
                // the model has a positive PrichodZaokr.
                if (modelZam.PrichodZaokr!=null && modelZam.PrichodZaokr > 0 && Globals.DchKody.KodOdchod != dchCasData.Kod)
                {
                    var zao = FunkceD4.ZaokrouhleniPruchoduGetSettings(modelZam.PrichodZaokr.Value);
                    dchCasData.Cas = dchCasData.Cas.RemoveSeconds().RoundToUpMinute(zao.min, zao.krat5);
                }
                // Departure rounding is the counterpart: it applies only to the departure code and
                // only with a positive OdchodZaokr.
                if (modelZam.OdchodZaokr != null && modelZam.OdchodZaokr > 0 && Globals.DchKody.KodOdchod == dchCasData.Kod)
                {
                    //zaokrouhli průchod odchodem
                    var zao = FunkceD4.ZaokrouhleniPruchoduGetSettings(modelZam.OdchodZaokr.Value);
                    dchCasData.Cas = dchCasData.Cas.RemoveSeconds().RoundToDownMinute(zao.min, zao.krat5);
                }

                var parDoch = new ParametryDochazky();
                if (!parDoch.IsKodOdchod(hrPruchodData.DchKod))
                {
                    // Non-departure passes end up at second :01 and departures at :00; the
                    // duplicate delete compares only up to the minute, so it matches either.
                    dchCasData.Cas = dchCasData.Cas.AddSeconds(1);
                }

                // Removing any row for the same person, employment and minute before inserting
                // means re-importing a pass replaces it instead of adding a second one.
                DeleteStejnyZaznamDchCasy(dchCasData);
                // hr_pruchody must be inserted before dch_casy because the id returned here links
                // the dch_casy row to it.
                dchCasData.HrPruchodyId = hrPruchodData.DbInsert();
                Dch_Casy.DbInsert(dchCasData, true, defaultOperace);

                // The summary month comes from the original pass time, not from the adjusted
                // dch_casy time.
                var datum = new DateTime(casPruchodu.Year, casPruchodu.Month, 1);
                var doch = new DochazkaD4(aOsCislo, cisloPom, datum);

                doch.SaveDchSumacniTabulky();

                // The only success result is 1; every failure leaves through an exception.
                return 1;
            }
            catch (Exception ex)
            {
                // Callers always receive a plain Exception whose message is this prefix followed
                // by the original message.
                throw new Exception("Chyba při vkládání průchodu do docházky. "+ex.Message);                
            }
        }

        /// <summary>
        /// Conversion takes priority: a value from the "DCH KÓDY" conversion table is used when
        /// present, and the original code is used only when no conversion exists; in both cases the
        /// result must be in GetDchKody. For example, a code "P1" converted to "2" yields 2, and an
        /// unconverted "3" yields 3.
        /// </summary>
        public int GetNovyDochKod(string puvodniKod, Dch_Casy.Str_Dch_Casy strDchCasy, HrPruchody hrPruchody)
        {
            if (string.IsNullOrEmpty(puvodniKod))
                throw new ArgumentException("Parametr puvodniKod obsahuje prázdný řetězec");

            List<int> prirazenePracovniKody = GetDchKody();

            string konverzeKlic = "DCH KÓDY";
            var parKonverze = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parKonverze, "klic", DbType.String, konverzeKlic);
            SqlPrikaz.AddInParametr(parKonverze, "kod", DbType.String, puvodniKod.SafeTrim());
            string novyKod = string.Empty;
            // sf_konverze_get is called with the conversion key and the trimmed original code; a
            // missing row or NULL result leaves novyKod empty.
            using (var reader = (IDataReader)SqlPrikaz.ExecuteReader("SELECT dbo.sf_konverze_get(@klic, @kod , 0, null)", ref parKonverze))
            {
                if (reader.Read() && !reader.IsDBNull(0))
                    novyKod = Convert.ToString(reader.GetValue(0)) ?? string.Empty;
            }
            novyKod = novyKod.Trim();

            // This if has no braces; the whole if/else below is its body, so the original-code
            // path after it runs only when no conversion was found.
            if (!string.IsNullOrEmpty(novyKod))

                if (!short.TryParse(novyKod, out short novyNumDchKod))
                {
                    OnZaznam(new ProcessZaznamArgs { DchPruchod = strDchCasy, HrPruchod = hrPruchody, Dochazka = DochazkaNameOrUloha.NeznamyTyp, Chyba = "Konverze kódu. Pro klíč " + konverzeKlic + ", kód " + novyKod + " je zadán v konverzní tabulce, ale nelze jej konvertovat na short" });
                    throw new Exception("Konverze kódu. Pro klíč " + konverzeKlic + ", kód " + novyKod + " je zadán v konverzní tabulce, ale nelze jej konvertovat na short");
                }
                else
                {
                    // A converted value that parses as a short but is not a valid code falls
                    // through to the report and the throw after it.
                    if (prirazenePracovniKody.Contains(novyNumDchKod))
                        return novyNumDchKod;
                    else
                        OnZaznam(new ProcessZaznamArgs { DchPruchod = strDchCasy, HrPruchod = hrPruchody, Dochazka = DochazkaNameOrUloha.NeznamyTyp, Chyba = string.Format("Konverze kódu. Pro klíč {0}, došlo k pokusu konvertovat z kódu {1} na kód {2}, který není v číselníku docházkových kódů", konverzeKlic, puvodniKod, novyNumDchKod) });
                    throw new Exception(string.Format("Konverze kódu. Pro klíč {0}, došlo k pokusu konvertovat z kódu {1} na kód {2}, který není v číselníku docházkových kódů", konverzeKlic, puvodniKod, novyNumDchKod));
                }


            // Without a conversion, the original code itself must be numeric.
            if (!int.TryParse(puvodniKod.SafeTrim(), out int novyDochKod))
            {
                OnZaznam(new ProcessZaznamArgs { DchPruchod = strDchCasy, HrPruchod = hrPruchody, Dochazka = DochazkaNameOrUloha.NeznamyTyp, Chyba = "Na docházkový kód " + puvodniKod + " není nastavena konverze. Pro klíč " + konverzeKlic + ", typ_akce= " + puvodniKod + " musí obsahovat numerickou hodnotu" });
                throw new Exception("Konverze kódu. Pro klíč " + konverzeKlic + ", typ_akce= " + puvodniKod + " musí obsahovat numerickou hodnotu");
            }
            // A numeric original code must also be currently valid, otherwise the import fails
            // below.
            if (prirazenePracovniKody.Contains(novyDochKod))
                return novyDochKod;

            OnZaznam(new ProcessZaznamArgs { DchPruchod = strDchCasy, HrPruchod = hrPruchody, Dochazka = DochazkaNameOrUloha.NeznamyTyp, Chyba = "Původní kód nebyl nalezev v číselníku docházkových kódů." });
            throw new Exception("Konverze kódu. Klíč " + konverzeKlic + ", docházkový kód " + puvodniKod + " není v číselníku docházkových kódů a ani na něj není nastavena konverze");
        }

        /// <summary>
        /// Deletes dch_casy rows for the same person and employment whose time matches to the
        /// minute, ignoring seconds.
        /// </summary>
        private void DeleteStejnyZaznamDchCasy(Dch_Casy.Str_Dch_Casy strDchCasy)
        {
            // The C# substrings at zero-based positions 11 and 13 correspond to the SQL one-based
            // positions 12 and 14. For example, a time of 07:08:01 gives hour "07" and minute
            // "08", so the query expects cas to render in the same "yyyy-MM-dd HHmm" layout.
            string d1 = strDchCasy.Cas.ToString("yyyy-MM-dd HHmmss");
            var cmdTxt = @"
                DELETE
                FROM dch_casy
                WHERE os_cislo = @os_cislo
                    AND cislo_pom = @cislo_pom
                    AND LEFT(cas, 10) = @formCasDate
                    AND SUBSTRING(cas, 12, 2) = @formCasHour
                    AND SUBSTRING(cas, 14, 2) = @formCasMinute";

            var par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "os_cislo", DbType.Decimal, strDchCasy.Os_cislo);
            SqlPrikaz.AddInParametr(par, "cislo_pom", DbType.Int16, strDchCasy.Cislo_pom);
            SqlPrikaz.AddInParametr(par, "formCasDate", System.Data.DbType.String, d1.Substring(0, 10));
            SqlPrikaz.AddInParametr(par, "formCasHour", System.Data.DbType.String, d1.Substring(11, 2));
            SqlPrikaz.AddInParametr(par, "formCasMinute", System.Data.DbType.String, d1.Substring(13, 2));
            // The attendance code is not in the condition, so a row at the same minute is removed
            // whatever its code.
            SqlPrikaz.ExecuteNonQuery(cmdTxt, ref par, true);
        }
    }
}
