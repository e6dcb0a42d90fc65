/*
 * Builds one RegZec25.employeeType for a single form (idForm) from the item code/value pairs
 * stored for that form in jmhz_udaje. It first reads the form's validity date, then turns the rows
 * into a dictionary keyed by item code, so every later step is a ContainsKey test followed by a
 * First() read. Nested parts such as client, stat, address, job, pension and foreign-residence
 * data are each filled and attached. Missing mandatory items, and missing conditionally mandatory
 * items, are gathered as messages in a list rather than thrown. Attachments come from
 * jmhz_prilohy. At the end the messages are passed through PopisChybRegzec and appended to the
 * caller's err string, and the record is returned whether or not there were errors.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// Returns the employee element for form idForm. poradi becomes its sequence number (sqnr).
        /// err is shared across calls and accumulates messages. last only decides whether a
        /// trailing line break follows this form's messages. Malformed date values make
        /// DateTime.Parse throw, and that exception propagates to the caller; missing values only
        /// add messages to errList.
        /// </summary>
        public RegZec25.employeeType regzecA3OST(int poradi, int idForm, bool last, ref string err)
        {
            // Collects the Czech messages for missing items; they are only turned into text once
            // at the end, so every check below runs even after the first failure.
            List<string> errList = new List<string>();
            // The validity date read here is compared later only in the rdr section, where it
            // decides whether missing rdr items count as errors.
            string q = "SELECT dat_platn_regzec FROM jmhz_formulare WHERE id_formulare = @id_formulare";
            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZo("id_formulare", idForm));
            // ExecuteScalar<DateTime> is given the parameter collection by ref.
            DateTime platnostFormulare = SqlPrikaz.ExecuteScalar<DateTime>(q, ref param);

            // Every item row of the form is read as a code/value string pair; the anonymous-type
            // template only fixes the shape of the rows for ToList.
            var udaje = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}").ToList(new { cis_polozky = "", hodnota = "" });

            // Rows sharing one cis_polozky end up in one list, with each value trimmed and a null
            // hodnota kept as null. Later code reads only First(), so with rows ("10004","A ") and
            // ("10004","B") the result is ["A","B"] and "A" is used.
            Dictionary<string, List<string>> dic = udaje.GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // Removes each code whose list holds any null, empty or whitespace value, even when
            // other values under that code are filled. After this, ContainsKey also means "has
            // only non-blank values". The keys are copied with ToList first because removing from
            // a Dictionary while enumerating it throws InvalidOperationException.
            foreach (string emptyKey in dic.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                dic.Remove(emptyKey);
            }

            // act is fixed to "3" and dat takes the current local time, so two runs for the same
            // form differ in dat.
            RegZec25.employeeType employee = new RegZec25.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "3",
                dat = DateTime.Now
            };
            #region EMPLOYEE
            // 10004 and 10009 are mandatory; when absent, a message is logged and the property is
            // left unset.
            if (dic.ContainsKey("10004"))
            {
                employee.dep = dic["10004"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10004");
            }
            if (dic.ContainsKey("10009"))
            {
                // The *Specified flags follow the XmlSerializer convention: the matching
                // value-type element is written only when its flag is true, so each parsed date
                // sets it and each missing date clears it.
                employee.fro = DateTime.Parse(dic["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                employee.froSpecified = false;
                errList.Add("Není vyplněn povinný údaj 10009");
            }
            #endregion

            #region CLIENT
            RegZec25.clientType client = new RegZec25.clientType();

            #region CLIENT - STAT
            // stat is filled from whichever of 10067 and 10059 exist, and it is hung on client
            // only if AreAllXmlPropertiesEmpty reports something set.
            RegZec25.statType stat = new RegZec25.statType();
            if (dic.ContainsKey("10067"))
            {
                stat.cnt = dic["10067"].First();
            }
            if (dic.ContainsKey("10059"))
            {
                stat.mal = dic["10059"].First();
            }
            if (!stat.AreAllXmlPropertiesEmpty())
            {
                client.stat = stat;
            }
            #endregion

            // 10057 and 10058 both write client.bno; when both exist, the 10058 value stays
            // because it is assigned second.
            if (dic.ContainsKey("10057"))
            {
                client.bno = dic["10057"].First();
            }
            if (dic.ContainsKey("10058"))
            {
                client.bno = dic["10058"].First();
            }
            // 10051 is the only mandatory item in the client part outside the address blocks.
            if (dic.ContainsKey("10051"))
            {
                client.ikmpsv = dic["10051"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10051");
            }
            if (dic.ContainsKey("10060"))
            {
                client.vcp = dic["10060"].First();
            }
            #region CLIENT - NAME
            // name is created only when at least one of its four codes exists; otherwise
            // client.name stays unset.
            if (dic.ContainsKey("10053") || dic.ContainsKey("10064") || dic.ContainsKey("10054") || dic.ContainsKey("10055"))
            {
                RegZec25.nameType name = new RegZec25.nameType();
                if (dic.ContainsKey("10053"))
                {
                    name.sur = dic["10053"].First();
                }
                if (dic.ContainsKey("10064"))
                {
                    name.ona = dic["10064"].First();
                }
                if (dic.ContainsKey("10054"))
                {
                    name.fir = dic["10054"].First();
                }
                if (dic.ContainsKey("10055"))
                {
                    name.tit = dic["10055"].First();
                }
                client.name = name;
            }
            #endregion
            #region CLIENT - BIRTH
            // birth is created only when 10056 exists and is then always marked specified.
            if (dic.ContainsKey("10056"))
            {
                RegZec25.birthType birth = new RegZec25.birthType();
                birth.dat = DateTime.Parse(dic["10056"].First());
                birth.datSpecified = true;
                client.birth = birth;
            }
            #endregion
            #region CLIENT - ADR
            // The address items are conditionally mandatory: the block opens only if one of six
            // codes is present. Inside it, 10078, 10082, 10080 and 10083 each add an error when
            // absent. 10076 is not among the trigger codes, so a ruianpoint alone does not create
            // adr.
            if (dic.ContainsKey("10077") || dic.ContainsKey("10078") || dic.ContainsKey("10079") || dic.ContainsKey("10080") || dic.ContainsKey("10082") || dic.ContainsKey("10083"))
            {
                // adr uses intlAdrType, which has a country field (cnt), while fdr below uses
                // czAdrType with no country.
                RegZec25.intlAdrType ciz = new RegZec25.intlAdrType();

                if (dic.ContainsKey("10077"))
                {
                    ciz.str = dic["10077"].First();
                }
                if (dic.ContainsKey("10078"))
                {
                    ciz.num = dic["10078"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10078");
                }
                if (dic.ContainsKey("10079"))
                {
                    ciz.onum = dic["10079"].First();
                }
                if (dic.ContainsKey("10082"))
                {
                    ciz.pnu = dic["10082"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10082");
                }
                if (dic.ContainsKey("10080"))
                {
                    ciz.cit = dic["10080"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10080");
                }
                if (dic.ContainsKey("10083"))
                {
                    ciz.cnt = dic["10083"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10083");
                }
                if (dic.ContainsKey("10076"))
                {
                    ciz.ruianpoint = dic["10076"].First();
                }
                client.adr = ciz;
            }
            #endregion
            #region CLIENT - FDR
            // Same pattern as adr: any of 10512–10517 opens the block, and then 10514, 10517 and
            // 10516 are required. 10512 here both triggers the block and fills ruianpoint.
            if (dic.ContainsKey("10512") || dic.ContainsKey("10513") || dic.ContainsKey("10514") || dic.ContainsKey("10515") || dic.ContainsKey("10516") || dic.ContainsKey("10517"))
            {
                RegZec25.czAdrType cz = new RegZec25.czAdrType();
                if (dic.ContainsKey("10513"))
                {
                    cz.str = dic["10513"].First();
                }
                if (dic.ContainsKey("10514"))
                {
                    cz.num = dic["10514"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10514");
                }
                if (dic.ContainsKey("10515"))
                {
                    cz.onum = dic["10515"].First();
                }
                if (dic.ContainsKey("10517"))
                {
                    cz.pnu = dic["10517"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10517");
                }
                if (dic.ContainsKey("10516"))
                {
                    cz.cit = dic["10516"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10516");
                }

                if (dic.ContainsKey("10512"))
                {
                    cz.ruianpoint = dic["10512"].First();
                }
                client.fdr = cz;
            }
            #endregion
            #region CLIENT - CDR
            // cdr follows the adr pattern with codes 10505–10511; unlike adr, its ruianpoint code
            // (10505) is also a trigger.
            if (dic.ContainsKey("10506") || dic.ContainsKey("10507") || dic.ContainsKey("10508") || dic.ContainsKey("10509") || dic.ContainsKey("10510") || dic.ContainsKey("10511") || dic.ContainsKey("10505"))
            {
                RegZec25.intlAdrType zl = new RegZec25.intlAdrType();
                if (dic.ContainsKey("10506"))
                {
                    zl.str = dic["10506"].First();
                }
                if (dic.ContainsKey("10507"))
                {
                    zl.num = dic["10507"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10507");
                }
                if (dic.ContainsKey("10508"))
                {
                    zl.onum = dic["10508"].First();
                }
                if (dic.ContainsKey("10510"))
                {
                    zl.pnu = dic["10510"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10510");
                }
                if (dic.ContainsKey("10509"))
                {
                    zl.cit = dic["10509"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10509");
                }
                if (dic.ContainsKey("10511"))
                {
                    zl.cnt = dic["10511"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10511");
                }
                if (dic.ContainsKey("10505"))
                {
                    zl.ruianpoint = dic["10505"].First();
                }
                client.cdr = zl;
            }
            #endregion

            #region CLIENT - TAXIDREZID
            // taxidrezid collects state, type, number and the state-change date independently,
            // with no error for any missing item, and is attached only if something is set.
            RegZec25.taxidrezidType td = new RegZec25.taxidrezidType();
            if (dic.ContainsKey("10068"))
            {
                td.stat = dic["10068"].First();
            }
            if (dic.ContainsKey("10061"))
            {
                td.type = dic["10061"].First();
            }
            if (dic.ContainsKey("10062"))
            {
                td.num = dic["10062"].First();
            }
            if (dic.ContainsKey("10459"))
            {
                // 10068 is read here for td.stat and again below to decide whether the rdr address
                // applies.
                td.statchang = DateTime.Parse(dic["10459"].First());
                td.statchangSpecified = true;
            }
            else
            {
                td.statchangSpecified = false;
            }
            if (!td.AreAllXmlPropertiesEmpty())
            {
                client.taxidrezid = td;
            }
            #endregion
            #region CLIENT - RDR
            // rdrFilled records whether rdr was built, so the fallback check after this block can
            // tell an absent rdr from a filled one.
            bool rdrFilled = false;
            if (dic.ContainsKey("10519") || dic.ContainsKey("10520") || dic.ContainsKey("10521") || dic.ContainsKey("10522") || dic.ContainsKey("10523") || dic.ContainsKey("10524"))
            {
                // rdr is built only when some rdr item exists and the state in 10068 (or in "68")
                // does not contain "CZ". The test is a case-sensitive substring match: "SK"
                // qualifies, while "CZ" or "XCZ" do not. If neither key exists, rdr is not built.
                if ((
                    dic.ContainsKey("10068") && 
                    !dic["10068"].First().Contains("CZ")) || 
                    (dic.ContainsKey("68") && !dic["68"].First().Contains("CZ")))
                {
                    RegZec25.rdrType rdr = new RegZec25.rdrType();
                    if (dic.ContainsKey("10519"))
                    {
                        rdr.str = dic["10519"].First();
                    }
                    if (dic.ContainsKey("10520"))
                    {
                        rdr.num = dic["10520"].First();
                    }
                    else
                    {
                        // Missing rdr items are reported only when the form's validity date equals
                        // this fixed date; for any other date the same gaps pass silently.
                        if (platnostFormulare == new DateTime(2026, 4, 1))
                        {
                            errList.Add("Není vyplněn podmínečně povinný údaj 10520");
                        }
                    }
                    if (dic.ContainsKey("10521"))
                    {
                        rdr.onum = dic["10521"].First();
                    }
                    if (dic.ContainsKey("10522"))
                    {
                        rdr.pnu = dic["10522"].First();
                    }
                    else
                    {
                        if (platnostFormulare == new DateTime(2026, 4, 1))
                        {
                            errList.Add("Není vyplněn podmínečně povinný údaj 10522");
                        }
                    }
                    if (dic.ContainsKey("10523"))
                    {
                        rdr.cit = dic["10523"].First();
                    }
                    else
                    {
                        if (platnostFormulare == new DateTime(2026, 4, 1))
                        {
                            errList.Add("Není vyplněn podmínečně povinný údaj 10523");
                        }
                    }
                    if (dic.ContainsKey("10524"))
                    {
                        rdr.cnt = dic["10524"].First();
                    }
                    else
                    {
                        if (platnostFormulare == new DateTime(2026, 4, 1))
                        {
                            errList.Add("Není vyplněn podmínečně povinný údaj 10524");
                        }
                    }

                    // rdr is attached even if some of its items are missing; the errors above are
                    // the only signal.
                    client.rdr = rdr;
                    rdrFilled = true;
                }
            }
            // Covers the case where no rdr item was given but one was needed. Example: with state
            // "DE", no code from 10519–10524 and the fixed validity date, all four messages 10520,
            // 10522, 10523 and 10524 are added. With state "CZ", or any other validity date,
            // nothing is added.
            if (!rdrFilled)
            {
                if (platnostFormulare == new DateTime(2026, 4, 1))
                {
                    if (
                        (dic.ContainsKey("10068") && !dic["10068"].First().Contains("CZ")) ||
                        (dic.ContainsKey("68") && !dic["68"].First().Contains("CZ")))
                    {
                        errList.Add("Není vyplněn podmínečně povinný údaj 10520");
                        errList.Add("Není vyplněn podmínečně povinný údaj 10522");
                        errList.Add("Není vyplněn podmínečně povinný údaj 10523");
                        errList.Add("Není vyplněn podmínečně povinný údaj 10524");
                    }
                }
            }
            #endregion

            #region CLIENT - PROOF ID
            // proofid is filled from 10069–10072 independently and attached only if not all empty.
            RegZec25.proofidType pid = new RegZec25.proofidType();
            if (dic.ContainsKey("10069"))
            {
                pid.type = dic["10069"].First();
            }
            if (dic.ContainsKey("10070"))
            {
                pid.num = dic["10070"].First();
            }
            if (dic.ContainsKey("10071"))
            {
                pid.foreigninst = dic["10071"].First();
            }
            if (dic.ContainsKey("10072"))
            {
                pid.stat = dic["10072"].First();
            }
            if (!pid.AreAllXmlPropertiesEmpty())
            {
                client.proofid = pid;
            }
            #endregion
            // client is always attached, even if nothing in it was filled.
            employee.client = client;
            #endregion

            #region COMP
            // comp is always attached; 10221 and 10120 are both mandatory.
            RegZec25.compType comp = new RegZec25.compType();

            if (dic.ContainsKey("10221"))
            {
                comp.vs = dic["10221"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10221");
            }
            if (dic.ContainsKey("10120"))
            {
                comp.nam = dic["10120"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10120");
            }

            employee.comp = comp;
            #endregion

            #region JOB
            // job dates set their Specified flags the same way as employee.fro. Only oid (10228)
            // and rel (10239) are mandatory here; relDetail is checked further down.
            RegZec25.jobType job = new RegZec25.jobType();
            if (dic.ContainsKey("10223"))
            {
                job.fro = DateTime.Parse(dic["10223"].First());
                job.froSpecified = true;
            }
            else
            {
                job.froSpecified = false;
            }
            if (dic.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(dic["10224"].First());
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
            }
            if (dic.ContainsKey("10228"))
            {
                job.oid = dic["10228"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10228");
            }
            if (dic.ContainsKey("10239"))
            {
                job.rel = dic["10239"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10239");
            }
            if (dic.ContainsKey("10227"))
            {
                job.contractfro = DateTime.Parse(dic["10227"].First());
                job.contractfroSpecified = true;
            }
            else
            {
                job.contractfroSpecified = false;
            }
            if (dic.ContainsKey("10249"))
            {
                job.relat = dic["10249"].First();
            }
            if (dic.ContainsKey("10255"))
            {
                job.workmode = dic["10255"].First();
            }
            // Flag items map only the exact strings "A" and "N" to simpleLType. Any other value,
            // such as "a" or "Y", leaves contSpecified false, so cont is not written.
            if (dic.ContainsKey("10407") && dic["10407"].First() == "A")
            {
                job.cont = RegZec25.simpleLType.A;
                job.contSpecified = true;
            }
            else if (dic.ContainsKey("10407") && dic["10407"].First() == "N")
            {
                job.cont = RegZec25.simpleLType.N;
                job.contSpecified = true;
            }
            else
            {
                job.contSpecified = false;
            }
            if (dic.ContainsKey("10258"))
            {
                job.place = dic["10258"].First();
            }
            #region JOB - PROFESION
            // prof and position are attached to job only when something in them is set;
            // position.lead follows the same A/N mapping as cont.
            RegZec25.jobTypeProf profession = new RegZec25.jobTypeProf();
            if (dic.ContainsKey("10234"))
            {
                profession.clas = dic["10234"].First();
            }
            if (dic.ContainsKey("10248"))
            {
                profession.edu = dic["10248"].First();
            }
            if (!profession.AreAllXmlPropertiesEmpty())
            {
                job.prof = profession;
            }
            #endregion
            #region JOB - POSITION
            RegZec25.jobTypePosition position = new RegZec25.jobTypePosition();

            if (dic.ContainsKey("10235"))
            {
                position.name = dic["10235"].First();
            }
            if (dic.ContainsKey("10238") && dic["10238"].First() == "A")
            {
                position.lead = RegZec25.simpleLType.A;
                position.leadSpecified = true;
            }
            else if (dic.ContainsKey("10238") && dic["10238"].First() == "N")
            {
                position.lead = RegZec25.simpleLType.N;
                position.leadSpecified = true;
            }
            else
            {
                position.leadSpecified = false;
            }
            if (!position.AreAllXmlPropertiesEmpty())
            {
                job.position = position;
            }
            #endregion
            // job is attached here and must stay attached, because the sections further down write
            // into employee.job without a null check.
            employee.job = job;
            #endregion

            #region FORIN
            // cur, nam, id and sec are optional and independent. The address items are checked
            // only when one of 10094–10099 exists, and then 10095, 10098, 10097 and 10099 are
            // required.
            RegZec25.forinType forin = new RegZec25.forinType();
            if (dic.ContainsKey("10092"))
            {
                forin.cur = dic["10092"].First();
            }
            if (dic.ContainsKey("10093"))
            {
                forin.nam = dic["10093"].First();
            }
            if (dic.ContainsKey("10094") || dic.ContainsKey("10095") || dic.ContainsKey("10096") || dic.ContainsKey("10098") || dic.ContainsKey("10097") || dic.ContainsKey("10099"))
            {
                if (dic.ContainsKey("10094"))
                {
                    forin.str = dic["10094"].First();
                }
                if (dic.ContainsKey("10095"))
                {
                    forin.num = dic["10095"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10095");
                }
                if (dic.ContainsKey("10096"))
                {
                    forin.onum = dic["10096"].First();
                }
                if (dic.ContainsKey("10098"))
                {
                    forin.pnu = dic["10098"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10098");
                }
                if (dic.ContainsKey("10097"))
                {
                    forin.cit = dic["10097"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10097");
                }
                if (dic.ContainsKey("10099"))
                {
                    forin.cnt = dic["10099"].First();
                }
                else
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10099");
                }
            }
            if (dic.ContainsKey("10100"))
            {
                forin.id = dic["10100"].First();
            }
            if (dic.ContainsKey("10101"))
            {
                forin.sec = dic["10101"].First();
            }
            if (!forin.AreAllXmlPropertiesEmpty())
            {
                employee.forin = forin;
            }
            #endregion

            #region PENS
            RegZec25.pensType pens = new RegZec25.pensType();

            // typ and tak are set only as a pair. If exactly one of 10113/10114 exists, the
            // missing one is reported; if neither exists, nothing is reported and pens gets no
            // type or date.
            if (dic.ContainsKey("10113") && dic.ContainsKey("10114"))
            {
                if (dic.ContainsKey("10113"))
                {
                    pens.typ = dic["10113"].First();
                }
                if (dic.ContainsKey("10114"))
                {
                    pens.tak = DateTime.Parse(dic["10114"].First());
                    pens.takSpecified = true;
                }
                else
                {
                    pens.takSpecified = false;
                }
            }
            else
            {
                if (!dic.ContainsKey("10113") && dic.ContainsKey("10114"))
                {
                    errList.Add("Není vyplněn pomdínečně povinný údaj 10113");
                }
                if (!dic.ContainsKey("10114") && dic.ContainsKey("10113"))
                {
                    errList.Add("Není vyplněn podmínečně povinný údaj 10114");
                }
                pens.takSpecified = false;
            }

            // early (10115) and reducedAge (10504) use the A/N mapping and are set whether or not
            // the type/date pair was filled.
            if (dic.ContainsKey("10115") && dic["10115"].First() == "A")
            {
                pens.early = RegZec25.simpleLType.A;
                pens.earlySpecified = true;
            }
            else if (dic.ContainsKey("10115") && dic["10115"].First() == "N")
            {
                pens.early = RegZec25.simpleLType.N;
                pens.earlySpecified = true;
            }
            else
            {
                pens.earlySpecified = false;
            }
            if (dic.ContainsKey("10504") && dic["10504"].First() == "A")
            {
                pens.reducedAge = RegZec25.simpleLType.A;
                pens.reducedAgeSpecified = true;
            }
            else if (dic.ContainsKey("10504") && dic["10504"].First() == "N")
            {
                pens.reducedAge = RegZec25.simpleLType.N;
                pens.reducedAgeSpecified = true;
            }
            else
            {
                pens.reducedAgeSpecified = false;
            }
            // pens is attached only when not all empty, so employee.pens may still be null when
            // the later 10504 section runs.
            if (!pens.AreAllXmlPropertiesEmpty())
            {
                employee.pens = pens;
            }
            #endregion

            #region INSH
            // insh, inso and insp are each created only when their single code exists, and then
            // hold just that one value.
            if (dic.ContainsKey("10102"))
            {
                RegZec25.inshType insh = new RegZec25.inshType();
                insh.cnr = dic["10102"].First();
                employee.insh = insh;
            }
            #endregion
            #region INSO
            if (dic.ContainsKey("10103"))
            {
                RegZec25.insoType inso = new RegZec25.insoType();
                inso.nam = dic["10103"].First();
                employee.inso = inso;
            }
            #endregion
            #region INSP
            if (dic.ContainsKey("10104"))
            {
                RegZec25.inspType insp = new RegZec25.inspType();
                insp.nam = dic["10104"].First();
                employee.insp = insp;
            }
            #endregion

            #region FACT        
            // healtrest is filled independently of ztp and is assigned to fact before fact's
            // emptiness check, so that check already sees it.
            RegZec25.factType fact = new RegZec25.factType();
            RegZec25.factTypeHealtrest healtrest = new RegZec25.factTypeHealtrest();
            if (dic.ContainsKey("10090") && dic["10090"].First() == "N")
            {
                fact.ztp = RegZec25.simpleLType.N;
                fact.ztpSpecified = true;
            }
            else if (dic.ContainsKey("10090") && dic["10090"].First() == "A")
            {
                fact.ztp = RegZec25.simpleLType.A;
                fact.ztpSpecified = true;
            }
            else
            {
                fact.ztpSpecified = false;
            }
            if (dic.ContainsKey("10085"))
            {
                healtrest.type = dic["10085"].First();
            }
            if (dic.ContainsKey("10086"))
            {
                healtrest.fro = DateTime.Parse(dic["10086"].First());
                healtrest.froSpecified = true;
            }
            else
            {
                healtrest.froSpecified = false;
            }
            // healtrest.to is parsed only when 10087 exists; otherwise toSpecified keeps its
            // default.
            if (dic.ContainsKey("10087"))
            {
                if (dic.ContainsKey("10087"))
                {
                    healtrest.to = DateTime.Parse(dic["10087"].First());
                    healtrest.toSpecified = true;
                }
                else
                {
                    healtrest.toSpecified = false;
                }

            }
            if (dic.ContainsKey("10091"))
            {
                fact.highedu = dic["10091"].First();
            }
            if (!healtrest.AreAllXmlPropertiesEmpty())
            {
                fact.healtrest = healtrest;
            }
            if (!fact.AreAllXmlPropertiesEmpty())
            {
                employee.fact = fact;
            }
            #endregion

            #region NOCITIZEN
            RegZec25.nocitizenType nocitizen = new RegZec25.nocitizenType();
            // freeacc decides which permit items are read: "N" or an unset value allows permtype
            // (10106) and permid (10108), and "A" or an unset value allows perm (10105). When the
            // value is unset, all three are read.
            if (dic.ContainsKey("10414") && dic["10414"].First() == "A")
            {
                nocitizen.freeacc = RegZec25.simpleLType.A;
                nocitizen.freeaccSpecified = true;
            }
            else if (dic.ContainsKey("10414") && dic["10414"].First() == "N")
            {
                nocitizen.freeacc = RegZec25.simpleLType.N;
                nocitizen.freeaccSpecified = true;
            }
            else
            {
                nocitizen.freeaccSpecified = false;
            }
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec25.simpleLType.N) || !nocitizen.freeaccSpecified)
            {
                if (dic.ContainsKey("10106"))
                {
                    nocitizen.permtype = dic["10106"].First();
                }
            }
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec25.simpleLType.A) || !nocitizen.freeaccSpecified)
            {
                if (dic.ContainsKey("10105"))
                {
                    nocitizen.perm = dic["10105"].First();
                }
            }
            // issue is read when permtype is null or contains "1". Example: freeacc "A" skips
            // permtype, leaving it null, so 10107 is read; freeacc "N" with permtype "2" skips
            // 10107.
            if ((nocitizen.permtype?.Contains("1") ?? true) && dic.ContainsKey("10107"))
            {
                nocitizen.issue = dic["10107"].First();
            }
            if ((nocitizen.freeaccSpecified && nocitizen.freeacc == RegZec25.simpleLType.N) || !nocitizen.freeaccSpecified)
            {
                if (dic.ContainsKey("10108"))
                {
                    nocitizen.permid = dic["10108"].First();
                }
            }
            // The permit dates are read regardless of freeacc.
            if (dic.ContainsKey("10109"))
            {
                nocitizen.permfro = DateTime.Parse(dic["10109"].First());
                nocitizen.permfroSpecified = true;
            }
            else
            {
                nocitizen.permfroSpecified = false;
            }
            if (dic.ContainsKey("10110"))
            {
                nocitizen.permto = DateTime.Parse(dic["10110"].First());
                nocitizen.permtoSpecified = true;
            }
            else
            {
                nocitizen.permtoSpecified = false;
            }
            if (!nocitizen.AreAllXmlPropertiesEmpty())
            {
                employee.nocitizen = nocitizen;
            }
            #endregion
            #region FORINREG
            // forinreg uses the A/N mapping for juris plus a free state value, and is attached
            // only if something is set.
            RegZec25.forinregType forinreg = new RegZec25.forinregType();
            if (dic.ContainsKey("10427") && dic["10427"].First() == "A")
            {
                forinreg.juris = RegZec25.simpleLType.A;
                forinreg.jurisSpecified = true;
            }
            else if (dic.ContainsKey("10427") && dic["10427"].First() == "N")
            {
                forinreg.juris = RegZec25.simpleLType.N;
                forinreg.jurisSpecified = true;
            }
            else
            {
                forinreg.jurisSpecified = false;
            }
            if (dic.ContainsKey("10428"))
            {
                forinreg.state = dic["10428"].First();
            }
            if (!forinreg.AreAllXmlPropertiesEmpty())
            {
                employee.forinreg = forinreg;
            }
            #endregion
            #region PRILOHY
            // Each attachment row with an int id_blobu becomes one attach element whose bytes come
            // from LoadByteFromInfoBlob. The "as int?" cast yields null for DBNull or any non-int
            // column type, so such rows are skipped.
            List<RegZec25.attachsTypeAttach> prilohy = new List<RegZec25.attachsTypeAttach>();
            ParametryPrikazu paramPrilohy = new ParametryPrikazu();
            paramPrilohy.Add(new VelmeZo("id_formulare", idForm));
            // The using block disposes the reader even if loading a blob throws.
            using (System.Data.IDataReader rd = SqlPrikaz.ExecuteReader("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = @id_formulare", paramPrilohy))
            {
                while (rd.Read())
                {
                    string nazev = rd["nazev"] as string;
                    string popis = rd["popis"] as string;
                    int? id_blobu = rd["id_blobu"] as int?;

                    if (id_blobu.HasValue)
                    {
                        int id = id_blobu.Value;
                        RegZec25.attachsTypeAttach attach = new RegZec25.attachsTypeAttach();
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob(id);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        prilohy.Add(attach);
                    }
                }
            }
            // attachs always gets an array, which is empty when the form has no usable
            // attachments.
            RegZec25.attachsTypeAttach[] priloha = prilohy.ToArray();
            employee.attachs = priloha;
            #endregion

            #region HLAVICKA - PENS - U vyplnene hlavicky dopreni pokud je to nutne
            // 10504 is applied again after the emptiness check above. If pens was not attached, a
            // new pens carrying only reducedAge is attached; if it was, its reducedAge is
            // overwritten with the same mapping. A value other than A/N still attaches a pens with
            // reducedAgeSpecified false.
            if (dic.ContainsKey("10504"))
            {
                if (employee.pens == null)
                {
                    RegZec25.pensType pens2 = new RegZec25.pensType();
                    if (dic.ContainsKey("10504") && dic["10504"].First() == "A")
                    {
                        pens2.reducedAge = RegZec25.simpleLType.A;
                        pens2.reducedAgeSpecified = true;
                    }
                    else if (dic.ContainsKey("10504") && dic["10504"].First() == "N")
                    {
                        pens2.reducedAge = RegZec25.simpleLType.N;
                        pens2.reducedAgeSpecified = true;
                    }
                    else
                    {
                        pens2.reducedAgeSpecified = false;
                    }
                    employee.pens = pens2;
                }
                else
                {
                    if (dic.ContainsKey("10504") && dic["10504"].First() == "A")
                    {
                        employee.pens.reducedAge = RegZec25.simpleLType.A;
                        employee.pens.reducedAgeSpecified = true;
                    }
                    else if (dic.ContainsKey("10504") && dic["10504"].First() == "N")
                    {
                        employee.pens.reducedAge = RegZec25.simpleLType.N;
                        employee.pens.reducedAgeSpecified = true;
                    }
                    else
                    {
                        employee.pens.reducedAgeSpecified = false;
                    }
                }
            }
            #endregion
            #region HLAVICKA - JOB - U vyplnene hlavicky dopreni pokud je to nutne
            // 10502 is mandatory; employee.job is not null here because it was assigned
            // unconditionally above.
            if (dic.ContainsKey("10502"))
            {
                employee.job.relDetail = dic["10502"].First();
            }
            else
            {
                errList.Add("Není vyplněn povinný údaj 10502");
            }
            #endregion

            #region JOB
            // These optional job items are set after relDetail and need no flag, since they are
            // strings.
            if (dic.ContainsKey("10526"))
            {
                employee.job.preplace = dic["10526"].First();
            }
            if (dic.ContainsKey("10527"))
            {
                employee.job.contractplace = dic["10527"].First();
            }
            if (dic.ContainsKey("10528"))
            {
                employee.job.cit = dic["10528"].First();
            }
            if (dic.ContainsKey("10529"))
            {
                employee.job.municode = dic["10529"].First();
            }
            #endregion

            // All messages gathered in errList for this form are turned into one text by
            // PopisChybRegzec; a null or empty result leaves err untouched.
            string errMessage = PopisChybRegzec(idForm, errList);
            if (!string.IsNullOrEmpty(errMessage))
            {
                // The first message is added without a separator and later ones are preceded by
                // CRLF; when last is false, a CRLF is also appended. Example: err "" with "A" and
                // last false gives "A\r\n"; a next call with "B" then gives "A\r\n\r\nB".
                if (string.IsNullOrEmpty(err))
                {
                    err += errMessage;
                }
                else
                {
                    err += "\r\n" + errMessage;
                }

                if (!last)
                {
                    err += "\r\n";
                }
            }

            // The employee is returned even when errors were recorded, so callers must inspect err
            // to know whether the record is complete.
            return employee;
        }
    }
}
