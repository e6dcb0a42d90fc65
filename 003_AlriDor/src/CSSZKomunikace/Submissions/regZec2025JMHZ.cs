/*
 * Builds one employee record of the RegZec25 types for one stored form. It loads the form's item
 * codes and values from jmhz_udaje and fills the nested client, comp, job, insh, fact and
 * nocitizen parts, then adds attachments from jmhz_prilohy. A missing mandatory item, or a
 * conditional item whose trigger holds, adds a Czech message to a list and the build carries on.
 * Later rules read values written earlier in the same method, such as stat.cnt, the tax state,
 * freeacc and permtype, so the order of the blocks matters. The messages then go through
 * PopisChybRegzec into the caller's err, and the record is returned even when messages were added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// poradi becomes the record's sqnr and idForm picks the rows to read. last decides whether
        /// a line break follows this form's messages in err. err is shared across calls and gets
        /// this form's text appended.
        /// </summary>
        public RegZec25.employeeType regzecA1SPEC(int poradi, int idForm, bool last, ref string err)
        {
            // Collects one message per missing or conditionally required item. Nothing here throws
            // for a missing item, so every gap in the form is reported at once instead of only the
            // first.
            var chybneElementy = new List<string>();

            // Groups the rows by item code, so a code stored on several rows maps to a list with
            // one trimmed value per row. Every group has at least one element, so the later
            // First() calls on kept keys cannot hit an empty list.
            Dictionary<string, List<string>> udaje = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm.ToString()}").ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // Drops a whole code if any of its values is null, empty or whitespace. For example, a
            // code with rows "A" and " " is removed entirely and is then treated as not filled.
            // This is why every later ContainsKey check also means the first value is non-blank.
            foreach (var kvp in udaje.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
                udaje.Remove(kvp);

            // act is a fixed "1" and dat is the local build time, not a value taken from the form.
            RegZec25.employeeType employee = new RegZec25.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "1",
                dat = DateTime.Now
            };
            // Only the first value of a code is used everywhere below. Any extra rows for the same
            // code are ignored.
            if (udaje.ContainsKey("10004")) { employee.dep = udaje["10004"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10004"); }
            RegZec25.clientType client = new RegZec25.clientType();
            if (udaje.ContainsKey("10057")) { client.bno = udaje["10057"].First(); }
            // When both 10057 and 10058 are present, 10058 runs second and its value ends up in
            // bno.
            if (udaje.ContainsKey("10058")) { client.bno = udaje["10058"].First(); }
            // Requiring one of 10057 or 10058 depends on 10067 containing "CZ". With 10067 absent,
            // or holding another country, neither code is required.
            if (udaje.ContainsKey("10067") && udaje["10067"].First().Contains("CZ") && !udaje.ContainsKey("10058") && !udaje.ContainsKey("10057"))
            {
                chybneElementy.Add("Není vyplněn jeden z povinných údajů 10057,10058");
            }
            if (udaje.ContainsKey("10051")) { client.ikmpsv = udaje["10051"].First(); }
            if (udaje.ContainsKey("10060")) { client.vcp = udaje["10060"].First(); }
            RegZec25.nameType name = new RegZec25.nameType();
            if (udaje.ContainsKey("10053")) { name.sur = udaje["10053"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10053"); }
            if (udaje.ContainsKey("10064")) { name.ona = udaje["10064"].First(); }
            if (udaje.ContainsKey("10054")) { name.fir = udaje["10054"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10054"); }
            if (udaje.ContainsKey("10055")) { name.tit = udaje["10055"].First(); }
            client.name = name;
            RegZec25.birthType birth = new RegZec25.birthType();
            // The *Specified flags follow the XmlSerializer convention: only when the flag is true
            // is the date written. DateTime.Parse uses the current culture and throws on text it
            // cannot read, which ends the method before err is touched.
            if (udaje.ContainsKey("10056")) { birth.dat = DateTime.Parse(udaje["10056"].First()); birth.datSpecified = true; } else { birth.datSpecified = false; chybneElementy.Add("Není vyplněn povinný údaj 10056"); }
            if (udaje.ContainsKey("10063")) { birth.nam = udaje["10063"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10063"); }
            if (udaje.ContainsKey("10066")) { birth.cit = udaje["10066"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10066"); }
            if (udaje.ContainsKey("10065")) { birth.stat = udaje["10065"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10065"); }
            client.birth = birth;
            RegZec25.statType stat = new RegZec25.statType();
            if (udaje.ContainsKey("10059")) { stat.mal = udaje["10059"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10059"); }
            if (udaje.ContainsKey("10067")) { stat.cnt = udaje["10067"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10067"); }
            client.stat = stat;
            RegZec25.intlAdrType adr = new RegZec25.intlAdrType();
            if (udaje.ContainsKey("10077")) { adr.str = udaje["10077"].First(); }
            if (udaje.ContainsKey("10078")) { adr.num = udaje["10078"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10078"); }
            if (udaje.ContainsKey("10079")) { adr.onum = udaje["10079"].First(); }
            if (udaje.ContainsKey("10082")) { adr.pnu = udaje["10082"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10082"); }
            if (udaje.ContainsKey("10080")) { adr.cit = udaje["10080"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10080"); }
            if (udaje.ContainsKey("10083")) { adr.cnt = udaje["10083"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10083"); }
            if (udaje.ContainsKey("10076")) { adr.ruianpoint = udaje["10076"].First(); }
            client.adr = adr;
            // The fdr block runs only when adr.cnt is present and contains none of CZ, SK, DE, PL
            // or AT. For example, "FR" runs it and "CZ" skips it. A null cnt (10083 missing) makes
            // each "?? true" term false, so the block is skipped and 10083 alone is reported.
            if (!(client.adr?.cnt?.Contains("CZ") ?? true) && !(client.adr?.cnt?.Contains("SK") ?? true) && !(client.adr?.cnt?.Contains("DE") ?? true) && !(client.adr?.cnt?.Contains("PL") ?? true) && !(client.adr?.cnt?.Contains("AT") ?? true))
            {
                RegZec25.czAdrType fdr = new RegZec25.czAdrType();
                if (udaje.ContainsKey("10513")) { fdr.str = udaje["10513"].First(); }
                if (udaje.ContainsKey("10514")) { fdr.num = udaje["10514"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10514"); }
                if (udaje.ContainsKey("10515")) { fdr.onum = udaje["10515"].First(); }
                if (udaje.ContainsKey("10517")) { fdr.pnu = udaje["10517"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10517"); }
                if (udaje.ContainsKey("10516")) { fdr.cit = udaje["10516"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10516"); }
                if (udaje.ContainsKey("10512")) { fdr.ruianpoint = udaje["10512"].First(); }
                client.fdr = fdr;
            }
            RegZec25.taxidrezidType taxidrezid = new RegZec25.taxidrezidType();
            if (udaje.ContainsKey("10068")) { taxidrezid.stat = udaje["10068"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10068"); }
            // The ?? true means a missing 10068 skips the check instead of also demanding 10061
            // and 10062. Contains tests a substring, so any value holding "CZ" counts as CZ.
            if (!(taxidrezid.stat?.Contains("CZ") ?? true))
            {
                if (udaje.ContainsKey("10061")) { taxidrezid.type = udaje["10061"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10061"); }
                if (udaje.ContainsKey("10062")) { taxidrezid.num = udaje["10062"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10062"); }
            }
            client.taxidrezid = taxidrezid;
            // Uses the same condition as the block above, read back from client.taxidrezid, so rdr
            // is built exactly when 10061 and 10062 were required.
            if (!(client.taxidrezid?.stat?.Contains("CZ") ?? true))
            {
                RegZec25.rdrType rdr = new RegZec25.rdrType();
                if (udaje.ContainsKey("10519")) { rdr.str = udaje["10519"].First(); }
                if (udaje.ContainsKey("10520")) { rdr.num = udaje["10520"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10520"); }
                if (udaje.ContainsKey("10521")) { rdr.onum = udaje["10521"].First(); }
                if (udaje.ContainsKey("10522")) { rdr.pnu = udaje["10522"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10522"); }
                if (udaje.ContainsKey("10523")) { rdr.cit = udaje["10523"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10523"); }
                if (udaje.ContainsKey("10524")) { rdr.cnt = udaje["10524"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10524"); }
                client.rdr = rdr;
            }
            // Keyed on the country in 10067 (stat.cnt), not on the tax state. A record can
            // therefore need proofid without rdr, or rdr without proofid.
            if (!(client.stat?.cnt?.Contains("CZ") ?? true))
            {
                RegZec25.proofidType proofid = new RegZec25.proofidType();
                if (udaje.ContainsKey("10069")) { proofid.type = udaje["10069"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10069"); }
                if (udaje.ContainsKey("10070")) { proofid.num = udaje["10070"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10070"); }
                if (udaje.ContainsKey("10071")) { proofid.foreigninst = udaje["10071"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10071"); }
                if (udaje.ContainsKey("10072")) { proofid.stat = udaje["10072"].First(); } else { chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10072"); }
                client.proofid = proofid;
            }
            employee.client = client;
            RegZec25.compType comp = new RegZec25.compType();
            if (udaje.ContainsKey("10221")) { comp.vs = udaje["10221"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10221"); }
            if (udaje.ContainsKey("10120")) { comp.nam = udaje["10120"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10120"); }
            employee.comp = comp;
            RegZec25.jobType job = new RegZec25.jobType();
            if (udaje.ContainsKey("10223")) { job.fro = DateTime.Parse(udaje["10223"].First()); job.froSpecified = true; } else { job.froSpecified = false; chybneElementy.Add("Není vyplněn povinný údaj 10223"); }
            if (udaje.ContainsKey("10224")) { job.to = DateTime.Parse(udaje["10224"].First()); job.toSpecified = true; } else { job.toSpecified = false; }
            if (udaje.ContainsKey("10239")) { job.rel = udaje["10239"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10239"); }
            employee.job = job;
            RegZec25.inshType insh = new RegZec25.inshType();
            if (udaje.ContainsKey("10102")) { insh.cnr = udaje["10102"].First(); } else { chybneElementy.Add("Není vyplněn povinný údaj 10102"); }
            employee.insh = insh;
            RegZec25.factType fact = new RegZec25.factType();
            // healtrest is attached to fact only when the helper reports some serialisable
            // property filled. Otherwise fact.healtrest stays unset and the two conditional blocks
            // below are skipped.
            RegZec25.factTypeHealtrest healtrest = new RegZec25.factTypeHealtrest();
            if (udaje.ContainsKey("10085")) { healtrest.type = udaje["10085"].First(); }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
            {
                fact.healtrest = healtrest;
            }
            if (fact.healtrest?.type != null && !string.IsNullOrEmpty(fact.healtrest.type))
            {
                // "N" is tested before "A", so a value holding both letters, such as "NA", becomes
                // N. A value holding neither is reported just like a missing one.
                if (udaje.ContainsKey("10090") && udaje["10090"].First().Contains("N"))
                {
                    fact.ztp = RegZec25.simpleLType.N;
                    fact.ztpSpecified = true;
                }
                else if (udaje.ContainsKey("10090") && udaje["10090"].First().Contains("A"))
                {
                    fact.ztp = RegZec25.simpleLType.A;
                    fact.ztpSpecified = true;
                }
                else
                {
                    fact.ztpSpecified = false;
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10090");
                }
            }
            if (fact.healtrest?.type != null && !string.IsNullOrEmpty(fact.healtrest.type))
            {
                if (udaje.ContainsKey("10086"))
                {
                    // Writes into the same healtrest object already attached to fact, so the date
                    // ends up in the output without reassigning it.
                    fact.healtrest.fro = DateTime.Parse(udaje["10086"].First());
                    fact.healtrest.froSpecified = true;
                }
                else
                {
                    fact.healtrest.froSpecified = false;
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10086");
                }
            }
            // fact is left off the employee when nothing in it was filled. That happens when 10085
            // was absent or blank.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
            {
                employee.fact = fact;
            }
            RegZec25.nocitizenType nocitizen = new RegZec25.nocitizenType();
            // All nocitizen rules apply only when stat.cnt is present and lacks "CZ". For example,
            // 10067 = "UA" runs them, while "CZ" or a missing 10067 leaves nocitizen empty.
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true))
            {
                // Unlike ztp above, "A" is tested first here, so a value holding both letters
                // becomes A.
                if (udaje.ContainsKey("10414") && udaje["10414"].First().Contains("A"))
                {
                    nocitizen.freeacc = RegZec25.simpleLType.A;
                    nocitizen.freeaccSpecified = true;
                }
                else if (udaje.ContainsKey("10414") && udaje["10414"].First().Contains("N"))
                {
                    nocitizen.freeacc = RegZec25.simpleLType.N;
                    nocitizen.freeaccSpecified = true;
                }
                else
                {
                    nocitizen.freeaccSpecified = false;
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10414");
                }
            }
            // freeacc N requires a permit type (10106) and, further down, 10108. freeacc A
            // requires 10105 instead. When 10414 is missing, freeaccSpecified is false and neither
            // branch runs.
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec25.simpleLType.N)
            {
                if (udaje.ContainsKey("10106"))
                {
                    nocitizen.permtype = udaje["10106"].First();
                }
                else
                {
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10106");
                }
            }
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec25.simpleLType.A)
            {
                if (udaje.ContainsKey("10105"))
                {
                    nocitizen.perm = udaje["10105"].First();
                }
                else
                {
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10105");
                }
            }
            // Any permtype containing "1" also needs 10107. Because permtype is set only in the
            // freeacc N branch, this is reached only for that case.
            if (nocitizen.permtype?.Contains("1") ?? false)
            {
                if (udaje.ContainsKey("10107"))
                {
                    nocitizen.issue = udaje["10107"].First();
                }
                else
                {
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10107");
                }
            }
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec25.simpleLType.N)
            {
                if (udaje.ContainsKey("10108"))
                {
                    nocitizen.permid = udaje["10108"].First();
                }
                else
                {
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10108");
                }
            }
            // A non-empty permtype makes both 10109 and 10110 required. permto is also read by the
            // job-end rule near the end of the method.
            if (!string.IsNullOrEmpty(nocitizen.permtype))
            {
                if (udaje.ContainsKey("10109"))
                {
                    nocitizen.permfro = DateTime.Parse(udaje["10109"].First());
                    nocitizen.permfroSpecified = true;
                }
                else
                {
                    nocitizen.permfroSpecified = false;
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10109");
                }
            }
            if (!string.IsNullOrEmpty(nocitizen.permtype))
            {
                if (udaje.ContainsKey("10110"))
                {
                    nocitizen.permto = DateTime.Parse(udaje["10110"].First());
                    nocitizen.permtoSpecified = true;
                }
                else
                {
                    nocitizen.permtoSpecified = false;
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10110");
                }
            }

            // nocitizen is attached only when something in it was filled, so Czech records carry
            // no nocitizen element.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen))
            {
                employee.nocitizen = nocitizen;
            }

            List<RegZec25.attachsTypeAttach> prilohy = new List<RegZec25.attachsTypeAttach>();

            // Each attachment row becomes one entry in the order the reader returns the rows. The
            // blob bytes are loaded by id through SqlPrikaz.LoadByteFromInfoBlob.
            using (var dr = SqlPrikaz.ExecuteReader($@"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}"))
            {
                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    // The as int? cast yields null for DBNull and for any value not boxed as int.
                    // Such rows are skipped without a message.
                    int? id_blobu = dr["id_blobu"] as int?;
                    if (id_blobu != null)
                    {
                        var attach = new RegZec25.attachsTypeAttach() {
                            data = SqlPrikaz.LoadByteFromInfoBlob(id_blobu.Value),
                            name = nazev.SafeTrim(),
                            desc = popis.SafeTrim(),
                        };
                        prilohy.Add(attach);
                    }
                }
            }

            RegZec25.attachsTypeAttach[] radPrilohy = prilohy.ToArray();

            // attachs is always set, to an empty array when the form has no usable attachment
            // rows.
            employee.attachs = radPrilohy;

            if (udaje.ContainsKey("10502"))
            {
                // employee.job is the job object built earlier, so these later job fields land in
                // the same element.
                employee.job.relDetail = udaje["10502"].First();
            }
            else
            {
                chybneElementy.Add("Není vyplněn povinný údaj 10502");
            }
            // The place in 10526 is required only for records whose stat.cnt lacks "CZ", the same
            // trigger as the nocitizen rules.
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true))
            {
                if (udaje.ContainsKey("10526"))
                {
                    employee.job.preplace = udaje["10526"].First();
                }
                else
                {
                    chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10526");
                }
            }
            if (udaje.ContainsKey("10527"))
            {
                employee.job.contractplace = udaje["10527"].First();
            }
            else
            {
                chybneElementy.Add("Není vyplněn povinný údaj 10527");
            }
            if (udaje.ContainsKey("10528"))
            {
                employee.job.cit = udaje["10528"].First();
            }
            else
            {
                chybneElementy.Add("Není vyplněn povinný údaj 10528");
            }
            if (udaje.ContainsKey("10529"))
            {
                employee.job.municode = udaje["10529"].First();
            }
            else
            {
                chybneElementy.Add("Není vyplněn povinný údaj 10529");
            }

            // Applies only when a job end date (10224) was given and the permit type contains 1, 2
            // or 4. In that case a job ending before permto makes 10534 required, while a job
            // ending on or after permto needs nothing more.
            if (udaje.ContainsKey("10224"))
            {
                if ((employee.nocitizen?.permtype?.Contains("1") ?? false) || (employee.nocitizen?.permtype?.Contains("2") ?? false) || (employee.nocitizen?.permtype?.Contains("4") ?? false))
                {
                    if (employee.job.to < employee.nocitizen.permto)
                    {
                        if (udaje.ContainsKey("10534"))
                        {
                            employee.unemplcomp.earlyterm = udaje["10534"].First();
                        }
                        else
                        {
                            chybneElementy.Add("Není vyplněn podmínečně povinný údaj 10534");
                        }
                    }
                }
            }

            // The message text is built from idForm and the collected list by PopisChybRegzec.
            // Only non-empty text changes err.
            string popisChyb = PopisChybRegzec(idForm, chybneElementy);
            if (!string.IsNullOrEmpty(popisChyb))
            {
                // With err empty and last true, err becomes just the new text. A non-empty err
                // gets a CRLF before the new text, and a trailing CRLF is added whenever last is
                // false.
                if (string.IsNullOrEmpty(err))
                {
                    err += popisChyb;
                }
                else
                {
                    err += "\x0d\x0a" + popisChyb;
                }
                err += (last == true ? string.Empty : "\x0d\x0a");
            }

            return employee;
        }
    }
}
