/*
 * Builds one RegZec27 employeeType with act code "4" from the item values saved in jmhz_udaje for
 * a single form id, then adds the form's attachments from jmhz_prilohy. The values are grouped by
 * item code into a dictionary, and every section (header, client, company, job, insurer, facts,
 * non-citizen, attachments, unemployment) reads from it. Missing required or conditionally
 * required items go into a local message list. RegZec2025.PopisChybRegzec formats that list, and
 * the result is appended to the caller's err string. Callers build one form at a time with a
 * running number, passing the same err each time and setting last only on the final form.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using RegZec27;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{   
        public partial class RegZec2027
        {
            /// <summary>
            /// poradi becomes the record's sequence number. idForm selects both the item rows and
            /// the attachment rows. The record is returned even when items are missing; problems
            /// show up only as text appended to err, and last only decides whether a trailing line
            /// break follows that text.
            /// </summary>
            public RegZec27.employeeType regzecA4SPEC(int poradi, int idForm, bool last, ref string err)
            {
                // Collects one message per missing or misplaced item as the sections are filled;
                // it is formatted once at the end of the method.
                List<string> popis_chyb = new List<string>();

                // Groups rows by item code into a list of trimmed values, so several rows for one
                // code become one entry. Every lookup below uses First(), so when a code has
                // several values only the first is used. A null hodnota stays null thanks to
                // ?.Trim().
                var data = SqlPrikaz.ExecuteCommand($@"SELECT cis_polozky, hodnota FROM jmhz_udaje
                                                       WHERE id_formulare = {idForm}")
                        .ToList(new { cis_polozky = "", hodnota = "" })
                        .GroupBy(x => x.cis_polozky)
                        .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

                // Drops every item whose value list contains a null or blank entry, even if its
                // other values are filled. For example, {"10004": ["X", ""]} is removed
                // completely, so 10004 then counts as missing. The keys are copied with ToList
                // first because removing entries from a dictionary while enumerating it throws.
                foreach (string key in data.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
                {
                    data.Remove(key);
                }

                //HEADER
                employeeType employee = new employeeType
                {
                    sqnr = poradi.ToString(),
                    act = "4",
                    dat = DateTime.Now
                };

                // Each required item follows the same pattern: copy the value if present,
                // otherwise record a message naming the item code.
                if (data.ContainsKey("10004"))
                {
                    employee.dep = data["10004"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn povinný údaj 10004");
                }

                if (data.ContainsKey("10009"))
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read, which ends the whole method with no partial result. Every
                    // date item below behaves the same way.
                    employee.fro = DateTime.Parse(data["10009"].First());
                    // Under the XmlSerializer convention, a bool named fooSpecified decides
                    // whether the value-type property foo is written at all. Setting it false
                    // leaves the element out instead of writing a default date.
                    employee.froSpecified = true;
                }
                else
                {
                    employee.froSpecified = false;
                    popis_chyb.Add("Není vyplněn povinný údaj 10009");
                }

                //CLIENT
                clientType client = new clientType();

                // Both 10057 and 10058 write client.bno. Because 10058 is checked second, its
                // value wins when both are present.
                if (data.ContainsKey("10057"))
                {
                    client.bno = data["10057"].First();
                }

                if (data.ContainsKey("10058"))
                {
                    client.bno = data["10058"].First(); ;
                }

                // 10051 is the only client identifier here that is recorded as missing. The other
                // client fields are optional.
                if (data.ContainsKey("10051"))
                {
                    client.ikmpsv = data["10051"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn povinný údaj 10051");
                }

                if (data.ContainsKey("10060"))
                {
                    client.vcp = data["10060"].First();
                }

                //NAME
                if (data.ContainsKey("10053") || data.ContainsKey("10054") || data.ContainsKey("10055") || data.ContainsKey("10064"))
                {
                    var name = new nameType();

                    if (data.ContainsKey("10053"))
                    {
                        name.sur = data["10053"].First(); ;
                    }

                    if (data.ContainsKey("10064"))
                    {
                        name.ona = data["10064"].First();
                    }
                    if (data.ContainsKey("10054"))
                    {
                        name.fir = data["10054"].First(); ;
                    }
                    if (data.ContainsKey("10055"))
                    {
                        name.tit = data["10055"].First(); ;
                    }

                    client.name = name;
                }

                //BIRTH
                if (data.ContainsKey("10056") || data.ContainsKey("10063") || data.ContainsKey("10066") || data.ContainsKey("10065"))
                {
                    var birth = new birthType();

                    if (data.ContainsKey("10056"))
                    {
                        birth.dat = DateTime.Parse(data["10056"].First());
                        birth.datSpecified = true;
                    }
                    else
                    {
                        birth.datSpecified = false;
                    }

                    if (data.ContainsKey("10063"))
                    {
                        birth.nam = data["10063"].First();
                    }
                    if (data.ContainsKey("10066"))
                    {
                        birth.cit = data["10066"].First();
                    }
                    if (data.ContainsKey("10065"))
                    {
                        birth.stat = data["10065"].First();
                    }

                    client.birth = birth;
                }

                //STAT
                if (data.ContainsKey("10059") || data.ContainsKey("10067"))
                {
                    var stat = new statType();

                    if (data.ContainsKey("10067"))
                    {
                        stat.cnt = data["10067"].First(); ;
                    }

                    if (data.ContainsKey("10059"))
                    {
                        stat.mal = data["10059"].First();
                    }

                    client.stat = stat;
                }

                //INTL ADR

                if (data.ContainsKey("10077") || data.ContainsKey("10078") || data.ContainsKey("10079") || data.ContainsKey("10082") || data.ContainsKey("10080") || data.ContainsKey("10083"))
                {
                    var intlAdr = new intlAdrType();

                    if (data.ContainsKey("10077"))
                    {
                        intlAdr.str = data["10077"].First();
                    }

                    if (data.ContainsKey("10078"))
                    {
                        intlAdr.num = data["10078"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10078");
                    }
                    if (data.ContainsKey("10079"))
                    {
                        intlAdr.onum = data["10079"].First();
                    }
                    if (data.ContainsKey("10082"))
                    {
                        intlAdr.pnu = data["10082"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10082");
                    }

                    if (data.ContainsKey("10080"))
                    {
                        intlAdr.cit = data["10080"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10080");
                    }

                    if (data.ContainsKey("10083"))
                    {
                        intlAdr.cnt = data["10083"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10083");
                    }

                    if (data.ContainsKey("10076"))
                    {
                        intlAdr.ruianpoint = data["10076"].First();
                    }

                    client.adr = intlAdr;
                }

                //CZ ADR

                if (data.ContainsKey("10512") || data.ContainsKey("10513") || data.ContainsKey("10514") || data.ContainsKey("10515") || data.ContainsKey("10516") || data.ContainsKey("10517"))
                {
                    var czAdr = new czAdrType();

                    if (data.ContainsKey("10513"))
                    {
                        czAdr.str = data["10513"].First();
                    }

                    if (data.ContainsKey("10514"))
                    {
                        czAdr.num = data["10514"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10514");
                    }
                    if (data.ContainsKey("10515"))
                    {
                        czAdr.onum = data["10515"].First();
                    }
                    if (data.ContainsKey("10517"))
                    {
                        czAdr.pnu = data["10517"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10517");
                    }

                    if (data.ContainsKey("10516"))
                    {
                        czAdr.cit = data["10516"].First();
                    }
                    else
                    {
                        popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10516");
                    }

                    if (data.ContainsKey("10512"))
                    {
                        czAdr.ruianpoint = data["10512"].First();
                    }

                    client.fdr = czAdr;
                }

                //TAXIDREZID

                var taxidrezid = new taxidrezidType();
                if (data.ContainsKey("10068"))
                {

                    taxidrezid.stat = data["10068"].First();
                }
                if (data.ContainsKey("10061"))
                {
                    taxidrezid.type = data["10061"].First();
                }
                if (data.ContainsKey("10062"))
                {
                    taxidrezid.num = data["10062"].First();
                }
                if (data.ContainsKey("10459"))
                {
                    taxidrezid.statchang = DateTime.Parse(data["10459"].First());
                    taxidrezid.statchangSpecified = true;
                }
                else
                {
                    taxidrezid.statchangSpecified = false;
                }



                if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezid))
                {
                    client.taxidrezid = taxidrezid;
                }


                //RDR
                var rdr = new rdrType();
                if (data.ContainsKey("10519"))
                {
                    rdr.str = data["10519"].First();
                }

                if (data.ContainsKey("10520"))
                {
                    rdr.num = data["10520"].First();
                }
                if (data.ContainsKey("10521"))
                {
                    rdr.onum = data["10521"].First();
                }
                if (data.ContainsKey("10522"))
                {
                    rdr.pnu = data["10522"].First();
                }
                if (data.ContainsKey("10523"))
                {
                    rdr.cit = data["10523"].First();
                }
                if (data.ContainsKey("10524"))
                {
                    rdr.cnt = data["10524"].First();
                }

                if (!XmlReflection.AreAllXmlPropertiesEmpty(rdr))
                {
                    client.rdr = rdr;
                }

                //PROOFID
                var proofid = new proofidType();
                if (data.ContainsKey("10069"))
                {
                    proofid.type = data["10069"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10069");
                }

                if (data.ContainsKey("10070"))
                {
                    proofid.num = data["10070"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10070");
                }

                if (data.ContainsKey("10071"))
                {
                    proofid.foreigninst = data["10071"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10071");
                }

                if (data.ContainsKey("10072"))
                {
                    proofid.stat = data["10072"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10072");
                }

                if (!XmlReflection.AreAllXmlPropertiesEmpty(proofid))
                {
                    client.proofid = proofid;
                }



                // client is attached unconditionally, even if every optional part above was
                // skipped.
                employee.client = client;

                //COMPANY
                var comp = new compType();

                if (data.ContainsKey("10221"))
                {
                    comp.vs = data["10221"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn povinný údaj 10221");
                }

                if (data.ContainsKey("10120"))
                {
                    comp.nam = data["10120"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn povinný údaj 10120");
                }




                employee.comp = comp;

                //JOB
                var job = new jobType();

                if (data.ContainsKey("10228"))
                {
                    job.oid = data["10228"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn povinný údaj 10228");
                }

                if (data.ContainsKey("10239"))
                {
                    job.rel = data["10239"].First();
                }
                else
                {
                    popis_chyb.Add("Není vyplněn povinný údaj 10239");
                }



                if (data.ContainsKey("10223"))
                {
                    job.fro = DateTime.Parse(data["10223"].First());
                    job.froSpecified = true;
                }
                else
                {
                    job.froSpecified = false;
                }


                if (data.ContainsKey("10224"))
                {
                    job.to = DateTime.Parse(data["10224"].First());
                    job.toSpecified = true;
                }
                else
                {
                    job.toSpecified = false;
                }

                if (!XmlReflection.AreAllXmlPropertiesEmpty(job))
                {
                    employee.job = job;
                }

                // The insurer element exists only when 10102 is present, and it carries only that
                // one value.
                if (data.ContainsKey("10102"))
                {
                    var insh = new inshType();

                    insh.cnr = data["10102"].First();

                    employee.insh = insh;
                }



                //FACT
                if (data.ContainsKey("10085"))
                {
                    var fact = new factType();
                    var healtrest = new factTypeHealtrest();


                    if (data.ContainsKey("10085"))
                    {
                        healtrest.type = data["10085"].First();
                    }

                    // Only the exact strings "A" and "N" are mapped to simpleLType. Any other
                    // value, lowercase included, leaves ztpSpecified false and adds no message.
                    if (data.ContainsKey("10090") && data["10090"].First() == "A")
                    {
                        fact.ztp = RegZec27.simpleLType.A;
                        fact.ztpSpecified = true;
                    }
                    else if (data.ContainsKey("10090") && data["10090"].First() == "N")
                    {
                        fact.ztp = RegZec27.simpleLType.N;
                        fact.ztpSpecified = true;
                    }
                    else
                    {
                        fact.ztpSpecified = false;
                    }

                    if (data.ContainsKey("10086"))
                    {
                        healtrest.fro = DateTime.Parse(data["10086"].First());
                        healtrest.froSpecified = true;
                    }
                    else
                    {
                        healtrest.froSpecified = false;
                    }

                    // healtrest is nested into fact only if it holds something, and fact is then
                    // attached under the same check. Because 10085 is present at this point,
                    // healtrest.type is set.
                    if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
                    {
                        fact.healtrest = healtrest;
                    }

                    if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
                    {
                        employee.fact = fact;
                    }


                }

                //NOCITIZEN
                var nocitizen = new nocitizenType();

                // 10414 drives the rest of this section. It is reported as missing unless it is
                // exactly "A" or "N", and in that case the flag stays unspecified.
                if (data.ContainsKey("10414") && data["10414"].First() == "A")
                {
                    nocitizen.freeacc = RegZec27.simpleLType.A;
                    nocitizen.freeaccSpecified = true;
                }
                else if (data.ContainsKey("10414") && data["10414"].First() == "N")
                {
                    nocitizen.freeacc = RegZec27.simpleLType.N;
                    nocitizen.freeaccSpecified = true;
                }
                else
                {
                    nocitizen.freeaccSpecified = false;
                    popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10414");
                }


                // The permit type from 10106 is read when freeacc is N or unspecified; with
                // freeacc A it is skipped.
                if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N) || nocitizen.freeaccSpecified == false)
                {
                    if (data.ContainsKey("10106"))
                    {
                        nocitizen.permtype = data["10106"].First(); ;
                    }
                }

                // The permit from 10105 is read in the opposite case, when freeacc is A or
                // unspecified, so with an unspecified freeacc both are read.
                if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.A) || nocitizen.freeaccSpecified == false)
                {
                    if (data.ContainsKey("10105"))
                    {
                        nocitizen.perm = data["10105"].First();
                    }
                }



                // The ?? true makes a null permtype count as a match. With freeacc A, permtype was
                // never set, so 10107 is still read. With permtype "2", it is skipped.
                if (nocitizen.permtype?.Contains("1") ?? true)
                {
                    if (data.ContainsKey("10107"))
                    {
                        nocitizen.issue = data["10107"].First();
                    }
                }

                // permid follows the same condition as permtype: N or unspecified.
                if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N) || nocitizen.freeaccSpecified == false)
                {
                    if (data.ContainsKey("10108"))
                    {
                        nocitizen.permid = data["10108"].First();
                    }
                }

                // The permit validity dates are optional and only set their Specified flags.
                if (data.ContainsKey("10109"))
                {
                    nocitizen.permfro = DateTime.Parse(data["10109"].First());
                    nocitizen.permfroSpecified = true;
                }
                else
                {
                    nocitizen.permfroSpecified = false;
                }
                if (data.ContainsKey("10110"))
                {
                    nocitizen.permto = DateTime.Parse(data["10110"].First());
                    nocitizen.permtoSpecified = true;
                }
                else
                {
                    nocitizen.permtoSpecified = false;
                }



                // The stay-validity rules run only when 10067 exists, so client.stat.cnt is set
                // and the null-conditional chains below resolve to a real Contains result.
                if (data.ContainsKey("10067"))
                {
                    // Looks up the EU-membership flag for the 10067 code and doubles any single
                    // quote so the value stays inside the SQL literal. The second argument is
                    // passed to ExecuteScalarString along with the query.
                    var eu = SqlPrikaz.ExecuteScalarString(@"SELECT clen_eu FROM cis_st_prisl WHERE kod_znakovy2 = '" + data["10067"].First().Replace("'", "''") + "'", "");

                    //pokud neni v CR
                    if ((!employee.client?.stat?.cnt?.Contains("CZ") ?? false) && eu != "a")
                    {
                        if (data.ContainsKey("10568"))
                        {
                            nocitizen.stayvalidfro = DateTime.Parse(data["10568"].First());
                            nocitizen.stayvalidfroSpecified = true;
                        }
                        else
                        {
                            nocitizen.stayvalidfroSpecified = false;
                            popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10568");
                        }
                    }
                    //pokud je v CR nebo je v eu
                    else
                    {
                        // When cnt contains "CZ", a filled 10568 is reported as wrongly present
                        // and its flag is forced false. A non-CZ EU country, for example cnt "DE"
                        // with eu "a", falls through to the optional read below.
                        if (employee.client?.stat?.cnt?.Contains("CZ") ?? false)
                        {
                            if (data.ContainsKey("10568"))
                            {
                                popis_chyb.Add("Podmínečně povinný údaj 10568 je vyplněn i když by neměl");
                            }
                            nocitizen.stayvalidfroSpecified = false;
                        }

                        if (!employee.client?.stat?.cnt?.Contains("CZ") ?? false)
                        {
                            if (eu == "a" && data.ContainsKey("10568"))
                            {
                                nocitizen.stayvalidfro = DateTime.Parse(data["10568"].First());
                                nocitizen.stayvalidfroSpecified = true;
                            }
                        }

                    }

                    // 10569 follows the same three cases but writes the same stayvalidfro field.
                    // When both items are read, the 10569 date replaces the 10568 one. In the
                    // required branch, a missing 10569 resets stayvalidfroSpecified to false even
                    // if 10568 had set it.
                    if ((!employee.client?.stat?.cnt?.Contains("CZ") ?? false) && eu != "a")
                    {
                        if (data.ContainsKey("10569"))
                        {
                            nocitizen.stayvalidfro = DateTime.Parse(data["10569"].First());
                            nocitizen.stayvalidfroSpecified = true;
                        }
                        else
                        {
                            nocitizen.stayvalidfroSpecified = false;
                            popis_chyb.Add("Není vyplněn podmínečně povinný údaj 10569");
                        }
                    }
                    else
                    {
                        if (employee.client?.stat?.cnt?.Contains("CZ") ?? false)
                        {
                            if (data.ContainsKey("10569"))
                            {
                                popis_chyb.Add("Podmínečně povinný údaj 10569 je vyplněn i když by neměl");
                            }
                            nocitizen.stayvalidfroSpecified = false;
                        }
                        if (!employee.client?.stat?.cnt?.Contains("CZ") ?? false)
                        {
                            if (eu == "a" && data.ContainsKey("10569"))
                            {
                                nocitizen.stayvalidfro = DateTime.Parse(data["10569"].First());
                                nocitizen.stayvalidfroSpecified = true;
                            }
                        }

                    }
                }


                // nocitizen is attached only when the emptiness check finds something set; it is
                // built for every form regardless of citizenship.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen))
                {
                    employee.nocitizen = nocitizen;
                }



                List<attachsTypeAttach> attachs = new List<attachsTypeAttach>();

                // The reader sits in a using block, so it is disposed even if loading a blob
                // throws.
                using (IDataReader reader = SqlPrikaz.ExecuteReader($@"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}", null))
                {
                    while (reader.Read())
                    {

                        string nazev = reader["nazev"] as string;
                        string popis = reader["popis"] as string;
                        // as int? gives null for DBNull and for any boxed type other than int.
                        // Such rows are skipped silently and add no message.
                        int? idBlobu = reader["id_blobu"] as int?;

                        if (idBlobu != null)
                        {
                            // The blob bytes are loaded one row at a time while the reader is
                            // still open.
                            var attach = new attachsTypeAttach
                            {
                                data = SqlPrikaz.LoadByteFromInfoBlob((int)idBlobu),
                                name = nazev.SafeTrim(),
                                desc = popis.SafeTrim()
                            };
                            attachs.Add(attach);
                        }
                    }
                }

                // employee.attachs is always assigned, so a form without attachments gets an empty
                // array rather than null.
                var attachs2 = attachs.ToArray();

                employee.attachs = attachs2;
                // The items 10502 and 10526 to 10529 go into employee.job after attachments are
                // added, so they need the job element from the job section to be attached.
                if (data.ContainsKey("10502"))
                {
                    employee.job.relDetail = data["10502"].First();
                }

                if (data.ContainsKey("10526"))
                {
                    employee.job.preplace = data["10526"].First();
                }

                if (data.ContainsKey("10527"))
                {
                    employee.job.contractplace = data["10527"].First();
                }

                if (data.ContainsKey("10528"))
                {
                    employee.job.cit = data["10528"].First();
                }

                if (data.ContainsKey("10529"))
                {
                    employee.job.municode = data["10529"].First();
                }

                //UNEMPLCOMP
                var unemplcomp = new unemplcompType();

                if (data.ContainsKey("10534"))
                {
                    unemplcomp.earlyterm = data["10534"].First();
                }

                if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcomp))
                {
                    employee.unemplcomp = unemplcomp;
                }




                RegZec2025 regZec2025 = new RegZec2025();

                // Formatting of the message list is delegated to the 2025 submission class
                // together with the form id. An empty result means nothing is appended to err.
                string chyby = regZec2025.PopisChybRegzec(idForm, popis_chyb);
                if (!string.IsNullOrEmpty(chyby))
                {
                    // An empty err receives the text directly; otherwise a CRLF separates it from
                    // earlier forms. For example, "X" from a non-last form gives "X\r\n", and a
                    // later "Y" then gives "X\r\n\r\nY".
                    if (string.IsNullOrEmpty(err))
                    {
                        err = err + chyby;
                    }
                    else
                    {
                        err = err + "\r\n" + chyby;
                    }

                    // The trailing CRLF is added only for forms that are not last, so the final
                    // form's messages end the string without a line break.
                    if (!last)
                    {
                        err = err + "\r\n";
                    }
                }
                // The record is returned in every case; callers must check err to learn whether
                // required items were missing.
                return employee;
            }

        }
    }
