/*
 * Builds one RegZec27.employeeType record with act "4" for a single form. It reads the form's item
 * values from jmhz_udaje and its attachments from jmhz_prilohy. All items are loaded once into a
 * dictionary keyed by item code. The record is then filled section by section: client, company,
 * job, foreign institution, pension, insurance, unemployment, facts, non-citizen data and
 * attachments. Optional sections are attached only when they carry content. Missing, conditionally
 * required or forbidden items are gathered as messages instead of stopping the build. Those
 * messages are formatted by RegZec2025.PopisChybRegzec and appended to the caller's err string,
 * which is shared across calls and closed off according to last.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        /// <summary>
        /// Returns the record even when messages were produced, so the caller must inspect err to
        /// know whether the record is complete. poradi becomes the sequence number, idForm selects
        /// every row read here, and last controls whether a line break is left after this call's
        /// messages. Any date item whose text DateTime.Parse cannot read throws a FormatException,
        /// which ends the call before err is updated.
        /// </summary>
        public RegZec27.employeeType regzecA4OST(int poradi, int idForm, bool last, ref string err)
        {
            // Collects human-readable messages for missing, conditionally required or forbidden
            // items; it is only turned into text at the very end.
            List<string> chyby = new List<string>();
            // One query loads every item of the form and groups it by item code, so a code that
            // occurs in several sets maps to several trimmed values. Most fields below use only
            // the first value. The pension periods read their sets separately with their own
            // queries.
            var data = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm).ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // Drops a whole code if any of its values is null or blank. For example, values
            // ["2020-01-01", " "] remove that code entirely. After this step, ContainsKey means
            // "present and every value filled in". The keys are copied with ToList first so the
            // dictionary is not changed while it is being enumerated.
            foreach (var kvp in data.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                data.Remove(kvp);
            }


            // The timestamp is taken from the local clock at build time, not from any form item.
            RegZec27.employeeType result = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "4",
                dat = DateTime.Now
            };
            // The first mandatory checks: a missing code is only reported, and the field stays
            // unset.
            if (data.ContainsKey("10004")) { result.dep = data["10004"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10004"); }
            if (data.ContainsKey("10009")) { result.fro = DateTime.Parse(data["10009"].First()); result.froSpecified = true; } else { result.froSpecified = false; chyby.Add("Není vyplněn povinný údaj 10009"); }


            RegZec27.clientType cln = new RegZec27.clientType();
            if (data.ContainsKey("10057")) { cln.bno = data["10057"].First(); }
            // Both codes feed the same field, so when both are filled the value of 10058 wins
            // because it is assigned last.
            if (data.ContainsKey("10058")) { cln.bno = data["10058"].First(); }
            if (data.ContainsKey("10051")) { cln.ikmpsv = data["10051"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10051"); }
            if (data.ContainsKey("10060")) { cln.vcp = data["10060"].First(); }

            // The name block is created only when at least one of its three items exists, so an
            // empty name element is never attached.
            if (data.ContainsKey("10053") || data.ContainsKey("10054") || data.ContainsKey("10055"))
            {
                RegZec27.nameType nm = new RegZec27.nameType();
                if (data.ContainsKey("10053")) { nm.sur = data["10053"].First(); }
                if (data.ContainsKey("10054")) { nm.fir = data["10054"].First(); }
                if (data.ContainsKey("10055")) { nm.tit = data["10055"].First(); }
                cln.name = nm;
            }
            // The birth block follows the same pattern; its date comes from 10056 when that item
            // is present.
            if (data.ContainsKey("10056") || data.ContainsKey("10063") || data.ContainsKey("10066") || data.ContainsKey("10065"))
            {
                RegZec27.birthType brt = new RegZec27.birthType();
                if (data.ContainsKey("10056")) { brt.dat = DateTime.Parse(data["10056"].First()); } else { brt.datSpecified = false; }
                if (data.ContainsKey("10063")) { brt.nam = data["10063"].First(); }
                if (data.ContainsKey("10066")) { brt.cit = data["10066"].First(); }
                if (data.ContainsKey("10065")) { brt.stat = data["10065"].First(); }
                cln.birth = brt;
            }
            if (data.ContainsKey("10059") || data.ContainsKey("10067"))
            {
                RegZec27.statType st = new RegZec27.statType();
                if (data.ContainsKey("10059")) { st.mal = data["10059"].First(); }
                if (data.ContainsKey("10067")) { st.cnt = data["10067"].First(); }
                cln.stat = st;
            }
            // The address's house number, postcode, city and country are required only once any of
            // the listed items triggers the block. 10076 is read but is not in the trigger list,
            // so it alone never creates the address.
            if (data.ContainsKey("10077") || data.ContainsKey("10078") || data.ContainsKey("10079") || data.ContainsKey("10082") || data.ContainsKey("10080") || data.ContainsKey("10083"))
            {
                RegZec27.intlAdrType adr = new RegZec27.intlAdrType();
                if (data.ContainsKey("10077")) { adr.str = data["10077"].First(); }
                if (data.ContainsKey("10078")) { adr.num = data["10078"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10078"); }
                if (data.ContainsKey("10079")) { adr.onum = data["10079"].First(); }
                if (data.ContainsKey("10082")) { adr.pnu = data["10082"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10082"); }
                if (data.ContainsKey("10080")) { adr.cit = data["10080"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10080"); }
                if (data.ContainsKey("10083")) { adr.cnt = data["10083"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10083"); }
                if (data.ContainsKey("10076")) { adr.ruianpoint = data["10076"].First(); }
                cln.adr = adr;
            }
            // This address type has no country field. Unlike the block above, 10512 does count as
            // a trigger here.
            if (data.ContainsKey("10512") || data.ContainsKey("10513") || data.ContainsKey("10514") || data.ContainsKey("10515") || data.ContainsKey("10516") || data.ContainsKey("10517"))
            {
                RegZec27.czAdrType adr = new RegZec27.czAdrType();
                if (data.ContainsKey("10513")) { adr.str = data["10513"].First(); }
                if (data.ContainsKey("10514")) { adr.num = data["10514"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10514"); }
                if (data.ContainsKey("10515")) { adr.onum = data["10515"].First(); }
                if (data.ContainsKey("10517")) { adr.pnu = data["10517"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10517"); }
                if (data.ContainsKey("10516")) { adr.cit = data["10516"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10516"); }
                if (data.ContainsKey("10512")) { adr.ruianpoint = data["10512"].First(); }
                cln.fdr = adr;
            }
            // A third address built the same way, stored in cdr; 10505 both triggers it and fills
            // ruianpoint.
            if (data.ContainsKey("10506") || data.ContainsKey("10507") || data.ContainsKey("10508") || data.ContainsKey("10510") || data.ContainsKey("10509") || data.ContainsKey("10511") || data.ContainsKey("10505"))
            {
                RegZec27.intlAdrType adr = new RegZec27.intlAdrType();
                if (data.ContainsKey("10506")) { adr.str = data["10506"].First(); }
                if (data.ContainsKey("10507")) { adr.num = data["10507"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10507"); }
                if (data.ContainsKey("10508")) { adr.onum = data["10508"].First(); }
                if (data.ContainsKey("10510")) { adr.pnu = data["10510"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10510"); }
                if (data.ContainsKey("10509")) { adr.cit = data["10509"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10509"); }
                if (data.ContainsKey("10511")) { adr.cnt = data["10511"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10511"); }
                if (data.ContainsKey("10505")) { adr.ruianpoint = data["10505"].First(); }
                cln.cdr = adr;
            }

            // Built unconditionally, then attached only when
            // XmlReflection.AreAllXmlPropertiesEmpty reports that some property holds a value.
            RegZec27.taxidrezidType txpn = new RegZec27.taxidrezidType();
            if (data.ContainsKey("10068")) { txpn.stat = data["10068"].First(); }
            if (data.ContainsKey("10061")) { txpn.type = data["10061"].First(); }
            if (data.ContainsKey("10062")) { txpn.num = data["10062"].First(); }
            if (data.ContainsKey("10459")) { txpn.statchang = DateTime.Parse(data["10459"].First()); txpn.statchangSpecified = true; } else { txpn.statchangSpecified = false; }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(txpn)) { cln.taxidrezid = txpn; }

            // Runs only when the tax section exists and its state does not contain "CZ". A state
            // of "SK" enters the block. A missing tax section or a null state gives null == false,
            // which is false, so no residence address is built or required.
            if (cln.taxidrezid?.stat?.Contains("CZ") == false)
            {
                RegZec27.rdrType rdtp = new RegZec27.rdrType();
                if (data.ContainsKey("10519")) { rdtp.str = data["10519"].First(); }
                if (data.ContainsKey("10520")) { rdtp.num = data["10520"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10520"); }
                if (data.ContainsKey("10521")) { rdtp.onum = data["10521"].First(); }
                if (data.ContainsKey("10522")) { rdtp.pnu = data["10522"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10522"); }
                if (data.ContainsKey("10523")) { rdtp.cit = data["10523"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10523"); }
                if (data.ContainsKey("10524")) { rdtp.cnt = data["10524"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10524"); }
                if (!XmlReflection.AreAllXmlPropertiesEmpty(rdtp)) { cln.rdr = rdtp; }
            }

            // Proof of identity uses the same build-then-check-empty pattern as the tax section.
            RegZec27.proofidType ptpn = new RegZec27.proofidType();
            if (data.ContainsKey("10069")) { ptpn.type = data["10069"].First(); }
            if (data.ContainsKey("10070")) { ptpn.num = data["10070"].First(); }
            if (data.ContainsKey("10071")) { ptpn.foreigninst = data["10071"].First(); }
            if (data.ContainsKey("10072")) { ptpn.stat = data["10072"].First(); }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(ptpn)) { cln.proofid = ptpn; }

            result.client = cln;

            // Company data is always attached; both of its items are mandatory.
            RegZec27.compType cmp = new RegZec27.compType();
            //POVINNÝ
            if (data.ContainsKey("10221")) { cmp.vs = data["10221"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10221"); }
            //POVINNÝ
            if (data.ContainsKey("10120")) { cmp.nam = data["10120"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10120"); }
            result.comp = cmp;
            RegZec27.jobType jb = new RegZec27.jobType();
            //POVINĚ
            if (data.ContainsKey("10228")) { jb.oid = data["10228"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10228"); }
            //POVINĚ
            if (data.ContainsKey("10239")) { jb.rel = data["10239"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10239"); }
            if (data.ContainsKey("10223")) { jb.fro = DateTime.Parse(data["10223"].First()); jb.froSpecified = true; } else { jb.froSpecified = false; }
            if (data.ContainsKey("10224")) { jb.to = DateTime.Parse(data["10224"].First()); jb.toSpecified = true; } else { jb.toSpecified = false; }
            // Yes/no items map only exact "A" or "N" to simpleLType. Any other text leaves the
            // Specified flag false without a message, and this pattern repeats for every flag
            // below.
            if (data.ContainsKey("10243") && data["10243"].First() == "A") { jb.sme = RegZec27.simpleLType.A; jb.smeSpecified = true; }
            else if (data.ContainsKey("10243") && data["10243"].First() == "N") { jb.sme = RegZec27.simpleLType.N; jb.smeSpecified = true; } else { jb.smeSpecified = false; }
            if (data.ContainsKey("10225") && data["10225"].First() == "N") { jb.endbydeath = RegZec27.simpleLType.N; jb.endbydeathSpecified = true; }
            else if (data.ContainsKey("10225") && data["10225"].First() == "A") { jb.endbydeath = RegZec27.simpleLType.A; jb.endbydeathSpecified = true; } else { jb.endbydeathSpecified = false; }
            if (data.ContainsKey("10227")) { jb.contractfro = DateTime.Parse(data["10227"].First()); jb.contractfroSpecified = true; } else { jb.contractfroSpecified = false; }
            if (data.ContainsKey("10249")) { jb.relat = data["10249"].First(); }
            if (data.ContainsKey("10255")) { jb.workmode = data["10255"].First(); }
            if (data.ContainsKey("10407") && data["10407"].First() == "A") { jb.cont = RegZec27.simpleLType.A; jb.contSpecified = true; }
            else if (data.ContainsKey("10407") && data["10407"].First() == "N") { jb.cont = RegZec27.simpleLType.N; jb.contSpecified = true; } else { jb.contSpecified = false; }
            if (data.ContainsKey("10258")) { jb.place = data["10258"].First(); }

            // Profession data is attached to the job only when education or classification is
            // present.
            RegZec27.jobTypeProf pf = new RegZec27.jobTypeProf();
            if (data.ContainsKey("10248")) { pf.edu = data["10248"].First(); }
            if (data.ContainsKey("10234")) { pf.clas = data["10234"].First(); }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(pf)) { jb.prof = pf; }

            // Position is created only when a name or the lead flag exists, and is still subject
            // to the emptiness check.
            if (data.ContainsKey("10235") || data.ContainsKey("10238"))
            {
                RegZec27.jobTypePosition pst = new RegZec27.jobTypePosition();
                if (data.ContainsKey("10235")) { pst.name = data["10235"].First(); }
                if (data.ContainsKey("10238") && data["10238"].First() == "A") { pst.lead = RegZec27.simpleLType.A; pst.leadSpecified = true; }
                else if (data.ContainsKey("10238") && data["10238"].First() == "N") { pst.lead = RegZec27.simpleLType.N; pst.leadSpecified = true; } else { pst.leadSpecified = false; }
                if (!XmlReflection.AreAllXmlPropertiesEmpty(pst)) { jb.position = pst; }
            }
            result.job = jb;

            // Currency, id and sec are read regardless of the address trigger, so the foreign
            // institution can be attached with no address at all.
            RegZec27.forinType fri = new RegZec27.forinType();
            if (data.ContainsKey("10092")) { fri.cur = data["10092"].First(); }
            // 10093 (the name) is not a trigger. A name alone does not make the address's number,
            // postcode, city and country required.
            if (data.ContainsKey("10094") || data.ContainsKey("10095") || data.ContainsKey("10096") || data.ContainsKey("10098") || data.ContainsKey("10097") || data.ContainsKey("10099"))
            {
                if (data.ContainsKey("10093")) { fri.nam = data["10093"].First(); }
                if (data.ContainsKey("10094")) { fri.str = data["10094"].First(); }
                if (data.ContainsKey("10095")) { fri.num = data["10095"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10095"); }
                if (data.ContainsKey("10096")) { fri.onum = data["10096"].First(); }
                if (data.ContainsKey("10098")) { fri.pnu = data["10098"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10098"); }
                if (data.ContainsKey("10097")) { fri.cit = data["10097"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10097"); }
                if (data.ContainsKey("10099")) { fri.cnt = data["10099"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10099"); }
            }
            if (data.ContainsKey("10100")) { fri.id = data["10100"].First(); }
            if (data.ContainsKey("10101")) { fri.sec = data["10101"].First(); }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(fri)) { result.forin = fri; }

            RegZec27.pensType pn = new RegZec27.pensType();
            // Pension type and date are filled only when both items exist; either one alone leaves
            // both unset and produces no message.
            if (data.ContainsKey("10113") && data.ContainsKey("10114"))
            {
                if (data.ContainsKey("10113")) { pn.typ = data["10113"].First(); }
                if (data.ContainsKey("10114")) { pn.tak = DateTime.Parse(data["10114"].First()); pn.takSpecified = true; }
                else
                {
                    if (!data.ContainsKey("10113") && data.ContainsKey("10114")) { chyby.Add("Není vyplněn podmínečně povinný údaj 10113"); }
                    if (!data.ContainsKey("10114") && data.ContainsKey("10113")) { chyby.Add("Není vyplněn podmínečně povinný údaj 10114"); }
                    pn.takSpecified = false;
                }
            }
            // The early flag is independent of the type and date, so it alone is enough to attach
            // the pension section.
            if (data.ContainsKey("10115") && data["10115"].First() == "A") { pn.early = RegZec27.simpleLType.A; pn.earlySpecified = true; }
            else if (data.ContainsKey("10115") && data["10115"].First() == "N") { pn.early = RegZec27.simpleLType.N; pn.earlySpecified = true; } else { pn.earlySpecified = false; }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(pn)) { result.pens = pn; }

            // Each insurance section is a single-item wrapper created only when its item is
            // present.
            if (data.ContainsKey("10102"))
            {
                RegZec27.inshType insh = new RegZec27.inshType();
                insh.cnr = data["10102"].First();
                result.insh = insh;
            }
            if (data.ContainsKey("10103"))
            {
                RegZec27.insoType inso = new RegZec27.insoType();
                inso.nam = data["10103"].First();
                result.inso = inso;
            }
            if (data.ContainsKey("10104"))
            {
                RegZec27.inspType insp = new RegZec27.inspType();
                insp.nam = data["10104"].First();
                result.insp = insp;
            }

            if (data.ContainsKey("10224"))
            {
                RegZec27.unemplcompType unm = new RegZec27.unemplcompType();
                // rsn is read before the condition below because the condition inspects its
                // characters.
                if (data.ContainsKey("10376")) { unm.rsn = data["10376"].First(); }

                //10525 je povinné, pokud je 10224 vyplněno, 10376 neobsahuje 2 ani 3, 10225 není 'Ano' a 10239 je vyplněno a neobsahuje žádnou z hodnot 'M' až 'S'
                if (data.ContainsKey("10224")
                    && !(unm.rsn?.Contains("2") ?? false)
                    && !(unm.rsn?.Contains("3") ?? false)
                    && ((jb.endbydeathSpecified == true && jb.endbydeath != RegZec27.simpleLType.A) || jb.endbydeathSpecified == false)
                    && !(jb.rel?.Contains("M") ?? true)
                    && !(jb.rel?.Contains("N") ?? true)
                    && !(jb.rel?.Contains("O") ?? true)
                    && !(jb.rel?.Contains("P") ?? true)
                    && !(jb.rel?.Contains("Q") ?? true)
                    && !(jb.rel?.Contains("R") ?? true)
                    && !(jb.rel?.Contains("S") ?? true))
                {
                    if (data.ContainsKey("10525")) { unm.typeempl = data["10525"].First(); } else { chyby.Add("Není vyplněn podmínečně povinný údaj 10525"); }
                }

                // Pension periods are required whenever this block runs. Their absence is reported
                // in the else branch.
                if (data.ContainsKey("10386"))
                {
                    // The array is sized by how many values 10386 has in the dictionary, for
                    // example 2 values give 2 periods. Each period is then read per set number
                    // from 1 to that count.
                    RegZec27.unemplcompTypePensionperiod[] ppd = new RegZec27.unemplcompTypePensionperiod[data["10386"].Count()];

                    // Set numbers are assumed to run from 1 upward without gaps, because i is used
                    // both as the sada parameter and, minus one, as the array index.
                    for (short i = 1; i <= data["10386"].Count(); i++)
                    {
                        string queryFro = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10386 AND sada = @sada";
                        // Parameterised single-value lookups fetch the start (10386) and end
                        // (10387) of set i.
                        string frox = SqlPrikaz.ExecuteScalar(queryFro, new ParametryPrikazu { new VelmeZo("id_formulare", DbType.Int32, idForm), new VelmeZo("sada", DbType.Int16, i) }).ToString().SafeTrim();
                        string queryTo = "SELECT hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare AND cis_polozky = 10387 AND sada = @sada";
                        string too = SqlPrikaz.ExecuteScalar(queryTo, new ParametryPrikazu { new VelmeZo("id_formulare", DbType.Int32, idForm), new VelmeZo("sada", DbType.Int16, i) }).ToString().SafeTrim();

                        RegZec27.unemplcompTypePensionperiod prd = new RegZec27.unemplcompTypePensionperiod();
                        if (data.ContainsKey("10386") && !string.IsNullOrEmpty(frox)) { prd.fro = DateTime.Parse(frox); prd.froSpecified = true; }
                        else { chyby.Add("Není vyplněn podmínečně povinný údaj 10386"); prd.froSpecified = false; }
                        if (data.ContainsKey("10387") && !string.IsNullOrEmpty(too)) { prd.to = DateTime.Parse(too); prd.toSpecified = true; }
                        else { chyby.Add("Není vyplněn podmínečně povinný údaj 10387"); prd.toSpecified = false; }
                        ppd[i - 1] = prd;
                    }

                    unm.pensionperiod = ppd;
                }
                else
                {
                    // Without periods, 10386 is always reported, and 10387 is reported as well
                    // when it is also absent.
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10386");
                    if (!data.ContainsKey("10387")) { chyby.Add("Není vyplněn podmínečně povinný údaj 10387"); }
                }
                if (data.ContainsKey("10380")) { unm.rsnterempl = data["10380"].First(); }
                // Unlike the earlier flags, this one is matched with Contains and "A" is tested
                // first, so any value containing "A" counts as yes.
                if (data.ContainsKey("10378") && data["10378"].First().Contains("A")) { unm.belong = RegZec27.simpleLType.A; unm.belongSpecified = true; }
                else if (data.ContainsKey("10378") && data["10378"].First().Contains("N")) { unm.belong = RegZec27.simpleLType.N; unm.belongSpecified = true; }
                else { unm.belongSpecified = false; }
                // fullpay is required only when belong is yes. Otherwise it is left unspecified
                // with no message.
                if (unm.belongSpecified && unm.belong == RegZec27.simpleLType.A)
                {
                    if (data.ContainsKey("10379") && data["10379"].First().Contains("A")) { unm.fullpay = RegZec27.simpleLType.A; unm.fullpaySpecified = true; }
                    else if (data.ContainsKey("10379") && data["10379"].First().Contains("N")) { unm.fullpay = RegZec27.simpleLType.N; unm.fullpaySpecified = true; }
                    else { unm.fullpaySpecified = false; chyby.Add("Není vyplněn podmínečně povinný údaj 10379"); }
                }
                else { unm.fullpaySpecified = false; }
                if (data.ContainsKey("10377")) { unm.avgmonear = data["10377"].First(); }
                if (data.ContainsKey("10381")) { unm.rsnterrel = data["10381"].First(); }
                if (data.ContainsKey("10530")) { unm.replacement = data["10530"].First(); }
                if (data.ContainsKey("10588")) { unm.severencebenefit = data["10588"].First(); }
                if (data.ContainsKey("10534")) { unm.earlyterm = data["10534"].First(); }

                // The whole unemployment section is dropped if nothing in it was filled.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(unm)) { result.unemplcomp = unm; }
            }

            // Facts combine a flag, an education code and a nested health restriction, each
            // attached only when it has content.
            RegZec27.factType fct = new RegZec27.factType();
            if (data.ContainsKey("10090") && data["10090"].First() == "N") { fct.ztp = RegZec27.simpleLType.N; fct.ztpSpecified = true; }
            else if (data.ContainsKey("10090") && data["10090"].First() == "A") { fct.ztp = RegZec27.simpleLType.A; fct.ztpSpecified = true; } else { fct.ztpSpecified = false; }
            if (data.ContainsKey("10091")) { fct.highedu = data["10091"].First(); }
            // The health restriction's dates get their Specified flags here so the emptiness check
            // sees them.
            RegZec27.factTypeHealtrest ftr = new RegZec27.factTypeHealtrest();
            if (data.ContainsKey("10085")) { ftr.type = data["10085"].First(); }
            if (data.ContainsKey("10086")) { ftr.fro = DateTime.Parse(data["10086"].First()); ftr.froSpecified = true; } else { ftr.froSpecified = false; }
            if (data.ContainsKey("10087")) { ftr.to = DateTime.Parse(data["10087"].First()); ftr.toSpecified = true; } else { ftr.toSpecified = false; }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(ftr)) { fct.healtrest = ftr; }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fct)) { result.fact = fct; }

            RegZec27.nocitizenType noca = new RegZec27.nocitizenType();

            // With a nationality country not containing "CZ", 10414 becomes required. The permit
            // type and permit id are read when free access is "N" or unknown. The permit itself is
            // read when free access is "A" or unknown. A missing nationality or country takes
            // neither branch.
            if (cln.stat?.cnt?.Contains("CZ") == false)
            {
                if (data.ContainsKey("10414") && data["10414"].First() == "A") { noca.freeacc = RegZec27.simpleLType.A; noca.freeaccSpecified = true; }
                else if (data.ContainsKey("10414") && data["10414"].First() == "N") { noca.freeacc = RegZec27.simpleLType.N; noca.freeaccSpecified = true; }
                else { noca.freeaccSpecified = false; chyby.Add("Není vyplněn podmínečně povinný údaj 10414"); }
                if ((noca.freeaccSpecified && noca.freeacc == RegZec27.simpleLType.N) || noca.freeaccSpecified == false)
                {
                    if (data.ContainsKey("10106")) { noca.permtype = data["10106"].First(); }
                }
                if ((noca.freeaccSpecified && noca.freeacc == RegZec27.simpleLType.A) || noca.freeaccSpecified == false)
                {
                    if (data.ContainsKey("10105")) { noca.perm = data["10105"].First(); }
                }
                if ((noca.freeaccSpecified && noca.freeacc == RegZec27.simpleLType.N) || noca.freeaccSpecified == false)
                {
                    if (data.ContainsKey("10108")) { noca.permid = data["10108"].First(); }
                }
            }
            else
            {
                // For Czech nationality each of these four items is forbidden, and each one filled
                // adds its own message.
                if (cln.stat?.cnt?.Contains("CZ") == true)
                {
                    if (data.ContainsKey("10414")) { chyby.Add("Je vyplněna položka 10414, která se nesmí plnit pokud je stát občanství CZ"); }
                    if (data.ContainsKey("10106")) { chyby.Add("Je vyplněna položka 10106, která se nesmí plnit pokud je stát občanství CZ"); }
                    if (data.ContainsKey("10105")) { chyby.Add("Je vyplněna položka 10105, která se nesmí plnit pokud je stát občanství CZ"); }
                    if (data.ContainsKey("10108")) { chyby.Add("Je vyplněna položka 10108, která se nesmí plnit pokud je stát občanství CZ"); }
                }
            }
            // The issuer is kept only when the permit type contains "1"; otherwise 10107 is
            // ignored.
            if ((noca.permtype?.Contains("1") ?? false) && data.ContainsKey("10107")) { noca.issue = data["10107"].First(); }
            // Permit dates depend only on 10106 being present and not on citizenship. A permit
            // type that was not read still allows these dates to be filled.
            if (data.ContainsKey("10109") && data.ContainsKey("10106")) { noca.permfro = DateTime.Parse(data["10109"].First()); noca.permfroSpecified = true; } else { noca.permfroSpecified = false; }
            if (data.ContainsKey("10110") && data.ContainsKey("10106")) { noca.permto = DateTime.Parse(data["10110"].First()); noca.permtoSpecified = true; } else { noca.permtoSpecified = false; }
            if (data.ContainsKey("10067"))
            {
                // Looks up the EU membership marker for the nationality code. Convert.ToString
                // turns a missing row into an empty string, so an unknown code is treated as not
                // "a".
                string varclenEu = Convert.ToString(SqlPrikaz.ExecuteScalar("SELECT clen_eu FROM cis_st_prisl WHERE kod_znakovy2 = @kod_znakovy2", new ParametryPrikazu { new VelmeZo("kod_znakovy2", DbType.String, data["10067"].First()) }));
                // For a non-Czech nationality whose marker is not "a", 10568 is required. A
                // country of "UA" with marker "n" therefore needs 10568.
                if (result.client.stat?.cnt?.Contains("CZ") == false && varclenEu != "a")
                {
                    if (data.ContainsKey("10568")) { noca.stayvalidfro = DateTime.Parse(data["10568"].First()); noca.stayvalidfroSpecified = true; }
                    else { noca.stayvalidfroSpecified = false; chyby.Add("Není vyplněn podmínečně povinný údaj 10568"); }
                }
                else
                {
                    // When the nationality is Czech, a filled 10568 is reported. When the
                    // nationality is non-Czech with marker "a", the item is optional and is used
                    // when present.
                    if (cln.stat?.cnt?.Contains("CZ") == true && data.ContainsKey("10568")) { chyby.Add("Podmínečně povinný údaj 10568 je vyplněn i když by neměl"); noca.stayvalidfroSpecified = false; }
                    if (cln.stat?.cnt?.Contains("CZ") != true && varclenEu == "a" && data.ContainsKey("10568")) { noca.stayvalidfro = DateTime.Parse(data["10568"].First()); noca.stayvalidfroSpecified = true; }
                }

                // 10569 follows the same rules as 10568 and writes to the same stayvalidfro field.
                if (result.client.stat?.cnt?.Contains("CZ") == false && varclenEu != "a")
                {
                    if (data.ContainsKey("10569")) { noca.stayvalidfro = DateTime.Parse(data["10569"].First()); noca.stayvalidfroSpecified = true; }
                    else { noca.stayvalidfroSpecified = false; chyby.Add("Není vyplněn podmínečně povinný údaj 10569"); }
                }
                else
                {
                    if (cln.stat?.cnt?.Contains("CZ") == true && data.ContainsKey("10569")) { chyby.Add("Podmínečně povinný údaj 10569 je vyplněn i když by neměl"); noca.stayvalidfroSpecified = false; }
                    if (result.client.stat?.cnt?.Contains("CZ") == false && varclenEu == "a" && data.ContainsKey("10569")) { noca.stayvalidfro = DateTime.Parse(data["10569"].First()); noca.stayvalidfroSpecified = true; }
                }
            }
            // The non-citizen section is attached only if some branch above filled one of its
            // fields.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(noca)) { result.nocitizen = noca; }

            // The foreign-register section depends on 10427; the state item 10428 alone does not
            // create it.
            if (data.ContainsKey("10427"))
            {
                RegZec27.forinregType fir = new RegZec27.forinregType();
                if (data.ContainsKey("10427") && data["10427"].First() == "A") { fir.juris = RegZec27.simpleLType.A; fir.jurisSpecified = true; }
                else if (data.ContainsKey("10427") && data["10427"].First() == "N") { fir.juris = RegZec27.simpleLType.N; fir.jurisSpecified = true; } else { fir.jurisSpecified = false; }
                if (data.ContainsKey("10428")) { fir.state = data["10428"].First(); }
                if (!XmlReflection.AreAllXmlPropertiesEmpty(fir)) { result.forinreg = fir; }
            }

            // Attachments are read with their own query, and each row carrying a blob id becomes
            // one entry.
            List<RegZec27.attachsTypeAttach> attchs = new List<RegZec27.attachsTypeAttach>();
            using (var rdr = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm)))
            {
                while (rdr.Read())
                {
                    string nazev = rdr["nazev"] as string;
                    string popis = rdr["popis"] as string;
                    // The "as int?" pattern yields null for DBNull or for any value that is not a
                    // boxed int, and such rows are skipped.
                    int? id_blob = rdr["id_blobu"] as int?;
                    if (id_blob.HasValue)
                    {
                        int _id_blob = id_blob.GetValueOrDefault();
                        RegZec27.attachsTypeAttach att = new RegZec27.attachsTypeAttach();
                        att.data = SqlPrikaz.LoadByteFromInfoBlob(_id_blob);
                        // SafeTrim is used on name and description because the "as string" casts
                        // give null for database nulls.
                        att.name = nazev.SafeTrim();
                        att.desc = popis.SafeTrim();

                        attchs.Add(att);
                    }
                }
            }

            // Always assigns an array, which is empty when the form has no usable attachments.
            result.attachs = attchs.ToArray();

            // These job items are written only after the attachments, through result.job, which
            // still refers to jb; 10502 is mandatory.
            if (data.ContainsKey("10502")) { result.job.relDetail = data["10502"].First(); } else { chyby.Add("Není vyplněn povinný údaj 10502"); }
            if (data.ContainsKey("10526")) { result.job.preplace = data["10526"].First(); }
            if (data.ContainsKey("10527")) { result.job.contractplace = data["10527"].First(); }
            if (data.ContainsKey("10528")) { result.job.cit = data["10528"].First(); }
            if (data.ContainsKey("10529")) { result.job.municode = data["10529"].First(); }
            if (data.ContainsKey("10504") && data["10504"].First() == "A") { pn.reducedAge = RegZec27.simpleLType.A; pn.reducedAgeSpecified = true; }
            else if (data.ContainsKey("10504") && data["10504"].First() == "N") { pn.reducedAge = RegZec27.simpleLType.N; pn.reducedAgeSpecified = true; } else { pn.reducedAgeSpecified = false; }
            // If the pension section was not attached earlier, pn held nothing else, and it is
            // attached now only when reducedAge was given.
            if (result.pens == null && pn.reducedAgeSpecified) { result.pens = pn; }
            RegZec2025 rg = new RegZec2025();
            // Formats this form's messages through RegZec2025; an empty result means nothing needs
            // reporting.
            string tx = rg.PopisChybRegzec(idForm, chyby);
            if (!string.IsNullOrEmpty(tx))
            {
                // Messages are appended to err. Example: err "" with tx "X" and last false gives
                // "X\r\n". A following call with tx "Y" then gives "X\r\n\r\nY", so entries from
                // successive calls are separated by a blank line.
                if (string.IsNullOrEmpty(err)) { err += tx; }
                else { err += "\r\n" + tx; }
                if (!last)
                {
                    err += "\r\n";
                }
            }
            // Sections with missing items are still present in the returned record, only without
            // those fields.
            return result;
        }
    }
}
