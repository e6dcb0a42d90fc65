/*
 * Lets a manager decide the pending hour splits of one project stored in chr_rozpad. Pending rows
 * are those with potvrzeno 'a' and an empty or null schvaleno. They are found by date range or by
 * project, then approved or rejected for one employee number and cislo_pom, and that employee is
 * emailed. Projekt comes from the base constructor and limits every query except the project list,
 * which is limited by the current or represented user. Schvalit and Zamitnout run their update
 * before sending mail, so a mail error surfaces after the data change has already been executed.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AlriDor.ZakSpec.ValvalioRozpad
{
    public class ChrRozpad2Manager : ChrRozpad2Base
    {
        /// <summary>
        /// Os číslo vedoucího (aktuálního zastupovaného uživatele)
        /// </summary>
        public decimal OsCisloManagera { get; internal set; } = 0;

        public ChrRozpad2Manager(string projekt, decimal os_cislo_managera) : base(projekt)
        {
            OsCisloManagera = os_cislo_managera;
        }

        /// <summary>
        /// Returns the span from the earliest to the latest date of pending rows, optionally
        /// limited to one employee and relation. An aggregate without grouping always yields one
        /// row, so a range object comes back even when nothing matches, with both bounds taken from
        /// the fallback passed to GetDateTime.
        /// </summary>
        public Itenso.TimePeriod.TimeRange RozsahProSchvaleni(OSC_POMER osc_prodriz_zamce = null)
        {
            Itenso.TimePeriod.TimeRange range = null;
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoString("projekt", Projekt) };
            string osc_filter = string.Empty;
            if (osc_prodriz_zamce != null)
            {
                par.Add(new VelmeZoOsCislo(osc_prodriz_zamce.Os_cislo));
                par.Add(new VelmeZoCisloPom(osc_prodriz_zamce.Cislo_pom));
                // The filter text is appended only together with its two parameters, so its
                // placeholders always have values.
                osc_filter = " and C.os_cislo=@os_cislo and C.cislo_pom=@cislo_pom ";
            }

            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select min(C.datum), max(C.datum) from chr_rozpad C where C.dim1=@projekt " + osc_filter + " and C.potvrzeno='a' and (C.schvaleno is null or C.schvaleno='')", ref par))
            {
                if (rdr.Read())
                {
                    range = new Itenso.TimePeriod.TimeRange(GetNullOrData.GetDateTime(rdr, 0, default(DateTime)),
                        GetNullOrData.GetDateTime(rdr, 1, default(DateTime)));
                }
            }

            return range;
        }

        /// <summary>
        /// Sets schvaleno to 'a' on the employee's pending rows inside the range, with both bounds
        /// cut to whole dates. Rows already decided are not touched, so a repeated call changes no
        /// rows but still sends another email.
        /// </summary>
        public void Schvalit(Itenso.TimePeriod.TimeRange range, decimal os_cislo, short cislo_pom)
        {
            string sql_upd = $"update chr_rozpad set schvaleno='a' " +
                $" where dim1=@projekt and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                $" and datum between {SqlPrikaz.DateTimeToString(range.Start.Date)} and " +
                $" {SqlPrikaz.DateTimeToString(range.End.Date)} and potvrzeno='a' and (schvaleno='' or schvaleno is null)";

            var par = new ParametryPrikazu {
                new VelmeZoString("projekt", Projekt),
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom)
            };
            SqlPrikaz.ExecuteNonQuery(sql_upd, true, par);

            List<decimal> adresat = new List<decimal>();
            adresat.Add(os_cislo);
            OdeslatNotifikaci(adresat, Globals.OsCisloAktUserNeboZastupovany, StavyRozpadHodinChr.schvaleny, Projekt, range);
        }

        public void Zamitnout(Itenso.TimePeriod.TimeRange range, decimal os_cislo, short cislo_pom)
        {
            // Rejection also clears potvrzeno, so these rows leave the pending set of
            // RozsahProSchvaleni and ProjektyProManagera until potvrzeno is 'a' again.
            string sql_upd = $"update chr_rozpad set potvrzeno=null, schvaleno='z' " +
                $"where dim1=@projekt and os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                $"and datum between {SqlPrikaz.DateTimeToString(range.Start.Date)} and " +
                $" {SqlPrikaz.DateTimeToString(range.End.Date)} and potvrzeno='a' and (schvaleno='' or schvaleno is null)";

            var par = new ParametryPrikazu {
                new VelmeZoString("projekt", Projekt),
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom)
            };
            SqlPrikaz.ExecuteNonQuery(sql_upd, true, par);

            List<decimal> adresat = new List<decimal>();
            adresat.Add(os_cislo);
            OdeslatNotifikaci(adresat, Globals.OsCisloAktUserNeboZastupovany, StavyRozpadHodinChr.zamitnuty, Projekt, range);
        }

        /// <summary>
        /// Lists projects that have pending rows and whose vedouci matches the current or
        /// represented user, as pairs of trimmed project number and "number name" text.
        /// </summary>
        public List<KeyValuePair<string, string>> ProjektyProManagera()
        {
            var projekty = new List<KeyValuePair<string, string>>();
            // The last two characters of vedouci are cut off before conversion, e.g. '1234501'
            // becomes 12345. A remainder that is not a number makes the conversion raise an error
            // in SQL.
            string sql = "select distinct R.dim1, C.nazev " +
                " from chr_rozpad R, cis_projekty C " +
                " where CONVERT(DECIMAL(10,0), LEFT(vedouci, LEN(vedouci) - 2))=@os_cislo " +
                " and R.dim1=C.cislo and R.potvrzeno='a' and (R.schvaleno is null or R.schvaleno='') ";
            var par = new ParametryPrikazu {
                new VelmeZoOsCislo(Globals.OsCisloAktUserNeboZastupovany)
            };

            using (var rdr = SqlPrikaz.ExecuteReader(sql, par))
            {
                while (rdr.Read())
                {
                    string cislo = GetNullOrData.GetString(rdr, 0, "").Trim();
                    string nazev = GetNullOrData.GetString(rdr, 1, "").Trim();
                    KeyValuePair<string, string> kv = new KeyValuePair<string, string>(cislo, cislo + " " + nazev);
                    projekty.Add(kv);
                }
            }
            return projekty;
        }

        public void OdeslatNotifikaci(List<decimal> os_cisla_adresatu, decimal os_cislo_zamce, ChrRozpad2Manager.StavyRozpadHodinChr stav, string projekt, Itenso.TimePeriod.TimeRange range)
        {
            // Recipients without a work email are skipped. The first send failure is rethrown with
            // the number and address, which ends the loop, so later recipients get no mail.
            os_cisla_adresatu.ForEach(aa => {
                string email = Pracovnik.GetEmailDoPrace(aa);
                if (!string.IsNullOrEmpty(email))
                {
                    Email.TMailBody body = CreateMailBody(stav, projekt, os_cislo_zamce, range.Start.Date, range.End.Date);
                    Email.TMailMessage m = new Email.TMailMessage(
                        new Email.TMailAddress(email, Pracovnik.CeleJmeno(aa, "{titul} {jmeno} {prijmeni}{titul_za}")),
                        "Rozpad na projekty", "", VariantaMailu.Nespecifikovano);
                    m.SetBody(body);
                    try
                    {
                        m.Send();
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Při odesílání emailu zaměstnanci s os. číslem {aa} a emailem {email} došlo k chybě", e);
                    }
                }
            });
        }

        public Email.TMailBody CreateMailBody(StavyRozpadHodinChr stav, string projekt,
            decimal os_cislo_zamce, DateTime datum_od, DateTime datum_do)
        {
            string subject = null;
            // Each of the three enum values has its own subject text. Any other value leaves
            // subject null.
            if (stav == StavyRozpadHodinChr.potvrzeny)
            {
                subject = "[%Potvrzení - rozpad na projekty%]";
            }
            else if (stav == StavyRozpadHodinChr.schvaleny)
            {
                subject = "[%Schválení - rozpad na projekty%]";
            }
            else if (stav == StavyRozpadHodinChr.zamitnuty)
            {
                subject = "[%Zamítnutí - rozpad na projekty%]";
            }

            var rep = new Email.TMailBody(subject);
            rep.OP1T = WebControlHelperProxy.ZmenaTextu("[%Zpracovatel%]");
            rep.OP1 = Pracovnik.OsCisloCeleJmeno(os_cislo_zamce);

            rep.OP2T = WebControlHelperProxy.ZmenaTextu("[%Stav%]"); ;
            rep.OP2 = subject;

            rep.OP3T = WebControlHelperProxy.ZmenaTextu("[%Projekt%]"); ;
            rep.OP3 = projekt;

            // Reads as subject, a colon and the from-to dates in the current culture's short date
            // format, joined by a hyphen.
            rep.Pozadavek = subject + ": " + datum_od.ToString("d") + "-" + datum_do.ToString("d");

            return rep;
        }

        public enum StavyRozpadHodinChr
        {
            potvrzeny = 0,
            schvaleny = 1,
            zamitnuty = 2
        }

    }
}
