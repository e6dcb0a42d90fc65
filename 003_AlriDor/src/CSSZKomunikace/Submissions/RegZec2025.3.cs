/*
 * Builds RegZec25.employeeType records from the item values stored for one form, in two variants:
 * regzecA2OST fills employer, client, job and unemplcomp data, while regzecA210 fills only
 * employer, client and job data. Both methods load every jmhz_udaje row of the form, group the
 * values by item number into a dictionary, drop items holding any blank value, and then copy item
 * values into the nested types. While doing so they collect a Czech message for each missing or
 * disallowed item instead of stopping. Attachments come from jmhz_prilohy, with their bytes loaded
 * through SqlPrikaz.LoadByteFromInfoBlob. The collected messages go through PopisChybRegzec and
 * are appended to the caller's err string, so one err can gather the results of several forms
 * processed in sequence.
 */
using DocumentFormat.OpenXml.Drawing.Charts;
using AlriDor.CSSZKomunikace.Submissions;
using AlriDor.Data;
using AlriDor.Extensions;
using Microsoft.Practices.EnterpriseLibrary.Data;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Telerik.Web.UI;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {

        /// <summary>
        /// Returns a filled employeeType even when items are missing; problems are reported only
        /// through err. poradi becomes the sequence number, and last tells whether to leave err
        /// without a trailing CRLF.
        /// </summary>
        public RegZec25.employeeType regzecA2OST(int poradi, int idForm, bool last, ref string err )
        {
            List<string> ChybovaHlaska = new List<string>();
            // Maps item number to the trimmed values of every row with that number, kept in row
            // order, so an item with several sets (such as 10386) keeps all its values in one
            // list; a null hodnota stays null.
            Dictionary<string, List<string>> data = AlriDor.Extensions.DataTableExtensions.ToList(SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()), new { cis_polozky = "", hodnota = "" })
                                               .GroupBy(x => x.cis_polozky)
                                               .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // An item is removed as a whole if any of its values is null or whitespace, e.g. 10386
            // with values "2024-01-01" and "" disappears entirely. After this, ContainsKey means
            // "present with all values non-blank", which every later check relies on.
            List<string> keysToRemove = data
            .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
            .Select(kvp => kvp.Key)
            .ToList();
            foreach (string key in keysToRemove)
            {
                data.Remove(key);
            }
            // act is fixed to "2" and dat is the local time of the call, not a value taken from
            // the form.
            RegZec25.employeeType retVal = new RegZec25.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "2",
                dat = DateTime.Now
            };

            // Pattern used throughout: if the item is present its first value is copied, otherwise
            // a message is added and the property stays unset; processing continues, so all
            // problems of one form are reported together.
            if (data.ContainsKey("10004"))
            {
                retVal.dep = data["10004"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10004");
            }
            // Instantiate and fill RegZec25.clientType
            RegZec25.clientType client = new RegZec25.clientType();
            if (data.ContainsKey("10051"))
            {
                client.ikmpsv = data["10051"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10051");
            }
            retVal.client = client;

            // Instantiate and fill RegZec25.compType
            RegZec25.compType comp = new RegZec25.compType();
            if (data.ContainsKey("10221"))
            {
                comp.vs = data["10221"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10221");
            }
            if (data.ContainsKey("10120"))
            {
                comp.nam = data["10120"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10120");
            }
            retVal.comp = comp;


            // Instantiate and fill RegZec25.jobType
            RegZec25.jobType job = new RegZec25.jobType();
            if (data.ContainsKey("10228"))
            {
                job.oid = data["10228"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10228");
            }
            if (data.ContainsKey("10224"))
            {
                // Only the first value is used and it is parsed with DateTime.Parse under the
                // current culture; toSpecified records whether job.to holds a real date.
                job.to = DateTime.Parse(data["10224"][0]);
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10224");
            }
            if (data.ContainsKey("10239"))
            {
                job.rel = data["10239"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10239");
            }
            // byl skoncen smrti
            if (data.ContainsKey("10225") && data["10225"].First() == "N")
            {
                // Only the exact values "N" and "A" are accepted; any other value, or a missing
                // 10225, leaves endbydeathSpecified false with endbydeath set to N and reports the
                // item as missing.
                job.endbydeath = RegZec25.simpleLType.N;
                job.endbydeathSpecified = true;

            }
            else if (data.ContainsKey("10225") && data["10225"].First() == "A")
            {
                job.endbydeath = RegZec25.simpleLType.A;  // Nastavujeme na A
                job.endbydeathSpecified = true;
            }
            else
            {
                job.endbydeathSpecified = false;
                job.endbydeath = RegZec25.simpleLType.N;
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10225");
            }

            retVal.job = job;

            // Instantiate and fill RegZec25.unemplcompType
            RegZec25.unemplcompType unemplcomp = new RegZec25.unemplcompType();
            // The unemplcomp items are evaluated unless endbydeath is A; this includes the case
            // where 10225 was missing, because endbydeath was then forced to N. When it is A, the
            // else branch below reports each of these items that is present as not allowed.
            if (!job.endbydeathSpecified || (job.endbydeathSpecified && job.endbydeath != RegZec25.simpleLType.A))
            {
                // Fill RegZec25.unemplcompType
                if (data.ContainsKey("10376"))
                {
                    unemplcomp.rsn = data["10376"].First();
                }

                // Substring tests on rsn: a value containing "2" or "3" skips the
                // typeempl/termination block and reports its items as not allowed; rsn is null
                // when 10376 is missing, and then the block is entered. Example: rsn "1" enters,
                // rsn "3" skips.
                if (unemplcomp.rsn?.Contains("2") != true && unemplcomp.rsn?.Contains("3") != true)
                {
                    // typeempl is read only when job.rel contains none of the letters M to S. If
                    // rel is null (10239 missing), each ?. comparison yields null rather than
                    // false, so the condition fails and 10525 is neither read nor reported.
                    if (retVal.job.rel?.Contains("M") == false && retVal.job.rel?.Contains("N") == false && retVal.job.rel?.Contains("O") == false &&
                        retVal.job.rel?.Contains("P") == false && retVal.job.rel?.Contains("Q") == false && retVal.job.rel?.Contains("R") == false &&
                        retVal.job.rel?.Contains("S") == false)
                    {
                        if (data.ContainsKey("10525"))
                        {
                            unemplcomp.typeempl = data["10525"].First();
                        }
                        else
                        {
                            ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10525");
                        }
                    }
                    // The "1" and "2" tests are independent, so a typeempl containing both
                    // characters requires both 10380 and 10381; a null typeempl requires neither.
                    if (unemplcomp.typeempl?.Contains("1") == true)
                    {
                        if (data.ContainsKey("10380"))
                        {
                            unemplcomp.rsnterempl = data["10380"].First();
                        }
                        else
                        {
                            ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10380");
                        }
                    }
                    if (unemplcomp.typeempl?.Contains("2") == true)
                    {
                        if (data.ContainsKey("10381"))
                        {
                            unemplcomp.rsnterrel = data["10381"].First();
                        }
                        else
                        {
                            ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10381");
                        }
                    }
                    // belong (10378) is required only when rsnterempl is exactly "4" or "5", and
                    // only "A" or "N" count as filled; for any other rsnterempl, a present 10378
                    // is reported as not allowed.
                    if (unemplcomp.rsnterempl != null && (unemplcomp.rsnterempl == "4" || unemplcomp.rsnterempl == "5"))
                    {
                        if (data.ContainsKey("10378") && data["10378"].First() == "A")  // Nastavujeme na true
                        {
                            unemplcomp.belong = RegZec25.simpleLType.A;
                            unemplcomp.belongSpecified = true;

                        }
                        else if (data.ContainsKey("10378") && data["10378"].First() == "N")  // Nastavujeme na false
                        {
                            unemplcomp.belong = RegZec25.simpleLType.N;
                            unemplcomp.belongSpecified = true;
                        }
                        else
                        {
                            unemplcomp.belongSpecified = false;
                            ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10378");
                        }
                    }
                    else
                    {
                        if (data.ContainsKey("10378"))
                        {
                            unemplcomp.belongSpecified = false;
                            ChybovaHlaska.Add("Pokud položka 10380 nenabývá hodnoty 4 nebo 5, nesmí být údaj 10378 vyplněn.");
                        }
                        else
                        {
                            unemplcomp.belongSpecified = false;
                        }
                    }
                    // fullpay (10379) is required only when belong was set to A; in every other
                    // case it must be absent and fullpaySpecified stays false.
                    if (unemplcomp.belongSpecified && unemplcomp.belong == RegZec25.simpleLType.A)
                    {
                        if (data.ContainsKey("10379") && data["10379"].First() == "A")
                        {
                            unemplcomp.fullpay = RegZec25.simpleLType.A;
                            unemplcomp.fullpaySpecified = true;
                        }
                        else if (data.ContainsKey("10379") && data["10379"].First() == "N")
                        {
                            unemplcomp.fullpay = RegZec25.simpleLType.N;
                            unemplcomp.fullpaySpecified = true;
                        }
                        else
                        {
                            unemplcomp.fullpaySpecified = false;
                            ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10379");
                        }
                    }
                    else
                    {
                        unemplcomp.fullpaySpecified = false;
                        if (data.ContainsKey("10379")) ChybovaHlaska.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                    }
                }
                else
                {
                    // Mirror of the block above: when rsn contains "2" or "3", each of its items
                    // that is present is reported as not allowed.
                    if (data.ContainsKey("10525"))
                    {
                        ChybovaHlaska.Add("Položka 10525 je vyplněna ačkoliv by neměla být");
                    }
                    if (data.ContainsKey("10380"))
                    {
                        ChybovaHlaska.Add("Položka 10380 je vyplněna ačkoliv by neměla být");
                    }
                    if (data.ContainsKey("10378"))
                    {
                        ChybovaHlaska.Add("Položka 10378 je vyplněna ačkoliv by neměla být");
                    }
                    if (data.ContainsKey("10379"))
                    {
                        ChybovaHlaska.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                    }
                    if (data.ContainsKey("10381"))
                    {
                        ChybovaHlaska.Add("Položka 10381 je vyplněna ačkoliv by neměla být");
                    }
                }
                // This test is separate from the one above, so rsn "3" skips the termination block
                // but still requires pension periods and 10377, while any rsn containing "2" makes
                // them not allowed; a null rsn requires them.
                if (unemplcomp.rsn?.Contains("2") != true)
                {
                    if (data.ContainsKey("10386"))
                    {
                        // Handle multiple pensionperiods
                        RegZec25.unemplcompTypePensionperiod[] retperiod = new RegZec25.unemplcompTypePensionperiod[data["10386"].Count()];
                        string from = "";
                        // Sets are assumed to be numbered 1 to n, matching the count of 10386
                        // values; i is a short to match the Int16 parameter. Each iteration
                        // queries 10386 and 10387 for the same set.
                        for (short i = 1; i <= data["10386"].Count(); i++)
                        {
                            string commandText = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10386 AND sada = @sada";
                            ParametryPrikazu parameters = new ParametryPrikazu();
                            parameters.Add(new VelmeZo("id_formulare", DbType.Int32, idForm));
                            parameters.Add(new VelmeZo("sada", DbType.Int16, i));
                            try
                            {
                                // Any exception from the query or from converting its result is
                                // caught and recorded as a message, and the loop goes on with the
                                // next step.
                                from = SqlPrikaz.ExecuteScalar(commandText, parameters).ToString().SafeTrim();
                            }
                            catch (Exception E)
                            {
                                ChybovaHlaska.Add("Nepodařilo se vyplnit položku 10386");
                            }
                            string commandText2 = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10387 AND sada = @sada";
                            string to = "";
                            ParametryPrikazu parameters2 = new ParametryPrikazu();
                            parameters2.Add(new VelmeZo("id_formulare", DbType.Int32, idForm));
                            parameters2.Add(new VelmeZo("sada", DbType.Int16, i));
                            try
                            {
                                to = SqlPrikaz.ExecuteScalar(commandText2, parameters2).ToString().SafeTrim();
                            }
                            catch (Exception E)
                            {
                                ChybovaHlaska.Add("Nepodařilo se vyplnit položku 10387");
                            }
                            RegZec25.unemplcompTypePensionperiod pp = new RegZec25.unemplcompTypePensionperiod();
                            if (data.ContainsKey("10386") && !String.IsNullOrEmpty(from))
                            {
                                // The stored text is parsed with DateTime.Parse under the current
                                // culture.
                                pp.fro = DateTime.Parse(from);
                                pp.froSpecified = true;
                            }
                            else
                            {
                                ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10386");
                                pp.froSpecified = false;
                            }
                            // 10387 must also exist as a key in data; since one blank 10387 value
                            // removes the whole key, every period then gets toSpecified false and
                            // a message.
                            if (data.ContainsKey("10387") && !String.IsNullOrEmpty(to))
                            {
                                pp.to = DateTime.Parse(to);
                                pp.toSpecified = true;
                            }
                            else
                            {
                                ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10387");
                                pp.toSpecified = false;
                            }
                            // Set i goes to array index i - 1, so set 1 is the first element.
                            retperiod[i - 1] = pp;
                        }
                        unemplcomp.pensionperiod = retperiod;
                    }
                    else
                    {
                        // Without 10386 the 10387 message is added only if 10387 is also absent.
                        ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10386");
                        if (!data.ContainsKey("10387")) ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10387");
                    }
                    if (data.ContainsKey("10377"))
                    {
                        unemplcomp.avgmonear = data["10377"].First();
                    }
                    else
                    {
                        ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10377");
                    }
                }
                else
                {
                    if (data.ContainsKey("10386")) ChybovaHlaska.Add("Položka 10386 je vyplněna ačkoliv by neměla být");
                    if (data.ContainsKey("10387")) ChybovaHlaska.Add("Položka 10387 je vyplněna ačkoliv by neměla být");
                    if (data.ContainsKey("10377")) ChybovaHlaska.Add("Položka 10377 je vyplněna ačkoliv by neměla být");
                }
                // The payment items depend on belong being A and on typeempl: typeempl with "1"
                // expects exactly one of 10530 (replacement) or 10531 (goldenhandshake), and both
                // present gives the "both filled" message.
                if (unemplcomp.belongSpecified && unemplcomp.belong == RegZec25.simpleLType.A)
                {

                    if (unemplcomp.typeempl?.Contains("1") == true)
                    {
                        if (!data.ContainsKey("10531"))
                        {
                            if (data.ContainsKey("10530"))
                            {
                                unemplcomp.replacement = data["10530"].First();
                            }
                            else
                            {
                                ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10530");
                            }

                        }
                        else
                        {
                            if (!data.ContainsKey("10530"))
                            {
                                if (data.ContainsKey("10531"))
                                {
                                    unemplcomp.goldenhandshake = data["10531"].First();
                                }
                                else
                                {
                                    ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10531");
                                }

                            }
                            else
                            {
                                if (data.ContainsKey("10530") && data.ContainsKey("10531"))
                                {
                                    ChybovaHlaska.Add("Jsou vyplněny oba podmínečně povinné údaje 10530/10531");
                                }
                                else
                                {
                                    ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10530/10531");
                                }
                            }
                        }
                    }
                    else if (unemplcomp.typeempl?.Contains("2") == true)
                    {
                        // typeempl with "2" (and no "1") works with the pair 10532 (severancepay)
                        // and 10533 (disposal) through two separate checks, each of which can add
                        // its own message.
                        if (!data.ContainsKey("10533"))
                        {
                            if (data.ContainsKey("10532"))
                            {
                                unemplcomp.severancepay = data["10532"].First();
                            }
                            else
                            {
                                ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10532");
                            }
                        }
                        if (!data.ContainsKey("10532"))
                        {
                            if (data.ContainsKey("10533"))
                            {
                                unemplcomp.disposal = data["10533"].First();
                            }
                            else
                            {
                                ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10533");
                            }
                        }
                        else
                        {
                            if (data.ContainsKey("10532") && data.ContainsKey("10533"))
                            {
                                ChybovaHlaska.Add("Jsou vyplněny oba podmínečně povinné údaje 10532/10533");
                            }
                            else
                            {
                                ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10532/10533");
                            }
                        }
                    }
                    else
                    {
                        // Reached when belong is A but typeempl contains neither "1" nor "2",
                        // including when it was never read.
                        ChybovaHlaska.Add("Není vyplněn podmínečně povinný údaj 10525");
                    }
                }
                else
                {
                    // When belong is not A, any of the four payment items that is present is
                    // reported as not allowed.
                    if (data.ContainsKey("10530")) ChybovaHlaska.Add("Položka 10530 je vyplněna ačkoliv by neměla být");
                    if (data.ContainsKey("10531")) ChybovaHlaska.Add("Položka 10531 je vyplněna ačkoliv by neměla být");
                    if (data.ContainsKey("10532")) ChybovaHlaska.Add("Položka 10532 je vyplněna ačkoliv by neměla být");
                    if (data.ContainsKey("10533")) ChybovaHlaska.Add("Položka 10533 je vyplněna ačkoliv by neměla být");
                }

                // 10534 is optional: copied when present, with no message when absent.
                if (data.ContainsKey("10534"))
                {
                    unemplcomp.earlyterm = data["10534"].First();
                }
            }
            else
            {
                // endbydeath is A: every unemplcomp item checked above that is present is reported
                // as not allowed; 10376 and 10534 are not part of this list.
                if (data.ContainsKey("10525")) ChybovaHlaska.Add("Položka 10525 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10380")) ChybovaHlaska.Add("Položka 10380 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10378")) ChybovaHlaska.Add("Položka 10378 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10379")) ChybovaHlaska.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10381")) ChybovaHlaska.Add("Položka 10381 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10386")) ChybovaHlaska.Add("Položka 10386 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10387")) ChybovaHlaska.Add("Položka 10387 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10377")) ChybovaHlaska.Add("Položka 10377 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10530")) ChybovaHlaska.Add("Položka 10530 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10531")) ChybovaHlaska.Add("Položka 10531 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10532")) ChybovaHlaska.Add("Položka 10532 je vyplněna ačkoliv by neměla být");
                if (data.ContainsKey("10533")) ChybovaHlaska.Add("Položka 10533 je vyplněna ačkoliv by neměla být");
            }


            // unemplcomp is attached only when XmlReflection.AreAllXmlPropertiesEmpty returns
            // false for it; otherwise retVal.unemplcomp stays unset.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcomp))
            {
                    retVal.unemplcomp = unemplcomp;

            }
            // Instantiate and fill the attachs list (with RegZec25.attachsTypeAttach)
            List<RegZec25.attachsTypeAttach> attachList = new List<RegZec25.attachsTypeAttach>();
            // Every attachment row of the form is read; rows whose id_blobu is null, or not an
            // int, give null through "as int?" and are skipped.
            using (var dr = SqlPrikaz.ExecuteReader(string.Format(@"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm),null))
            {
                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    int? idBlobu = dr["id_blobu"] as int?;


                    if (idBlobu.HasValue)
                    {
                        int nalezeneSouborId = (int)idBlobu;
                        RegZec25.attachsTypeAttach itemA = new RegZec25.attachsTypeAttach();
                        // The attachment bytes are loaded one blob at a time while the reader is
                        // still open.
                        itemA.data = SqlPrikaz.LoadByteFromInfoBlob(nalezeneSouborId);
                        itemA.name = nazev.SafeTrim();
                        itemA.desc = popis.SafeTrim();

                        attachList.Add(itemA);
                    }
                }
            }

            // With no usable attachment rows, attachs becomes an empty array.
            RegZec25.attachsTypeAttach[] attachArray = attachList.ToArray();
            retVal.attachs = attachArray;
            // relDetail goes on retVal.job, which is the job object built above; it is checked
            // after the attachments, so its message comes last in the list.
            if (data.ContainsKey("10502"))
            {
                retVal.job.relDetail = data["10502"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10502");
            }
            // The message list, possibly empty, is turned into text by PopisChybRegzec together
            // with the form id; only a non-empty result changes err.
            string chyby = PopisChybRegzec(idForm, ChybovaHlaska);
            if (!string.IsNullOrEmpty(chyby))
            {
                // Example: err "" and text "X" with last false gives "X\r\n"; a following form
                // with text "Y" and last true then gives "X\r\n\r\nY".
                if (string.IsNullOrEmpty(err))
                {
                    err += chyby;
                }
                else
                {
                    err += "\r\n" + chyby;
                }
                if (!last) err += "\r\n";
            }

            // The record is returned whatever was reported, so callers must inspect err to decide
            // whether it can be used.
            return retVal;

        }
        /// <summary>
        /// Reduced variant: the same item loading, employer, client and job fields (only oid, to
        /// and rel) and attachments, with no endbydeath, unemplcomp or relDetail handling.
        /// </summary>
        public RegZec25.employeeType regzecA210(int poradi, int idForm, bool last, ref string err)
        {
            List<string> ChybovaHlaska = new List<string>();
            // Same grouping as regzecA2OST: item number to the list of trimmed values, in row
            // order.
            Dictionary<string, List<string>> data = AlriDor.Extensions.DataTableExtensions.ToList(SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()), new { cis_polozky = "", hodnota = "" })
                                               .GroupBy(x => x.cis_polozky)
                                               .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // As above, an item with any blank value is dropped entirely, so it counts as missing.
            List<string> keysToRemove = data
            .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
            .Select(kvp => kvp.Key)
            .ToList();
            foreach (string key in keysToRemove)
            {
                data.Remove(key);
            }
            // Same header values: sequence from poradi, act "2", dat the current local time.
            RegZec25.employeeType retVal = new RegZec25.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "2",
                dat = DateTime.Now
            };

            if (data.ContainsKey("10004"))
            {
                retVal.dep = data["10004"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10004");
            }
            // Instantiate and fill RegZec25.clientType
            RegZec25.clientType client = new RegZec25.clientType();
            if (data.ContainsKey("10051"))
            {
                client.ikmpsv = data["10051"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10051");
            }
            retVal.client = client;

            // Instantiate and fill RegZec25.compType
            RegZec25.compType comp = new RegZec25.compType();
            if (data.ContainsKey("10221"))
            {
                comp.vs = data["10221"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10221");
            }
            if (data.ContainsKey("10120"))
            {
                comp.nam = data["10120"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10120");
            }
            retVal.comp = comp;


            // Instantiate and fill RegZec25.jobType
            RegZec25.jobType job = new RegZec25.jobType();
            if (data.ContainsKey("10228"))
            {
                job.oid = data["10228"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10228");
            }
            if (data.ContainsKey("10224"))
            {
                // Parsed with DateTime.Parse under the current culture; a missing 10224 leaves
                // toSpecified false and adds a message.
                job.to = DateTime.Parse(data["10224"][0]);
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10224");
            }
            if (data.ContainsKey("10239"))
            {
                job.rel = data["10239"].First();
            }
            else
            {
                ChybovaHlaska.Add("Není vyplněn povinný údaj 10239");
            }
            // The job object is attached right after its three fields are filled.
            retVal.job = job;

            // Instantiate and fill the attachs list (with RegZec25.attachsTypeAttach)
            List<RegZec25.attachsTypeAttach> attachList = new List<RegZec25.attachsTypeAttach>();
            // Attachments are collected exactly as in regzecA2OST; rows without an int id_blobu
            // are skipped.
            using (var dr = SqlPrikaz.ExecuteReader(string.Format(@"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    int? idBlobu = dr["id_blobu"] as int?;


                    if (idBlobu.HasValue)
                    {
                        int nalezeneSouborId = (int)idBlobu;
                        RegZec25.attachsTypeAttach itemA = new RegZec25.attachsTypeAttach();
                        itemA.data = SqlPrikaz.LoadByteFromInfoBlob(nalezeneSouborId);
                        itemA.name = nazev.SafeTrim();
                        itemA.desc = popis.SafeTrim();

                        attachList.Add(itemA);
                    }
                }
            }

            RegZec25.attachsTypeAttach[] attachArray = attachList.ToArray();
            // An empty array is stored when the form has no usable attachments.
            retVal.attachs = attachArray;
            // Messages are appended to err with the same CRLF rules as in regzecA2OST, and the
            // record is returned regardless of them.
            string chyby = PopisChybRegzec(idForm, ChybovaHlaska);
            if (!string.IsNullOrEmpty(chyby))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += chyby;
                }
                else
                {
                    err += "\r\n" + chyby;
                }
                if (!last) err += "\r\n";
            }
            return retVal;

        }
    }
}
