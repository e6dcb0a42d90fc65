/*
 * Builds one employeeType record per stored form, filled from numbered form items: regzecA4SPEC
 * fills a full action "4" record and regzecA5 a short action "5" record. Each method reads the
 * form's item/value rows from jmhz_udaje into a dictionary keyed by item number and drops items
 * with blank values. It copies the items that are present into nested client, company, job and
 * other objects, and adds a message for each missing required item. Next it attaches the form's
 * stored files from jmhz_prilohy. PopisChybRegzec then turns the collected messages into text that
 * is appended to the caller's err string, and the last flag controls the trailing line break
 * between forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AlriDor.Data;
using AlriDor.Extensions;
using RegZec25;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// Builds an action "4" record for form idForm with sequence number poradi. A missing
        /// required item is reported through err rather than thrown, but a date item whose text
        /// DateTime.Parse cannot read (it uses the current culture) throws a FormatException.
        /// </summary>
        public employeeType regzecA4SPEC(int poradi, int idForm, bool last, ref string err)
        {
            // Holds one message per missing required or conditionally required item; it becomes
            // text only at the end of the method.
            List<string> regZecErrors = new List<string>();
            // Rows are grouped by item number and each value is trimmed, so an item stored on
            // several rows keeps every value, but later code reads only First(). The query has no
            // ORDER BY, so the database decides which duplicate comes first. Keys are not trimmed
            // here, unlike in regzecA5.
            Dictionary<string, List<string>> dict1 = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm).ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // Drops an item entirely when any one of its values is null or whitespace. Example:
            // item 10053 with rows "ABC" and " " groups to ["ABC", ""], so the key is removed and
            // the item counts as missing. The keys are copied with ToList first because a
            // dictionary cannot be changed while it is being enumerated.
            foreach (string key in dict1
                .Where(kvp => kvp.Value != null && kvp.Value.Any(s => String.IsNullOrWhiteSpace(s)))
                .Select(kvp => kvp.Key)
                .ToList())
            {
                dict1.Remove(key);
            }

            // dat is the local time at which the record is built, not a value taken from the form.
            employeeType employee = new employeeType
            {
                sqnr = poradi.ToString(),
                act = "4",
                dat = DateTime.Now
            };

            if (dict1.ContainsKey("10004"))
                employee.dep = dict1["10004"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10004");

            // The ...Specified flags tell XmlSerializer whether to write the matching value-type
            // member. Leaving froSpecified false keeps the date out of the output when item 10009
            // is absent.
            if (dict1.ContainsKey("10009"))
            {
                employee.fro = DateTime.Parse(dict1["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                employee.froSpecified = false;
                regZecErrors.Add("Není vyplněn povinný údaj 10009");
            }

            clientType client = new clientType();

            // When both 10057 and 10058 are present, 10058 is assigned second and overwrites bno.
            if (dict1.ContainsKey("10057"))
                client.bno = dict1["10057"].First();

            if (dict1.ContainsKey("10058"))
                client.bno = dict1["10058"].First();

            if (dict1.ContainsKey("10051"))
                client.ikmpsv = dict1["10051"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10051");

            if (dict1.ContainsKey("10060"))
                client.vcp = dict1["10060"].First();

            // name is created only when at least one of its four items exists. Otherwise
            // client.name stays unset.
            if (dict1.ContainsKey("10053") || dict1.ContainsKey("10054") || dict1.ContainsKey("10055") || dict1.ContainsKey("10064"))
            {
                nameType name = new nameType();
                if (dict1.ContainsKey("10053"))
                    name.sur = dict1["10053"].First();
                if (dict1.ContainsKey("10064"))
                    name.ona = dict1["10064"].First();

                if (dict1.ContainsKey("10054"))
                    name.fir = dict1["10054"].First();
                if (dict1.ContainsKey("10055"))
                    name.tit = dict1["10055"].First();
                client.name = name;
            }
            // birth follows the same rule. Only 10056 is parsed as a date; the other three items
            // are copied as text.
            if (dict1.ContainsKey("10056") || dict1.ContainsKey("10063") || dict1.ContainsKey("10066") || dict1.ContainsKey("10065"))
            {
                birthType birth = new birthType();
                if (dict1.ContainsKey("10056"))
                {
                    birth.dat = DateTime.Parse(dict1["10056"].First());
                    birth.datSpecified = true;
                }
                else
                {
                    birth.datSpecified = false;
                }
                if (dict1.ContainsKey("10063"))
                    birth.nam = dict1["10063"].First();
                if (dict1.ContainsKey("10066"))
                    birth.cit = dict1["10066"].First();
                if (dict1.ContainsKey("10065"))
                    birth.stat = dict1["10065"].First();
                client.birth = birth;

            }
            if (dict1.ContainsKey("10059") || dict1.ContainsKey("10067"))
            {
                statType stat = new statType();
                if (dict1.ContainsKey("10067"))
                    stat.cnt = dict1["10067"].First();
                if (dict1.ContainsKey("10059"))
                    stat.mal = dict1["10059"].First();
                client.stat = stat;
            }

            // The address block runs only when one of these six items exists. Inside it, 10078,
            // 10082, 10080 and 10083 are conditionally required and each adds a message when
            // missing. 10076 is not part of the condition, so 10076 alone does not create an
            // address.
            if (dict1.ContainsKey("10077") || dict1.ContainsKey("10078") || dict1.ContainsKey("10079") || dict1.ContainsKey("10082") || dict1.ContainsKey("10080") || dict1.ContainsKey("10083"))
            {
                intlAdrType adr = new intlAdrType();
                if (dict1.ContainsKey("10077"))
                    adr.str = dict1["10077"].First();
                if (dict1.ContainsKey("10078"))
                    adr.num = dict1["10078"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10078");
                if (dict1.ContainsKey("10079"))
                    adr.onum = dict1["10079"].First();
                if (dict1.ContainsKey("10082"))
                    adr.pnu = dict1["10082"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10082");
                if (dict1.ContainsKey("10080"))
                    adr.cit = dict1["10080"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10080");
                if (dict1.ContainsKey("10083"))
                    adr.cnt = dict1["10083"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10083");
                if (dict1.ContainsKey("10076"))
                    adr.ruianpoint = dict1["10076"].First();
                client.adr = adr;
            }

            // The czAdrType block works like adr above, with 10514, 10517 and 10516 as the
            // conditionally required items. Here the point item 10512 is part of the entry
            // condition.
            if (dict1.ContainsKey("10512") || dict1.ContainsKey("10513") || dict1.ContainsKey("10514") || dict1.ContainsKey("10515") || dict1.ContainsKey("10516") || dict1.ContainsKey("10517"))
            {
                czAdrType fdr = new czAdrType();
                if (dict1.ContainsKey("10513"))
                    fdr.str = dict1["10513"].First();
                if (dict1.ContainsKey("10514"))
                    fdr.num = dict1["10514"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10514");
                if (dict1.ContainsKey("10515"))
                    fdr.onum = dict1["10515"].First();
                if (dict1.ContainsKey("10517"))
                    fdr.pnu = dict1["10517"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10517");
                if (dict1.ContainsKey("10516"))
                    fdr.cit = dict1["10516"].First();
                else
                    regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10516");
                if (dict1.ContainsKey("10512"))
                    fdr.ruianpoint = dict1["10512"].First();
                client.fdr = fdr;
            }

            // Unlike the blocks above, this object is always built. It is attached only when
            // XmlReflection.AreAllXmlPropertiesEmpty returns false for it, and rdr, proofid, job,
            // fact, nocitizen and unemplcomp follow the same pattern.
            taxidrezidType taxidrezid = new taxidrezidType();
            if (dict1.ContainsKey("10068"))
                taxidrezid.stat = dict1["10068"].First();
            if (dict1.ContainsKey("10061"))
                taxidrezid.type = dict1["10061"].First();
            if (dict1.ContainsKey("10062"))
                taxidrezid.num = dict1["10062"].First();
            if (dict1.ContainsKey("10459"))
            {
                taxidrezid.statchang = DateTime.Parse(dict1["10459"].First());
                taxidrezid.statchangSpecified = true;
            }
            else
            {
                taxidrezid.statchangSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezid))
                client.taxidrezid = taxidrezid;

            rdrType rdr = new rdrType();
            if (dict1.ContainsKey("10519"))
                rdr.str = dict1["10519"].First();
            if (dict1.ContainsKey("10520"))
                rdr.num = dict1["10520"].First();
            if (dict1.ContainsKey("10521"))
                rdr.onum = dict1["10521"].First();
            if (dict1.ContainsKey("10522"))
                rdr.pnu = dict1["10522"].First();
            if (dict1.ContainsKey("10523"))
                rdr.cit = dict1["10523"].First();
            if (dict1.ContainsKey("10524"))
                rdr.cnt = dict1["10524"].First();

            if (!XmlReflection.AreAllXmlPropertiesEmpty(rdr))
                client.rdr = rdr;

            // Each of the four proof items adds a message when missing, whether or not proofid
            // ends up attached to client.
            proofidType proofid = new proofidType();
            if (dict1.ContainsKey("10069"))
                proofid.type = dict1["10069"].First();
            else
                regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10069");
            if (dict1.ContainsKey("10070"))
                proofid.num = dict1["10070"].First();
            else
                regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10070");

            if (dict1.ContainsKey("10071"))
                proofid.foreigninst = dict1["10071"].First();
            else
                regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10071");

            if (dict1.ContainsKey("10072"))
                proofid.stat = dict1["10072"].First();
            else
                regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10072");

            if (!XmlReflection.AreAllXmlPropertiesEmpty(proofid))
                client.proofid = proofid;

            employee.client = client;

            // Both company items are required; a missing one adds a message, but comp is attached
            // either way.
            compType comp = new compType();

            if (dict1.ContainsKey("10221"))
                comp.vs = dict1["10221"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10221");

            if (dict1.ContainsKey("10120"))
                comp.nam = dict1["10120"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10120");

            employee.comp = comp;

            // oid and rel are required; the start and end dates are optional and only set their
            // Specified flags when present.
            jobType job = new jobType();

            if (dict1.ContainsKey("10228"))
                job.oid = dict1["10228"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10228");
            if (dict1.ContainsKey("10239"))
                job.rel = dict1["10239"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10239");
            if (dict1.ContainsKey("10223"))
            {
                job.fro = DateTime.Parse(dict1["10223"].First());
                job.froSpecified = true;
            }
            else
            {
                job.froSpecified = false;
            }
            if (dict1.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(dict1["10224"].First());
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
            }

            // The emptiness check runs before items 10502 and 10526–10529 are written below, so
            // those later items play no part in deciding whether job is attached.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(job))
                employee.job = job;

            // insh exists only when item 10102 is present and carries just that one value.
            if (dict1.ContainsKey("10102"))
            {
                inshType insh = new inshType();
                insh.cnr = dict1["10102"].First();
                employee.insh = insh;
            }
            // fact is considered only when 10085 exists; the inner check on 10085 is then always
            // true.
            if (dict1.ContainsKey("10085"))
            {
                factType fact = new factType();
                factTypeHealtrest healtrest = new factTypeHealtrest();

                if (dict1.ContainsKey("10085"))
                    healtrest.type = dict1["10085"].First();

                // Only an exact "A" or "N" maps to simpleLType. Any other text, such as "a",
                // leaves ztp unspecified without adding a message.
                if (dict1.ContainsKey("10090") && dict1["10090"].First() == "A")
                {
                    fact.ztp = simpleLType.A;
                    fact.ztpSpecified = true;
                }
                else if (dict1.ContainsKey("10090") && dict1["10090"].First() == "N")
                {
                    fact.ztp = simpleLType.N;
                    fact.ztpSpecified = true;
                }
                else
                    fact.ztpSpecified = false;

                if (dict1.ContainsKey("10086"))
                {
                    healtrest.fro = DateTime.Parse(dict1["10086"].First());
                    healtrest.froSpecified = true;
                }
                else
                {
                    healtrest.froSpecified = false;
                }
                // Order matters here: fact is tested only after healtrest has been attached to it
                // or left off.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
                    fact.healtrest = healtrest;
                if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
                    employee.fact = fact;
            }
            // Item 10414 sets freeacc. A missing value, or any value other than "A" or "N", leaves
            // it unspecified and adds a conditional-item message.
            nocitizenType nocitizen = new nocitizenType();
            if (dict1.ContainsKey("10414") && dict1["10414"].First() == "A")
            {
                nocitizen.freeacc = simpleLType.A;
                nocitizen.freeaccSpecified = true;
            }
            else if (dict1.ContainsKey("10414") && dict1["10414"].First() == "N")
            {
                nocitizen.freeacc = simpleLType.N;
                nocitizen.freeaccSpecified = true;
            }
            else
            {
                nocitizen.freeaccSpecified = false;
                regZecErrors.Add("Není vyplněn podmínečně povinný údaj 10414");
            }

            // freeacc decides which permit items are read: 10106 and 10108 when it is N, 10105
            // when it is A, and all three when it is unspecified. Example: 10414 = "A" with 10106
            // present leaves permtype unset.
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == simpleLType.N) || !nocitizen.freeaccSpecified)
            {
                if (dict1.ContainsKey("10106"))
                    nocitizen.permtype = dict1["10106"].First();
            }
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == simpleLType.A) || !nocitizen.freeaccSpecified)
            {
                if (dict1.ContainsKey("10105"))
                    nocitizen.perm = dict1["10105"].First();
            }
            // This condition reads employee.nocitizen, not the local nocitizen, which is assigned
            // to employee only further down. When employee.nocitizen or its permtype is null, ??
            // makes the condition true and 10107 is read.
            if (employee.nocitizen?.permtype?.Contains("1") ?? true)
            {
                if (dict1.ContainsKey("10107"))
                    nocitizen.issue = dict1["10107"].First();
            }
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == simpleLType.N) || !nocitizen.freeaccSpecified)
            {
                if (dict1.ContainsKey("10108"))
                    nocitizen.permid = dict1["10108"].First();
            }
            // The permit validity dates are optional; each sets its Specified flag only when
            // present.
            if (dict1.ContainsKey("10109"))
            {
                nocitizen.permfro = DateTime.Parse(dict1["10109"].First());
                nocitizen.permfroSpecified = true;
            }
            else
            {
                nocitizen.permfroSpecified = false;
            }
            if (dict1.ContainsKey("10110"))
            {
                nocitizen.permto = DateTime.Parse(dict1["10110"].First());
                nocitizen.permtoSpecified = true;
            }
            else
            {
                nocitizen.permtoSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen))
                employee.nocitizen = nocitizen;
        
        List<attachsTypeAttach> listAttachments = new();

            // Each stored file row for the form becomes an attachment. The blob bytes are loaded
            // one row at a time while the reader is still open.
            using (var attachs = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}"))
            {
                while (attachs.Read())
                {
                    string name = attachs["nazev"] as string;
                    string desc = attachs["popis"] as string;
                    // `as int?` gives null for DBNull and for any value not boxed as an int, and
                    // such rows are skipped without a message.
                    int? blob_id = attachs["id_blobu"] as int?;
                    

                    if (blob_id != null)
                    {
                        var ls = new attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(blob_id.GetValueOrDefault()),
                            name = name.SafeTrim(),
                            desc = desc.SafeTrim()
                        };
                        listAttachments.Add(ls);
                        
                    }
                }
            }
            // attachs is always an array, and it is empty when no row has a usable blob id.
            var attachments = listAttachments.ToArray();
            employee.attachs = attachments;

            // These job items are written after the emptiness check and go through employee.job
            // rather than the local job variable.
            if (dict1.ContainsKey("10502"))
                employee.job.relDetail = dict1["10502"].First();
            if (dict1.ContainsKey("10526"))
                employee.job.preplace = dict1["10526"].First();
            if (dict1.ContainsKey("10527"))
                employee.job.contractplace = dict1["10527"].First();
            if (dict1.ContainsKey("10528"))
                employee.job.cit = dict1["10528"].First();
            if (dict1.ContainsKey("10529"))
                employee.job.municode = dict1["10529"].First();

            // unemplcomp carries only item 10534 and is attached when that item gives it a value.
            unemplcompType unemplcomp = new unemplcompType();
            if (dict1.ContainsKey("10534"))
                unemplcomp.earlyterm = dict1["10534"].First();
            if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcomp))
                employee.unemplcomp = unemplcomp;

            // The form id and the collected messages are turned into one text; an empty result
            // means there is nothing to report.
            string errmsg = PopisChybRegzec(idForm, regZecErrors);

            if (!string.IsNullOrEmpty(errmsg))
            {
                // Example: the first form with last=false leaves err as msg1 + "\r\n". A second
                // form then finds err non-empty and appends "\r\n" + msg2, so two line breaks end
                // up between the messages. With last=true no trailing break is added.
                if (string.IsNullOrEmpty(err)) { err = err + errmsg; } else { err = err + "\r\n" + errmsg; }
                if (!last) { err = err + "\r\n"; }
            }
            return employee;
            
        }
        /// <summary>
        /// Builds the short action "5" record: department, start date, client id, company items and
        /// job oid, plus attachments. Loading, blank filtering, attachments and error appending
        /// work as in regzecA4SPEC.
        /// </summary>
        public employeeType regzecA5(int poradi, int idForm, bool last, ref string err)
        {
            List<string> regZecErrors = new List<string>();
            // Unlike regzecA4SPEC, this query filters out null values in SQL and trims item
            // numbers before grouping, so " 10004" and "10004" merge into one key.
            Dictionary<string, List<string>> dict1 = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm + " AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky.Trim()).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // Whitespace-only values still pass the SQL filter, so this loop still drops any item
            // that has one, for example "  ".
            foreach (string key in dict1
                 .Where(kvp => kvp.Value != null && kvp.Value.Any(s => String.IsNullOrWhiteSpace(s)))
                 .Select(kvp => kvp.Key)
                 .ToList())
            {
                dict1.Remove(key);
            }

            employeeType employee = new employeeType
            {
                sqnr = poradi.ToString(),
                act = "5",
                dat = DateTime.Now
            };

            if (dict1.ContainsKey("10004"))
                employee.dep = dict1["10004"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10004");

            // A missing 10009 leaves fro out of the output and adds a required-item message.
            if (dict1.ContainsKey("10009"))
            {
                employee.fro = DateTime.Parse(dict1["10009"].First());
                employee.froSpecified = true;
            }
            else { employee.froSpecified = false; regZecErrors.Add("Není vyplněn povinný údaj 10009"); }

            clientType client = new clientType();
            if (dict1.ContainsKey("10051"))
                client.ikmpsv = dict1["10051"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10051");

            employee.client = client;

            compType comp = new compType();
            if (dict1.ContainsKey("10221"))
                comp.vs = dict1["10221"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10221");
            // nvs is required here, while regzecA4SPEC does not read 10222 at all.
            if (dict1.ContainsKey("10222"))
                comp.nvs = dict1["10222"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10222");
            if (dict1.ContainsKey("10120"))
                comp.nam = dict1["10120"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10120");


            employee.comp = comp;

            jobType job = new jobType();

            if (dict1.ContainsKey("10228"))
                job.oid = dict1["10228"].First();
            else
                regZecErrors.Add("Není vyplněn povinný údaj 10228");
            // job is attached here without an emptiness check, even when 10228 is missing.
            employee.job = job;

            List<attachsTypeAttach> listAttachments = new();

            // Same attachment loading as in regzecA4SPEC: rows without an int blob id are skipped.
            using (var attachs = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}"))
            {
                while (attachs.Read())
                {
                    string name = attachs["nazev"] as string;
                    string desc = attachs["popis"] as string;
                    int? blob_id = attachs["id_blobu"] as int?;


                    if (blob_id != null)
                    {
                        var ls = new attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(blob_id.GetValueOrDefault()),
                            name = name.SafeTrim(),
                            desc = desc.SafeTrim()
                        };
                        listAttachments.Add(ls);

                    }
                }
            }
            var attachments = listAttachments.ToArray();
            employee.attachs = attachments;

            // Messages are appended to err with the same separator and last-flag rules as in
            // regzecA4SPEC.
            string errmsg = PopisChybRegzec(idForm, regZecErrors);

            if (!string.IsNullOrEmpty(errmsg))
            {
                if (string.IsNullOrEmpty(err)) { err = err + errmsg; } else { err = err + "\r\n" + errmsg; }
                if (!last) { err = err + "\r\n"; }
            }

            return employee;
        }

        
    }
}
