using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.ISoSS
{
    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable()]
    [XmlType(Namespace = "urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        [XmlEnum("urn:cz:mvcr:isoss:schemas:Common:v1:DavkaIdExterni")]
        DavkaIdExterni,

        [XmlEnum("urn:cz:mvcr:isoss:schemas:Common:v1:DavkaIdZpracovani")]
        DavkaIdZpracovani,
    }

    public enum EmployeeStatus
    {
        Active = 3,
        Inactive = 1,
        Dismiss = 0
    }

    public enum TransferType
    {
        Export = 0,
        Result = 1,
        Remove = 2

    }

    public enum TransferMethod
    {
        Batch = 0,
        WebServices = 1
    }

    public enum TransferState : short
    {
        Success = 1,
        Error = -1
    }

    public enum Modul
    {
        RSZ = 0,
        EOSM = 1
    }

    public enum Priority
    {
        Cancel = 0,
        Error = 1,
        NotResult = 2,
        NewInsert = 3,
        Reinclusion = 4,
        NewUpdate = 5,
        NewDelete = 6,
        DataConversion = 99,
        Transferred = 100
    }

    public enum ErrCode
    {
        War,
        Err,
    }

    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable()]
    [XmlType(Namespace = "urn:cz:isvs:micr:schemas:CoreComponentTypes:v1")]
    public enum jazykType
    {
        aa,
        ab,
        af,
        am,
        ar,
        @as,
        ay,
        az,
        ba,
        be,
        bg,
        bh,
        bi,
        bn,
        bo,
        br,
        ca,
        co,
        cs,
        cy,
        da,
        de,
        dz,
        el,
        en,
        eo,
        es,
        et,
        eu,
        fa,
        fi,
        fj,
        fo,
        fr,
        fy,
        ga,
        gd,
        gl,
        gn,
        gu,
        ha,
        he,
        hi,
        hr,
        hu,
        hy,
        ia,
        ie,
        ik,
        id,
        @is,
        it,
        iu,
        ja,
        jv,
        ka,
        kk,
        kl,
        km,
        kn,
        ko,
        ks,
        ku,
        ky,
        la,
        ln,
        lo,
        lt,
        lv,
        mg,
        mi,
        mk,
        ml,
        mn,
        mo,
        mr,
        ms,
        mt,
        my,
        na,
        ne,
        nl,
        no,
        oc,
        om,
        or,
        pa,
        pl,
        ps,
        pt,
        qu,
        rm,
        rn,
        ro,
        ru,
        rw,
        sa,
        sd,
        sg,
        sh,
        si,
        sk,
        sl,
        sm,
        sn,
        so,
        sq,
        sr,
        ss,
        st,
        su,
        sv,
        sw,
        ta,
        te,
        tg,
        th,
        ti,
        tk,
        tl,
        tn,
        to,
        tr,
        ts,
        tt,
        tw,
        ug,
        uk,
        ur,
        uz,
        vi,
        vo,
        wo,
        xh,
        yi,
        yo,
        za,
        zh,
        zu,
    }

    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable()]
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
    public enum ItemsChoiceType2
    {
        [XmlEnum("##any:")]
        Item,

        KeyName,

        KeyValue,

        MgmtData,

        PGPData,

        RetrievalMethod,

        SPKIData,

        X509Data,
    }

    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable()]
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
    public enum ItemsChoiceType1
    {
        [XmlEnum("##any:")]
        Item,

        PGPKeyID,

        PGPKeyPacket,
    }

    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable()]
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        [XmlEnum("##any:")]
        Item,

        X509CRL,

        X509Certificate,

        X509IssuerSerial,

        X509SKI,

        X509SubjectName,
    }
}
