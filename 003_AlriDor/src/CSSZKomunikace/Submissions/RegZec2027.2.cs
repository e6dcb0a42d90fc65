/*
 * Builds one employee record for a registration submission from the stored answers of a single
 * form. The form's items are loaded from jmhz_udaje into a dictionary keyed by item number, and
 * any item holding a blank value is dropped. Each section (client, name, birth, stat, address,
 * comp, job) is then filled from that dictionary, and a message is collected for every mandatory
 * item that is absent. Attachments come from jmhz_prilohy and their blobs. Collected messages are
 * turned into text by RegZec2025.PopisChybRegzec and appended to the caller's err string.
 */
using AlriDor.CSSZKomunikace.Submissions;
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {
        /// <summary>
        /// Returns the record even when mandatory items are missing, so callers must inspect err.
        /// The poradi argument becomes the record's sqnr, and last controls the trailing separator
        /// in err.
        /// </summary>
        public RegZec27.employeeType regzecA110(int poradi, int idForm, bool last, ref string err)
        {
            var chyby = new List<string>();
            // Groups rows by item number, so one item can hold several values. Values are trimmed,
            // and a null value stays null.
            var slovnikUdaju = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm)
                  .ToList(new { cis_polozky = default(string), hodnota = default(string) })
                   .GroupBy(x => x.cis_polozky)
                   .ToDictionary(
                       g => g.Key,
                       g => g.Select(x => x.hodnota?.Trim()).ToList()
                   );

            // Removes every item whose list has any null or whitespace value, even if its other
            // values are filled. Afterwards each remaining key has a non-empty list of non-blank
            // values, so the First() calls below cannot fail. The keys are copied with ToList
            // first, because the dictionary cannot be changed while it is being enumerated.
            foreach (var kvp in slovnikUdaju.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                slovnikUdaju.Remove(kvp);
            }

            // dat is the local time at which the record is built.
            var polozka = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "1",
                dat = DateTime.Now,
            };

            if (slovnikUdaju.ContainsKey("10004"))
            {
                polozka.dep = slovnikUdaju["10004"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10004"); }

            RegZec27.clientType client = new RegZec27.clientType();
            // If both 10057 and 10058 are present, 10058 wins because it is assigned second.
            if (slovnikUdaju.ContainsKey("10057")) { client.bno = slovnikUdaju["10057"].First();  }
            if (slovnikUdaju.ContainsKey("10058")) { client.bno = slovnikUdaju["10058"].First(); }
            // Raises the error only when 10067 contains "CZ" and neither number item is present.
            // For example, 10067 = "CZ" with no 10057 or 10058 adds this message. If 10067 is
            // itself missing, nothing is added here, because that case is reported further down.
            if (slovnikUdaju.ContainsKey("10067") && slovnikUdaju["10067"].First().Contains("CZ") && !slovnikUdaju.ContainsKey("10058") && !slovnikUdaju.ContainsKey("10057") )  { chyby.Add("Není vyplněn jeden z povinných údajů 10057,10058"); }

            if (slovnikUdaju.ContainsKey("10051")) client.ikmpsv = slovnikUdaju["10051"].First();

            RegZec27.nameType name = new RegZec27.nameType();
            if (slovnikUdaju.ContainsKey("10053")) name.sur = slovnikUdaju["10053"].First();
            else chyby.Add("Není vyplněn povinný údaj 10053");
            if (slovnikUdaju.ContainsKey("10054")) name.fir = slovnikUdaju["10054"].First();
            else chyby.Add("Není vyplněn povinný údaj 10054");
            if (slovnikUdaju.ContainsKey("10055")) name.tit = slovnikUdaju["10055"].First() ;

            client.name = name;

            RegZec27.birthType birth = new RegZec27.birthType();
            // DateTime.Parse uses the current culture. An unparseable value throws instead of
            // being added to chyby. The Specified flag is set to true only when a date was
            // actually parsed.
            if (slovnikUdaju.ContainsKey("10056")) { birth.dat = DateTime.Parse(slovnikUdaju["10056"].First()); birth.datSpecified = true; }
            else { birth.datSpecified = false; chyby.Add("Není vyplněn povinný údaj 10056"); }
            if (slovnikUdaju.ContainsKey("10063")) birth.nam = slovnikUdaju["10063"].First();
            else chyby.Add("Není vyplněn povinný údaj 10063");
            if (slovnikUdaju.ContainsKey("10066")) birth.cit = slovnikUdaju["10066"].First();
            else chyby.Add("Není vyplněn povinný údaj 10066");
            if (slovnikUdaju.ContainsKey("10065")) birth.stat = slovnikUdaju["10065"].First();
            else chyby.Add("Není vyplněn povinný údaj 10065");

            client.birth = birth;


            RegZec27.statType stat = new RegZec27.statType();
            if (slovnikUdaju.ContainsKey("10059")) stat.mal = slovnikUdaju["10059"].First();
            else chyby.Add("Není vyplněn povinný údaj 10059");
            if (slovnikUdaju.ContainsKey("10067")) stat.cnt = slovnikUdaju["10067"].First();
            else chyby.Add("Není vyplněn povinný údaj 10067");

            client.stat = stat;


            RegZec27.intlAdrType adr = new RegZec27.intlAdrType();
            if (slovnikUdaju.ContainsKey("10077")) adr.str = slovnikUdaju["10077"].First();
            if (slovnikUdaju.ContainsKey("10078")) adr.num = slovnikUdaju["10078"].First() ;
            else chyby.Add("Není vyplněn povinný údaj 10078");
            if (slovnikUdaju.ContainsKey("10079")) adr.onum = slovnikUdaju["10079"].First() ;

            if (slovnikUdaju.ContainsKey("10082")) adr.pnu = slovnikUdaju["10082"].First();
            else chyby.Add("Není vyplněn povinný údaj 10082");
            if (slovnikUdaju.ContainsKey("10080")) adr.cit = slovnikUdaju["10080"].First();
            else chyby.Add("Není vyplněn povinný údaj 10080");

            if (slovnikUdaju.ContainsKey("10083")) adr.cnt = slovnikUdaju["10083"].First();
            else chyby.Add("Není vyplněn povinný údaj 10083");

            if (slovnikUdaju.ContainsKey("10076")) adr.ruianpoint = slovnikUdaju["10076"].First();

            client.adr = adr;

            polozka.client = client;

            RegZec27.compType comp = new RegZec27.compType();
            if (slovnikUdaju.ContainsKey("10221")) comp.vs = slovnikUdaju["10221"].First();
            else chyby.Add("Není vyplněn povinný údaj 10221");
            if (slovnikUdaju.ContainsKey("10120")) comp.nam = slovnikUdaju["10120"].First();
            else chyby.Add("Není vyplněn povinný údaj 10120");

            polozka.comp = comp;

            RegZec27.jobType job = new RegZec27.jobType();

            if (slovnikUdaju.ContainsKey("10223")) { job.fro = DateTime.Parse(slovnikUdaju["10223"].First()); job.froSpecified = true; }
            else { job.froSpecified = false; chyby.Add("Není vyplněn povinný údaj 10223"); }
            // The end date 10224 is optional, so its absence only clears toSpecified and adds no
            // message.
            if (slovnikUdaju.ContainsKey("10224")) { job.to = DateTime.Parse(slovnikUdaju["10224"].First()); job.toSpecified = true; } else job.toSpecified = false;

            if (slovnikUdaju.ContainsKey("10239")) job.rel = slovnikUdaju["10239"].First();
            else chyby.Add("Není vyplněn povinný údaj 10239");

            polozka.job = job;


            List<RegZec27.attachsTypeAttach> prilohy = new List<RegZec27.attachsTypeAttach>();
            using (var reader = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (reader.Read())
                {
                    string nazev = reader["nazev"] as string;
                    string popis = reader["popis"] as string;
                    // The "as int?" cast yields null for a DBNull value, so rows without a blob
                    // are skipped.
                    int? idBlobu = reader["id_blobu"] as int?;
                    if (idBlobu != null)
                    {
                        RegZec27.attachsTypeAttach attach = new RegZec27.attachsTypeAttach();
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob((int)idBlobu);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        prilohy.Add(attach);
                    }
                }
            }
            // attachs becomes an empty array, not null, when the form has no attachments.
            var pril = prilohy.ToArray();
            polozka.attachs = pril;

            RegZec2025 jmhz = new RegZec2025();
            // An empty result means there is nothing to report, and err is left untouched.
            string Chyba = jmhz.PopisChybRegzec(idForm, chyby);
			if (!string.IsNullOrEmpty(Chyba)) {
				// Entries are separated by CRLF, and a non-last call appends another CRLF after
				// its entry. For example, "A" with last=false gives "A\r\n", and a following "B"
				// then gives "A\r\n\r\nB", a blank line between entries.
				if (string.IsNullOrEmpty(err)) {
					err +=Chyba;
				} else {
					err += "\r\n" + Chyba;
				}
				if(!last)
                {
					err += "\r\n";
				}
			}

			return polozka;
        }
	}
}
