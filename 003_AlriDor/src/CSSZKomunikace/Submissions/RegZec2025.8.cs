/*
 * Builds one RegZec25 employee record with action code "4" from the items stored for a single
 * form, and reports which required items are missing or not allowed. regzecA4OST loads every item
 * row of the form from jmhz_udaje into a dictionary keyed by item number. It then fills the
 * client, company, job, foreign income, pension, insurance, unemployment, facts, non-citizen and
 * attachment parts from that dictionary. Optional parts are attached only when they hold data. A
 * missing item never stops the build: its message goes into a list, and PopisChybRegzec turns that
 * list into text appended to the caller's err string. Pension periods and attachments come from
 * separate queries on the same form id.
 */
using DocumentFormat.OpenXml.Office2010.Excel;
using AlriDor.Data;
using AlriDor.Extensions;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Security.Policy;
using System.Web.UI;
using System.Xml.Serialization;
using System.Xml.XPath;
using static AlriDor.CSSZKomunikace.Submissions.RegZec2025;

namespace AlriDor.CSSZKomunikace.Submissions
{
    #region RegZEC v20 


    public partial class RegZec2025
    {
        /// <summary>
        /// Builds the employee element for form idForm, using poradi as its sequence number. err is
        /// owned by the caller and accumulates text across calls for several employees. last tells
        /// whether this is the final record, in which case no trailing line break follows its
        /// messages. The record is returned even when messages were produced, so a caller must
        /// inspect err to know whether the data is complete.
        /// </summary>
        public RegZec25.employeeType regzecA4OST(int poradi, int idForm, bool last, ref String err)
        {

            // Holds one message per missing or forbidden item, in the order the checks run. It is
            // only read at the end, when it is handed to PopisChybRegzec.
            List<string> neco = new List<string>();
            // Groups the form's item rows by item number, so an item stored in several sets maps
            // to a list of trimmed values. For example, rows (10386,"2020-01-01") and
            // (10386,"2021-01-01") become one key with two values. Nearly every later lookup takes
            // only the first value. Right after this, a key is removed as a whole when any one of
            // its values is null, empty or whitespace, so ["A",""] loses the key entirely. A
            // ContainsKey test below therefore means the item exists with no blank value.
            Dictionary<string, List<string>> tim = AlriDor.Extensions.DataTableExtensions.ToList(SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}"), new { cis_polozky = "", hodnota = "" })
           .GroupBy(x => x.cis_polozky)
   .ToDictionary(
       g => g.Key,
       g => g.Select(x => x.hodnota?.Trim()).ToList() // Uložíme do serializovatelného seznamu stringů (trimovaný)
   );
            // 5) Odstraňte všechny klíče s prázdným obsahem pro efektivnější práci s daty.
            // Najděte všechny klíče ve slovníku 'tim', které obsahují hodnoty sestávající
            // výhradně z bílých znaků (včetně hodnot sestávající z prázdných řetězců).
            foreach (var key in tim.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                // Odstraňte nalezené klíče s prázdným obsahem z původního slovníku.
                tim.Remove(key);
            }
            //7) Začínáme skládat xml
            RegZec25.employeeType employee = new RegZec25.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "4",
                dat = DateTime.Now

            };
            // dep comes from item 10004. When the item is absent, dep stays unset and only a
            // message is recorded; every mandatory item below follows this pattern.
            if (tim.ContainsKey("10004"))
            {
                employee.dep = tim["10004"].First();
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10004");
            }
            // DateTime.Parse uses the current culture and throws on text it cannot read as a date.
            // A malformed value in any date item therefore ends the whole method with an exception
            // rather than a message. Because a DateTime cannot be null, the paired Specified flag
            // is what marks whether the date carries data.
            if (tim.ContainsKey("10009"))
            {
                employee.fro = DateTime.Parse(tim["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                employee.froSpecified = false;
                neco.Add("Není vyplněn povinný údaj 10009");
            }
            // The client part is always created and always attached to the employee, even when
            // none of its items exist.
            RegZec25.clientType client = new RegZec25.clientType();
            // Items 10057 and 10058 both write bno. When both are present, 10058 is assigned last
            // and its value is the one kept.
            if (tim.ContainsKey("10057"))
            {
                client.bno = tim["10057"].First();
            }
            if (tim.ContainsKey("10058"))
            {
                client.bno = tim["10058"].First();
            }
            // ikmpsv is mandatory; its absence only adds a message.
            if (tim.ContainsKey("10051"))
            {
                client.ikmpsv = tim["10051"].First();
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10051");
            }
            if (tim.ContainsKey("10060"))
            {
                client.vcp = (tim["10060"].First());
            }
            // The name part is created only when at least one of surname, first name or title
            // exists, so client.name stays null otherwise.
            if (tim.ContainsKey("10053") || tim.ContainsKey("10054") || tim.ContainsKey("10055"))
            {
                RegZec25.nameType nameType = new RegZec25.nameType();
                if (tim.ContainsKey("10053"))
                {
                    nameType.sur = tim["10053"].First();
                }
                if (tim.ContainsKey("10054"))
                {
                    nameType.fir = tim["10054"].First();
                }
                if (tim.ContainsKey("10055"))
                {
                    nameType.tit = tim["10055"].First();
                }
                client.name = nameType;
            }
            // The birth part is opened by any of its four items. Inside it the birth date is
            // optional, so datSpecified can be false even though the part exists.
            if (tim.ContainsKey("10056") || tim.ContainsKey("10063") || tim.ContainsKey("10066") || tim.ContainsKey("10065"))
            {
                RegZec25.birthType birth = new RegZec25.birthType();
                if (tim.ContainsKey("10056"))
                {
                    birth.dat = DateTime.Parse(tim["10056"].First());
                    birth.datSpecified = true;
                }
                else
                {
                    birth.datSpecified = false;
                }
                if (tim.ContainsKey("10063"))
                {
                    birth.nam = tim["10063"].First();
                }
                if (tim.ContainsKey("10066"))
                {
                    birth.cit = tim["10066"].First();
                }
                if (tim.ContainsKey("10065"))
                {
                    birth.stat = tim["10065"].First();
                }
                client.birth = birth;
            }
            // The statType part takes item 10067 as cnt. That country value later decides whether
            // the non-citizen permit items are read or rejected.
            if (tim.ContainsKey("10059") || tim.ContainsKey("10067"))
            {
                RegZec25.statType statType = new RegZec25.statType();
                if (tim.ContainsKey("10059"))
                {
                    statType.mal = tim["10059"].First();
                }
                if (tim.ContainsKey("10067"))
                {
                    statType.cnt = tim["10067"].First();
                }
                client.stat = statType;
            }
            // The permanent address is opened by any of these six items, after which a missing
            // number, postcode, city or country is reported. Item 10076 is not a trigger, so on
            // its own it does not create the address. Example: if only 10080 is present, the
            // address gets cit, and messages are added for 10078, 10082 and 10083.
            if (tim.ContainsKey("10077") || tim.ContainsKey("10078") || tim.ContainsKey("10079") || tim.ContainsKey("10082") || tim.ContainsKey("10080") || tim.ContainsKey("10083"))
            {
                RegZec25.intlAdrType intlAdrType = new RegZec25.intlAdrType();
                if (tim.ContainsKey("10077"))
                {
                    intlAdrType.str = tim["10077"].First();
                }
                if (tim.ContainsKey("10078"))
                {
                    intlAdrType.num = tim["10078"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10078");
                }
                if (tim.ContainsKey("10079"))
                {
                    intlAdrType.onum = tim["10079"].First();
                }
                if (tim.ContainsKey("10082"))
                {
                    intlAdrType.pnu = tim["10082"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10082");
                }
                if (tim.ContainsKey("10080"))
                {
                    intlAdrType.cit = tim["10080"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10080");
                }
                if (tim.ContainsKey("10083"))
                {
                    intlAdrType.cnt = tim["10083"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10083");
                }
                if (tim.ContainsKey("10076"))
                {
                    intlAdrType.ruianpoint = tim["10076"].First();
                }
                client.adr = intlAdrType;
            }
            // The Czech-format address stored in fdr follows the same rules. Here the point item
            // 10512 is itself a trigger, so it alone opens the block and causes messages for
            // 10514, 10517 and 10516 when those are absent.
            if (tim.ContainsKey("10512") || tim.ContainsKey("10513") || tim.ContainsKey("10514") || tim.ContainsKey("10515") || tim.ContainsKey("10516") || tim.ContainsKey("10517"))
            {
                RegZec25.czAdrType czAdrType = new RegZec25.czAdrType();
                if (tim.ContainsKey("10513"))
                {
                    czAdrType.str = tim["10513"].First();
                }
                if (tim.ContainsKey("10514"))
                {
                    czAdrType.num = tim["10514"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10514");
                }
                if (tim.ContainsKey("10515"))
                {
                    czAdrType.onum = tim["10515"].First();
                }
                if (tim.ContainsKey("10517"))
                {
                    czAdrType.pnu = tim["10517"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10517");
                }
                if (tim.ContainsKey("10516"))
                {
                    czAdrType.cit = tim["10516"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10516");
                }
                if (tim.ContainsKey("10512"))
                {
                    czAdrType.ruianpoint = tim["10512"].First();
                }
                client.fdr = czAdrType;
            }
            // A second international-format address, stored in cdr, with the same required fields
            // as adr. Its point item 10505 is also a trigger.
            if (tim.ContainsKey("10506") || tim.ContainsKey("10507") || tim.ContainsKey("10508") || tim.ContainsKey("10510") || tim.ContainsKey("10509") || tim.ContainsKey("10511") || tim.ContainsKey("10505"))
            {
                RegZec25.intlAdrType intlAdrType = new RegZec25.intlAdrType();
                if (tim.ContainsKey("10506"))
                {
                    intlAdrType.str = tim["10506"].First();
                }
                if (tim.ContainsKey("10507"))
                {
                    intlAdrType.num = tim["10507"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10507");
                }
                if (tim.ContainsKey("10508"))
                {
                    intlAdrType.onum = tim["10508"].First();
                }
                if (tim.ContainsKey("10510"))
                {
                    intlAdrType.pnu = tim["10510"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10510");
                }
                if (tim.ContainsKey("10509"))
                {
                    intlAdrType.cit = tim["10509"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10509");
                }
                if (tim.ContainsKey("10511"))
                {
                    intlAdrType.cnt = tim["10511"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10511");
                }
                if (tim.ContainsKey("10505"))
                {
                    intlAdrType.ruianpoint = tim["10505"].First();
                }
                client.cdr = intlAdrType;
            }
            // The tax-residence part is built from four optional items and reaches the client only
            // through the emptiness check below.
            RegZec25.taxidrezidType taxidrezidType = new RegZec25.taxidrezidType();

            // stat from item 10068 also decides whether the foreign residence address below is
            // built.
            if (tim.ContainsKey("10068"))
            {
                taxidrezidType.stat = tim["10068"].First();
            }
            if (tim.ContainsKey("10061"))
            {
                taxidrezidType.type = tim["10061"].First();
            }
            if (tim.ContainsKey("10062"))
            {
                taxidrezidType.num = tim["10062"].First();
            }
            if (tim.ContainsKey("10459"))
            {
                taxidrezidType.statchang = DateTime.Parse(tim["10459"].First());
                taxidrezidType.statchangSpecified = true;

            }
            else
            {
                taxidrezidType.statchangSpecified = false;
            }
            // Zkontroluj každou vlastnost jednotlivě. Pokud všechny mají hodnotu null, nastav objekt na null
            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezidType))
            {
                client.taxidrezid = taxidrezidType;
            }
            // The test is true only when taxidrezid was attached, its stat is set, and stat does
            // not contain "CZ". Stat "SK" builds the residence address and stat "CZ" skips it. If
            // taxidrezid or stat is missing, the null-coalescing default of true is negated, so
            // the address is skipped as well.
            if (!(client.taxidrezid?.stat?.Contains("CZ") ?? true))
            {
                // Inside this branch, number, postcode, city and country are reported when
                // missing. The residence address is still attached only if the emptiness check
                // finds at least one value.
                RegZec25.rdrType rdrType = new RegZec25.rdrType();
                if (tim.ContainsKey("10519"))
                {
                    rdrType.str = tim["10519"].First();
                }
                if (tim.ContainsKey("10520"))
                {
                    rdrType.num = (tim["10520"].First());
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10520");
                }
                if (tim.ContainsKey("10521"))
                {
                    rdrType.onum = tim["10521"].First();
                }
                if (tim.ContainsKey("10522"))
                {
                    rdrType.pnu = tim["10522"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10522");
                }
                if (tim.ContainsKey("10523"))
                {
                    rdrType.cit = tim["10523"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10523");
                }
                if (tim.ContainsKey("10524"))
                {
                    rdrType.cnt = tim["10524"].First();
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10524");
                }
                if (!XmlReflection.AreAllXmlPropertiesEmpty(rdrType))
                {
                    client.rdr = rdrType;
                }
            }
            // The identity-document part, filled from items 10069 to 10072. It is attached only
            // when AreAllXmlPropertiesEmpty returns false for it.
            RegZec25.proofidType proofidType = new RegZec25.proofidType();
            if (tim.ContainsKey("10069"))
            {
                proofidType.type = tim["10069"].First();
            }
            if (tim.ContainsKey("10070"))
            {
                proofidType.num = tim["10070"].First();
            }
            if (tim.ContainsKey("10071"))
            {
                proofidType.foreigninst = tim["10071"].First();
            }
            if (tim.ContainsKey("10072"))
            {
                proofidType.stat = (tim["10072"].First());
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(proofidType))
            {
                client.proofid = proofidType;
            }

            // client is attached here, after all its parts are set. Later checks read client.stat
            // from this same object.
            employee.client = client;
            // The company part is always attached; its two items are mandatory and are reported
            // when absent.
            RegZec25.compType comp = new RegZec25.compType();
            if (tim.ContainsKey("10221"))
            {
                comp.vs = tim["10221"].First();
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10221");
            }
            if (tim.ContainsKey("10120"))
            {
                comp.nam = (tim["10120"].First());
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10120");

            }
            employee.comp = comp;
            // The job part: oid and rel are mandatory. rel is read again by the unemployment rules
            // below.
            RegZec25.jobType jobType = new RegZec25.jobType();
            if (tim.ContainsKey("10228"))
            {
                jobType.oid = (tim["10228"].First());
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10228");

            }
            if (tim.ContainsKey("10239"))
            {
                jobType.rel = (tim["10239"].First());
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10239");

            }
            if (tim.ContainsKey("10223"))
            {
                jobType.fro = DateTime.Parse(tim["10223"].First());
                jobType.froSpecified = true;
            }
            else
            {
                jobType.froSpecified = false;
            }
            if (tim.ContainsKey("10224"))
            {
                jobType.to = DateTime.Parse(tim["10224"].First());
                jobType.toSpecified = true;
            }
            else
            {
                jobType.toSpecified = false;
            }
            // Yes/no items map only the exact strings "A" and "N" to simpleLType. Any other value,
            // such as "a" or "Y", leaves the Specified flag false without a message. The same
            // mapping is used for every A/N item in this method.
            if (tim.ContainsKey("10243") && tim["10243"].First() == "A")
            {
                jobType.sme = RegZec25.simpleLType.A;
                jobType.smeSpecified = true;
            }
            else if (tim.ContainsKey("10243") && tim["10243"].First() == "N")
            {
                jobType.sme = RegZec25.simpleLType.N;
                jobType.smeSpecified = true;
            }
            else
            {
                jobType.smeSpecified = false;
            }
            // An endbydeath of A later exempts the record from the 10525 requirement in the
            // unemployment part.
            if (tim.ContainsKey("10225") && tim["10225"].First() == "N")
            {
                jobType.endbydeath = RegZec25.simpleLType.N;
                jobType.endbydeathSpecified = true;
            }
            else if (tim.ContainsKey("10225") && tim["10225"].First() == "A")
            {
                jobType.endbydeath = RegZec25.simpleLType.A;
                jobType.endbydeathSpecified = true;
            }
            else
            {
                jobType.endbydeathSpecified = false;
            }
            if (tim.ContainsKey("10227"))
            {
                jobType.contractfro = DateTime.Parse(tim["10227"].First());
                jobType.contractfroSpecified = true;
            }
            else
            {
                jobType.contractfroSpecified = false;

            }
            if (tim.ContainsKey("10249"))
            {
                jobType.relat = (tim["10249"].First());
            }
            if (tim.ContainsKey("10255"))
            {
                jobType.workmode = (tim["10255"].First());
            }
            if (tim.ContainsKey("10407") && tim["10407"].First() == "A")
            {
                jobType.cont = RegZec25.simpleLType.A;
                jobType.contSpecified = true;
            }
            else if (tim.ContainsKey("10407") && tim["10407"].First() == "N")
            {
                jobType.cont = RegZec25.simpleLType.N;
                jobType.contSpecified = true;
            }
            else
            {
                jobType.contSpecified = false;
            }
            if (tim.ContainsKey("10258"))
            {
                jobType.place = (tim["10258"].First());
            }
            // The profession part is attached only when education or classification produced a
            // value.
            RegZec25.jobTypeProf jobTypeProf = new RegZec25.jobTypeProf();
            if (tim.ContainsKey("10248"))
            {
                jobTypeProf.edu = (tim["10248"].First());
            }
            if (tim.ContainsKey("10234"))
            {
                jobTypeProf.clas = (tim["10234"].First());
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(jobTypeProf))
            {
                jobType.prof = jobTypeProf;
            }
            // The position part is created only when the name or the leading flag exists. A lead
            // value other than A or N can still leave it empty, hence the emptiness check before
            // attaching.
            if (tim.ContainsKey("10235") || tim.ContainsKey("10238"))
            {
                RegZec25.jobTypePosition jobTypePosition = new RegZec25.jobTypePosition();
                if (tim.ContainsKey("10235"))
                {
                    jobTypePosition.name = tim["10235"].First();
                }
                if (tim.ContainsKey("10238") && tim["10238"].First() == "A")
                {
                    jobTypePosition.lead = RegZec25.simpleLType.A;
                    jobTypePosition.leadSpecified = true;
                }
                else if (tim.ContainsKey("10238") && tim["10238"].First() == "N")
                {
                    jobTypePosition.lead = RegZec25.simpleLType.N;
                    jobTypePosition.leadSpecified = true;
                }
                else
                {
                    jobTypePosition.leadSpecified = false;
                }
                if (!XmlReflection.AreAllXmlPropertiesEmpty(jobTypePosition))
                {
                    jobType.position = jobTypePosition;
                }
            }

            // employee.job refers to jobType itself. The relDetail, place and municipality items
            // assigned through employee.job near the end therefore land in this same object.
            employee.job = jobType;
            // The foreign income part. The currency from 10092 is read regardless of whether a
            // foreign address exists.
            RegZec25.forinType forinType = new RegZec25.forinType();
            if (tim.ContainsKey("10092"))
            {
                forinType.cur = (tim["10092"].First());
            }
            // Foreign address fields are read only when one of 10094 to 10099 exists. The name
            // item 10093 is not a trigger, so on its own it is ignored. Inside the block, number,
            // postcode, city and country are reported when missing.
            if (tim.ContainsKey("10094") || tim.ContainsKey("10095") || tim.ContainsKey("10096") || tim.ContainsKey("10098") || tim.ContainsKey("10097") || tim.ContainsKey("10099"))
            {
                if (tim.ContainsKey("10093"))
                {
                    forinType.nam = (tim["10093"].First());
                }
                if (tim.ContainsKey("10094"))
                {
                    forinType.str = (tim["10094"].First());
                }
                if (tim.ContainsKey("10095"))
                {
                    forinType.num = (tim["10095"].First());
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10095");

                }
                if (tim.ContainsKey("10096"))
                {
                    forinType.onum = (tim["10096"].First());
                }
                if (tim.ContainsKey("10098"))
                {
                    forinType.pnu = (tim["10098"].First());
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10098");

                }
                if (tim.ContainsKey("10097"))
                {
                    forinType.cit = (tim["10097"].First());
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10097");

                }
                if (tim.ContainsKey("10099"))
                {
                    forinType.cnt = (tim["10099"].First());
                }
                else
                {
                    neco.Add("Není vyplněn podmínečně povinný údaj 10099");

                }
            }
            // id and sec are read outside the address condition, so either one alone is enough for
            // forin to be attached.
            if (tim.ContainsKey("10100"))
            {
                forinType.id = (tim["10100"].First());
            }
            if (tim.ContainsKey("10101"))
            {
                forinType.sec = (tim["10101"].First());
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(forinType))
            {
                employee.forin = forinType;
            }
            // pensType is filled in two places: here, and with the reduced-age flag near the end.
            RegZec25.pensType pensType = new RegZec25.pensType();
            // The pension type and take-up date are filled only when both 10113 and 10114 exist.
            // If only one is present, neither field is written and no message is produced.
            if (tim.ContainsKey("10113") && tim.ContainsKey("10114"))
            {
                if (tim.ContainsKey("10113"))
                {
                    pensType.typ = (tim["10113"].First());
                }
                if (tim.ContainsKey("10114"))
                {
                    pensType.tak = DateTime.Parse(tim["10114"].First());
                    pensType.takSpecified = true;
                }
                else
                {
                    if (!tim.ContainsKey("10113") && tim.ContainsKey("10114"))
                    {
                        neco.Add("Není vyplněn podmínečně povinný údaj 10113");
                    }
                    if (!tim.ContainsKey("10114") && tim.ContainsKey("10113"))
                    {
                        neco.Add("Není vyplněn podmínečně povinný údaj 10114");
                    }
                    pensType.takSpecified = false;
                }


            }
            // The early-pension flag is read independently of the type and take-up date.
            if (tim.ContainsKey("10115") && tim["10115"].First() == "A")
            {
                pensType.early = RegZec25.simpleLType.A;
                pensType.earlySpecified = true;
            }
            else if (tim.ContainsKey("10115") && tim["10115"].First() == "N")
            {
                pensType.early = RegZec25.simpleLType.N;
                pensType.earlySpecified = true;
            }
            else
            {
                pensType.earlySpecified = false;
            }
            // pens is attached here if any pension value was set. The reduced-age flag added later
            // goes into this same object.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(pensType))
            {
                employee.pens = pensType;

            }

            // Each of the three insurance parts holds one item and is created only when that item
            // exists.
            if (tim.ContainsKey("10102"))
            {
                RegZec25.inshType inshType = new RegZec25.inshType();
                inshType.cnr = (tim["10102"].First());
                employee.insh = inshType;
            }
            if (tim.ContainsKey("10103"))
            {
                RegZec25.insoType insoType = new RegZec25.insoType();
                insoType.nam = (tim["10103"].First());
                employee.inso = insoType;
            }
            if (tim.ContainsKey("10104"))
            {
                RegZec25.inspType inspType = new RegZec25.inspType();
                inspType.nam = (tim["10104"].First());
                employee.insp = inspType;
            }
            // The unemployment part is considered only when the job end date 10224 exists. Without
            // it, none of its items are read and none of its messages arise.
            if (tim.ContainsKey("10224"))
            {
                RegZec25.unemplcompType unemplcompType = new RegZec25.unemplcompType();
                if (tim.ContainsKey("10376"))
                {
                    unemplcompType.rsn = (tim["10376"].First());
                }
                if (tim.ContainsKey("10224"))
                {
                    // 10525 is demanded only when all of these hold: rsn contains neither "2" nor
                    // "3", the job did not end by death, and rel is set and contains none of the
                    // letters M to S. Example: rsn "1", endbydeath N and rel "A" require 10525.
                    // Rel "M", or no rel at all (null defaults to true and is negated), skips the
                    // requirement.
                    if (!(unemplcompType.rsn?.Contains("2") ?? false) && !(unemplcompType.rsn?.Contains("3") ?? false) && (!employee.job.endbydeathSpecified || (employee.job.endbydeath != RegZec25.simpleLType.A)) && !(employee.job.rel?.Contains("M") ?? true) && !(employee.job.rel?.Contains("N") ?? true) && !(employee.job.rel?.Contains("O") ?? true) && !(employee.job.rel?.Contains("P") ?? true) && !(employee.job.rel?.Contains("Q") ?? true) && !(employee.job.rel?.Contains("R") ?? true) && !(employee.job.rel?.Contains("S") ?? true))
                    {
                        if (tim.ContainsKey("10525"))
                        {
                            unemplcompType.typeempl = (tim["10525"].First());
                        }
                        else
                        {
                            neco.Add("Není vyplněn podmínečně povinný údaj 10525");
                        }
                    }


                }
                if (tim.ContainsKey("10386"))
                {
                    // There is one period per value of 10386, so the array length is the number of
                    // its values; two values give slots 0 and 1.
                    RegZec25.unemplcompTypePensionperiod[] unemplcompTypePensionperiod = new RegZec25.unemplcompTypePensionperiod[tim["10386"].Count()];
                    // The loop counter doubles as the sada number, so this code assumes the sets
                    // of 10386 are numbered 1 to n. The dictionary grouped values by item number
                    // only and does not keep which set each came from, so each date pair is
                    // queried again per set.
                    for (Int16 i = 1; i <= tim["10386"].Count(); i++)
                    {
                        string sqlDateFromCommand = @"SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10386 AND sada = @sada";
                        var parameters1 = new ParametryPrikazu
                        {
                            new VelmeZo("id_formulare", DbType.Int32, idForm),
                            new VelmeZo("sada", DbType.Int16, i)
                        };
                        // The scalar result is converted to text and trimmed. An empty result then
                        // takes the missing-date branch below.
                        string hernak = SqlPrikaz.ExecuteScalar(sqlDateFromCommand, parameters1).ToString().SafeTrim();
                        string sqlDateToCommand = @"SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10387 AND sada = @sada";
                        var parameters2 = new ParametryPrikazu
                        {
                            new VelmeZo("id_formulare", DbType.Int32, idForm),
                            new VelmeZo("sada", DbType.Int16, i)
                        };
                        string hernak2 = SqlPrikaz.ExecuteScalar(sqlDateToCommand, parameters2).ToString().SafeTrim();
                        RegZec25.unemplcompTypePensionperiod unemplcompTypePensionperiod1 = new RegZec25.unemplcompTypePensionperiod();

                        // If the from date for a set is empty, a message is recorded and
                        // froSpecified stays false, but the period is still placed in the array.
                        if (tim.ContainsKey("10386") && !string.IsNullOrEmpty(hernak))
                        {
                            unemplcompTypePensionperiod1.fro = DateTime.Parse(hernak);
                            unemplcompTypePensionperiod1.froSpecified = true;
                        }
                        else
                        {
                            neco.Add("Není vyplněn podmínečně povinný údaj 10386");
                            unemplcompTypePensionperiod1.froSpecified = false;
                        }

                        // The to date needs 10387 to exist as a dictionary key and a non-empty
                        // value for this set. If 10387 was dropped from the dictionary because of
                        // a blank value, every period gets a message.
                        if (tim.ContainsKey("10387") && !string.IsNullOrEmpty(hernak2))
                        {
                            unemplcompTypePensionperiod1.to = DateTime.Parse(hernak2);
                            unemplcompTypePensionperiod1.toSpecified = true;
                        }
                        else
                        {
                            neco.Add("Není vyplněn podmínečně povinný údaj 10387");
                            unemplcompTypePensionperiod1.toSpecified = false;
                        }

                        unemplcompTypePensionperiod[i - 1] = unemplcompTypePensionperiod1;
                    }
                    unemplcompType.pensionperiod = unemplcompTypePensionperiod;
                }
                else
                {
                    // With no 10386 value, the part is still built and 10386 is reported as
                    // missing. 10387 is reported only when it is absent too.
                    neco.Add("Není vyplněn podmínečně povinný údaj 10386");

                    if (!tim.ContainsKey("10387"))
                    {
                        neco.Add("Není vyplněn podmínečně povinný údaj 10387");
                    }
                }
                if (tim.ContainsKey("10380"))
                {
                    unemplcompType.rsnterempl = (tim["10380"].First());
                }
                // belong is tested with Contains rather than equality, and "A" is checked first.
                // Any value containing "A" therefore maps to A.
                if (tim.ContainsKey("10378") && tim["10378"].First().Contains("A"))
                {
                    unemplcompType.belong = RegZec25.simpleLType.A;
                    unemplcompType.belongSpecified = true;
                }
                else if (tim.ContainsKey("10378") && tim["10378"].First().Contains("N"))
                {
                    unemplcompType.belong = RegZec25.simpleLType.N;
                    unemplcompType.belongSpecified = true;
                }
                else
                {
                    unemplcompType.belongSpecified = false;
                }
                // fullpay (10379) is required only when belong is A. Otherwise its flag stays
                // false and nothing is reported.
                if (unemplcompType.belongSpecified && (unemplcompType.belong == RegZec25.simpleLType.A))
                {
                    if (tim.ContainsKey("10379") && tim["10379"].First().Contains("A"))
                    {
                        unemplcompType.fullpay = RegZec25.simpleLType.A;
                        unemplcompType.fullpaySpecified = true;
                    }
                    else if (tim.ContainsKey("10379") && tim["10379"].First().Contains("N"))
                    {
                        unemplcompType.fullpay = RegZec25.simpleLType.N;
                        unemplcompType.fullpaySpecified = true;
                    }
                    else
                    {
                        unemplcompType.fullpaySpecified = false;
                        neco.Add("Není vyplněn podmínečně povinný údaj 10379");
                    }

                }
                else
                {
                    unemplcompType.fullpaySpecified = false;
                }
                if (tim.ContainsKey("10377"))
                {
                    unemplcompType.avgmonear = (tim["10377"].First());
                }
                if (tim.ContainsKey("10381"))
                {
                    unemplcompType.rsnterrel = (tim["10381"].First());
                }
                if (tim.ContainsKey("10530"))
                {
                    unemplcompType.replacement = (tim["10530"].First());
                }
                if (tim.ContainsKey("10531"))
                {
                    unemplcompType.goldenhandshake = (tim["10531"].First());
                }
                if (tim.ContainsKey("10532"))
                {
                    unemplcompType.severancepay = (tim["10532"].First());
                }
                if (tim.ContainsKey("10533"))
                {
                    unemplcompType.disposal = (tim["10533"].First());
                }
                if (tim.ContainsKey("10534"))
                {
                    unemplcompType.earlyterm = (tim["10534"].First());
                }
                // unemplcomp is attached only when at least one of its values was set, so a block
                // holding only unread flags is omitted.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcompType))
                {
                    employee.unemplcomp = unemplcompType;

                }
            }
            // The facts part: a disability flag from 10090, education from 10091, and a nested
            // health-restriction record.
            RegZec25.factType factType = new RegZec25.factType();
            if (tim.ContainsKey("10090") && tim["10090"].First() == "N")
            {
                factType.ztp = RegZec25.simpleLType.N;
                factType.ztpSpecified = true;
            }
            else if (tim.ContainsKey("10090") && tim["10090"].First() == "A")
            {
                factType.ztp = RegZec25.simpleLType.A;
                factType.ztpSpecified = true;
            }
            else
            {
                factType.ztpSpecified = false;

            }
            if (tim.ContainsKey("10091"))
            {
                factType.highedu = (tim["10091"].First());
            }
            // The health restriction is checked and attached before the outer check runs. A
            // factType whose only data is the health restriction therefore counts as non-empty and
            // is attached.
            RegZec25.factTypeHealtrest factTypehealtrest = new RegZec25.factTypeHealtrest();
            if (tim.ContainsKey("10085"))
            {
                factTypehealtrest.type = tim["10085"].First();
            }
            if (tim.ContainsKey("10086"))
            {
                factTypehealtrest.fro = DateTime.Parse(tim["10086"].First());
                factTypehealtrest.froSpecified = true;
            }
            else
            {
                factTypehealtrest.froSpecified = false;
            }
            if (tim.ContainsKey("10087"))
            {
                factTypehealtrest.to = DateTime.Parse(tim["10087"].First());
                factTypehealtrest.toSpecified = true;
            }
            else
            {
                factTypehealtrest.toSpecified = false;

            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(factTypehealtrest))
            {
                factType.healtrest = factTypehealtrest;
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(factType))
            {
                employee.fact = factType;

            }

            // The non-citizen part. Its permit fields depend on the citizenship country and on the
            // free-access flag 10414.
            RegZec25.nocitizenType nocitizenType = new RegZec25.nocitizenType();


            // Runs only when client.stat exists and has a cnt that does not contain "CZ". If stat
            // or cnt is missing, neither this branch nor the CZ branch runs, so no non-citizen
            // items are checked.
            if (!(client.stat?.cnt?.Contains("CZ") ?? true))
            {
                if (tim.ContainsKey("10414") && tim["10414"].First() == "A")
                {
                    nocitizenType.freeacc = RegZec25.simpleLType.A;
                    nocitizenType.freeaccSpecified = true;
                }
                else if (tim.ContainsKey("10414") && tim["10414"].First() == "N")
                {
                    nocitizenType.freeacc = RegZec25.simpleLType.N;
                    nocitizenType.freeaccSpecified = true;
                }
                else
                {
                    nocitizenType.freeaccSpecified = false;
                    // For a foreign citizen, free access must be A or N; anything else is reported
                    // and is treated below as unspecified.
                    neco.Add("Není vyplněn podmínečně povinný údaj 10414");

                }

                // permtype is read when free access is N or unspecified.
                if ((nocitizenType.freeaccSpecified && (nocitizenType.freeacc == RegZec25.simpleLType.N)) || (!nocitizenType.freeaccSpecified))
                {
                    if (tim.ContainsKey("10106"))
                    {
                        nocitizenType.permtype = tim["10106"].First();
                    }
                }

                // perm is read when free access is A or unspecified. Unspecified therefore lets
                // both 10106 and 10105 fill their fields.
                if ((nocitizenType.freeaccSpecified && (nocitizenType.freeacc == RegZec25.simpleLType.A)) || (!nocitizenType.freeaccSpecified))
                {
                    if (tim.ContainsKey("10105"))
                    {
                        nocitizenType.perm = tim["10105"].First();

                    }
                }
                // permid follows the same rule as permtype.
                if (((nocitizenType.freeaccSpecified && (nocitizenType.freeacc == RegZec25.simpleLType.N)) || (!nocitizenType.freeaccSpecified)) && tim.ContainsKey("10108"))
                {
                    nocitizenType.permid = tim["10108"].First();
                }
            }
            else
            {
                // For CZ citizenship, each permit item that is filled adds a message, and its
                // value is not copied into the record.
                if (client.stat?.cnt?.Contains("CZ") ?? false)
                {
                    if (tim.ContainsKey("10414"))
                    {
                        neco.Add("Je vyplněna položka 10414, která se nesmí plnit pokud je stát občanství CZ");
                    }
                    if (tim.ContainsKey("10106"))
                    {
                        neco.Add("Je vyplněna položka 10106, která se nesmí plnit pokud je stát občanství CZ");
                    }
                    if (tim.ContainsKey("10105"))
                    {
                        neco.Add("Je vyplněna položka 10105, která se nesmí plnit pokud je stát občanství CZ");
                    }
                    if (tim.ContainsKey("10108"))
                    {
                        neco.Add("Je vyplněna položka 10108, která se nesmí plnit pokud je stát občanství CZ");
                    }
                }
            }

            // issue is taken only when permtype contains "1"; permtype can only have been set in
            // the foreign-citizen branch.
            if ((nocitizenType.permtype?.Contains("1") ?? false) && tim.ContainsKey("10107"))
            {
                nocitizenType.issue = tim["10107"].First();
            }
            // The permit validity dates also require 10106 to exist. They are checked outside the
            // citizenship branches, so they are read whenever both keys are present.
            if (tim.ContainsKey("10109") && tim.ContainsKey("10106"))
            {
                nocitizenType.permfro = DateTime.Parse(tim["10109"].First());
                nocitizenType.permfroSpecified = true;
            }
            else
            {
                nocitizenType.permfroSpecified = false;
            }
            if (tim.ContainsKey("10110") && tim.ContainsKey("10106"))
            {
                nocitizenType.permto = DateTime.Parse(tim["10110"].First());
                nocitizenType.permtoSpecified = true;
            }
            else
            {
                nocitizenType.permtoSpecified = false;
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizenType))
            {
                employee.nocitizen = nocitizenType;

            }
            // The foreign registration part is created only when 10427 exists; the state from
            // 10428 is read only then.
            if (tim.ContainsKey("10427"))
            {
                RegZec25.forinregType forinregType = new RegZec25.forinregType();
                if (tim.ContainsKey("10427") && tim["10427"].First() == "A")
                {
                    forinregType.juris = RegZec25.simpleLType.A;
                    forinregType.jurisSpecified = true;
                }
                else if (tim.ContainsKey("10427") && tim["10427"].First() == "N")
                {
                    forinregType.juris = RegZec25.simpleLType.N;
                    forinregType.jurisSpecified = true;
                }
                else
                {
                    forinregType.jurisSpecified = false;
                }
                if (tim.ContainsKey("10428"))
                {
                    forinregType.state = tim["10428"].First();
                }
                if (!XmlReflection.AreAllXmlPropertiesEmpty(forinregType))
                {
                    employee.forinreg = forinregType;

                }
            }
            // Collects attachments in a list because their number is known only after the reader
            // finishes.
            List<RegZec25.attachsTypeAttach> tempList = new List<RegZec25.attachsTypeAttach>();

            // Reads every attachment row of the form; the using block disposes the reader after
            // the loop.
            using (IDataReader hee = SqlPrikaz.ExecuteReader(String.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (hee.Read())
                {
                    string nazev = hee["nazev"] as string;
                    string popis = hee["popis"] as string;
                    // The as int? conversion yields null for DBNull or for any value not boxed as
                    // Int32, and such rows are skipped.
                    int? id_blobu = hee["id_blobu"] as int?;

                    if (id_blobu is int id)
                    {
                        // Inicializace nového objektu v cyklu
                        RegZec25.attachsTypeAttach newAttach = new RegZec25.attachsTypeAttach();
                        // Each attachment's bytes are loaded by a separate call per row, using the
                        // blob id.
                        newAttach.data = SqlPrikaz.LoadByteFromInfoBlob(id);
                        newAttach.name = nazev.SafeTrim();
                        newAttach.desc = popis.SafeTrim();

                        tempList.Add(newAttach);
                    }
                }
            }
            // attachs is always assigned, as an empty array when the form has no usable attachment
            // rows.
            RegZec25.attachsTypeAttach[] attachsType = tempList.ToArray();
            employee.attachs = attachsType;
            // relDetail is mandatory. It is written through employee.job, which is the same
            // jobType object built earlier.
            if (tim.ContainsKey("10502"))
            {
                employee.job.relDetail = tim["10502"].First();
            }
            else
            {
                neco.Add("Není vyplněn povinný údaj 10502");

            }
            if (tim.ContainsKey("10526"))
            {
                employee.job.preplace = tim["10526"].First();
            }
            if (tim.ContainsKey("10527"))
            {
                employee.job.contractplace = tim["10527"].First();

            }
            if (tim.ContainsKey("10528"))
            {
                employee.job.cit = tim["10528"].First();

            }
            if (tim.ContainsKey("10529"))
            {
                employee.job.municode = tim["10529"].First();

            }
            // The reduced-age flag from 10504 is added to the pension object that may already be
            // attached.
            if (tim.ContainsKey("10504") && tim["10504"].First() == "A")
            {
                pensType.reducedAge = RegZec25.simpleLType.A;
                pensType.reducedAgeSpecified = true;
            }
            else if (tim.ContainsKey("10504") && tim["10504"].First() == "N")
            {
                pensType.reducedAge = RegZec25.simpleLType.N;
                pensType.reducedAgeSpecified = true;
            }
            else
            {
                pensType.reducedAgeSpecified = false;

            }
            // Attaching here matters only when pens was not attached earlier. If it already was,
            // the same object now also carries reducedAge.
            if (pensType.reducedAgeSpecified)
            {
                employee.pens = pensType;
            }
            // Turns the collected messages into one text for this form. An empty or null result
            // means there is nothing to append to err.
            string ea = PopisChybRegzec(idForm, neco);

            // Kontrola, zda ea není null nebo prázdný řetězec
            if (!string.IsNullOrEmpty(ea))
            {
                // Inicializace err a zpracování ea
                if (string.IsNullOrEmpty(err))
                {
                    // When err is null or empty, it becomes just ea; concatenating onto null
                    // yields ea.
                    err = err + ea;
                }
                else
                {
                    // Example: err "A", ea "B" and last true give "A\r\nB".
                    err = err + "\r\n" + ea;
                }

                // Pokud není 'last' true, přidá se řádek
                if (!last)
                {
                    // Example: err empty, ea "X" and last false give "X\r\n", which ends the text
                    // for a record that is not the last one.
                    err = err + "\r\n";
                }
            }
            return employee;


        }
    }
}
    #endregion
