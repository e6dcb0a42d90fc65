/*
 * Data contracts the WCF service exchanges: a flat notification record, an operation result and a
 * SQL command description. Only members marked DataMember are serialized, and the nested enums
 * travel by their member names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AlriDor.AS.ASClasses;

namespace AlriDor.AS.WCF
{
    #region Serialize Classes
    /// <summary>
    /// One flat record carrying two groups of values, the Notif fields and the Adresa fields. Its
    /// date-time members are nullable, and its SQL text is held as lists of strings.
    /// </summary>
    [DataContract]
    public class NotificationWrapper
    {
        [DataMember]
        public string NotifNazev;
        [DataMember]
        public string NotifPredmet;
        [DataMember]
        public string NotifTelo;
        [DataMember]
        public short NotifTyp;
        [DataMember]
        public short NotifTypPodminky;
        [DataMember]
        public short NotifPerioda;
        [DataMember]
        public short NotifSvatky;
        [DataMember]
        public short NotifSqlTyp;
        [DataMember]
        public short NotifGrupa;
        [DataMember]
        public short NotifPriorita;
        [DataMember]
        public short NotifStorno;
        [DataMember]
        public short NotifAktivni;
        [DataMember]
        public short NotifPeriodaTyp;
        [DataMember]
        public DateTime? NotifSpustit;
        [DataMember]
        public DateTime? NotifDatumOd;
        [DataMember]
        public DateTime? NotifDatumDo;
        [DataMember]
        public string NotifCasOd;
        [DataMember]
        public string NotifCasDo;
        [DataMember]
        public List<String> NotifSqlPrikaz;

        ///////////////////////////////////////////

        [DataMember]
        public string AdresaOj;
        [DataMember]
        public string AdresaAdresa;
        [DataMember]
        public short AdresaTyp;
        [DataMember]
        public short AdresaOjTyp;
        [DataMember]
        public short AdresaVztah;
        [DataMember]
        public short AdresaCil;
        [DataMember]
        public int AdresaNotId;
        [DataMember]
        public List<String> AdresaSqlPrikaz;
        /// <summary>
        /// Attachments uses AttachedFile from ASClasses, so that type must also be serializable by
        /// the data contract serializer for the wrapper to travel.
        /// </summary>
        [DataMember]
        public List<AttachedFile> Attachments;
    }
    #endregion

    #region Serializable enums

    [DataContract]
    public class OutputResult
    {
        /// <summary>
        /// The members serialize by name, so renaming one changes what is sent over the wire. An
        /// unset Code reads as NotRunning, the first member.
        /// </summary>
        public enum ResultCode
        {
            NotRunning,
            Waiting,
            Running,
            Stopped,
            Done,
            Successfull,
            Unseccessfull,
            Exception
        }
        /// <summary>
        /// Code and IsSuccessFull are set separately; nothing here derives one from the other.
        /// </summary>
        [DataMember]
        public ResultCode Code { get; set; }
        [DataMember]
        public bool IsSuccessFull { get; set; }
        /// <summary>
        /// The payload can come as JSON, XML or a plain string, each in its own member.
        /// </summary>
        [DataMember]
        public string JsonValue { get; set; }
        [DataMember]
        public string XmlValue { get; set; }
        [DataMember]
        public string SimpleValue { get; set; }
    }
    [DataContract]
    public class SqlHelper
    {
        /// <summary>
        /// OutputType picks one of these for SqlPrikaz. An unset OutputType reads as Scalar, the
        /// first member, not Unknown.
        /// </summary>
        public enum SqlCommandType
        {
            Scalar,
            Reader,
            NonQuery,
            Unknown
        }
        [DataMember]
        public SqlCommandType OutputType { get; set; }
        [DataMember]
        public string SqlPrikaz { get; set; }
    }
    #endregion
}
