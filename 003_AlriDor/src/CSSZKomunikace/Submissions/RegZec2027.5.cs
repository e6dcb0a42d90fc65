/*
 * Builds one employee record for a submission from the item values and attachments stored for a
 * form. Missing mandatory items are collected as messages and appended to the caller's error
 * string rather than stopping the build. The method first reads and filters the items, then fills
 * the nested client, comp and job objects. It then loads the attachments, adds unemplcomp only
 * when its conditions hold, and finally has RegZec2025 format the collected messages.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027 {
        public RegZec27.employeeType regzecA2SPEC(int poradi, int idForm, bool last, ref string err) {
            var chyby = new List<string>();
            // Loads every item row of the form and groups the rows by item code, each code mapped
            // to its list of trimmed values; duplicate codes keep all their values, but later
            // steps read only the first.
            var polozky = SqlPrikaz.ExecuteCommand($@"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}").ToList(new { cis_polozky = "", hodnota = "" }).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // A code with any blank or null value is removed entirely, so it then counts as
            // missing and produces an error message below.
            var deleteList = polozky.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();
            foreach (var item in deleteList) {
                polozky.Remove(item);
            }

            // sqnr carries the caller's position (poradi 3 gives "3"), act is fixed to "2" and dat
            // is the current local time.
            var person = new RegZec27.employeeType {
                sqnr = poradi.ToString(),
                act = "2",
                dat = DateTime.Now
            };

            if (polozky.ContainsKey("10004"))
                person.dep = polozky["10004"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10004");

            var client = new RegZec27.clientType();
            if (polozky.ContainsKey("10051"))
                client.ikmpsv = polozky["10051"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10051");
            person.client = client;

            var comp = new RegZec27.compType();
            if (polozky.ContainsKey("10221"))
                comp.vs = polozky["10221"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10221");

            if (polozky.ContainsKey("10120"))
                comp.nam = polozky["10120"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10120");
            person.comp = comp;

            var job = new RegZec27.jobType();
            if (polozky.ContainsKey("10228"))
                job.oid = polozky["10228"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10228");
            // DateTime.Parse throws on an unparsable value instead of adding to chyby; toSpecified
            // controls whether job.to is emitted.
            if (polozky.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(polozky["10224"].First());
                job.toSpecified = true;
            }
            else {
                job.toSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10224");
            }
            if (polozky.ContainsKey("10239"))
                job.rel = polozky["10239"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10239");
            if (polozky.ContainsKey("10502"))
                job.relDetail = polozky["10502"].First();
            else
                chyby.Add("Není vyplněn povinný údaj 10502");
            person.job = job;

            var attachs = new List<RegZec27.attachsTypeAttach>();
            using (var idr = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm))) {
                while (idr.Read()) {
                    var nazev = idr["nazev"] as string;
                    var popis = idr["popis"] as string;
                    // Rows whose id_blobu is not an int, such as DBNull, are skipped without an
                    // attachment or an error.
                    int? blobId = idr["id_blobu"] as int?;

                    if (blobId.HasValue) {
                        int bId = blobId.Value;
                        var attach = new RegZec27.attachsTypeAttach();
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob(bId);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        attachs.Add(attach);
                    }
                }
            }
            var attachsArray = attachs.ToArray();
            person.attachs = attachsArray;

            if (polozky.ContainsKey("10224"))
            { 
                // unemplcomp is built only when 10106 is "1", "2" or "4" and 10224 is strictly
                // earlier than 10110; for example, 2027-03-31 against 2027-04-01 qualifies, but
                // equal dates do not.
                if ((polozky.ContainsKey("10106") && polozky["10106"].First() == "1") || (polozky.ContainsKey("10106") && polozky["10106"].First() == "2") || (polozky.ContainsKey("10106") && polozky["10106"].First() == "4"))
                {
                    if (job.toSpecified && polozky.ContainsKey("10110") && person.job.to < DateTime.Parse(polozky["10110"].First()))
                    {
                        var unemplcomp = new RegZec27.unemplcompType();
                        // Item 10534 is required only inside this branch and is reported as
                        // conditionally mandatory when absent.
                        if (polozky.ContainsKey("10534"))
                            unemplcomp.earlyterm = polozky["10534"].First();
                        else
                            chyby.Add("Není vyplněn podmínečně povinný údaj 10534");

                        person.unemplcomp = unemplcomp;
                    }
                }
            }

            var regzec27 = new RegZec2025();
            // An empty formatted message means nothing is appended to err.
            string message = regzec27.PopisChybRegzec(idForm, chyby);
            if (!string.IsNullOrEmpty(message))
            {
                // A message is preceded by CRLF when err already holds text, and when last is
                // false a CRLF is appended after it as well.
                if (string.IsNullOrEmpty(err))
                    err += message;
                else
                    err += "\r\n" + message;

                if (!last)
                    err += "\r\n";
            }
            return person;
        }
    }
}
