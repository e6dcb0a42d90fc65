/*
 * Builds one employeeType record for form idForm from the item values stored in jmhz_udaje and the
 * attachments in jmhz_prilohy, and collects a message for each required item that is absent.
 * Values are grouped by item number, and any item with a blank value is dropped first, so every
 * later ContainsKey check treats it as missing. Each present item fills a field of the client,
 * comp or job parts. At the end the messages are formatted by RegZec2025.PopisChybRegzec and
 * appended to the caller's err, which builds up across calls. The record is returned whether or
 * not messages were produced.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using RegZec27;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        public employeeType regzecA310(int poradi, int idForm, bool last, ref string err)
        {
            List<string> chyby = new List<string>();
            // Groups rows by item number into lists of trimmed values, keeping duplicates in row
            // order; later code reads only First(), so two rows for 10053 give a two-element list
            // of which only the first is used.
            Dictionary<string, List<string>> udaje = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}")
            .ToList(new { cis_polozky = "", hodnota = "" })
            .GroupBy(x => x.cis_polozky)
            .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());

            // ToList materialises the keys before Remove, so the dictionary is not changed while
            // it is being enumerated. One blank value drops the whole key: 10054 with values "Jan"
            // and " " is treated as missing.
            foreach (var kvp in udaje.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                udaje.Remove(kvp);
            }

            // dat is the local time at which the record is built, not a value from the form.
            employeeType regzec = new employeeType()
            {
                sqnr = poradi.ToString(),
                act = "3",
                dat = DateTime.Now
            };
            if (udaje.ContainsKey("10004"))
            {
                regzec.dep = udaje["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }
            if (udaje.ContainsKey("10009"))
            {
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read, so one bad date ends the whole method instead of adding a message.
                regzec.fro = DateTime.Parse(udaje["10009"].First());
            }
            else
            {
                regzec.froSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10009");
            }
            // client is always created and attached later, even if none of its items exist.
            clientType client = new clientType();
            // stat is created only when at least one of its two items is present.
            if (udaje.ContainsKey("10059") || udaje.ContainsKey("10067"))
            {
                statType stat = new statType();
                if (udaje.ContainsKey("10059"))
                {
                    stat.mal = udaje["10059"].First();
                }
                if (udaje.ContainsKey("10067"))
                {
                    stat.cnt = udaje["10067"].First();
                }
                client.stat = stat;
            }
            if (udaje.ContainsKey("10057"))
            {
                client.bno = udaje["10057"].First();
            }
            // When both 10057 and 10058 are present, 10058 is kept because it is assigned last.
            if (udaje.ContainsKey("10058"))
            {
                client.bno = udaje["10058"].First();
            }
            if (udaje.ContainsKey("10051"))
            {
                client.ikmpsv = udaje["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            if (udaje.ContainsKey("10053") || udaje.ContainsKey("10054") || udaje.ContainsKey("10055"))
            {
                nameType name = new nameType();
                if (udaje.ContainsKey("10053"))
                {
                    name.sur = udaje["10053"].First();
                }
                if (udaje.ContainsKey("10054"))
                {
                    name.fir = udaje["10054"].First();
                }
                if (udaje.ContainsKey("10055"))
                {
                    name.tit = udaje["10055"].First();
                }
                client.name = name;
            }
            if (udaje.ContainsKey("10056"))
            {
                birthType birth = new birthType();
                birth.dat = DateTime.Parse(udaje["10056"].First());
                client.birth = birth;
            }
            // The address block is created only if one of these items exists. Once it exists,
            // 10078, 10082, 10080 and 10083 become required. 10076 is optional and is read only
            // inside this block.
            if (udaje.ContainsKey("10077") || udaje.ContainsKey("10078") || udaje.ContainsKey("10079") || udaje.ContainsKey("10080") || udaje.ContainsKey("10082") || udaje.ContainsKey("10083"))
            {
                intlAdrType adr = new intlAdrType();
                if (udaje.ContainsKey("10078"))
                {
                    adr.num = udaje["10078"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaja 10078");
                }
                if (udaje.ContainsKey("10079"))
                {
                    adr.onum = udaje["10079"].First();
                }
                if (udaje.ContainsKey("10082"))
                {
                    adr.pnu = udaje["10082"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10082");
                }
                if (udaje.ContainsKey("10080"))
                {
                    adr.cit = udaje["10080"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10080");
                }
                if (udaje.ContainsKey("10083"))
                {
                    adr.cnt = udaje["10083"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10083");
                }
                if (udaje.ContainsKey("10076"))
                {
                    adr.ruianpoint = udaje["10076"].First();
                }
                client.adr = adr;
            }

            regzec.client = client;

            compType comp = new compType();
            if (udaje.ContainsKey("10221"))
            {
                comp.vs = udaje["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10221");
            }
            if (udaje.ContainsKey("10120"))
            {
                comp.nam = udaje["10120"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }
            regzec.comp = comp;

            jobType job = new jobType();
            if (udaje.ContainsKey("10228"))
            {
                job.oid = udaje["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            if (udaje.ContainsKey("10239"))
            {
                job.rel = udaje["10239"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10239");
            }
            // The job start date is optional. froSpecified records whether fro holds a real value.
            if (udaje.ContainsKey("10223"))
            {
                job.fro = DateTime.Parse(udaje["10223"].First());
                job.froSpecified = true;
            }
            else
            {
                job.froSpecified = false;
            }
            regzec.job = job;

            List<attachsTypeAttach> listPrilohy = new List<attachsTypeAttach>();
            // The reader is disposed by the using block. A row without a blob id produces no
            // attachment.
            using (var idr = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}", null))
            {
                while (idr.Read())
                {
                    string nazev = idr["nazev"] as string;
                    string popis = idr["popis"] as string;
                    // The as cast gives null for DBNull or for any value that is not an int, so
                    // such rows are skipped.
                    int? idBlobu = idr["id_blobu"] as int?;

                    if (idBlobu != null)
                    {
                        var vlozit = new attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(idBlobu.Value),
                            name = nazev.SafeTrim(),
                            desc = popis.SafeTrim()
                        };
                        listPrilohy.Add(vlozit);
                    }
                }
            }
            // An array is assigned even when there are no attachments, so attachs is empty rather
            // than null.
            attachsTypeAttach[] prilohy = listPrilohy.ToArray();
            regzec.attachs = prilohy;

            RegZec2025 regzec2025 = new RegZec2025();
            // Formatting of the collected messages is delegated to RegZec2025, together with the
            // form id.
            var zaplnenychybami = regzec2025.PopisChybRegzec(idForm, chyby);
            if (!String.IsNullOrEmpty(zaplnenychybami))
            {
                // The CRLF separates these messages from earlier text. Trace: err "" on a non-last
                // call becomes "A\r\n", and a later call with "B" gives "A\r\n\r\nB".
                if (String.IsNullOrEmpty(err)) { err += zaplnenychybami; } else { err += "\r\n" + zaplnenychybami; }
                if (!last) { err += "\r\n"; }
            }

            // The record is returned even when required items were missing, so callers must
            // inspect err to tell.
            return regzec;
        }
    }
}
