/*
 * Builds one employee record for a registration submission from the item values stored for one
 * form. Alongside it, the method collects a message for each required or conditionally required
 * item that is missing. All non-null item values are read once into a dictionary keyed by trimmed
 * item number. The nested parts are then filled in a fixed order: client, addresses, employer,
 * job, foreign employer, pension, insurers, unemployment data, facts, non-citizen data, foreign
 * registration and attachments. The order matters because later rules read fields set earlier.
 * Pension periods, the EU membership flag and attachments come from further queries, and the
 * collected messages end up as text appended to the caller's error string.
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
        /// <summary>
        /// Returns the filled employeeType even when items are missing; gaps are reported only as
        /// text added to err. poradi becomes the sequence number and idForm selects the rows in
        /// every query. last decides whether a line break follows this employee's messages, so
        /// several calls can share one err string.
        /// </summary>
        public RegZec27.employeeType regzecA1OST(int poradi, int idForm, bool last, ref string err)
        {
            //list pro kontrolu povinnych udaju
            List<string> check = new List<string>();

            //dictionaty jmhz
            var data = AlriDor.Data.SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm} AND hodnota IS NOT NULL").ToList(new an<string, string>("", "")).GroupBy(x => x.cis_polozky.Trim()).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // A whole item is dropped when any of its values is empty or whitespace after
            // trimming. For example, values ["5", " "] for one item remove that key entirely, and
            // the item is then reported as missing wherever it is required.
            var dataToRemove = data.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();

            // Keys are gathered into a separate list first because removing entries while
            // enumerating the dictionary itself would throw.
            foreach (var key in dataToRemove)
            {
                data.Remove(key);
            }

            //objekt employee
            var employee = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "1",
                dat = DateTime.Now,
            };
            //povinne- employeeType.dep
            if (data.ContainsKey("10004"))
            {
                employee.dep = data["10004"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10004");
            }
            // Both identity items write the same bno field. Because 10058 is read after 10057, its
            // value is the one kept when both are present.
            var client = new RegZec27.clientType();
            //povinne client type- bno nebo rodne cislo
            if (data.ContainsKey("10057"))//rodné číslo
            {
                client.bno = data["10057"].First();
            }
            if (data.ContainsKey("10058"))//cislo rozhodnuti /povel
            {
                client.bno = data["10058"].First();
            }
            // An identity number is demanded only when item 10067 contains "CZ". Any other
            // country, or a missing 10067, leaves 10057 and 10058 optional here. Contains tests a
            // substring, so a value such as "CZE" also counts.
            if (data.ContainsKey("10067"))
            {
                if (data["10067"].First().Contains("CZ"))
                {
                    if (!data.ContainsKey("10058") && !data.ContainsKey("10057"))
                    {
                        check.Add("Není vyplněn jeden z povinných údajů 10057,10058");
                    }
                }
            }
            //povine client type - ikmpsv
            //povinne pokud Zadatel narozen v CR
            if (data.ContainsKey("10051"))
            {
                client.ikmpsv = data["10051"].First();
            }
            //nepovinne client type - vcp
            if (data.ContainsKey("10060"))
            {
                client.vcp = data["10060"].First();
            }
            // Surname 10053 and first name 10054 are required, while other name 10064 and title
            // 10055 are copied only when present.
            var clientName = new RegZec27.nameType();
            //povinne client type- nameType - surname
            if (data.ContainsKey("10053")) //surname
            {
                clientName.sur = data["10053"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10053");
            }
            if (data.ContainsKey("10064"))  //other name
            {
                clientName.ona = data["10064"].First();
            }
            //povinne client type- nameType - first name
            if (data.ContainsKey("10054")) //first name
            {
                clientName.fir = data["10054"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10054");
            }
            if (data.ContainsKey("10055")) //titul
            {
                clientName.tit = data["10055"].First();
            }
            // The name part is attached even when surname or first name is missing; only the check
            // list records the gap.
            client.name = clientName;
            var birth = new RegZec27.birthType();
            //povinne client type- birthType - date
            if (data.ContainsKey("10056")) //datum narozeni
            {
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read. A malformed date therefore stops the whole method rather than
                // producing a message; the same holds for every date parsed below.
                birth.dat = DateTime.Parse(data["10056"].First());
                birth.datSpecified = true;
            }
            else
            {
                // A false Specified flag makes the XML serializer omit the element instead of
                // writing a default date.
                birth.datSpecified = false;
                check.Add("Není vyplněn povinný údaj 10056");
            }
            //povinne client type- birthType - narodnost
            if (data.ContainsKey("10063"))
            {
                birth.nam = data["10063"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10063");
            }
            //povinne client type- birthtType - citizenship
            if (data.ContainsKey("10066"))
            {
                birth.cit = data["10066"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10066");
            }
            if (data.ContainsKey("10065"))
            {
                birth.stat = data["10065"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10065");
            }
            client.birth = birth;
            // The country read here into the client status (10067) drives most later rules. Every
            // "not CZ" test for proof of identity, education, non-citizen data and previous place
            // checks this value.
            var clientStat = new RegZec27.statType();
            //povinne client type- statType -malele
            if (data.ContainsKey("10059"))
            {
                clientStat.mal = data["10059"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10059");
            }
            //povinne client type- statType -country
            if (data.ContainsKey("10067")) //stat trvaleho bydliste
            {
                clientStat.cnt = data["10067"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10067");
            }
            client.stat = clientStat;
            // Address: number 10078, postcode 10082, city 10080 and country 10083 are required,
            // while street 10077, orientation number 10079 and point 10076 are optional.
            var adr = new RegZec27.intlAdrType();
            //nepovinne client type- intlAdrType -str
            if (data.ContainsKey("10077"))
            {
                adr.str = data["10077"].First();
            }
            //povinne client type- intlAdrType -num
            if (data.ContainsKey("10078"))
            {
                adr.num = data["10078"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10078");
            }
            //nepovinne client type- intlAdrType -onum
            if (data.ContainsKey("10079"))
            {
                adr.onum = data["10079"].First();
            }
            //povinne client type- intlAdrType -pnu
            if (data.ContainsKey("10082"))
            {
                adr.pnu = data["10082"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10082");
            }
            //povinne client type- intlAdrType -cit
            if (data.ContainsKey("10080"))
            {
                adr.cit = data["10080"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10080");
            }
            //povinne client type- intlAdrType -cnt
            if (data.ContainsKey("10083"))
            {
                adr.cnt = data["10083"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10083");
            }
            if (data.ContainsKey("10076"))
            {
                adr.ruianpoint = data["10076"].First();
            }
            client.adr = adr;
            // The alternative address fdr is built only when the address country is present and
            // contains none of CZ, SK, DE, PL or AT. A null country makes each `?? true` yield
            // true, which negates to false, so no fdr is built. A country such as "US" passes all
            // five tests and makes 10514, 10517 and 10516 required.
            if (!(client.adr?.cnt?.Contains("CZ") ?? true) && !(client.adr?.cnt?.Contains("SK") ?? true) && !(client.adr?.cnt?.Contains("DE") ?? true) && !(client.adr?.cnt?.Contains("PL") ?? true) && !(client.adr?.cnt?.Contains("AT") ?? true))
            {
                var fdr = new RegZec27.czAdrType();
                if (data.ContainsKey("10513"))
                {
                    fdr.str = data["10513"].First();
                }
                if (data.ContainsKey("10514"))
                {
                    fdr.num = data["10514"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10514");
                }
                if (data.ContainsKey("10515"))
                {
                    fdr.onum = data["10515"].First();
                }
                if (data.ContainsKey("10517"))
                {
                    fdr.pnu = data["10517"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10517");
                }
                if (data.ContainsKey("10516"))
                {
                    fdr.cit = data["10516"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10516");
                }
                if (data.ContainsKey("10512"))
                {
                    fdr.ruianpoint = data["10512"].First();
                }
                client.fdr = fdr;
            }
            //ALEBO cdr
            if (data.ContainsKey("10507") || data.ContainsKey("10510") || data.ContainsKey("10509") || data.ContainsKey("10511"))
            {
                var cdr = new RegZec27.intlAdrType();
                if (data.ContainsKey("10506"))
                {
                    cdr.str = data["10506"].First();
                }
                if (data.ContainsKey("10507"))
                {
                    cdr.num = data["10507"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10507");
                }
                if (data.ContainsKey("10508"))
                {
                    cdr.onum = data["10508"].First();
                }
                if (data.ContainsKey("10510"))
                {
                    cdr.pnu = data["10510"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10510");
                }
                if (data.ContainsKey("10509"))
                {
                    cdr.cit = data["10509"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10509");
                }
                if (data.ContainsKey("10511"))
                {
                    cdr.cnt = data["10511"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10511");
                }
                if (data.ContainsKey("10505"))
                {
                    cdr.ruianpoint = data["10505"].First();
                }
                client.cdr = cdr;
            }
            // Tax residence state 10068 is always required and decides the two conditional blocks
            // that follow.
            var taxidrezid = new RegZec27.taxidrezidType();
            //povinne client type- taxidrezidtype - stat
            if (data.ContainsKey("10068"))
            {
                taxidrezid.stat = data["10068"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10068");
            }
            //povinne pokud nebyda cr client type- taxidrezidtype - stat
            if (!(taxidrezid.stat?.Contains("CZ") ?? true))
            {
                if (data.ContainsKey("10061"))//typ daňového identifikátoru
                {
                    taxidrezid.type = data["10061"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10061");
                }
                if (data.ContainsKey("10062"))//číslo daňového identifikátoru
                {
                    taxidrezid.num = data["10062"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10062");
                }
            }
            client.taxidrezid = taxidrezid;
            // The residence address rdr uses the same test on the tax state, so a non-CZ tax state
            // demands both the identifier and number, city, postcode and country of this address.
            if (!(client.taxidrezid?.stat?.Contains("CZ") ?? true))
            {
                var rdr = new RegZec27.rdrType();
                if (data.ContainsKey("10519"))
                {
                    rdr.str = data["10519"].First();
                }
                if (data.ContainsKey("10520"))
                {
                    rdr.num = data["10520"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10520");
                }
                if (data.ContainsKey("10521"))
                {
                    rdr.onum = data["10521"].First();
                }
                if (data.ContainsKey("10522"))
                {
                    rdr.pnu = data["10522"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10522");
                }
                if (data.ContainsKey("10523"))
                {
                    rdr.cit = data["10523"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10523");
                }
                if (data.ContainsKey("10524"))
                {
                    rdr.cnt = data["10524"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10524");
                }
                client.rdr = rdr;
            }
            // Proof of identity items 10069 to 10072 are all required when the citizenship country
            // is known and not CZ. The proofid part is attached only in that case.
            if (!(client.stat?.cnt?.Contains("CZ") ?? true))
            {
                var proofid = new RegZec27.proofidType();
                if (data.ContainsKey("10069"))//typ dokladu pokud neni cr
                {
                    proofid.type = data["10069"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10069");
                }
                if (data.ContainsKey("10070"))//cislo dokladu pokud neni cr
                {
                    proofid.num = data["10070"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10070");
                }
                if (data.ContainsKey("10071"))//vydavajuci organ pokud neni cr
                {
                    proofid.foreigninst = data["10071"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10071");
                }
                if (data.ContainsKey("10072"))//stat doklnudu totoznosti pokud neni cr
                {
                    proofid.stat = data["10072"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10072");
                }
                client.proofid = proofid;
            }
            employee.client = client;
            // Employer variable symbol 10221 and business name 10120 are always required.
            var comp = new RegZec27.compType();
            //povninné comptype-vs
            if (data.ContainsKey("10221"))
            {
                comp.vs = data["10221"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10221");
            }
            //povinne comp type
            if (data.ContainsKey("10120"))//obchodni jmeno
            {
                comp.nam = data["10120"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10120");
            }
            employee.comp = comp;
            var job = new RegZec27.jobType();

            //povinne job type -fro
            if (data.ContainsKey("10223"))
            {
                // Job start date 10223 is required; its Specified flag follows whether the item
                // was found.
                job.fro = DateTime.Parse(data["10223"].First());
                job.froSpecified = true;
            }
            else
            {
                job.froSpecified = false;
                check.Add("Není vyplněn povinný údaj 10223");
            }
            //povinne pokud se jedná o pracovní poměr /dohodu
            if (data.ContainsKey("10224"))//datum ukonceni zamestnani
            {
                job.to = DateTime.Parse(data["10224"].First());
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
            }

            //povinne- job type- relation
            if (data.ContainsKey("10239"))
            {
                job.rel = data["10239"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10239");
            }
            //povinne job type - sme
            if (data.ContainsKey("10243") && data["10243"].First().Contains("N"))
            {
                job.sme = RegZec27.simpleLType.N;
                job.smeSpecified = true;
            }
            else if (data.ContainsKey("10243") && data["10243"].First().Contains("A"))
            {
                job.sme = RegZec27.simpleLType.A;
                job.smeSpecified = true;
            }
            else
            {
                job.smeSpecified = false;
                check.Add("Není vyplněn povinný údaj 10243");
            }
            //povinné -job type - to
            if (data.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(data["10224"].First());
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
            }
            //povinne pokud osetrovne uvedeno na refne 224 datum a pokud 225 se nejedna o uvolnenovani na dobu neurciteu - job type -  endbydeath
            if (data.ContainsKey("10224"))//datum ukonceni zamestnani
            {
                if (data.ContainsKey("10225") && data["10225"].First().Contains("N"))
                {
                    job.endbydeath = RegZec27.simpleLType.N;
                    job.endbydeathSpecified = true;
                }
                else if (data.ContainsKey("10225") && data["10225"].First().Contains("A"))
                {
                    job.endbydeath = RegZec27.simpleLType.A;
                    job.endbydeathSpecified = true;
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10225");
                    job.endbydeathSpecified = false;
                }
            }
            else
            {
                job.endbydeathSpecified = false;
            }

            //povinne  jobtype -contractfro
            if (data.ContainsKey("10227"))//datum uzavreni pracovni smlouvy datum-jm
            {
                job.contractfro = DateTime.Parse(data["10227"].First());
                job.contractfroSpecified = true;
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10227");
                job.contractfroSpecified = false;
            }
            //povinne job type- reltype
            if (data.ContainsKey("10249"))
            {
                job.relat = data["10249"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10249");
            }
            //povinne job type- workmode
            if (data.ContainsKey("10255"))//pracovní režim
            {
                job.workmode = data["10255"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10255");
            }
            //povinne job type- continue
            if (data.ContainsKey("10407") && data["10407"].First().Contains("N"))//z jine prace
            {
                job.cont = RegZec27.simpleLType.N;
                job.contSpecified = true;
            }
            else if (data.ContainsKey("10407") && data["10407"].First().Contains("A"))
            {
                job.cont = RegZec27.simpleLType.A;
                job.contSpecified = true;
            }
            else
            {
                job.contSpecified = false;
                check.Add("Není vyplněn povinný údaj 10407");
            }
            //povinne pokud 211 A a vyplnen 10085, jinak nepovinne jobtype- place
            if (data.ContainsKey("211") && data["211"].First().Contains("A") && data.ContainsKey("10085"))
            {
                if (data.ContainsKey("10258"))
                {
                    job.place = data["10258"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10258");
                }
            }
            else if (data.ContainsKey("10258"))
            {
                job.place = data["10258"].First();
            }
            // Profession class 10234 is always required.
            var prof = new RegZec27.jobTypeProf();
            //povinne job type- profession- prof
            if (data.ContainsKey("10234"))
            {
                prof.clas = data["10234"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10234");
            }
            //povinne pokud neni zadaná adresa CR job type- profession-edu
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true))
            {
                if (data.ContainsKey("10248"))
                {
                    prof.edu = data["10248"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10248");
                }
            }
            job.prof = prof;
            // Position name 10235 and the leading-position answer 10238 are both required; both
            // are attached to the job before the job is set on the employee.
            var position = new RegZec27.jobTypePosition();
            //povinne jobtype- position- name
            if (data.ContainsKey("10235"))
            {
                position.name = data["10235"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10235");
            }
            //povinne jobtype- position- lead
            if (data.ContainsKey("10238") && data["10238"].First().Contains("N"))
            {
                position.lead = RegZec27.simpleLType.N;
                position.leadSpecified = true;
            }
            else if (data.ContainsKey("10238") && data["10238"].First().Contains("A"))
            {
                position.lead = RegZec27.simpleLType.A;
                position.leadSpecified = true;
            }
            else
            {
                position.leadSpecified = false;
                check.Add("Není vyplněn povinný údaj 10238");
            }
            job.position = position;
            employee.job = job;

            // forin is attached to the employee at the end only if some field ends up filled, so a
            // record with none of these items gets no forin element.
            var forin = new RegZec27.forinType();
            //povinne forinType- cur
            if (employee.job.rel?.Contains("N") ?? false)
            {
                if (data.ContainsKey("10092"))
                {
                    forin.cur = data["10092"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10092");
                }
            }
            //nepovne forinType- nam
            if (data.ContainsKey("10093"))
            {
                forin.nam = data["10093"].First();
            }
            //nepovinne forinType-str
            if (data.ContainsKey("10094"))
            {
                forin.str = data["10094"].First();
            }
            //povinne jobtype- forin- num
            if (data.ContainsKey("10095") || data.ContainsKey("10096") || data.ContainsKey("10097") || data.ContainsKey("10098") || data.ContainsKey("10099"))
            {
                if (data.ContainsKey("10095"))
                {
                    forin.num = data["10095"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10095");
                }
                //nepovinrna jobtype - forin -onum
                if (data.ContainsKey("10096"))
                {
                    forin.onum = data["10096"].First();
                }

                // povinne jobtype- forin- pnu
                if (data.ContainsKey("10098"))
                {
                    forin.pnu = data["10098"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10098");
                }
                // povinne jobtype- forin- cit
                if (data.ContainsKey("10097"))
                {
                    forin.cit = data["10097"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10097");
                }
                // povinne jobtype- forin- cnt
                if (data.ContainsKey("10099"))
                {
                    forin.cnt = data["10099"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10099");
                }
            }
            //nepovinne jobtype- forin- id
            if (data.ContainsKey("10100"))
            {
                forin.id = data["10100"].First();
            }

            //nepovinne jobtype-forin-sec
            if (data.ContainsKey("10101"))
            {
                forin.sec = data["10101"].First();
            }
            // The attach-or-skip decision is left to XmlReflection.AreAllXmlPropertiesEmpty,
            // called on the finished object.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(forin))
            {
                employee.forin = forin;
            }
            var pens = new RegZec27.pensType();
            //podmíněně povinte pen typ , pens tak
            if (data.ContainsKey("10113") && data.ContainsKey("10114"))//typ penze a datum vyplaceni
            {
                if (data.ContainsKey("10113"))
                {
                    pens.typ = data["10113"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10113");
                }
                if (data.ContainsKey("10114"))
                {
                    pens.tak = DateTime.Parse(data["10114"].First());
                    pens.takSpecified = true;
                }
                else
                {
                    pens.takSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10114");
                }
            }
            // Early pension 10115 is required in every case, independent of the pension type block
            // above, and pens is always attached.
            if (data.ContainsKey("10115") && data["10115"].First().Contains("N"))
            {
                pens.early = RegZec27.simpleLType.N;
                pens.earlySpecified = true;
            }
            else if (data.ContainsKey("10115") && data["10115"].First().Contains("A"))
            {
                pens.early = RegZec27.simpleLType.A;
                pens.earlySpecified = true;
            }
            else
            {
                pens.earlySpecified = false;
                check.Add("Není vyplněn povinný údaj 10115");
            }

            employee.pens = pens;
            // Health insurer 10102 is always required. The other two insurer elements are created
            // only when their name item exists.
            var insh = new RegZec27.inshType();
            //povinne insh type- cnr
            if (data.ContainsKey("10102"))
            {
                insh.cnr = data["10102"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10102");
            }
            employee.insh = insh;
            //nepovine inso type - name
            if (data.ContainsKey("10103"))
            {
                var o2 = new RegZec27.insoType();
                o2.nam = data["10103"].First();
                employee.inso = o2;
            }
            //nepovine insp type - name
            if (data.ContainsKey("10104"))
            {
                var insp = new RegZec27.inspType();
                insp.nam = data["10104"].First();
                employee.insp = insp;
            }
            // uynemplcomp
            //povine pokud ukoncnei zamestnani ne ode dne vstupu uncemplcomptype
            if (data.ContainsKey("10224"))
            {
                var unemplcomp = new RegZec27.unemplcompType();
                // Reason 10376 is read first because almost every rule below excludes reasons
                // containing "2" or "3".
                if (data.ContainsKey("10376"))
                {
                    unemplcomp.rsn = data["10376"].First();
                }

                //povinne  uncemplcomp- applType- typeempl
                if (data.ContainsKey("10224"))
                {
                    // Employment type 10525 is required when all of the following hold: the reason
                    // has neither "2" nor "3", end-by-death is not an explicit N, and the relation
                    // is known and contains none of the letters M to S. A null relation makes `??
                    // true` yield true, so `== false` fails and 10525 is not required.
                    if (((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((unemplcomp.rsn?.Contains("3") ?? false) == false) && ((employee.job.endbydeathSpecified && employee.job.endbydeath != RegZec27.simpleLType.N) || (employee.job.endbydeathSpecified == false)) && ((employee.job.rel?.Contains("M") ?? true) == false) && ((employee.job.rel?.Contains("N") ?? true) == false) && ((employee.job.rel?.Contains("O") ?? true) == false) && ((employee.job.rel?.Contains("P") ?? true) == false) && ((employee.job.rel?.Contains("Q") ?? true) == false) && ((employee.job.rel?.Contains("R") ?? true) == false) && ((employee.job.rel?.Contains("S") ?? true) == false))
                    {
                        if (data.ContainsKey("10525"))
                        {
                            unemplcomp.typeempl = data["10525"].First();
                        }
                        else
                        {
                            check.Add("Není vyplněn podmínečně povinný údaj 10525");
                        }
                    }
                }
                // Pension periods apply when the reason has no "2" and end-by-death is not an
                // explicit N. Unlike the rules around it, a reason containing "3" does not block
                // this one.
                if (((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((employee.job.endbydeathSpecified && employee.job.endbydeath != RegZec27.simpleLType.N) || (employee.job.endbydeathSpecified == false)) &&
                    data.ContainsKey("10224"))
                {
                    //podminovka nastaveni dlzky a pak prvku statni pojisteni
                    if (data.ContainsKey("10386"))//od kdy pohl dobu od neplatiCR povinny nebo ve  dvcase posedninho dne bydliste
                    {
                        // The number of 10386 values sets the number of periods. Each period is
                        // then read by set number, so the 10386 and 10387 values of the same set
                        // stay paired.
                        var pensionperiod = new RegZec27.unemplcompTypePensionperiod[data["10386"].Count()];
                        // The loop reads sets 1 to n. For two 10386 values it queries sets 1 and 2
                        // and fills array slots 0 and 1.
                        for (short addr = 1; addr <= data["10386"].Count(); addr++)
                        {
                            var query = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10386 AND sada = @sada";
                            var pd = new ParametryPrikazu();
                            pd.Add(new VelmeZo("id_formulare", DbType.Int32, idForm));
                            pd.Add(new VelmeZo("sada", DbType.Int16, addr));
                            var freetext = SqlPrikaz.ExecuteScalar(query, pd).ToString().SafeTrim();
                            var query2 = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10387 AND sada = @sada";
                            var pd2 = new ParametryPrikazu();
                            pd2.Add(new VelmeZo("id_formulare", DbType.Int32, idForm));
                            pd2.Add(new VelmeZo("sada", DbType.Int16, addr));
                            var freetext2 = SqlPrikaz.ExecuteScalar(query2, pd2).ToString().SafeTrim();


                            var pensionperiodSet = new RegZec27.unemplcompTypePensionperiod();
                            // A period without a readable start or end is still stored with that
                            // flag false, so the array length always equals the 10386 value count.
                            if (data.ContainsKey("10386") && !string.IsNullOrEmpty(freetext))//od kdy pohl dobu od neplatiCR povinny nebo ve  dvcase posedninho dne bydliste
                            {

                                pensionperiodSet.fro = DateTime.Parse(freetext);
                                pensionperiodSet.froSpecified = true;
                            }
                            else
                            {
                                check.Add("Není vyplněn podmínečně povinný údaj 10386");
                                pensionperiodSet.froSpecified = false;
                            }
                            if (data.ContainsKey("10387") && !string.IsNullOrEmpty(freetext2))
                            {

                                pensionperiodSet.to = DateTime.Parse(freetext2);
                                pensionperiodSet.toSpecified = true;
                            }
                            else
                            {
                                check.Add("Není vyplněn podmínečně povinný údaj 10387");
                                pensionperiodSet.toSpecified = false;
                            }

                            pensionperiod[addr - 1] = pensionperiodSet;

                        }


                        unemplcomp.pensionperiod = pensionperiod;
                    }

                    else
                    {
                        // Without any 10386 item, periods are demanded only when the end date lies
                        // after a fixed cutoff. 10386 is then always reported, and 10387 only when
                        // absent too.
                        if (employee.job.to > new DateTime(2026, 04, 01))
                        {
                            check.Add("Není vyplněn podmínečně povinný údaj 10386");
                            if (!data.ContainsKey("10387"))
                            {
                                check.Add("Není vyplněn podmínečně povinný údaj 10387");
                            }
                        }
                    }
                }
                //jobtype- relsn minovka
                if (data.ContainsKey("10224") && ((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((unemplcomp.rsn?.Contains("3") ?? false) == false) && ((employee.job.rel?.Contains("M") ?? false) == false) && ((employee.job.rel?.Contains("N") ?? false) == false) && ((employee.job.rel?.Contains("O") ?? false) == false) && ((employee.job.rel?.Contains("P") ?? false) == false) && ((employee.job.rel?.Contains("Q") ?? false) == false) && ((employee.job.rel?.Contains("R") ?? false) == false) && ((employee.job.rel?.Contains("S") ?? false) == false))
                {
                    if ((unemplcomp.typeempl?.Contains("1") ?? true) && ((job.endbydeathSpecified && job.endbydeath != RegZec27.simpleLType.N) || (job.endbydeathSpecified == false)))
                    {
                        //povinne jobtype- relsn
                        if (data.ContainsKey("10380"))
                        {
                            unemplcomp.rsnterempl = data["10380"].First();
                        }
                        else
                        {
                            check.Add("Není vyplněn podmínečně povinný údaj 10380");
                        }
                    }
                }

                //jobtype- relsn minovka
                //povine jobtype- belong pokud rsnterempl 4 nebo 5 a nejsou 2 a 3
                if (data.ContainsKey("10224") && ((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((unemplcomp.rsn?.Contains("3") ?? false) == false) && ((employee.job.endbydeathSpecified && employee.job.endbydeath != RegZec27.simpleLType.N) || (employee.job.endbydeathSpecified == false)) && unemplcomp.rsnterempl != null && (unemplcomp.rsnterempl == "4" || unemplcomp.rsnterempl == "5"))
                {
                    //povinne jobtype- belong

                    if (data.ContainsKey("10378") && data["10378"].First().Contains("A"))
                    {
                        unemplcomp.belong = RegZec27.simpleLType.A;
                        unemplcomp.belongSpecified = true;
                    }
                    else if (data.ContainsKey("10378") && data["10378"].First().Contains("N"))
                    {
                        unemplcomp.belong = RegZec27.simpleLType.N;
                        unemplcomp.belongSpecified = true;
                    }
                    else
                    {
                        unemplcomp.belongSpecified = false;
                        check.Add("Není vyplněn podmínečně povinný údaj 10378");
                    }
                }
                else
                {
                    unemplcomp.belongSpecified = false;
                }

                //nečepovine podminena pokud rsnterempl 4 nebo 5 a nejsou 2 a 3
                if (data.ContainsKey("10224") && ((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((unemplcomp.rsn?.Contains("3") ?? false) == false) && ((employee.job.endbydeathSpecified && employee.job.endbydeath != RegZec27.simpleLType.N) || (employee.job.endbydeathSpecified == false)) && unemplcomp.rsnterempl != null && (unemplcomp.rsnterempl == "4" || unemplcomp.rsnterempl == "5"))
                {
                    if (unemplcomp.belongSpecified && unemplcomp.belong == RegZec27.simpleLType.N)
                    {
                        //povinne jobtype- fullpay            - 4&5 + belong A or N
                        if (data.ContainsKey("10379") && data["10379"].First().Contains("A"))
                        {
                            unemplcomp.fullpay = RegZec27.simpleLType.A;
                            unemplcomp.fullpaySpecified = true;
                        }
                        else if (data.ContainsKey("10379") && data["10379"].First().Contains("N"))
                        {
                            unemplcomp.fullpay = RegZec27.simpleLType.N;
                            unemplcomp.fullpaySpecified = true;
                        }
                        else
                        {
                            unemplcomp.fullpaySpecified = false;
                            check.Add("Není vyplněn podmínečně povinný údaj 10379");
                        }
                    }
                    else
                    {
                        unemplcomp.fullpaySpecified = false;
                    }
                }
                else
                {
                    unemplcomp.fullpaySpecified = false;
                }

                //jobtyoe- avgmonear pokud je uveden udaj datum ukonceni zamestnani a pokud 225 se nejedna o uvolnenovani na dobu neurciteu
                if (data.ContainsKey("10224") && ((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((employee.job.endbydeathSpecified && employee.job.endbydeath != RegZec27.simpleLType.N) || (employee.job.endbydeathSpecified == false)))//datum ukonceni zamestnani
                {
                    //povinne jobtype- avgmonear
                    if (data.ContainsKey("10377"))
                    {
                        unemplcomp.avgmonear = data["10377"].First();
                    }
                    else
                    {
                        check.Add("Není vyplněn podmínečně povinný údaj 10377");
                    }
                }

                //jobtype- rtheterrel
                if (data.ContainsKey("10224") && ((unemplcomp.rsn?.Contains("2") ?? false) == false) && ((unemplcomp.rsn?.Contains("3") ?? false) == false) && ((employee.job.endbydeathSpecified && employee.job.endbydeath != RegZec27.simpleLType.N) || (employee.job.endbydeathSpecified == false)) && (unemplcomp.typeempl?.Contains("2") ?? true))
                {

                    //povinne jobtype- rsnterrel
                    if (data.ContainsKey("10381"))
                    {
                        unemplcomp.rsnterrel = data["10381"].First();
                    }
                    else
                    {
                        check.Add("Není vyplněn podmínečně povinný údaj 10381");
                    }
                }
                //povine jobtype- replacement pokud typeempl = 1 a nemam udaj 588
                if (unemplcomp.belongSpecified && unemplcomp.belong == RegZec27.simpleLType.N)
                {
                    if (((unemplcomp.typeempl?.Contains("1") ?? false) && data.ContainsKey("10588") == false))
                    {
                        //povinne jobtype- replacement
                        if (data.ContainsKey("10530"))
                        {
                            unemplcomp.replacement = data["10530"].First();
                        }
                        else
                        {
                            check.Add("Není vyplněn podmínečně povinný údaj 10530");
                        }
                    }
                }

                if (unemplcomp.belongSpecified && unemplcomp.belong == RegZec27.simpleLType.N && data.ContainsKey("10530") == false)
                {
                    //povine jobtype- severencebenefit
                    if (data.ContainsKey("10588"))
                    {
                        unemplcomp.severencebenefit = data["10588"].First();
                    }
                    else
                    {
                        check.Add("Není vyplněn podmínečně povinný údaj 10588");
                    }
                }
                //povinne jobtype- earlyterm pokud je platnost pobytu delsi nez pracovnepravni vztah
                if (data.ContainsKey("10224") && ((employee.nocitizen?.permtype?.Contains("1") ?? false) || (employee.nocitizen?.permtype?.Contains("2") ?? false) || (employee.nocitizen?.permtype?.Contains("4") ?? false)))
                {
                    if (employee.job.toSpecified && employee.nocitizen.permtoSpecified && employee.job.to < employee.nocitizen.permto)
                    {
                        if (data.ContainsKey("10534"))
                        {
                            unemplcomp.earlyterm = data["10534"].First();
                        }
                        else
                        {
                            check.Add("Není vyplněn podmínečně povinný údaj 10534");
                        }
                    }
                }

                // The unemployment element is attached only when some field was filled. An end
                // date with no applicable item therefore yields no unemplcomp element.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcomp))
                {
                    employee.unemplcomp = unemplcomp;
                }
            }

            var fact = new RegZec27.factType();
            var healtrest = new RegZec27.factTypeHealtrest();

            // Health restriction type 10085 decides whether the restriction part exists at all.
            // Its start date and the disability answer are demanded only when that type is
            // non-empty.
            if (data.ContainsKey("10085"))
            {
                healtrest.type = data["10085"].First();
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
            {
                fact.healtrest = healtrest;
            }
            //pokud zamestnanec vykonává tak zadajte hodnotu A.
            if (fact.healtrest != null && string.IsNullOrEmpty(fact.healtrest.type) == false)
            {
                // Disability 10090 is conditionally required: it is asked for only once a
                // restriction type was read.
                if (data.ContainsKey("10090") && data["10090"].First().Contains("N"))//zdravotni postizeni
                {
                    fact.ztp = RegZec27.simpleLType.N;
                    fact.ztpSpecified = true;
                }
                else if (data.ContainsKey("10090") && data["10090"].First().Contains("A"))
                {
                    fact.ztp = RegZec27.simpleLType.A;
                    fact.ztpSpecified = true;
                }
                else
                {
                    fact.ztpSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10090");
                }
            }
            if (data.ContainsKey("10091"))
            {
                // Highest education 10091 is required in every case.
                fact.highedu = data["10091"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10091");
            }
            if (fact.healtrest != null && string.IsNullOrEmpty(fact.healtrest.type) == false)
            {
                //povinne javtype- fro
                if (data.ContainsKey("10086"))
                {
                    // The restriction start date is written onto the healtrest object already
                    // attached to fact, so it is serialized with it.
                    fact.healtrest.fro = DateTime.Parse(data["10086"].First());
                    fact.healtrest.froSpecified = true;
                }
                else
                {
                    fact.healtrest.froSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10086");
                }
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
            {
                employee.fact = fact;
            }

            var nocitizen = new RegZec27.nocitizenType();
            //povine nocitizen- freeacc
            if (!employee.client.stat?.cnt?.Contains("CZ") == true)
            {
                if (data.ContainsKey("10414") && data["10414"].First().Contains("A"))
                {
                    nocitizen.freeacc = RegZec27.simpleLType.A;
                    nocitizen.freeaccSpecified = true;
                }
                else if (data.ContainsKey("10414") && data["10414"].First().Contains("N"))
                {
                    nocitizen.freeacc = RegZec27.simpleLType.N;
                    nocitizen.freeaccSpecified = true;
                }
                else
                {
                    nocitizen.freeaccSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10414");
                }
            }

            //povine nocitizen- permtype
            if (!employee.client.stat?.cnt?.Contains("CZ") == true)
            {
                // Permit type 10106, permit 10105 and permit identifier 10108 are required only
                // when free access is explicitly N.
                if (nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N)
                {
                    if (data.ContainsKey("10106"))
                    {
                        nocitizen.permtype = data["10106"].First();
                    }
                    else
                    {
                        check.Add("Není vyplněn podmínečně povinný údaj 10106");
                    }
                }
            }

            //povine nocitizen- perm
            if (!employee.client.stat?.cnt?.Contains("CZ") == true)
            {
                if (nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N)
                {
                    if (data.ContainsKey("10105"))
                    {
                        nocitizen.perm = data["10105"].First();
                    }
                    else
                    {
                        check.Add("Není vyplněn podmínečně povinný údaj 10105");
                    }
                }
            }
            //povinne nocitizen- issue podle typu permtype
            if (nocitizen.permtype?.Contains("1") ?? false)
            {
                //povine nocitizen- issue
                if (data.ContainsKey("10107"))
                {
                    nocitizen.issue = data["10107"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10107");
                }
            }
            if (!employee.client.stat?.cnt?.Contains("CZ") == true)
            {
                //povinne nocitizen- permid
                if (nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec27.simpleLType.N)
                {
                    if (data.ContainsKey("10108"))
                    {
                        nocitizen.permid = data["10108"].First();
                    }
                    else
                    {
                        check.Add("Není vyplněn podmínečně povinný údaj 10108");
                    }
                }
            }
            //povine nocitizen- permfro
            if (string.IsNullOrEmpty(nocitizen.permtype) == false)
            {
                if (data.ContainsKey("10109"))
                {
                    nocitizen.permfro = DateTime.Parse(data["10109"].First());
                    nocitizen.permfroSpecified = true;
                }
                else
                {
                    nocitizen.permfroSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10109");
                }
            }
            //povine nocitizen- permto
            if (string.IsNullOrEmpty(nocitizen.permtype) == false)
            {
                if (data.ContainsKey("10110"))
                {
                    nocitizen.permto = DateTime.Parse(data["10110"].First());
                    nocitizen.permtoSpecified = true;
                }
                else
                {
                    nocitizen.permtoSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10110");
                }
            }
            //povinne nocitizen- stayvalidfro
            var pdEu = new ParametryPrikazu();
            // The EU flag is looked up by the two-letter citizenship code, and a null code is
            // passed as DBNull. No row or a null result gives an empty string, which the rules
            // below treat like any value other than "a".
            pdEu.Add(new VelmeZo("kod_znakovy2", DbType.String, (object)clientStat.cnt ?? DBNull.Value));
            var clenEu = AlriDor.Data.SqlPrikaz.ExecuteScalar("SELECT clen_eu FROM cis_st_prisl WHERE kod_znakovy2 = @kod_znakovy2", pdEu)?.ToString() ?? "";
            // 10568 falls into one of three cases. For a non-CZ country without "a", it is
            // required. For a CZ or unknown country with the item filled, a message says it should
            // be empty and the flag is dropped. For a non-CZ country with "a", it is copied when
            // present without being demanded.
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && clenEu != "a")
            {
                if (data.ContainsKey("10568"))
                {
                    nocitizen.stayvalidfro = DateTime.Parse(data["10568"].First());
                    nocitizen.stayvalidfroSpecified = true;
                }
                else
                {
                    nocitizen.stayvalidfroSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10568");
                }
            }
            else
            {
                if ((employee.client.stat?.cnt?.Contains("CZ") ?? true) && data.ContainsKey("10568"))
                {
                    check.Add("Podmínečně povinný údaj 10568 je vyplněn i když by neměl");
                    nocitizen.stayvalidfroSpecified = false;
                }
                if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && clenEu == "a" && data.ContainsKey("10568"))
                {
                    nocitizen.stayvalidfro = DateTime.Parse(data["10568"].First());
                    nocitizen.stayvalidfroSpecified = true;
                }
            }
            // Item 10569 passes through the same three cases as 10568.
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && clenEu != "a")
            {
                if (data.ContainsKey("10569"))
                {
                    nocitizen.stayvalidfro = DateTime.Parse(data["10569"].First());
                    nocitizen.stayvalidfroSpecified = true;
                }
                else
                {
                    nocitizen.stayvalidfroSpecified = false;
                    check.Add("Není vyplněn podmínečně povinný údaj 10569");
                }
            }
            else
            {
                if ((employee.client.stat?.cnt?.Contains("CZ") ?? true) && data.ContainsKey("10569"))
                {
                    check.Add("Podmínečně povinný údaj 10569 je vyplněn i když by neměl");
                    nocitizen.stayvalidfroSpecified = false;
                }
                if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true) && clenEu == "a" && data.ContainsKey("10569"))
                {
                    nocitizen.stayvalidfro = DateTime.Parse(data["10569"].First());
                    nocitizen.stayvalidfroSpecified = true;
                }
            }
            // nocitizen is attached only when some field was filled, so a CZ citizen normally gets
            // no nocitizen element.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(nocitizen))
            {
                employee.nocitizen = nocitizen;
            }
            var forinreg = new RegZec27.forinregType();

            // Jurisdiction 10427 is always required. Here A is tested before N, so a value
            // containing both letters reads as A.
            if (data.ContainsKey("10427") && data["10427"].First().Contains("A"))
            {
                forinreg.juris = RegZec27.simpleLType.A;
                forinreg.jurisSpecified = true;
            }
            else if (data.ContainsKey("10427") && data["10427"].First().Contains("N"))
            {
                forinreg.juris = RegZec27.simpleLType.N;
                forinreg.jurisSpecified = true;
            }
            else
            {
                forinreg.jurisSpecified = false;
                check.Add("Není vyplněn povinný údaj 10427");
            }
            // The foreign state 10428 is demanded when juris equals N.
            if (forinreg.juris == RegZec27.simpleLType.N)
            {
                if (data.ContainsKey("10428"))
                {
                    forinreg.state = data["10428"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10428");
                }
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(forinreg))
            {
                employee.forinreg = forinreg;
            }
            //priloha
            var attachsTypeAttachL = new List<RegZec27.attachsTypeAttach>();
            // Each attachment row with a blob id is loaded into memory as bytes. Rows whose
            // id_blobu is null, or not an int, are skipped because the `as int?` cast yields null.
            using (IDataReader dataReader = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}", null))
            {
                while (dataReader.Read())
                {
                    var nazev = dataReader["nazev"] as string;
                    var popis = dataReader["popis"] as string;
                    var idBlobu = dataReader["id_blobu"] as int?;
                    if (idBlobu != null)
                    {
                        var attach = new RegZec27.attachsTypeAttach();
                        attach.data = AlriDor.Data.SqlPrikaz.LoadByteFromInfoBlob((int)idBlobu);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        attachsTypeAttachL.Add(attach);
                    }
                }
            }

            // The array is assigned even when empty, so employee.attachs is never null after this
            // method.
            var attachsTypeAttachs = attachsTypeAttachL.ToArray();
            employee.attachs = attachsTypeAttachs;
            // These items write into job and pens through employee, which hold the objects built
            // above, so their placement after the attachments does not change the result.
            if (data.ContainsKey("10502"))
            {
                employee.job.relDetail = data["10502"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10502");
            }

            // Reduced age 10504 is required in every case and uses the N-first matching.
            if (data.ContainsKey("10504") && data["10504"].First().Contains("N"))
            {
                employee.pens.reducedAge = RegZec27.simpleLType.N;
                employee.pens.reducedAgeSpecified = true;
            }
            else if (data.ContainsKey("10504") && data["10504"].First().Contains("A"))
            {
                employee.pens.reducedAge = RegZec27.simpleLType.A;
                employee.pens.reducedAgeSpecified = true;
            }
            else
            {
                employee.pens.reducedAgeSpecified = false;
                check.Add("Není vyplněn povinný údaj 10504");
            }
            //povinne pokud neni statni prislusnost CR
            if (!(employee.client.stat?.cnt?.Contains("CZ") ?? true))
            {
                // Previous place 10526 is required for a known non-CZ citizenship country.
                if (data.ContainsKey("10526"))
                {
                    employee.job.preplace = data["10526"].First();
                }
                else
                {
                    check.Add("Není vyplněn podmínečně povinný údaj 10526");
                }
            }
            // Contract place 10527, city 10528 and municipality code 10529 are each required in
            // every case.
            if (data.ContainsKey("10527"))
            {
                employee.job.contractplace = data["10527"].First();
            }
            else
            {
                check.Add("Není vyplněn povinný údaj 10527");
            }
            if (data.ContainsKey("10528")) {
                employee.job.cit = data["10528"].First();
            } else {
                check.Add("Není vyplněn povinný údaj 10528");
            }
            if (data.ContainsKey("10529")) {
                employee.job.municode = data["10529"].First();
            } else {
                check.Add("Není vyplněn povinný údaj 10529");
            }
            //err

            var fn = new RegZec2025();
            // RegZec2025.PopisChybRegzec receives the form id and the collected messages. Only a
            // non-empty returned text changes err.
            var output = fn.PopisChybRegzec(idForm, check);
            if (string.IsNullOrEmpty(output) == false)
            {
                // The first text goes in as is, and later ones are preceded by CRLF. Starting
                // empty, a call with last false gives "t1\r\n", and a following call with last
                // true gives "t1\r\n\r\nt2".
                if (string.IsNullOrEmpty(err))
                {
                    err += output;
                }
                else
                {
                    err += $"\r\n{output}";
                }
                if (!last)
                {
                    err += "\r\n";
                }
            }
            // The record is returned whether or not messages were produced, so callers must
            // inspect err to know if it is complete.
            return employee;
        }
    }
}
