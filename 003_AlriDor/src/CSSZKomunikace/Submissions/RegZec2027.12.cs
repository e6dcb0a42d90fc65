/*
 * Builds one RegZec27.employeeType record per stored form, for actions 5 to 8, from the item
 * values in jmhz_udaje and the attachments in jmhz_prilohy. Each method loads the form's items
 * into a dictionary keyed by item number. It copies the items its action needs into nested client,
 * comp and job objects, and for actions 6 and 7 also a forin object, and it records a message for
 * each required item that is absent. Attachments that have a blob id are loaded as bytes. The
 * collected messages are formatted by RegZec2025.PopisChybRegzec and appended to the shared err
 * string, so one err can gather results over a series of calls in which last marks the final one.
 * The record is returned even when messages were produced.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2027
    {

        /// <summary>
        /// Builds the action "5" record. poradi becomes the sequence number and idForm selects the
        /// form's items and attachments. last controls the trailing line break in err, and err
        /// accumulates across calls. A missing required item (10004, 10009, 10051, 10221, 10222,
        /// 10120 or 10228) does not stop the build; it leaves the matching property unset and adds
        /// a message.
        /// </summary>
        public RegZec27.employeeType regzecA5(int poradi, int idForm, bool last, ref string err)
        {
            // Messages about absent required items, passed to PopisChybRegzec at the end.
            List<string> chyby = new List<string>();
            // Maps each trimmed item number to every trimmed value stored under it, and rows with
            // a NULL value are filtered out in SQL. When an item number repeats, all its values
            // are kept in the order returned, but the code below reads only the first. idForm is
            // an int, so the interpolated SQL holds only digits.
            var poleUdaju = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm} AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" })
          .GroupBy(x => x.cis_polozky.Trim())
          .ToDictionary(
             g => g.Key,
             g => g.Select(x => x.hodnota?.Trim()).ToList()
          );


            // An item is dropped entirely if any of its values is empty or whitespace after
            // trimming. It then counts as missing and produces a message, even if another value
            // under the same number is filled.
            var keysToRemove = poleUdaju
    .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
    .Select(kvp => kvp.Key)
    .ToList();

            foreach (var key in keysToRemove)
            {
                // Keys are removed only after the ToList above, because removing entries while
                // enumerating the dictionary would throw.
                poleUdaju.Remove(key);
            }

            // dat is the local time at which the record is built, not a value from the form.
            var empl = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "5",
                dat = DateTime.Now,

            };

            if (poleUdaju.ContainsKey("10004"))
            {
                // First() cannot fail here, because a key exists only when its group holds at
                // least one value.
                empl.dep = poleUdaju["10004"].First(); 
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }

            if (poleUdaju.ContainsKey("10009"))
            {
                // DateTime.Parse uses the current culture and throws FormatException for text it
                // cannot read. That ends the method before any message reaches err.
                empl.fro = DateTime.Parse(poleUdaju["10009"].First());
                // The Specified flag is set together with fro to show that a date was supplied;
                // the else branch sets it to false explicitly.
                empl.froSpecified = true;
            }
            else
            {
                empl.froSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10009");
            }

            // clientType is attached even when 10051 is missing, so empl.client is never null when
            // this method returns.
            var kl = new RegZec27.clientType();

            if (poleUdaju.ContainsKey("10051"))
            {
                kl.ikmpsv = poleUdaju["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            empl.client = kl;


            // In action 5, comp carries three items: 10221, 10222 and 10120. Actions 6 to 8 do not
            // set nvs.
            var comp = new RegZec27.compType();
            if (poleUdaju.ContainsKey("10221"))
            {
                comp.vs = poleUdaju["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10221");
            }
            if (poleUdaju.ContainsKey("10222"))
            {
                comp.nvs = poleUdaju["10222"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10222");

            }

            if (poleUdaju.ContainsKey("10120"))
            {
                comp.nam = poleUdaju["10120"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }

            empl.comp = comp;


            var job = new RegZec27.jobType();

            if (poleUdaju.ContainsKey("10228"))
            {
                job.oid = poleUdaju["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            empl.job = job;

            // Attachments are read for every form, however many item messages were collected.
            var seznam = new System.Collections.Generic.List<RegZec27.attachsTypeAttach>();
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(
                    string.Format(
                        "SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}",
                        idForm),
                    null))


            {


                // The using block disposes the reader even if loading a blob throws inside the
                // loop.
                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    // The as cast gives null for DBNull and also for any value that is not a boxed
                    // Int32, so such rows are skipped without a message.
                    int? blobId = dr["id_blobu"] as int?;
                    if (blobId != null)
                    {
                        var attach = new RegZec27.attachsTypeAttach();
                        // Each attachment's bytes are fetched with a separate call while the
                        // reader is still open.
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob(blobId.Value);
                        // The as casts above make nazev and popis null when their column holds
                        // DBNull, and they go through SafeTrim rather than Trim.
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        seznam.Add(attach);
                    }


                }
            }
            // With no attachment rows this is an empty array, not null.
            var pole = seznam.ToArray();
            empl.attachs = pole;


            
            // The RegZec2025 helper formats the messages together with the form id, and an empty
            // or null result means nothing is appended.
            var check = new RegZec2025();
            string chybazprac = check.PopisChybRegzec(idForm, chyby);

            // For example, with err "" and message "X" on a form that is not last, err becomes
            // "X\r\n". A following last form with "Y" then makes it "X\r\n\r\nY", leaving a blank
            // line between the blocks. A form with no messages adds nothing, so a trailing line
            // break can remain when the last form has none.
            if (!string.IsNullOrEmpty(chybazprac))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += chybazprac;
                }
                else
                {
                    err += "\r\n" + chybazprac;
                }

                if (!last)
                {
                    err += "\r\n";
                }
            }



            // The record is returned even when messages were recorded, so callers must check err
            // to know whether it is complete.
            return empl;
        }

        /// <summary>
        /// Builds the action "6" record with the same item loading, attachment and err handling as
        /// regzecA5. It adds a forin group (items 10092 to 10101) and omits item 10222.
        /// </summary>
        public RegZec27.employeeType regzecA6(int poradi, int idForm, bool last, ref string err)
        {
            List<string> chyby = new List<string>();
            var poleUdaju = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm} AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" })
          .GroupBy(x => x.cis_polozky.Trim())
          .ToDictionary(
             g => g.Key,
             g => g.Select(x => x.hodnota?.Trim()).ToList()
          );


            // The same empty-value filter as in regzecA5, so a blank item counts as missing.
            var keysToRemove = poleUdaju
    .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
    .Select(kvp => kvp.Key)
    .ToList();

            foreach (var key in keysToRemove)
            {
                poleUdaju.Remove(key);
            }

            var rozvfond = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "6",
                dat = DateTime.Now,

            };

            if (poleUdaju.ContainsKey("10004"))
            {
                rozvfond.dep = poleUdaju["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }

            if (poleUdaju.ContainsKey("10009"))
            {
                // As in regzecA5, an unreadable date throws here before any message reaches err.
                rozvfond.fro = DateTime.Parse(poleUdaju["10009"].First());
                rozvfond.froSpecified = true;
            }
            else
            {
                rozvfond.froSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10009");
            }

            
            var kl = new RegZec27.clientType();

            if (poleUdaju.ContainsKey("10051"))
            {
                kl.ikmpsv = poleUdaju["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            rozvfond.client = kl;

            // comp.nvs stays unset in this action.
            var comp = new RegZec27.compType();
            if (poleUdaju.ContainsKey("10221"))
            {
                comp.vs = poleUdaju["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaja 10221");
            }
            if (poleUdaju.ContainsKey("10120"))
            {
                comp.nam = poleUdaju["10120"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }

            rozvfond.comp = comp;


            var job = new RegZec27.jobType();

            if (poleUdaju.ContainsKey("10228"))
            {
                job.oid = poleUdaju["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            rozvfond.job = job;

            // forin is always attached, and 10092 and 10093 are required whether or not any
            // address item is present.
            var forin = new RegZec27.forinType();
            if (poleUdaju.ContainsKey("10092"))
            {
                forin.cur = poleUdaju["10092"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10092");
            }

            if (poleUdaju.ContainsKey("10093"))
            {
                forin.nam = poleUdaju["10093"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10093");
            }

            // The address items are checked only when at least one of 10095 to 10099 is present.
            // In that case 10095, 10098 and 10097 become required, while 10094 and 10096 stay
            // optional. For example, a form with only 10099 filled gets three conditional
            // messages, for 10095, 10098 and 10097.
            if (poleUdaju.ContainsKey("10095") || poleUdaju.ContainsKey("10096") || poleUdaju.ContainsKey("10097") || poleUdaju.ContainsKey("10098") || poleUdaju.ContainsKey("10099"))
            {

                if (poleUdaju.ContainsKey("10094"))
                {
                    forin.str = poleUdaju["10094"].First();
                }


                if (poleUdaju.ContainsKey("10095"))
                {
                    forin.num = poleUdaju["10095"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10095");
                }

                if (poleUdaju.ContainsKey("10096"))
                {
                    forin.onum = poleUdaju["10096"].First();
                }

                if (poleUdaju.ContainsKey("10098"))
                {
                    forin.pnu = poleUdaju["10098"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10098");
                }

                if (poleUdaju.ContainsKey("10097"))
                {
                    forin.cit = poleUdaju["10097"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10097");
                }

            }


            // 10099 is required in every case, so a form with none of 10095 to 10099 gets only
            // this address message and skips the conditional ones.
            if (poleUdaju.ContainsKey("10099"))
            {
                forin.cnt = poleUdaju["10099"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10099");
            }
            // In action 6, items 10100 and 10101 are optional and add no message when absent.
            if (poleUdaju.ContainsKey("10100"))
            {
                forin.id = poleUdaju["10100"].First();
               
            }

            if (poleUdaju.ContainsKey("10101"))
            {
                forin.sec = poleUdaju["10101"].First();
               
            }
            rozvfond.forin = forin;



            // Attachments are loaded exactly as in regzecA5, and rows without a blob id are
            // skipped.
            var seznam = new System.Collections.Generic.List<RegZec27.attachsTypeAttach>();
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(
                    string.Format(
                        "SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}",
                        idForm),
                    null))


            {


                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    int? blobId = dr["id_blobu"] as int?;
                    if (blobId != null)
                    {
                        var attach = new RegZec27.attachsTypeAttach();
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob(blobId.Value);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        seznam.Add(attach);
                    }


                }
            }
            var pole = seznam.ToArray();
            rozvfond.attachs = pole;

          

            // Messages are formatted and appended to err by the same rules as in regzecA5.
            var check = new RegZec2025();
            string chybazprac = check.PopisChybRegzec(idForm, chyby);

            if (!string.IsNullOrEmpty(chybazprac))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += chybazprac;
                }
                else
                {
                    err += "\r\n" + chybazprac;
                }

                if (!last)
                {
                    err += "\r\n";
                }
            }



            // Returned even when messages were recorded.
            return rozvfond;
        }




        /// <summary>
        /// Builds the action "7" record with the same groups as regzecA6, except that item 10100 is
        /// required here.
        /// </summary>
        public RegZec27.employeeType regzecA7(int poradi, int idForm, bool last, ref string err)
        {

            List<string> chyby = new List<string>();
            // Unlike the other three methods, this query has no IS NOT NULL filter and groups by
            // the item number as stored, without trimming. Keys are therefore compared exactly
            // against the item numbers used in the lookups below.
            var poleUdaju = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm}").ToList(new { cis_polozky = "", hodnota = "" })
          .GroupBy(x => x.cis_polozky)
          .ToDictionary(
             g => g.Key,
             g => g.Select(x => x.hodnota?.Trim()).ToList()
          );


            // Here a NULL value becomes null after the conditional Trim and drops its whole item.
            // In the other methods NULL rows are filtered out in SQL, and only the remaining
            // values are checked.
            var keysToRemove = poleUdaju
    .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
    .Select(kvp => kvp.Key)
    .ToList();

            foreach (var key in keysToRemove)
            {
                poleUdaju.Remove(key);
            }

            var newrep = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "7",
                dat = DateTime.Now,

            };


            if (poleUdaju.ContainsKey("10004"))
            {
                newrep.dep = poleUdaju["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }

            if (poleUdaju.ContainsKey("10009"))
            {
                // An unreadable date throws FormatException here, as in the other methods.
                newrep.fro = DateTime.Parse(poleUdaju["10009"].First());
                newrep.froSpecified = true;
            }
            else
            {
                newrep.froSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10009");
            }

            var kl = new RegZec27.clientType();

            if (poleUdaju.ContainsKey("10051"))
            {
                kl.ikmpsv = poleUdaju["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            newrep.client = kl;

            var comp = new RegZec27.compType();
            if (poleUdaju.ContainsKey("10221"))
            {
                comp.vs = poleUdaju["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaja 10221");
            }
            if (poleUdaju.ContainsKey("10120"))
            {
                comp.nam = poleUdaju["10120"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }

            newrep.comp = comp;


            var job = new RegZec27.jobType();

            if (poleUdaju.ContainsKey("10228"))
            {
                job.oid = poleUdaju["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            newrep.job = job;

            var forin = new RegZec27.forinType();
            if (poleUdaju.ContainsKey("10092"))
            {
                forin.cur = poleUdaju["10092"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10092");
            }

            if (poleUdaju.ContainsKey("10093"))
            {
                forin.nam = poleUdaju["10093"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10093");
            }

            // The same conditional address rule as in regzecA6: any of 10095 to 10099 makes 10095,
            // 10098 and 10097 required.
            if (poleUdaju.ContainsKey("10095") || poleUdaju.ContainsKey("10096") || poleUdaju.ContainsKey("10097") || poleUdaju.ContainsKey("10098") || poleUdaju.ContainsKey("10099"))
            {

                if (poleUdaju.ContainsKey("10094"))
                {
                    forin.str = poleUdaju["10094"].First();
                }


                if (poleUdaju.ContainsKey("10095"))
                {
                    forin.num = poleUdaju["10095"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10095");
                }

                if (poleUdaju.ContainsKey("10096"))
                {
                    forin.onum = poleUdaju["10096"].First();
                }

                if (poleUdaju.ContainsKey("10098"))
                {
                    forin.pnu = poleUdaju["10098"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaja 10098");
                }

                if (poleUdaju.ContainsKey("10097"))
                {
                    forin.cit = poleUdaju["10097"].First();
                }
                else
                {
                    chyby.Add("Není vyplněn podmínečně povinný údaj 10097");
                }

            }


            if (poleUdaju.ContainsKey("10099"))
            {
                forin.cnt = poleUdaju["10099"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10099");
            }
            // Unlike regzecA6, 10100 is required here, while 10101 stays optional.
            if (poleUdaju.ContainsKey("10100"))
            {
                forin.id = poleUdaju["10100"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10100");
            }

            if (poleUdaju.ContainsKey("10101"))
            {
                forin.sec = poleUdaju["10101"].First();
            }
            newrep.forin = forin;

            // Attachments are loaded as in regzecA5.
            var seznam = new System.Collections.Generic.List<RegZec27.attachsTypeAttach>();
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(
                    string.Format(
                        "SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}",
                        idForm),
                    null))


            {


                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    int? blobId = dr["id_blobu"] as int?;
                    if (blobId != null)
                    {
                        var attach = new RegZec27.attachsTypeAttach();
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob(blobId.Value);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        seznam.Add(attach);
                    }


                }
            }
            var pole = seznam.ToArray();
            newrep.attachs = pole;



            // The same rules for appending to err as in regzecA5.
            var check = new RegZec2025();
            string chybazprac = check.PopisChybRegzec(idForm, chyby);

            if (!string.IsNullOrEmpty(chybazprac))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += chybazprac;
                }
                else
                {
                    err += "\r\n" + chybazprac;
                }

                if (!last)
                {
                    err += "\r\n";
                }
            }


            // Returned whether or not messages were produced.
            return newrep;
        }



        /// <summary>
        /// Builds the action "8" record. It reads no date item, no forin group and no nvs, but it
        /// requires item 10226 on the job.
        /// </summary>
        public RegZec27.employeeType regzecA8(int poradi, int idForm, bool last, ref string err)
        {

            List<string> chyby = new List<string>();
            // Item loading and the empty-value filter below match regzecA5.
            var poleUdaju = SqlPrikaz.ExecuteCommand($"SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = {idForm} AND hodnota IS NOT NULL").ToList(new { cis_polozky = "", hodnota = "" })
          .GroupBy(x => x.cis_polozky.Trim())
          .ToDictionary(
             g => g.Key,
             g => g.Select(x => x.hodnota?.Trim()).ToList()
          );


            var keysToRemove = poleUdaju
    .Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s)))
    .Select(kvp => kvp.Key)
    .ToList();

            foreach (var key in keysToRemove)
            {
                poleUdaju.Remove(key);
            }

            // In this action only dep, client, comp and job are filled from form items.
            var empterm = new RegZec27.employeeType()
            {
                sqnr = poradi.ToString(),
                act = "8",
                dat = DateTime.Now,

            };

            if (poleUdaju.ContainsKey("10004"))
            {
                empterm.dep = poleUdaju["10004"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10004");
            }

            var kl = new RegZec27.clientType();

            if (poleUdaju.ContainsKey("10051"))
            {
                kl.ikmpsv = poleUdaju["10051"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10051");
            }
            empterm.client = kl;

            var comp = new RegZec27.compType();
            if (poleUdaju.ContainsKey("10221"))
            {
                comp.vs = poleUdaju["10221"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10221");
            }
            if (poleUdaju.ContainsKey("10120"))
            {
                comp.nam = poleUdaju["10120"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10120");
            }

            empterm.comp = comp;


            var job = new RegZec27.jobType();

            if (poleUdaju.ContainsKey("10228"))
            {
                job.oid = poleUdaju["10228"].First();
            }
            else
            {
                chyby.Add("Není vyplněn povinný údaj 10228");
            }
            // 10226 sets notstart only when its first trimmed value is exactly "A" or "N",
            // compared case-sensitively. Any other value, such as "a", is treated like a missing
            // item and produces the same message.
            if (poleUdaju.ContainsKey("10226") && poleUdaju["10226"].First() == "A")
            {
                job.notstart = RegZec27.simpleLType.A;
                job.notstartSpecified = true;
            }
            else if (poleUdaju.ContainsKey("10226") && poleUdaju["10226"].First() == "N")
            {
                job.notstart = RegZec27.simpleLType.N;
                job.notstartSpecified = true;
            }
            else
            {
                // With the flag false, notstart is marked as not supplied, whatever its default
                // value.
                job.notstartSpecified = false;
                chyby.Add("Není vyplněn povinný údaj 10226");
            }
            empterm.job = job;


            // Attachments are loaded as in regzecA5.
            var seznam = new System.Collections.Generic.List<RegZec27.attachsTypeAttach>();
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(
                    string.Format(
                        "SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}",
                        idForm),
                    null))


            {


                while (dr.Read())
                {
                    string nazev = dr["nazev"] as string;
                    string popis = dr["popis"] as string;
                    int? blobId = dr["id_blobu"] as int?;
                    if (blobId != null)
                    {
                        var attach = new RegZec27.attachsTypeAttach();
                        attach.data = SqlPrikaz.LoadByteFromInfoBlob(blobId.Value);
                        attach.name = nazev.SafeTrim();
                        attach.desc = popis.SafeTrim();
                        seznam.Add(attach);
                    }


                }
            }
            var pole = seznam.ToArray();
            empterm.attachs = pole;

            

            // Messages are appended to err by the same rules as in regzecA5.
            var check = new RegZec2025();
            string chybazprac = check.PopisChybRegzec(idForm, chyby);

            if (!string.IsNullOrEmpty(chybazprac))
            {
                if (string.IsNullOrEmpty(err))
                {
                    err += chybazprac;
                }
                else
                {
                    err += "\r\n" + chybazprac;
                }

                if (!last)
                {
                    err += "\r\n";
                }
            }

            // Returned even when messages were recorded, so callers must check err.
            return empterm;
        }
    }
}
