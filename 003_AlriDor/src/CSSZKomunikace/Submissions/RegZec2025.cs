/*
 * Builds one employee registration record for an XML submission from the item values stored for a
 * single form, and adds any missing-data messages to a string the caller passes in. The method
 * reads every non-null item row of the form once into a dictionary keyed by item number. It then
 * works through the record section by section: client, employer, job, foreign elements, pension,
 * insurance, unemployment support, social factors, foreigner data, posting, attachments and work
 * place, copying the first value of each item into the matching property. A missing required or
 * conditionally required item adds a message to a local list and the build continues. Several
 * conditions read properties set earlier in the same call, so the order of the sections matters,
 * and optional sections that end up empty are set to null before the record is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Web.UI;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;  
using AlriDor.Extensions;
using AlriDor.Data;
using AlriDor.CSSZKomunikace.Helpers;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// poradi becomes the record's sequence number, idForm selects every row read from
        /// jmhz_udaje and jmhz_prilohy, and last only decides whether a line break follows this
        /// record's messages in err. Missing data never stops the method. A date item whose text
        /// DateTime.Parse cannot read throws instead, and because err is only written at the very
        /// end, err is then left as it was.
        /// </summary>
        public RegZec25.employeeType regzecA1OST(Int32 poradi, Int32 idForm, Boolean last, ref String err)
        {
            // Chybový logger pro ukládání chyb
            List<string> loger = new List<string>();

            // An item number can have several rows, so rows are grouped by trimmed item number and
            // each value is trimmed as well. Keys are therefore exact strings such as "10004" with
            // no padding. Every later First() takes the value of the first row in whatever order
            // the query returned them, and the list keeps all rows for items that are read per set
            // further down.
            Dictionary<string, List<string>> dsCells = AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm + " AND hodnota IS NOT NULL")
                .ToList(
                    new
                    {
                        cis_polozky = ""
                    ,
                        hodnota = ""
                    })
                .GroupBy(x => x.cis_polozky.Trim())
                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // Filtrování dictionary - odstranění záznamů s prázdnými hodnotami
            var keysToRemove = dsCells
                .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
                .Select(kvp => kvp.Key)
                .ToList();

            // Any item with even one blank or whitespace value is dropped whole, which lets the
            // rest of the method treat "key present" as "item filled". Example: an item with
            // values "X" and "" loses both, and every check below sees it as missing and logs it
            // if it is required.
            foreach (var key in keysToRemove)
            {
                dsCells.Remove(key);
            }

            // Each nested element is created before its properties are set, so property
            // assignments never meet a null parent. Optional elements are set back to null later
            // when they end up with nothing filled.
            RegZec25.employeeType xmlPart = new RegZec25.employeeType();

            // The caller's position number for this record, stored as text.
            xmlPart.sqnr = poradi.ToString();
            // act is always the constant "1" in this method.
            xmlPart.act = "1";

            // The local time at which the record is built, not a value taken from the form.
            xmlPart.dat = DateTime.Now;
            // The same pattern repeats through the method. A present key copies its first value
            // into the property. A missing required key adds a message naming the item number to
            // loger, and the build carries on.
            if (dsCells.ContainsKey("10004")) xmlPart.dep = dsCells["10004"].First(); // Org.jedn.. 
            else loger.Add("Není vyplněn povinný údaj 10004");

            xmlPart.client = new RegZec25.clientType();
            // Items 10057 and 10058 both write the same bno property.
            if (dsCells.ContainsKey("10057")) xmlPart.client.bno = dsCells["10057"].First(); // RČ
            // This assignment comes after the one for 10057, so when both items exist the value of
            // 10058 is the one kept.
            if (dsCells.ContainsKey("10058")) xmlPart.client.bno = dsCells["10058"].First(); // Bývalé RČ
            // The missing-number message is logged only when item 10067 contains "CZ" and neither
            // 10057 nor 10058 is present. For any other value of 10067, or when 10067 itself is
            // missing, nothing is logged here. The missing 10067 is reported separately below.
            if (dsCells.ContainsKey("10067") && dsCells["10067"].First().Contains("CZ") && !dsCells.ContainsKey("10058") && !dsCells.ContainsKey("10057")) loger.Add("Není vyplněn jeden z povinných údajů 10057,10058"); // Stát - RODNÉ ČÍSLO je povinné pouze pro zemi stát = CZ
            // Optional: no message is logged when absent.
            if (dsCells.ContainsKey("10051")) xmlPart.client.ikmpsv = dsCells["10051"].First(); // IK MPSV 
            if (dsCells.ContainsKey("10060")) xmlPart.client.vcp = dsCells["10060"].First(); // Evidenční čislo pojištěnce 

            // The name element is always created, even if every name item is missing.
            xmlPart.client.name = new RegZec25.nameType();
            if (dsCells.ContainsKey("10053")) xmlPart.client.name.sur = dsCells["10053"].First(); // Příjmení
            else loger.Add("Není vyplněn povinný údaj 10053");

            // Optional, like the title below; only surname and first name log a message when
            // absent.
            if (dsCells.ContainsKey("10064")) xmlPart.client.name.ona = dsCells["10064"].First(); // Posstaveni pred prijmenim
            if (dsCells.ContainsKey("10054")) xmlPart.client.name.fir = dsCells["10054"].First(); // Jméno
            else loger.Add("Není vyplněn povinný údaj 10054");

            if (dsCells.ContainsKey("10055")) xmlPart.client.name.tit = dsCells["10055"].First(); // Titul

            // The birth element is always created. Its date is a value type and needs the flag
            // handling below.
            xmlPart.client.birth = new RegZec25.birthType();
            // XmlSerializer writes a value-type member such as dat only when its companion
            // ...Specified flag is true. The flag is set together with the value here and set to
            // false when the item is absent, so no default date goes out. The same pairing is used
            // for every date and A/N flag below.
            if (dsCells.ContainsKey("10056"))
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read,
                // rather than logging a message.
                xmlPart.client.birth.dat = DateTime.Parse(dsCells["10056"].First()); // Datum nazozeni
                xmlPart.client.birth.datSpecified = true;
            }
            else
            {
                xmlPart.client.birth.datSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10056");
            }
            // Each birth item is required on its own, so any subset of them can be reported
            // missing.
            if (dsCells.ContainsKey("10063")) xmlPart.client.birth.nam = dsCells["10063"].First(); // Misto narozeni
            else loger.Add("Není vyplněn povinný údaj 10063");

            if (dsCells.ContainsKey("10066")) xmlPart.client.birth.cit = dsCells["10066"].First(); // Obec narozeni
            else loger.Add("Není vyplněn povinný údaj 10066");

            if (dsCells.ContainsKey("10065")) xmlPart.client.birth.stat = dsCells["10065"].First(); // Stat narozeni
            else loger.Add("Není vyplněn povinný údaj 10065");

            // Gender and citizenship. client.stat.cnt set here drives many later branches: proof
            // of identity, education, foreigner data and place of previous work.
            xmlPart.client.stat = new RegZec25.statType();
            if (dsCells.ContainsKey("10059")) xmlPart.client.stat.mal = dsCells["10059"].First(); // Pohlavi
            else loger.Add("Není vyplněn povinný údaj 10059");

            // Containment tests like Contains("CZ") later match the code anywhere in this text,
            // not only the whole value.
            if (dsCells.ContainsKey("10067")) xmlPart.client.stat.cnt = dsCells["10067"].First(); // Obcanstvi
            else loger.Add("Není vyplněn povinný údaj 10067");

            // The address element is always created; only street, orientation number and
            // coordinates are optional.
            xmlPart.client.adr = new RegZec25.intlAdrType();
            if (dsCells.ContainsKey("10077")) xmlPart.client.adr.str = dsCells["10077"].First(); // Ulice 
            if (dsCells.ContainsKey("10078")) xmlPart.client.adr.num = dsCells["10078"].First(); // Cislo popisne
            else loger.Add("Není vyplněn povinný údaj 10078");

            if (dsCells.ContainsKey("10079")) xmlPart.client.adr.onum = dsCells["10079"].First(); // Cislo orientacni
            if (dsCells.ContainsKey("10082")) xmlPart.client.adr.pnu = dsCells["10082"].First(); // PSC/ZIP
            else loger.Add("Není vyplněn povinný údaj 10082");

            if (dsCells.ContainsKey("10080")) xmlPart.client.adr.cit = dsCells["10080"].First(); // Obec
            else loger.Add("Není vyplněn povinný údaj 10080");

            if (dsCells.ContainsKey("10083")) xmlPart.client.adr.cnt = dsCells["10083"].First(); // Stát
            else loger.Add("Není vyplněn povinný údaj 10083");

            // Coordinates are optional and never logged.
            if (dsCells.ContainsKey("10076")) xmlPart.client.adr.ruianpoint = dsCells["10076"].First(); // Zeměpisné souřadnice
            // With a null country, cnt?.Contains(...) yields null, ?? true turns that into true
            // and the ! makes the term false. A missing country therefore never builds fdr.
            // Example: a country of "US" contains none of the five codes, so every term is true
            // and fdr is built. A country of "SK" makes one term false and fdr is skipped.
            if (!(xmlPart.client.adr.cnt?.Contains("CZ") ?? true) && !(xmlPart.client.adr.cnt?.Contains("SK") ?? true)
            && !(xmlPart.client.adr.cnt?.Contains("DE") ?? true) && !(xmlPart.client.adr.cnt?.Contains("PL") ?? true) && !(xmlPart.client.adr.cnt?.Contains("AT") ?? true))
            {
                // Inside this branch, the house number, postcode and town of fdr are logged as
                // conditionally required when missing.
                xmlPart.client.fdr = new RegZec25.czAdrType();
                if (dsCells.ContainsKey("10513")) xmlPart.client.fdr.str = dsCells["10513"].First(); // Ulice fd
                if (dsCells.ContainsKey("10514")) xmlPart.client.fdr.num = dsCells["10514"].First(); // Cislo popisne fd
                else loger.Add("Není vyplněn podmínečně povinný údaj 10514");

                if (dsCells.ContainsKey("10515")) xmlPart.client.fdr.onum = dsCells["10515"].First(); // Cislo orientacni fd
                if (dsCells.ContainsKey("10517")) xmlPart.client.fdr.pnu = dsCells["10517"].First(); // PSC/ZIP fd
                else loger.Add("Není vyplněn podmínečně povinný údaj 10517");

                if (dsCells.ContainsKey("10516")) xmlPart.client.fdr.cit = dsCells["10516"].First(); // Obec fd
                else loger.Add("Není vyplněn podmínečně povinný údaj 10516");

                if (dsCells.ContainsKey("10512")) xmlPart.client.fdr.ruianpoint = dsCells["10512"].First(); // Zeměpisné souřadnice fd
            }
            // The delivery address is built only when at least one of 10507, 10510, 10509 or 10511
            // is present. Street (10506), orientation number (10508) or coordinates (10505) alone
            // do not trigger it. Once triggered, the other three of those four items are demanded.
            if (dsCells.ContainsKey("10507") || dsCells.ContainsKey("10510") || dsCells.ContainsKey("10509") || dsCells.ContainsKey("10511"))
            {
                // cdr uses the same international address type as adr, so it also carries a
                // country.
                xmlPart.client.cdr = new RegZec25.intlAdrType();
                if (dsCells.ContainsKey("10506")) xmlPart.client.cdr.str = dsCells["10506"].First(); // Ulice cDoručovací adresa
                if (dsCells.ContainsKey("10507")) xmlPart.client.cdr.num = dsCells["10507"].First(); // Cislo popisné cDoručovací adresa
                else loger.Add("Není vyplněn podmínečně povinný údaj 10507");

                if (dsCells.ContainsKey("10508")) xmlPart.client.cdr.onum = dsCells["10508"].First(); // Cislo orientační cDoručovací adresa
                if (dsCells.ContainsKey("10510")) xmlPart.client.cdr.pnu = dsCells["10510"].First(); // PSČ/ZIP cDoručovací adresa
                else loger.Add("Není vyplněn podmínečně povinný údaj 10510");

                if (dsCells.ContainsKey("10509")) xmlPart.client.cdr.cit = dsCells["10509"].First(); // Město / Obec cDoručovací adresa
                else loger.Add("Není vyplněn podmínečně povinný údaj 10509");

                if (dsCells.ContainsKey("10511")) xmlPart.client.cdr.cnt = dsCells["10511"].First(); // Stát cDoručovací adresa
                else loger.Add("Není vyplněn podmínečně povinný údaj 10511");

                if (dsCells.ContainsKey("10505")) xmlPart.client.cdr.ruianpoint = dsCells["10505"].First(); // Zeměpisné souřadnice cDoručovací adresa
            }
            // The tax-residence element is always created. Its stat value decides the two blocks
            // that follow.
            xmlPart.client.taxidrezid = new RegZec25.taxidrezidType();
            if (dsCells.ContainsKey("10068")) xmlPart.client.taxidrezid.stat = dsCells["10068"].First(); // Daňový rezident
            else loger.Add("Není vyplněn povinný údaj 10068");

            // A null stat, when 10068 is missing, skips this block; that absence was already
            // logged just above. Any value not containing "CZ" makes the tax ID type and number
            // conditionally required.
            if (xmlPart.client.taxidrezid.stat != null && !xmlPart.client.taxidrezid.stat.Contains("CZ"))
            {
                if (dsCells.ContainsKey("10061")) xmlPart.client.taxidrezid.type = dsCells["10061"].First(); // TAX ID NUMBER - Typ
                else loger.Add("Není vyplněn podmínečně povinný údaj 10061");

                if (dsCells.ContainsKey("10062")) xmlPart.client.taxidrezid.num = dsCells["10062"].First(); // TAX ID NUMBER - Cislo
                else loger.Add("Není vyplněn podmínečně povinný údaj 10062");

            }
            // Same condition as the block above: a foreign tax residence also requires the
            // residence address rdr, built only in this case.
            if (xmlPart.client.taxidrezid.stat != null && !xmlPart.client.taxidrezid.stat.Contains("CZ"))
            {
                // rdr stays null for a residence containing "CZ" or a missing one, so it is not
                // emitted.
                xmlPart.client.rdr = new RegZec25.rdrType();
                if (dsCells.ContainsKey("10519")) xmlPart.client.rdr.str = dsCells["10519"].First(); // RDR - Ulice 
                if (dsCells.ContainsKey("10520")) xmlPart.client.rdr.num = dsCells["10520"].First(); // RDR - Cislo popisne
                else loger.Add("Není vyplněn podmínečně povinný údaj 10520");

                if (dsCells.ContainsKey("10521")) xmlPart.client.rdr.onum = dsCells["10521"].First(); // RDR - Cislo orientacni
                if (dsCells.ContainsKey("10522")) xmlPart.client.rdr.pnu = dsCells["10522"].First(); // RDR - PSC/ZIP
                else loger.Add("Není vyplněn podmínečně povinný údaj 10522");

                if (dsCells.ContainsKey("10523")) xmlPart.client.rdr.cit = dsCells["10523"].First(); // RDR - Obec
                else loger.Add("Není vyplněn podmínečně povinný údaj 10523");

                if (dsCells.ContainsKey("10524")) xmlPart.client.rdr.cnt = dsCells["10524"].First(); // RDR - Stát
                else loger.Add("Není vyplněn podmínečně povinný údaj 10524");

            }
            // proofid is built only when a citizenship is given and it does not contain "CZ". All
            // four of its items are then logged when missing. A missing citizenship builds nothing
            // here.
            if (xmlPart.client.stat.cnt != null && !xmlPart.client.stat.cnt.Contains("CZ"))
            {
                xmlPart.client.proofid = new RegZec25.proofidType();
                if (dsCells.ContainsKey("10069")) xmlPart.client.proofid.type = dsCells["10069"].First(); // Druh dokladu
                else loger.Add("Není vyplněn podmínečně povinný údaj 10069");

                if (dsCells.ContainsKey("10070")) xmlPart.client.proofid.num = dsCells["10070"].First(); // Číslo dokladu
                else loger.Add("Není vyplněn podmínečně povinný údaj 10070");

                if (dsCells.ContainsKey("10071")) xmlPart.client.proofid.foreigninst = dsCells["10071"].First(); // Cizí instituce
                else loger.Add("Není vyplněn podmínečně povinný údaj 10071");

                if (dsCells.ContainsKey("10072")) xmlPart.client.proofid.stat = dsCells["10072"].First(); // Stát
                else loger.Add("Není vyplněn podmínečně povinný údaj 10072");

            }


            // Zaměstnavatel


            xmlPart.comp = new RegZec25.compType();
            // Employer data: both items are required, and comp is always present in the output.
            if (dsCells.ContainsKey("10221")) xmlPart.comp.vs = dsCells["10221"].First(); // Variabilní symbol 
            else loger.Add("Není vyplněn povinný údaj 10221");

            if (dsCells.ContainsKey("10120")) xmlPart.comp.nam = dsCells["10120"].First(); // Název
            else loger.Add("Není vyplněn povinný údaj 10120");

            // Zaměstnání
            xmlPart.job = new RegZec25.jobType();
            // Start of employment. It is required and uses the date-plus-flag pairing described
            // for the birth date.
            if (dsCells.ContainsKey("10223")) 
            {
                xmlPart.job.fro = DateTime.Parse(dsCells["10223"].First()); // Pracovni pomer - Datum vzniku
                xmlPart.job.froSpecified = true;
            }
            else
            {
                xmlPart.job.froSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10223");
            }
            // The end date is optional and logs nothing. The presence of item 10224 is the switch
            // for the death flag and for the whole unemployment-support section below.
            if (dsCells.ContainsKey("10224"))
            {
                xmlPart.job.to = DateTime.Parse(dsCells["10224"].First()); // Pracovni pomer - Datum ukončení
                xmlPart.job.toSpecified = true;
            }
            else
            {
                xmlPart.job.toSpecified = false;
            }
            // job.rel is read by later conditions: the foreign currency requirement and the
            // filters on the type of ended employment.
            if (dsCells.ContainsKey("10239")) xmlPart.job.rel = dsCells["10239"].First(); // Typ zaměstnani
            else loger.Add("Není vyplněn povinný údaj 10239");

            // "N" is tested before "A", so a value containing both letters becomes N. A value with
            // neither letter counts as missing and is logged. The same order is used for every A/N
            // item in the method.
            if (dsCells.ContainsKey("10243") && dsCells["10243"].First().Contains("N"))
            {
                xmlPart.job.sme = RegZec25.simpleLType.N; // Hlavní pracovní poměr
                xmlPart.job.smeSpecified = true;
            }
            else if (dsCells.ContainsKey("10243") && dsCells["10243"].First().Contains("A"))
            {
                xmlPart.job.sme = RegZec25.simpleLType.A; // Hlavní pracovní poměr
                xmlPart.job.smeSpecified = true;
            }
            else
            {
                xmlPart.job.smeSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10243");
            }
            if (dsCells.ContainsKey("10224"))
            {
                xmlPart.job.to = DateTime.Parse(dsCells["10224"].First()); // Pracovni pomer - Datum ukončení
                xmlPart.job.toSpecified = true;
            }
            else
            {
                xmlPart.job.toSpecified = false;
            }
            // The death flag is checked only when an end date exists. Without 10224 it is left
            // unset and not logged.
            if (dsCells.ContainsKey("10224"))
            {
                // A or N sets the flag. Any other value, or a missing 10225, logs the item as
                // conditionally required.
                if (dsCells.ContainsKey("10225") && dsCells["10225"].First().Contains("N"))
                {
                    xmlPart.job.endbydeath = RegZec25.simpleLType.N; // Pracovní poměr končí úmrtím
                    xmlPart.job.endbydeathSpecified = true;
                }
                else if (dsCells.ContainsKey("10225") && dsCells["10225"].First().Contains("A"))
                {
                    xmlPart.job.endbydeath = RegZec25.simpleLType.A; // Pracovní poměr končí úmrtím
                    xmlPart.job.endbydeathSpecified = true;
                }
                else
                {
                    loger.Add("Není vyplněn podmínečně povinný údaj 10225"); xmlPart.job.endbydeathSpecified = false;
                }
            }
            else xmlPart.job.endbydeathSpecified = false;
            // The contract date is required and follows the date-plus-flag pattern.
            if (dsCells.ContainsKey("10227"))
            {
                xmlPart.job.contractfro = DateTime.Parse(dsCells["10227"].First()); // Datum uzavření pracovní smlouvy
                xmlPart.job.contractfroSpecified = true;
            }
            else
            {
                loger.Add("Není vyplněn povinný údaj 10227"); xmlPart.job.contractfroSpecified = false;
            }

            // Relationship to the employer and work mode are required plain text copies.
            if (dsCells.ContainsKey("10249")) xmlPart.job.relat = dsCells["10249"].First(); // Vztah zamestance k zamesnavateli
            else loger.Add("Není vyplněn povinný údaj 10249");

            if (dsCells.ContainsKey("10255")) xmlPart.job.workmode = dsCells["10255"].First(); // Rezim prace
            else loger.Add("Není vyplněn povinný údaj 10255");

            // A/N item with the same N-before-A order; anything else logs 10407 as required.
            if (dsCells.ContainsKey("10407") && dsCells["10407"].First().Contains("N"))
            {
                xmlPart.job.cont = RegZec25.simpleLType.N; // Pracovní poměr na dobu určitou se zapíše do evidence
                xmlPart.job.contSpecified = true;
            }
            else if (dsCells.ContainsKey("10407") && dsCells["10407"].First().Contains("A"))
            {
                xmlPart.job.cont = RegZec25.simpleLType.A; // Pracovní poměr na dobu určitou se zapíše do evidence
                xmlPart.job.contSpecified = true;
            }
            else
            {
                xmlPart.job.contSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10407");
            }
            // The workplace 10258 becomes conditionally required only when item 211 contains "A"
            // and item 10085 is present. In every other case it is copied if present and never
            // logged.
            if ((dsCells.ContainsKey("211") && dsCells["211"].First().Contains("A")) && dsCells.ContainsKey("10085"))
            {
                if (dsCells.ContainsKey("10258")) xmlPart.job.place = dsCells["10258"].First(); // Pracoviste - jen pro nemocenske pojisteni
                else loger.Add("Není vyplněn podmínečně povinný údaj 10258");
            }
            else
            {
                if (dsCells.ContainsKey("10258")) xmlPart.job.place = dsCells["10258"].First(); // Pracoviste
            }

            // The profession element is always created. Classification is required and education
            // is conditional.
            xmlPart.job.prof = new RegZec25.jobTypeProf();
            if (dsCells.ContainsKey("10234")) xmlPart.job.prof.clas = dsCells["10234"].First(); // Povolání
            else loger.Add("Není vyplněn povinný údaj 10234");

            // The null-coalescing form makes a missing citizenship skip this block. Only a
            // citizenship without "CZ" demands item 10248.
            if (!(xmlPart.client.stat.cnt?.Contains("CZ") ?? true))
            {
                if (dsCells.ContainsKey("10248")) xmlPart.job.prof.edu = dsCells["10248"].First(); // Skutečně přiznané vzdělání
                else loger.Add("Není vyplněn podmínečně povinný údaj 10248");
            }

            // The position element is always created; its name and lead flag are both required.
            xmlPart.job.position = new RegZec25.jobTypePosition();
            if (dsCells.ContainsKey("10235")) xmlPart.job.position.name = dsCells["10235"].First(); // Pracovní pozice
            else loger.Add("Není vyplněn povinný údaj 10235");

            // A/N item written with the lead flag; a value with neither letter logs 10238.
            if (dsCells.ContainsKey("10238") && dsCells["10238"].First().Contains("N"))
            {
                xmlPart.job.position.lead = RegZec25.simpleLType.N; // Vedoucí pracovník
                xmlPart.job.position.leadSpecified = true;
            }
            else if (dsCells.ContainsKey("10238") && dsCells["10238"].First().Contains("A"))
            {
                xmlPart.job.position.lead = RegZec25.simpleLType.A; // Vedoucí pracovník
                xmlPart.job.position.leadSpecified = true;
            }
            else
            {
                xmlPart.job.position.leadSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10238");
            }

            // Zahraniční prvky
            xmlPart.forin = new RegZec25.forinType();
            // The currency of the foreign element is required only when job.rel contains "N". A
            // null rel gives false through ?? false and skips it.
            if (xmlPart.job.rel?.Contains("N") ?? false)
            {
                if (dsCells.ContainsKey("10092")) xmlPart.forin.cur = dsCells["10092"].First();
                else loger.Add("Není vyplněn podmínečně povinný údaj 10092");

            }
            // Name and street of the foreign element are optional.
            if (dsCells.ContainsKey("10093")) xmlPart.forin.nam = dsCells["10093"].First();
            if (dsCells.ContainsKey("10094")) xmlPart.forin.str = dsCells["10094"].First(); // Ulice (zahranicni prvek)
            // Any one of the five address items 10095 to 10099 starts the address group. House
            // number, postcode, town and country are then each demanded, while orientation number
            // stays optional.
            if (dsCells.ContainsKey("10095") || dsCells.ContainsKey("10096") || dsCells.ContainsKey("10097")
                || dsCells.ContainsKey("10098") || dsCells.ContainsKey("10099"))
            {
                if (dsCells.ContainsKey("10095")) xmlPart.forin.num = dsCells["10095"].First(); // Cislo popisne (zahranicni prvek)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10095");

                if (dsCells.ContainsKey("10096")) xmlPart.forin.onum = dsCells["10096"].First(); // Cislo orientacni (zahranicni prvek)
                if (dsCells.ContainsKey("10098")) xmlPart.forin.pnu = dsCells["10098"].First(); // PSC (zahranicni prvek)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10098");

                if (dsCells.ContainsKey("10097")) xmlPart.forin.cit = dsCells["10097"].First(); // Mesto (zahranicni prvek)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10097");

                if (dsCells.ContainsKey("10099")) xmlPart.forin.cnt = dsCells["10099"].First(); // Zeme (zahranicni prvek)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10099");

            }

            // Optional identifiers of the foreign element; they do not trigger any requirement.
            if (dsCells.ContainsKey("10100")) xmlPart.forin.id = dsCells["10100"].First(); // ID zamestnavatele (zahranicni prvek)
            if (dsCells.ContainsKey("10101")) xmlPart.forin.sec = dsCells["10101"].First(); // ID zamestnavatele (zahraniční prvek)
            // forin is set to null when XmlReflection.AreAllXmlPropertiesEmpty returns true for
            // it. By default XmlSerializer leaves a null reference member out of the output, so an
            // unused foreign-element section is not sent as an empty element.
            if (XmlReflection.AreAllXmlPropertiesEmpty(xmlPart.forin))
            {
                xmlPart.forin = null;
            }

            // pens is always kept. Unlike forin, there is no emptiness check here because later
            // code also writes reducedAge into it.
            xmlPart.pens = new RegZec25.pensType();
            // Pension type and date are filled only when both 10113 and 10114 exist. If only one
            // of them exists, neither property is set and nothing is logged.
            if (dsCells.ContainsKey("10113") && dsCells.ContainsKey("10114"))
            {
                if (dsCells.ContainsKey("10113")) xmlPart.pens.typ = dsCells["10113"].First();
                else loger.Add("Není vyplněn podmínečně povinný údaj 10113");

                if (dsCells.ContainsKey("10114"))
                {
                    xmlPart.pens.tak = DateTime.Parse(dsCells["10114"].First());
                    xmlPart.pens.takSpecified = true;
                }
                else
                {
                    xmlPart.pens.takSpecified = false;
                    loger.Add("Není vyplněn podmínečně povinný údaj 10114");
                }
            }
            // Early-pension flag: required, with the usual N-before-A reading.
            if (dsCells.ContainsKey("10115") && dsCells["10115"].First().Contains("N"))
            {
                xmlPart.pens.early = RegZec25.simpleLType.N;
                xmlPart.pens.earlySpecified = true;
            }
            else if (dsCells.ContainsKey("10115") && dsCells["10115"].First().Contains("A"))
            {
                xmlPart.pens.early = RegZec25.simpleLType.A;
                xmlPart.pens.earlySpecified = true;
            }
            else
            {
                xmlPart.pens.earlySpecified = false;
                loger.Add("Není vyplněn povinný údaj 10115");
            }

            // Health insurer code: required, and insh is always present in the output.
            xmlPart.insh = new RegZec25.inshType();
            if (dsCells.ContainsKey("10102"))
            {
                xmlPart.insh.cnr = dsCells["10102"].First(); // Zdravotni pojistovna
            }
            else
            {
                loger.Add("Není vyplněn povinný údaj 10102");
            }

            // inso and insp are created only when their item exists, so they stay null and are
            // left out otherwise.
            if (dsCells.ContainsKey("10103"))
            {
                RegZec25.insoType cis = new RegZec25.insoType();
                cis.nam = dsCells["10103"].First(); // Cizi instituce socialniho pojisteni
                xmlPart.inso = cis;
            }
            if (dsCells.ContainsKey("10104"))
            {
                RegZec25.inspType cis = new RegZec25.inspType();
                cis.nam = dsCells["10104"].First(); // Cizi instituce socialniho pojisteni
                xmlPart.insp = cis;
            }

            // Podpora v nezaměstnanosti u zaměstnavatele
            if (dsCells.ContainsKey("10224"))
            {
                // This whole section runs only when the end date 10224 exists. unempl is a local
                // object that is attached to the record at the end of the section only if
                // something was filled. The reason code rsn is read first because every later
                // condition in this section tests it.
                RegZec25.unemplcompType unempl = new RegZec25.unemplcompType();
                if (dsCells.ContainsKey("10376")) unempl.rsn = dsCells["10376"].First(); // Duvod ukonceni zamestnani
                if (dsCells.ContainsKey("10224"))
                {
                    // 10525 is demanded only when rsn contains neither "2" nor "3", the death flag
                    // is not A, and job.rel contains none of M, N, O, P, Q, R or S. A null rel
                    // makes each ?? true term false, so a missing job type also skips this
                    // requirement.
                    if (dsCells.ContainsKey("10224")
                    && (!(unempl.rsn ?? String.Empty).Contains("2"))
                    && (!(unempl.rsn ?? String.Empty).Contains("3")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                    && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                    && !(xmlPart.job.rel?.Contains("M") ?? true)
                    && !(xmlPart.job.rel?.Contains("N") ?? true) // Pracovní poměr na dobu určitou se zapíše do evidence
                    && !(xmlPart.job.rel?.Contains("O") ?? true)
                    && !(xmlPart.job.rel?.Contains("P") ?? true)
                    && !(xmlPart.job.rel?.Contains("Q") ?? true)
                    && !(xmlPart.job.rel?.Contains("R") ?? true)
                    && !(xmlPart.job.rel?.Contains("S") ?? true)
                    )
                    {
                        if (dsCells.ContainsKey("10525")) unempl.typeempl = dsCells["10525"].First(); // Typ ukoncovaneho zamestnani
                        else loger.Add("Není vyplněn podmínečně povinný údaj 10525");

                    }
                }

                // Pension periods are considered when rsn does not contain "2" and the death flag
                // is not A. Unlike the block above, a "3" in rsn does not exclude them.
                if (dsCells.ContainsKey("10224")
                    && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                    && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                    )
                {
                    if (dsCells.ContainsKey("10224"))
                    {
                        if (dsCells.ContainsKey("10386"))
                        {
                            // The array length equals the number of rows item 10386 has across all
                            // sets. Example: two rows give a length of 2. The loop then queries
                            // sets 1 and 2 and stores them at indexes 0 and 1.
                            unempl.pensionperiod = new RegZec25.unemplcompTypePensionperiod[dsCells["10386"].Count()];
                            for (short s = 1; s <= dsCells["10386"].Count(); s++)
                            {
                                var fromParams = new ParametryPrikazu();
                                fromParams.Add(new VelmeZo("id_formulare", DbType.Int32, idForm));
                                fromParams.Add(new VelmeZo("sada", DbType.Int16, s));
                                // The start and end of each period are read per set number (sada)
                                // with parameterized queries. The dictionary above holds values
                                // without their set number, so it cannot pair starts with ends.
                                var fromString = AlriDor.Data.SqlPrikaz.ExecuteScalar("SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10386 AND sada = @sada"
                                    , fromParams
                                    ).ToString().SafeTrim();
                                var toParams = new ParametryPrikazu();
                                toParams.Add(new VelmeZo("id_formulare", DbType.Int32, idForm));
                                toParams.Add(new VelmeZo("sada", DbType.Int16, s));
                                // Item 10387 is read by the same set number, so a period's end
                                // always comes from the same set as its start.
                                var toString = AlriDor.Data.SqlPrikaz.ExecuteScalar("SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10387 AND sada = @sada"
                                    , toParams
                                    ).ToString().SafeTrim();

                                unempl.pensionperiod[s - 1] = new RegZec25.unemplcompTypePensionperiod();
                                // A set whose start value is empty logs 10386 and leaves that
                                // period's start unspecified. The array slot still exists.
                                if (dsCells.ContainsKey("10386") && !string.IsNullOrEmpty(fromString))
                                {
                                    unempl.pensionperiod[s - 1].fro = DateTime.Parse(fromString); // Datum od
                                    unempl.pensionperiod[s - 1].froSpecified = true;
                                }
                                else
                                {
                                    loger.Add("Není vyplněn podmínečně povinný údaj 10386");
                                    unempl.pensionperiod[s - 1].froSpecified = false;
                                }

                                // Both the presence of item 10387 in the dictionary and a
                                // non-empty value for this set are needed to fill the end date.
                                if (dsCells.ContainsKey("10387") && !string.IsNullOrEmpty(toString))
                                {
                                    unempl.pensionperiod[s - 1].to = DateTime.Parse(toString); // Datum do
                                    unempl.pensionperiod[s - 1].toSpecified = true;
                                }
                                else
                                {
                                    loger.Add("Není vyplněn podmínečně povinný údaj 10387");
                                    unempl.pensionperiod[s - 1].toSpecified = false;
                                }
                            }
                        }
                        else
                        {
                            // Without any 10386 rows, the periods are demanded only when the
                            // employment end date is later than a fixed cutoff. 10387 is then
                            // logged only if it is also absent.
                            if (xmlPart.job.to > new DateTime(2026, 4, 1))
                            {
                                loger.Add("Není vyplněn podmínečně povinný údaj 10386");
                                if (!dsCells.ContainsKey("10387"))
                                    loger.Add("Není vyplněn podmínečně povinný údaj 10387");
                            }
                        }
                    }
                }

                if (dsCells.ContainsKey("10224")
                    && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                    && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                    )
                {
                    // rsnterempl needs rsn without "2" or "3", the death flag not A, and no letter
                    // M to S in job.rel. Here a null rel becomes an empty string, so a missing job
                    // type does not block the requirement.
                    if (dsCells.ContainsKey("10224")
                        && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                        && (!(unempl.rsn ?? String.Empty).Contains("3"))
                        && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                        && !(xmlPart.job.rel ?? String.Empty).Contains("M")
                        && !(xmlPart.job.rel ?? String.Empty).Contains("N") // Pracovní poměr na dobu určitou se zapíše do evidence
                        && !(xmlPart.job.rel ?? String.Empty).Contains("O")
                        && !(xmlPart.job.rel ?? String.Empty).Contains("P")
                        && !(xmlPart.job.rel ?? String.Empty).Contains("Q")
                        && !(xmlPart.job.rel ?? String.Empty).Contains("R")
                        && !(xmlPart.job.rel ?? String.Empty).Contains("S")
                        )
                    {
                        // A null typeempl counts as a match through ?? true. If 10525 was never
                        // read or was missing, 10380 is still demanded.
                        if (unempl.typeempl?.Contains("1") ?? true)
                        {
                            if ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                            {
                                if (dsCells.ContainsKey("10380")) unempl.rsnterempl = dsCells["10380"].First(); // Pracovní poměr byl vyplacen
                                else loger.Add("Není vyplněn podmínečně povinný údaj 10380");
                            }
                        }
                    }
                }

                if (dsCells.ContainsKey("10224")
                    && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                    && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                    )
                {
                    if (dsCells.ContainsKey("10224")
                        && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                        && (!(unempl.rsn ?? String.Empty).Contains("3"))
                        && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                        )
                    {
                        // belong is considered only when rsnterempl is exactly "4" or "5".
                        // Example: 10380 = "4" and 10378 = "A" give belong A with its flag set.
                        // 10380 = "3" leaves belong unsent and logs nothing.
                        if ((unempl.rsnterempl == "4" || unempl.rsnterempl == "5"))
                        {
                            if (dsCells.ContainsKey("10378") && dsCells["10378"].First().Contains("A"))
                            {
                                unempl.belong = RegZec25.simpleLType.A; // Uhrada nahrady mzdy vyplacena jen zamestnancum, kteřý maji nárok na tuto náhradu (5-znacny kruh) p. 47 zákona č. 234/2014 Sb.
                                unempl.belongSpecified = true;
                            }
                            else if (dsCells.ContainsKey("10378") && dsCells["10378"].First().Contains("N"))
                            {
                                unempl.belong = RegZec25.simpleLType.N; // Uhrada nahrady mzdy vyplacena jen zamestnancum, kteřý maji nárok na tuto náhradu (5-znacny kruh) p. 47 zákona č. 234/2014 Sb.
                                unempl.belongSpecified = true;
                            }
                            else
                            {
                                // belong potřebujeme neposílat
                                unempl.belongSpecified = false; // Uhrada nahrady mzdy vyplacena jen zamestnancum, kteřý maji nárok na tuto náhradu (5-znacny kruh) p. 47 zákona č. 234/2014 Sb.
                                // The flag stays false, so belong is left out, and 10378 is
                                // reported as conditionally required.
                                loger.Add("Není vyplněn podmínečně povinný údaj 10378");
                            }
                        }
                        else unempl.belongSpecified = false;
                    }
                    else unempl.belongSpecified = false;
                }
                else unempl.belongSpecified = false;

                // fullpay depends on the belong value decided just above, so this block must stay
                // after it.
                if ((unempl.belongSpecified && unempl.belong == RegZec25.simpleLType.A))
                {
                    if (dsCells.ContainsKey("10379") && dsCells["10379"].First().Contains("A"))
                    {
                        unempl.fullpay = RegZec25.simpleLType.A; // Nahrada mzdy poskytovana v plne vyse 50:45 ZoZ
                        unempl.fullpaySpecified = true;
                    }
                    else if (dsCells.ContainsKey("10379") && dsCells["10379"].First().Contains("N"))
                    {
                        unempl.fullpay = RegZec25.simpleLType.N; // Nahrada mzdy poskytovana v plne vyse 50:45 ZoZ
                        unempl.fullpaySpecified = true;
                    }
                    else
                    {
                        // A 10379 value with neither A nor N is logged and fullpay is not sent.
                        unempl.fullpaySpecified = false;
                        loger.Add("Není vyplněn podmínečně povinný údaj 10379");
                    }
                }
                else
                {
                    // Without belong = A, fullpay is never sent and never logged.
                    unempl.fullpaySpecified = false;
                    // neposilame
                }

                if (dsCells.ContainsKey("10224"))
                {
                    // The average earnings item uses the same filter as the pension periods: rsn
                    // without "2" and a death flag other than A.
                    if (dsCells.ContainsKey("10224")
                        && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 vyfiltrováno dole a 3 vyfiltrováno vrchně.. u nich neposilame nic
                        && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                        )
                    {
                        if (dsCells.ContainsKey("10377")) unempl.avgmonear = dsCells["10377"].First(); // Prumerny vyrub za poslednich 180 kalendarnich dni
                        else loger.Add("Není vyplněn podmínečně povinný údaj 10377");
                    }
                }

                if (dsCells.ContainsKey("10224"))
                {
                    // rsnterrel needs the stricter filter that also excludes a "3" in rsn. A null
                    // typeempl counts as a match, as for rsnterempl.
                    if (dsCells.ContainsKey("10224")
                    && (!(unempl.rsn ?? String.Empty).Contains("2")) // 2 a 3 vyfiltrovány dole, u nich neposilame nic
                    && (!(unempl.rsn ?? String.Empty).Contains("3"))
                    && ((xmlPart.job.endbydeathSpecified && xmlPart.job.endbydeath != RegZec25.simpleLType.A) || !xmlPart.job.endbydeathSpecified)
                    )
                    {
                        if (unempl.typeempl?.Contains("2") ?? true)
                        {
                            if (dsCells.ContainsKey("10381")) unempl.rsnterrel = dsCells["10381"].First(); // Duvod ukonceni vztahu ... p.1 odstupne 67:69ZOZ bod d),e),f)
                            else loger.Add("Není vyplněn podmínečně povinný údaj 10381");
                        }
                    }
                }

                if (unempl.belongSpecified && unempl.belong == RegZec25.simpleLType.A)
                {
                    // Items 10530 and 10531 exclude each other when belong is A and typeempl
                    // contains "1". Each is demanded only while the other is absent. Example: both
                    // missing logs both; 10531 present fills goldenhandshake and skips the demand
                    // for 10530.
                    if ((unempl.typeempl ?? String.Empty).Contains("1") && !dsCells.ContainsKey("10531"))
                    {
                        if (dsCells.ContainsKey("10530")) unempl.replacement = dsCells["10530"].First(); // Nahradni mesicni plat
                        else loger.Add("Není vyplněn podmínečně povinný údaj 10530");
                    }
                }

                if (unempl.belongSpecified && unempl.belong == RegZec25.simpleLType.A)
                {
                    // Mirror of the block above: goldenhandshake is demanded only when 10530 is
                    // absent.
                    if ((unempl.typeempl ?? String.Empty).Contains("1") && !dsCells.ContainsKey("10530"))
                    {
                        if (dsCells.ContainsKey("10531")) unempl.goldenhandshake = dsCells["10531"].First(); // celkova vyse ocenení
                        else loger.Add("Není vyplněn podmínečně povinný údaj 10531");
                    }
                }

                if (unempl.belongSpecified && unempl.belong == RegZec25.simpleLType.A)
                {
                    // Same pairing for typeempl containing "2": 10532 is demanded only when 10533
                    // is absent.
                    if ((unempl.typeempl ?? String.Empty).Contains("2") && !dsCells.ContainsKey("10533"))
                    {
                        if (dsCells.ContainsKey("10532")) unempl.severancepay = dsCells["10532"].First(); // całkowita kwota ekwiwalentu 
                        else loger.Add("Není vyplněn podmínečně povinný údaj 10532");
                    }
                }

                if (unempl.belongSpecified && unempl.belong == RegZec25.simpleLType.A)
                {
                    // And 10533 is demanded only when 10532 is absent.
                    if ((unempl.typeempl ?? String.Empty).Contains("2") && !dsCells.ContainsKey("10532"))
                    {
                        if (dsCells.ContainsKey("10533")) unempl.disposal = dsCells["10533"].First(); // uvolnitelná částka
                        else loger.Add("Není vyplněn podmínečně povinný údaj 10533");
                    }
                }

                if (dsCells.ContainsKey("10224"))
                {
                    if ((xmlPart.nocitizen?.permtype ?? String.Empty).Contains("1") || (xmlPart.nocitizen?.permtype ?? String.Empty).Contains("2") || (xmlPart.nocitizen?.permtype ?? String.Empty).Contains("4"))
                    {
                        if (xmlPart.job.toSpecified && xmlPart.nocitizen.permtoSpecified && xmlPart.job.to < xmlPart.nocitizen.permto)
                        {
                            if (dsCells.ContainsKey("10534")) unempl.earlyterm = dsCells["10534"].First(); // Zamestnanec se po dobu trvání pracovního poměru
                            else loger.Add("Není vyplněn podmínečně povinný údaj 10534");
                        }
                    }
                }

                // unempl is attached only when something in it was filled. Otherwise unemplcomp
                // stays null and is left out.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(unempl))
                {
                    xmlPart.unemplcomp = unempl;
                }
            }

            // Faktory ovlivňující sociální zabezpečení
            xmlPart.fact = new RegZec25.factType();
            // The health-restriction part is built separately and attached only when the emptiness
            // check finds its type filled. The later checks on healtrest rely on it being null
            // when unused.
            RegZec25.factTypeHealtrest healtrest = new RegZec25.factTypeHealtrest();
            if (dsCells.ContainsKey("10085")) healtrest.type = dsCells["10085"].First(); // Duvod propozice
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest)) xmlPart.fact.healtrest = healtrest;
            // The ztp flag is demanded only when a health-restriction type was attached.
            if (xmlPart.fact.healtrest != null && !string.IsNullOrEmpty(xmlPart.fact.healtrest.type))
            {
                if (dsCells.ContainsKey("10090") && dsCells["10090"].First().Contains("N"))
                {
                    xmlPart.fact.ztp = RegZec25.simpleLType.N; // Bezdetný těžce zdravotně postižený
                    xmlPart.fact.ztpSpecified = true;
                }
                else if (dsCells.ContainsKey("10090") && dsCells["10090"].First().Contains("A"))
                {
                    xmlPart.fact.ztp = RegZec25.simpleLType.A; // Bezdetný těžce zdravotně postižený
                    xmlPart.fact.ztpSpecified = true;
                }
                else
                {
                    xmlPart.fact.ztpSpecified = false;
                    loger.Add("Není vyplněn podmínečně povinný údaj 10090");
                }
            }
            // Item 10091 is required in every case, independent of the health restriction.
            if (dsCells.ContainsKey("10091")) xmlPart.fact.highedu = dsCells["10091"].First(); // Zada do zvoleneho pole (SAL,NON)
            else loger.Add("Není vyplněn povinný údaj 10091");

            // The start date of the restriction is written onto the already attached healtrest
            // object, so this block must run after the attachment above.
            if (xmlPart.fact.healtrest != null && !string.IsNullOrEmpty(xmlPart.fact.healtrest.type))
            {
                if (dsCells.ContainsKey("10086"))
                {
                    xmlPart.fact.healtrest.fro = DateTime.Parse(dsCells["10086"].First());
                    xmlPart.fact.healtrest.froSpecified = true;
                }
                else
                {
                    xmlPart.fact.healtrest.froSpecified = false;
                    loger.Add("Není vyplněn podmínečně povinný údaj 10086");
                }
            }
            // fact is dropped entirely when neither ztp, highedu nor healtrest left anything
            // filled.
            if (XmlReflection.AreAllXmlPropertiesEmpty(xmlPart.fact)) xmlPart.fact = null;

            // Cizinec
            xmlPart.nocitizen = new RegZec25.nocitizenType();
            // Foreigner data applies only to a given citizenship without "CZ". freeacc is read
            // first because the items after it branch on its value.
            if (xmlPart.client.stat.cnt != null && !xmlPart.client.stat.cnt.Contains("CZ"))
            {
                if (dsCells.ContainsKey("10414") && dsCells["10414"].First().Contains("A"))
                {
                    xmlPart.nocitizen.freeacc = RegZec25.simpleLType.A; // Cizinec se zavazuje k vyplnění... (Povinne)
                    xmlPart.nocitizen.freeaccSpecified = true;
                }
                else if (dsCells.ContainsKey("10414") && dsCells["10414"].First().Contains("N"))
                {
                    xmlPart.nocitizen.freeacc = RegZec25.simpleLType.N; // Cizinec se zavazuje k vyplnění... (Povinne)
                    xmlPart.nocitizen.freeaccSpecified = true;
                }
                else
                {
                    xmlPart.nocitizen.freeaccSpecified = false;
                    loger.Add("Není vyplněn podmínečně povinný údaj 10414");
                }
            }
            // Residence permit type: demanded when freeacc is N.
            if (xmlPart.client.stat.cnt != null && !xmlPart.client.stat.cnt.Contains("CZ")
                 && xmlPart.nocitizen.freeaccSpecified && xmlPart.nocitizen.freeacc == RegZec25.simpleLType.N)
            {
                if (dsCells.ContainsKey("10106")) xmlPart.nocitizen.permtype = dsCells["10106"].First(); // Typ povoleni k pobytu (Povinne)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10106");
            }
            // Permanent residence: demanded when freeacc is A. Because freeacc is either A or N
            // once set, at most one of perm and permtype is demanded.
            if (xmlPart.client.stat.cnt != null && !xmlPart.client.stat.cnt.Contains("CZ")
                && (xmlPart.nocitizen.freeaccSpecified && xmlPart.nocitizen.freeacc == RegZec25.simpleLType.A))
            {
                if (dsCells.ContainsKey("10105")) xmlPart.nocitizen.perm = dsCells["10105"].First(); // povoleni k trvalému pobytu (Povinne)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10105");
            }
            // Issuing body: demanded only when permtype contains "1". Because permtype is filled
            // only in the N branch above, this also runs only for foreigners.
            if ((xmlPart.nocitizen.permtype ?? String.Empty).Contains("1"))
            {
                if (dsCells.ContainsKey("10107")) xmlPart.nocitizen.issue = dsCells["10107"].First(); // Organ, ktery vydal povoleni (Povinne)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10107");
            }
            // Permit identifier: demanded under the same condition as permtype.
            if (xmlPart.client.stat.cnt != null && !xmlPart.client.stat.cnt.Contains("CZ")
                && xmlPart.nocitizen.freeaccSpecified && xmlPart.nocitizen.freeacc == RegZec25.simpleLType.N)
            {
                if (dsCells.ContainsKey("10108")) xmlPart.nocitizen.permid = dsCells["10108"].First(); // SID (Povinne)
                else loger.Add("Není vyplněn podmínečně povinný údaj 10108");
            }
            // Permit start and end dates are demanded whenever a permit type was filled.
            if (!String.IsNullOrEmpty(xmlPart.nocitizen.permtype))
            {
                if (dsCells.ContainsKey("10109"))
                {
                    xmlPart.nocitizen.permfro = DateTime.Parse(dsCells["10109"].First());
                    xmlPart.nocitizen.permfroSpecified = true;
                }
                else
                {
                    xmlPart.nocitizen.permfroSpecified = false;
                    loger.Add("Není vyplněn podmínečně povinný údaj 10109");
                }
            }
            if (!String.IsNullOrEmpty(xmlPart.nocitizen.permtype))
            {
                if (dsCells.ContainsKey("10110"))
                {
                    xmlPart.nocitizen.permto = DateTime.Parse(dsCells["10110"].First());
                    xmlPart.nocitizen.permtoSpecified = true;
                }
                else
                {
                    xmlPart.nocitizen.permtoSpecified = false;
                    loger.Add("Není vyplněn podmínečně povinný údaj 10110");
                }
            }
            // nocitizen is dropped for citizens and for any case that filled nothing.
            if (XmlReflection.AreAllXmlPropertiesEmpty(xmlPart.nocitizen)) xmlPart.nocitizen = null;


            // Detachovany pracovni pomer
            xmlPart.forinreg = new RegZec25.forinregType();
            // The posting flag is required and read with the usual N-before-A order.
            if (dsCells.ContainsKey("10427") && dsCells["10427"].First().Contains("A"))
            {
                xmlPart.forinreg.juris = RegZec25.simpleLType.A; // Je zamestnanec posilan prislusnym zadavatelem
                xmlPart.forinreg.jurisSpecified = true;
            }
            else if (dsCells.ContainsKey("10427") && dsCells["10427"].First().Contains("N"))
            {
                xmlPart.forinreg.juris = RegZec25.simpleLType.N; // Je zamestnanec posilan prislusnym zadavatelem
                xmlPart.forinreg.jurisSpecified = true;
            }
            else
            {
                xmlPart.forinreg.jurisSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10427");
            }
            if (xmlPart.forinreg.juris == RegZec25.simpleLType.A)
            {

                // The posting state is demanded when juris is A.
                if (dsCells.ContainsKey("10428")) xmlPart.forinreg.state = dsCells["10428"].First(); // Stat zamestnance
                else loger.Add("Není vyplněn podmínečně povinný údaj 10428");

            }
            // forinreg is dropped when neither the flag nor the state was set.
            if (XmlReflection.AreAllXmlPropertiesEmpty(xmlPart.forinreg)) xmlPart.forinreg = null;

            // Přílohy
            var attachList = new List<RegZec25.attachsTypeAttach>();

            // Each attachment row of the form is read in order and becomes one attach entry. The
            // blob bytes are loaded while the reader is still open.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm)))
            {
                while (reader.Read())
                {
                    var filename = reader["nazev"] as string;
                    var filetype = reader["popis"] as string;
                    // as Int32? yields null both for a database null and for a value that is not a
                    // boxed Int32. Such rows are skipped without a message.
                    var idBlobu = reader["id_blobu"] as Int32?;

                    if (idBlobu.HasValue)
                    {
                        var blobId = idBlobu.Value;

                        // Name and description are trimmed; data holds the full content loaded for
                        // that blob id.
                        attachList.Add(new RegZec25.attachsTypeAttach
                        {
                            data = AlriDor.Data.SqlPrikaz.LoadByteFromInfoBlob(blobId),
                            name = filename.SafeTrim(),
                            desc = filetype.SafeTrim(),
                        });
                    }
                }
            }

            var attachsArray = attachList.ToArray();
            // attachs is always an array, empty when the form has no usable attachment rows, and
            // never null.
            xmlPart.attachs = attachsArray;

            // REL DETAIL
            if (dsCells.ContainsKey("10502")) xmlPart.job.relDetail = dsCells["10502"].First(); // Podrobné vysvětlení typu zaměstnání
            else loger.Add("Není vyplněn povinný údaj 10502");

            // relDetail above is required. reducedAge is stored on pens, which is why pens was
            // never set to null.
            if (dsCells.ContainsKey("10504") && dsCells["10504"].First().Contains("N"))
            {
                xmlPart.pens.reducedAge = RegZec25.simpleLType.N; // Žadatel spěl ke dni ukončení účinnosti smlouvy k důchodu před dosažením mladší zákonné hranice důchodového věku
                xmlPart.pens.reducedAgeSpecified = true;
            }
            else if (dsCells.ContainsKey("10504") && dsCells["10504"].First().Contains("A"))
            {
                xmlPart.pens.reducedAge = RegZec25.simpleLType.A; // Žadatel spěl ke dni ukončení účinnosti smlouvy k důchodu před dosažením mladší zákonné hranice důchodového věku
                xmlPart.pens.reducedAgeSpecified = true;
            }
            else
            {
                xmlPart.pens.reducedAgeSpecified = false;
                loger.Add("Není vyplněn povinný údaj 10504");
            }

            // WORK E
            if (!(xmlPart.client.stat.cnt?.Contains("CZ") ?? true))
            {
                // Place of previous work: demanded only for a given citizenship without "CZ"; a
                // missing citizenship skips it.
                if (dsCells.ContainsKey("10526")) xmlPart.job.preplace = dsCells["10526"].First(); // Misto vykonu prace v posledni spcifikovane lokalite
                else loger.Add("Není vyplněn podmínečně povinný údaj 10526");
            }

            // Contract place, town of work and municipal district are required for every record.
            if (dsCells.ContainsKey("10527")) xmlPart.job.contractplace = dsCells["10527"].First(); // Misto uzavreni pracovni smlouvy
            else loger.Add("Není vyplněn povinný údaj 10527");

            if (dsCells.ContainsKey("10528")) xmlPart.job.cit = dsCells["10528"].First(); // Mesto vykonu prace
            else loger.Add("Není vyplněn povinný údaj 10528");

            if (dsCells.ContainsKey("10529")) xmlPart.job.municode = dsCells["10529"].First(); // Kód mestského obvodu
            else loger.Add("Není vyplněn povinný údaj 10529");

            // Chyby XML.
            var errmsg = PopisChybRegzec(idForm, loger);
            // The messages collected in loger are turned into text by PopisChybRegzec. Example:
            // err empty, errmsg "E", last false gives err "E\r\n". When err already holds text,
            // the new text follows a "\r\n" separator.
            if (!string.IsNullOrEmpty(errmsg))
            {
                if (string.IsNullOrEmpty(err)) err += errmsg;
                else err += "\r\n" + errmsg;
                if (!last) err += "\r\n";
            }

            // The record is returned even when messages were logged. The caller learns about
            // missing data only through err.
            return xmlPart;
        }
    }
}
