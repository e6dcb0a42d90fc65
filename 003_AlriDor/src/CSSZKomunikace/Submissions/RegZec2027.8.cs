/*
 * Builds one RegZec27 employee record with act "3" for a stored form. It reads the form's validity
 * date and its item/value rows from the database, groups the values by item code and drops every
 * code that has a blank value. It then fills the record's nested parts (client, addresses, tax
 * residence, company, job, facts, non-citizen permits and attachments) from whichever codes
 * remain. A missing required or conditionally required code adds a Czech message to a list instead
 * of stopping the build. At the end the list goes to PopisChybRegzec, and any text it returns is
 * appended to the caller's ref error string. The record is returned in every case, so the caller
 * has to inspect err to know whether the data was complete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        #region Metody pro vytváření XML příkazů Regzec

        /// <summary>
        /// Metoda pro načtení dat ze zdrojové tabulky do RegZec požadavku na založení zaměstnance - specifická pro A3
        /// </summary>
        /// <param name="poradi">Pořadí</param>
        public RegZec27.employeeType regzecA3SPEC(int poradi, int idForm, bool last, ref string err)
        {
            // Collects one message for each missing or disallowed item. Missing data never throws
            // here; the list becomes text only at the very end, and every check below keeps going
            // after it adds a message.
            var popisChyb = new List<string>();

            //najdu si jestli je datum platnosti 2026 nebo 2027
            string selectDatsql = "SELECT dat_platn_regzec FROM jmhz_formulare WHERE id_formulare = @id_formulare";
            // The form id is bound as a parameter in this query. The parameter collection is
            // passed by ref to ExecuteScalar.
            var parametrDat = new ParametryPrikazu();
            parametrDat.Add(new VelmeZo("id_formulare", idForm));

            // This value is used only in the RDR section, where it is compared for exact equality
            // with one fixed date. Any other value, including that date with a time part, makes
            // the RDR parts optional.
            DateTime datumSearch = SqlPrikaz.ExecuteScalar<DateTime>(selectDatsql, ref parametrDat);

            //vytáhnu data
            const string selectSql = "SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = %idForm";

            //Přeměním tabulku na Dictionary, kde klíčem je cis_polozky a hodnotou je List s hodnotami hodnota
            Dictionary<string, List<string>> slovnik = SqlPrikaz.ExecuteCommand(selectSql.Replace("%idForm", idForm.ToString()))
                .ToList(new {cis_polozky = "", hodnota = ""})
                .GroupBy(x => x.cis_polozky)
                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // A code can have several rows, so its trimmed values are grouped into a list; later
            // code only ever reads the first one. A code is removed completely if any of its
            // values is null, empty or whitespace. For example, a code with values "A" and " "
            // disappears, and if it is a required code it is then reported as missing. After this
            // step ContainsKey means "present and non-blank".
            foreach (string key in slovnik.Where(kvp => kvp.Value != null && kvp.Value.Any((string s) => string.IsNullOrWhiteSpace(s)))
                .Select(kvp => kvp.Key)
                .ToList())
            {
                // The keys were copied to a list first because removing entries while enumerating
                // slovnik itself would throw InvalidOperationException.
                slovnik.Remove(key);
            }

            // sqnr carries the caller's ordinal as text, act is always "3", and dat is stamped
            // with the local current time when the record is built.
            var inputFrom = new RegZec27.employeeType
            {
                sqnr = poradi.ToString(),
                act = "3",
                dat = DateTime.Now
            };

            //DEP
            if (slovnik.ContainsKey("10004"))
            {
                // A required code. When it is absent a message is added and dep stays null, but
                // the record is still built and returned.
                inputFrom.dep = slovnik["10004"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj 10004");
            }

            //FRO
            if (slovnik.ContainsKey("10009"))
            {
                // DateTime.Parse uses the current culture and throws FormatException on unparsable
                // text. Nothing here catches it, so a malformed date ends the whole method and
                // nothing is written to err. The paired Specified flag marks the value-type field
                // as set.
                inputFrom.fro = DateTime.Parse(slovnik["10009"].First());
                inputFrom.froSpecified = true;
            }
            else
            {
                inputFrom.froSpecified = false;
                popisChyb.Add("Není vyplněn povinný údaj 10009");
            }

            //CLIENT
            var client = new RegZec27.clientType();

            // stat is created only if at least one of the two codes exists; otherwise client.stat
            // stays null. The citizenship code read here as cnt is used again in the non-citizen
            // checks further down.
            if (slovnik.ContainsKey("10059") || slovnik.ContainsKey("10067"))
            {
                var tempStat = new RegZec27.statType();
                
                if (slovnik.ContainsKey("10067"))
                {
                    tempStat.cnt = slovnik["10067"].First();
                }

                if (slovnik.ContainsKey("10059"))
                {
                    tempStat.mal = slovnik["10059"].First();
                }
                    
                client.stat = tempStat;
            }

            //bno
            if (slovnik.ContainsKey("10057"))
            {
                client.bno = slovnik["10057"].First();
            }

            // Both codes write to bno. When both are present, the value of this second code
            // remains because it is assigned last.
            if (slovnik.ContainsKey("10058"))
            {
                client.bno = slovnik["10058"].First();
            }

            //IKMPSV
            if (slovnik.ContainsKey("10051"))
            {
                // A required code. Its absence adds a message but does not stop the client from
                // being filled.
                client.ikmpsv = slovnik["10051"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj 10051");
            }

            //VCP
            if (slovnik.ContainsKey("10060"))
            {
                client.vcp = slovnik["10060"].First();
            }

            //NAME
            if (slovnik.ContainsKey("10053") || slovnik.ContainsKey("10064") || slovnik.ContainsKey("10054") || slovnik.ContainsKey("10055"))
            {
                // The name part is built only if at least one of its four codes is present. Parts
                // without a code stay null.
                var newName = new RegZec27.nameType();
                
                if (slovnik.ContainsKey("10053"))
                {
                    newName.sur = slovnik["10053"].First();
                }

                if (slovnik.ContainsKey("10064"))
                {
                    newName.ona = slovnik["10064"].First();
                }

                if (slovnik.ContainsKey("10054"))
                {
                    newName.fir = slovnik["10054"].First();
                }

                if (slovnik.ContainsKey("10055"))
                {
                    newName.tit = slovnik["10055"].First();
                }

                client.name = newName;
            }
        
            //BIRTH
            if (slovnik.ContainsKey("10056"))
            {
                // A birth part exists only when a birth date is given. A malformed value throws,
                // as with the other parsed dates.
                var newBirth = new RegZec27.birthType();
                
                newBirth.dat = DateTime.Parse(slovnik["10056"].First());
                newBirth.datSpecified = true;

                client.birth = newBirth;
            }

            //ADR
            if (slovnik.ContainsKey("10077") || slovnik.ContainsKey("10078") || slovnik.ContainsKey("10079") ||
                slovnik.ContainsKey("10080") || slovnik.ContainsKey("10082") || slovnik.ContainsKey("10083"))
            {
                // The international address is created only when at least one of the six listed
                // codes is present. Inside it, number, postal code, city and country are reported
                // when absent. For example, an address given only as a street produces four
                // messages. Code 10076 fills ruianpoint but does not by itself trigger the block.
                var newIntladr = new RegZec27.intlAdrType();

                if (slovnik.ContainsKey("10077"))
                {
                    newIntladr.str = slovnik["10077"].First();
                }

                if (slovnik.ContainsKey("10078"))
                {
                    newIntladr.num = slovnik["10078"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaj 10078");
                }

                if (slovnik.ContainsKey("10079"))
                {
                    newIntladr.onum = slovnik["10079"].First();
                }

                if (slovnik.ContainsKey("10082"))
                {
                    newIntladr.pnu = slovnik["10082"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaj 10082");
                }
                
                if (slovnik.ContainsKey("10080"))
                {
                    newIntladr.cit = slovnik["10080"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaj 10080");
                }

                if (slovnik.ContainsKey("10083"))
                {
                    newIntladr.cnt = slovnik["10083"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaj 10083");
                }

                if (slovnik.ContainsKey("10076"))
                {
                    newIntladr.ruianpoint = slovnik["10076"].First();
                }
                    
                client.adr = newIntladr;
            }

            //FDR
            if (slovnik.ContainsKey("10512") || slovnik.ContainsKey("10513") || slovnik.ContainsKey("10514") ||
                slovnik.ContainsKey("10515") || slovnik.ContainsKey("10516") || slovnik.ContainsKey("10517"))
            {
                // Same pattern for the Czech address, but here the ruianpoint code 10512 is one of
                // the triggers. Codes 10514, 10517 and 10516 are reported when absent once the
                // block is entered.
                var newCzAdr = new RegZec27.czAdrType();

                if (slovnik.ContainsKey("10513"))
                {
                    newCzAdr.str = slovnik["10513"].First();
                }

                if (slovnik.ContainsKey("10514"))
                {
                    newCzAdr.num = slovnik["10514"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaj 10514");
                }
                    
                if (slovnik.ContainsKey("10515"))
                {
                    newCzAdr.onum = slovnik["10515"].First();
                }

                if (slovnik.ContainsKey("10517"))
                {
                    newCzAdr.pnu = slovnik["10517"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaja 10517");
                }

                if (slovnik.ContainsKey("10516"))
                {
                    newCzAdr.cit = slovnik["10516"].First();
                }
                else
                {
                    popisChyb.Add("Není vyplněn podmínečně povinný údaj 10516");
                }

                if (slovnik.ContainsKey("10512"))
                {
                    newCzAdr.ruianpoint = slovnik["10512"].First();
                }
                    
                client.fdr = newCzAdr;
            }

            //TAXIDREZID
            var taxidrezid = new RegZec27.taxidrezidType();
            
            // taxidrezid is always constructed. A missing 10459 adds a message even when none of
            // the other three tax codes are given.
            if (slovnik.ContainsKey("10068"))
            {
                taxidrezid.stat = slovnik["10068"].First();
            }
                
            if (slovnik.ContainsKey("10061"))
            {
                taxidrezid.type = slovnik["10061"].First();
            }
                
            if (slovnik.ContainsKey("10062"))
            {
                taxidrezid.num = slovnik["10062"].First();
            }

            if (slovnik.ContainsKey("10459"))
            {
                taxidrezid.statchang = DateTime.Parse(slovnik["10459"].First());
                taxidrezid.statchangSpecified = true;
            }
            else
            {
                taxidrezid.statchangSpecified = false;
                popisChyb.Add("Není vyplněn podmínečně povinný údaj 10459");
            }

            // The tax part is attached only when the reflection helper reports at least one XML
            // property set. Otherwise client.taxidrezid keeps its default.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezid))
            {
                client.taxidrezid = taxidrezid;
            }
            
            //RDR

            #region Vyplnění RDR

            if (slovnik.ContainsKey("10519") || slovnik.ContainsKey("10520") || slovnik.ContainsKey("10521") ||
                slovnik.ContainsKey("10522") || slovnik.ContainsKey("10523") || slovnik.ContainsKey("10524"))
            {
                // RDR is filled only if the residence state (code 10068, or the key "68") is
                // present and its first value does not contain "CZ". For example, 10068 = "SK"
                // with 10519 present builds rdr. 10068 = "CZ" skips rdr silently even if RDR codes
                // exist. When neither key exists, the condition is false and rdr is skipped.
                if ((slovnik.ContainsKey("10068") && slovnik["10068"].First().Contains("CZ") == false) ||
                    (slovnik.ContainsKey("68") && slovnik["68"].First().Contains("CZ") == false))
                {
                    var rdr = new RegZec27.rdrType();

                    if (slovnik.ContainsKey("10519"))
                    {
                        rdr.str = slovnik["10519"].First();
                    }

                    if (slovnik.ContainsKey("10520"))
                    {
                        rdr.num = slovnik["10520"].First();
                    } else if (datumSearch == new DateTime(2026, 4, 1))
                    {
                        // Each missing RDR part is reported only when the form's validity date
                        // equals the fixed date. For any other date the part is optional and no
                        // message is added.
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10520");
                    }

                    if (slovnik.ContainsKey("10521"))
                    {
                        rdr.onum = slovnik["10521"].First();
                    }

                    if (slovnik.ContainsKey("10522"))
                    {
                        rdr.pnu = slovnik["10522"].First();
                    } else if (datumSearch == new DateTime(2026, 4, 1))
                    {
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10522");
                    }

                    if (slovnik.ContainsKey("10523"))
                    {
                        rdr.cit = slovnik["10523"].First();
                    } else if (datumSearch == new DateTime(2026, 4, 1))
                    {
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10523");
                    }

                    if (slovnik.ContainsKey("10524"))
                    {
                        rdr.cnt = slovnik["10524"].First();
                    } else if (datumSearch == new DateTime(2026, 4, 1))
                    {
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10524");
                    }

                    client.rdr = rdr;
                }
            }
            else
            {
                // With no RDR code at all, four messages are added, but only for the fixed
                // validity date and a non-CZ residence state. Street and orientation number are
                // never reported, in this branch or in the one above.
                if (datumSearch == new DateTime(2026, 4, 1))
                {
                    if ((slovnik.ContainsKey("10068") && slovnik["10068"].First().Contains("CZ") == false) ||
                        (slovnik.ContainsKey("68") && slovnik["68"].First().Contains("CZ") == false))
                    {
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10520");
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10522");
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10523");
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10524");
                    }
                }
            }

            #endregion

            //Proofid
            var proofid = new RegZec27.proofidType();

            if (slovnik.ContainsKey("10069"))
            {
                proofid.type = slovnik["10069"].First();
            }

            if (slovnik.ContainsKey("10070"))
            {
                proofid.num = slovnik["10070"].First();
            }

            if (slovnik.ContainsKey("10071"))
            {
                proofid.foreigninst = slovnik["10071"].First();
            }

            if (slovnik.ContainsKey("10072"))
            {
                proofid.stat = slovnik["10072"].First();
            }

            // Unlike taxidrezid, proofid is attached unconditionally, even if all four of its
            // fields are empty.
            client.proofid = proofid;
            // The client has to be attached here, before the non-citizen section, because that
            // section reads inputFrom.client.stat.
            inputFrom.client = client;

            //COMP
            var comp = new RegZec27.compType();
            
            // Two required company codes. Each one adds its own message when absent, and comp is
            // attached either way.
            if (slovnik.ContainsKey("10221"))
            {
                comp.vs = slovnik["10221"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj10221");
            }

            if (slovnik.ContainsKey("10120"))
            {
                comp.nam = slovnik["10120"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj 10120");
            }

            inputFrom.comp = comp;
            
            //Job
            var job = new RegZec27.jobType();
            
            if (slovnik.ContainsKey("10228"))
            {
                job.oid = slovnik["10228"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj 10228");
            }
                
            if (slovnik.ContainsKey("10239"))
            {
                job.rel = slovnik["10239"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj 10239");
            }

            // The job start date is optional; its absence adds no message and only clears the
            // Specified flag.
            if (slovnik.ContainsKey("10223"))
            {
                job.fro = DateTime.Parse(slovnik["10223"].First());
                job.froSpecified = true; ;
            }
            else
            {
                job.froSpecified = false;
            }

            inputFrom.job = job;

            //INSH
            if (slovnik.ContainsKey("10102"))
            {
                // The insurance part exists only when 10102 is present.
                var insh = new RegZec27.inshType();
                
                insh.cnr = slovnik["10102"].First();

                inputFrom.insh = insh;
            }

            //FACT

            #region Vyplnění FACT

            var fact = new RegZec27.factType();

            //HEALTREST

            #region Vyplnění HEALTREST

            var factHealtrest = new RegZec27.factTypeHealtrest();

            // The health restriction sub-part is filled from its own codes. Code 10090 below sets
            // ztp on fact itself, not on healtrest.
            if (slovnik.ContainsKey("10085"))
            {
                factHealtrest.type = slovnik["10085"].First();
            }

            // Only the exact values "N" and "A" are mapped. Any other text leaves ztpSpecified at
            // its default and adds no message.
            if (slovnik.ContainsKey("10090"))
            {
                if (slovnik["10090"].First() == "N")
                {
                    fact.ztp = RegZec27.simpleLType.N;
                    fact.ztpSpecified = true;
                }
                else if (slovnik["10090"].First() == "A")
                {
                    fact.ztp = RegZec27.simpleLType.A;
                    fact.ztpSpecified = true;
                }
            }
            else
            {
                fact.ztpSpecified = false;
            }

            if (slovnik.ContainsKey("10086"))
            {
                factHealtrest.fro = DateTime.Parse(slovnik["10086"].First());
                factHealtrest.froSpecified = true;
            }
            else
            {
                factHealtrest.froSpecified = false;
            }
            
            // The end date is set only when 10087 is present; otherwise toSpecified keeps its
            // default.
            if (slovnik.ContainsKey("10087"))
            {
                if (slovnik.ContainsKey("10087"))
                {
                    factHealtrest.to = DateTime.Parse(slovnik["10087"].First());
                    factHealtrest.toSpecified = true;
                }
                else
                {
                    factHealtrest.toSpecified = false;
                }
            }

            // healtrest is attached to fact only if non-empty. fact is then attached to the record
            // only if non-empty, so a ztp value alone is enough to attach fact.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(factHealtrest))
            {
                fact.healtrest = factHealtrest;
            }

            #endregion
            
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
            {
                inputFrom.fact = fact;
            }

            #endregion

            //NOCITIZEN

            #region Vyplnění NOCITIZEN

            var nocitizen = new RegZec27.nocitizenType();

            // freeacc is set only for the exact values "A" or "N". Any other value, or no code at
            // all, leaves it unspecified.
            if (slovnik.ContainsKey("10414"))
            {
                if (slovnik["10414"].First() == "A")
                {
                    nocitizen.freeacc = RegZec27.simpleLType.A;
                    nocitizen.freeaccSpecified = true;
                }
                else if (slovnik["10414"].First() == "N")
                {
                    nocitizen.freeacc = RegZec27.simpleLType.N;
                    nocitizen.freeaccSpecified = true;
                }
            }
            else
            {
                nocitizen.freeaccSpecified = false;
            }
            
            // The permit fields depend on freeacc. permtype and permid are read when it is N or
            // unspecified, perm when it is A or unspecified. For example, "A" reads only 10105,
            // "N" reads 10106 and 10108, and an unrecognised value like "X" reads all three.
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N) || !nocitizen.freeaccSpecified)
            {
                if (slovnik.ContainsKey("10106"))
                {
                    nocitizen.permtype = slovnik["10106"].First();
                }
            }
            
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.A) || !nocitizen.freeaccSpecified)
            {
                if (slovnik.ContainsKey("10105"))
                {
                    nocitizen.perm = slovnik["10105"].First();
                }
            }
            
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N) || !nocitizen.freeaccSpecified)
            {
                if (slovnik.ContainsKey("10108"))
                {
                    nocitizen.permid = slovnik["10108"].First();
                }
            }
            
            // issue depends on the step above. It is read only when permtype was set and contains
            // "1". When permtype was not read it is null, and the null-conditional test is false.
            if (nocitizen.permtype?.Contains("1") == true)
            {
                if (slovnik.ContainsKey("10107"))
                {
                    nocitizen.issue = slovnik["10107"].First();
                }
            }
            
            // Permit start and end dates also require 10106 to exist, whatever freeacc is. If
            // 10106 is absent these dates are ignored even when given.
            if (slovnik.ContainsKey("10109") && slovnik.ContainsKey("10106"))
            {
                nocitizen.permfro = DateTime.Parse(slovnik["10109"].First());
                nocitizen.permfroSpecified = true;
            }
            else
            {
                nocitizen.permfroSpecified = false;
            }
            
            if (slovnik.ContainsKey("10110") && slovnik.ContainsKey("10106"))
            {
                nocitizen.permto = DateTime.Parse(slovnik["10110"].First());
                nocitizen.permtoSpecified = true;
            }
            else
            {
                nocitizen.permtoSpecified = false;
            }
        
            //stayvalidfro a stayvalid to
            if (slovnik.ContainsKey("10067"))
            {
                // Looks up the EU membership flag for the citizenship code 10067, doubling single
                // quotes before the value is inserted into the SQL text. The result is compared
                // only against "a" below.
                string stateUnionString = SqlPrikaz.ExecuteScalarString(
                    "SELECT clen_eu FROM cis_st_prisl WHERE kod_znakovy2 = '" + slovnik["10067"].First().Replace("'", "''") + "'", "");

                // This block is entered only when 10067 exists, so stat.cnt is set. Three cases
                // follow: a non-CZ citizenship without the "a" flag requires 10568, so its absence
                // adds a message. A CZ citizenship makes a present 10568 an error. A non-CZ
                // citizenship with the "a" flag accepts 10568 as optional. For example, "UA"
                // without the flag and no 10568 gives one message.
                if (inputFrom.client.stat?.cnt?.Contains("CZ") == false && stateUnionString != "a")
                {
                    if (slovnik.ContainsKey("10568"))
                    {
                        nocitizen.stayvalidfro = DateTime.Parse(slovnik["10568"].First());
                        nocitizen.stayvalidfroSpecified = true;
                    }
                    else
                    {
                        nocitizen.stayvalidfroSpecified = false;
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10568");
                    }
                }
                else
                {
                    if (inputFrom.client.stat?.cnt?.Contains("CZ") != false && slovnik.ContainsKey("10568"))
                    {
                        popisChyb.Add("Podmínečně povinný údaj 10568 je vyplněn i když by neměl");
                        nocitizen.stayvalidfroSpecified = false;
                    }

                    if (inputFrom.client.stat?.cnt?.Contains("CZ") == false && stateUnionString == "a" && slovnik.ContainsKey("10568"))
                    {
                        nocitizen.stayvalidfro = DateTime.Parse(slovnik["10568"].First());
                        nocitizen.stayvalidfroSpecified = true;
                    }
                }
                
                
                // Applies the same three cases to code 10569, with its own messages for a missing
                // or disallowed value.
                if (inputFrom.client.stat?.cnt?.Contains("CZ") == false && stateUnionString != "a")
                {
                    if (slovnik.ContainsKey("10569"))
                    {
                        nocitizen.stayvalidfro = DateTime.Parse(slovnik["10569"].First());
                        nocitizen.stayvalidfroSpecified = true;
                    }
                    else
                    {
                        nocitizen.stayvalidfroSpecified = false;
                        popisChyb.Add("Není vyplněn podmínečně povinný údaj 10569");
                    }
                }
                else
                {
                    if (inputFrom.client.stat?.cnt?.Contains("CZ") != false && slovnik.ContainsKey("10569"))
                    {
                        popisChyb.Add("Podmínečně povinný údaj 10569 je vyplněn i když by neměl");
                        nocitizen.stayvalidfroSpecified = false;
                    }

                    if (inputFrom.client.stat?.cnt?.Contains("CZ") == false && stateUnionString == "a" && slovnik.ContainsKey("10569"))
                    {
                        nocitizen.stayvalidfro = DateTime.Parse(slovnik["10569"].First());
                        nocitizen.stayvalidfroSpecified = true;
                    }
                }
            }

            // The non-citizen part is attached only if the reflection helper finds at least one
            // property set.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen))
            {
                inputFrom.nocitizen = nocitizen;
            }

            #endregion

            //ATTACH
            var attachlist = new List<RegZec27.attachsTypeAttach>();

            // Every attachment row of the form is read. A row whose id_blobu does not come back as
            // an int, such as a null column, is skipped. Otherwise its bytes are loaded and its
            // name and description are trimmed. The using block disposes the reader.
            using (IDataReader att = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}"))
            {
                while (att.Read())
                {
                    var nazev = att["nazev"] as string;
                    var popis = att["popis"] as string;
                    var id_blobu = att["id_blobu"] as int?;
                    if (id_blobu.HasValue)
                    {
                        var idBlobu = id_blobu.GetValueOrDefault();
                        attachlist.Add(new RegZec27.attachsTypeAttach {
                            data = SqlPrikaz.LoadByteFromInfoBlob(idBlobu),
                            name = nazev.SafeTrim(),
                            desc = popis.SafeTrim()
                        });
                    }
                }
            }

            // attachs is always an array, empty when the form has no usable attachments.
            var attachs = attachlist.ToArray();

            inputFrom.attachs = attachs;

            //pojisteni
            if (slovnik.ContainsKey("10502"))
            {
                // job is already attached to inputFrom by reference, so these later assignments
                // still reach the returned record. 10502 is required; the other job codes here are
                // optional.
                inputFrom.job.relDetail = slovnik["10502"].First();
            }
            else
            {
                popisChyb.Add("Není vyplněn povinný údaj 10502");
            }

            if (slovnik.ContainsKey("10526"))
            {
                inputFrom.job.preplace = slovnik["10526"].First();
            }

            if (slovnik.ContainsKey("10527"))
            {
                inputFrom.job.contractplace = slovnik["10527"].First();
            }

            if (slovnik.ContainsKey("10528"))
            {
                inputFrom.job.cit = slovnik["10528"].First();
            }

            if (slovnik.ContainsKey("10529"))
            {
                inputFrom.job.municode = slovnik["10529"].First();
            }

            //popis chyb pro konkrétní formulář

            var respoCheckr = new RegZec2025();
            // The collected messages and the form id go to PopisChybRegzec on a RegZec2025
            // instance. An empty or null result means nothing is appended to err.
            string chyba = respoCheckr.PopisChybRegzec(idForm, popisChyb);

            if (!string.IsNullOrEmpty(chyba))
            {
                // Appends the messages to err. If err is empty the text goes in directly;
                // otherwise a CRLF is placed first. A trailing CRLF is added unless last is true.
                // For example, a first non-last call gives "text\r\n", and a second call then adds
                // "\r\ntext", which leaves a blank line between the two forms.
                if (string.IsNullOrEmpty(err))
                {
                    err += chyba;
                }
                else
                {
                    err += "\r\n" + chyba;
                }

                if (!last)
                {
                    err += "\r\n";
                }
            }

            // The record is returned even when messages were produced, so err is the only sign
            // that the data was incomplete.
            return inputFrom;
        }
        #endregion
    }
}
