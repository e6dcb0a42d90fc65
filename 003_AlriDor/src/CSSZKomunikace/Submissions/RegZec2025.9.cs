/*
 * Builds one employee record of type RegZec25.employeeType from the stored item values and
 * attachments of a single form. Item values are loaded by form id and grouped by item code, and
 * codes with a blank value are dropped, so every later presence check treats a blank item as
 * missing. The client, name, birth, stat, address, company and job sections are then filled from
 * their codes, and a message is collected for each required code that is absent. Attachments come
 * from a separate query, with binary content loaded per blob id. The collected messages go through
 * PopisChybRegzec and are appended to the caller's err string, which accumulates across calls.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// poradi becomes the record's sequence number. err is passed by ref so messages from
        /// several forms build up in one string. last only decides whether a trailing line break
        /// follows this form's messages.
        /// </summary>
        public RegZec25.employeeType regzecA410(int poradi, int idForm, bool last, ref string err)
        {
            List<string> errors = new List<string>();

            // Each item code maps to all of its trimmed values, and later reads take only the
            // first one. Example: the rows ("10004","A ") and ("10004","B") give "10004" ->
            // ["A","B"], so dep becomes "A".
            Dictionary<string, List<string>> dictHodnoty = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = "+idForm.ToString()).ToList(new { cis_polozky = "", hodnota = ""}).GroupBy(x => x.cis_polozky).ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // A code is dropped if any of its values is null, empty or whitespace, even when
            // another row for the same code has text. Keys are collected first and removed
            // afterwards because a dictionary cannot be changed while it is being enumerated.
            List<string> keysToRemove = dictHodnoty.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList();

            foreach (var key in keysToRemove)
            {
                dictHodnoty.Remove(key);
            }

            RegZec25.employeeType empl1 = new RegZec25.employeeType();

            empl1.sqnr = poradi.ToString();
            empl1.act = "4";
            empl1.dat = System.DateTime.Now;

            if (dictHodnoty.ContainsKey("10004")) { empl1.dep = dictHodnoty["10004"].First(); }
            else { errors.Add("Není vyplněn povinný údaj10004"); }

            // DateTime.Parse uses the current culture and throws on text it cannot read, so an
            // unparsable date ends the method instead of adding to errors.
            if (dictHodnoty.ContainsKey("10009")) { empl1.fro = DateTime.Parse(dictHodnoty["10009"].First()); empl1.froSpecified = true; }
            else { empl1.froSpecified = false; errors.Add("Není vyplněn povinný údaj 10009"); }

            RegZec25.clientType cl = new RegZec25.clientType();
            if (dictHodnoty.ContainsKey("10057")) { cl.bno = dictHodnoty["10057"].First(); }
            // When both 10057 and 10058 are present, bno ends up with the 10058 value because it
            // is assigned second.
            if (dictHodnoty.ContainsKey("10058")) { cl.bno = dictHodnoty["10058"].First(); }
            if (dictHodnoty.ContainsKey("10051")) { cl.ikmpsv = dictHodnoty["10051"].First(); } else { errors.Add("Není vyplněn povinný údaj 10051"); }

            // The name section is created only when at least one of its codes exists, so cl.name
            // stays unset otherwise. The birth, stat and address blocks below follow the same
            // pattern.
            if (dictHodnoty.ContainsKey("10053") || dictHodnoty.ContainsKey("10054") || dictHodnoty.ContainsKey("10055"))
            {
                RegZec25.nameType nm = new RegZec25.nameType();
                if (dictHodnoty.ContainsKey("10053")) { nm.sur = dictHodnoty["10053"].First(); }
                if (dictHodnoty.ContainsKey("10054")) { nm.fir = dictHodnoty["10054"].First(); }
                if (dictHodnoty.ContainsKey("10055")) { nm.tit = dictHodnoty["10055"].First(); }
                cl.name = nm;
            }

            if (dictHodnoty.ContainsKey("10056") || dictHodnoty.ContainsKey("10063") || dictHodnoty.ContainsKey("10066") || dictHodnoty.ContainsKey("10065"))
            {
                RegZec25.birthType bt = new RegZec25.birthType();
                // The datSpecified flag follows the XmlSerializer "Specified" convention and
                // controls whether dat is written out.
                if (dictHodnoty.ContainsKey("10056")) { bt.dat = DateTime.Parse(dictHodnoty["10056"].First()); bt.datSpecified = true; }else { bt.datSpecified = false; }
                if (dictHodnoty.ContainsKey("10063")) { bt.nam = dictHodnoty["10063"].First(); }
                if (dictHodnoty.ContainsKey("10066")) { bt.cit = dictHodnoty["10066"].First(); }
                if (dictHodnoty.ContainsKey("10065")) { bt.stat = dictHodnoty["10065"].First(); }
                cl.birth = bt;
            }


            if (dictHodnoty.ContainsKey("10059") || dictHodnoty.ContainsKey("10067"))
            {
                RegZec25.statType st = new RegZec25.statType();
                if (dictHodnoty.ContainsKey("10067")) { st.cnt = dictHodnoty["10067"].First(); }
                if (dictHodnoty.ContainsKey("10059")) { st.mal = dictHodnoty["10059"].First(); }
                cl.stat = st;
            }

            // The address messages are raised only when some address code is present. 10076 is not
            // one of the trigger codes, so that code on its own creates no address.
            if (dictHodnoty.ContainsKey("10077") || dictHodnoty.ContainsKey("10078") || dictHodnoty.ContainsKey("10079") || dictHodnoty.ContainsKey("10082") || dictHodnoty.ContainsKey("10080") || dictHodnoty.ContainsKey("10083"))
            {
                RegZec25.intlAdrType adr = new RegZec25.intlAdrType();
                if (dictHodnoty.ContainsKey("10077")) { adr.str = dictHodnoty["10077"].First(); }
                if (dictHodnoty.ContainsKey("10078")) { adr.num = dictHodnoty["10078"].First(); } else { errors.Add("Není vyplněn podmínečně povinný údaj 10078"); }
                if (dictHodnoty.ContainsKey("10079")) { adr.onum = dictHodnoty["10079"].First(); }
                if (dictHodnoty.ContainsKey("10082")) { adr.pnu = dictHodnoty["10082"].First(); } else { errors.Add("Není vyplněn podmínečně povinný údaj 10082"); }
                if (dictHodnoty.ContainsKey("10080")) { adr.cit = dictHodnoty["10080"].First(); } else { errors.Add("Není vyplněn podmínečně povinný údaj 10080"); }
                if (dictHodnoty.ContainsKey("10083")) { adr.cnt = dictHodnoty["10083"].First(); } else { errors.Add("Není vyplněn podmínečně povinný údaj 10083"); }
                if (dictHodnoty.ContainsKey("10076")) { adr.ruianpoint = dictHodnoty["10076"].First(); }
                cl.adr = adr;
            }


            empl1.client = cl;


            RegZec25.compType comp = new RegZec25.compType();
            if (dictHodnoty.ContainsKey("10221")) { comp.vs = dictHodnoty["10221"].First(); } else { errors.Add("Není vyplněn povinný údaj 10221"); }
            if (dictHodnoty.ContainsKey("10120")){ comp.nam = dictHodnoty["10120"].First(); }else { errors.Add("Není vyplněn povinný údaj10120"); }
            empl1.comp = comp;

            RegZec25.jobType job = new RegZec25.jobType();
            if (dictHodnoty.ContainsKey("10228")) { job.oid = dictHodnoty["10228"].First(); } else { errors.Add("Není vyplněn povinný údaj 10228"); }
            if (dictHodnoty.ContainsKey("10239")) { job.rel = dictHodnoty["10239"].First(); } else { errors.Add("Není vyplněn povinný údaj 10239"); }
            if (dictHodnoty.ContainsKey("10223")) { job.fro = DateTime.Parse(dictHodnoty["10223"].First()); job.froSpecified = true; } else { job.froSpecified = false; }
            if (dictHodnoty.ContainsKey("10224")) { job.to = DateTime.Parse(dictHodnoty["10224"].First()); job.toSpecified = true; } else { job.toSpecified = false; }
            // job is attached only when XmlReflection.AreAllXmlPropertiesEmpty does not report all
            // of its XML properties as empty.
            if (!XmlReflection.AreAllXmlPropertiesEmpty(job)) { empl1.job = job; }


            List<RegZec25.attachsTypeAttach> attachList = new List<RegZec25.attachsTypeAttach>();
            using (IDataReader reader = SqlPrikaz.ExecuteReader($"SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {idForm}", null))
            {
                while (reader.Read())
                {
                    string nazev = reader["nazev"] as string;
                    string popis = reader["popis"] as string;
                    // "as int?" yields null for DBNull or a non-int column value, and such rows
                    // are skipped by the check below.
                    int? idBlobu = reader["id_blobu"] as int?;

                    if (idBlobu is int id)
                    {
                        // nazev and popis can be null here because "as string" turns DBNull into
                        // null, and SafeTrim is called on them directly.
                        attachList.Add(new RegZec25.attachsTypeAttach()
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(id),
                            name = nazev.SafeTrim(),
                            desc = popis.SafeTrim()
                        });
                    }
                }
            }

            // If there are no attachment rows, attachs is an empty array rather than null.
            RegZec25.attachsTypeAttach[] attachs = attachList.ToArray();
            empl1.attachs = attachs;
            string chyba = PopisChybRegzec(idForm, errors);
            if (!string.IsNullOrEmpty(chyba))
            {
                // The first message is added without a separator, and later ones are joined with
                // CRLF. Example: err "" with chyba "X" gives "X", and a following call with "Y"
                // gives "X\r\nY".
                if (string.IsNullOrEmpty(err))
                {
                    err = err + chyba;
                }
                else
                {
                    err = err + "\r\n" + chyba;
                }
                // For a non-last form this adds a trailing CRLF. The next form then adds another
                // one before its own text, so its messages come after a blank line.
                if (!last)
                {
                    err = err + "\r\n";
                }
            }

            // The record is returned even when required items were missing, and the problems are
            // reported only through err.
            return empl1;
        }
    }
}
