/*
 * Builds RegZec25 employee records for actions 6, 7 and 8 from a stored form, and collects a
 * readable list of the items that are missing. Each regzecA* method loads the form's
 * item-number/value pairs from jmhz_udaje into a dictionary and drops items with blank values. It
 * then copies the required and optional items into the nested client, comp and job objects, plus
 * forin for actions 6 and 7, and attaches the stored blobs from jmhz_prilohy. Missing items become
 * messages that PopisChybRegzec enriches with descriptions and locations from an embedded JSON
 * catalogue. The text is appended to err, which is passed by reference, so successive calls build
 * one combined message and the last flag controls the trailing separator.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Net.Mail;
using RestSharp;
using AlriDor;
using System.IO;
using Newtonsoft.Json;


namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        #region RegZec2024
        /// <summary>
        /// Builds an action 6 record. poradi becomes the sequence number, idForm selects the form
        /// rows and attachments, and err is the running message text. Missing items do not stop
        /// construction: the record is returned with those fields unset. A 10009 value that cannot
        /// be parsed makes DateTime.Parse throw FormatException.
        /// </summary>
        public RegZec25.employeeType regzecA6(int poradi, int idForm, bool last, ref string err)
        {
            List<string> errorList = new List<string>();

            // Rows are grouped by trimmed item number, so a number stored with padding still
            // matches the lookups below. An item with several rows keeps all of its values, and
            // each lookup below uses First().
            var employeeData = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString() + " AND hodnota IS NOT NULL")
                .ToList(new { cis_polozky = "", hodnota = "" })
                .GroupBy(x => x.cis_polozky.Trim())
                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // An item is dropped as a whole if any of its values is blank or whitespace, even when
            // another row for it holds text. For example, 10004 with values "X" and " " disappears
            // and is then reported as missing.
            var keysToRemove = employeeData.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            foreach (var key in keysToRemove){    employeeData.Remove(key);  }

            // dat is the local time at which the record is built, not a value from the form.
            RegZec25.employeeType employeeType = new RegZec25.employeeType() { sqnr = poradi.ToString(), act = "6", dat = DateTime.Now };

            if (employeeData.ContainsKey("10004")) { employeeType.dep = employeeData["10004"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10004"); }
            // fro is parsed with the current culture. froSpecified is set in both branches, so it
            // always states whether fro holds a form value.
            if (employeeData.ContainsKey("10009")) { employeeType.fro = DateTime.Parse(employeeData["10009"].First()); employeeType.froSpecified = true; } else { employeeType.froSpecified = false; errorList.Add("Není vyplněn povinný údaj 10009"); }
            RegZec25.clientType clientType = new RegZec25.clientType();
            if (employeeData.ContainsKey("10051")) { clientType.ikmpsv = employeeData["10051"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10051"); }              
            employeeType.client = clientType;

            RegZec25.compType compType = new RegZec25.compType();
            if (employeeData.ContainsKey("10221")) { compType.vs = employeeData["10221"].First(); } else { errorList.Add("Není vyplněn povinný údaja 10221"); }
            if (employeeData.ContainsKey("10120")) { compType.nam = employeeData["10120"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10120"); }
            employeeType.comp = compType;

            RegZec25.jobType jobType = new RegZec25.jobType();
            if (employeeData.ContainsKey("10228")) { jobType.oid = employeeData["10228"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10228"); }
            employeeType.job = jobType;

            // Items 10092, 10093 and 10099 are demanded whether or not the address block below is
            // checked.
            RegZec25.forinType forinType = new RegZec25.forinType();                                  
                if (employeeData.ContainsKey("10092")) { forinType.cur = employeeData["10092"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10092"); }
                if (employeeData.ContainsKey("10093")) { forinType.nam = employeeData["10093"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10093"); }
            // The street, number and city items are checked only when the form has at least one of
            // 10095 to 10099. Because 10099 is part of this condition, a form that holds only
            // 10099 still gets messages for 10095, 10098 and 10097.
            if (employeeData.ContainsKey("10095") || employeeData.ContainsKey("10096") || employeeData.ContainsKey("10097") || employeeData.ContainsKey("10098") || employeeData.ContainsKey("10099"))
            {

                // 10094 and 10096 are optional inside the block; without them the fields stay null
                // and no message is added.
                if (employeeData.ContainsKey("10094")) { forinType.str = employeeData["10094"].First(); }
                if (employeeData.ContainsKey("10095")) { forinType.num = employeeData["10095"].First(); } else { errorList.Add("Není vyplněn podmínečně povinný údaj 10095"); }
                if (employeeData.ContainsKey("10096")) { forinType.onum = employeeData["10096"].First(); }                                                                           
                if (employeeData.ContainsKey("10098")) { forinType.pnu = employeeData["10098"].First(); } else { errorList.Add("Není vyplněn podmínečně povinný údaj 10098"); }
                if (employeeData.ContainsKey("10097")) { forinType.cit = employeeData["10097"].First(); } else { errorList.Add("Není vyplněn podmínečně povinný údaj 10097"); }
            }
                if (employeeData.ContainsKey("10099")) { forinType.cnt = employeeData["10099"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10099"); }
                // 10100 and 10101 are optional for action 6.
                if (employeeData.ContainsKey("10100")) { forinType.id = employeeData["10100"].First(); }                                                                               
                if (employeeData.ContainsKey("10101")) { forinType.sec = employeeData["10101"].First(); }                                                                              
            employeeType.forin = forinType;

            var attachmentList = new List<RegZec25.attachsTypeAttach>();
            // All attachment rows of the form are read, whether or not any items were reported
            // missing.
            using (var reader = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (reader.Read())
                {
                    var na = reader["nazev"] as string;
                    var po = reader["popis"] as string;
                    // as int? yields null for a DBNull column and for any value that is not boxed
                    // as int, so such rows are skipped instead of failing a cast.
                    var id = reader["id_blobu"] as int?;

                    if (id.HasValue)
                    {
                        RegZec25.attachsTypeAttach attachsTypeAttach = new RegZec25.attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(id.Value),
                            name = na.SafeTrim(),
                            desc = po.SafeTrim()
                        };
                        attachmentList.Add(attachsTypeAttach);
                    }
                }
            }

            // With no attachments the record gets an empty array, not null.
            var attachmentSettings = attachmentList.ToArray();

            employeeType.attachs = attachmentSettings;

            // An empty errorList produces an empty string, so a complete form leaves err
            // unchanged.
            string error = PopisChybRegzec(idForm, errorList);
            if (!string.IsNullOrEmpty(error))
            {
                // A line break is inserted only when err already has text. Trace: a first call
                // with last false sets err to "E1\r\n", and a second call with last true then
                // gives "E1\r\n\r\nE2".
                if (string.IsNullOrEmpty(err)) { err = err + error; } else { err = err + "\r\n" + error; }
                // last marks the final record of a batch; every other call leaves a trailing line
                // break after its messages.
                if (!last) { err = err + "\r\n"; }
            }

            return employeeType;
        }

        /// <summary>
        /// Builds an action 7 record from the same items as regzecA6, except that 10100 is required
        /// here rather than optional.
        /// </summary>
        public RegZec25.employeeType regzecA7(int poradi, int idForm, bool last, ref string err)
        {
            List<string> errorList = new List<string>();

            // Unlike regzecA6, null values are not filtered in SQL and item numbers are grouped
            // untrimmed. The keys must therefore match the literal numbers exactly to be found.
            var employeeData = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString())
                .ToList(new { cis_polozky = "", hodnota = "" })
                .GroupBy(x => x.cis_polozky)
                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // IsNullOrWhiteSpace is true for null, so any item with a null row is dropped here and
            // then counts as missing.
            var keysToRemove = employeeData.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            foreach (var key in keysToRemove){  employeeData.Remove(key); }

            RegZec25.employeeType employeeType = new RegZec25.employeeType() { sqnr = poradi.ToString(), act = "7", dat = DateTime.Now };

            if (employeeData.ContainsKey("10004")) { employeeType.dep = employeeData["10004"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10004"); }
            if (employeeData.ContainsKey("10009")) { employeeType.fro = DateTime.Parse(employeeData["10009"].First()); employeeType.froSpecified = true; } else { employeeType.froSpecified = false; errorList.Add("Není vyplněn povinný údaj 10009"); }
            RegZec25.clientType clientType = new RegZec25.clientType();
            if (employeeData.ContainsKey("10051")) { clientType.ikmpsv = employeeData["10051"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10051"); }              
            employeeType.client = clientType;

            RegZec25.compType compType = new RegZec25.compType();
            if (employeeData.ContainsKey("10221")) { compType.vs = employeeData["10221"].First(); } else { errorList.Add("Není vyplněn povinný údaja 10221"); }
            if (employeeData.ContainsKey("10120")) { compType.nam = employeeData["10120"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10120"); }
            employeeType.comp = compType;

            RegZec25.jobType jobType = new RegZec25.jobType();
            if (employeeData.ContainsKey("10228")) { jobType.oid = employeeData["10228"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10228"); }
            employeeType.job = jobType;

            RegZec25.forinType forinType = new RegZec25.forinType();                                  
                if (employeeData.ContainsKey("10092")) { forinType.cur = employeeData["10092"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10092"); }
                if (employeeData.ContainsKey("10093")) { forinType.nam = employeeData["10093"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10093"); }
            // As in regzecA6, having any of 10095 to 10099 makes 10095, 10098 and 10097 mandatory.
            if (employeeData.ContainsKey("10095") || employeeData.ContainsKey("10096") || employeeData.ContainsKey("10097") || employeeData.ContainsKey("10098") || employeeData.ContainsKey("10099"))
            {

                if (employeeData.ContainsKey("10094")) { forinType.str = employeeData["10094"].First(); }
                if (employeeData.ContainsKey("10095")) { forinType.num = employeeData["10095"].First(); } else { errorList.Add("Není vyplněn podmínečně povinný údaj 10095"); }
                if (employeeData.ContainsKey("10096")) { forinType.onum = employeeData["10096"].First(); }                                                                           
                if (employeeData.ContainsKey("10098")) { forinType.pnu = employeeData["10098"].First(); } else { errorList.Add("Není vyplněn podmínečně povinný údaja 10098"); }
                if (employeeData.ContainsKey("10097")) { forinType.cit = employeeData["10097"].First(); } else { errorList.Add("Není vyplněn podmínečně povinný údaj 10097"); }
            }
                if (employeeData.ContainsKey("10099")) { forinType.cnt = employeeData["10099"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10099"); }
                // Unlike action 6, action 7 demands 10100.
                if (employeeData.ContainsKey("10100")) { forinType.id = employeeData["10100"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10100"); }
                if (employeeData.ContainsKey("10101")) { forinType.sec = employeeData["10101"].First(); }                                                                            
            employeeType.forin = forinType;

            var attachmentList = new List<RegZec25.attachsTypeAttach>();
            using (var reader = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (reader.Read())
                {
                    var na = reader["nazev"] as string;
                    var po = reader["popis"] as string;
                    var id = reader["id_blobu"] as int?;

                    if (id.HasValue)
                    {
                        RegZec25.attachsTypeAttach attachsTypeAttach = new RegZec25.attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(id.Value),
                            name = na.SafeTrim(),
                            desc = po.SafeTrim()
                        };
                        attachmentList.Add(attachsTypeAttach);
                    }
                }
            }

            var attachmentSettings = attachmentList.ToArray();

            employeeType.attachs = attachmentSettings;

            // Messages are merged into err with the same separator rules as in regzecA6.
            string error = PopisChybRegzec(idForm, errorList);
            if (!string.IsNullOrEmpty(error))
            {
                if (string.IsNullOrEmpty(err)) { err = err + error; } else { err = err + "\r\n" + error; }
                if (!last) { err = err + "\r\n"; }
            }

            return employeeType;
        }

        /// <summary>
        /// Builds an action 8 record. It has no fro date and no forin block; instead the job
        /// element carries the notstart flag taken from item 10226.
        /// </summary>
        public RegZec25.employeeType regzecA8(int poradi, int idForm, bool last, ref string err)
        {
            List<string> errorList = new List<string>();

            // Keys are trimmed and null values are filtered as in regzecA6.
            var employeeData = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString() + " AND hodnota IS NOT NULL")
                .ToList(new { cis_polozky = "", hodnota = "" })
                .GroupBy(x => x.cis_polozky.Trim())
                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            var keysToRemove = employeeData.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            foreach (var key in keysToRemove){   employeeData.Remove(key); }

            RegZec25.employeeType employeeType = new RegZec25.employeeType() { sqnr = poradi.ToString(), act = "8", dat = DateTime.Now };

            // Action 8 requires 10004, 10051, 10221, 10120, 10228 and 10226.
            if (employeeData.ContainsKey("10004")) { employeeType.dep = employeeData["10004"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10004"); }
            RegZec25.clientType clientType = new RegZec25.clientType();
            if (employeeData.ContainsKey("10051")) { clientType.ikmpsv = employeeData["10051"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10051"); }              
            employeeType.client = clientType;

            RegZec25.compType compType = new RegZec25.compType();
            if (employeeData.ContainsKey("10221")) { compType.vs = employeeData["10221"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10221"); }
            if (employeeData.ContainsKey("10120")) { compType.nam = employeeData["10120"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10120"); }
            employeeType.comp = compType;

            RegZec25.jobType jobType = new RegZec25.jobType();
            if (employeeData.ContainsKey("10228")) { jobType.oid = employeeData["10228"].First(); } else { errorList.Add("Není vyplněn povinný údaj 10228"); }

            // 10226 must be exactly "A" or "N" after trimming, and the comparison is
            // case-sensitive. Any other value, such as "a", is handled like a missing item:
            // notstartSpecified stays false and the 10226 message is added.
            if (employeeData.ContainsKey("10226") && employeeData["10226"].First() == "A") { jobType.notstart = RegZec25.simpleLType.A ; jobType.notstartSpecified = true; }else if(employeeData.ContainsKey("10226") && employeeData["10226"].First() == "N"){ jobType.notstart = RegZec25.simpleLType.N; jobType.notstartSpecified = true; }else { jobType.notstartSpecified = false; errorList.Add("Není vyplněn povinný údaj 10226"); }
            employeeType.job = jobType;

            // Attachments are loaded the same way as for actions 6 and 7.
            var attachmentList = new List<RegZec25.attachsTypeAttach>();
            using (var reader = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (reader.Read())
                {
                    var na = reader["nazev"] as string;
                    var po = reader["popis"] as string;
                    var id = reader["id_blobu"] as int?;

                    if (id.HasValue)
                    {
                        RegZec25.attachsTypeAttach attachsTypeAttach = new RegZec25.attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(id.Value),
                            name = na.SafeTrim(),
                            desc = po.SafeTrim()
                        };
                        attachmentList.Add(attachsTypeAttach);
                    }
                }
            }

            var attachmentSettings = attachmentList.ToArray();

            employeeType.attachs = attachmentSettings;

            string error = PopisChybRegzec(idForm, errorList);
            if (!string.IsNullOrEmpty(error))
            {
                if (string.IsNullOrEmpty(err)) { err = err + error; } else { err = err + "\r\n" + error; }
                if (!last) { err = err + "\r\n"; }
            }

            return employeeType;
        }

        /// <summary>
        /// Turns the raw missing-item messages into one text with one line per message, each
        /// followed by the item's description and location from the embedded catalogue. Returns an
        /// empty string for an empty list.
        /// </summary>
        public string PopisChybRegzec(int idForm,  List<string> errorList)
        {
          
            string errorMessage = "";

            var os_cislo = SqlPrikaz.ExecuteScalar<decimal>("SELECT os_cislo FROM jmhz_formulare WHERE id_formulare = " + idForm.ToString());

            string polozkyJew;
            // The catalogue is read from the assembly's embedded JSON resource and deserialized on
            // every call.
            using (StreamReader reader = new StreamReader(EmbeddedFile.GetStream("AlriDor.Resources.Položky_RegZec.json", null))) {polozkyJew = reader.ReadToEnd();}
            var polozky = JsonConvert.DeserializeObject<List<PolozkaRegZec>>(polozkyJew);

            if (errorList.Count > 0)
            {
                foreach (string item in errorList)
                {
                    // The item number is the five characters that start at the first "10" in the
                    // message. For example, "Není vyplněn povinný údaj 10004" yields "10004".
                    // Every message must therefore contain its number with no earlier "10";
                    // otherwise Substring throws or picks the wrong text.
                    string cisPolozky = item.Substring(item.IndexOf("10"), 5);
                    // Every number must exist in the catalogue. FirstOrDefault returns null for an
                    // unknown one, and the property reads below would then throw
                    // NullReferenceException.
                    PolozkaRegZec polozkaRegzec = polozky.FirstOrDefault(x => x.CisPolozky == cisPolozky);

                    // Lines are joined with CRLF, and each takes the form "message - description [
                    // location ] ", including the trailing space.
                    if (string.IsNullOrEmpty(errorMessage)) { errorMessage = errorMessage + item  + " - " + polozkaRegzec.PopisPolozky + " [ " + polozkaRegzec.Umisteni + " ] "; } else { errorMessage = errorMessage + "\r\n" + item + " - " + polozkaRegzec.PopisPolozky + " [ " + polozkaRegzec.Umisteni + " ] "; }
                }
            }          


            return errorMessage;
        }
        #endregion
    }
}
