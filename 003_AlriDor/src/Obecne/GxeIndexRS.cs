/*
 * Shared types for pages, messages and small utilities: two parameterless delegates, structs
 * describing a loaded page, an employee number in a company and multi-company access, a surcharge
 * row, and enums for FTP operations, info panel kinds, session data change kinds and trace tree
 * node kinds. The structs carry no behaviour.
 */
namespace AlriDor.Obecne
{
    using System;
    using System.Collections.Generic;
    using DocumentFormat.OpenXml.Wordprocessing;
    #region 'Message Service - to Clients'
    public delegate void StartHandler();
    public delegate void StopHandler();

    public struct StrPageLoadComplete
    {
        public string Url;
        public decimal Os_cislo;
        /// <summary>
        /// Cislo_pom is nullable here, while Os_cislo always holds a value.
        /// </summary>
        public short? Cislo_pom;
    }

    public struct StrOsCisloPodnik
    {
        public decimal OsCislo;
        public long IdPodniku;
        public string NazevPodniku;
    }

    /// <summary>
    /// OsCislaVPodnicich is a list reference, so a default instance holds null and copies of the
    /// struct share one list.
    /// </summary>
    public struct StrViceIcoInfo
    {
        /// <summary>
        /// Id podniku aktuálního zaměstnance.
        /// </summary>
        public int IdPodnikuAktZamestnance;
        /// <summary>
        /// Vyhodnotil procesor dotazu, že je povoleno se podívat do všech podniků.
        /// </summary>
        public bool PristupNaVsechnyPodniky;
        public List<StrOsCisloPodnik> OsCislaVPodnicich;
    }
    #endregion

    public enum FtpParam
    {
        ListDirectory = 0,
        ListDirectoryDetails = 1,
        GetDateTimeStamp = 2,
        UploadFile = 3,
        DeleteFile = 4,
        DownLoadFile = 5,
    }

    public enum InfoPanelTyp
    {
        tip = 0,
        note = 1,
        info = 2,
        important = 3,
        warning = 4,
        caution = 5,
    }

    /// <summary>
    /// castka, plati_od and plati_do are nullable; os_cislo, cislo_pom and kod always hold a value.
    /// </summary>
    public struct Str_priplatky
    {
        public decimal os_cislo;
        public short cislo_pom;
        public short kod;
        public decimal? castka;
        public string disp_str;
        public DateTime? plati_od;
        public DateTime? plati_do;
    }

    public enum TStaticSessionDataChangedType
    {
        Adding = 0,
        Updating = 1,
        Removing = 2,
    }

    /// <summary>
    /// Members start at 1, so a default value of 0 matches no member.
    /// </summary>
    public enum TraceTreeNodeType
    {
        Postback = 1,
        Event = 2,
        DistinctCommand = 3,
    }
}
