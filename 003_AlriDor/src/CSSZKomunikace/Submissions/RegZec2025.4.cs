/*
 * Builds one employee record with action code 2 for a RegZec25 submission from the values and
 * attachments saved for one form. Required items that are missing are gathered as messages rather
 * than stopping the build. Those messages are formatted per form and appended to the shared error
 * text that the caller passes by reference. The record is returned whether or not anything was
 * missing.
 */
using AlriDor.CSSZKomunikace.Submissions;
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {

        /// <summary>
        /// poradi becomes the record's sequence number. The last flag controls whether a line break
        /// is left after this form's messages, so that the next call's text starts on a fresh line.
        /// </summary>
        public RegZec25.employeeType regzecA2SPEC(int poradi, int idForm, bool last, ref string err)
        {
            var chyby = new List<string>();

            // Builds a map from each item code to the trimmed values of all its rows for the form.
            // Later lookups read only the first value.
            var cislovniky = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}")
  .ToList(new { cis_polozky = "", hodnota = "" })
  .GroupBy(x => x.cis_polozky)
  .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // An item with any null or blank value is dropped, so it counts as missing below.
            // ToList takes a copy of the keys first, because removing entries while enumerating
            // the dictionary itself would throw.
            foreach (string klic in cislovniky.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                cislovniky.Remove(klic);
            }

            var tp_employee = new RegZec25.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "2",
                dat = DateTime.Now
            };

            if (cislovniky.ContainsKey("10004"))
            {
                tp_employee.dep = cislovniky["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }

            var tp_client = new RegZec25.clientType();

            if (cislovniky.ContainsKey("10051"))
            {
                tp_client.ikmpsv = cislovniky["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }

            tp_employee.client = tp_client;

            var tp_comp = new RegZec25.compType();

            if (cislovniky.ContainsKey("10221"))
            {
                tp_comp.vs = cislovniky["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10221");
            }

            if (cislovniky.ContainsKey("10120"))
            {
                tp_comp.nam = cislovniky["10120"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }

            tp_employee.comp = tp_comp;

            var tp_job = new RegZec25.jobType();

            if (cislovniky.ContainsKey("10228"))
            {
                tp_job.oid = cislovniky["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }

            if (cislovniky.ContainsKey("10224"))
            {
                // DateTime.Parse uses the current culture and throws if the stored text is not a
                // date. toSpecified tells the serializer whether the end date is present.
                tp_job.to = DateTime.Parse(cislovniky["10224"].First());
                tp_job.toSpecified = true;
            }
            else
            {
                tp_job.toSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10224");
            }

            if (cislovniky.ContainsKey("10239"))
            {
                tp_job.rel = cislovniky["10239"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10239");
            }

            if (cislovniky.ContainsKey("10502"))
            {
                tp_job.relDetail = cislovniky["10502"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10502");
            }

            tp_employee.job = tp_job;

            var attachs = new List<RegZec25.attachsTypeAttach>();

            using (IDataReader dataReader = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}"))
            {
                while (dataReader.Read())
                {
                    string nazev = dataReader["nazev"] as string;

                    string popis = dataReader["popis"] as string;

                    // Only rows whose id_blobu reads as an int are kept. A DBNull or another type
                    // gives null, and that row is skipped with no message.
                    int? size = dataReader["id_blobu"] as int?;

                    if (size != null)
                    {
                        int blobId = (int)size;

                        var tp_attachs = new RegZec25.attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(blobId),
                            name = nazev.SafeTrim(),
                            desc = popis.SafeTrim()
                        };

                        attachs.Add(tp_attachs);
                    }
                }
            }

            var tp_attachsArray = attachs.ToArray();

            tp_employee.attachs = tp_attachsArray;

            // The early-termination block is added only when the job end date exists, item 10106
            // is 1, 2 or 4, item 10110 exists, and the end date falls before the 10110 date. For
            // example, end 2025-03-31, 10110 2025-06-30 and 10106 "2" add the block, which then
            // requires 10534.
            if (cislovniky.ContainsKey("10224"))
            {
                if ((cislovniky.ContainsKey("10106") && cislovniky["10106"].First() == "1") || (cislovniky.ContainsKey("10106") && cislovniky["10106"].First() == "2") || (cislovniky.ContainsKey("10106") && cislovniky["10106"].First() == "4"))
                {
                    if (tp_job.toSpecified && cislovniky.ContainsKey("10110"))
                    {
                        if (tp_employee.job.to < DateTime.Parse(cislovniky["10110"].First()))
                        {
                            var tp_unemplcomp = new RegZec25.unemplcompType();

                            if (cislovniky.ContainsKey("10534"))
                            {
                                tp_unemplcomp.earlyterm = cislovniky["10534"].First();
                            }
                            else
                            {
                                chyby.Add("Není vyplněn podmínečně povinný údaj 10534");
                            }

                            tp_employee.unemplcomp = tp_unemplcomp;
                        }
                    }
                }
            }

            // Formats the collected messages for this form. An empty result leaves err unchanged.
            string chybyString = PopisChybRegzec(idForm, chyby);

            if (!string.IsNullOrEmpty(chybyString))
            {
                // A first entry is written as it is. Later entries are joined to the existing text
                // with CRLF, so each form's messages start on their own line.
                if (string.IsNullOrEmpty(err))
                {
                    err = err + chybyString;
                }
                else
                {
                    err = err + "\r\n" + chybyString;
                }

                if (!last)
                { 
                    err = err + "\r\n";
                }
            }

            return tp_employee;
        }

    }
}
