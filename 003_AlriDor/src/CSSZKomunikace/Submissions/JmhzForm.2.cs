/*
 * Builds the XML for one JMHZ submission package identified by idBaliku. CreateJmhz reads the
 * package header from jmhz_podani, then finds the package's forms in jmhz_formulare. It hands the
 * summary form (os_cislo -1, cislo_pom 1) to CreateJmhzSouhrn, the PVPOJ form (os_cislo -1,
 * cislo_pom 2) to CreateJmhzPvpoj, and each person form (os_cislo above 0) to CreateJmhzForm. The
 * two builders here load a form's item rows from jmhz_udaje into a dictionary keyed by item
 * number, copy the known items into the generated schema types, and attach a section only when it
 * holds some content. The assembled jmhzType is serialized with fixed namespace prefixes, stored
 * in the xml field and returned.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using eXmlForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class JmhzForm : IDisposable
    {
        /// <summary>
        /// Returns an empty string when the package has no jmhz_podani row. Throws when the built
        /// header has no content, or when the fill date or a summary date cannot be parsed.
        /// </summary>
        public string CreateJmhz(int idBaliku)
        {
            List<string> ListError = new List<string>();

            string sql = "SELECT guid_podani, var_symbol, typ_podani, obdobi, balik_cislo, baliku_celkem, formularu_vbaliku, formularu_celkem, vyplneno_kdy " +
             "FROM jmhz_podani " +
             "WHERE id_baliku = @id_baliku";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql,
            new ParametryPrikazu { new VelmeZo("id_baliku", idBaliku) }))
            {
                // Only the first matching row is read; any further rows for the same package are
                // ignored.
                if (reader.Read())
                {
                    string guid_podani = GetNullOrData.GetString(reader, "guid_podani", true);
                    string variabilni_symbol = GetNullOrData.GetString(reader, "var_symbol", true);
                    string typ_podani = GetNullOrData.GetString(reader, "typ_podani", true);
                    // DateTime.MinValue is the default for a missing period, and the period check
                    // further down tests for exactly that value.
                    DateTime obdobi = GetNullOrData.GetDateTime(reader, "obdobi", DateTime.MinValue);
                    short? balik_cislo = GetNullOrData.GetInt16(reader, "balik_cislo");
                    short? balik_celkem = GetNullOrData.GetInt16(reader, "baliku_celkem");
                    short? formular_vbaliku = GetNullOrData.GetInt16(reader, "formularu_vbaliku");
                    short? formularu_celkem = GetNullOrData.GetInt16(reader, "formularu_celkem");
                    string vyplneno_kdy = GetNullOrData.GetString(reader, "vyplneno_kdy", true);

                    var jmhzObject = new jmhzType();

                    //Hlavička
                    //Informace vendorovi
                    jmhzTypeVENDOR jmhzTypeVENDOR = new jmhzTypeVENDOR()
                    {
                        productName = "AlriDor",
                        productVersion = Globals.Verze
                    };
                    jmhzObject.VENDOR = jmhzTypeVENDOR;
                    jmhzTypeVENDOR = null;

                    //IDpodani
                    string idPodaniSql = "SELECT guid_podani FROM jmhz_podani WHERE id_baliku = @id_baliku";
                    var parametersIdPodani = new ParametryPrikazu { new VelmeZo("id_baliku", idBaliku) };
                    string idPodani = SqlPrikaz.ExecuteScalar(idPodaniSql, parametersIdPodani).ToString().SafeTrim();
                    parametersIdPodani.Clear();
                    parametersIdPodani = null;

                    //Data
                    podaniHlavickaType jmhzPodaniHlavicketType  = new podaniHlavickaType();

                    // The header's idPodani is set only from a non-empty result of the separate
                    // guid_podani query above.
                    if (!string.IsNullOrEmpty(idPodani))
                    {
                        jmhzPodaniHlavicketType.idPodani = idPodani;
                    }
                    else
                    {
                       ListError.Add("Chybí ID podání (10001)");
                    }

                    // Exact, case-sensitive comparison. Any other value, such as lowercase "r",
                    // leaves typPodani at the enum's default value.
                    if (typ_podani == "R")
                        jmhzPodaniHlavicketType.typPodani = typType.R;
                    else if (typ_podani == "O")
                        jmhzPodaniHlavicketType.typPodani = typType.O;
                    else if (typ_podani == "S")
                        jmhzPodaniHlavicketType.typPodani = typType.S;
                    else
                        ListError.Add("Chybně vyplněný typ podání (10007)");

                    if (!string.IsNullOrEmpty(variabilni_symbol))
                    {
                        jmhzPodaniHlavicketType.variabilniSymbol = variabilni_symbol;
                    }
                    else
                    {
                        ListError.Add("Chybí variabilní symbol");
                    }

                    if (obdobi != DateTime.MinValue)
                    {
                        // Month and year are written without padding, so a March period gives
                        // mesic "3".
                        jmhzPodaniHlavicketType.mesic = obdobi.Month.ToString().SafeTrim();
                        jmhzPodaniHlavicketType.rok = obdobi.Year.ToString().SafeTrim();
                    }
                    else
                    {
                        ListError.Add("Chybí měsíc nebo rok vykazovaného období (10010, 10011)");
                    }

                    if (!string.IsNullOrEmpty(vyplneno_kdy))
                    {
                        // vyplneno_kdy must match the pattern exactly: four-digit year, two-digit
                        // month and day, a literal T, and 24-hour time with seconds. Any other
                        // shape, including fractional seconds or a zone suffix, makes ParseExact
                        // throw FormatException, which aborts the whole method.
                        jmhzPodaniHlavicketType.datumVyplneni = DateTime.ParseExact(vyplneno_kdy, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        ListError.Add("Chybí datum vyplnění podání (10005)");
                    }

                    // Both tests are needed because for a null short? the != 0 test is true. A
                    // null or a 0 therefore leaves balikPoradi unset, while 3 becomes "3". The
                    // same pattern applies to the other counts below.
                    if (balik_cislo != 0 && balik_cislo != null)
                    {
                        jmhzPodaniHlavicketType.balikPoradi = balik_cislo.ToString();
                    }
                    else
                    {
                        ListError.Add("Chybí pořadové číslo balíku (10002)");
                    }

                    if (balik_celkem != 0 && balik_celkem != null)
                    {
                        jmhzPodaniHlavicketType.balikyPocet = balik_celkem.ToString();
                    }
                    else
                    {
                        ListError.Add("Chybí počet balíků v podání (10003)");
                    }

                    // The two form counts are filled only for submission types other than S.
                    if (!typ_podani.Contains("S"))
                    {
                        if (formular_vbaliku != 0 && formular_vbaliku != null)
                        {
                            jmhzPodaniHlavicketType.formularePocetVBaliku = formular_vbaliku.ToString();
                        }
                        else
                        {
                            ListError.Add("Chybí počet formulářů v balíku (10015)");
                        }

                        // A missing or zero total leaves formularePocetCelkem unset and adds no
                        // message.
                        if (formularu_celkem != 0 && formularu_celkem != null)
                        {
                            jmhzPodaniHlavicketType.formularePocetCelkem = formularu_celkem.ToString();
                        }
                    }
                    else
                    {
                        ListError.Add("Chybí celkový počet formulářů v podání (10488)");
                    }

                    // The header is attached only if XmlReflection finds some property set.
                    // Otherwise an exception is thrown, and the surrounding using still disposes
                    // the reader.
                    if (!XmlReflection.AreAllXmlPropertiesEmpty(jmhzPodaniHlavicketType))
                    {
                        jmhzObject.hlavicka = jmhzPodaniHlavicketType;
                        jmhzPodaniHlavicketType = null;
                    }
                    else
                    {
                        throw new Exception("Hlavička je prázdná");
                    }



                    //souhrn
                    string sqlSouhrnId = "SELECT id_formulare FROM jmhz_formulare WHERE id_baliku = @id_baliku AND os_cislo = -1 AND cislo_pom = 1";
                    var parametersSouhrn = new ParametryPrikazu { new VelmeZo("id_baliku", idBaliku) };
                    // When the query yields no value, HasValue is false and the souhrn element is
                    // left out of the document.
                    int? id_formulareSouhrn = SqlPrikaz.ExecuteScalar<int?>(sqlSouhrnId, null, ref parametersSouhrn);
                    parametersSouhrn.Clear();
                    parametersSouhrn = null;
                    if (id_formulareSouhrn.HasValue)
                    {
                        jmhzObject.souhrn = CreateJmhzSouhrn(id_formulareSouhrn);
                    }

                    //PVPOJ
                    string sqlPvpojId = "SELECT id_formulare FROM jmhz_formulare WHERE id_baliku = @id_baliku AND os_cislo = -1 AND cislo_pom = 2";
                    var parametersPvpoj = new ParametryPrikazu { new VelmeZo("id_baliku", idBaliku) };
                    // Same lookup as for the summary but with cislo_pom 2. With no matching form,
                    // PVPOJ stays unset.
                    int? id_formularePVPOJ = SqlPrikaz.ExecuteScalar<int?>(sqlPvpojId, null, ref parametersPvpoj);
                    parametersPvpoj.Clear();
                    parametersPvpoj = null;
                    if (id_formularePVPOJ.HasValue)
                    {
                        jmhzObject.PVPOJ = CreateJmhzPvpoj(id_formularePVPOJ);
                    }

                    //Formulare
                    string sqlFormulare = "SELECT id_formulare FROM jmhz_formulare WHERE id_baliku = @id_baliku AND os_cislo > 0";
                    // os_cislo > 0 selects only person forms, so the two os_cislo -1 forms handled
                    // above are not built a second time.
                    var parametersFormulare = new ParametryPrikazu {
                        new VelmeZo("id_baliku",DbType.Int32,idBaliku)};

                    var jmhzFormularOsobyType = new List<jmhzTypeFormularOsoby>();

                    using (IDataReader readerFormulare = SqlPrikaz.ExecuteReader(sqlFormulare, parametersFormulare))
                    {
                        while (readerFormulare.Read())
                        {
                            // Rows with a null id_formulare are skipped.
                            int? id_formulare = GetNullOrData.GetInt32(readerFormulare, "id_formulare");
                            if (id_formulare.HasValue)
                            {
                                try
                                {
                                    // Any exception from CreateJmhzForm is swallowed and that
                                    // person form is simply missing from the array, while the
                                    // remaining rows are still processed. One failing form
                                    // therefore does not stop the submission.
                                    jmhzFormularOsobyType.Add(CreateJmhzForm(id_formulare));
                                }
                                catch
                                { }
                            }
                        }
                    }

                    // With no person forms, formulareOsob stays unset instead of being an empty
                    // array.
                    if (jmhzFormularOsobyType.Count > 0)
                    {
                        jmhzObject.formulareOsob = jmhzFormularOsobyType.ToArray();
                        jmhzFormularOsobyType.Clear();
                        jmhzFormularOsobyType = null;
                        parametersFormulare.Clear();
                        parametersFormulare = null;
                     }


                    //Serializace

                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(jmhzType));
                    // The writer's output lands here. Disposing the XmlWriter at the end of its
                    // using block flushes the bytes before ToArray reads them.
                    MemoryStream memoryStream = new MemoryStream();
                    // UTF8Encoding(false) writes no byte order mark, so the string decoded below
                    // does not begin with a U+FEFF character. The XML declaration is kept and
                    // elements are indented.
                    XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
                    {
                        Encoding = new UTF8Encoding(false),
                        OmitXmlDeclaration = false,
                        Indent = true
                    };

                    // Supplying these prefix-to-namespace pairs makes the serializer use the n1,
                    // bt, so, pvpoj and form prefixes in the output instead of generating its own.
                    XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
                    xmlSerializerNamespaces.Add("n1", "http://schemas.cssz.cz/JMHZ/podani/1.0");
                    xmlSerializerNamespaces.Add("xs", "http://www.w3.org/2001/XMLSchema-instance");
                    xmlSerializerNamespaces.Add("bt", "http://schemas.cssz.cz/baseTypes/v2");
                    xmlSerializerNamespaces.Add("so", "http://schemas.cssz.cz/JMHZ/souhrn/1.0");
                    xmlSerializerNamespaces.Add("pvpoj", "http://schemas.cssz.cz/JMHZ/PVPOJ/1.0");
                    xmlSerializerNamespaces.Add("form", "http://schemas.cssz.cz/JMHZ/form/1.0");

                    using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, xmlWriterSettings))
                    {
                        xmlSerializer.Serialize(xmlWriter, jmhzObject, xmlSerializerNamespaces);
                    }

                    xml = Encoding.UTF8.GetString(memoryStream.ToArray());
                    // The serialized text is passed to EnsureRootXmlnsFirst together with the root
                    // element name n1:jmhz and the n1 namespace declaration. Its result becomes
                    // the stored and returned xml.
                    xml = EnsureRootXmlnsFirst(xml, "n1:jmhz", "xmlns:n1=\"http://schemas.cssz.cz/JMHZ/podani/1.0\"");


                    //uklid pameti
                    xmlSerializer = null;
                    memoryStream = null;
                    xmlWriterSettings = null;
                    xmlSerializerNamespaces = null;

                    ListError.Clear();
                    ListError = null;
                    guid_podani = null;
                    variabilni_symbol = null;
                    typ_podani = null;
                    balik_cislo = null;
                    balik_celkem = null;
                    formular_vbaliku = null;
                    formularu_celkem = null;
                    vyplneno_kdy = null;
                    jmhzObject = null;

                    // CompactOnce makes the next full blocking collection also compact the large
                    // object heap, after which the setting returns to default. The GC.Collect call
                    // forces that collection right away.
                    System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();

                    return xml;
                }//HasRow
                else
                {
                    // The same forced compacting collection runs on the empty-result path.
                    System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();

                    return "";
                }
            }//sql
        }//createXML

        /// <summary>
        /// Builds the summary section from one form's items. Single-valued items take the first
        /// value in their list, and each subsection is created or attached only when its items are
        /// present or its content is non-empty.
        /// </summary>
        public souhrnType CreateJmhzSouhrn(int? idForm)
        {
            String sqlSouhrn = "SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = ";
            // Rows are grouped by cis_polozky into lists of trimmed values in reader order. For
            // example, two rows with item 10214 give one key holding a two-element list.
            var souhrnUdajeDict1 = (from x in SqlPrikaz.ExecuteCommand(@sqlSouhrn + idForm.ToString()).ToList(new { cis_polozky = "", hodnota = "" }) select x).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList()) as Dictionary<string, List<string>>;
            // A key is dropped with all its values if any of its values is null, empty or
            // whitespace. So 10214 holding "X" and "  " disappears completely, and it does not
            // just lose the blank entry.
            var keysToRemove = (from kvp in souhrnUdajeDict1 where kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)) select kvp.Key).ToList();

            // Keys are gathered into a list first and removed afterwards, because removing entries
            // while enumerating the dictionary itself would throw.
            foreach (string key in keysToRemove)
            {
                souhrnUdajeDict1.Remove(key);
            }

            // dec is shared by all the TryParse calls below. A property is assigned only when its
            // own parse succeeds.
            decimal dec;

            //Sestava souhrn
            souhrnType souhrnUdajeObject = new souhrnType();

            //Daně 4.3
            if (souhrnUdajeDict1.ContainsKey("10034") || souhrnUdajeDict1.ContainsKey("10035"))
            {
                // Reached only when 10034 or 10035 is present, so the monthly tax section is never
                // attached empty.
                souhrnTypeDanUdajeMesic danUdaje = new souhrnTypeDanUdajeMesic();
                if (souhrnUdajeDict1.ContainsKey("10034"))
                {
                    danUdaje.danZalohaPoSleve = souhrnUdajeDict1["10034"].First();
                }

                if (souhrnUdajeDict1.ContainsKey("10035"))
                {
                    danUdaje.danBonus = souhrnUdajeDict1["10035"].First();
                }

                souhrnUdajeObject.danUdajeMesic = danUdaje;
                danUdaje = null;
            }

            //Daně roční 4.4
            if (souhrnUdajeDict1.ContainsKey("10036") || souhrnUdajeDict1.ContainsKey("10037"))
            {
                // Same pattern for the yearly tax items 10036 and 10037.
                souhrnTypeDanUdajeRok danUdajeRok = new souhrnTypeDanUdajeRok();
                if (souhrnUdajeDict1.ContainsKey("10036"))
                {
                    danUdajeRok.danPreplatek = souhrnUdajeDict1["10036"].First();
                }

                if (souhrnUdajeDict1.ContainsKey("10037"))
                {
                    danUdajeRok.danBonusDoplatek = souhrnUdajeDict1["10037"].First();
                }

                souhrnUdajeObject.danUdajeRok = danUdajeRok;
                danUdajeRok = null;
            }

            //Zaměstnavatel 4.5
            souhrnTypeZamestnavatelUdajeRok zamestnavatelUdajeRok = new souhrnTypeZamestnavatelUdajeRok();
            // zamestnavatelUdajeRok is always created, but it is attached to the summary only if
            // the later emptiness check finds content.
            if (souhrnUdajeDict1.ContainsKey("10220"))
            {
                zamestnavatelUdajeRok.formaVlastnictvi = souhrnUdajeDict1["10220"].First();
            }

            // Zaměstnávaní OZP
            souhrnTypeZamestnavatelUdajeRokZamestnavaniOzp zamestnavaniOzp = new souhrnTypeZamestnavatelUdajeRokZamestnavaniOzp();
            // AllowDecimalPoint with the invariant culture accepts "12.5" as 12.5. "12,5", "-1"
            // and "1,000" fail because no sign or thousands separator is allowed, and a failed
            // parse leaves the property unset.
            if (souhrnUdajeDict1.ContainsKey("10038") && decimal.TryParse(souhrnUdajeDict1["10038"].First(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dec))
            {
                zamestnavaniOzp.zecPocetPrepRok = dec;
            }

            if (souhrnUdajeDict1.ContainsKey("10039") && decimal.TryParse(souhrnUdajeDict1["10039"].First(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dec))
            {
                zamestnavaniOzp.zecPocetPrepOzpRok = dec;
            }

            if (souhrnUdajeDict1.ContainsKey("10452") && decimal.TryParse(souhrnUdajeDict1["10452"].First(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dec))
            {
                zamestnavaniOzp.podilZamZtp = dec;
            }

            // The OZP block must be attached before zamestnavatelUdajeRok is checked for
            // emptiness, because that later check inspects this property too.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(zamestnavaniOzp))
            {
                zamestnavatelUdajeRok.zamestnavaniOzp = zamestnavaniOzp;
                zamestnavaniOzp = null;
            }


            // Kolektivní smlouvy
            var zamestnavatelUdajeRokKolektivniSmlouvy = new List<souhrnTypeZamestnavatelUdajeRokKolektivniSmlouva>();
            if (souhrnUdajeDict1.ContainsKey("10214"))
            {
                // Item 10214 is multi-valued, and each of its values becomes one
                // collective-agreement entry, in row order.
                foreach (string tks in souhrnUdajeDict1["10214"])
                {
                    souhrnTypeZamestnavatelUdajeRokKolektivniSmlouva udaj = new souhrnTypeZamestnavatelUdajeRokKolektivniSmlouva();
                    udaj.typKolektSmlouvy = tks;
                    zamestnavatelUdajeRokKolektivniSmlouvy.Add(udaj);
                    udaj = null;
                }
            }

            // The array is built even when it is empty. Whether it is attached is left to
            // AreAllXmlPropertiesEmpty.
            var kolektivniSmlouvy = zamestnavatelUdajeRokKolektivniSmlouvy.ToArray();
            zamestnavatelUdajeRokKolektivniSmlouvy.Clear();
            zamestnavatelUdajeRokKolektivniSmlouvy = null;
            if (!XmlReflection.AreAllXmlPropertiesEmpty(kolektivniSmlouvy))
            {
                zamestnavatelUdajeRok.kolektivniSmlouvy = kolektivniSmlouvy;
                kolektivniSmlouvy = null;
            }

            // This check sees formaVlastnictvi, the OZP block and the agreements assigned above,
            // so all of them must be set before it runs.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(zamestnavatelUdajeRok))
            {
                souhrnUdajeObject.zamestnavatelUdajeRok = zamestnavatelUdajeRok;
                zamestnavatelUdajeRok = null;
            }

            //Specifická skutečnost 4.18
            souhrnTypeSpecifickaSkutecnost specifickaSkutecnost = new souhrnTypeSpecifickaSkutecnost();
            if (souhrnUdajeDict1.ContainsKey("10408"))
            {
                specifickaSkutecnost.typ = souhrnUdajeDict1["10408"].First();
            }
            if (souhrnUdajeDict1.ContainsKey("10409"))
            {
                // DateTime.Parse uses the current culture. Text it cannot read throws
                // FormatException, which propagates out of CreateJmhz and stops the whole
                // submission.
                specifickaSkutecnost.datum = DateTime.Parse(souhrnUdajeDict1["10409"].First());
            }
            // typ and datum are checked together, so a date without a type still yields the
            // section.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(specifickaSkutecnost))
            {
                souhrnUdajeObject.specifickaSkutecnost = specifickaSkutecnost;
                specifickaSkutecnost = null;
            }

            souhrnUdajeDict1.Clear();
            souhrnUdajeDict1 = null;
            return souhrnUdajeObject;
        }


        /// <summary>
        /// Builds the PVPOJ overview using the same item loading and blank-key removal as
        /// CreateJmhzSouhrn. All values are copied as strings without any parsing or range checks.
        /// </summary>
        public prehledType CreateJmhzPvpoj(int? idForm)
        {
            String sqlPVPOJ = "SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = ";
            // Same grouping as in the summary: one key per cis_polozky, holding a list of trimmed
            // values.
            var pvpojUdajeDict1 = (from x in SqlPrikaz.ExecuteCommand(@sqlPVPOJ + idForm.ToString()).ToList(new { cis_polozky = "", hodnota = "" }) select x).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList()) as Dictionary<string, List<string>>;
            // As in the summary, a key with any blank value loses all its values before any
            // section is built.
            var keysToRemove = (from kvp in pvpojUdajeDict1 where kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)) select kvp.Key).ToList();

            foreach (string key in keysToRemove)
            {
                pvpojUdajeDict1.Remove(key);
            }

            //Sestava veškeré pvpoj  
            var pvpoj = new prehledType();

            //Pojistné
            var pojistne = new pojistneType();
            // The insurance block is filled from items 10023 to 10029 plus 10483 and 10484, and
            // any absent item leaves its property unset.
            if (pvpojUdajeDict1.ContainsKey("10023"))
            {
                pojistne.zakladZamestnavateleA = pvpojUdajeDict1["10023"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10024"))
            {
                pojistne.pojistneZamestnavateleA = pvpojUdajeDict1["10024"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10025"))
            {
                pojistne.zakladZamestnavateleB = pvpojUdajeDict1["10025"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10026"))
            {
                pojistne.pojistneZamestnavateleB = pvpojUdajeDict1["10026"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10483"))
            {
                pojistne.zakladZamestnavateleC = pvpojUdajeDict1["10483"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10484"))
            {
                pojistne.pojistneZamestnavateleC = pvpojUdajeDict1["10484"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10027"))
            {
                pojistne.pojistneZamestnavateleCelkem = pvpojUdajeDict1["10027"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10028"))
            {
                pojistne.pojistneZamestnance = pvpojUdajeDict1["10028"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10029"))
            {
                pojistne.pojistneCelkem = pvpojUdajeDict1["10029"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(pojistne))
            {
                pvpoj.pojistne = pojistne;
                pojistne = null;
            }

            //Sleva zamestnavatele
            var slevaZamestnavatele = new slevaType();
            // The three discount blocks share slevaType but read different item triples: 10030 to
            // 10032, 10485 to 10487 and 10543 to 10545. Each is attached to its own property only
            // if it has content.
            if (pvpojUdajeDict1.ContainsKey("10030"))
            {
                slevaZamestnavatele.pocetZamestnancu = pvpojUdajeDict1["10030"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10031"))
            {
                slevaZamestnavatele.uhrnVymerovacichZakladu = pvpojUdajeDict1["10031"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10032"))
            {
                slevaZamestnavatele.pojistneSleva = pvpojUdajeDict1["10032"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(slevaZamestnavatele))
            {
                pvpoj.slevaZamestnavatele = slevaZamestnavatele;
                slevaZamestnavatele = null;
            }

            //Sleva zaměstnanců
            var slevaZamestnancu = new slevaType();
            // The employee discount block reads items 10485 to 10487 into slevyZamestnancu.
            if (pvpojUdajeDict1.ContainsKey("10485"))
            {
                slevaZamestnancu.pocetZamestnancu = pvpojUdajeDict1["10485"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10486"))
            {
                slevaZamestnancu.uhrnVymerovacichZakladu = pvpojUdajeDict1["10486"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10487"))
            {
                slevaZamestnancu.pojistneSleva = pvpojUdajeDict1["10487"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(slevaZamestnancu))
            {
                pvpoj.slevyZamestnancu = slevaZamestnancu;
                slevaZamestnancu = null;
            }

            //Sleva zaměstnanců ovo zel
            var slevaZamestnancuOvoZel = new slevaType();
            // The last discount block reads items 10543 to 10545 into slevyZamestnancuOvoZel.
            if (pvpojUdajeDict1.ContainsKey("10543"))
            {
                slevaZamestnancuOvoZel.pocetZamestnancu = pvpojUdajeDict1["10543"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10544"))
            {
                slevaZamestnancuOvoZel.uhrnVymerovacichZakladu = pvpojUdajeDict1["10544"].First();
            }
            if (pvpojUdajeDict1.ContainsKey("10545"))
            {
                slevaZamestnancuOvoZel.pojistneSleva = pvpojUdajeDict1["10545"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(slevaZamestnancuOvoZel))
            {
                pvpoj.slevyZamestnancuOvoZel = slevaZamestnancuOvoZel;
                slevaZamestnancuOvoZel = null;
            }

            //Celkem
            if (pvpojUdajeDict1.ContainsKey("10033"))
            {
                // pojistneUhrada is set directly on the overview when 10033 is present, with no
                // separate emptiness check.
                pvpoj.pojistneUhrada = pvpojUdajeDict1["10033"].First();
            }

            pvpojUdajeDict1.Clear();
            pvpojUdajeDict1 = null;

            // Requests large object heap compaction and forces a collection before returning, as
            // CreateJmhz does.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            return pvpoj;
        }
    }//class
}//namespace
