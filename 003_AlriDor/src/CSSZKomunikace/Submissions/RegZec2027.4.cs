/*
 * Builds employeeType records for a submission from the item values stored for one form in
 * jmhz_udaje, plus the form's attachments from jmhz_prilohy. Both methods load every item of the
 * form into a dictionary keyed by item number. They copy required and conditionally required items
 * into the nested client, company, job and, in regzecA2OST, unemployment objects, adding a message
 * for each item that is missing or present when it must not be. The messages go to
 * RegZec2025.PopisChybRegzec, and any resulting text is appended to the caller's err string. The
 * record is returned even when messages were collected, so the caller has to inspect err.
 */
using System;
using RegZec27;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using AlriDor.Data;
using AlriDor.Extensions;


namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        /// <summary>
        /// Builds the record with job end data and the unemployment block. poradi becomes the
        /// sequence number, idForm selects the stored items and attachments, and last controls the
        /// trailing line break on err. Validation problems never stop the build: each one adds a
        /// message to chyby and leaves the matching field unset.
        /// </summary>
        public employeeType regzecA2OST(int poradi, int idForm, bool last, ref string err)
        {
            // Messages collected over the whole method; they are turned into text only at the end.
            List<string> chyby = new List<string>();
            // Groups all rows by item number, so one item can carry several trimmed values, one
            // per row. Later code mostly uses First(), which is whichever row the query returned
            // first. Item 10386 instead uses the number of its values to drive the pension period
            // loop.
            var dataDict = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()).ToList(new { cis_polozky = "", hodnota = "" })
               .GroupBy(x => x.cis_polozky)
               .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // An item is dropped entirely if any of its values is null, empty or whitespace, and
            // it then counts as missing everywhere below. Example: 10386 stored as {"x", " "} is
            // removed, so the missing-10386 message is produced instead of any period.
            var keysToRemove = dataDict.Where(kvp => kvp.Value != null && kvp.Value.Any(s => String.IsNullOrWhiteSpace(s)))
                              .Select(kvp => kvp.Key)
                              .ToList();

            // Keys are gathered into a separate list first because removing entries while
            // enumerating the dictionary itself would throw.
            foreach (var key in keysToRemove)
            {
                dataDict.Remove(key);
            }
            // The sequence number is the caller's poradi as text, and dat is the local time when
            // the record is built.
            employeeType emp = new employeeType()
            {
                sqnr = poradi.ToString(),
                act = "2",
                dat = DateTime.Now,

            };
            // Items 10004, 10051, 10221, 10120, 10228, 10224 and 10239 are required. When one is
            // present its first value is copied; otherwise a message is added and the field keeps
            // its default.
            if (dataDict.ContainsKey("10004"))
            {
                emp.dep = dataDict["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }
            clientType cli = new clientType();
            if (dataDict.ContainsKey("10051"))
            {
                cli.ikmpsv = dataDict["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            // client, comp and job are always attached to the record, even if every item for them
            // was missing.
            emp.client = cli;
            compType comp = new compType();
            if (dataDict.ContainsKey("10221"))
            {
                comp.vs = dataDict["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10221");
            }
            if (dataDict.ContainsKey("10120"))
            {
                comp.nam = dataDict["10120"].First();
            }

            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }
            emp.comp = comp;
            jobType jt = new jobType();
            if (dataDict.ContainsKey("10228"))
            {
                jt.oid = dataDict["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            if (dataDict.ContainsKey("10224"))
            {
                // DateTime.Parse uses the current culture. Text it cannot read throws and is not
                // caught here, so the whole method fails. toSpecified tells the XML serializer
                // whether to emit the value.
                jt.to = DateTime.Parse(dataDict["10224"].First());
                jt.toSpecified = true;
            }
            else
            {
                jt.toSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10224");
            }
            if (dataDict.ContainsKey("10239"))
            {
                jt.rel = dataDict["10239"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10239");
            }
            // 10225 accepts only A or N. Any other value, or no value, leaves endbydeathSpecified
            // false and reports the item as missing. The fallback still sets endbydeath to N, but
            // it is not emitted because Specified is false.
            if (dataDict.ContainsKey("10225") && dataDict["10225"].First() == "N")
            {
                jt.endbydeath = simpleLType.N;
                jt.endbydeathSpecified = true;
            }
            else if (dataDict.ContainsKey("10225") && dataDict["10225"].First() == "A")
            {
                jt.endbydeath = simpleLType.A;
                jt.endbydeathSpecified = true;
            }
            else
            {
                jt.endbydeathSpecified = false;
                jt.endbydeath = simpleLType.N;
                chyby.Add("Není vyplněn povinný údaj 10225");
            }
            emp.job = jt;

            //11
            unemplcompType ucp = new unemplcompType();
            // The unemployment block is filled only when endbydeath is not A; it can only be A
            // when Specified is true, so this covers both N and an unusable 10225. With A, every
            // item of the block must be absent (final else below).
            if ((jt.endbydeathSpecified && jt.endbydeath != simpleLType.A) || !jt.endbydeathSpecified)
            {
                // 10376 is optional. Without it rsn stays null, and the Contains checks below
                // treat it as containing neither 2 nor 3.
                if (dataDict.ContainsKey("10376"))
                {
                    ucp.rsn = dataDict["10376"].First();
                }
                // Contains is a substring test, so a reason such as "12" counts as containing 2. A
                // reason containing 2 skips the whole block and forbids its items (else branch
                // further down). A reason containing 3 but not 2 forbids the termination items but
                // still requires the pension periods and 10377.
                if (!(ucp.rsn?.Contains("2") ?? false))
                {
                    if (!(ucp.rsn?.Contains("3") ?? false))
                    {
                        // 10525 is required only when the relationship code from 10239 contains
                        // none of M, N, O, P, Q, R or S. The ?? true makes a null rel (10239
                        // missing) skip the requirement. With no rel, typeempl stays null and
                        // neither 10380 nor 10381 is requested.
                        if (!(emp.job.rel?.Contains("M") ?? true))
                        {
                            if (!(emp.job.rel?.Contains("N") ?? true))
                            {
                                if (!(emp.job.rel?.Contains("O") ?? true))
                                {
                                    if (!(emp.job.rel?.Contains("P") ?? true))
                                    {
                                        if (!(emp.job.rel?.Contains("Q") ?? true))
                                        {
                                            if (!(emp.job.rel?.Contains("R") ?? true))
                                            {
                                                if (!(emp.job.rel?.Contains("S") ?? true))
                                                {
                                                    if (dataDict.ContainsKey("10525"))
                                                    {
                                                        ucp.typeempl = dataDict["10525"].First();
                                                    }
                                                    else
                                                    {
                                                        chyby.Add("Není vyplněn podmínečně povinný údaj 10525");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A type containing 1 requires 10380 and a type containing 2 requires
                        // 10381. The two tests are independent, so a type such as "12" requires
                        // both.
                        if (ucp.typeempl?.Contains("1") ?? false)
                        {
                            if (dataDict.ContainsKey("10380"))
                            {
                                ucp.rsnterempl = dataDict["10380"].First();
                            }
                            else
                            {
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10380");
                            }
                        }
                        if (ucp.typeempl?.Contains("2") ?? false)
                        {
                            if (dataDict.ContainsKey("10381"))
                            {
                                ucp.rsnterrel = dataDict["10381"].First();
                            }
                            else
                            {
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10381");
                            }
                        }
                        // 10378 is required, as A or N, only when 10380 is exactly 4 or 5;
                        // otherwise it must be absent. Example: rsnterempl "4" with 10378 "A" sets
                        // belong to A and marks it specified. rsnterempl "1" with 10378 stored
                        // adds the must-not-be-filled message and leaves belong unspecified.
                        if (ucp.rsnterempl != null && (ucp.rsnterempl == "4" || ucp.rsnterempl == "5"))
                        {
                            if (dataDict.ContainsKey("10378") && dataDict["10378"].First() == "A")
                            {
                                ucp.belong = simpleLType.A;
                                ucp.belongSpecified = true;
                            }
                            else if (dataDict.ContainsKey("10378") && dataDict["10378"].First() == "N")
                            {
                                ucp.belong = simpleLType.N;
                                ucp.belongSpecified = true;
                            }
                            else
                            {
                                // Any value of 10378 other than A or N is treated as not filled.
                                ucp.belongSpecified = false;
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10378");
                            }
                        }
                        else
                        {
                            if (dataDict.ContainsKey("10378"))
                            {
                                ucp.belongSpecified = false;
                                chyby.Add("Pokud položka 10380 nenabývá hodnoty 4 nebo 5, nesmí být údaj 10378 vyplněn.");
                            }
                            else
                            {
                                ucp.belongSpecified = false;
                            }
                        }
                        
                        // Compares against the enum's zero value. 10379 is required (as A or N)
                        // only when 10378 was accepted and mapped to that member; in every other
                        // case 10379 must be absent and fullpay is not emitted.
                        if (ucp.belongSpecified && ucp.belong == 0)//10378
                        {
                            if (dataDict.ContainsKey("10379") && dataDict["10379"].First() == "A")
                            {
                                ucp.fullpay = simpleLType.A;
                                ucp.fullpaySpecified = true;
                            }
                            else if(dataDict.ContainsKey("10379") && dataDict["10379"].First()=="N")
                            {
                                ucp.fullpay = simpleLType.N;
                                ucp.fullpaySpecified = true;
                            }
                            else
                            {
                                ucp.fullpaySpecified = false;
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10379");
                            }
                        }
                        else
                        {
                            ucp.fullpaySpecified = false;
                            if (dataDict.ContainsKey("10379"))
                            {
                                chyby.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                            }
                        }
                    }
                    else
                    {
                        // Reason containing 3: none of the termination items may be present. Each
                        // one found adds its own message, and nothing is copied.
                        if(dataDict.ContainsKey("10525"))
                        {
                            chyby.Add("Položka 10525 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10380"))
                        {
                            chyby.Add("Položka 10380 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10378"))
                        {
                            chyby.Add("Položka 10378 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10379"))
                        {
                            chyby.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10381"))
                        {
                            chyby.Add("Položka 10381 je vyplněna ačkoliv by neměla být");
                        }
                    }


                    // Pension periods: each value of 10386 stands for one numbered set (sada 1, 2,
                    // ...). For each set, the from and to values are read again from the table by
                    // set number rather than taken from the dictionary.
                    if (!(ucp.rsn?.Contains("2") ?? false))
                    {
                        if (dataDict.ContainsKey("10386"))
                        {
                            // The array is sized by the number of 10386 rows and filled at index i
                            // - 1, so set numbers are expected to run from 1 up to that count.
                            // Example: three 10386 rows query sada 1, 2 and 3 into slots 0, 1 and
                            // 2.
                            unemplcompTypePensionperiod[] temp = new unemplcompTypePensionperiod[dataDict["10386"].Count()];
                            string datString = "";
                            for (short i = 1; i <= dataDict["10386"].Count(); i++)
                            {
                                // Parameterised lookup of this set's 10386 value. If the lookup
                                // throws, the catch records a message instead of aborting the
                                // loop.
                                string commandText = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10386 AND sada = @sada";
                                var parameters = new ParametryPrikazu
                                {
                                    new VelmeZo("id_formulare", DbType.Int32, idForm),
                                    new VelmeZo("sada", DbType.Int16, i)
                                };
                                try
                                {
                                    datString = SqlPrikaz.ExecuteScalar(commandText, parameters).ToString().SafeTrim();
                                }
                                catch(Exception)
                                {
                                    chyby.Add("Nepodařilo se vyplnit položku 10386");
                                }

                                // The same lookup for the paired end value 10387 of the same set.
                                // datStringTo starts empty for every set.
                                string commandTextTo = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10387 AND sada = @sada";
                                string datStringTo = "";
                                var parametersTo = new ParametryPrikazu
                                {
                                    new VelmeZo("id_formulare", DbType.Int32, idForm),
                                    new VelmeZo("sada", DbType.Int16, i)
                                };
                                try
                                {
                                    datStringTo = SqlPrikaz.ExecuteScalar(commandTextTo, parametersTo).ToString().SafeTrim();
                                }
                                catch(Exception)
                                {
                                    chyby.Add("Nepodařilo se vyplnit položku 10387");
                                }

                                var unp = new unemplcompTypePensionperiod();
                                // A period's from and to dates are set only when the item exists
                                // in the dictionary and the lookup produced non-empty text.
                                // Otherwise the date is left unspecified and a message is added,
                                // but the period is still stored in the array.
                                if (dataDict.ContainsKey("10386") && !string.IsNullOrEmpty(datString))
                                {
                                    unp.fro = DateTime.Parse(datString);
                                    unp.froSpecified = true;
                                }
                                else
                                {
                                    chyby.Add("Není vyplněn podmínečně povinný údaj 10386");
                                    unp.froSpecified = false;
                                }
                                if (dataDict.ContainsKey("10387") && !string.IsNullOrEmpty(datStringTo))
                                {
                                    unp.to = DateTime.Parse(datStringTo);
                                    unp.toSpecified = true;
                                }
                                else
                                {
                                    chyby.Add("Není vyplněn podmínečně povinný údaj 10387");
                                    unp.toSpecified = false;
                                }


                                temp[i - 1] = unp;
                            }
                            ucp.pensionperiod = temp;
                        }
                        else
                        {
                            // Without 10386 no periods are built. 10387 is also reported as
                            // missing when it is absent too.
                            chyby.Add("Není vyplněn podmínečně povinný údaj 10386");
                            if (!dataDict.ContainsKey("10387"))
                            {
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10387");
                            }
                        }

                        // 10377 is required whenever this part of the block is processed.
                        if (dataDict.ContainsKey("10377"))
                        {
                            ucp.avgmonear = dataDict["10377"].First();
                        }
                        else
                        {
                            chyby.Add("Není vyplněn podmínečně povinný údaj 10377");
                        }

                    }
                    else
                    {
                        if (dataDict.ContainsKey("10386"))
                        {
                            chyby.Add("Položka 10386 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10387"))
                        {
                            chyby.Add("Položka 10387 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10377"))
                        {
                            chyby.Add("Položka 10377 je vyplněna ačkoliv by neměla být");
                        }
                        
                    }
                    // Replacement or severance data applies only when 10378 was accepted with the
                    // enum's zero value. With a type containing 1, 10530 is required and 10588
                    // must not be present. Otherwise 10588 is required and 10530 must not be
                    // present. When the excluded item is present, a message is added and neither
                    // value is copied.
                    if (ucp.belongSpecified && ucp.belong == 0)
                    {
                        if (ucp.typeempl?.Contains("1") ?? false)
                        {
                            if (!dataDict.ContainsKey("10588"))
                            {
                                if (dataDict.ContainsKey("10530"))
                                {
                                    ucp.replacement = dataDict["10530"].First();
                                }
                                else
                                {
                                    chyby.Add("Není vyplněn podmínečně povinný údaj 10530");
                                }
                            }
                            else
                            {
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10530/10531");
                            }
                        }
                        else
                        {
                            if(!dataDict.ContainsKey("10530"))
                            {
                                if (dataDict.ContainsKey("10588"))
                                {
                                    ucp.severencebenefit = dataDict["10588"].First();
                                }
                                else
                                {
                                    chyby.Add("Není vyplněn podmínečně povinný údaj 10588");
                                }
                            }
                            else
                            {
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10525");
                            }
                            
                        }
                        
                    }
                    else
                    {
                        // Outside that case, both 10530 and 10588 must be absent.
                        if (dataDict.ContainsKey("10530"))
                        {
                            chyby.Add("Položka 10530 je vyplněna ačkoliv by neměla být");
                        }
                        if (dataDict.ContainsKey("10588"))
                        {
                            chyby.Add("Položka 10588 je vyplněna ačkoliv by neměla být");
                        }
                    }


                    // 10534 is optional and copied whenever the block is processed, including when
                    // the reason contains 2 (see the else below).
                    if (dataDict.ContainsKey("10534"))
                    {
                        ucp.earlyterm = dataDict["10534"].First();
                    }
                    
                }
                else
                {
                    // Reason containing 2: every item of the block except 10534 must be absent,
                    // and each one found adds its own message.
                    if (dataDict.ContainsKey("10525"))
                    {
                        chyby.Add("Položka 10525 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10380"))
                    {
                        chyby.Add("Položka 10380 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10378"))
                    {
                        chyby.Add("Položka 10378 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10379"))
                    {
                        chyby.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10381"))
                    {
                        chyby.Add("Položka 10381 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10386"))
                    {
                        chyby.Add("Položka 10386 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10387"))
                    {
                        chyby.Add("Položka 10387 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10377"))
                    {
                        chyby.Add("Položka 10377 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10530"))
                    {
                        chyby.Add("Položka 10530 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10588"))
                    {
                        chyby.Add("Položka 10588 je vyplněna ačkoliv by neměla být");
                    }
                    if (dataDict.ContainsKey("10534"))
                    {
                        ucp.earlyterm = dataDict["10534"].First();
                    }
                }
            }
            else
            {
                // 10225 is A: every item of the block must be absent. 10534 is neither read nor
                // reported in this case.
                if (dataDict.ContainsKey("10525"))
                {
                    chyby.Add("Položka 10525 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10380"))
                {
                    chyby.Add("Položka 10380 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10378"))
                {
                    chyby.Add("Položka 10378 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10379"))
                {
                    chyby.Add("Položka 10379 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10381"))
                {
                    chyby.Add("Položka 10381 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10386"))
                {
                    chyby.Add("Položka 10386 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10387"))
                {
                    chyby.Add("Položka 10387 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10377"))
                {
                    chyby.Add("Položka 10377 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10530"))
                {
                    chyby.Add("Položka 10530 je vyplněna ačkoliv by neměla být");
                }
                if (dataDict.ContainsKey("10588"))
                {
                    chyby.Add("Položka 10588 je vyplněna ačkoliv by neměla být");
                }
            }
            // ucp is attached only when XmlReflection.AreAllXmlPropertiesEmpty does not return
            // true for it, so a block with no copied values is left out of the record.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(ucp))
            {
                emp.unemplcomp = ucp;
            }
            
            //12
            List<attachsTypeAttach> ats = new List<attachsTypeAttach>();
            // Reads every attachment row of the form. Rows whose id_blobu is not an int, such as a
            // database null, are skipped without a message.
            using (var rdr = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (rdr.Read())
                {
                    string nazev = rdr["nazev"] as string;
                    string popis = rdr["popis"] as string;
                    int? idBlobu = rdr["id_blobu"] as int?;
                    if (idBlobu != null)
                    {
                        int id = (int)idBlobu;
                        attachsTypeAttach att = new attachsTypeAttach();
                        // Content is loaded by blob id for each row while the reader is still
                        // open. Name and description are trimmed with SafeTrim.
                        att.data = SqlPrikaz.LoadByteFromInfoBlob(id);
                        att.name = nazev.SafeTrim();
                        att.desc = popis.SafeTrim();
                        ats.Add(att);
                    }
                }
            }
            // attachs is always set, to an empty array when the form has no usable attachments.
            var attArray = ats.ToArray();
            emp.attachs = attArray;
            
            
            //Další
            if (dataDict.ContainsKey("10502"))
            {
                // 10502 is required and is written into the job object created earlier; emp.job is
                // the same jt instance.
                emp.job.relDetail = dataDict["10502"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10502");
            }

            // A new RegZec2025 instance turns the collected messages into text for this form via
            // PopisChybRegzec. Non-empty text is appended to err, separated by CRLF when err
            // already holds text, and followed by CRLF unless last is true. Example: err empty,
            // text T and last false give err = T + CRLF.
            RegZec2025 r = new RegZec2025();
            string chybetisk = r.PopisChybRegzec(idForm, chyby);
            if (!string.IsNullOrEmpty(chybetisk))
            {
                if (string.IsNullOrEmpty(err))
                    err += chybetisk;
                else
                    err += "\r\n" + chybetisk;

                if (!last)
                    err += "\r\n";
            }
            // The record is returned regardless of errors; err is the only signal that it is
            // incomplete.
            return emp;

        }
        /// <summary>
        /// Builds the shorter record variant: the same header, client, company and job items
        /// (without 10225) plus attachments, but no unemployment block and no 10502. Loading,
        /// blank-value removal and error reporting follow the same rules as regzecA2OST.
        /// </summary>
        public employeeType regzecA210(int poradi, int idForm,bool last,ref string err)
        {
            List<string> chyby = new List<string>();
            // Same grouping as in regzecA2OST. Each item maps to its trimmed values, and any item
            // with a blank value is removed below, so it counts as missing.
            var dataDict = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()).ToList(new { cis_polozky = "", hodnota = "" })
               .GroupBy(x => x.cis_polozky)
               .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            var keysToRemove = dataDict.Where(kvp => kvp.Value != null && kvp.Value.Any(s => String.IsNullOrWhiteSpace(s)))
                              .Select(kvp => kvp.Key)
                              .ToList();

            foreach (var key in keysToRemove)
            {
                dataDict.Remove(key);
            }
            employeeType emp = new employeeType()
            {
                sqnr = poradi.ToString(),
                act = "2",
                dat = DateTime.Now,

            };
            // Required items are copied from their first value or reported as missing, exactly as
            // in regzecA2OST.
            if (dataDict.ContainsKey("10004"))
            {
                emp.dep = dataDict["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }
            clientType cli = new clientType();
            if (dataDict.ContainsKey("10051"))
            {
                cli.ikmpsv = dataDict["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            emp.client = cli;
            compType comp = new compType();
            if (dataDict.ContainsKey("10221"))
            {
                comp.vs = dataDict["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10221");
            }
            if (dataDict.ContainsKey("10120"))
            {
                comp.nam = dataDict["10120"].First();
            }

            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }
            emp.comp = comp;
            jobType jt = new jobType();
            if (dataDict.ContainsKey("10228"))
            {
                jt.oid = dataDict["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            if (dataDict.ContainsKey("10224"))
            {
                // Parse uses the current culture, and an unreadable value throws out of the
                // method.
                jt.to = DateTime.Parse(dataDict["10224"].First());
                jt.toSpecified = true;
            }
            else
            {
                jt.toSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10224");
            }
            if (dataDict.ContainsKey("10239"))
            {
                jt.rel = dataDict["10239"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10239");
            }
            // In this variant the job carries only oid, the end date and the relationship code.
            emp.job = jt;

            //12
            List<attachsTypeAttach> ats = new List<attachsTypeAttach>();
            // Attachment rows without an int blob id are skipped; the rest are loaded and trimmed
            // as in regzecA2OST.
            using (var rdr = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (rdr.Read())
                {
                    string nazev = rdr["nazev"] as string;
                    string popis = rdr["popis"] as string;
                    int? idBlobu = rdr["id_blobu"] as int?;
                    if (idBlobu != null)
                    {
                        int id = (int)idBlobu;
                        attachsTypeAttach att = new attachsTypeAttach();
                        att.data = SqlPrikaz.LoadByteFromInfoBlob(id);
                        att.name = nazev.SafeTrim();
                        att.desc = popis.SafeTrim();
                        ats.Add(att);
                    }
                }
            }
            var attArray = ats.ToArray();
            emp.attachs = attArray;

            // Error text is appended to err with the same CRLF rules. The record is returned even
            // when errors were found.
            RegZec2025 r = new RegZec2025();
            string chybetisk = r.PopisChybRegzec(idForm, chyby);
            if (!string.IsNullOrEmpty(chybetisk))
            {
                if (string.IsNullOrEmpty(err))
                    err += chybetisk;
                else
                    err += "\r\n" + chybetisk;

                if (!last)
                    err += "\r\n";
            }
            return emp;
        }

    }
    
}
