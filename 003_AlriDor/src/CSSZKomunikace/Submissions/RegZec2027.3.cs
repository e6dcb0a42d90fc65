/*
 * Builds one employee record of the regzecA1SPEC kind for form idForm. It loads the form's item
 * values from jmhz_udaje into a dictionary keyed by item number, then fills the nested client,
 * comp, job, insh, fact and nocitizen parts from it, and finally adds the form's attachments from
 * jmhz_prilohy. Each missing mandatory or conditionally mandatory item adds a Czech message to a
 * shared list instead of stopping the build. Many conditions depend on whether a country code
 * contains "CZ", so client.stat must be filled before the proofid, nocitizen and job.preplace
 * steps read it. The message list then goes through RegZec2025.PopisChybRegzec, and any resulting
 * text is appended to err.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        /// <summary>
        /// Funkce pro vytvoreni dat zamestnance pro typ "regzecA1SPEC"
        /// </summary>
        public RegZec27.employeeType regzecA1SPEC(int poradi, int idForm, bool last, ref string err)
        {
            // Collects every validation message in the order the checks run; nothing is thrown for
            // missing data, so the caller sees problems only through err.
            var pocchyb = new List<string>();
            #region get data
            // idForm is an int, so it enters the SQL text as plain digits; each row is mapped onto
            // the anonymous shape of the template object, giving string item number and value.
            var tableUdaje = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm).ToList(new { cis_polozky = "", hodnota = "" });
            // Groups the rows by item number so one item can hold several values, each trimmed; a
            // null value stays null. Every list holds at least one element, because a group exists
            // only for a row, so the later First() calls never meet an empty list.
            var dicUDaje = tableUdaje.GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            //pokud je ve slovniku cislo polozky, ktere v sade obsahuje prazdnou hodnotu, pak jej zde vyhodim
            foreach (var key in dicUDaje.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                // The whole item is dropped if any one of its values is null or whitespace, even
                // when other values of the same item are filled; after this, ContainsKey alone
                // decides whether an item counts as filled.
                dicUDaje.Remove(key);
            }

            #endregion

            // sqnr carries the caller's sequence number as text, act is fixed to "1" and dat takes
            // the current local time at build.
            var employee = new RegZec27.employeeType() { sqnr = poradi.ToString(), act = "1", dat = DateTime.Now };

            #region A7.dep
            // Each mandatory item follows this pattern: if the key is absent a message naming the
            // item number is queued, otherwise its first value is copied into the output field.
            if (!dicUDaje.ContainsKey("10004"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10004");
            }
            else
            {
                employee.dep = dicUDaje["10004"].First();
            }
            #endregion

            #region client
            var client = new RegZec27.clientType();
            #region client.bno
            if (dicUDaje.ContainsKey("10057"))
            {
                // bno is optional here; no message is added when 10057 is absent.
                client.bno = dicUDaje["10057"].First();
            }
            #endregion

            #region odstraněno od verze 2024: client.bno
            if (dicUDaje.ContainsKey("10058"))
            {
                // Runs after the 10057 step, so when both items are present the 10058 value
                // overwrites bno.
                client.bno = dicUDaje["10058"].First();
            }
            #endregion
            #region odstraněno od verze 2024: povinný údaj v případě vyplnění ČR
            // Error only when the country item 10067 contains "CZ" and neither of the two bno
            // sources is filled; for example 10067 = "CZ" with no 10057 or 10058 adds the message,
            // while 10067 = "SK" adds nothing.
            if ((dicUDaje.ContainsKey("10067") && dicUDaje["10067"].First().Contains("CZ"))
                && (!dicUDaje.ContainsKey("10058") && !dicUDaje.ContainsKey("10057")))
            {
                pocchyb.Add("Není vyplněn jeden z povinných údajů 10057,10058");
            }
            #endregion

            #region odstraněno od verze 2023: client.ikmpsv
            if (dicUDaje.ContainsKey("10051"))
            {
                // Optional item copied only when present.
                client.ikmpsv = dicUDaje["10051"].First();
            }
            #endregion

            #region odstraněno od verze 2024: client.vcp
            if (dicUDaje.ContainsKey("10060"))
            {
                // Optional item copied only when present.
                client.vcp = dicUDaje["10060"].First();
            }
            #endregion

            #region client.name
            // The name object is always created and attached, even if the mandatory parts are
            // missing, so client.name is never null.
            var name = new RegZec27.nameType();
            if (!dicUDaje.ContainsKey("10053"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10053");
            }
            else
            {
                name.sur = dicUDaje["10053"].First();
            }
            #region odstraněno od verze 2024 name.ona
            if (dicUDaje.ContainsKey("10064"))
            {
                // Optional, copied without a message when absent.
                name.ona = dicUDaje["10064"].First();
            }
            #endregion
            if (!dicUDaje.ContainsKey("10054"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10054");
            }
            else
            {
                name.fir = dicUDaje["10054"].First();
            }
            // Title is optional.
            if (dicUDaje.ContainsKey("10055"))
            {
                name.tit = dicUDaje["10055"].First();
            }

            client.name = name;
            #endregion

            #region client.birth
            // The birth object is always attached; only its fields depend on the data.
            var birth = new RegZec27.birthType();
            if (!dicUDaje.ContainsKey("10056"))
            {
                // With the date missing, datSpecified stays false so the date field is marked as
                // having no value.
                birth.datSpecified = false;
                pocchyb.Add("Není vyplněn povinný údaj 10056");
            }
            else
            {
                // DateTime.Parse uses the current culture and throws a FormatException on text it
                // cannot read, which ends the whole method before err is touched.
                birth.dat = DateTime.Parse(dicUDaje["10056"].First());
                birth.datSpecified = true;
            }
            if (!dicUDaje.ContainsKey("10063"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10063");
            }
            else
            {
                birth.nam = dicUDaje["10063"].First();
            }
            if (!dicUDaje.ContainsKey("10066"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10066");
            }
            else
            {
                birth.cit = dicUDaje["10066"].First();
            }
            if (!dicUDaje.ContainsKey("10065"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10065");
            }
            else
            {
                birth.stat = dicUDaje["10065"].First();
            }

            client.birth = birth;
            #endregion

            #region client.stat
            // stat.cnt (item 10067) is the country code that the later proofid, nocitizen,
            // job.preplace and EU-membership steps all test; it is also used in the SQL lookup
            // near the end.
            var stat = new RegZec27.statType();
            if (!dicUDaje.ContainsKey("10059"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10059");
            }
            else
            {
                stat.mal = dicUDaje["10059"].First();
            }

            // When 10067 is absent, stat.cnt stays null, and the later "?? true" tests then treat
            // the record as if it were the CZ case.
            if (!dicUDaje.ContainsKey("10067"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10067");
            }
            else
            {
                stat.cnt = dicUDaje["10067"].First();
            }

            client.stat = stat;
            #endregion

            #region client.adr
            // Address block with mandatory number, postal code, city and country; street, second
            // number and ruianpoint are optional.
            var zah = new RegZec27.intlAdrType();
            if (dicUDaje.ContainsKey("10077"))
            {
                zah.str = dicUDaje["10077"].First();
            }
            if (!dicUDaje.ContainsKey("10078"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10078");
            }
            else
            {
                zah.num = dicUDaje["10078"].First();
            }
            if (dicUDaje.ContainsKey("10079"))
            {
                zah.onum = dicUDaje["10079"].First();
            }
            if (!dicUDaje.ContainsKey("10082"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10082");
            }
            else
            {
                zah.pnu = dicUDaje["10082"].First();
            }
            if (!dicUDaje.ContainsKey("10080"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10080");
            }
            else
            {
                zah.cit = dicUDaje["10080"].First();
            }

            if (!dicUDaje.ContainsKey("10083"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10083");
            }
            else
            {
                zah.cnt = dicUDaje["10083"].First();
            }
            // Optional point reference, copied only if present.
            if (dicUDaje.ContainsKey("10076"))
            {
                zah.ruianpoint = dicUDaje["10076"].First();
            }

            // client.adr is always set here, so the following null checks on client.adr only
            // matter for adr.cnt.
            client.adr = zah;
            #endregion
            #region client.fdr
            // Builds fdr only when the address country is known and contains none of CZ, SK, DE,
            // PL or AT. Contains is a case-sensitive substring test: "FR" builds fdr, "CZE" does
            // not, and a null cnt gives "?? true", negated to false, so no fdr.
            if (!(client.adr?.cnt?.Contains("CZ") ?? true)
                && !(client.adr?.cnt?.Contains("SK") ?? true)
                && !(client.adr?.cnt?.Contains("DE") ?? true)
                && !(client.adr?.cnt?.Contains("PL") ?? true)
                && !(client.adr?.cnt?.Contains("AT") ?? true))
            {
                // Within fdr, items 10514, 10517 and 10516 are conditionally mandatory; street
                // 10513, 10515 and ruianpoint 10512 are optional.
                var fdr = new RegZec27.czAdrType();
                if (dicUDaje.ContainsKey("10513"))
                {
                    fdr.str = dicUDaje["10513"].First();
                }
                if (!dicUDaje.ContainsKey("10514"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10514");
                }
                else
                {
                    fdr.num = dicUDaje["10514"].First();
                }
                if (dicUDaje.ContainsKey("10515"))
                {
                    fdr.onum = dicUDaje["10515"].First();
                }
                if (!dicUDaje.ContainsKey("10517"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10517");
                }
                else
                {
                    fdr.pnu = dicUDaje["10517"].First();
                }
                if (!dicUDaje.ContainsKey("10516"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10516");
                }
                else
                {
                    fdr.cit = dicUDaje["10516"].First();
                }
                if (dicUDaje.ContainsKey("10512"))
                {
                    fdr.ruianpoint = dicUDaje["10512"].First();
                }
                client.fdr = fdr;
            }
            #endregion

            #region client.taxidrezid
            // taxidrezid is always attached; 10068 supplies its country.
            var taxidrezid = new RegZec27.taxidrezidType();
            if (!dicUDaje.ContainsKey("10068"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10068");
            }
            else
            {
                taxidrezid.stat = dicUDaje["10068"].First();
            }
            //pokud je stat v jakekoliv variante crku, tak nechci vyplnovat typ ani cislo
            if (!(taxidrezid.stat?.Contains("CZ") ?? true))
            {


                if (!dicUDaje.ContainsKey("10061"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10061");
                }
                else
                {
                    taxidrezid.type = dicUDaje["10061"].First();
                }

                if (!dicUDaje.ContainsKey("10062"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10062");
                }
                else
                {
                    taxidrezid.num = dicUDaje["10062"].First();
                }
            }
            // Assigned unconditionally, so the rdr test below always sees a non-null taxidrezid.
            client.taxidrezid = taxidrezid;
            #endregion

            #region client.rdr
            // Uses the same non-CZ rule as the block above, on the 10068 country, so rdr exists
            // exactly when type and num were requested.
            if (!(client.taxidrezid?.stat?.Contains("CZ") ?? true))
            {
                var rdr = new RegZec27.rdrType();
                // Street 10519 and 10521 are optional; 10520, 10522, 10523 and 10524 are
                // conditionally mandatory.
                if (dicUDaje.ContainsKey("10519"))
                {
                    rdr.str = dicUDaje["10519"].First();
                }
                if (!dicUDaje.ContainsKey("10520"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10520");
                }
                else
                {
                    rdr.num = dicUDaje["10520"].First();
                }
                if (dicUDaje.ContainsKey("10521"))
                {
                    rdr.onum = dicUDaje["10521"].First();
                }
                if (!dicUDaje.ContainsKey("10522"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10522");
                }
                else
                {
                    rdr.pnu = dicUDaje["10522"].First();
                }
                if (!dicUDaje.ContainsKey("10523"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10523");
                }
                else
                {
                    rdr.cit = dicUDaje["10523"].First();
                }
                if (!dicUDaje.ContainsKey("10524"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10524");
                }
                else
                {
                    rdr.cnt = dicUDaje["10524"].First();
                }
                client.rdr = rdr;
            }
            #endregion

            #region client.proofid
            // Unlike fdr and rdr, this test reads client.stat.cnt (item 10067); all four proofid
            // items are required when that code is known and lacks "CZ".
            if (!(client.stat?.cnt?.Contains("CZ") ?? true))
            {
                var proofid = new RegZec27.proofidType();
                if (!dicUDaje.ContainsKey("10069"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10069");
                }
                else
                {
                    proofid.type = dicUDaje["10069"].First();
                }

                if (!dicUDaje.ContainsKey("10070"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10070");
                }
                else
                {
                    proofid.num = dicUDaje["10070"].First();
                }

                if (!dicUDaje.ContainsKey("10071"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10071");
                }
                else
                {
                    proofid.foreigninst = dicUDaje["10071"].First();
                }

                if (!dicUDaje.ContainsKey("10072"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10072");
                }
                else
                {
                    proofid.stat = dicUDaje["10072"].First();
                }
                client.proofid = proofid;
            }
            #endregion
            // Attaches client before the nocitizen and job.preplace steps, which read
            // employee.client.stat.
            employee.client = client;
            #endregion

            #region comp
            // comp is always attached; 10221 and 10120 are both mandatory.
            var comp = new RegZec27.compType();
            if (!dicUDaje.ContainsKey("10221"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10221");
            }
            else
            {
                comp.vs = dicUDaje["10221"].First();
            }
            if (!dicUDaje.ContainsKey("10120"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10120");
            }
            else
            {
                comp.nam = dicUDaje["10120"].First();
            }

            employee.comp = comp;
            #endregion

            #region job
            // Start date 10223 is mandatory; end date 10224 is optional and leaves toSpecified
            // false when absent.
            var job = new RegZec27.jobType();
            if (!dicUDaje.ContainsKey("10223"))
            {
                job.froSpecified = false;
                pocchyb.Add("Není vyplněn povinný údaj 10223");
            }
            else
            {
                job.fro = DateTime.Parse(dicUDaje["10223"].First());
                job.froSpecified = true;
            }
            //pokud neni vyplnen je kalkulan jako prazdny retezec
            if (!dicUDaje.ContainsKey("10224"))
            {
                job.toSpecified = false;
            }
            else
            {
                job.to = DateTime.Parse(dicUDaje["10224"].First());
                job.toSpecified = true;
            }

            // Mandatory item copied into rel.
            if (!dicUDaje.ContainsKey("10239"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10239");
            }
            else
            {
                job.rel = dicUDaje["10239"].First();
            }

            employee.job = job;
            #endregion

            #region insh
            // Mandatory item 10102 goes into insh.cnr; insh is always attached.
            var insh = new RegZec27.inshType();
            if (!dicUDaje.ContainsKey("10102"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10102");
            }
            else
            {
                insh.cnr = dicUDaje["10102"].First();
            }
            employee.insh = insh;
            #endregion

            #region fact
            var fact = new RegZec27.factType();

            #region fact.healtrest.type
            // healtrest is attached to fact only when XmlReflection.AreAllXmlPropertiesEmpty
            // returns false for it, so with no 10085 value fact.healtrest stays null.
            var healtrest = new RegZec27.factTypeHealtrest();
            if (dicUDaje.ContainsKey("10085"))
            {
                healtrest.type = dicUDaje["10085"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
            {
                fact.healtrest = healtrest;
            }
            #endregion


            // ztp is checked only once a healtrest type exists. "N" is tested before "A", so a
            // value containing both letters gives N; anything containing neither leaves
            // ztpSpecified false and queues the 10090 message.
            if (fact.healtrest != null && !string.IsNullOrEmpty(fact.healtrest.type))
            {
                #region fact.ztp
                //pokud není typ pojištění zaměstnance vyplněn, pak ztp je volitelná kolonka, když už ale typ pojištění vyplněna jest, pak je ztp povinně volitelná
                if (dicUDaje.ContainsKey("10090") && dicUDaje["10090"].First().Contains("N"))
                {
                    fact.ztp = RegZec27.simpleLType.N;
                    fact.ztpSpecified = true;
                }
                else if (dicUDaje.ContainsKey("10090") && dicUDaje["10090"].First().Contains("A"))
                {
                    fact.ztp = RegZec27.simpleLType.A;
                    fact.ztpSpecified = true;
                }
                else
                {
                    fact.ztpSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10090");
                }

                #endregion
            }
            // Same condition as above; fact.healtrest is non-null here, so the start date can be
            // written into it directly.
            if (fact.healtrest != null && !string.IsNullOrEmpty(fact.healtrest.type))
            {
                #region fact.healtrest.fro
                if (!dicUDaje.ContainsKey("10086"))
                {
                    fact.healtrest.froSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10086");
                }
                else
                {
                    fact.healtrest.fro = DateTime.Parse(dicUDaje["10086"].First());
                    fact.healtrest.froSpecified = true;
                }
                #endregion
            }
            // fact is attached only when XmlReflection.AreAllXmlPropertiesEmpty returns false for
            // it; otherwise employee.fact stays null.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
            {
                employee.fact = fact;
            }

            #endregion

            #region nocitizen
            var nocitizen = new RegZec27.nocitizenType();

            //pokud je zmineny stat v jakekoliv podobe ceska republika, tak polozku 10414 zakazuji editovat -> techto 8 polozek je nasledujici tor_type vytvarim jen pokud tato podminka neplati
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true))
            {
                #region nocitizen.freeacc

                if (dicUDaje.ContainsKey("10414") && dicUDaje["10414"].First().Contains("A"))
                {
                    nocitizen.freeacc = RegZec27.simpleLType.A;
                    nocitizen.freeaccSpecified = true;
                }
                else if (dicUDaje.ContainsKey("10414") && dicUDaje["10414"].First().Contains("N"))
                {
                    nocitizen.freeacc = RegZec27.simpleLType.N;
                    nocitizen.freeaccSpecified = true;
                }
                else
                {
                    nocitizen.freeaccSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10414");
                }
                #endregion
            }
            //pokud je v zn._189_2 je zmineny stat v jakekoliv podobe ceska republika, tak polozku 10106 zakazuji editovat, pokud musim vyplnit 10414 a v teto polozce je hodnota N (nejedna se o EU)
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true)
                && nocitizen.freeaccSpecified
                && nocitizen.freeacc == RegZec27.simpleLType.N)
            {
                #region nocitizen.permtype
                if (dicUDaje.ContainsKey("10106"))
                {
                    nocitizen.permtype = dicUDaje["10106"].First();
                }
                else
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10106");
                }
                #endregion
            }


            //pokud je zmineny stat v ze skupiny _189_1 v jakekoliv podobe ceska republika, tak polozku 10105 zakazuji editovat, pokud musim vyplnit 10414 a v teto polozce je hodnota N (nejedna se o EU)
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true)
                && nocitizen.freeaccSpecified
                && nocitizen.freeacc == RegZec27.simpleLType.N)
            {
                #region nocitizen.perm
                if (dicUDaje.ContainsKey("10105"))
                {
                    nocitizen.perm = dicUDaje["10105"].First();
                }
                else
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj");
                }
                #endregion
            }
             //pokud je typ povoleni k pobytu = 1 a tato polozka nejsou vyplnena, hlaseni nastinuje ale komunikator vyzaduje vyplneni
            if (nocitizen.permtype?.Contains("1")??false)
            {
                #region nocitizen.issue
                if (dicUDaje.ContainsKey("10107"))
                {
                    nocitizen.issue = dicUDaje["10107"].First();
                }
                else
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10107");
                }
                #endregion
            }
            //pokud je zmineny stat v  skupine _189_1 v jakekoliv podobe ceska republika, tak polozku 10108 zakazuji editovat, pokud musim vyplnit 10414 a v teto polozce je hodnota N (nejedna se o EU)
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true)
                && nocitizen.freeaccSpecified
                && nocitizen.freeacc == RegZec27.simpleLType.N)
            {
                #region nocitizen.permid
                if (dicUDaje.ContainsKey("10108"))
                {
                    nocitizen.permid = dicUDaje["10108"].First();
                }
                else
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10108");
                }
                #endregion
            }


            #region nocitizen.permfro
            //pokud není typ povolou vyplněn, bude polozka zakazana pro vyplneni pri exportu odeberu
            if (!string.IsNullOrEmpty(nocitizen.permtype))
            {
                if (!dicUDaje.ContainsKey("10109"))
                {
                    nocitizen.permfroSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10109");
                }
                else
                {
                    nocitizen.permfro = DateTime.Parse(dicUDaje["10109"].First());
                    nocitizen.permfroSpecified = true;
                }
            }

            #endregion

            #region nocitizen.permto
            //pokud není typ povolou vyplněn, bude polozka zakazana pro vyplneni pri exportu odeberu
            if (!string.IsNullOrEmpty(nocitizen.permtype ))
            {

                if (!dicUDaje.ContainsKey("10110"))
                {
                    nocitizen.permtoSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10110");
                }
                else
                {
                    nocitizen.permto = DateTime.Parse(dicUDaje["10110"].First());
                    nocitizen.permtoSpecified = true;
                }
            }

            #endregion


            #region nocitizen.stayvalidfro

            // Looks up the EU-member flag for the country code, doubling single quotes inside the
            // literal; a null stat.cnt produces an empty literal. The result is compared with "a"
            // below.
            var zn_189 = "SELECT clen_eu FROM cis_st_prisl WHERE kod_znakovy2 = '" + stat.cnt?.Replace("'", "''") + "'";
            var czresult = SqlPrikaz.ExecuteScalarString(zn_189, "");

            //pokud je zmineny stat v jakekoliv podobe ceska republika, tak polozku 10568 cizince zakazuji editovat (pokud se nejdna o narodnost z EU bez povinnosti pobytu -> czresult != a) -> techto 8 polozek je nasledujici tor_type vytvarim jen pokud prochazi
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && czresult!="a")
            {
                #region nocitizen.stayvalidfro
                if (!dicUDaje.ContainsKey("10568"))
                {
                    nocitizen.stayvalidfroSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10568");
                }
                else
                {
                    nocitizen.stayvalidfro = DateTime.Parse(dicUDaje["10568"].First());
                    nocitizen.stayvalidfroSpecified = true;
                }
                #endregion
            }
            else
            {
                // Because of "?? true", a null country code (10067 missing) also lands here, so a
                // filled 10568 then triggers this message.
                if ((employee.client.stat?.cnt?.Contains("CZ") ?? true) && dicUDaje.ContainsKey("10568"))
                {
                    pocchyb.Add("Podmínečně povinný údaj 10568 je vyplněn i když by neměl");
                    nocitizen.stayvalidfroSpecified = false;
                }
                if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && czresult == "a" && dicUDaje.ContainsKey("10568"))
                {
                    nocitizen.stayvalidfro = DateTime.Parse(dicUDaje["10568"].First());
                    nocitizen.stayvalidfroSpecified = true;
                }
            }
            #endregion

            #region nocitizen.stayvalidto

            //pokud je zmineny stat v jakekoliv podobe ceska republika, tak polozku 10569 cizince zakazuji editovat (pokud se nejdna o narodnost z EU bez povinnosti pobytu -> czresult != a) ->techto 8 polozek je nasledujici tor_type vytvarim jen pokud prochazi
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && czresult != "a")
            {
                #region nocitizen.stayvalidto
                if (!dicUDaje.ContainsKey("10569"))
                {
                    nocitizen.stayvalidtoSpecified = false;
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10569");
                }
                else
                {
                    nocitizen.stayvalidto = DateTime.Parse(dicUDaje["10569"].First());
                    nocitizen.stayvalidtoSpecified = true;
                }
                #endregion
            }
            else
            {
                if ((employee.client.stat?.cnt?.Contains("CZ") ?? true) && dicUDaje.ContainsKey("10569"))
                {
                    pocchyb.Add("Podmínečně povinný údaj 10569 je vyplněn i když by neměl");
                    nocitizen.stayvalidtoSpecified = false;
                }
                if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && czresult == "a" && dicUDaje.ContainsKey("10569"))
                {
                    nocitizen.stayvalidto = DateTime.Parse(dicUDaje["10569"].First());
                    nocitizen.stayvalidtoSpecified = true;
                }
            }
            #endregion

            // nocitizen is attached only when XmlReflection.AreAllXmlPropertiesEmpty returns false
            // for it, so employee.nocitizen may be null in the steps below.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen))
            {
                employee.nocitizen = nocitizen;
            }

            #endregion

            #region přílohy
            // Each attachment row with a blob id gets its bytes from LoadByteFromInfoBlob; "as
            // int?" yields null for a database null, and such rows are skipped.
            var attachList = new List<RegZec27.attachsTypeAttach>();
            using (var reader = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}", null))
            {
                while (reader.Read())
                {
                    var nazev = reader["nazev"] as string;
                    var popis = reader["popis"] as string;
                    var idBlobu = reader["id_blobu"] as int?;

                    if (idBlobu != null)
                    {
                        attachList.Add(new RegZec27.attachsTypeAttach { data = SqlPrikaz.LoadByteFromInfoBlob((int)idBlobu), name = nazev.SafeTrim(), desc = popis.SafeTrim() });
                    }
                }
            }
            // attachs is always set, to an empty array when the form has no usable attachments.
            employee.attachs = attachList.ToArray();

            #endregion
            #region job.reldetail
            // employee.job is the same object as job above, so these later writes land in the
            // already attached job.
            if (!dicUDaje.ContainsKey("10502"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10502");
            }
            else
            {
                employee.job.relDetail = dicUDaje["10502"].First();
            }
            #endregion

            #region job.preplace
            //pokud stat neni ceska republika je povinny
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true))
            {
                if (!dicUDaje.ContainsKey("10526"))
                {
                    pocchyb.Add("Není vyplněn podmínečně povinný údaj 10526");
                }
                else
                {
                    employee.job.preplace = dicUDaje["10526"].First();
                }
            }
            #endregion

            #region job.contractplace
            // 10527, 10528 and 10529 are mandatory for every record.
            if (!dicUDaje.ContainsKey("10527"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10527");
            }
            else
            {
                employee.job.contractplace = dicUDaje["10527"].First();
            }

            #endregion

            #region job.cit
            if (!dicUDaje.ContainsKey("10528"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10528");
            }
            else
            {
                employee.job.cit = dicUDaje["10528"].First();
            }
            #endregion

            #region job.municode
            if (!dicUDaje.ContainsKey("10529"))
            {
                pocchyb.Add("Není vyplněn povinný údaj 10529");
            }
            else
            {
                employee.job.municode = dicUDaje["10529"].First();
            }
            #endregion
            //pokud je typ nejakeho povoleni k pobytu (permtype) 1,2,4 a je vyplntena polozka data do kdy (permto) a pokud je termin od (v employee.job.to) mensi nez (permto),
            if (dicUDaje.ContainsKey("10224") && ((employee.nocitizen?.permtype?.Contains("1") ?? false) ||
                                                  (employee.nocitizen?.permtype?.Contains("2") ?? false) ||
                                                  (employee.nocitizen?.permtype?.Contains("4") ?? false)))
            {
                // Requests 10534 when the job ends before the permit does; for example, a job
                // ending one month before permto asks for earlyterm, while a job ending on or
                // after permto does not.
                if (employee.job.to < employee.nocitizen.permto)
                {
                    #region unemplcomp.earlyterm
                    if (!dicUDaje.ContainsKey("10534"))
                    {
                        pocchyb.Add("Není vyplněn podmínečně povinný údaj 10534");
                    }
                    else
                    {
                        employee.unemplcomp.earlyterm = dicUDaje["10534"].First();
                    }
                    #endregion
                } //pokud mam vyplnen termin do a je mensi nez termin od ->/>
            }

            // The collected messages and the form id go to RegZec2025.PopisChybRegzec; a non-empty
            // result is appended to err.
            var svzy = new RegZec2025();
            var svzyvalidace = svzy.PopisChybRegzec(idForm, pocchyb);
            if (!string.IsNullOrEmpty(svzyvalidace))
            {
                // A result is appended to err directly when err is empty and after a CRLF
                // otherwise; a trailing CRLF is added unless last is true.
                if (string.IsNullOrEmpty(err))
                {
                    err = err + svzyvalidace;
                }
                else
                {
                    err = err + "\r\n" + svzyvalidace;
                }
                if (!last)
                {
                    err = err + "\r\n";
                }
            }
            // The record is returned even when messages were produced, so callers must inspect err
            // to know whether it is complete.
            return employee;
        }
    }
}
