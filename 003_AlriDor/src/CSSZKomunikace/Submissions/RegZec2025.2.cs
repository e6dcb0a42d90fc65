/*
 * Builds one employee record for a registration submission from the form items stored for a form
 * id. It reports missing required items by appending text to a shared error string. regzecA110
 * loads item-number/value pairs and drops items with blank values. It then fills the client,
 * birth, nationality, address, company and job parts, reading each item as the first value stored
 * under its number. Missing items do not stop construction, so the partly filled record is still
 * returned.
 */
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.Wordprocessing;
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Web.UI.WebControls;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// poradi becomes the record's sequence number. err is carried across calls and only grows,
        /// and last controls whether a trailing line break follows this call's text.
        /// </summary>
        public RegZec25.employeeType regzecA110(int poradi
            , int idForm
            , bool last
            , ref string err)
        {
            List<string> errs = new List<string>();
            // Values are trimmed and grouped by item number, so one item may hold several values,
            // though every read below takes only the first.
            Dictionary<string, List<string>> d = SqlPrikaz.ExecuteCommand($@"SELECT cis_polozky, hodnota FROM jmhz_udaje
                                                                WHERE id_formulare = {idForm}").ToList(new { cis_polozky = "", hodnota = "" })
                                                                .GroupBy(x => x.cis_polozky)
                                                                .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // An item is dropped if any of its values is null or whitespace, even when other
            // values are filled, and it then counts as missing. The keys are copied with ToList
            // first because removing from a dictionary while enumerating it throws.
            foreach (string key in d.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                d.Remove(key);
            }
            // The timestamp is the local time of building, not a value from the form.
            RegZec25.employeeType e = new()
            {
                sqnr = poradi.ToString()
                , act = "1"
                , dat = DateTime.Now
            };
            if (d.ContainsKey("10004")) { e.dep = d["10004"].First(); }
            else { errs.Add("Není vyplněn povinný údaj 10004"); }

            RegZec25.clientType f = new();
            if (d.ContainsKey("10057")) { f.bno = d["10057"].First(); }
            // When both 10057 and 10058 are present, 10058 overwrites 10057.
            if (d.ContainsKey("10058")) { f.bno = d["10058"].First(); }

            // Only when 10067 contains the substring "CZ" must one of 10057 or 10058 be present;
            // for other values neither is required.
            if (d.ContainsKey("10067") && d["10067"].First().Contains("CZ"))
            {
                if (!d.ContainsKey("10058") && !d.ContainsKey("10057"))
                {
                    errs.Add("Není vyplněn jeden z povinných údajů 10057,10058");
                }
            }

            if (d.ContainsKey("10051")) { f.ikmpsv = d["10051"].First(); }
            var n = new RegZec25.nameType();
            if (d.ContainsKey("10053")) { n.sur = d["10053"].First(); }
            else { errs.Add("Není vyplněn povinný údaj 10053"); }
            if (d.ContainsKey("10054")) { n.fir = d["10054"].First(); }
            else { errs.Add("Není vyplněn povinný údaj 10054"); }
            if (d.ContainsKey("10055")) { n.tit = d["10055"].First(); }
            f.name = n;
            var b = new RegZec25.birthType();
            if (d.ContainsKey("10056"))
            {
                // DateTime.Parse uses the current culture and throws on unparsable text, so a
                // malformed date ends the call with an exception instead of a message.
                b.dat = DateTime.Parse(d["10056"].First());
                // The Specified flags follow the XmlSerializer pattern and decide whether the
                // optional date element is written at all.
                b.datSpecified = true;
            }
            else { b.datSpecified = false; errs.Add("Není vyplněn povinný údaj 10056"); }
            if (d.ContainsKey("10063")) { b.nam = d["10063"].First(); } else { errs.Add("Není vyplněn povinný údaj 10063"); }
            if (d.ContainsKey("10066")) { b.cit = d["10066"].First(); } else { errs.Add("Není vyplněn povinný údaj 10066"); }
            if (d.ContainsKey("10065")) { b.stat = d["10065"].First(); } else { errs.Add("Není vyplněn povinný údaj 10065"); }
            f.birth = b;
            var s = new RegZec25.statType();
            if (d.ContainsKey("10059")) { s.mal = d["10059"].First(); } else { errs.Add("Není vyplněn povinný údaj 10059"); }
            if (d.ContainsKey("10067")) { s.cnt = d["10067"].First(); } else { errs.Add("Není vyplněn povinný údaj 10067"); }
            f.stat = s;
            var a = new RegZec25.intlAdrType();
            if (d.ContainsKey("10077")) { a.str = d["10077"].First(); }
            if (d.ContainsKey("10078")) { a.num = d["10078"].First(); } else { errs.Add("Není vyplněn povinný údaj 10078"); }
            if (d.ContainsKey("10079")) { a.onum = d["10079"].First(); }
            if (d.ContainsKey("10082")) { a.pnu = d["10082"].First(); } else { errs.Add("Není vyplněn povinný údaj 10082"); }
            if (d.ContainsKey("10080")) { a.cit = d["10080"].First(); } else { errs.Add("Není vyplněn povinný údaj 10080"); }
            if (d.ContainsKey("10083")) { a.cnt = d["10083"].First(); } else { errs.Add("Není vyplněn povinný údaj 10083"); }
            if (d.ContainsKey("10076")) { a.ruianpoint = d["10076"].First(); }
            f.adr = a;
            e.client = f;
            RegZec25.compType c = new();
            if (d.ContainsKey("10221")) { c.vs = d["10221"].First(); } else { errs.Add("Není vyplněn povinný údaj 10221"); }
            if (d.ContainsKey("10120")) { c.nam = d["10120"].First(); } else { errs.Add("Není vyplněn povinný údaj 10120"); }
            e.comp = c;
            RegZec25.jobType j = new();
            if (d.ContainsKey("10223"))
            {
                j.fro = DateTime.Parse(d["10223"].First());
                j.froSpecified = true;
            }
            else
            {
                j.froSpecified = false;
                errs.Add("Není vyplněn povinný údaj 10223");
            }
            // The end date is optional, so its absence adds no message.
            if (d.ContainsKey("10224"))
            {
                j.to = DateTime.Parse(d["10224"].First());
                j.toSpecified = true;
            }
            else { j.toSpecified = false; }
            if (d.ContainsKey("10239")) { j.rel = d["10239"].First(); } else { errs.Add("Není vyplněn povinný údaj 10239"); }
            e.job = j;
            // If no message text comes back, err is left unchanged.
            string chybyText = PopisChybRegzec(idForm, errs);
            if (!string.IsNullOrEmpty(chybyText))
            {

                // Trace: err "" with text "A" and last false gives "A\r\n"; a later call with "B"
                // and last true gives "A\r\n\r\nB".
                if (string.IsNullOrEmpty(err))
                {
                    err += chybyText;
                }
                else
                {
                    err += "\r\n" + chybyText;
                }
                if (!last)
                {
                    err += "\r\n";
                }
            }
            return e;
        }
    }
}
