/*
 * Builds a zipped XML batch of employee records from forms stored in the database.
 * CreateRegzecBSForm reads each form's data scenario from jmhz_formulare and hands the form to
 * regzec101, regzec102 or regzec103. Each of these loads the form's items from jmhz_udaje into a
 * dictionary keyed by item number, fills one RegZec27.employeeType, and appends its validation
 * text to the shared err string passed by ref. Records are numbered from 1 in the order of idForm.
 * Only when err is still empty after every form is the regzecType serialized to UTF-8 XML and
 * zipped; otherwise the result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.Data;
using System.Data;
using AlriDor.Extensions;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace AlriDor.CSSZKomunikace.Submissions
{
    /// <summary>
    /// Has no fields, so each call depends only on its arguments and the database.
    /// </summary>
    public class bJMHZ
    {
        /// <summary>
        /// Clears err and passes everything to CreateRegzecBSForm, so the bytes and the error text
        /// both come from that method.
        /// </summary>
        public byte[] CreateRegzecBS(Int32[] idForm, string fileName, out string err)
        {
            err = "";
            return CreateRegzecBSForm(idForm, fileName, out err);
        }
        /// <summary>
        /// Returns the zip bytes, or null when any form produced validation text; err then holds
        /// the joined messages. An unknown scenario or an unparseable date throws and ends the
        /// whole batch. With an empty idForm, err stays empty and a document with an empty
        /// employees array is still serialized and zipped.
        /// </summary>
        public byte[] CreateRegzecBSForm(Int32[] idForm, string fileName, out string err)
        {
            string xmldata = "";
            // Serves both as the record's sqnr and as its array index (poradove - 1). For example,
            // the third id gets sqnr "3" and is stored in employees[2].
            int poradove = 1;
            err = "";
            // Each builder receives this flag, and it decides whether a trailing "\r\n" follows
            // that form's message block. It stays false in this loop, so every non-empty block
            // ends with a line break.
            bool last = false; //bool is last form
            byte[] data = null;
            // The vendor header is assigned directly to regzec.VENDOR before any employee is
            // built. The comments below give the reason it is not added any other way.
            RegZec27.regzecType regzec = new RegZec27.regzecType();
            RegZec27.regzecTypeVENDOR header = new RegZec27.regzecTypeVENDOR();
            header.productName = "AlriDor";
            header.productVersion = Globals.Verze;
            regzec.VENDOR = header;
            // Sized to idForm.Length, and each slot is filled in loop order, so the array has no
            // gaps unless the loop throws.
            RegZec27.employeeType[] employees = new RegZec27.employeeType[idForm.Length];

            foreach (var id in idForm)
            {
                ParametryPrikazu pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("id_formulare", DbType.Int32, id));

                // The trimmed datovy_scenar string chooses the builder. The comparison is an exact
                // string match, so "101" matches but "0101" falls through to the exception.
                string datovyScenar = SqlPrikaz.ExecuteScalarString("SELECT datovy_scenar FROM jmhz_formulare WHERE id_formulare = @id_formulare", pars).SafeTrim(); ;
                RegZec27.employeeType employee = new RegZec27.employeeType();

                // All three builders share poradove, last and err. err is passed by ref so that
                // each form's messages add to the text left by earlier forms.
                switch (datovyScenar)
                {
                    case "101":
                        employee = regzec101(poradove, id, last, ref err);
                        break;

                    case "102":
                        employee = regzec102(poradove, id, last, ref err);
                        break;

                    case "103":
                        employee = regzec103(poradove, id, last, ref err);
                        break;

                    default:
                        // Throwing stops the batch at the first unknown scenario. No partial array
                        // is serialized.
                        throw new Exception("Neznámý datový scénář: " + datovyScenar);
                }

                // The record is stored even if its builder reported errors. Whether anything is
                // produced is decided only by err after the loop.
                employees[poradove - 1] = employee;
                poradove++;
            }

            // A single message from any form blocks output for the whole batch.
            if (string.IsNullOrEmpty(err))
            {
                //hlavička zdola nejde se serializovat, musí se do ní přímo přistupovat
                //header nemůžeme přidat jako pole hlavičky - header se nevytvoří
                regzec.employees = employees;
                XmlSerializer x = new XmlSerializer(typeof(RegZec27.regzecType));
                MemoryStream memoryStream = new MemoryStream();
                // UTF8Encoding(false) writes no byte-order mark, the XML declaration is kept, and
                // the output is indented.
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = false, Indent = true };
                // Disposing the writer flushes its buffer into memoryStream. Without the using
                // block, ToArray could return incomplete XML.
                using (XmlWriter xw = XmlWriter.Create(memoryStream, xmlWriterSettings))
                {
                    x.Serialize(xw, regzec);
                }
                // Decoding and then re-encoding as UTF-8 gives the same bytes the writer produced,
                // because no byte-order mark was written.
                xmldata = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
                data = System.Text.Encoding.UTF8.GetBytes(xmldata);

                // Passed by ref into CreateZipArchive. Any value written back to it is not read
                // afterward.
                var extension = "xml";
                //Data pro export
                data = data.CreateZipArchive(fileName, ref extension);
            }
            else
            {
                // Clears both values so the caller gets null and only err describes the failure.
                xmldata = "";
                data = null;
            }

            return data;
        }

        /// <summary>
        /// Builds one record with act "1" from form idForm. Every required item that is missing
        /// adds a message to chybove_hlasky, and the record is still returned. poradi becomes sqnr,
        /// and last only affects the separator added to err.
        /// </summary>
        public RegZec27.employeeType regzec101(int poradi, int idForm, bool last, ref string err)
        {
            List<string> chybove_hlasky = new List<string>();
            // Reads only rows whose hodnota is not null and groups them by trimmed cis_polozky.
            // Each key keeps all of its trimmed values, for example one per repeated set, and most
            // fields below read only First().
            Dictionary<string, List<string>> formData = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString() + " AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky.Trim()).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            //Pojišťovna už vrací chybu, pokud vstup obsahuje klíče s hodnotami "" a null, przniejsi solution je odstranit klíče nesoucí hodnotu ""
            var keysToRemove = formData.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            // Removes the whole key if any of its values is blank. For example, 10009 with values
            // "2024-01-01" and " " disappears entirely and is then reported as not filled.
            foreach (var key in keysToRemove) formData.Remove(key);

            RegZec27.employeeType employee = new RegZec27.employeeType();
            employee.sqnr = poradi.ToString();
            employee.act = "1"; // Hardcode act, aby nedoslo k problemum pri provadeni opravnene zadosti

            if (formData.ContainsKey("10009"))
            {
                // DateTime.Parse uses the current culture. Text it cannot read throws
                // FormatException, which propagates out of CreateRegzecBSForm.
                employee.fro = DateTime.Parse(formData["10009"].First());
                // XmlSerializer writes a value-type member only when its matching ...Specified
                // flag is true, so a false flag leaves the element out.
                employee.froSpecified = true;
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10009");
                employee.froSpecified = false;
            }
            //dat pridano sajfro tuto, jen v documentaci je jinde
            employee.dat = DateTime.Now;

            // The client parts (name, birth, taxidrezid, rdr) are filled first, and the client is
            // attached near the end, so its emptiness check sees all of them.
            RegZec27.clientType client = new RegZec27.clientType();

            if (formData.ContainsKey("10057"))
            {
                client.bno = formData["10057"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10057");
            }

            if (formData.ContainsKey("10051"))
            {
                client.ikmpsv = formData["10051"].First();
            }

            RegZec27.nameType name = new RegZec27.nameType();

            //Jmeno nebude v scenari 102
            if (formData.ContainsKey("10053"))
            {
                name.sur = formData["10053"].First();
            }
            if (formData.ContainsKey("10054"))
            {
                name.fir = formData["10054"].First();
            }
            // A sub-element is attached only when the helper finds at least one XML property set.
            // Otherwise the parent member stays unset and is not written.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(name))
            {
                client.name = name;
            }
            //counnected to code above for CZ, else part
            else if (string.IsNullOrEmpty(client.bno) && string.IsNullOrEmpty(client.ikmpsv))
            {
                chybove_hlasky.Add("Pokud není vyplněno RČ(10057) a IKMPSV(10051), položky jméno(10054) a příjmení(10053) jsou povinné.");
            }

            RegZec27.birthType birth = new RegZec27.birthType();

            if (formData.ContainsKey("10056"))
            {
                birth.dat = DateTime.Parse(formData["10056"].First());
                birth.datSpecified = true;
            }
            else
            {
                // The birth date follows the same rule as the name. It is required only when
                // neither 10057 nor 10051 was filled.
                birth.datSpecified = false;
                //connected to cod above for CZ, else part
                if (string.IsNullOrEmpty(client.bno) && string.IsNullOrEmpty(client.ikmpsv))
                {
                    chybove_hlasky.Add("Pokud není vyplněno RČ(10057) a IKMPSV(10051), položka datum narození(10056) je povinná");
                }
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(birth))
            {
                client.birth = birth;
            }

            RegZec27.compType comp = new RegZec27.compType();

            // comp.vs comes from 10221. That item is required in all three scenarios.
            if (formData.ContainsKey("10221"))
            {
                comp.vs = formData["10221"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10221");
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(comp))
            {
                employee.comp = comp;
            }

            RegZec27.inshType insh = new RegZec27.inshType();

            // The insurer number from 10102 is optional. insh is attached only when that number is
            // present.
            if (formData.ContainsKey("10102"))
            {
                insh.cnr = formData["10102"].First();
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(insh))
            {
                employee.insh = insh;
            }

            RegZec27.factType fact = new RegZec27.factType();
            RegZec27.factTypeHealtrest healtrest = new RegZec27.factTypeHealtrest();

            if (formData.ContainsKey("10085"))
            {
                healtrest.type = formData["10085"].First();
            }
            // 10086 is required only when 10085 produced a non-empty type. Without a type, a 10086
            // value is not read at all.
            if (!string.IsNullOrEmpty(healtrest.type))
            {
                if (formData.ContainsKey("10086"))
                {
                    healtrest.fro = DateTime.Parse(formData["10086"].First());
                    healtrest.froSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Pokud je vyplněn typ zdravotního omezení(10085), položka zdravotní omezení přiznané od(10086) je povinná");
                    healtrest.froSpecified = false;
                }
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
            {
                fact.healtrest = healtrest;
            }

            // The ZTP value is read only when a health-restriction type exists and 10090 is
            // present. Contains here is a substring test on one string, and "A" is checked first,
            // so a value such as "AN" gives A. A value with neither letter adds a message.
            if (!string.IsNullOrEmpty(healtrest.type) && formData.ContainsKey("10090"))
            {

                if (formData["10090"].First().Contains("A"))
                {
                    fact.ztp = RegZec27.simpleLType.A;
                    fact.ztpSpecified = true;
                }
                else if (formData["10090"].First().Contains("N"))
                {
                    fact.ztp = RegZec27.simpleLType.N;
                    fact.ztpSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Pokud je vyplněn typ zdravotního omezení(10085), položka držitel karty ZTP/P(10090) je povinná.");
                    fact.ztpSpecified = false;
                }
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
            {
                employee.fact = fact;
            }

            RegZec27.taxidrezidType taxidrezid = new RegZec27.taxidrezidType();

            // 10068 is required. Once it is present, 10459 becomes required too (see below).
            if (formData.ContainsKey("10068"))
            {
                taxidrezid.stat = formData["10068"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10068");
            }

            // When stat is missing, statchang is marked unspecified, so no change date is written.
            if (!string.IsNullOrEmpty(taxidrezid.stat))
            {
                if (formData.ContainsKey("10459"))
                {
                    taxidrezid.statchang = DateTime.Parse(formData["10459"].First());
                    taxidrezid.statchangSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10459");
                    taxidrezid.statchangSpecified = false;
                }
            }
            else
            {
                taxidrezid.statchangSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezid))
            {
                client.taxidrezid = taxidrezid;
            }

            RegZec27.rdrType rdr = new RegZec27.rdrType();

            if (formData.ContainsKey("10519"))
            {
                // Street (10519) and 10521 are copied whatever the residence state is.
                rdr.str = formData["10519"].First();
            }

            if (formData.ContainsKey("10521"))
            {
                rdr.onum = formData["10521"].First();
            }

            // formData["10068"] is a list, so Contains("CZ") needs a value that is exactly "CZ".
            // Any other state code makes 10520 and 10522 to 10524 required.
            if (formData.ContainsKey("10068") && !formData["10068"].Contains("CZ"))
            {
                if (formData.ContainsKey("10520"))
                {
                    rdr.num = formData["10520"].First();
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10520");
                }

                if (formData.ContainsKey("10522"))
                {
                    rdr.pnu = formData["10522"].First();
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10522");
                }

                if (formData.ContainsKey("10523"))
                {
                    rdr.cit = formData["10523"].First();
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10523");
                }

                if (formData.ContainsKey("10524"))
                {
                    rdr.cnt = formData["10524"].First();
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10524");
                }

            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(rdr))
            {
                client.rdr = rdr;
            }

            RegZec27.jobType job = new RegZec27.jobType();

            // The contract start date from 10227 is required in this scenario.
            if (formData.ContainsKey("10227"))
            {
                job.contractfro = DateTime.Parse(formData["10227"].First());
                job.contractfroSpecified = true;
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10227");
                job.contractfroSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(job))
            {
                employee.job = job;
            }

            // Attached last, after taxidrezid and rdr were added to client.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(client))
            {
                employee.client = client;
            }



            RegZec2025 data = new RegZec2025();

            string data101file;

            // Receives the form id and all collected messages. Only non-empty text it returns is
            // added to err.
            data101file = data.PopisChybRegzec(idForm, chybove_hlasky);

            if (!string.IsNullOrEmpty(data101file))
            {
                // The first block is added without a leading break, and later blocks are prefixed
                // with "\r\n". With last false, blocks "A" and "B" give "A\r\n", then
                // "A\r\n\r\nB\r\n".
                if (string.IsNullOrEmpty(err))
                {
                    err += data101file;
                }
                else
                {
                    err += "\r\n" + data101file;
                }
                if (!last)
                {
                    err += "\r\n";
                }
            }

            // The record is returned even when messages were added. The caller decides from err
            // whether to serialize.
            return employee;
        }

        /// <summary>
        /// Builds one record with act "2". Items 10009, 10051, 10221, 10228, 10224, 10525, 10377
        /// and 10381 are required. No name, birth, fact or residence data is set.
        /// </summary>
        public RegZec27.employeeType regzec102(int poradi, int idForm, bool last, ref string err)
        {
            List<string> chybove_hlasky = new List<string>();
            // Loads items the same way as regzec101. Keys that have any blank value are removed
            // afterward.
            Dictionary<string, List<string>> formData = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString() + " AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky.Trim()).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            //Pojišťovna už vrací chybu, pokud vstup obsahuje klíče s hodnotami "" a null, przniejsi solution je odstranit klíče nesoucí hodnotu ""
            var keysToRemove = formData.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            foreach (var key in keysToRemove) formData.Remove(key);

            RegZec27.employeeType employee = new RegZec27.employeeType();
            employee.sqnr = poradi.ToString();
            employee.act = "2";
            if (formData.ContainsKey("10009"))
            {
                employee.fro = DateTime.Parse(formData["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10009");
                employee.froSpecified = false;
            }
            //dat pridano tuto, jen v documentace je jinde
            employee.dat = DateTime.Now;

            RegZec27.clientType client = new RegZec27.clientType();

            // In this scenario the client is identified only by 10051, which is required.
            if (formData.ContainsKey("10051"))
            {
                client.ikmpsv = formData["10051"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10051");
            }

            RegZec27.compType comp = new RegZec27.compType();

            if (formData.ContainsKey("10221"))
            {
                comp.vs = formData["10221"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10221");
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(comp))
            {
                employee.comp = comp;
            }

            RegZec27.jobType job = new RegZec27.jobType();
            // job.oid (10228) and job.to (10224) are both required here.
            if (formData.ContainsKey("10228"))
            {
                job.oid = formData["10228"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10228");
            }
            if (formData.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(formData["10224"].First());
                job.toSpecified = true;
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10224");
                job.toSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(job))
            {
                employee.job = job;
            }

            RegZec27.unemplcompType unemplcomp = new RegZec27.unemplcompType();

            if (formData.ContainsKey("10525"))
            {
                unemplcomp.typeempl = formData["10525"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10525");
            }

            List<RegZec27.unemplcompTypePensionperiod> pensionperiod = new List<RegZec27.unemplcompTypePensionperiod>();

            // Runs once per value stored under 10386 and does not run at all if that key is
            // missing. For example, two 10386 values give sets 1 and 2. Each set's pair is read
            // again from jmhz_udaje by sada, so these strings are not trimmed or filtered like
            // formData.
            for (int i = 1; formData.ContainsKey("10386") && i <= formData["10386"].Count(); i++)
            {
                string query10386 = string.Format("SELECT hodnota FROM jmhz_udaje WHERE id_formulare = {0} AND cis_polozky = 10386 AND sada = {1}", idForm, i);
                string query10387 = string.Format("SELECT hodnota FROM jmhz_udaje WHERE id_formulare = {0} AND cis_polozky = 10387 AND sada = {1}", idForm, i);
                string formData10386 = SqlPrikaz.ExecuteScalarString(query10386);
                string formData10387 = SqlPrikaz.ExecuteScalarString(query10387);
                RegZec27.unemplcompTypePensionperiod period = new RegZec27.unemplcompTypePensionperiod();

                if (formData.ContainsKey("10386"))
                {
                    // Parses the set's own database value, not formData. An unparseable or missing
                    // set value is handled by DateTime.Parse, which throws on text it cannot read.
                    period.fro = DateTime.Parse(formData10386);
                    period.froSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10386 v sadě " + i);
                    period.froSpecified = false;
                }

                if (formData.ContainsKey("10387"))
                {
                    period.to = DateTime.Parse(formData10387);
                    period.toSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Není vyplněn povinný údaj 10387 v sadě " + i);
                    period.toSpecified = false;
                }


                // A period is kept only if at least one of its dates was set.
                if (!XmlReflection.AreAllXmlPropertiesEmpty(period))
                {
                    pensionperiod.Add(period);
                }
            }

            // pensionperiod is assigned only when at least one period was collected, so an empty
            // array is never serialized.
            if (pensionperiod.Count != 0 && pensionperiod != null)
            {
                unemplcomp.pensionperiod = pensionperiod.ToArray();
            }

            if (formData.ContainsKey("10377"))
            {
                unemplcomp.avgmonear = formData["10377"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10377");
            }

            if (formData.ContainsKey("10381"))
            {
                unemplcomp.rsnterrel = formData["10381"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10381");
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcomp))
            {
                employee.unemplcomp = unemplcomp;
            }

            // The client is attached after unemplcomp. Here its only possible content is ikmpsv.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(client))
            {
                employee.client = client;
            }

            RegZec2025 data = new RegZec2025();

            string data101file;


            data101file = data.PopisChybRegzec(idForm, chybove_hlasky);

            if (!string.IsNullOrEmpty(data101file))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += data101file;
                }
                else
                {
                    err += "\r\n" + data101file;
                }
                if (!last)
                {
                    err += "\r\n";
                }
            }
            return employee;
        }

        /// <summary>
        /// Builds one record with act "3". Only 10009, 10051 and 10221 are always required. Other
        /// checks depend on values that are present, such as a health-restriction type, a residence
        /// state, or residence-address items.
        /// </summary>
        public RegZec27.employeeType regzec103(int poradi, int idForm, bool last, ref string err)
        {
            List<string> chybove_hlasky = new List<string>();
            // Loads items the same way as the other builders. A key with any blank value counts as
            // not filled.
            Dictionary<string, List<string>> formData = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString() + " AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky.Trim()).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            //Pojišťovna už vrací chybu, pokud vstup obsahuje klíče s hodnotami "" a null, przniejsi solution je odstranit klíče nesoucí hodnotu ""
            var keysToRemove = formData.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            foreach (var key in keysToRemove) formData.Remove(key);

            RegZec27.employeeType employee = new RegZec27.employeeType();
            employee.sqnr = poradi.ToString();
            employee.act = "3";
            if (formData.ContainsKey("10009"))
            {
                employee.fro = DateTime.Parse(formData["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10009");
                employee.froSpecified = false;
            }
            //add to this, but in documentation it's diifrently
            employee.dat = DateTime.Now;

            RegZec27.clientType client = new RegZec27.clientType();

            if (formData.ContainsKey("10051"))
            {
                client.ikmpsv = formData["10051"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10051");
            }

            RegZec27.nameType name = new RegZec27.nameType();

            //Jmeno nebude v scenari 102
            if (formData.ContainsKey("10053"))
            {
                name.sur = formData["10053"].First();
            }
            if (formData.ContainsKey("10054"))
            {
                name.fir = formData["10054"].First();
            }
            // Name and birth date are optional here. Unlike regzec101, their absence never adds a
            // message.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(name))
            {
                client.name = name;
            }

            RegZec27.birthType birth = new RegZec27.birthType();

            if (formData.ContainsKey("10056"))
            {
                birth.dat = DateTime.Parse(formData["10056"].First());
                birth.datSpecified = true;
            }
            else
            {
                birth.datSpecified = false;
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(birth))
            {
                client.birth = birth;
            }

            RegZec27.compType comp = new RegZec27.compType();
            if (formData.ContainsKey("10221"))
            {
                comp.vs = formData["10221"].First();
            }
            else
            {
                chybove_hlasky.Add("Není vyplněn povinný údaj 10221");
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(comp))
            {
                employee.comp = comp;
            }

            // job is created here but attached only near the end, after contractfro (10227) is
            // also read. Both of its dates are optional.
            RegZec27.jobType job = new RegZec27.jobType();

            if (formData.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(formData["10224"].First());
                job.toSpecified = true;
            }
            RegZec27.inshType insh = new RegZec27.inshType();

            if (formData.ContainsKey("10102"))
            {
                insh.cnr = formData["10102"].First();
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(insh))
            {
                employee.insh = insh;
            }

            RegZec27.unemplcompType unemplcomp = new RegZec27.unemplcompType();

            // The employment type 10525 is optional in this scenario.
            if (formData.ContainsKey("10525"))
            {
                unemplcomp.typeempl = formData["10525"].First();
            }

            List<RegZec27.unemplcompTypePensionperiod> pensionperiod = new List<RegZec27.unemplcompTypePensionperiod>();

            // Uses the same per-set reading as regzec102, but a missing date adds no message here.
            for (int i = 1; formData.ContainsKey("10386") && i <= formData["10386"].Count(); i++)
            {
                string query10386 = string.Format("SELECT hodnota FROM jmhz_udaje WHERE id_formulare = {0} AND cis_polozky = 10386 AND sada = {1}", idForm, i);
                string query10387 = string.Format("SELECT hodnota FROM jmhz_udaje WHERE id_formulare = {0} AND cis_polozky = 10387 AND sada = {1}", idForm, i);
                string formData10386 = SqlPrikaz.ExecuteScalarString(query10386);
                string formData10387 = SqlPrikaz.ExecuteScalarString(query10387);
                RegZec27.unemplcompTypePensionperiod period = new RegZec27.unemplcompTypePensionperiod();

                if (formData.ContainsKey("10386"))
                {
                    period.fro = DateTime.Parse(formData10386);
                    period.froSpecified = true;
                }
                else
                {
                    period.froSpecified = false;
                }

                if (formData.ContainsKey("10387"))
                {
                    period.to = DateTime.Parse(formData10387);
                    period.toSpecified = true;
                }
                else
                {
                    period.toSpecified = false;
                }

                if (!XmlReflection.AreAllXmlPropertiesEmpty(period))
                {
                    pensionperiod.Add(period);
                }
            }

            // As in regzec102, the period array is assigned only when at least one period exists.
            if(pensionperiod.Count != 0 && pensionperiod != null) 
            {
                unemplcomp.pensionperiod = pensionperiod.ToArray();
            }


            if (formData.ContainsKey("10377"))
            {
                unemplcomp.avgmonear = formData["10377"].First();
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(unemplcomp))
            {
                employee.unemplcomp = unemplcomp;
            }

            RegZec27.factType fact = new RegZec27.factType();
            RegZec27.factTypeHealtrest healtrest = new RegZec27.factTypeHealtrest();

            if (formData.ContainsKey("10085"))
            {
                healtrest.type = formData["10085"].First();
            }
            // When a type is present, 10086 is required and the end date 10087 is optional.
            if (!string.IsNullOrEmpty(healtrest.type))
            {
                if (formData.ContainsKey("10086"))
                {
                    healtrest.fro = DateTime.Parse(formData["10086"].First());
                    healtrest.froSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Pokud je vyplněna položka Typ zdravotního omezení(10085), položka Zdravotní omezení přiznané od(10086) je povinná.");
                    healtrest.froSpecified = false;
                }


                if (formData.ContainsKey("10087"))
                {
                    healtrest.to = DateTime.Parse(formData["10087"].First());
                    healtrest.toSpecified = true;
                }
                else
                {
                    healtrest.toSpecified = false;
                }
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(healtrest))
            {
                fact.healtrest = healtrest;
            }

            // Contains here runs on the list of values, so only an exact "A" or "N" matches,
            // unlike the substring test in regzec101. If neither matches, a message is added only
            // when a health-restriction type exists.
            if (formData.ContainsKey("10090") && formData["10090"].Contains("A"))
            {
                fact.ztp = RegZec27.simpleLType.A;
                fact.ztpSpecified = true;
            }
            else if (formData.ContainsKey("10090") && formData["10090"].Contains("N"))
            {
                fact.ztp = RegZec27.simpleLType.N;
                fact.ztpSpecified = true;
            }
            else
            {
                fact.ztpSpecified = false;
                if (!string.IsNullOrEmpty(healtrest.type))
                {
                    chybove_hlasky.Add("Pokud je vyplněna položka Typ zdravotního omezení(10085), Držitel karty ZTP/P(10085) je povinná");
                }
            }
            if (!XmlReflection.AreAllXmlPropertiesEmpty(fact))
            {
                employee.fact = fact;
            }

            RegZec27.taxidrezidType taxidrezid = new RegZec27.taxidrezidType();

            if (formData.ContainsKey("10068"))
            {
                taxidrezid.stat = formData["10068"].First();
            }

            // Once a residence state is given, the change date 10459 becomes required.
            if (!string.IsNullOrEmpty(taxidrezid.stat))
            {
                if (formData.ContainsKey("10459"))
                {
                    taxidrezid.statchang = DateTime.Parse(formData["10459"].First());
                    taxidrezid.statchangSpecified = true;
                }
                else
                {
                    chybove_hlasky.Add("Pokud je vyplněna položka Kód státu rezidenství(10068), položka Platnost změny kódu státu rezidenství od(10459) je povinná.");
                    taxidrezid.statchangSpecified = false;
                }
            }
            else
            {
                taxidrezid.statchangSpecified = false;
            }

            if (!XmlReflection.AreAllXmlPropertiesEmpty(taxidrezid))
            {
                client.taxidrezid = taxidrezid;
            }

            // A foreign residence address is built only when the state is not exactly "CZ" and at
            // least one of 10519 to 10524 is present. Then 10520 and 10522 to 10524 become
            // required. With "CZ" or no 10068, rdr is never set here.
            if (formData.ContainsKey("10068") && !formData["10068"].Contains("CZ"))
            {

                if (formData.ContainsKey("10519") || formData.ContainsKey("10520") || formData.ContainsKey("10521") || formData.ContainsKey("10522") || formData.ContainsKey("10523") || formData.ContainsKey("10524"))
                {
                    RegZec27.rdrType rdr = new RegZec27.rdrType();

                    if (formData.ContainsKey("10519"))
                    {
                        rdr.str = formData["10519"].First();
                    }

                    if (formData.ContainsKey("10520"))
                    {
                        rdr.num = formData["10520"].First();
                    }
                    else
                    {
                        chybove_hlasky.Add("Není vyplněn povinný údaj 10520");
                    }

                    if (formData.ContainsKey("10521"))
                    {
                        rdr.onum = formData["10521"].First();
                    }

                    if (formData.ContainsKey("10522"))
                    {
                        rdr.pnu = formData["10522"].First();
                    }
                    else
                    {
                        chybove_hlasky.Add("Není vyplněn povinný údaj 10522");
                    }

                    if (formData.ContainsKey("10523"))
                    {
                        rdr.cit = formData["10523"].First();
                    }
                    else
                    {
                        chybove_hlasky.Add("Není vyplněn povinný údaj 10523");
                    }

                    if (formData.ContainsKey("10524"))
                    {
                        rdr.cnt = formData["10524"].First();
                    }
                    else
                    {
                        chybove_hlasky.Add("Není vyplněn povinný údaj 10524");
                    }

                    if (!XmlReflection.AreAllXmlPropertiesEmpty(rdr))
                    {
                        client.rdr = rdr;
                    }
                }
            }

            if (formData.ContainsKey("10227"))
            {
                job.contractfro = DateTime.Parse(formData["10227"].First());
                job.contractfroSpecified = true;
            }
            else
            {
                job.contractfroSpecified = false;
            }

            // Attached only now, so both job.to from 10224 and contractfro from 10227 are
            // included.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(job))
            {
                employee.job = job;
            }

            // Attached last so that name, birth, taxidrezid and rdr are all included in the
            // emptiness check.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(client))
            {
                employee.client = client;
            }

            RegZec2025 data = new RegZec2025();

            string data101file;


            data101file = data.PopisChybRegzec(idForm, chybove_hlasky);

            // Messages are joined into err exactly as in regzec101: a break before every block
            // except the first, and a trailing break while last is false.
            if (!string.IsNullOrEmpty(data101file))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += data101file;
                }
                else
                {
                    err += "\r\n" + data101file;
                }
                if (!last)
                {
                    err += "\r\n";
                }
            }
            return employee;
        }

    }
}
