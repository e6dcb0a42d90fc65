/*
 * Builds one employee record for a registration submission from the stored item values and
 * attachments of a single form. regzecA310 reads every item code and value pair for the form and
 * drops codes that have a blank value. It maps the known codes onto nested employee, client,
 * address, company and job objects, and collects a message for each missing required code. It then
 * loads the form's attachments from blob storage and appends a formatted error text to the
 * caller's err string through PopisChybRegzec.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class RegZec2025
    {
        /// <summary>
        /// poradi becomes the record's sequence number, act is fixed to "3" and dat is the current
        /// time; err is shared across calls so that messages for several records build up in one
        /// string, and last decides whether a trailing line break is added.
        /// </summary>
        public RegZec25.employeeType regzecA310(int poradi, int idForm, bool last, ref string err)
        {
            List<string> chyby = new List<string>();
            // Rows are grouped by item code, and values are trimmed with null propagation, so a
            // null value stays null; for example rows (10004,"A ") and (10004,"B") give 10004 ->
            // ["A","B"], and only First is read below.
            Dictionary<string, List<string>> udajeDennikPP = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString()).ToList(new
            {
                cis_polozky = "",
                hodnota = ""
            }).GroupBy(x => x.cis_polozky)
            .ToDictionary(g => g.Key, g => g.Select(x => x.hodnota?.Trim()).ToList());
            // A code is removed if any of its values is null or whitespace, even when another row
            // for that code has text, so the item is then treated as missing; the keys are copied
            // with ToList first because removing entries while enumerating a Dictionary throws.
            foreach (var key in udajeDennikPP.Where(kvp => kvp.Value != null && kvp.Value.Any(s => string.IsNullOrWhiteSpace(s))).Select(kvp => kvp.Key).ToList())
            {
                udajeDennikPP.Remove(key);
            }
            RegZec25.employeeType zamestnanec = new RegZec25.employeeType
            {
                sqnr = poradi.ToString(),
                act = "3",
                dat = DateTime.Now
            };
            if (udajeDennikPP.ContainsKey("10004"))//kod_z
            {
                zamestnanec.dep = udajeDennikPP["10004"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10004"); }
            if (udajeDennikPP.ContainsKey("10009"))//Datum nastupu zamestance
            {
                // DateTime.Parse uses the current culture, and text it cannot parse throws a
                // FormatException instead of adding a message to chyby.
                zamestnanec.fro = DateTime.Parse(udajeDennikPP["10009"].First());
                // The Specified flag must be set, otherwise the XML serializer omits fro even
                // though it has a value.
                zamestnanec.froSpecified = true;
            }
            else { zamestnanec.froSpecified = false; chyby.Add("Není vyplněn povinný údaj 10009"); }
            // The client object is attached to the employee even when none of its codes are
            // present.
            RegZec25.clientType ic = new RegZec25.clientType();
            if (udajeDennikPP.ContainsKey("10059") || udajeDennikPP.ContainsKey("10067"))
            {
                RegZec25.statType sta = new RegZec25.statType();
                if (udajeDennikPP.ContainsKey("10059"))
                {
                    sta.mal = udajeDennikPP["10059"].First();
                }
                if (udajeDennikPP.ContainsKey("10067"))
                {
                    sta.cnt = udajeDennikPP["10067"].First();
                }
                ic.stat = sta;
            }
            if (udajeDennikPP.ContainsKey("10057"))//Pojistne cislo
            {
                ic.bno = udajeDennikPP["10057"].First();
            }
            // When both 10057 and 10058 exist, 10058 wins because it is assigned later.
            if (udajeDennikPP.ContainsKey("10058"))//Pojistne cislo
            {
                ic.bno = udajeDennikPP["10058"].First();
            }
            if (udajeDennikPP.ContainsKey("10051"))
            {
                ic.ikmpsv = udajeDennikPP["10051"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10051"); }
            if (udajeDennikPP.ContainsKey("10053") || udajeDennikPP.ContainsKey("10054")
              || udajeDennikPP.ContainsKey("10055"))
            {
                RegZec25.nameType stn = new RegZec25.nameType();
                if (udajeDennikPP.ContainsKey("10053"))
                {
                    stn.sur = udajeDennikPP["10053"].First();
                }
                if (udajeDennikPP.ContainsKey("10054"))
                {
                    stn.fir = udajeDennikPP["10054"].First();
                }
                if (udajeDennikPP.ContainsKey("10055"))//Titul
                {
                    stn.tit = udajeDennikPP["10055"].First();
                }
                ic.name = stn;
            }
            if (udajeDennikPP.ContainsKey("10056"))//Datum narozeni
            {
                RegZec25.birthType bt = new RegZec25.birthType();
                bt.dat = DateTime.Parse(udajeDennikPP["10056"].First());
                ic.birth = bt;
            }
            // The address block is created only if one of these codes exists, and once it is
            // created 10078, 10082, 10080 and 10083 become required; 10076 on its own does not
            // create the block.
            if (udajeDennikPP.ContainsKey("10077") || udajeDennikPP.ContainsKey("10078")
                || udajeDennikPP.ContainsKey("10079") || udajeDennikPP.ContainsKey("10080") || udajeDennikPP.ContainsKey("10082") || udajeDennikPP.ContainsKey("10083"))
            {
                RegZec25.intlAdrType sta = new RegZec25.intlAdrType();
                if (udajeDennikPP.ContainsKey("10078"))//Cp
                {
                    sta.num = udajeDennikPP["10078"].First();
                }
                else { chyby.Add("Není vyplněn podmínečně povinný údaja 10078"); }
                if (udajeDennikPP.ContainsKey("10079"))//Co
                {
                    sta.onum = udajeDennikPP["10079"].First();
                }
                if (udajeDennikPP.ContainsKey("10082"))//psc
                {
                    sta.pnu = udajeDennikPP["10082"].First();
                }
                else { chyby.Add("Není vyplněn podmínečně povinný údaj 10082"); }
                if (udajeDennikPP.ContainsKey("10080"))
                {
                    sta.cit = udajeDennikPP["10080"].First();
                }
                else { chyby.Add("Není vyplněn podmínečně povinný údaj 10080"); }
                if (udajeDennikPP.ContainsKey("10083"))
                {
                    sta.cnt = udajeDennikPP["10083"].First();
                }
                else { chyby.Add("Není vyplněn podmínečně povinný údaj 10083"); }
                if (udajeDennikPP.ContainsKey("10076"))//RUIANBOD
                {
                    sta.ruianpoint = udajeDennikPP["10076"].First();
                }
                ic.adr = sta;
            }
            zamestnanec.client = ic;
            RegZec25.compType cc = new RegZec25.compType();
            if (udajeDennikPP.ContainsKey("10221"))
            {
                cc.vs = udajeDennikPP["10221"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10221"); }
            if (udajeDennikPP.ContainsKey("10120"))
            {
                cc.nam = udajeDennikPP["10120"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10120"); }
            zamestnanec.comp = cc;
            RegZec25.jobType zc = new RegZec25.jobType();
            if (udajeDennikPP.ContainsKey("10228"))//Kod povolani
            {
                zc.oid = udajeDennikPP["10228"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10228"); }
            if (udajeDennikPP.ContainsKey("10239"))
            {
                zc.rel = udajeDennikPP["10239"].First();
            }
            else { chyby.Add("Není vyplněn povinný údaj 10239"); }
            // The job start date is optional, so no message is added when it is absent.
            if (udajeDennikPP.ContainsKey("10223"))//Zacatek pracovniho pomeru
            {
                zc.fro = DateTime.Parse(udajeDennikPP["10223"].First());
                zc.froSpecified = true;
            }
            else { zc.froSpecified = false; }
            zamestnanec.job = zc;
            List<RegZec25.attachsTypeAttach> attachsList = new List<RegZec25.attachsTypeAttach>();
            // idForm is an int, so the formatted query text holds only its digits.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(string.Format("SELECT nazev, popis, id_blobu FROM jmhz_prilohy WHERE id_formulare = {0}", idForm), null))
            {
                while (reader.Read())
                {
                    string nazev = reader["nazev"] as string;
                    string popis = reader["popis"] as string;
                    // The as int? cast gives null for a DBNull column or a value of another
                    // numeric type, and such rows are skipped with no attachment.
                    int? idBlobu = reader["id_blobu"] as int?;

                    if (idBlobu.HasValue)
                    {
                        RegZec25.attachsTypeAttach attachsTypeAttach = new RegZec25.attachsTypeAttach
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob(idBlobu.Value),
                            name = nazev.SafeTrim(),
                            desc = popis.SafeTrim()
                        };
                        attachsList.Add(attachsTypeAttach);
                    }
                }
            }
            var attachsTypeAttachArray = attachsList.ToArray();
            zamestnanec.attachs = attachsTypeAttachArray;

            // An empty or null result from PopisChybRegzec means that nothing is appended to err.
            string err1 = PopisChybRegzec(idForm, chyby);
            if (!string.IsNullOrEmpty(err1))
            {
                // For example, an empty err with err1 "X" and last false gives "X\r\n"; a
                // non-empty err first gets a line break before err1 is added.
                if (string.IsNullOrEmpty(err))
                { err += err1; }
                else { err += "\r\n" + err1; }
                if (!last)
                {
                    err += "\r\n";
                }
            }
            // The record is returned even when errors were recorded, so the caller has to check
            // err to know whether it is complete.
            return zamestnanec;
        }
    }
}
