/*
 * Builds one employee record with action code "4" for the form `idForm`, using the
 * item-number/value rows stored for that form and its attachment rows. Each item is looked up in a
 * dictionary keyed by item number. A missing required item adds a Czech message to a local list,
 * and no exception is raised. The nested name, birth, statistics, address and job parts are
 * created only when at least one of their items is present. The message list goes to
 * `RegZec2025.PopisChybRegzec`, and any text it returns is appended to the caller's `err`, so one
 * `err` string can gather the results of several calls. The employee is returned even when
 * messages were produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using RegZec27;
using DataTableExtensions = AlriDor.Extensions.DataTableExtensions;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        /// <summary>
        /// `poradi` becomes the sequence number. `last` only controls whether a trailing line break
        /// follows this call's error text.
        /// </summary>
        public RegZec27.employeeType regzecA410(int poradi, int idForm, bool last, ref string err)
        {
            List<string> errors = new List<string>();

            // Each row pairs an item number with its value, and one item number may occur on
            // several rows.
            var dataRows = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}").ToList(new { cis_polozky = "", hodnota = "" });
            // Values are trimmed and grouped per item number. Every later lookup uses `First()`,
            // so when an item repeats, only its first stored value is used and the rest are
            // ignored.
            var data = dataRows
                .GroupBy(x => x.cis_polozky)
                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // Remove keys whose value list contains any null, empty or whitespace-only value
            foreach (var key in data
                         .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
                         .Select(kvp => kvp.Key)
                         .ToList())
            {
                // A key with several values is dropped entirely if even one of them is blank.
                // `ContainsKey` below therefore means "present and every value non-blank".
                data.Remove(key);
            }

            //Prepare employee
            employeeType employee = new employeeType()
            {
                sqnr = poradi.ToString(),
                act = "4",
                dat = DateTime.Now
            };

            // The required-item pattern: if the item is present, copy its first value; otherwise
            // record a message naming the item number and leave the field unset.
            if (data.ContainsKey("10004"))
            {
                employee.dep = data["10004"].First();
            }
            else
            {
                errors.Add("Není vyplněn povinný údaj10004");
            }

            if (data.ContainsKey("10009"))
            {
                // `DateTime.Parse` uses the current culture and throws `FormatException` on text
                // it cannot read. Such an exception escapes the method instead of becoming a
                // message.
                employee.fro = DateTime.Parse(data["10009"].First());
                employee.froSpecified = true;
            }
            else
            {
                // The `...Specified` flag is what tells XML serialization whether to emit the
                // value-type date.
                employee.froSpecified = false;
                errors.Add("Není vyplněn povinný údaj 10009");
            }

            clientType client = new clientType();

            // Both items write the same field. If both are present, 10058 overwrites 10057; for
            // example, values "A" and "B" end as "B".
            if (data.ContainsKey("10057"))
            {
                client.bno = data["10057"].First();
            }
            if (data.ContainsKey("10058"))
            {
                client.bno = data["10058"].First();
            }

            if (data.ContainsKey("10051"))
            {
                client.ikmpsv = data["10051"].First();
            }
            else
            {
                errors.Add("Není vyplněn povinný údaj 10051");
            }

            // The name object is built only when at least one of its three items exists. Otherwise
            // `client.name` is not assigned here.
            if (data.ContainsKey("10053") || data.ContainsKey("10054") || data.ContainsKey("10055"))
            {
                nameType name = new nameType();

                if (data.ContainsKey("10053"))
                {
                    name.sur = data["10053"].First();
                }
                if (data.ContainsKey("10054"))
                {
                    name.fir = data["10054"].First();
                }
                if (data.ContainsKey("10055"))
                {
                    name.tit = data["10055"].First();
                }

                client.name = name;
            }

            // The birth part follows the same rule, and its date is optional: when 10056 is
            // absent, `datSpecified` is false and no message is added.
            if (data.ContainsKey("10056") || data.ContainsKey("10063") || data.ContainsKey("10066") || data.ContainsKey("10065"))
            {
                birthType birth = new birthType();

                if (data.ContainsKey("10056"))
                {
                    birth.dat = DateTime.Parse(data["10056"].First());
                    birth.datSpecified = true;
                }
                else
                {
                    birth.datSpecified = false;
                }
                if (data.ContainsKey("10063"))
                {
                    birth.nam = data["10063"].First();
                }
                if (data.ContainsKey("10066"))
                {
                    birth.cit = data["10066"].First();
                }
                if (data.ContainsKey("10065"))
                {
                    birth.stat = data["10065"].First();
                }

                client.birth = birth;
            }

            // The statistics part is created when either of its two items exists, and each field
            // is filled independently.
            if (data.ContainsKey("10059") || data.ContainsKey("10067"))
            {
                statType stat = new statType();

                if (data.ContainsKey("10067"))
                {
                    stat.cnt = data["10067"].First();
                }
                if (data.ContainsKey("10059"))
                {
                    stat.mal = data["10059"].First();
                }

                client.stat = stat;
            }

            // Item 10076 is not part of this trigger. A value for it alone does not create the
            // address, and it is read only once the address exists.
            if (data.ContainsKey("10077") || data.ContainsKey("10078") || data.ContainsKey("10079") || data.ContainsKey("10082") || data.ContainsKey("10080") || data.ContainsKey("10083"))
            {
                intlAdrType adr = new intlAdrType();

                if (data.ContainsKey("10077"))
                {
                    adr.str = data["10077"].First();
                }
                if (data.ContainsKey("10078"))
                {
                    adr.num = data["10078"].First();
                }
                else
                {
                    // These four messages are conditional. They arise only when the address part
                    // exists, that is, when at least one trigger item is filled.
                    errors.Add("Není vyplněn podmínečně povinný údaj 10078");
                }
                if (data.ContainsKey("10079"))
                {
                    adr.onum = data["10079"].First();
                }
                if (data.ContainsKey("10082"))
                {
                    adr.pnu = data["10082"].First();
                }
                else
                {
                    errors.Add("Není vyplněn podmínečně povinný údaj 10082");
                }
                if (data.ContainsKey("10080"))
                {
                    adr.cit = data["10080"].First();
                }
                else
                {
                    errors.Add("Není vyplněn podmínečně povinný údaj 10080");
                }
                if (data.ContainsKey("10083"))
                {
                    adr.cnt = data["10083"].First();
                }
                else
                {
                    errors.Add("Není vyplněn podmínečně povinný údaj 10083");
                }
                if (data.ContainsKey("10076"))
                {
                    adr.ruianpoint = data["10076"].First();
                }

                client.adr = adr;
            }

            // The client is always attached, even if every part of it stayed empty.
            employee.client = client;

            //Prepare Comp
            compType comp = new compType();

            // The comp part is always created and attached. Its two items are required and report
            // a message when missing.
            if (data.ContainsKey("10221"))
            {
                comp.vs = data["10221"].First();
            }
            else
            {
                errors.Add("Není vyplněn povinný údaj 10221");
            }

            if (data.ContainsKey("10120"))
            {
                comp.nam = data["10120"].First();
            }
            else
            {
                errors.Add("Není vyplněn povinný údaj10120");
            }

            employee.comp = comp;

            //Prepare Job
            jobType job = new jobType();

            // Two job items are required. The two dates that follow are optional and only set
            // their `Specified` flags.
            if (data.ContainsKey("10228"))
            {
                job.oid = data["10228"].First();
            }
            else
            {
                errors.Add("Není vyplněn povinný údaj 10228");
            }

            if (data.ContainsKey("10239"))
            {
                job.rel = data["10239"].First();
            }
            else
            {
                errors.Add("Není vyplněn povinný údaj 10239");
            }

            if (data.ContainsKey("10223"))
            {
                job.fro = DateTime.Parse(data["10223"].First());
                job.froSpecified = true;
            }
            else
            {
                job.froSpecified = false;
            }

            if (data.ContainsKey("10224"))
            {
                job.to = DateTime.Parse(data["10224"].First());
                job.toSpecified = true;
            }
            else
            {
                job.toSpecified = false;
            }

            // The job is attached only when the reflection helper reports it has some non-empty
            // XML property. Otherwise `employee.job` is left unassigned.
            if (XmlReflection.AreAllXmlPropertiesEmpty(job) == false)
                employee.job = job;

            List<attachsTypeAttach> list = new List<attachsTypeAttach>();

            using (var sqlReader2 = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}"))
            {
                while (sqlReader2.Read())
                {
                    string nazev = sqlReader2["nazev"] as string;
                    string popis = sqlReader2["popis"] as string;
                    // `as int?` yields null for a database null or a non-int value, and such rows
                    // are skipped below.
                    int? idBlobu = sqlReader2["id_blobu"] as int?;

                    if (idBlobu != null)
                    {
                        int idBlobuNotnullable = (int)idBlobu;

                        attachsTypeAttach item = new attachsTypeAttach();

                        // The attachment bytes are loaded from blob storage, one query per
                        // attachment row.
                        item.data = SqlPrikaz.LoadByteFromInfoBlob(idBlobuNotnullable);

                        // Name and description are trimmed with the project's `SafeTrim` extension
                        // before being stored.
                        string safe_nazev = nazev.SafeTrim();
                        item.name = safe_nazev;

                        string safe_popis = popis.SafeTrim();
                        item.desc = safe_popis;

                        list.Add(item);
                    }
                }
            }

            // When the form has no usable attachments, the result is an empty array rather than
            // null.
            attachsTypeAttach[] attachs = list.ToArray();
            employee.attachs = attachs;

            var regzec = new RegZec2025();
            // The collected messages, together with the form id, are turned into one description
            // text. An empty result means nothing is appended.
            var popis_chyb_regzec = regzec.PopisChybRegzec(idForm, errors);
            if (!string.IsNullOrEmpty(popis_chyb_regzec))
            {
                if (string.IsNullOrEmpty(err))
                {
                    // The first text goes into `err` without a leading separator; later ones are
                    // preceded by CRLF.
                    err += popis_chyb_regzec;
                }
                else
                {
                    err += "\r\n" + popis_chyb_regzec;
                }

                // If this is not the last record, a CRLF follows. Trace: an empty `err` with
                // `last` false gives "X\r\n". The next call's text "Y" is then added after another
                // CRLF, giving "X\r\n\r\nY", so entries end up separated by a blank line.
                if (!last)
                {
                    err += "\r\n";
                }
            }

            // The employee is returned whether or not messages were produced, so the caller must
            // check `err` to learn about missing items.
            return employee;

        }
    }
}
