/*
 * Exposes a SOAP endpoint that records one attendance pass sent by an external system. PruchodVloz
 * authenticates the caller through the AuthKeyHeader SOAP header and fills in a missing employment
 * relation number with the one valid today. It then builds a Dch_Casy.Str_Dch_Casy record and
 * stores it either as the end of an open interval or as a plain insert. Every outcome is reported
 * in a DchPruchodResult: ErrorCode 0 with an empty string on success, a negative code and a
 * message otherwise.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;
using AlriDor;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Dochazka;
using AlriDor.Funkce;

namespace ObveRia.WebServices
{
/// <summary>
/// Summary description for DchPruchody
/// </summary>
[WebService(Namespace = "brarimex/WebServices")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[ToolboxItem(false)]
    public class DchPruchody : System.Web.Services.WebService
    {
        /// <summary>
        /// ASP.NET fills this from the SOAP header named in SoapHeaderAttribute on PruchodVloz; it
        /// stays null when the caller sends no header.
        /// </summary>
        public AuthKeyHeader AuthHeader;

        /// <summary>
        /// Returns null when the call may proceed, otherwise the message that PruchodVloz reports
        /// with ErrorCode -401. The checks run in order: extension active, key configured, header
        /// present, key equal.
        /// </summary>
        private string Authentication(AuthKeyHeader auth)
        {
            if (!Globals.RAActive("IMPORT_PRUCHODU")) return "Autentizace:Není povoleno rozšíření Import průchodů. Kontaktujte obchodní oddělení firmy KS program";
            
            string obveRiaAuthKey = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("WsAuthKey", null);
            // With no WsAuthKey in configuration the method returns null before looking at the
            // header, so the call proceeds without one.
            if (obveRiaAuthKey == null) return null;
            
            if (auth==null) return "Autentizace: metoda musí být volána s autentizační SOAP hlavičkou AuthKeyHeader.";
            
            if (obveRiaAuthKey==null) return "Autentizace: není nastaven autentizační klíč AppSettings/WsAuthKey v konfiguračním souboru KS portálu.";
            // Plain string inequality, so the key comparison is ordinal and case-sensitive.
            if (auth.AuthKey != obveRiaAuthKey) return "Autentizace: nesprávný klíč.";

            return null;
        }

        [WebMethod(EnableSession = true, 
            Description = "Import průchodů do KS docházky.")]
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeader")]
        public DchPruchodResult PruchodVloz(DchPruchod pr)
        {
            DchPruchodResult res = new DchPruchodResult();
            // These preset values survive only on the exception path, where ErrorString is
            // overwritten, so callers see -99 after any thrown exception.
            res.ErrorCode = -99;
            res.ErrorString = "Chyba";

            try
            {
                // The shared Globals.Db is created once from the default database name and reused
                // by later calls; this happens before authentication.
                if (Globals.Db == null) {
                    Globals.Db = DatabasePodleParam.Create(DatabasePodleParam.GetDefautlDbName());
                    BraneVio.WriteLine("Aktivní DB", Globals.Db.ConnectionStringWithoutCredentials);
                }


                // autentizace
                string authErr = this.Authentication(AuthHeader);
                if (authErr != null)
                {
                    res.ErrorCode = -401;
                    res.ErrorString = authErr;
                    return res;
                }


                // The relation is looked up for today's date, not for pr.Cas, and a negative
                // result ends the call with -98.
                if (!pr.CisloPom.HasValue)
                {
                    short poz;
                    Prac_pom.Platny_Pomer_Den(pr.OsCislo, DateTime.Now.Date, out poz);
                    if (poz < 0)
                    {
                        res.ErrorCode = -98;
                        res.ErrorString = "Poměr nezjištěn.";
                        return res;
                    }

                    pr.CisloPom = poz;
                }

                Dch_Casy.Str_Dch_Casy pruchod = new Dch_Casy.Str_Dch_Casy();
                pruchod.Os_cislo = pr.OsCislo;
                pruchod.Cislo_pom = pr.CisloPom.Value;
                // Cas.Value throws when Cas was omitted; the catch below then returns -99 with
                // that message.
                pruchod.Cas = pr.Cas.Value;
                pruchod.Kod = pr.Kod;
                pruchod.Operace = "t";
                pruchod.Uzivatel = "WebService";
                pruchod.Poznamka = pr.Poznamka;

                // This extra check runs only when the app setting is true; it defaults to false.
                if (AppConfiguration.GetAppSetting<bool>("DchPruchody.PruchodVloz.DoplnOdchod", false))
                {
                    // prubezny import
                    string pom, op_posledni;
                    DateTime? cas_posledni;
                    if (!PorizeniDen.PosledniIntevalovyPruchodOk(pr.OsCislo, pr.CisloPom.Value, pr.Kod, pr.Cas.Value, out pom, out op_posledni, out cas_posledni))
                    {
                        // A failed check still succeeds when automatic departure is enabled and
                        // the last operation was "start": an interval end is inserted, and
                        // execution then continues to the insertion below. Any other failed check
                        // returns -97.
                        if (ParametryDochazky.AUT_ODCHOD && op_posledni=="start")
                        { 
                            // doplnit odchod
                            Dch_Casy.InsertKonecIntervalu(pruchod);
                        } 
                        else
                        {
                            res.ErrorCode = -97;
                            res.ErrorString = "Opakovaný odchod.";
                            return res;
                        }
                    }
                }
             
          
               ParametryDochazky dp = new ParametryDochazky();
               // Departure codes close an open interval through InsertKonecIntervalu; all other
               // codes go through DbInsert.
               if (dp.IsKodOdchod(pruchod.Kod))
               {
                   Dch_Casy.InsertKonecIntervalu(pruchod);
               }
               else
               {
                   Dch_Casy.DbInsert(pruchod, true, true);
               }


            }
            catch (Exception ex)
            {
                // Message, inner message, source and stack trace are joined with ";\r\n"
                // separators; ErrorCode keeps the preset -99.
                res.ErrorString = ex.Message;
                if (ex.InnerException != null) res.ErrorString += ";\r\nInnerException=" + ex.InnerException.Message;
                if (ex.Source != null) res.ErrorString += ";\r\nSource=" + ex.Source;
                if (ex.StackTrace != null) res.ErrorString += ";\r\nStackTrace=" + ex.StackTrace;

                return res;
            }

            // Reached only when no earlier return fired.
            res.ErrorCode = 0;
            res.ErrorString = string.Empty;
            return res;
        }
    }

    /// <summary>
    /// ErrorCode values set by PruchodVloz: 0 success, -401 authentication, -98 no relation found,
    /// -97 repeated departure, -99 exception.
    /// </summary>
    public class DchPruchodResult
    {
        public int ErrorCode;
        public string ErrorString;
    }

    /// <summary>
    /// PruchodVloz reads OsCislo, CisloPom, Kod, Cas and Poznamka from this record.
    /// </summary>
    public class DchPruchod
    {
        [XmlElement(IsNullable = false)]
        public decimal OsCislo;

        /// <summary>
        /// Leaving this null makes PruchodVloz look up today's valid relation for OsCislo.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public short? CisloPom;

        [XmlElement(IsNullable = false)]
        public int Kod;

        [XmlElement(IsNullable = true)]
        public string Prac_str;

        /// <summary>
        /// Nullable in the XML schema, but PruchodVloz requires a value.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public DateTime? Cas;

        [XmlElement(IsNullable = true)]
        public string Doba;

        [XmlElement(IsNullable = true)]
        public string Kodprst;

        [XmlElement(IsNullable = true)]
        public decimal? Sazba;

        [XmlElement(IsNullable = true)]
        public decimal? Castka;
        /// <summary>
        /// vzdálenost v metrech
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string C_pole1;

        /// <summary>
        /// Souřadnice lat,lon
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string C_pole2;

        [XmlElement(IsNullable = true)]
        public long? N_pole1;

        [XmlElement(IsNullable = true)]
        public long? N_pole2;

        [XmlElement(IsNullable = true)]
        public string Poznamka;
    }

}
