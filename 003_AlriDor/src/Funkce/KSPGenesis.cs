/*
 * Declares plain value structs that carry shift and monthly working-time data between calculation
 * routines; the only behaviour is one initializer. StrCasovyMesicniFond wraps a month's total fund
 * and day count around a StrPracdnySvatky. That struct holds working-day and holiday counts and
 * hours, plus a list of StrDelkySmen shift-length records, each of which can embed a StrTeamSmeny
 * for one team shift. Most fields are nullable, so a default instance has null counts and a null
 * list until Reset fills them.
 */
#region using
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.ServiceModel;
using System.Web;
using System.Runtime.CompilerServices;
using System.Data.Common;
using System.Web.Configuration;
using Telerik.Web.UI;
using AlriDor.Data;
using Stazek = AlriDor.Power.Stazek;
using AlriDor.Extensions;
using fan = AlriDor.Funkce.Angaz;
using fpf = AlriDor.Funkce.PlanovaciKalendar;
using fca = AlriDor.Funkce.dtCasEvidence;
using fd = AlriDor.Funkce.dtDovolena;
using fsd = AlriDor.Funkce.dtSkupinyDovolene;
using ftrip = AlriDor.Funkce.dtTrip;
using ftd = AlriDor.Funkce.dtTripDny;
using ftp = AlriDor.Funkce.dtTripPaus;
using ftu = AlriDor.Funkce.dtTripUdaje;
using fl = AlriDor.Funkce.Logovani;
using fm = AlriDor.Funkce.Mesicni;
using fnud = AlriDor.Funkce.dtNahrazDovol;
using fru = AlriDor.Funkce.dtRozdelDovolUcty;
using fsz = AlriDor.Funkce.dtStavZakazky;
using fsp = AlriDor.Funkce.dtStavPrac;
using fz = AlriDor.Funkce.dtZakazky;
#endregion

namespace AlriDor.Funkce
{
    #region struktura Smeny 
    /// <summary>
    /// struktura Smeny 
    /// </summary>
    public struct StrSmeny
    {


        public int? Prumer;
        public bool? PrumerNepocitat;
        public dtCasEvidence.StrSmenyOdlisne Odlisne;
    }
    #endregion

    #region  struktura Delky_smen_ic 
    /// <summary>
    /// struktura Delky_smen_ic 
    /// </summary>
    public struct StrDelkySmen
    {
        public int? Ic;
        public string Nazev;
        public DateTime? Od;
        public DateTime? Do;
        public decimal? Delka;
        public int? TSID;
        public StrTeamSmeny TeamSmeny;
    }
    #endregion

    #region struktura pracovni_fond 
    /// <summary>
    /// struktura pracovni_fond 
    /// </summary>
    public struct StrPracdnySvatky
    {
        public short? Prac; // : pracovní dny
        public short? Svat; // : svátky
        public decimal? Prhod; // : odpracované hodiny
        public decimal? Svhod; // : svátky - hodiny
        public List<StrDelkySmen> Ddny;
        public string ChHodn;
        public string ChText;
    }

    /// <summary>
    /// struktura pracovni_fond 
    /// </summary>
    public struct StrCasovyMesicniFond
    {
        public StrPracdnySvatky PracdnySvatky;
        public Decimal? Fond; // : odpracované hodiny
        public Int32? Cdny; //Celkový počet dní

        /// <summary>
        /// Sets every field to zero or an empty value so callers can add to totals and to Ddny
        /// without null checks. PracdnySvatky is replaced first with a fresh struct, and the
        /// following lines then overwrite its null counts, null strings and null list.
        /// </summary>
        public static void Reset(out StrCasovyMesicniFond ret)
        {
            ret.PracdnySvatky = new StrPracdnySvatky();
            ret.Cdny = 0;
            ret.Fond = 0;
            ret.PracdnySvatky.Prac = 0;
            ret.PracdnySvatky.Svat = 0;
            ret.PracdnySvatky.Prhod = 0;
            ret.PracdnySvatky.Svhod = 0;
            // A new list on each call, so two reset instances never share one Ddny list, even
            // though copying the struct would copy the list reference.
            ret.PracdnySvatky.Ddny = new List<StrDelkySmen>();
            ret.PracdnySvatky.ChHodn = "";
            ret.PracdnySvatky.ChText = "";
        }
    }

    #endregion


    #region struktura StrTeamSmeny 
    /// <summary>
    /// struktura StrTeamSmeny 
    /// </summary>
    public struct StrTeamSmeny
    {
        public DateTime Od;
        public DateTime Do;
        public int DelkaHod;
        public DateTime? SkonceniVeSmene;
        public Decimal Ubrat;
        public Convert.EnumSmenaTyp SmenaTyp;
    }
    #endregion


}
