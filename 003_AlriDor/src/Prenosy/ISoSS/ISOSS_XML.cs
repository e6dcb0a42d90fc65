/*
 * Turns lists of employee records into ISoSS batch XML, either a batch founding new employees or a
 * batch of changes, and validates the result against schemas read from disk. GetXMLDataToByte and
 * SaveXML store the caller's header data and records in instance fields, then build the root
 * object: a header (SouborInfo), a data part (SouborData) and empty metadata. The founding path
 * passes each record to the private property getters through the shared _ZamestnanecZalozeniData
 * field, one record at a time. The change path passes each record as a parameter instead.
 * Validation results stay in IsValid and Errors until the next validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.ISoSS
{
    /// <summary>
    /// Each instance gets a new external batch id in its constructor. Every export made through the
    /// same instance therefore carries the same DavkaIdExterni.
    /// </summary>
    public class ISoSS_XML
    {
        #region Struktura
        /// <summary>
        /// Caller-supplied header values. Being a struct, it is copied on assignment, so changes
        /// made here to Id never reach the caller's copy.
        /// </summary>
        public struct InfoDataType
        {
            public string Id;
            public DateTime DatumCas;
            public string OsobaOdpovednaJmenoPrijmeni;
            public string OsobaOdpovednaEmail;
            public string OsobaOdpovednaTelefon;
            public string ZpracovaniNotifikaceEmail;
        }
        #endregion

        #region Datové členy
        /// <summary>
        /// Batch id taken from the database sequence in the constructor and written as
        /// DavkaIdExterni in every batch's data part.
        /// </summary>
        private int _IdExt;
        
        /// <summary>
        /// Set by IsValidXML. It keeps its last value when an export returns before validating, for
        /// example on an empty list.
        /// </summary>
        private bool _IsValid = false;
        /// <summary>
        /// Messages collected by the last IsValidXML run; null until the first run.
        /// </summary>
        private string[] _Errors = null;

        /// <summary>
        /// The founding record being converted right now. SouborData sets it before each
        /// ZamestnanecZalozeni read. ZamestnanecZalozeni, PomerSluzebni, ZkouskaUredniId,
        /// ZarazeniPlatove and PusobisteSluzebni all read it, so they give correct results only
        /// while it points at the intended record.
        /// </summary>
        private ZamestnanecZalozeniData _ZamestnanecZalozeniData = null;
        /// <summary>
        /// Founding records for the current export, set by SaveXML or GetXMLDataToByte just before
        /// the batch is built.
        /// </summary>
        private List<ZamestnanecZalozeniData> _ZamestnanciZalozeniData = null;

        /// <summary>
        /// Header data for the current export. GetXMLDataToByte overwrites its Id with a generated
        /// file name.
        /// </summary>
        private InfoDataType _InfoData;

        private DateTime _CasExportu = DateTime.Now.Date;
        #endregion

        #region Konstruktory
        public ISoSS_XML()
        {
            // Fetches the next value from the database sequence, so building this object needs a
            // working database connection.
            _IdExt = GetNewIdExt();
        }
        #endregion

        #region Vlastnosti
        [Obsolete("JN 16.5.2016 Vlastnost je zastaralá.")]
        private InfoType SouborInfo
        {
            // Builds the same header as _GetSouborInfo, from _InfoData and the customer-dependent
            // OVM data.
            get
            {
                InfoType info = new InfoType();
                IdType idType = new IdType();
                idType.Value = _InfoData.Id;
                info.Id = idType;
                DatumCasType datumCasType = new DatumCasType();
                datumCasType.Value = _InfoData.DatumCas;
                info.DatumCas = datumCasType;
                info.OvmInfo = OvmInfo;
                info.ZpracovaniNotifikace = ZpracovaniNotifikace;

                return info;
            }
        }

        /// <summary>
        /// Wraps the customer-dependent OVM abbreviation and the responsible person into the
        /// header's OVM block.
        /// </summary>
        private OvmInfoType OvmInfo
        {
            get
            {
                OvmInfoType ovmInfo = new OvmInfoType();
                OvmZkratkaType ovm = new OvmZkratkaType();
                ovm.Value = OVMZkratka;
                ovmInfo.Zkratka = ovm;
                ovmInfo.OsobaOdpovedna = OsobaOdpovedna;

                return ovmInfo;
            }
        }

        /// <summary>
        /// The name is always written. Email and phone are added only when non-empty, so an empty
        /// string and null both leave the element out.
        /// </summary>
        private OsobaOdpovednaType OsobaOdpovedna
        {
            get
            {
                OsobaOdpovednaType osobaOdpovedna = new OsobaOdpovednaType();
                JmenoPrijmeniType jsmPr = new JmenoPrijmeniType();
                jsmPr.Value = _InfoData.OsobaOdpovednaJmenoPrijmeni;
                osobaOdpovedna.JmenoPrijmeni = jsmPr;
                if (!String.IsNullOrEmpty(_InfoData.OsobaOdpovednaEmail))
                {
                    // The responsible person's email never carries the do-not-use flag.
                    osobaOdpovedna.Email = GetEmail(_InfoData.OsobaOdpovednaEmail, false);
                }
                if (!String.IsNullOrEmpty(_InfoData.OsobaOdpovednaTelefon))
                {
                    FaxTelefonCisloType fax = new FaxTelefonCisloType();
                    fax.Value = _InfoData.OsobaOdpovednaTelefon;
                    osobaOdpovedna.Telefon = fax;
                }

                return osobaOdpovedna;
            }
        }

        /// <summary>
        /// The wrapper object is always created. Its Email is null when ZpracovaniNotifikaceEmail
        /// is null or empty.
        /// </summary>
        private ZpracovaniNotifikaceType ZpracovaniNotifikace
        {
            get
            {
                ZpracovaniNotifikaceType zpracovaniNotifikace = new ZpracovaniNotifikaceType();
                zpracovaniNotifikace.Email = GetEmail(_InfoData.ZpracovaniNotifikaceEmail, false);

                return zpracovaniNotifikace;
            }
        }

        /// <summary>
        /// Builds the founding batch's data part. With three records in the list it fills a
        /// three-slot array in list order. After the loop, _ZamestnanecZalozeniData is left
        /// pointing at the last record.
        /// </summary>
        private ZamestnanecZalozeniDavkaType2 SouborData
        {
            get
            {
                ZamestnanecZalozeniDavkaType2 data = new ZamestnanecZalozeniDavkaType2();
                IdTechnickeType id = new IdTechnickeType();
                // The batch id is written as its decimal string, e.g. 42 becomes "42".
                id.Value = DavkaIdExterni.ToString();
                data.DavkaIdExterni = id;

                // When no list is set, the data part holds only the batch id and no employees.
                if (_ZamestnanciZalozeniData != null)
                {
                    ZamestnanecZalozeniType1[] zam = new ZamestnanecZalozeniType1[_ZamestnanciZalozeniData.Count];
                    for (int i = 0; i < _ZamestnanciZalozeniData.Count; i++)
                    {
                        // Must come before the ZamestnanecZalozeni read below, which converts
                        // whatever record this field points at.
                        _ZamestnanecZalozeniData = _ZamestnanciZalozeniData[i];
                        zam[i] = ZamestnanecZalozeni;
                    }
                    data.ZamestnanecZalozeni = zam;
                }
                return data;
            }
        }

        /// <summary>
        /// Converts the record in _ZamestnanecZalozeniData into one founding element. A null record
        /// gives a null element, so a null entry in the list leaves a null slot in the array.
        /// </summary>
        private ZamestnanecZalozeniType1 ZamestnanecZalozeni
        {
            get 
            {
                if (_ZamestnanecZalozeniData == null)
                {
                    return null;
                }

                ZamestnanecZalozeniType1 vystup = new ZamestnanecZalozeniType1();
                CisloPoradoveType poradi = new CisloPoradoveType();
                // Cislo and ZamestnanecIdExterni are written as strings through ToString.
                poradi.Value = _ZamestnanecZalozeniData.Cislo.ToString();
                vystup.Cislo = poradi;
                ZamestnanecIdExterniType idEx = new ZamestnanecIdExterniType();
                idEx.Value = _ZamestnanecZalozeniData.ZamestnanecIdExterni.ToString();
                vystup.ZamestnanecIdExterni = idEx;
                JmenoType jmeno = new JmenoType();
                jmeno.Value = _ZamestnanecZalozeniData.Jmeno;
                vystup.Jmeno = jmeno;
                PrijmeniType prijmeni = new PrijmeniType();
                prijmeni.Value = _ZamestnanecZalozeniData.Prijmeni;
                vystup.Prijmeni = prijmeni;
                // Titles are tested only for null, so an empty title string still produces an
                // element with an empty value.
                if (_ZamestnanecZalozeniData.TitulPred != null)
                {
                    TitulType tPred = new TitulType();
                    tPred.Value = _ZamestnanecZalozeniData.TitulPred;
                    vystup.TitulPred = tPred;
                }
                if (_ZamestnanecZalozeniData.TitulZa != null)
                {
                    TitulType tZa = new TitulType();
                    tZa.Value = _ZamestnanecZalozeniData.TitulZa;
                    vystup.TitulZa = tZa;
                }
                NarozeniDatumType narozeni = new NarozeniDatumType();
                narozeni.Value = _ZamestnanecZalozeniData.NarozeniDatum;
                vystup.NarozeniDatum = narozeni;
                StatType obcanstviStatni = new StatType();
                obcanstviStatni.Value = _ZamestnanecZalozeniData.ObcanstviStatni;
                vystup.ObcanstviStatni = obcanstviStatni;
                // The office id depends on the current customer, not on the record.
                vystup.UradSluzebniId = UradSluzebniId;
                
                if (!String.IsNullOrEmpty(_ZamestnanecZalozeniData.OznaceniSluzebni))
                {
                    OznaceniSluzebniType os = new OznaceniSluzebniType();
                    os.Value = _ZamestnanecZalozeniData.OznaceniSluzebni;
                    vystup.OznaceniSluzebni = os;
                }
                
                // SystemizaceMistoId is always written here, even when null. The change path
                // writes it only when it is set.
                SystemizaceMistoIdType systemizaceMistoId = new SystemizaceMistoIdType();
                systemizaceMistoId.Value = _ZamestnanecZalozeniData.SystemizaceMistoId;
                vystup.SystemizaceMistoId = systemizaceMistoId;

                if (!String.IsNullOrEmpty(_ZamestnanecZalozeniData.CinnostPopis))
                {
                    CinnostPopisType cinnostPopis = new CinnostPopisType();
                    cinnostPopis.Value = _ZamestnanecZalozeniData.CinnostPopis;
                    vystup.CinnostPopis = cinnostPopis;
                }

                // These three getters read the same shared record field, which still holds the
                // record being converted.
                vystup.PomerSluzebni = PomerSluzebni;
                vystup.ZkouskaUredniId = ZkouskaUredniId;
                vystup.ZarazeniPlatove = ZarazeniPlatove;

                // Only a positive reduction is exported; zero or a negative value leaves
                // UvazekZkraceni out.
                if (_ZamestnanecZalozeniData.UvazekZkraceni > 0.0m)
                {
                    UvazekZkraceniType uvazekZkraceni = new UvazekZkraceniType();
                    uvazekZkraceni.Value = (decimal)_ZamestnanecZalozeniData.UvazekZkraceni;
                    vystup.UvazekZkraceni = uvazekZkraceni;
                }

                // The employee's do-not-use flag is carried into the email element. An empty
                // address gives no element and drops the flag.
                vystup.Email = GetEmail(_ZamestnanecZalozeniData.Email, _ZamestnanecZalozeniData.NepouzivatPriznak);

                vystup.NotifikaceEmail = GetNonifikaceEmail(_ZamestnanecZalozeniData.NotifikaceEmail);

                vystup.Vzdelani = GetVzdelani(_ZamestnanecZalozeniData);

                // At most one identity document is exported. When both numbers are present, the ID
                // card check runs second and overwrites the passport, so CisloOP "123" with
                // CisloPasu "456" yields Druh "ID" and Cislo "123".
                if (!string.IsNullOrEmpty(_ZamestnanecZalozeniData.CisloOP) || !string.IsNullOrEmpty(_ZamestnanecZalozeniData.CisloPasu))
                {
                    TotoznostDokladType1 totoznostDoklad = new TotoznostDokladType1();
                    TotoznostDokladDruhType totoznostDokladDruh = new TotoznostDokladDruhType();
                    TotoznostDokladCisloType totoznostDokladCislo = new TotoznostDokladCisloType();
                    if (!string.IsNullOrEmpty(_ZamestnanecZalozeniData.CisloPasu))
                    {
                        totoznostDokladDruh.Value = "P";
                        totoznostDokladCislo.Value = _ZamestnanecZalozeniData.CisloPasu;
                    }

                    if (!string.IsNullOrEmpty(_ZamestnanecZalozeniData.CisloOP))
                    {
                        totoznostDokladDruh.Value = "ID";
                        totoznostDokladCislo.Value = _ZamestnanecZalozeniData.CisloOP;
                    }

                    totoznostDoklad.Druh = totoznostDokladDruh;
                    totoznostDoklad.Cislo = totoznostDokladCislo;
                    vystup.TotoznostDoklad = totoznostDoklad;
                }

                return vystup;
            }
        }

        /// <summary>
        /// Picks the office id from the customer that Zakaznik.IsCurrent reports. With neither
        /// customer current the value is an empty string; if both were current, the second check
        /// would win.
        /// </summary>
        private UradSluzebniIdType UradSluzebniId
        {
            get
            {
                string urad = "";
                if (Zakaznik.IsCurrent("ZENLELIX"))
                {
                    urad = "11001051";
                }
                if (Zakaznik.IsCurrent("VELNEVIO"))
                {
                    urad = "11001002";
                }
                return new UradSluzebniIdType() { Value = urad };
            }
        }

        /// <summary>
        /// Built from the shared current record. TrvaniDoDatum is added whenever it has a value,
        /// whatever the Typ, unlike the change path.
        /// </summary>
        private PomerType1 PomerSluzebni
        {
            get
            {
                PomerType1 pomerSluzebni = new PomerType1();
                PomerVznikDatumType pomerVznikDatum = new PomerVznikDatumType();
                pomerVznikDatum.Value = _ZamestnanecZalozeniData.VznikDatum;
                pomerSluzebni.VznikDatum = pomerVznikDatum;
                PomerTypType pomerTyp = new PomerTypType();
                pomerTyp.Value = _ZamestnanecZalozeniData.Typ;
                pomerSluzebni.Typ = pomerTyp;
                if (_ZamestnanecZalozeniData.TrvaniDoDatum.HasValue)
                {
                    TrvaniDoDatumType trD = new TrvaniDoDatumType();
                    trD.Value = (DateTime)_ZamestnanecZalozeniData.TrvaniDoDatum;
                    pomerSluzebni.TrvaniDoDatum = trD;
                }

                return pomerSluzebni;
            }
        }

        /// <summary>
        /// Returns a one-element array describing the place of service (state, region,
        /// municipality) from the shared current record.
        /// </summary>
        private PusobisteType[] PusobisteSluzebni
        {
            get
            {
                PusobisteType pusobiste = new PusobisteType();
                StatType stat = new StatType();
                stat.Value = _ZamestnanecZalozeniData.PusobisteSluzebniStat;
                pusobiste.Stat = stat;
                RegionType region = new RegionType();
                region.Value = _ZamestnanecZalozeniData.PusobisteSluzebniRegion;
                pusobiste.Region = region;
                ObecKodType obec = new ObecKodType();
                obec.Value = _ZamestnanecZalozeniData.PusobisteSluzebniObec;
                pusobiste.Obec = obec;

                return new PusobisteType[] { pusobiste };
            }
        }

        /// <summary>
        /// Splits the exam ids on '|' into one element each, so "A|B" gives two elements "A" and
        /// "B". A null or empty string gives null, which leaves the element out.
        /// </summary>
        private ZkouskaUredniIdType[] ZkouskaUredniId
        {
            get
            {
                ZkouskaUredniIdType[] zkouskaUredniId = null;
                if (!string.IsNullOrEmpty(_ZamestnanecZalozeniData.ZkouskaUredniId))
                {
                    string[] idCis = _ZamestnanecZalozeniData.ZkouskaUredniId.Split('|');
                    zkouskaUredniId = new ZkouskaUredniIdType[idCis.Count()];
                    for (int i = 0; i < idCis.Count(); i++)
                    {
                        ZkouskaUredniIdType zkouska = new ZkouskaUredniIdType();
                        zkouska.Value = idCis[i];
                        zkouskaUredniId[i] = zkouska;
                    }
                }
                
                return zkouskaUredniId;
            }
        }

        /// <summary>
        /// Always returns an object. Stupen is filled only when the record has a non-empty grade,
        /// otherwise the object is empty.
        /// </summary>
        private ZarazeniPlatoveType1 ZarazeniPlatove
        {
            get
            {
                ZarazeniPlatoveType1 zarazeni = new ZarazeniPlatoveType1();
                if (!string.IsNullOrEmpty(_ZamestnanecZalozeniData.Stupen))
                {
                    StupenPlatovyType stupen = new StupenPlatovyType();
                    stupen.Value = _ZamestnanecZalozeniData.Stupen;
                    zarazeni.Stupen = stupen;
                }
                return zarazeni;
            }
        }

        /// <summary>
        /// Picks the OVM abbreviation from the current customer in the same way as UradSluzebniId;
        /// empty when neither customer matches.
        /// </summary>
        private string OVMZkratka
        {
            get
            {
                string zkr = "";
                if (Zakaznik.IsCurrent("ZENLELIX"))
                {
                    zkr = "CSkolniI";
                }
                if (Zakaznik.IsCurrent("VELNEVIO"))
                {
                    zkr = "SFDIstrktr";
                }
                return zkr;
            }
        }
        #endregion

        #region Metody
        /// <summary>
        /// Reads the next id_ext value for isoss_prenos through SqlPrikaz.NextVal.
        /// </summary>
        private int GetNewIdExt()
        {
            return AlriDor.Data.SqlPrikaz.NextVal("isoss_prenos", "id_ext", 1, false);
        }

        /// <summary>
        /// Builds the header from _InfoData, so the caller must set _InfoData first, including any
        /// generated Id.
        /// </summary>
        private InfoType _GetSouborInfo()
        {
            InfoType info = new InfoType();
            IdType idType = new IdType();
            idType.Value = _InfoData.Id;
            info.Id = idType;
            DatumCasType datumCasType = new DatumCasType();
            datumCasType.Value = _InfoData.DatumCas;
            info.DatumCas = datumCasType;
            info.OvmInfo = OvmInfo;
            info.ZpracovaniNotifikace = ZpracovaniNotifikace;

            return info;
        }

        /// <summary>
        /// Builds the change batch's data part. Unlike the founding path, each record is passed as
        /// a parameter rather than through the shared field. A null list gives a part with only the
        /// batch id.
        /// </summary>
        private ZamestnanecZmenaDavkaType2 _GetSouborData(List<ZamestnanecZmenaData> aData)
        {
            ZamestnanecZmenaDavkaType2 data = new ZamestnanecZmenaDavkaType2();
            IdTechnickeType id = new IdTechnickeType();
            id.Value = DavkaIdExterni.ToString();
            data.DavkaIdExterni = id;

            if (aData != null)
            {
                ZamestnanecZmenaType1[] zam = new ZamestnanecZmenaType1[aData.Count];
                for (int i = 0; i < aData.Count; i++)
                {
                    // A null entry in the list leaves a null slot, because _GetZamestnanecZmena
                    // returns null for it.
                    zam[i] = _GetZamestnanecZmena(aData[i]);
                }
                data.ZamestnanecZmena = zam;
            }
            return data;
        }

        /// <summary>
        /// Converts one change record into an employee element with exactly one measure (Opatreni).
        /// Optional parts are added only when their source value is present.
        /// </summary>
        private ZamestnanecZmenaType1 _GetZamestnanecZmena(ZamestnanecZmenaData aData)
        {
            if (aData == null)
            {
                return null;
            }

            ZamestnanecZmenaType1 vystup = new ZamestnanecZmenaType1();
            ZamestnanecIdType zamId = new ZamestnanecIdType();
            zamId.Value = aData.ZamestnanecId;
            vystup.ZamestnanecId = zamId;

            //Změna
            OpatreniType1 opatreni = new OpatreniType1();
            CisloPoradoveType cpOpatreni = new CisloPoradoveType();
            // OpatreniCislo is written as a string through ToString.
            cpOpatreni.Value = aData.OpatreniCislo.ToString();
            opatreni.Cislo = cpOpatreni;
            OpatreniKlicType1 klic = new OpatreniKlicType1();
            ZmenaKlicDruhType druhZmeny = new ZmenaKlicDruhType();
            druhZmeny.Value = aData.OpatreniDruh;
            klic.Druh = druhZmeny;
            ZmenaKlicDuvodType duvodZmeny = new ZmenaKlicDuvodType();
            duvodZmeny.Value = aData.OpatreniDuvod;
            klic.Duvod = duvodZmeny;
            ZmenaKlicUcinnostDatumType datumZmeny = new ZmenaKlicUcinnostDatumType();
            datumZmeny.Value = aData.OpatreniUcinnostDatum;
            klic.UcinnostDatum = datumZmeny;
            opatreni.Klic = klic;
            OpatreniTypType typOpatreni = new OpatreniTypType();
            typOpatreni.Value = aData.OpatreniTyp;
            opatreni.Typ = typOpatreni;
            //Systemizace misto
            if (aData.SystemizaceMistoId != null)
            {
                SystemizaceMistoIdType systemizaceMistoId = new SystemizaceMistoIdType();
                systemizaceMistoId.Value = aData.SystemizaceMistoId;
                opatreni.SystemizaceMistoId = systemizaceMistoId;
            }
            //Cinnost
            if (!string.IsNullOrEmpty(aData.CinnostPopis))
            {
                CinnostPopisType cinnostPopis = new CinnostPopisType();
                cinnostPopis.Value = aData.CinnostPopis;
                opatreni.CinnostPopis = cinnostPopis;
            }
            //Tituly
            if (aData.TitulPred != null)
            {
                TitulType tPred = new TitulType();
                tPred.Value = aData.TitulPred;
                opatreni.TitulPred = tPred;
            }
            if (aData.TitulZa != null)
            {
                TitulType tZa = new TitulType();
                tZa.Value = aData.TitulZa;
                opatreni.TitulZa = tZa;
            }
            opatreni.UradSluzebniId = UradSluzebniId;
            
            if (!String.IsNullOrEmpty(aData.OznaceniSluzebni))
            {
                OznaceniSluzebniType os = new OznaceniSluzebniType();
                os.Value = aData.OznaceniSluzebni;
                opatreni.OznaceniSluzebni = os;
            }

            if (!String.IsNullOrEmpty(aData.OznaceniZastupce))
            {
                OznaceniSluzebniType oz = new OznaceniSluzebniType();
                oz.Value = aData.OznaceniZastupce;
                opatreni.OznaceniZastupce = oz;
            }
            
            // The service relation block is created only when Typ is set.
            if (aData.Typ != null)
            {
                OpatreniPomerType1 pomerSluzebni = new OpatreniPomerType1();
                PomerTypType pomerSluzebniTyp = new PomerTypType();
                pomerSluzebniTyp.Value = aData.Typ;
                pomerSluzebni.Typ = pomerSluzebniTyp;
                // The end date is kept only for Typ "02" or "06". Typ "02" with TrvaniDoDatum set
                // writes it, while Typ "01" drops it even if set.
                if (aData.Typ == "02" || aData.Typ == "06")
                {
                    if (aData.TrvaniDoDatum.HasValue)
                    {
                        TrvaniDoDatumType trD = new TrvaniDoDatumType();
                        trD.Value = (DateTime)aData.TrvaniDoDatum;
                        pomerSluzebni.TrvaniDoDatum = trD;
                    }
                }
                opatreni.PomerSluzebni = pomerSluzebni;
            }

            // Here the pay grade block appears only with a non-empty Stupen, whereas the founding
            // path always writes the block.
            if (!string.IsNullOrEmpty(aData.Stupen))
            {
                ZarazeniPlatoveType1 zarazeni = new ZarazeniPlatoveType1();
                if (!string.IsNullOrEmpty(aData.Stupen))
                {
                    StupenPlatovyType stupen = new StupenPlatovyType();
                    stupen.Value = aData.Stupen;
                    zarazeni.Stupen = stupen;
                }
                opatreni.ZarazeniPlatove = zarazeni;
            }

            if (aData.UvazekZkraceni > 0.0m)
            {
                UvazekZkraceniType uvazekZkraceni = new UvazekZkraceniType();
                uvazekZkraceni.Value = (decimal)aData.UvazekZkraceni;
                opatreni.UvazekZkraceni = uvazekZkraceni;
            }

            // As in the founding path, the do-not-use flag goes with the address, and an empty
            // address omits the email.
            opatreni.Email = GetEmail(aData.Email, aData.NepouzivatPriznak);

            // Skipped for null or empty, which GetNonifikaceEmail would also turn into null.
            if (!string.IsNullOrEmpty(aData.NotifikaceEmail))
            {
                opatreni.NotifikaceEmail = GetNonifikaceEmail(aData.NotifikaceEmail);
            }

            if (!string.IsNullOrEmpty(aData.VzdelaniStupen))
            {
                VzdelaniType vzdel = new VzdelaniType();
                VzdelaniStupenType vzStup = new VzdelaniStupenType();
                VzdelaniOborType vzObor = new VzdelaniOborType();
                vzStup.Value = aData.VzdelaniStupen;
                vzObor.Value = aData.VzdelaniObor;
                vzdel.Stupen = vzStup;
                vzdel.Obor = vzObor;
                opatreni.Vzdelani = vzdel;
            }

            // The amount is written only when it is not null.
            if (aData.OdbytneVraceneCastka != null)
            {
                OdbytneCastkaType oCek = new OdbytneCastkaType();
                oCek.Value = (decimal)aData.OdbytneVraceneCastka;
                opatreni.OdbytneVraceneCastka = oCek;
            }
            // Each change record maps to an array holding a single measure.
            vystup.Opatreni = new OpatreniType1[1];
            vystup.Opatreni[0] = opatreni;
            return vystup;
        }

        /// <summary>
        /// Returns null for a null or empty address, which omits the element on serialization.
        /// Otherwise it keeps the address and the given flag.
        /// </summary>
        private EmailType1 GetEmail(string aEmail, bool aNepouzivatPriznak)
        {
            if (string.IsNullOrEmpty(aEmail))
            {
                return null;
            }

            return new EmailType1() { Value = aEmail, nepouzivatPriznak = aNepouzivatPriznak };
        }

        /// <summary>
        /// Returns null for a null or empty address. Otherwise it builds an EmailType1, leaving
        /// nepouzivatPriznak at its default, and returns it as EmailType.
        /// </summary>
        private EmailType GetNonifikaceEmail(string aEmail)
        {
            if (string.IsNullOrEmpty(aEmail))
            {
                return null;
            }

            return new EmailType1() { Value = aEmail };
        }        

        /// <summary>
        /// Returns null when VzdelaniStupen is null or empty. Otherwise Obor is written as given,
        /// even if it is empty.
        /// </summary>
        private VzdelaniType GetVzdelani(ZamestnanecZalozeniData aData)
        {
            if (string.IsNullOrEmpty(aData.VzdelaniStupen))
            {
                return null;
            }

            VzdelaniType vzdel = new VzdelaniType();
            VzdelaniStupenType vzStup = new VzdelaniStupenType();
            VzdelaniOborType vzObor = new VzdelaniOborType();
            vzStup.Value = aData.VzdelaniStupen;
            vzObor.Value = aData.VzdelaniObor;
            vzdel.Stupen = vzStup;
            vzdel.Obor = vzObor;

            return vzdel;
        }

        /// <summary>
        /// Serializes obj into an XDocument and validates it against isoss_file.xsd and the schemas
        /// loaded with it. The outcome is stored in _IsValid and _Errors and also returned.
        /// </summary>
        private bool IsValidXML(object obj)
        {
            List<String> errors = new List<String>();

            // Starts as valid; the validation callback below is the only place that clears it
            // after a successful load.
            _IsValid = true;

            XmlSchemaSet schemas = new XmlSchemaSet();
            // The path is built from the application's base directory, so the schema files must be
            // deployed under Obecne\ISoSS next to it.
            string urlReadFile = AppDomain.CurrentDomain.BaseDirectory + @"Obecne\ISoSS\" + "isoss_file.xsd";
            schemas.Add("urn:cz:mvcr:isoss:schemas:Integration:File:v1", urlReadFile);

            //validace, zda se nacetly nactena vsechna xml schemata
            if (schemas.Count < 10)
            {
                // Fewer than ten loaded schemas is treated as a failed load. The method returns
                // invalid with a single message and does not serialize obj.
                _IsValid = false;
                errors.Add("Nebyly načteny XML schémata potřebné pro validaci! (" + urlReadFile + ", schemas.Count = " + schemas.Count + ").");
                _Errors = errors.ToArray();
                return IsValid;
            }

            // The serializer is built for the object's runtime type, so both the founding and the
            // change batch types go through this method.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            XDocument xDoc = new XDocument();

            using (XmlWriter writer = xDoc.CreateWriter())
            {

                serializer.Serialize(writer, obj);
            }

            // Every event that reaches the handler adds its message and marks the document
            // invalid, whatever its severity. Validation does not stop at the first problem.
            xDoc.Validate(schemas, (o, err) =>
            {
                errors.Add(err.Message);
                _IsValid = false;
            });

            // Errors is replaced on every run, so it holds only the messages from this validation.
            _Errors = errors.ToArray();
            return _IsValid;
        }

        /// <summary>
        /// Requires _InfoData and _ZamestnanciZalozeniData to be set first. Metadata is always an
        /// empty MetadataType.
        /// </summary>
        private ZamestnanecZalozeniDavkaV2Type ZamestnanecZalozeniDavka()
        {
            ZamestnanecZalozeniDavkaV2Type zalozeni = new ZamestnanecZalozeniDavkaV2Type();
            zalozeni.SouborInfo = _GetSouborInfo();
            zalozeni.SouborData = SouborData;
            zalozeni.SouborMetadata = new MetadataType();

            return zalozeni;
        }

        /// <summary>
        /// Same assembly as ZamestnanecZalozeniDavka, but the change records come in as a parameter
        /// instead of an instance field.
        /// </summary>
        private ZamestnanecZmenaDavkaV2Type _GetZamestnanecZmenaDavka(List<ZamestnanecZmenaData> aData)
        {
            ZamestnanecZmenaDavkaV2Type zmena = new ZamestnanecZmenaDavkaV2Type();
            zmena.SouborInfo = _GetSouborInfo();
            zmena.SouborData = _GetSouborData(aData);
            zmena.SouborMetadata = new MetadataType();

            return zmena;
        }
        #endregion

        #region Metody - vlastnosti
        /// <summary>
        /// Returns a copy of the stored header, including any Id that GetXMLDataToByte generated.
        /// </summary>
        public InfoDataType InfoData
        {
            get { return _InfoData; }
        } 

        public bool IsValid
        {
            get { return _IsValid; }
        }

        public string[] Errors
        {
            get { return _Errors; }
        }

        /// <summary>
        /// Write-only; the value is stored in _CasExportu.
        /// </summary>
        public DateTime CasExportu
        {
            set
            {
                _CasExportu = value;
            }
        }

        /// <summary>
        /// The batch id taken when this instance was built.
        /// </summary>
        public int DavkaIdExterni
        {
            get { return _IdExt; }
        }
        #endregion

        #region Metody - export data
        /// <summary>
        /// Does nothing for a null or empty list. The file name is the caller's _InfoData.Id, used
        /// without change.
        /// </summary>
        public void SaveXML(List<ZamestnanecZalozeniData> aData, InfoDataType aInfoData)
        {
            if (aData == null || aData.Count == 0)
            {
                return;
            }

            _ZamestnanciZalozeniData = aData;
            _InfoData = aInfoData;

            ZamestnanecZalozeniDavkaV2Type zalozeni = ZamestnanecZalozeniDavka();
            XmlSerializer xsZal = new XmlSerializer(typeof(ZamestnanecZalozeniDavkaV2Type));
            // The file is written before validation, so an invalid batch is saved too. The caller
            // reads IsValid and Errors afterwards to tell.
            TextWriter tw = new StreamWriter(@"d:\_Temp\ISoSS\" + _InfoData.Id);
            xsZal.Serialize(tw, zalozeni);
            tw.Close();
            
            // The return value is not used; the outcome stays in IsValid and Errors.
            IsValidXML(zalozeni);
        }

        /// <summary>
        /// Accepts either a List of ZamestnanecZalozeniData or a List of ZamestnanecZmenaData and
        /// returns the validated XML as bytes. It returns null for null input, an empty list, an
        /// invalid batch or any other type.
        /// </summary>
        public byte[] GetXMLDataToByte(Object aData, InfoDataType aInfoData)
        {
            byte[] vystup = null;
            if (aData == null)
            {
                return vystup;
            }
            // Stored before the type check, so even input of another type replaces the header.
            _InfoData = aInfoData;
            if (aData is List<ZamestnanecZalozeniData>)
            {
                // Overwrites the caller's Id with a file name built from DatumCas as two-digit
                // year, month, day, hour, minute and second. The result is "RSZ_I_" followed by
                // twelve digits and ".XML". This happens before the empty check below.
                _InfoData.Id = "RSZ_I_" + _InfoData.DatumCas.ToString("yyMMddHHmmss") + ".XML";
                List<ZamestnanecZalozeniData> zalozeki = (List<ZamestnanecZalozeniData>)aData;
                // An empty list returns null without validating, so IsValid and Errors keep their
                // previous values.
                if (zalozeki.Count == 0)
                {
                    return vystup;
                }
                _ZamestnanciZalozeniData = zalozeki;
                ZamestnanecZalozeniDavkaV2Type zalozeni = ZamestnanecZalozeniDavka();
                if (IsValidXML(zalozeni))
                {
                    XmlSerializer xsZal = new XmlSerializer(typeof(ZamestnanecZalozeniDavkaV2Type));
                    // UTF-8 without a byte order mark, indented.
                    XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (XmlWriter xw = XmlWriter.Create(ms, xmlWriterSettings))
                        {
                            xsZal.Serialize(xw, zalozeni);
                        }
                        vystup = ms.ToArray();
                    }
                }
                else
                {
                    // Invalid batch: the reasons are in Errors.
                    return null;
                }
            }
            else if (aData is List<ZamestnanecZmenaData>)
            {
                // Same naming as the founding branch, but with the "RSZ_U_" prefix for change
                // batches.
                _InfoData.Id = "RSZ_U_" + _InfoData.DatumCas.ToString("yyMMddHHmmss") + ".XML";
                List<ZamestnanecZmenaData> aDataZmena = (List<ZamestnanecZmenaData>)aData;
                if (aDataZmena.Count == 0)
                {
                    return vystup;
                }
                // Does not use _ZamestnanciZalozeniData; the records go straight into the builder.
                ZamestnanecZmenaDavkaV2Type zmena = _GetZamestnanecZmenaDavka(aDataZmena);
                if (IsValidXML(zmena))
                {
                    XmlSerializer xsZmena = new XmlSerializer(typeof(ZamestnanecZmenaDavkaV2Type));
                    XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (XmlWriter xw = XmlWriter.Create(ms, xmlWriterSettings))
                        {
                            xsZmena.Serialize(xw, zmena);
                        }
                        vystup = ms.ToArray();
                    }
                }
                else
                {
                    return null;
                }
            }
            // Still null when aData is of neither list type.
            return vystup;
        }

        /// <summary>
        /// Returns the stored Id, e.g. the generated file name after GetXMLDataToByte, which the
        /// caller can use to name the output.
        /// </summary>
        public string GetInfoDataId()
        {
            return _InfoData.Id;
        }
        #endregion
    }
}
