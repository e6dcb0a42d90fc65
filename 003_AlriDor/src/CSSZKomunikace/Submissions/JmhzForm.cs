/*
 * Builds, sends and processes the response for REGZEC registration submissions, and builds XML for
 * JMHZ forms. CreateRegzec looks at the action type of the first form id and either delegates to
 * createPrezec or to CreateRegzecForm. CreateRegzecForm picks one of two schema versions from
 * dates stored with the first form and asks a builder object to produce one employee entry per
 * form id. It then serializes the whole batch to UTF-8 XML. SendREGZEC passes that XML to Cssz for
 * submission. UlozRegzec later reads the stored envelope response for a package and writes the
 * identifiers and accept or reject states back to the pracovnici, prac_pom and jmhz_formulare
 * tables.
 */
using CSSZ;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Obecne;
using eXmlForms;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class JmhzForm : IDisposable
    {
        public string xml { get; set; }
        /// <summary>
        /// Clears the xml property and suppresses finalization; no other resource is held by this
        /// class, so calling it more than once is harmless.
        /// </summary>
        public void Dispose()
        {
            if (this != null)
            {
                this.xml = null;
            }
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispatches on the typ_akce_regzec value of the first form id only, so every id in the
        /// batch is treated as having that form's action type. An empty idForm array throws on
        /// idForm[0].
        /// </summary>
        public string CreateRegzec(int[] idForm, out string err)
        {
            string strResult = "";

            err = "";
            ParametryPrikazu parametry = new ParametryPrikazu() { new VelmeZo("id_formulare", idForm[0]) };
            // The trimmed value is tested by substring containment rather than equality, so any
            // stored text containing "9" or "10" sends the batch to createPrezec; everything else,
            // including an empty result, goes to CreateRegzecForm.
            string typAkce = AlriDor.Data.SqlPrikaz.ExecuteScalar<string>("SELECT typ_akce_regzec FROM jmhz_formulare WHERE id_formulare = @id_formulare", "", ref parametry).SafeTrim();
            if (typAkce.Contains("9") || typAkce.Contains("10"))
            {
                strResult = this.createPrezec(idForm, out err);
            }
            else
            {
                strResult = CreateRegzecForm(idForm, out err);
            }


            return strResult;
        }
        /// <summary>
        /// Builds the REGZEC batch XML for the given form ids in array order and returns it. It
        /// returns an empty string when any per-form builder left a message in err. An unknown
        /// datovy_scenar aborts the whole batch with an exception.
        /// </summary>
        public string CreateRegzecForm(int[] idForm, out string err)
        {
            string strResult = "";
            int index = 1;
            err = "";
            bool isLast = false;
            DateTime? platnostRegzecOd = null;
            dynamic oRegzec = null;
            dynamic oRegzecForm = null;
            DateTime? dnesniDatum = default;
            // Both schema-selection dates come from the first form only, so all forms in the batch
            // are serialized with the same schema version.
            platnostRegzecOd = AlriDor.Data.SqlPrikaz.ExecuteScalarDateTime($@"SELECT dat_platn_regzec FROM jmhz_formulare WHERE id_formulare = {idForm[0]}");

            // Reads the stored value of item 10224 for the first form; if it is present it must be
            // parseable by DateTime.Parse under the current culture, otherwise Parse throws.
            string checkDate = AlriDor.Data.SqlPrikaz.ExecuteScalarString($@"SELECT hodnota FROM jmhz_udaje WHERE id_formulare = {idForm[0]} AND cis_polozky = 10224").SafeTrim();
            if (!string.IsNullOrEmpty(checkDate))
            {
                dnesniDatum = DateTime.Parse(checkDate);
            }
            else
            {
                // MinValue makes this date never reach the cutover, so the choice then depends
                // only on dat_platn_regzec; a null dat_platn_regzec also compares as false in the
                // lifted comparison.
                dnesniDatum = DateTime.MinValue;
            }


            // The same cutover test is repeated below when choosing the employee type, the builder
            // and the serializer; all four checks must stay identical or the array element type,
            // builder output and serializer type will not match.
            if (platnostRegzecOd >= new DateTime(2027, 1, 1) || dnesniDatum >= new DateTime(2027, 1, 1))
            {
                // The root object and the employee array are held in dynamic variables so the
                // later shared code can assign employees without knowing which schema version was
                // chosen.
                var regzec27 = new RegZec27.regzecType();


                var vendor27 = new RegZec27.regzecTypeVENDOR();
                vendor27.productName = "AlriDor";
                vendor27.productVersion = Globals.Verze;
                regzec27.VENDOR = vendor27;
                oRegzec = regzec27;
                // One slot per form id, filled at position index - 1 as the loop advances; for
                // three ids the slots 0, 1 and 2 receive the first, second and third form.
                oRegzecForm = new RegZec27.employeeType[idForm.Length];
            }
            else
            {
                var regzec25 = new RegZec25.regzecType();
                var vendor25 = new RegZec25.regzecTypeVENDOR();
                vendor25.productName = "AlriDor";
                vendor25.productVersion = Globals.Verze;
                regzec25.VENDOR = vendor25;
                oRegzec = regzec25;
                oRegzecForm = new RegZec25.employeeType[idForm.Length];
            }

            foreach (int i in idForm)
            {

                // Each form carries its own datovy_scenar, so the scenario is read per id, while
                // the schema version stays the one chosen for the batch.
                ParametryPrikazu parametryPrikazu = new ParametryPrikazu();
                parametryPrikazu.Add(new AlriDor.Data.VelmeZo("id_formulare", DbType.Int32, i));
                var datovyScenar = AlriDor.Data.SqlPrikaz.ExecuteScalarString("SELECT datovy_scenar FROM jmhz_formulare WHERE id_formulare = @id_formulare", parametryPrikazu, "").SafeTrim();


                dynamic dataOS;
                // This placeholder instance is replaced in every switch branch below; it only
                // exists when no case matches and an exception is thrown anyway.
                if (platnostRegzecOd >= new DateTime(2027, 1, 1) || dnesniDatum >= new DateTime(2027, 1, 1))
                {
                    dataOS = new RegZec27.employeeType();
                }
                else
                {
                    dataOS = new RegZec25.employeeType();
                }

                // index is the 1-based position of the current id; with idForm = {7, 8, 9} the
                // flag becomes true on the third pass (index 3 == Length 3), and it is never reset
                // afterwards.
                if (index == idForm.Length)
                {
                    isLast = true;
                }
                if (platnostRegzecOd >= new DateTime(2027, 1, 1) || dnesniDatum >= new DateTime(2027, 1, 1))
                {
                    // A fresh builder is created per form. Each builder call receives the
                    // position, the form id, the last-entry flag and err by reference, so a
                    // builder can add to or replace the message from earlier forms.
                    var regzec2027 = new RegZec2027();
                    switch (datovyScenar)
                    {
                        case "A1-OST":
                            // The scenario strings must match exactly after trimming; A5 to A8
                            // have only an OST variant, mapped to the builders without suffix.
                            dataOS = regzec2027.regzecA1OST(index, i, isLast, ref err);
                            break;
                        case "A1-10":
                            dataOS = regzec2027.regzecA110(index, i, isLast, ref err);
                            break;
                        case "A1-SPEC":
                            dataOS = regzec2027.regzecA1SPEC(index, i, isLast, ref err);
                            break;
                        case "A2-OST":
                            dataOS = regzec2027.regzecA2OST(index, i, isLast, ref err);
                            break;
                        case "A2-10":
                            dataOS = regzec2027.regzecA210(index, i, isLast, ref err);
                            break;
                        case "A2-SPEC":
                            dataOS = regzec2027.regzecA2SPEC(index, i, isLast, ref err);
                            break;
                        case "A3-OST":
                            dataOS = regzec2027.regzecA3OST(index, i, isLast, ref err);
                            break;
                        case "A3-10":
                            dataOS = regzec2027.regzecA310(index, i, isLast, ref err);
                            break;
                        case "A3-SPEC":
                            dataOS = regzec2027.regzecA3SPEC(index, i, isLast, ref err);
                            break;
                        case "A4-OST":
                            dataOS = regzec2027.regzecA4OST(index, i, isLast, ref err);
                            break;
                        case "A4-10":
                            dataOS = regzec2027.regzecA410(index, i, isLast, ref err);
                            break;
                        case "A4-SPEC":
                            dataOS = regzec2027.regzecA4SPEC(index, i, isLast, ref err);
                            break;
                        case "A5-OST":
                            dataOS = regzec2027.regzecA5(index, i, isLast, ref err);
                            break;
                        case "A6-OST":
                            dataOS = regzec2027.regzecA6(index, i, isLast, ref err);
                            break;
                        case "A7-OST":
                            dataOS = regzec2027.regzecA7(index, i, isLast, ref err);
                            break;
                        case "A8-OST":
                            dataOS = regzec2027.regzecA8(index, i, isLast, ref err);
                            break;
                        default:
                            throw new Exception("Neznámý datový scénář: " + datovyScenar);
                    }
                    // index advances only after the slot is filled, keeping the slot and the
                    // position passed to the builder in step.
                    oRegzecForm[index - 1] = dataOS;
                    index++;
                }
                else
                {
                    // Pre-cutover path: same scenario table and slot handling as above, but using
                    // the 2025 builder and employee types.
                    var regzec2025 = new RegZec2025();
                    switch (datovyScenar)
                    {
                        case "A1-OST":
                            dataOS = regzec2025.regzecA1OST(index, i, isLast, ref err);
                            break;
                        case "A1-10":
                            dataOS = regzec2025.regzecA110(index, i, isLast, ref err);
                            break;
                        case "A1-SPEC":
                            dataOS = regzec2025.regzecA1SPEC(index, i, isLast, ref err);
                            break;
                        case "A2-OST":
                            dataOS = regzec2025.regzecA2OST(index, i, isLast, ref err);
                            break;
                        case "A2-10":
                            dataOS = regzec2025.regzecA210(index, i, isLast, ref err);
                            break;
                        case "A2-SPEC":
                            dataOS = regzec2025.regzecA2SPEC(index, i, isLast, ref err);
                            break;
                        case "A3-OST":
                            dataOS = regzec2025.regzecA3OST(index, i, isLast, ref err);
                            break;
                        case "A3-10":
                            dataOS = regzec2025.regzecA310(index, i, isLast, ref err);
                            break;
                        case "A3-SPEC":
                            dataOS = regzec2025.regzecA3SPEC(index, i, isLast, ref err);
                            break;
                        case "A4-OST":
                            dataOS = regzec2025.regzecA4OST(index, i, isLast, ref err);
                            break;
                        case "A4-10":
                            dataOS = regzec2025.regzecA410(index, i, isLast, ref err);
                            break;
                        case "A4-SPEC":
                            dataOS = regzec2025.regzecA4SPEC(index, i, isLast, ref err);
                            break;
                        case "A5-OST":
                            dataOS = regzec2025.regzecA5(index, i, isLast, ref err);
                            break;
                        case "A6-OST":
                            dataOS = regzec2025.regzecA6(index, i, isLast, ref err);
                            break;
                        case "A7-OST":
                            dataOS = regzec2025.regzecA7(index, i, isLast, ref err);
                            break;
                        case "A8-OST":
                            dataOS = regzec2025.regzecA8(index, i, isLast, ref err);
                            break;
                        default:
                            throw new Exception("Neznámý datový scénář: " + datovyScenar);
                    }
                    oRegzecForm[index - 1] = dataOS;
                    index++;
                }
            }
            // Any non-empty err after the loop discards the whole batch, not just the failing
            // form, and the method returns an empty string.
            if (string.IsNullOrEmpty(err))
            {
                // Resolved at run time against whichever regzecType was created, so the array must
                // hold that same version's employeeType.
                oRegzec.employees = oRegzecForm;
                if (platnostRegzecOd >= new DateTime(2027, 1, 1) || dnesniDatum >= new DateTime(2027, 1, 1))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(RegZec27.regzecType));
                    MemoryStream memStream = new MemoryStream();
                    // UTF8Encoding(false) writes no byte order mark, so the decoded string starts
                    // directly with the XML declaration, which is kept, and the output is
                    // indented.
                    XmlWriterSettings xmlSettings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),
                        OmitXmlDeclaration = false,
                        Indent = true
                    };
                    // The writer is disposed before reading the stream so its buffered output is
                    // flushed into memStream; reading first could yield truncated XML.
                    using (XmlWriter xmlWriter = XmlWriter.Create(memStream, xmlSettings))
                    {
                        ser.Serialize(xmlWriter, oRegzec);
                    }
                    strResult = UTF8Encoding.UTF8.GetString(memStream.ToArray());
                }
                else
                {
                    // Serializes with the 2025 root type; the settings and flush order are the
                    // same as in the branch above.
                    XmlSerializer ser = new XmlSerializer(typeof(RegZec25.regzecType));
                    MemoryStream memStream = new MemoryStream();
                    XmlWriterSettings xmlSettings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),
                        OmitXmlDeclaration = false,
                        Indent = true
                    };
                    using (XmlWriter xmlWriter = XmlWriter.Create(memStream, xmlSettings))
                    {
                        ser.Serialize(xmlWriter, oRegzec);
                    }
                    strResult = UTF8Encoding.UTF8.GetString(memStream.ToArray());
                }
            }
            else
            {
                strResult = "";
            }
            return strResult;
        }

        /// <summary>
        /// Builds the batch XML through CreateRegzec, encodes it as UTF-8 bytes and submits it
        /// through Cssz. The new submission id comes back through idPodani, and any message from
        /// building comes back through err.
        /// </summary>
        public void SendREGZEC(int idPodniku, string eType, string serialNumber, bool testovaci, string nazevSouboru, out string idPodani, string vs10, int[] idForm, out string err)
        {
            string xml = CreateRegzec(idForm, out err);
            byte[] obsah = Encoding.UTF8.GetBytes(xml);

            Cssz.SendNewSubmissionD(idPodniku, eType, obsah, serialNumber, testovaci, nazevSouboru, out idPodani, vs10);
        }

        /// <summary>
        /// Processes the CSSZ response for a package and returns a status text. It returns the
        /// current state text when the submission is not successful or on success with no item
        /// problems. It returns the accumulated per-item messages when any item failed or lacked
        /// identifiers. The Cssz instance is disposed on every return path except the early
        /// hasError return and thrown exceptions.
        /// </summary>
        public string UlozRegzec(int idBaliku, int idPodniku, bool test, out string typ_zpravy)
        {
            // Used as a -1 sentinel: osCislo starts with this value and only changes if a matching
            // form row is found, which lets the later check skip items without a row.
            int celkovaBilance = -1;

            Cssz cssz = new Cssz(test, idPodniku);
            typ_zpravy = "";

            bool hasError;
            string konecnaBilance = "";
            string aktualniStav = "";
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();

            // The package id is looked up in epodani to get the submission id used in all
            // following queries and calls.
            string idPodani = SqlPrikaz.ExecuteScalarString($"SELECT id_podani FROM epodani WHERE id_baliku = '{idBaliku}'", "");
            cssz.PollTransaction(idPodani);

            if (string.IsNullOrEmpty(idPodani))
            {
                throw new Exception("Chyba při načítání odpovědi. Prazdné ID");
            }



            // Looks for the stored response blob for the submission; -1 means no 'resp' row exists
            // yet.
            string cmdTextReceipt = $"SELECT id_info_blob FROM epodani_stavy WHERE typ_zpravy = 'resp' AND id_podani = '{idPodani}'";
            int blobId = SqlPrikaz.ExecuteScalarInt32(cmdTextReceipt, -1);

            aktualniStav = Cssz.AktualniStav(idPodani, out hasError);

            // Takes the message type of the latest state row (highest id_stavu) and hands it back
            // to the caller through typ_zpravy.
            string cmdText4 = $"SELECT typ_zpravy FROM epodani_stavy WHERE id_podani = '{idPodani}' ORDER BY id_stavu DESC";
            typ_zpravy = SqlPrikaz.ExecuteScalar(cmdText4).ToString().SafeTrim();

            if (hasError)
            {
                return aktualniStav;
            }

            // A duplicate submission is reported back as the state text without processing any
            // response items.
            if (aktualniStav.Contains("je duplicitní"))
            {
                hasError = true;
                cssz.Dispose();
                return aktualniStav;
            }
            else if (aktualniStav.Contains("Žádná odpověď"))
            {
                try
                {
                    cssz.PollTransaction(idPodani);
                    aktualniStav = Cssz.AktualniStav(idPodani, out hasError);
                    if (hasError)
                    {
                        cssz.Dispose();
                        return aktualniStav;
                    }
                }
                catch (Exception)
                {
                    hasError = true;
                    cssz.Dispose();
                    return "Žádná odpověď";
                }
            }

            if (aktualniStav.Contains("Úspěšně podáno"))
            {
                BraneVio.WriteLine("Ukládání REGZEC: Start");

                // The blob id is queried again in case the response row was stored only after the
                // first lookup, for example by the second poll.
                if (blobId == -1)
                {
                    blobId = SqlPrikaz.ExecuteScalarInt32(cmdTextReceipt, -1);
                }

                if (blobId == -1)
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Zprávu se nepodařilo najít. Zkuste nejdříve zjistit stav podání.%]"));
                }

                // The stored response is decoded as UTF-8 and parsed as an envelope document; an
                // empty blob is reported as "Xml neexistuje" instead of being parsed.
                byte[] res = SqlPrikaz.LoadByteFromInfoBlob(blobId);
                string stringRes = UTF8Encoding.UTF8.GetString(res);
                if (string.IsNullOrEmpty(stringRes))
                {
                    aktualniStav = "Xml neexistuje";
                    hasError = true;
                    cssz.Dispose();
                    return aktualniStav;
                }
                xmldom.LoadXml(stringRes);

                System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xmldom.NameTable);
                // Item elements live in the envelope namespace, so the XPath needs this prefix
                // mapping; without it SelectNodes finds nothing.
                nsmgr.AddNamespace("e", "http://www.cssz.cz/XMLSchema/envelope");

                // Each Item reports one form of the package, matched back to jmhz_formulare
                // through sqnr, which equals poradi_form. Items with any other result value, or OK
                // items without sqnr, are ignored.
                foreach (XmlNode xn in xmldom.SelectNodes("//e:Item", nsmgr))
                {
                    string result = xn.Attributes["result"]?.Value ?? "";
                    string sqnr = xn.Attributes["sqnr"]?.Value ?? "";

                    if (result == "OK" && !string.IsNullOrEmpty(sqnr))
                    {
                        string identifier = xn.Attributes["identifier"]?.Value ?? "";

                        // The identifier is split on ';' and resized to three elements so
                        // positions 1 and 2 always exist. For "x;111" the array becomes {"x",
                        // "111", null}, giving ikMpsv "111" and idPpv "".
                        string[] identifierArray = identifier.Split(new[] { ';' });
                        Array.Resize(ref identifierArray, 3);
                        var ikMpsv = identifierArray[1] ?? "";
                        var idPpv = identifierArray[2] ?? "";
                        // Defaults of -1 mark 'no form row found'; if several rows match, the last
                        // one read wins.
                        decimal? osCislo = celkovaBilance;
                        int? cisloPom = -1;
                        // The result is not stored; the call throws FormatException when sqnr is
                        // not an integer.
                        int.Parse(sqnr);
                        int? typAkceRegzec = -1;

                        AlriDor.Data.ParametryPrikazu prikaz = new AlriDor.Data.ParametryPrikazu();
                        prikaz.Add(new AlriDor.Data.VelmeZo("id_baliku", DbType.Int64, idBaliku));
                        prikaz.Add(new AlriDor.Data.VelmeZo("poradi_form", DbType.Int16, sqnr));
                        using (System.Data.IDataReader reader = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom, typ_akce_regzec FROM jmhz_formulare WHERE id_baliku = @id_baliku AND poradi_form = @poradi_form", prikaz))
                        {
                            while (reader.Read())
                            {
                                osCislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
                                cisloPom = AlriDor.Data.GetNullOrData.GetInt32(reader, "cislo_pom");
                                typAkceRegzec = AlriDor.Data.GetNullOrData.GetInt32(reader, "typ_akce_regzec");
                            }
                        }

                        // Only items with a matching form row get written back; otherwise the item
                        // is skipped without a message.
                        if (osCislo != celkovaBilance && cisloPom != -1)
                        {
                            string zpracovanoKdy = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            // Action type 1 is the only one whose response identifiers are stored:
                            // idPpv goes to prac_pom for the employment and ikMpsv to pracovnici
                            // for the worker.
                            if (typAkceRegzec == 1)
                            {
                                string updateString = "UPDATE pracovnici SET oic_mpsv = @oic_mpsv WHERE os_cislo = @os_cislo";
                                string updateIcPrav = "UPDATE prac_pom SET ic_prav_vztahu = @ic_prav_vztahu WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom";

                                // Both identifiers missing marks the response as having errors and
                                // writes neither value.
                                if (string.IsNullOrEmpty(ikMpsv) && string.IsNullOrEmpty(idPpv))
                                {
                                    hasError = true;
                                    konecnaBilance += $"Pro ID balíku {idBaliku} s pořadím {sqnr} nebylo obsaženo ikMpsv a idPpv\r\n";
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(idPpv))
                                    {
                                        AlriDor.Data.ParametryPrikazu prikazIcPrav = new AlriDor.Data.ParametryPrikazu();
                                        prikazIcPrav.Add(new AlriDor.Data.VelmeZo("ic_prav_vztahu", DbType.String, idPpv));
                                        prikazIcPrav.Add(new AlriDor.Data.VelmeZo("os_cislo", DbType.Decimal, osCislo));
                                        prikazIcPrav.Add(new AlriDor.Data.VelmeZo("cislo_pom", DbType.Int32, cisloPom));
                                        SqlPrikaz.ExecuteNonQuery(updateIcPrav, true, prikazIcPrav);
                                    }
                                    else
                                    {
                                        // A missing idPpv counts as an error, while a missing
                                        // ikMpsv below only adds a message and leaves hasError
                                        // unchanged.
                                        hasError = true;
                                        konecnaBilance += $"Pro ID balíku {idBaliku} s pořadím {sqnr} nebylo obsaženo idPpv\r\n";
                                    }

                                    if (!string.IsNullOrEmpty(ikMpsv))
                                    {
                                        AlriDor.Data.ParametryPrikazu prikazMpsv = new AlriDor.Data.ParametryPrikazu();
                                        prikazMpsv.Add(new AlriDor.Data.VelmeZo("oic_mpsv", DbType.String, ikMpsv));
                                        prikazMpsv.Add(new AlriDor.Data.VelmeZo("os_cislo", DbType.Decimal, osCislo));
                                        SqlPrikaz.ExecuteNonQuery(updateString, true, prikazMpsv);
                                    }
                                    else
                                    {
                                        konecnaBilance += $"Pro ID balíku {idBaliku} s pořadím {sqnr} nebylo obsaženo ikMpsv\r\n";
                                    }
                                }
                            }
                            // Every accepted item with a form row is marked with stav 'P' and a
                            // processing timestamp, whatever its action type and whether
                            // identifiers were missing.
                            AlriDor.Data.ParametryPrikazu prikazREGZEC11 = new AlriDor.Data.ParametryPrikazu();
                            // Here the timestamp is passed as text formatted as yyyy-MM-dd
                            // HH:mm:ss, whereas the rejection branch passes a DateTime.
                            prikazREGZEC11.Add(new AlriDor.Data.VelmeZo("zpracovano_kdy", DbType.String, zpracovanoKdy));
                            prikazREGZEC11.Add(new AlriDor.Data.VelmeZo("id_baliku", DbType.Int64, idBaliku));
                            prikazREGZEC11.Add(new AlriDor.Data.VelmeZo("poradi_form", DbType.String, sqnr));
                            prikazREGZEC11.Add(new AlriDor.Data.VelmeZo("stav", DbType.String, "P"));


                            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE jmhz_formulare SET zpracovano_kdy = @zpracovano_kdy, stav = @stav WHERE id_baliku = @id_baliku AND poradi_form = @poradi_form", true, prikazREGZEC11);
                        }
                    }
                    else if (result == "ERR")
                    {
                        hasError = true;
                        string errorCode = xn.Attributes["errNum"]?.Value ?? "";

                        AlriDor.Data.ParametryPrikazu prikazJmhzFormulareERR = new AlriDor.Data.ParametryPrikazu();
                        prikazJmhzFormulareERR.Add(new AlriDor.Data.VelmeZo("stav", DbType.String, "O"));
                        prikazJmhzFormulareERR.Add(new AlriDor.Data.VelmeZo("duvod_odmitnuti", DbType.String, errorCode));
                        prikazJmhzFormulareERR.Add(new AlriDor.Data.VelmeZo("id_baliku", DbType.Int64, idBaliku));
                        prikazJmhzFormulareERR.Add(new AlriDor.Data.VelmeZo("poradi_form", DbType.String, sqnr));
                        prikazJmhzFormulareERR.Add(new AlriDor.Data.VelmeZo("zpracovano_kdy", DbType.DateTime, DateTime.Now));

                        SqlPrikaz.ExecuteNonQuery("UPDATE jmhz_formulare SET stav = @stav, duvod_odmitnuti = @duvod_odmitnuti, zpracovano_kdy = @zpracovano_kdy WHERE id_baliku = @id_baliku AND poradi_form = @poradi_form", true, prikazJmhzFormulareERR);
                        konecnaBilance += $"Pro ID balíku {idBaliku} s pořadím {sqnr} nebylo přijato podání\r\n";

                    }
                }

                // With any item problem the caller gets the per-item messages instead of the
                // success state; each message ends with CRLF, so lines can be shown one per
                // problem.
                if (hasError)
                {
                    cssz.Dispose();
                    return konecnaBilance;
                }
                else
                {
                    cssz.Dispose();
                    return aktualniStav;
                }
            }
            else
            {
                // Any state other than success, including a still-missing answer after the retry,
                // is returned as it is.
                hasError = true;
                cssz.Dispose();
                return aktualniStav;
            }
        }

        /// <summary>
        /// Builds the XML for one JMHZ form and returns it as a string. The serializer is chosen
        /// from the form's datovy_scenar: a case-insensitive match on "pvpoj" gives a prehledType,
        /// "souhrn" gives a souhrnType, and anything else gives a personal form. An empty scenario,
        /// or a personal form that could not be created, returns an empty string.
        /// </summary>
        public string ValidujJmhzForm(int idForm)
        {
            string vysledne_xml = "";

            string query = "SELECT datovy_scenar FROM jmhz_formulare WHERE id_formulare = @id_formulare";
            AlriDor.Data.ParametryPrikazu parametryPrikazu = new AlriDor.Data.ParametryPrikazu();
            parametryPrikazu.Add(new AlriDor.Data.VelmeZo("id_formulare", idForm));
            string datovyScenar = SqlPrikaz.ExecuteScalar<string>(query, "", ref parametryPrikazu).SafeTrim();
            if (!string.IsNullOrEmpty(datovyScenar))
            {
                // The pvpoj test runs first, so a scenario text containing both substrings is
                // serialized as a prehledType.
                if (datovyScenar.ToLower().Contains("pvpoj"))
                {
                    var jmhzForm = CreateJmhzPvpoj(idForm);
                    XmlSerializer serializer = new XmlSerializer(typeof(prehledType));
                    MemoryStream memStream = new MemoryStream();
                    // Same settings as the REGZEC output: UTF-8 without byte order mark, XML
                    // declaration kept, indented, writer disposed before the stream is read.
                    XmlWriterSettings xmlSettings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),
                        OmitXmlDeclaration = false,
                        Indent = true
                    };
                    using (XmlWriter xmlWriter = XmlWriter.Create(memStream, xmlSettings))
                    {
                        serializer.Serialize(xmlWriter, (object)jmhzForm);
                    }
                    vysledne_xml = UTF8Encoding.UTF8.GetString(memStream.ToArray());
                }
                else if (datovyScenar.ToLower().Contains("souhrn"))
                {
                    souhrnType jmhzForm = CreateJmhzSouhrn(idForm);
                    XmlSerializer serializer = new XmlSerializer(typeof(souhrnType));
                    MemoryStream memStream = new MemoryStream();
                    XmlWriterSettings xmlSettings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),
                        OmitXmlDeclaration = false,
                        Indent = true
                    };
                    using (XmlWriter xmlWriter = XmlWriter.Create(memStream, xmlSettings))
                    {
                        serializer.Serialize(xmlWriter, (object)jmhzForm);
                    }
                    vysledne_xml = UTF8Encoding.UTF8.GetString(memStream.ToArray());
                }
                else
                {

                    var jmhzForm = CreateJmhzForm(idForm);
                    // Only this branch checks for null; CreateJmhzForm returning null yields an
                    // empty result instead of an exception.
                    if (jmhzForm != null)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(jmhzTypeFormularOsoby));
                        MemoryStream memStream = new MemoryStream();
                        XmlWriterSettings xmlSettings = new XmlWriterSettings
                        {
                            Encoding = new UTF8Encoding(false),
                            OmitXmlDeclaration = false,
                            Indent = true
                        };
                        using (XmlWriter xmlWriter = XmlWriter.Create(memStream, xmlSettings))
                        {
                            serializer.Serialize(xmlWriter, (object)jmhzForm);
                        }
                        vysledne_xml = UTF8Encoding.UTF8.GetString(memStream.ToArray());
                    }
                    else
                    {
                        vysledne_xml = "";
                    }
                }
            }

            return vysledne_xml;
        }
    }
}
