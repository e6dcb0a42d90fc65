/*
 * Builds one employee record for a RegZec27 registration submission from a stored form. It reads
 * the form's validity date and all of its item number/value pairs from the jmhz tables, maps each
 * item number onto a property of the nested RegZec27 objects, and adds the file blobs listed for
 * the form as attachments. Missing mandatory or conditionally mandatory items do not stop the
 * mapping. Their messages are gathered in a list, turned into text by RegZec2025.PopisChybRegzec
 * and appended to the caller's err string. Most optional sub-objects are attached only when
 * XmlReflection.AreAllXmlPropertiesEmpty does not report them empty. A shared helper adds the
 * home-address errors, but only for forms that carry one specific validity date.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        /// <summary>
        /// Returns the employee element for form idForm, with poradi as its sequence number. err is
        /// only ever appended to, so a caller can pass the same string through several calls and
        /// mark the final call with last. Sections are filled in a fixed order: meta, client, comp,
        /// job, forin, pens, insurers, fact, nocitizen, forinreg, attachments, then corrections.
        /// Several later steps read objects built earlier, such as employeeType.client.stat and
        /// employeeType.job.
        /// </summary>
        public RegZec27.employeeType regzecA3OST(int poradi, int idForm, bool last, ref string err)
        {
            // Holds messages for missing or misplaced items. It is turned into text only at the
            // end, so the remaining checks still run after an item is found missing.
            List<string> errList = new List<string>();
            // The validity date read here is later compared for equality with one fixed date. That
            // comparison decides whether the foreign home-address items are enforced.
            string query0 = "SELECT dat_platn_regzec FROM jmhz_formulare WHERE id_formulare = @id_formulare";
            ParametryPrikazu param0 = new ParametryPrikazu();
            param0.Add(new VelmeZo("id_formulare", idForm));
            DateTime datumFormulare = (DateTime)AlriDor.Data.SqlPrikaz.ExecuteScalar<DateTime>(query0, ref param0);
            // Groups all rows of the form by item number into a dictionary of trimmed values, so
            // one item number can carry several values. For example, rows (10053, ' A1 ') and
            // (10053, 'B2') give '10053' -> ['A1', 'B2']. Below, only First() of each list is
            // used.
            Dictionary<string, List<string>> result1 = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()).ToList(new { cis_polozky = "", hodnota = "" })
                .GroupBy(x => x.cis_polozky)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => x.hodnota?.Trim()).ToList()
                );
            // Drops any item whose values include a null or blank entry, even when another value
            // for the same item is filled. For example, ['A1', ' '] trims to ['A1', ''] and the
            // key is removed. Afterwards every remaining key has a non-empty list whose first
            // value is non-blank. That is why the code below calls First() unchecked and treats a
            // missing key as "not filled". ToList() snapshots the keys so the dictionary can be
            // changed inside the loop.
            foreach (string key in result1.Where(kvp => kvp.Value != null && kvp.Value.Any(s => String.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                result1.Remove(key);
            }

            //META
            RegZec27.employeeType employeeType = new RegZec27.employeeType
            {
                sqnr = poradi.ToString(),
                act = "3",
                dat = DateTime.Now
            };
            //10004
            if (result1.ContainsKey("10004"))
            {
                // 10004 and 10009 are mandatory. When one is missing, an error is recorded and the
                // property is left unset; the method carries on.
                employeeType.dep = result1["10004"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10004");
            }
            //10009
            if (result1.ContainsKey("10009"))
            {
                // DateTime.Parse uses the current culture and throws FormatException on an
                // unparseable value. That ends the whole method, and nothing is added to err. The
                // same holds for every other Parse call below.
                employeeType.fro = (DateTime.Parse(result1["10009"].First()));
                employeeType.froSpecified = true;
            }
            else
            {
                // The Specified flag tells XmlSerializer whether to write an optional value-type
                // element. With false, fro is left out of the XML even though it holds a default
                // DateTime.
                employeeType.froSpecified = false;
                errList.Add("Není vyplněn povinný údaj 10009");
            }

            //CLIENT
            RegZec27.clientType clientType = new();
            //- (10500)
            RegZec27.statType statType = new RegZec27.statType();
            //--10067
            if (result1.ContainsKey("10067"))
            {
                // statType is filled from 10067 and 10059. Its cnt is also used after the
                // nocitizen section, both for the EU-membership lookup and for the 10568/10569
                // rules.
                statType.cnt = result1["10067"].First();
            }
            //--10059
            if (result1.ContainsKey("10059"))
            {
                statType.mal = result1["10059"].First();
            }
            // When AreAllXmlPropertiesEmpty reports statType empty, client.stat stays null. The
            // nocitizen checks further down treat a null stat like a CZ value.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(statType))
            {
                clientType.stat = statType;
            }
            //--10057
            if (result1.ContainsKey("10057"))
            {
                // Both 10057 and 10058 write bno. 10058 is assigned second, so when both are
                // present its value is the one kept.
                clientType.bno = result1["10057"].First();
            }
            //--10058
            if (result1.ContainsKey("10058"))
            {
                clientType.bno = result1["10058"].First();
            }
            //--10051
            if (result1.ContainsKey("10051"))
            {
                // 10051 is the only client item checked as mandatory. It fills ikmpsv.
                clientType.ikmpsv = result1["10051"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10051");
            }
            //--10060
            if (result1.ContainsKey("10060"))
            {
                clientType.vcp = result1["10060"].First();
            }
            //--Nazev skup.pol.1007
            //---10053,(10056)(10064) (10054) (10055)
            if (result1.ContainsKey("10053") || result1.ContainsKey("10064") || result1.ContainsKey("10054") || (result1.ContainsKey("10055")))
            {
                // The name object is created as soon as any of 10053, 10064, 10054 or 10055 is
                // present, and each present item fills one part. 10056 is handled separately as
                // the birth date.
                RegZec27.nameType nameType = new RegZec27.nameType();
                if (result1.ContainsKey("10053"))
                {
                    nameType.sur = result1["10053"].First();
                }
                if (result1.ContainsKey("10064"))
                {
                    nameType.ona = result1["10064"].First();
                }
                if (result1.ContainsKey("10054"))
                {
                    nameType.fir = result1["10054"].First();
                }
                if (result1.ContainsKey("10055"))
                {
                    nameType.tit = result1["10055"].First();
                }
                clientType.name = nameType;
            }
            //---10056
            if (result1.ContainsKey("10056"))
            {
                // birth is created only when 10056 exists. datSpecified is set so the parsed date
                // is serialized.
                RegZec27.birthType birthType = new();
                birthType.dat = DateTime.Parse(result1["10056"].First());
                birthType.datSpecified = true;
                clientType.birth = birthType;
            }
            //-Místo bydliště cizy
            if (result1.ContainsKey("10077") || result1.ContainsKey("10078") || result1.ContainsKey("10079") || result1.ContainsKey("10080") || result1.ContainsKey("10082") || result1.ContainsKey("10083"))
            {
                // The foreign residence address, stored as adr, is built only when at least one of
                // 10077, 10078, 10079, 10080, 10082 or 10083 is present. Once it exists, 10078,
                // 10082, 10080 and 10083 become conditionally mandatory, so 10077 on its own
                // produces four errors. 10076 fills ruianpoint but does not trigger the block.
                RegZec27.intlAdrType intlAdrType = new RegZec27.intlAdrType();
                //--10077
                if (result1.ContainsKey("10077"))
                {
                    intlAdrType.str = result1["10077"].First();
                }
                //--10078
                if (result1.ContainsKey("10078"))
                {
                    intlAdrType.num = result1["10078"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10078");
                //--10079
                if (result1.ContainsKey("10079"))
                {
                    intlAdrType.onum = result1["10079"].First();
                }
                //--10082
                if (result1.ContainsKey("10082"))
                {
                    intlAdrType.pnu = result1["10082"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10082");
                //--10080
                if (result1.ContainsKey("10080"))
                {
                    intlAdrType.cit = result1["10080"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10080");
                //--10083
                if (result1.ContainsKey("10083"))
                {
                    intlAdrType.cnt = result1["10083"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10083");
                //--10076
                if (result1.ContainsKey("10076"))
                {
                    intlAdrType.ruianpoint = result1["10076"].First();
                }
                clientType.adr = intlAdrType;
            }
            //-Místo pobytu CR
            if (result1.ContainsKey("10512") || result1.ContainsKey("10513") || result1.ContainsKey("10514") || result1.ContainsKey("10515") || result1.ContainsKey("10516") || result1.ContainsKey("10517"))
            {
                // The Czech residence address goes to fdr and follows the same pattern. It is
                // triggered by any of 10512 to 10517, and here the ruianpoint item 10512 does
                // count as a trigger. Once it exists, a missing 10514, 10517 or 10516 is reported.
                RegZec27.czAdrType czAdrType = new RegZec27.czAdrType();
                //--10513
                if (result1.ContainsKey("10513"))
                {
                    czAdrType.str = result1["10513"].First();
                }
                //--10514
                if (result1.ContainsKey("10514"))
                {
                    czAdrType.num = result1["10514"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10514");
                //--10515
                if (result1.ContainsKey("10515"))
                {
                    czAdrType.onum = result1["10515"].First();
                }
                //--10517
                if (result1.ContainsKey("10517"))
                {
                    czAdrType.pnu = result1["10517"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10517");
                //--10516
                if (result1.ContainsKey("10516"))
                {
                    czAdrType.cit = result1["10516"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10516");
                //--10512
                if (result1.ContainsKey("10512"))
                {
                    czAdrType.ruianpoint = result1["10512"].First();
                }
                clientType.fdr = czAdrType;
            }
            //-Korespondeční adresa cizy
            if (result1.ContainsKey("10506") || result1.ContainsKey("10507") || result1.ContainsKey("10508") || result1.ContainsKey("10509") || result1.ContainsKey("10510") || result1.ContainsKey("10511") || result1.ContainsKey("10505"))
            {
                // The correspondence address reuses intlAdrType but goes to cdr. It is triggered
                // by any of 10505 to 10511, and once built it requires 10507, 10510, 10509 and
                // 10511.
                RegZec27.intlAdrType intlAdrType = new RegZec27.intlAdrType();
                //--10506
                if (result1.ContainsKey("10506"))
                {
                    intlAdrType.str = result1["10506"].First();
                }
                //--10507
                if (result1.ContainsKey("10507"))
                {
                    intlAdrType.num = result1["10507"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10507");
                //--10508
                if (result1.ContainsKey("10508"))
                {
                    intlAdrType.onum = result1["10508"].First();
                }
                //--10510
                if (result1.ContainsKey("10510"))
                {
                    intlAdrType.pnu = result1["10510"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10510");
                //--10509
                if (result1.ContainsKey("10509"))
                {
                    intlAdrType.cit = result1["10509"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10509");
                //--10511
                if (result1.ContainsKey("10511"))
                {
                    intlAdrType.cnt = result1["10511"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10511");
                //--10505
                if (result1.ContainsKey("10505"))
                {
                    intlAdrType.ruianpoint = result1["10505"].First();
                }
                clientType.cdr = intlAdrType;
            }
            //--taxidrezid
            RegZec27.taxidrezidType taxidrezidType = new RegZec27.taxidrezidType();
            //---10068
            if (result1.ContainsKey("10068"))
            {
                // 10068 fills the tax residence stat. It also drives the home-address decision
                // below, where its text is searched for CZ.
                taxidrezidType.stat = result1["10068"].First();
            }
            //---10061
            if (result1.ContainsKey("10061"))
            {
                taxidrezidType.type = result1["10061"].First();
            }
            //---10062
            if (result1.ContainsKey("10062"))
            {
                taxidrezidType.num = result1["10062"].First();
            }
            //---10459
            if (result1.ContainsKey("10459"))
            {
                taxidrezidType.statchang = DateTime.Parse(result1["10459"].First());
                taxidrezidType.statchangSpecified = true;
            }
            else taxidrezidType.statchangSpecified = false;
            // taxidrezid is attached only when AreAllXmlPropertiesEmpty does not report it empty.
            // The same test guards proofid, prof, position, forin, pens, healtrest, fact,
            // nocitizen and forinreg.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezidType))
            {
                clientType.taxidrezid = taxidrezidType;
            }
            //--Domovská adresa skup.pol.1091
            if (result1.ContainsKey("10519") || result1.ContainsKey("10520") || result1.ContainsKey("10521") || result1.ContainsKey("10522") || result1.ContainsKey("10523") || result1.ContainsKey("10524"))
            {
                // && binds tighter than ||, so this reads as (10068 present and not containing CZ)
                // or (68 present and not containing CZ). For example, 10068 = 'SK' passes, while
                // 10068 = 'CZ' fails, and so does the absence of both 10068 and 68. Contains is a
                // substring test, so any value with CZ inside counts as Czech.
                if (result1.ContainsKey("10068") && !result1["10068"].First().Contains("CZ") || result1.ContainsKey("68") && !result1["68"].First().Contains("CZ"))
                {
                    // rdr is filled only for a non-Czech tax residence. Its items 10520, 10522,
                    // 10523 and 10524 are reported as missing only when the form's validity date
                    // equals the fixed date. For any other form, gaps pass without a message.
                    RegZec27.rdrType rdrType = new RegZec27.rdrType();
                    //--10519
                    if (result1.ContainsKey("10519"))
                    {
                        rdrType.str = result1["10519"].First();
                    }
                    //--10520
                    if (result1.ContainsKey("10520"))
                    {
                        rdrType.num = result1["10520"].First();
                    }
                    else if (datumFormulare == new DateTime(2026, 4, 1)) errList.Add("Není vyplněn podmínečně povinný údaj 10520");
                    //--10521
                    if (result1.ContainsKey("10521"))
                    {
                        rdrType.onum = result1["10521"].First();
                    }
                    //--10522
                    if (result1.ContainsKey("10522"))
                    {
                        rdrType.pnu = result1["10522"].First();
                    }
                    else if (datumFormulare == new DateTime(2026, 4, 1)) errList.Add("Není vyplněn podmínečně povinný údaj 10522");
                    //--10523
                    if (result1.ContainsKey("10523"))
                    {
                        rdrType.cit = result1["10523"].First();
                    }
                    else if (datumFormulare == new DateTime(2026, 4, 1)) errList.Add("Není vyplněn podmínečně povinný údaj 10523");
                    //--10524
                    if (result1.ContainsKey("10524"))
                    {
                        rdrType.cnt = result1["10524"].First();
                    }
                    else if (datumFormulare == new DateTime(2026, 4, 1)) errList.Add("Není vyplněn podmínečně povinný údaj 10524");
                    clientType.rdr = rdrType;
                }
                else
                {
                    // The helper repeats the country test that just failed. So on this path it
                    // adds no errors, and rdr is not written even though home-address items were
                    // present.
                    AddMissingHomeAddressErrors(result1, datumFormulare, errList);
                }
            }
            else
            {
                // No home-address item is present at all. The helper reports all four
                // conditionally mandatory items as missing when 10068 or 68 is non-Czech and the
                // form's validity date equals the fixed date.
                AddMissingHomeAddressErrors(result1, datumFormulare, errList);
            }
            //--proofid
            RegZec27.proofidType proofidType = new RegZec27.proofidType();
            //---10069
            if (result1.ContainsKey("10069"))
            {
                // The proof-of-identity group is filled piecewise from 10069 to 10072, with no
                // mandatory checks.
                proofidType.type = result1["10069"].First();
            }
            //---10070
            if (result1.ContainsKey("10070"))
            {
                proofidType.num = result1["10070"].First();
            }
            //---10071
            if (result1.ContainsKey("10071"))
            {
                proofidType.foreigninst = result1["10071"].First();
            }
            //---10072
            if (result1.ContainsKey("10072"))
            {
                proofidType.stat = result1["10072"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(proofidType))
            {
                clientType.proofid = proofidType;
            }
            // client is set unconditionally, so employeeType.client is non-null for the nocitizen
            // checks that dereference it below.
            employeeType.client = clientType;

            //POVINNÝ ÚDAJ
            RegZec27.compType compType = new RegZec27.compType();
            //-- 10221
            if (result1.ContainsKey("10221"))
            {
                // comp's items 10221 and 10120 are both mandatory. comp itself is assigned whether
                // or not they are present.
                compType.vs = result1["10221"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10221");
            }
            //-- 10120
            if (result1.ContainsKey("10120"))
            {
                compType.nam = result1["10120"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10120");
            }
            employeeType.comp = compType;

            //JOB
            RegZec27.jobType jobType = new RegZec27.jobType();

            //10223
            if (result1.ContainsKey("10223"))
            {
                // The job dates 10223, 10224 and 10227 are optional and are marked through their
                // Specified fields. 10228 and 10239 are the mandatory job items.
                jobType.fro = (DateTime.Parse(result1["10223"].First()));
                jobType.froSpecified = true;
            }
            else jobType.froSpecified = false;
            //10224
            if (result1.ContainsKey("10224"))
            {
                jobType.to = (DateTime.Parse(result1["10224"].First()));
                jobType.toSpecified = true;
            }
            else jobType.toSpecified = false;
            //10228
            if (result1.ContainsKey("10228"))
            {
                jobType.oid = result1["10228"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10228");
            }
            //10239
            if (result1.ContainsKey("10239"))
            {
                jobType.rel = result1["10239"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10239");
            }
            //10227
            if (result1.ContainsKey("10227"))
            {
                jobType.contractfro = (DateTime.Parse(result1["10227"].First()));
                jobType.contractfroSpecified = true;
            }
            else jobType.contractfroSpecified = false;
            //10249
            if (result1.ContainsKey("10249"))
            {
                jobType.relat = result1["10249"].First();
            }
            //10255
            if (result1.ContainsKey("10255"))
            {
                jobType.workmode = result1["10255"].First();
            }
            //10407
            if (result1.ContainsKey("10407") && (result1["10407"].First() == "A"))
            {
                // Yes/no items map only the literal 'A' or 'N' onto simpleLType. Any other value,
                // such as 'a' or 'Y', leaves contSpecified false, so the element is omitted
                // without an error. The same pattern is used for lead, early, reducedAge, ztp,
                // freeacc and juris.
                jobType.cont = RegZec27.simpleLType.A;
                jobType.contSpecified = true;
            }
            else if (result1.ContainsKey("10407") && (result1["10407"].First() == "N"))
            {
                jobType.cont = RegZec27.simpleLType.N;
                jobType.contSpecified = true;
            }
            else jobType.contSpecified = false;
            //10258
            if (result1.ContainsKey("10258")) jobType.place = result1["10258"].First();

            // prof and position are separate sub-objects attached to job only when they are not
            // reported empty. A job with neither 10234 nor 10248 gets no prof.
            RegZec27.jobTypeProf jobTypeProf = new RegZec27.jobTypeProf();
            //10234
            if (result1.ContainsKey("10234")) jobTypeProf.clas = result1["10234"].First();
            //10248
            if (result1.ContainsKey("10248")) jobTypeProf.edu = result1["10248"].First();
            if (!XmlReflection.AreAllXmlPropertiesEmpty(jobTypeProf))
                jobType.prof = jobTypeProf;

            RegZec27.jobTypePosition jobTypePosition = new RegZec27.jobTypePosition();
            //10235
            if (result1.ContainsKey("10235")) jobTypePosition.name = result1["10235"].First();
            //10238
            if (result1.ContainsKey("10238") && (result1["10238"].First() == "A"))
            {
                jobTypePosition.lead = RegZec27.simpleLType.A;
                jobTypePosition.leadSpecified = true;
            }
            else if (result1.ContainsKey("10238") && (result1["10238"].First() == "N"))
            {
                jobTypePosition.lead = RegZec27.simpleLType.N;
                jobTypePosition.leadSpecified = true;
            }
            else jobTypePosition.leadSpecified = false;
            if (!XmlReflection.AreAllXmlPropertiesEmpty(jobTypePosition))
                jobType.position = jobTypePosition;
            // job is set unconditionally. The block near the end relies on this, because it writes
            // relDetail, preplace, contractplace, cit and municode through employeeType.job.
            employeeType.job = jobType;

            //FORIN
            RegZec27.forinType forinType = new RegZec27.forinType();
            //10092
            if (result1.ContainsKey("10092"))
            {
                forinType.cur = result1["10092"].First();
            }
            //10093
            if (result1.ContainsKey("10093")) forinType.nam = result1["10093"].First();
            //Místo bydliště skup.pol.1033
            if (result1.ContainsKey("10094") || result1.ContainsKey("10095") || result1.ContainsKey("10096") || result1.ContainsKey("10098") || result1.ContainsKey("10097") || result1.ContainsKey("10099"))
            {
                //10094
                if (result1.ContainsKey("10094"))
                {
                    // The forin address parts are written directly onto forinType, with no nested
                    // address object. They are validated only when one of 10094 to 10099 appears;
                    // then 10095, 10098, 10097 and 10099 are required.
                    forinType.str = result1["10094"].First();
                }
                //10095
                if (result1.ContainsKey("10095"))
                {
                    forinType.num = result1["10095"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10095");
                //10096
                if (result1.ContainsKey("10096"))
                {
                    forinType.onum = result1["10096"].First();
                }
                //10098
                if (result1.ContainsKey("10098"))
                {
                    forinType.pnu = result1["10098"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10098");
                //10097
                if (result1.ContainsKey("10097"))
                {
                    forinType.cit = result1["10097"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10097");
                //10099
                if (result1.ContainsKey("10099"))
                {
                    forinType.cnt = result1["10099"].First();
                }
                else errList.Add("Není vyplněn podmínečně povinný údaj 10099");
            }
            //10100
            if (result1.ContainsKey("10100"))
            {
                forinType.id = result1["10100"].First();
            }
            //10101
            if (result1.ContainsKey("10101")) forinType.sec = result1["10101"].First();
            if (!XmlReflection.AreAllXmlPropertiesEmpty(forinType))
                employeeType.forin = forinType;
            //PENS (10113, 10114,10115)
            RegZec27.pensType pensType = new RegZec27.pensType();
            //10113, 10114
            if (result1.ContainsKey("10113") && result1.ContainsKey("10114"))
            {
                //10113
                if (result1.ContainsKey("10113")) pensType.typ = result1["10113"].First();
                //10114
                if (result1.ContainsKey("10114"))
                {
                    // typ and tak are written only as a pair. If exactly one of 10113 and 10114 is
                    // present, the other is reported missing and neither is written; for example,
                    // 10113 alone yields the 10114 error. With both absent, nothing is reported.
                    pensType.tak = (DateTime.Parse(result1["10114"].First()));
                    pensType.takSpecified = true;
                }
                else pensType.takSpecified = false;
            }
            else
            {
                if (!result1.ContainsKey("10113") && result1.ContainsKey("10114")) errList.Add("Není vyplněn pomdínečně povinný údaj 10113");
                if (!result1.ContainsKey("10114") && result1.ContainsKey("10113")) errList.Add("Není vyplněn podmínečně povinný údaj 10114");
                pensType.takSpecified = false;
            }
            //10115
            if (result1.ContainsKey("10115") && (result1["10115"].First() == "A"))
            {
                pensType.early = RegZec27.simpleLType.A;
                pensType.earlySpecified = true;
            }
            else if (result1.ContainsKey("10115") && (result1["10115"].First() == "N"))
            {
                pensType.early = RegZec27.simpleLType.N;
                pensType.earlySpecified = true;
            }
            else pensType.earlySpecified = false;

            //10504
            if (result1.ContainsKey("10504") && (result1["10504"].First() == "A"))
            {
                pensType.reducedAge = RegZec27.simpleLType.A;
                pensType.reducedAgeSpecified = true;
            }
            else if (result1.ContainsKey("10504") && (result1["10504"].First() == "N"))
            {
                pensType.reducedAge = RegZec27.simpleLType.N;
                pensType.reducedAgeSpecified = true;
            }
            else pensType.reducedAgeSpecified = false;

            // pens can stay null here when nothing in it was set. The 10504 block near the end may
            // still create it.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(pensType))
                employeeType.pens = pensType;
            //INSH (10102)
            if (result1.ContainsKey("10102"))
            {
                // Each insurer element (insh, inso, insp) is created only when its single item
                // exists.
                RegZec27.inshType inshType = new RegZec27.inshType();
                inshType.cnr = result1["10102"].First();
                employeeType.insh = inshType;
            }
            //INSO (10103)
            if (result1.ContainsKey("10103"))
            {
                RegZec27.insoType insoType = new RegZec27.insoType();
                insoType.nam = result1["10103"].First();
                employeeType.inso = insoType;
            }
            //INSP (10104)
            if (result1.ContainsKey("10104"))
            {
                RegZec27.inspType inspType = new RegZec27.inspType();
                inspType.nam = result1["10104"].First();
                employeeType.insp = inspType;
            }

            //FACT (10083,10085,10086,10087,10091,10090)
            RegZec27.factType factType = new RegZec27.factType();
            // healtrest is built separately and attached to fact before fact itself is tested. So
            // the emptiness test on fact sees healtrest as one of fact's properties.
            RegZec27.factTypeHealtrest factTypeHealtrest = new RegZec27.factTypeHealtrest();
            //10090
            if (result1.ContainsKey("10090") && (result1["10090"].First() == "N"))
            {
                factType.ztp = RegZec27.simpleLType.N;
                factType.ztpSpecified = true;
            }
            else if (result1.ContainsKey("10090") && (result1["10090"].First() == "A"))
            {
                factType.ztp = RegZec27.simpleLType.A;
                factType.ztpSpecified = true;
            }
            else factType.ztpSpecified = false;
            //10085
            if (result1.ContainsKey("10085")) factTypeHealtrest.type = result1["10085"].First(); ;
            //10086
            if (result1.ContainsKey("10086"))
            {
                factTypeHealtrest.fro = (DateTime.Parse(result1["10086"].First()));
                factTypeHealtrest.froSpecified = true;
            }
            else factTypeHealtrest.froSpecified = false;
            //10087
            if (result1.ContainsKey("10087"))
            {
                if (result1.ContainsKey("10087"))
                {
                    factTypeHealtrest.to = (DateTime.Parse(result1["10087"].First()));
                    factTypeHealtrest.toSpecified = true;
                }
                else factTypeHealtrest.toSpecified = false;
            }
            //10091
            if (result1.ContainsKey("10091")) factType.highedu = result1["10091"].First();

            if (!XmlReflection.AreAllXmlPropertiesEmpty(factTypeHealtrest))
                factType.healtrest = factTypeHealtrest;
            if (!XmlReflection.AreAllXmlPropertiesEmpty(factType))
                employeeType.fact = factType;

            //NOCITIZEN (10414,10105,10106,10107,10108,10109,10110) maby 10569 and also dependent on EOJ
            RegZec27.nocitizenType nocitizenType = new RegZec27.nocitizenType();

            //10414
            if (result1.ContainsKey("10414") && (result1["10414"].First() == "A"))
            {
                // freeacc decides which permit items are read. 'N' or unset allows permtype
                // (10106) and permid (10108); 'A' or unset allows perm (10105). With freeacc
                // unset, all three are read. Values belonging to the other branch are ignored
                // without an error.
                nocitizenType.freeacc = RegZec27.simpleLType.A;
                nocitizenType.freeaccSpecified = true;
            }
            else if (result1.ContainsKey("10414") && (result1["10414"].First() == "N"))
            {
                nocitizenType.freeacc = RegZec27.simpleLType.N;
                nocitizenType.freeaccSpecified = true;
            }
            else nocitizenType.freeaccSpecified = false;

            //10106
            if ((nocitizenType.freeaccSpecified && nocitizenType.freeacc == RegZec27.simpleLType.N) || !nocitizenType.freeaccSpecified)
            {
                if (result1.ContainsKey("10106"))
                {
                    nocitizenType.permtype = result1["10106"].First();
                }
            }
            //10105
            if ((nocitizenType.freeaccSpecified && nocitizenType.freeacc == RegZec27.simpleLType.A) || !nocitizenType.freeaccSpecified)
            {
                if (result1.ContainsKey("10105"))
                {
                    nocitizenType.perm = result1["10105"].First();
                }
            }
            //10107
            if ((nocitizenType.permtype?.Contains("1") ?? true))
            {
                // issue (10107) is read when permtype is null, because 10106 was absent or
                // skipped, or when permtype's text contains '1'. For example, permtype '12' reads
                // issue, while permtype '2' does not.
                if (result1.ContainsKey("10107"))
                {
                    nocitizenType.issue = result1["10107"].First();
                }
            }
            //10108
            if ((nocitizenType.freeaccSpecified && nocitizenType.freeacc == RegZec27.simpleLType.N) || !nocitizenType.freeaccSpecified)
            {
                if (result1.ContainsKey("10108"))
                {
                    nocitizenType.permid = result1["10108"].First();
                }
            }

            //10109
            if (result1.ContainsKey("10109"))
            {
                nocitizenType.permfro = DateTime.Parse(result1["10109"].First());
                nocitizenType.permfroSpecified = true;
            }
            else nocitizenType.permfroSpecified = false;

            //10110
            if (result1.ContainsKey("10110"))
            {
                nocitizenType.permto = DateTime.Parse(result1["10110"].First());
                nocitizenType.permtoSpecified = true;
            }
            else nocitizenType.permtoSpecified = false;

            // Looks up clen_eu for statType.cnt. An absent cnt is sent as an empty string, and a
            // null result becomes '', so malsabby is never null in the comparisons below. The
            // lookup uses statType even when stat was not attached to the client.
            string queryEu = "SELECT clen_eu FROM cis_st_prisl WHERE kod_znakovy2 = @kod_znakovy2";
            ParametryPrikazu paramEu = new ParametryPrikazu();
            paramEu.Add(new VelmeZo("kod_znakovy2", statType.cnt ?? ""));
            string malsabby = SqlPrikaz.ExecuteScalar<string>(queryEu, ref paramEu) ?? "";
            // There are three cases, based on client.stat.cnt. A non-CZ state whose clen_eu is not
            // 'a' makes 10568 conditionally mandatory. A CZ state, or a missing stat (the ?? true
            // treats null like CZ), reports 10568 as filled when it should not be. A non-CZ state
            // whose clen_eu is 'a' reads 10568 only if it is present.
            if (!(employeeType.client.stat?.cnt?.Contains("CZ") ?? true) && malsabby != "a")
            {
                //10568
                if (result1.ContainsKey("10568"))
                {
                    nocitizenType.stayvalidfro = DateTime.Parse(result1["10568"].First());
                    nocitizenType.stayvalidfroSpecified = true;
                }
                else
                {
                    nocitizenType.stayvalidfroSpecified = false;
                    errList.Add("Není vyplněn podmínečně povinný údaj 10568");
                }
            }
            else
            {
                // In the CZ branch, a present 10568 is reported and its flag cleared. The date
                // itself is never written here.
                if (employeeType.client.stat?.cnt?.Contains("CZ") ?? true)
                {
                    if (result1.ContainsKey("10568"))
                    {
                        errList.Add("Podmínečně povinný údaj 10568 je vyplněn i když by neměl");
                        nocitizenType.stayvalidfroSpecified = false;
                    }
                }
                if (!(employeeType.client.stat?.cnt?.Contains("CZ") ?? true) && malsabby == "a" && result1.ContainsKey("10568"))
                {
                    nocitizenType.stayvalidfro = DateTime.Parse(result1["10568"].First());
                    nocitizenType.stayvalidfroSpecified = true;
                }
            }

            // 10569 follows the same three-way rule and writes the same stayvalidfro property.
            // Because it runs after the 10568 block, the 10569 value is the one kept when both are
            // read. In the required case, a missing 10569 clears the flag even if 10568 had set
            // it.
            if (!(employeeType.client.stat?.cnt?.Contains("CZ") ?? true) && malsabby != "a")
            {
                //10569
                if (result1.ContainsKey("10569"))
                {
                    nocitizenType.stayvalidfro = DateTime.Parse(result1["10569"].First());
                    nocitizenType.stayvalidfroSpecified = true;
                }
                else
                {
                    nocitizenType.stayvalidfroSpecified = false;
                    errList.Add("Není vyplněn podmínečně povinný údaj 10569");
                }
            }
            else
            {
                if (employeeType.client.stat?.cnt?.Contains("CZ") ?? true)
                {
                    if (result1.ContainsKey("10569"))
                    {
                        errList.Add("Podmínečně povinný údaj 10569 je vyplněn i když by neměl");
                        nocitizenType.stayvalidfroSpecified = false;
                    }
                }
                if (!(employeeType.client.stat?.cnt?.Contains("CZ") ?? true) && malsabby == "a" && result1.ContainsKey("10569"))
                {
                    nocitizenType.stayvalidfro = DateTime.Parse(result1["10569"].First());
                    nocitizenType.stayvalidfroSpecified = true;
                }
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizenType))
                employeeType.nocitizen = nocitizenType;

            //FORINREG (10427, 10428)
            RegZec27.forinregType forinregType = new RegZec27.forinregType();
            //10427
            if (result1.ContainsKey("10427") && (result1["10427"].First() == "A"))
            {
                forinregType.juris = RegZec27.simpleLType.A;
                forinregType.jurisSpecified = true;
            }
            else if (result1.ContainsKey("10427") && (result1["10427"].First() == "N"))
            {
                forinregType.juris = RegZec27.simpleLType.N;
                forinregType.jurisSpecified = true;
            }
            else forinregType.jurisSpecified = false;
            //10428
            if (result1.ContainsKey("10428")) forinregType.state = result1["10428"].First();
            if (!XmlReflection.AreAllXmlPropertiesEmpty(forinregType))
                employeeType.forinreg = forinregType;
            //Přílohy (z tabulky)
            List<RegZec27.attachsTypeAttach> prilohyList = new List<RegZec27.attachsTypeAttach>();
            string sqlCommand2 = $"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}";
            // The using block disposes the reader after the last row, and also when loading a blob
            // throws.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlCommand2))
            {
                while (reader.Read())
                {
                    string nazev = reader["nazev"] as string;
                    string popis = reader["popis"] as string;
                    // 'as int?' yields null for DBNull and for any value that is not a boxed int.
                    // Such rows are skipped without an error message.
                    int? id_blobu = reader["id_blobu"] as int?;
                    if (id_blobu.HasValue)
                    {
                        int blobId = (int)id_blobu;
                        RegZec27.attachsTypeAttach pril1 = new RegZec27.attachsTypeAttach();
                        // Each attachment's bytes are loaded by blob id while the reader is still
                        // open.
                        pril1.data = SqlPrikaz.LoadByteFromInfoBlob(blobId);
                        pril1.name = nazev.SafeTrim();
                        pril1.desc = popis.SafeTrim();
                        prilohyList.Add(pril1);
                    }
                }
            }
            RegZec27.attachsTypeAttach[] prilohyArray = prilohyList.ToArray();

            // attachs is set even when no rows qualify, in which case it is an empty array rather
            // than null.
            employeeType.attachs = prilohyArray;
            //workarounds
            //10504
            //vek
            if (result1.ContainsKey("10504"))
            {
                // When 10504 is present, this ensures a pens element exists, since the earlier
                // emptiness test may have left pens null. It either creates pens with only
                // reducedAge set, or rewrites reducedAge on the existing one using the same A/N
                // rule.
                if (employeeType.pens == null)
                {
                    RegZec27.pensType pensType2 = new RegZec27.pensType();
                    if (result1.ContainsKey("10504") && (result1["10504"].First() == "A"))
                    {
                        pensType2.reducedAge = RegZec27.simpleLType.A;
                        pensType2.reducedAgeSpecified = true;
                    }
                    else if (result1.ContainsKey("10504") && (result1["10504"].First() == "N"))
                    {
                        pensType2.reducedAge = RegZec27.simpleLType.N;
                        pensType2.reducedAgeSpecified = true;
                    }
                    else pensType2.reducedAgeSpecified = false;
                    employeeType.pens = pensType2;
                }
                else
                {
                    if (result1.ContainsKey("10504") && (result1["10504"].First() == "A"))
                    {
                        employeeType.pens.reducedAge = RegZec27.simpleLType.A;
                        employeeType.pens.reducedAgeSpecified = true;
                    }
                    else if (result1.ContainsKey("10504") && (result1["10504"].First() == "N"))
                    {
                        employeeType.pens.reducedAge = RegZec27.simpleLType.N;
                        employeeType.pens.reducedAgeSpecified = true;
                    }
                    else employeeType.pens.reducedAgeSpecified = false;
                }
            }
            //10502
            if (result1.ContainsKey("10502"))
            { employeeType.job.relDetail = result1["10502"].First(); }
            //min hodnota 5 znaků (musí obsahovat rozsah a datum
            else { errList.Add("Není vyplněn povinný údaj 10502"); }
            //10526	Místo konání práce
            if (result1.ContainsKey("10526"))
            { employeeType.job.preplace = result1["10526"].First(); }
            //10527	Místo konání služby (výkonu funkce)
            if (result1.ContainsKey("10527"))
            { employeeType.job.contractplace = result1["10527"].First(); }
            //10528	Kód příslušnosti OSSZ
            if (result1.ContainsKey("10528"))
            { employeeType.job.cit = result1["10528"].First(); }
            //10529	Kód obce v místě konání práce
            if (result1.ContainsKey("10529"))
            { employeeType.job.municode = result1["10529"].First(); }
            // RegZec2025.PopisChybRegzec turns this form's errList into one description. A null or
            // empty result means nothing is appended to err.
            RegZec2025 objP = new RegZec2025();
            string popisChyb = objP.PopisChybRegzec(idForm, errList);
            if (!string.IsNullOrEmpty(popisChyb))
            {
                // Messages are joined with CRLF. With err empty and last false, 'E1' becomes
                // 'E1\r\n'. A later call with last true and 'E2' appends '\r\nE2', giving
                // 'E1\r\n\r\nE2'.
                if (String.IsNullOrEmpty(err)) err += $"{popisChyb}";
                else err += $"\r\n{popisChyb}";
                if (!last) err += $"\r\n";
            }
            // The employee is returned even when errors were collected. Callers detect problems
            // only through err.
            return employeeType;
        }

        /// <summary>
        /// Appends errors for 10520, 10522, 10523 and 10524 only when the form's validity date
        /// equals the fixed date and 10068 or 68 holds a value not containing CZ. For any other
        /// form it adds nothing. It reads result1 and appends to the caller's errList.
        /// </summary>
        private static void AddMissingHomeAddressErrors(Dictionary<string, List<string>> result1, DateTime datumFormulare, List<string> errList)
        {
            if (datumFormulare == new DateTime(2026, 4, 1))
            {
                // Uses the same precedence as the caller's test: (10068 present and non-CZ) or (68
                // present and non-CZ).
                if (result1.ContainsKey("10068") && !result1["10068"].First().Contains("CZ") || result1.ContainsKey("68") && !result1["68"].First().Contains("CZ"))
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10520");
                    errList.Add("Není vyplněn podmínečně povinný údaj 10522");
                    errList.Add("Není vyplněn podmínečně povinný údaj 10523");
                    errList.Add("Není vyplněn podmínečně povinný údaj 10524");
                }
            }
        }
    }
}
