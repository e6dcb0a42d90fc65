/*
 * Builds one RegZec25 employee record with action code "3" from form data stored in the database,
 * and collects a message for each missing required item. The form's validity date is read first,
 * then all item-number/value pairs of the form are loaded into a dictionary keyed by item number,
 * and items with a blank value are dropped. The client, comp, job, insh, fact and nocitizen
 * sections are filled from that dictionary, and attachments come from a second query whose blob
 * ids are loaded through SqlPrikaz.LoadByteFromInfoBlob. At the end the collected messages go
 * through PopisChybRegzec and are appended to the caller's err string, separated by line breaks.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using RegZec25;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// poradi becomes the record's sqnr, and err is shared across calls, so messages from
        /// earlier records stay in it. An item present with a value DateTime.Parse cannot read
        /// (10009, 10056, 10459, 10223, 10086, 10087, 10109, 10110) throws FormatException out of
        /// the method instead of producing a message.
        /// </summary>
        public RegZec25.employeeType regzecA3SPEC(int poradi, int idForm, bool last, ref string err)
        {
            // Messages are only gathered here and reach the caller through PopisChybRegzec at the
            // end; a missing item never stops the record from being built.
            List<string> popisChyb = new List<string>();
            string query = "SELECT dat_platn_regzec FROM jmhz_formulare WHERE id_formulare = @id_formulare";
            ParametryPrikazu parametry1 = new ParametryPrikazu();
            parametry1.Add(new VelmeZo("id_formulare", idForm));
            // dat_nove is used only in equality comparisons with one fixed date, which decide
            // whether the residence-address items 10520, 10522, 10523 and 10524 are reported when
            // missing.
            DateTime dat_nove = SqlPrikaz.ExecuteScalar<DateTime>(query, ref parametry1);
            // Rows are grouped by item number, so a repeated number maps to a list of trimmed
            // values in reading order, and later code reads only First(). For example, rows
            // ("10054","A ") and ("10054","B") give "10054" -> ["A","B"], and name.fir becomes
            // "A".
            var udaje = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()).ToList(new { cis_polozky = "", hodnota = "" })
                  .GroupBy(x => x.cis_polozky)
                  .ToDictionary(
                      g => g.Key,
                      g => g.Select(x => x.hodnota?.Trim()).ToList()
                  );
            // odstranění položek, které mají null/empty v některé z hodnot
            foreach (var key in udaje.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                // The keys are copied with ToList before the loop, so removing entries does not
                // change the collection being enumerated. One blank value removes the whole item:
                // ["x"," "] drops the key, and the item then counts as missing and gets its
                // message where one applies.
                udaje.Remove(key);
            }

            // dat is the local time at build, and act is always "3" in this method.
            employeeType employee =  new RegZec25.employeeType() { sqnr = poradi.ToString(), act = "3", dat = DateTime.Now };
            RegZec25.clientType client;
            RegZec25.taxidrezidType taxidrezid;
            RegZec25.proofidType proofid;
            RegZec25.compType comp;
            RegZec25.jobType job;
            RegZec25.factType fact;
            RegZec25.factTypeHealtrest healtrest;
            RegZec25.nocitizenType nocitizen;
            List<RegZec25.attachsTypeAttach> attachs;

            // 10004 is required; when it is missing the message is recorded and dep stays unset.
            if (udaje.ContainsKey("10004")) employee.dep = udaje["10004"].First();
            else popisChyb.Add("Není vyplněn povinný údaj 10004");

            if (udaje.ContainsKey("10009"))
            {
                // The *Specified flags follow the XmlSerializer convention: the value-type field
                // is written to XML only when its flag is true.
                employee.fro = DateTime.Parse(udaje["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                employee.froSpecified = false;
                popisChyb.Add("Není vyplněn povinný údaj 10009");
            }

            client = new RegZec25.clientType();


            // The stat object is created only when at least one of 10059 and 10067 is present, so
            // client.stat stays unset otherwise.
            if (udaje.ContainsKey("10059") || udaje.ContainsKey("10067"))
            {
                RegZec25.statType stat = new RegZec25.statType();
                if (udaje.ContainsKey("10067")) stat.cnt = udaje["10067"].First();
                if (udaje.ContainsKey("10059")) stat.mal = udaje["10059"].First();
                client.stat = stat;
            }
            if (udaje.ContainsKey("10057")) client.bno = udaje["10057"].First();
            // 10058 is assigned after 10057, so when both are present bno ends up with the 10058
            // value.
            if (udaje.ContainsKey("10058")) client.bno = udaje["10058"].First();

            if (udaje.ContainsKey("10051")) client.ikmpsv = udaje["10051"].First();
            else popisChyb.Add("Není vyplněn povinný údaj 10051");

            if (udaje.ContainsKey("10060")) client.vcp = udaje["10060"].First();

            // The name section is attached only when at least one of its four items is present.
            if (udaje.ContainsKey("10053") || udaje.ContainsKey("10064")
                || udaje.ContainsKey("10054") || udaje.ContainsKey("10055"))
            {
                nameType name = new nameType();
                if (udaje.ContainsKey("10053")) name.sur = udaje["10053"].First();
                if (udaje.ContainsKey("10064")) name.ona = udaje["10064"].First();
                if (udaje.ContainsKey("10054")) name.fir = udaje["10054"].First();
                if (udaje.ContainsKey("10055")) name.tit = udaje["10055"].First();
                client.name = name;
            }

            if (udaje.ContainsKey("10056"))
            {
                birthType birth = new birthType();
                birth.dat = DateTime.Parse(udaje["10056"].First());
                birth.datSpecified = true;
                client.birth = birth;
            }

            // Once any of these six items is present, the foreign address is built and num, pnu,
            // cit and cnt become required. 10076 alone does not create the section.
            if (udaje.ContainsKey("10077") || udaje.ContainsKey("10078") || udaje.ContainsKey("10079")
                || udaje.ContainsKey("10080") || udaje.ContainsKey("10082") || udaje.ContainsKey("10083"))
            {
                intlAdrType adr = new intlAdrType();
                if (udaje.ContainsKey("10077")) adr.str = udaje["10077"].First();
                if (udaje.ContainsKey("10078")) adr.num = udaje["10078"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaj 10078");
                if (udaje.ContainsKey("10079")) adr.onum = udaje["10079"].First();
                if (udaje.ContainsKey("10082")) adr.pnu = udaje["10082"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaj 10082");
                if (udaje.ContainsKey("10080")) adr.cit = udaje["10080"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaj 10080");
                if (udaje.ContainsKey("10083")) adr.cnt = udaje["10083"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaj 10083");
                if (udaje.ContainsKey("10076")) adr.ruianpoint = udaje["10076"].First();
                client.adr = adr;
            }

            if (udaje.ContainsKey("10512") || udaje.ContainsKey("10513") || udaje.ContainsKey("10514")
                || udaje.ContainsKey("10515") || udaje.ContainsKey("10516") || udaje.ContainsKey("10517"))
            {
                // Same pattern as the foreign address: any of the six items creates fdr, and then
                // num, pnu and cit are required.
                czAdrType adrCzech = new czAdrType();
                if (udaje.ContainsKey("10513")) adrCzech.str = udaje["10513"].First();
                if (udaje.ContainsKey("10514")) adrCzech.num = udaje["10514"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaj 10514");
                if (udaje.ContainsKey("10515")) adrCzech.onum = udaje["10515"].First();
                if (udaje.ContainsKey("10517")) adrCzech.pnu = udaje["10517"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaja 10517");
                if (udaje.ContainsKey("10516")) adrCzech.cit = udaje["10516"].First();
                else popisChyb.Add("Není vyplněn podmínečně povinný údaj 10516");
                if (udaje.ContainsKey("10512")) adrCzech.ruianpoint = udaje["10512"].First();
                client.fdr = adrCzech;
            }

            // taxidrezid is always built, and a missing 10459 always records a message, even when
            // no other tax-residence item is present.
            taxidrezid = new RegZec25.taxidrezidType();
            if (udaje.ContainsKey("10068")) taxidrezid.stat = udaje["10068"].First();
            if (udaje.ContainsKey("10061")) taxidrezid.type = udaje["10061"].First();
            if (udaje.ContainsKey("10062")) taxidrezid.num = udaje["10062"].First();
            if (udaje.ContainsKey("10459"))
            {
                taxidrezid.statchang = DateTime.Parse(udaje["10459"].First());
                taxidrezid.statchangSpecified = true;
            }
            else
            {
                taxidrezid.statchangSpecified = false;
                popisChyb.Add("Není vyplněn podmínečně povinný údaj 10459");
            }
            // The section is attached only when XmlReflection.AreAllXmlPropertiesEmpty returns
            // false for it.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezid)) client.taxidrezid = taxidrezid;


            // RDR nepovinné dokud není DatPlatReg = 1.4.2026
            if (udaje.ContainsKey("10519") || udaje.ContainsKey("10520") || udaje.ContainsKey("10521")
                || udaje.ContainsKey("10522") || udaje.ContainsKey("10523") || udaje.ContainsKey("10524"))
            {
                // rdr is built only when some residence item is present and the country in 10068
                // or 68 does not contain "CZ". For example, 10068 = "SK" builds it, while "CZ"
                // skips it even though items are present. Missing-item messages come only when
                // dat_nove equals the fixed date exactly, time of day included.
                if (((udaje.ContainsKey("10068") && !udaje["10068"].First().Contains("CZ"))
                    || (udaje.ContainsKey("68") && !udaje["68"].First().Contains("CZ"))))
                {
                    RegZec25.rdrType resIden = new RegZec25.rdrType();
                    if (udaje.ContainsKey("10519")) resIden.str = udaje["10519"].First();
                    if (udaje.ContainsKey("10520")) resIden.num = udaje["10520"].First();
                    else if (dat_nove == new DateTime(2026, 4, 1)) popisChyb.Add("Není vyplněn podmínečně povinný údaj 10520");
                    if (udaje.ContainsKey("10521")) resIden.onum = udaje["10521"].First();
                    if (udaje.ContainsKey("10522")) resIden.pnu = udaje["10522"].First();
                    else if (dat_nove == new DateTime(2026, 4, 1)) popisChyb.Add("Není vyplněn podmínečně povinný údaj 10522");
                    if (udaje.ContainsKey("10523")) resIden.cit = udaje["10523"].First();
                    else if (dat_nove == new DateTime(2026, 4, 1)) popisChyb.Add("Není vyplněn podmínečně povinný údaj 10523");
                    if (udaje.ContainsKey("10524")) resIden.cnt = udaje["10524"].First();
                    else if (dat_nove == new DateTime(2026, 4, 1)) popisChyb.Add("Není vyplněn podmínečně povinný údaj 10524");
                    client.rdr = resIden;
                }

            }
            else
            {
                // None of the six residence items is present. When the date matches and the
                // country check finds a value without "CZ", all four required residence items are
                // reported.
                if (dat_nove == new DateTime(2026, 4, 1))
                {
                    if (((udaje.ContainsKey("10068") && !udaje["10068"].First().Contains("CZ"))
                    || (udaje.ContainsKey("68") && !udaje["68"].First().Contains("CZ"))))
                    {
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10520");
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10522");
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10523");
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10524");
                    }
                }
            }
            


            // Unlike taxidrezid, proofid is attached even when none of its four items is present.
            proofid = new proofidType();
            if (udaje.ContainsKey("10069")) proofid.type = udaje["10069"].First();
            if (udaje.ContainsKey("10070")) proofid.num = udaje["10070"].First();
            if (udaje.ContainsKey("10071")) proofid.foreigninst = udaje["10071"].First();
            if (udaje.ContainsKey("10072")) proofid.stat = udaje["10072"].First();
            client.proofid = proofid;

            employee.client = client;

            // 10221 and 10120 are both required.
            comp = new compType();
            if (udaje.ContainsKey("10221")) comp.vs = udaje["10221"].First();
            else popisChyb.Add("Není vyplněn povinný údaj10221");
            if (udaje.ContainsKey("10120")) comp.nam = udaje["10120"].First();
            else popisChyb.Add("Není vyplněn povinný údaj 10120");
            employee.comp = comp;

            // job is completed further down, after the attachments, with 10502 and items 10526 to
            // 10529.
            job = new jobType();
            if (udaje.ContainsKey("10228")) job.oid = udaje["10228"].First();
            else popisChyb.Add("Není vyplněn povinný údaj 10228");
            if (udaje.ContainsKey("10239")) job.rel = udaje["10239"].First();
            else popisChyb.Add("Není vyplněn povinný údaj 10239");
            if (udaje.ContainsKey("10223"))
            {
                job.fro = DateTime.Parse(udaje["10223"].First());
                job.froSpecified = true;
            }
            else job.froSpecified = false;
            employee.job = job;

            // insh is attached only when 10102 is present.
            if (udaje.ContainsKey("10102"))
            {
                RegZec25.inshType insh = new RegZec25.inshType();
                insh.cnr = udaje["10102"].First();
                employee.insh = insh;
            }

            fact = new factType();
            healtrest = new RegZec25.factTypeHealtrest();
            if (udaje.ContainsKey("10085")) healtrest.type = udaje["10085"].First();
            // Only the exact values "N" and "A" set ztp. Any other value, for example "a", leaves
            // ztpSpecified false, the same as a missing item.
            if (udaje.ContainsKey("10090") && udaje["10090"].First() == "N")
            {
                fact.ztp = RegZec25.simpleLType.N;
                fact.ztpSpecified = true;
            }
            else if (udaje.ContainsKey("10090") && udaje["10090"].First() == "A")
            {
                fact.ztp = RegZec25.simpleLType.A;
                fact.ztpSpecified = true;
            }
            else
            {
                fact.ztpSpecified = false;
            }
            if (udaje.ContainsKey("10086"))
            {
                healtrest.fro = DateTime.Parse(udaje["10086"].First());
                healtrest.froSpecified = true;
            }
            else healtrest.froSpecified = false;
            // to is set only when 10087 is present; otherwise toSpecified is left untouched.
            if (udaje.ContainsKey("10087"))
            {
                if (udaje.ContainsKey("10087"))
                {
                    healtrest.to = DateTime.Parse(udaje["10087"].First());
                    healtrest.toSpecified = true;
                }
                else healtrest.toSpecified = false;
            }
            // healtrest is attached first, so healtrest data alone makes fact non-empty and keeps
            // it on the employee.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest)) fact.healtrest = healtrest;
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact)) employee.fact = fact;

            nocitizen = new RegZec25.nocitizenType();


            // freeacc follows 10414 the same way ztp follows 10090: only "A" or "N" mark it
            // specified.
            if (udaje.ContainsKey("10414") && udaje["10414"].First() == "A")
            {
                nocitizen.freeacc = RegZec25.simpleLType.A;
                nocitizen.freeaccSpecified = true;
            }
            else if (udaje.ContainsKey("10414") && udaje["10414"].First() == "N")
            {
                nocitizen.freeacc = RegZec25.simpleLType.N;
                nocitizen.freeaccSpecified = true;
            }
            else
            {
                nocitizen.freeaccSpecified = false;
            }
            // permtype and permid are read when freeacc is N or unspecified, and perm when it is A
            // or unspecified. For example, 10414 = "A" takes only perm from 10105 and ignores
            // 10106 and 10108.
            if ((nocitizen.freeaccSpecified == true && nocitizen.freeacc == RegZec25.simpleLType.N) ||
                nocitizen.freeaccSpecified == false)
            {
                if (udaje.ContainsKey("10106")) nocitizen.permtype = udaje["10106"].First();
            }
            if ((nocitizen.freeaccSpecified == true && nocitizen.freeacc == RegZec25.simpleLType.A) ||
                 nocitizen.freeaccSpecified == false)
            {
                if (udaje.ContainsKey("10105")) nocitizen.perm = udaje["10105"].First();
            }
            if ((nocitizen.freeaccSpecified == true && nocitizen.freeacc == RegZec25.simpleLType.N) ||
                nocitizen.freeaccSpecified == false)
            {
                if (udaje.ContainsKey("10108")) nocitizen.permid = udaje["10108"].First();
            }
            // issue depends on permtype assigned above, so with freeacc A permtype is null and
            // 10107 is ignored.
            if (nocitizen.permtype?.Contains("1") == true)
            {
                if (udaje.ContainsKey("10107")) nocitizen.issue = udaje["10107"].First();
            }
            // permfro and permto test whether 10106 is in the data, not whether permtype was
            // assigned, so they are set even when freeacc is A.
            if (udaje.ContainsKey("10109") && udaje.ContainsKey("10106"))
            {
                nocitizen.permfro = DateTime.Parse(udaje["10109"].First());
                nocitizen.permfroSpecified = true;
            }
            else
            {
                nocitizen.permfroSpecified = false;
            }
            if (udaje.ContainsKey("10110") && udaje.ContainsKey("10106"))
            {
                nocitizen.permto = DateTime.Parse(udaje["10110"].First());
                nocitizen.permtoSpecified = true;
            }
            else
            {
                nocitizen.permtoSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen)) employee.nocitizen = nocitizen;
            attachs = new List<RegZec25.attachsTypeAttach>();
            ParametryPrikazu parametry2 = new ParametryPrikazu();
            parametry2.Add(new VelmeZo("id_formulare", idForm));
            // The using block disposes the reader. The query is parameterized, unlike the item
            // query above, which concatenates the integer id.
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = @id_formulare", parametry2))
            {
                while (rdr.Read())
                {
                    string nazev = rdr["nazev"] as string;
                    string popis = rdr["popis"] as string;
                    // as int? gives a value only when the column comes back as a boxed int; DBNull
                    // or any other type yields null, and that row adds no attachment.
                    int? id_blobu = rdr["id_blobu"] as int?;

                    if (id_blobu.HasValue)
                    {
                        int blobId = id_blobu.Value;
                        RegZec25.attachsTypeAttach att = new RegZec25.attachsTypeAttach();
                        att.data = SqlPrikaz.LoadByteFromInfoBlob(blobId);
                        // Name and description pass through the SafeTrim extension before they are
                        // stored.
                        att.name = nazev.SafeTrim();
                        att.desc = popis.SafeTrim();
                        attachs.Add(att);
                    }

                }
            }
            // attachs is always assigned, as an empty array when the form has no attachment rows.
            RegZec25.attachsTypeAttach[] attacharray = attachs.ToArray();
            employee.attachs = attacharray;

            // employee.job refers to the job object built earlier, so these items extend it in
            // place; 10502 is required.
            if (udaje.ContainsKey("10502")) employee.job.relDetail = udaje["10502"].First();
            else popisChyb.Add("Není vyplněn povinný údaj 10502");
            if (udaje.ContainsKey("10526")) employee.job.preplace = udaje["10526"].First();
            if (udaje.ContainsKey("10527")) employee.job.contractplace = udaje["10527"].First();
            if (udaje.ContainsKey("10528")) employee.job.cit = udaje["10528"].First();
            if (udaje.ContainsKey("10529")) employee.job.municode = udaje["10529"].First();

            // The join works as follows: with err empty and hv "M", err becomes "M"; with err "E"
            // it becomes "E\r\nM". When last is false, a trailing "\r\n" is added.
            string hv = PopisChybRegzec(idForm, popisChyb);
            if (!string.IsNullOrEmpty(hv))
            {
                if (string.IsNullOrEmpty(err))
                    err += hv;
                else
                    err += "\r\n" + hv;

                if (!last)
                    err += "\r\n";
            }

            // The record is returned even when messages were recorded, so the caller has to
            // inspect err to tell whether it is complete.
            return employee;
        }
    }
}
