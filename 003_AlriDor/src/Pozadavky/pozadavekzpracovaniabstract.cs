namespace AlriDor.Pozadavky
{
    using System;
    using ExpressionEvaluator;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using AlriDor;
    using AlriDor.Ciselniky;
    using AlriDor.Data;
    using AlriDor.Exceptions;
    using ExpressionEvaluator;
    using AlriDor.Extensions;
    using AlriDor.Obecne;
    using AlriDor.OrgStru;
    using AlriDor.PracovniMista;
    using AlriDor.Workflow;

    /// <summary>
    /// An instance is made either with no arguments, which sets only Params and suits a request not
    /// yet saved, or with an id, which loads the workfl_hl header that most issuer-based properties
    /// need.
    /// </summary>
    [Serializable]
    [Author("XY", "13.7.2009")]
    public abstract class PozadavekZpracovaniAbstract : IPozadavek
    {
        #region attributes
        /// <summary>
        /// Id of the workfl_hl header. A value of 0 is treated as a request not yet saved by
        /// Validate, IsFinischedOK, OsCisloPR, OSC_POMER, GetIdNadriz, ReferencniDatumProcesu and
        /// _expiraceVyhodnoceni.
        /// </summary>
        private int _idPoz;
        /// <summary>
        /// Header loaded only by the id constructor. Vydavatel, VydavatelCisloPom,
        /// IdMistaVydavatele, PracKateg, PracStr, SkupPrac, Stornovan and _vyhodnoceniVyrazu read
        /// it, so they need an instance built from an id.
        /// </summary>
        private Str_workfl_hl _str_hl;
        //Auxiliary variables
        protected int? Faze;
        /// <summary>
        /// Start passes this value as the addressee to KrokProcesu only when NadrizenyPar carries
        /// no Adresat. Subclasses are expected to set it.
        /// </summary>
        protected decimal Adresat;
        protected string Stav = String.Empty;
        /// <summary>
        /// Start passes this reason to KrokProcesu.
        /// </summary>
        protected string Duvod = String.Empty;
        #endregion

        #region constructors
        /// <summary>
        /// This constructor is used through reflection by VP, _vytvorDokument and GetPopisekPrava.
        /// Params must exist before those callers add "typ_dokumentu" to it.
        /// </summary>
        public PozadavekZpracovaniAbstract()
        {
            Params = new List<KeyValuePair<string, string>>();
        }

        public PozadavekZpracovaniAbstract(int id_poz)
        {
            // The id is stored before the header load, because the next call reads it back through
            // IdPoz.
            _idPoz = id_poz;

            workfl_hl ado = new workfl_hl();
            // The header is read once here and cached. Later changes to the workfl_hl row are not
            // seen by properties that read _str_hl.
            _str_hl = ado.NaplnStrukturu(IdPoz);
            // When the header has no employment relation, the one valid today is filled in. The
            // change stays in memory only, which lets VydavatelCisloPom and IdMistaVydavatele work
            // with a value.
            if (!_str_hl.cislo_pom.HasValue)
                _str_hl.cislo_pom = Convert.ToInt16(Funkce.Prac_pom.Platny_Pomer(_str_hl.os_cislo, DateTime.Today));
        }
        #endregion

        /// <summary>
        /// Each concrete request type reports its own number of phases.
        /// </summary>
        public abstract int pocFazi();

        #region properties
        public int IdPoz
        {
            get { return _idPoz; }
            set { _idPoz = value; }
        }
        /// <summary>
        /// Set by _parametryZNadrizeneho during Create. For a request still being created it is the
        /// parent id that CreateHlavicku and CreateBodyCommon use to copy the person.
        /// </summary>
        public int? IdNadriz { get; internal set; }
        /// <summary>
        /// Holds the parent type, preset state, addressee, note and the parent's vyridit_do. Start
        /// reads its Adresat, and CreateBodyCommon reads its note and due date.
        /// </summary>
        public NadrizenyObecnePar NadrizenyPar { get; internal set; }
        public DokumentPar DokumentPar { get; internal set; }
        public DlouhodobeZapujceniVozidla DlouhodobeZapujceniVozidlaPar { get; internal set; }
        /// <summary>
        /// A plain list of pairs that is queried through the ContainsKey and GetValue extensions.
        /// _vytvorDokument adds "typ_dokumentu", which _parametryZNadrizeneho copies into
        /// DokumentPar.
        /// </summary>
        public List<KeyValuePair<string, string>> Params { get; internal set; }
        /// <summary>
        /// Passed unchanged into the header as IdS by CreateHlavicku.
        /// </summary>
        public string Ids { get; internal set; }
        public List<KeyValuePair<string, string>> HodnotyPredvyplneni { get; internal set; }

        [WFProperty]
        public decimal Vydavatel
        {
            get { return _str_hl.os_cislo; }
        }

        [WFProperty]
        public short VydavatelCisloPom
        {
            get 
            {
                // -1 stands for an unknown relation when the header has none.
                if (_str_hl.cislo_pom.HasValue) return _str_hl.cislo_pom.Value;
                return -1;
            }
        }

        [WFProperty]
        public int IdMistaVydavatele
        {
            // The .Value call needs cislo_pom to be present, which the id constructor ensures. The
            // position is looked up for today's date.
            get { return Funkce.Prac_pom.Get_id_mista_den(this._str_hl.os_cislo, _str_hl.cislo_pom.Value, DateTime.Today); }
        }

        [WFProperty]
        public virtual int IdPracMista { get; set; }

        [WFProperty]
        public bool IsShopAssistent
        {
            get 
            {
                // Reads position attribute number 1020 and parses it as a flag, the same way
                // VlastnostPodleParamWFVlastnost_funkce does. Empty becomes "n", the text is
                // trimmed and lowercased, and only a first letter "a" gives true. For example " A"
                // gives "a", which is true, and "N" gives false.
                string value = this.VlastnostPM(1020);
                if (string.IsNullOrEmpty(value)) value = "n"; // pokud neurčeno, pak false
                value = value.Trim().ToLower();
                return value.Substring(0, 1) == "a";
            }
        }

        [WFProperty]
        public string VlastnostPM(int cis_vlast)
        {
            // Looks up the attribute on the issuer's position as of today, so the result can
            // change from day to day for the same request.
            return PracovniMista.PracMisto.AtributPM(this.IdMistaVydavatele, cis_vlast, DateTime.Today);
        }

        [WFProperty]
        public string VlastnostPMRes(int cis_vlast)
        {
            // Unlike VlastnostPM, this uses the current user or the person being represented, not
            // the request's issuer. The relation valid today is taken first and then the position
            // for that relation.
            short cp = Funkce.Prac_pom.Platny_Pomer(Globals.OsCisloAktUserNeboZastupovany, DateTime.Today);
            int id_mista = Funkce.Prac_pom.Get_id_mista_den(Globals.OsCisloAktUserNeboZastupovany, cp, DateTime.Today);

            return PracMisto.AtributPM(id_mista, cis_vlast, DateTime.Today);
        }

        /// <summary>
        /// Na pracovním místě vydavatele požadavku určeno pomocí parametru 'WFVlastnost1'
        /// </summary>
        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost1
        {
            get
            {
                // Each of the five WFVlastnostN properties only forwards its own index to the
                // shared static function.
                return VlastnostPodleParamWFVlastnost_funkce(this.IdPoz, 1);
            }
        }

        /// <summary>
        /// Na pracovním místě vydavatele požadavku určeno pomocí parametru 'WFVlastnost2'
        /// </summary>
        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost2
        {
            get
            {
                return VlastnostPodleParamWFVlastnost_funkce(this.IdPoz, 2);
            }
        }

        /// <summary>
        /// Na pracovním místě vydavatele požadavku určeno pomocí parametru 'WFVlastnost3'
        /// </summary>
        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost3
        {
            get
            {
                return VlastnostPodleParamWFVlastnost_funkce(this.IdPoz, 3);
            }
        }

        /// <summary>
        /// Na pracovním místě vydavatele požadavku určeno pomocí parametru 'WFVlastnost4'
        /// </summary>
        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost4
        {
            get
            {
                return VlastnostPodleParamWFVlastnost_funkce(this.IdPoz, 4);
            }
        }

        /// <summary>
        /// Na pracovním místě vydavatele požadavku určeno pomocí parametru 'WFVlastnost5'
        /// </summary>
        [WFProperty]
        public bool VlastnostPodleParamWFVlastnost5
        {
            get
            {
                return VlastnostPodleParamWFVlastnost_funkce(this.IdPoz, 5);
            }
        }

        /// <summary>
        /// Požadavek vyexpiruje, pokud jeho platost není k aktuálnímu datum.
        /// Používá se většinou u požadavků, kde se zanáší datum dokumentu DatumOd
        /// </summary>
        public virtual bool ExpiraceKAktualnimuDatu
        {
            // Default false. When a subclass returns true, the expiry check compares DatumOd with
            // today, and JeStornovatelny refuses cancellation once DatumOd is in the past.
            get { return false; }
        }

        /// <summary>
        /// Používá se vždy v kombinaci s ExpiraceKAktualnimuDatu
        /// Je to ale o něčem jiném, je to používáno u wf kde se datumy period zanáší do pole 'Od' a 'Do'
        /// U ostatních wf se datum zanáší do pole DatumOd a do poll 'Od' a 'Do' se zanáší shodní hodnota
        /// </summary>
        public virtual bool ExpiraceKAktualnimuDatuProtiDatumDo
        {
            // Default false. GetExpiraceSettings2 checks this flag before ExpiraceKAktualnimuDatu,
            // so datum_do is used as the validity limit when a row has one.
            get { return false; }
        }

        public virtual NabizetPredchoziResiteleKVraceniSettings NabizetPredchoziResiteleKVraceni
        {
            // Each read returns a fresh default settings object. Subclasses override it to change
            // the behaviour.
            get { return new NabizetPredchoziResiteleKVraceniSettings(); }
        }

        /// <summary>
        /// Na pracovním místě vydavatele požadavku určeno pomocí parametru 'WFVlastnostX'
        /// </summary>
        /// <param name="id_poz">IdPoz požadavku</param>
        /// <returns>true/false</returns>
        public static bool VlastnostPodleParamWFVlastnost_funkce(int id_poz, int index)
        {
            // The extension parameter named "WFVlastnost" + index holds the number of the position
            // attribute to test. For index 2 the parameter read is "WFVlastnost2".
            string wfVlastnost = Funkce.Parametr_cti.Get(string.Format("WFVlastnost{0}", index));
            if (string.IsNullOrEmpty(wfVlastnost))
            {
                // A missing parameter raises a NoticeException that names both the parameter and
                // the workflow attribute that needs it.
                throw new NoticeException(string.Format("Není vyplněn rozšiřující parametr 'WFVlastnost{0}', který je nezbytný pro použití wf atributu 'VlastnostPodleParamWFVlastnost{1}' ", index, index));
            }
            int index1;
            // The parameter must be an integer. For example "15" gives index1 = 15, while text
            // such as "x" raises a NoticeException.
            if (!int.TryParse(wfVlastnost, out index1))
            {
                throw new NoticeException(string.Format("Rozšiřující parametr 'WFVlastnost{0}', který je nezbytný pro použití wf atributu 'VlastnostPodleParamWFVlastnost{0}', není vyplněn číslem atributu prac. místa", index));
            }

            workfl_hl ado = new workfl_hl();
            // The method is static, so it cannot use _str_hl and loads the header again for the
            // given id.
            Str_workfl_hl hl = ado.NaplnStrukturu(id_poz);

            if (!hl.cislo_pom.HasValue)
                hl.cislo_pom = Convert.ToInt16(Funkce.Prac_pom.Platny_Pomer(hl.os_cislo, DateTime.Now.Date));

            // The issuer's position and the attribute value are both taken for today's date.
            string value = AlriDor.PracovniMista.PracMisto.AtributPM(Funkce.Prac_pom.Get_id_mista_den(hl.os_cislo, hl.cislo_pom.Value, DateTime.Now.Date), index1, DateTime.Now.Date);
            // This is the same flag parse as IsShopAssistent. A null or empty value counts as "n",
            // and only a value starting with "a" after trimming and lowercasing gives true.
            if (string.IsNullOrEmpty(value)) value = "n"; // pokud neurčeno, pak false
            value = value.Trim().ToLower();
            return value.Substring(0, 1) == "a";
        }

        /// <summary>
        /// Text stabilního pracovního strediska vydavatele požadavku s vedoucími nulami
        /// </summary>
        [WFProperty]
        public virtual string KmenStr
        {
            // The text comes from the issuer's os_cislo through Funkce.Pracovnik.KmenStr, so it
            // reflects the person's current data rather than anything stored in the request.
            get { return Funkce.Pracovnik.KmenStr(this.Vydavatel); }
        }

        /// <summary>
        /// Kód divize stabilního pracovního střediska vydavatele požadavku
        /// </summary>
        [WFProperty]
        public virtual int KmenDiv
        {
            get
            {
                // The division is looked up from the issuer's KmenStr, and a missing division is
                // returned as 0.
                int? div = AlriDor.Ciselniky.CisStredisko.CisDivize(Funkce.Pracovnik.KmenStr(this.Vydavatel));
                return div.HasValue ? div.Value : 0;
            }
        }

        /// <summary>
        /// Délka míst do hlubiny pracovního místa pro aktuální datum
        /// </summary>
        [WFProperty]
        public virtual int UrovenZanoreni()
        {
            // All UrovenZanoreni overloads go through _urovenZanoreni with today's date. This one
            // uses the issuer's position and applies no property filter.
            return this._urovenZanoreni(this.IdMistaVydavatele, DateTime.Now.Date, null, null);
        }

        /// <summary>
        /// Délka míst do hlubiny pracovního místa pro aktuální datum se zohledněním hodnoty vlastnosti
        /// </summary>
        /// <param name="cislo_vl">Číslo vlastnosti pracovních míst</param>
        /// <param name="hodnota_vl">Hodnota vlastnosti pracovních míst</param>
        /// <returns>0..n</returns>
        [WFProperty]
        public virtual int UrovenZanoreni(int cislo_vl, string hodnota_vl)
        {
            // This overload passes the property number and value as a filter to
            // PracMisto.UrovenZanoreni, still for the issuer's position.
            return this._urovenZanoreni(this.IdMistaVydavatele, DateTime.Now.Date, cislo_vl, hodnota_vl);
        }
        
        /// <summary>
        /// Aktuálně nadřízeného
        /// Délka míst do hlubiny pracovního místa pro aktuální datum
        /// </summary>
        [WFProperty]
        public virtual int UrovenZanoreniRes()
        {
            // The Res variants use the position of the current user or the person being
            // represented, under the relation valid today, instead of the issuer's position.
            int id_mista = Funkce.Prac_pom.Get_id_mista_den(Globals.OsCisloAktUserNeboZastupovany, Funkce.Prac_pom.Platny_Pomer(Globals.OsCisloAktUserNeboZastupovany, DateTime.Now.Date), DateTime.Now.Date);
            return this._urovenZanoreni(id_mista, DateTime.Now.Date, null, null);
        }

        /// <summary>
        /// Délka míst do hlubiny pracovního místa pro aktuální datum se zohledněním hodnoty vlastnosti
        /// Aktuálně nadřízeného
        /// </summary>
        /// <param name="cislo_vl">Číslo vlastnosti pracovních míst</param>
        /// <param name="hodnota_vl">Hodnota vlastnosti pracovních míst</param>
        /// <returns>0..n</returns>
        [WFProperty]
        public virtual int UrovenZanoreniRes(int cislo_vl, string hodnota_vl)
        {
            int id_mista = Funkce.Prac_pom.Get_id_mista_den(Globals.OsCisloAktUserNeboZastupovany, Funkce.Prac_pom.Platny_Pomer(Globals.OsCisloAktUserNeboZastupovany, DateTime.Now.Date), DateTime.Now.Date);
            // This combines the current user's position with the property filter, as in the
            // issuer-based overload.
            return this._urovenZanoreni(id_mista, DateTime.Now.Date, cislo_vl, hodnota_vl);
        }

        private int _urovenZanoreni(int id_mista, DateTime datum, int? cislo_vlastnosti, string hodnota_vlastnosti)
        {
            // A single delegation point, so every overload shares the same depth calculation.
            return PracMisto.UrovenZanoreni(id_mista, datum, cislo_vlastnosti, hodnota_vlastnosti);
        }

        /// <summary>
        /// Kód pracovní kategorie zaměstnance
        /// </summary>
        [WFProperty]
        public virtual int PracKateg
        {
            get 
            {
                // -1 means no relation was found. The header's relation is used first, and
                // otherwise Platny_Pomer_Den supplies the one valid today through its out value.
                short cp = -1;
                if (_str_hl.cislo_pom.HasValue)
                    cp = _str_hl.cislo_pom.Value;
                else
                {
                    short cp1;
                    bool ppExist = AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(_str_hl.os_cislo, DateTime.Now.Date, out cp1);
                    if (ppExist)
                        cp = cp1;
                }
                int? kategorie = null;
                // The category is looked up only for a found relation. Without one, kategorie
                // stays null and the property returns 0.
                if (cp > -1)
                {
                    kategorie = AlriDor.Funkce.Prac_pom.Get_prac_kateg(_str_hl.os_cislo, cp);
                }
                return kategorie.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Pracovní středisko podle hl. prac. pomeru zaměstnance
        /// </summary>
        [WFProperty]
        public virtual string PracStr
        {
            get
            {
                // Returns null, rather than an empty string, when no relation can be determined.
                string str = null;

                short cp = -1;
                if (_str_hl.cislo_pom.HasValue)
                    cp = _str_hl.cislo_pom.Value;
                else
                {
                    short cp1;
                    bool ppExist = AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(_str_hl.os_cislo, DateTime.Now.Date, out cp1);
                    if (ppExist)
                        cp = cp1;
                }

                // The same relation choice as PracKateg, with header first and then today's
                // relation, decides whose centre is returned.
                if (cp > -1)
                    str = AlriDor.Funkce.Prac_pom.Get_prac_str(_str_hl.os_cislo, cp);

                return str;
            }
        }

        /// <summary>
        /// Skupina středisek stabilního střediska zaměstnance požadavku,
        /// odvozené z KmenStr
        /// </summary>
        [WFProperty]
        public virtual int KmenSkupStr
        {
            get 
            {
                // A missing centre group is returned as 0.
                int? skup_stred = CisStredisko.Get_skup_stred(Funkce.Pracovnik.KmenStr(this.Vydavatel));
                return skup_stred.HasValue ? skup_stred.Value : 0;
            }
        }

        /// <summary>
        /// Vyplatni misto zaměstnance požadavku
        /// </summary>
        [WFProperty]
        public short VyplMisto
        {
            get
            {
                // Reads the vypl_str column of the issuer's record. Null and DBNull both give 0,
                // and the direct (short) unboxing needs the stored value to be a boxed Int16.
                object value = Funkce.Pracovnik.GetPolozka(this.Vydavatel, "vypl_str");
                if (value != null && value != System.DBNull.Value)
                    return (short)value;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Skupina pracujících zaměstnance požadavku
        /// </summary>
        [WFProperty]
        public virtual string SkupPrac
        {
            get
            {
                // Starts as an empty string, which is returned when no relation is found.
                string skup_prac = string.Empty;

                short cp = -1;
                if (_str_hl.cislo_pom.HasValue)
                    cp = _str_hl.cislo_pom.Value;
                else
                {
                    short cp1;
                    bool ppExist = AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(_str_hl.os_cislo, DateTime.Now.Date, out cp1);
                    if (ppExist)
                        cp = cp1;
                }

                if (cp > -1)
                    skup_prac = AlriDor.Funkce.Prac_pom.Get_skupina_pracujicich(_str_hl.os_cislo, cp, DateTime.Now.Date);

                return skup_prac;
            }
        }
        
        [WFProperty]
        public DateTime DatumOd
        {
            get
            {
                // Each read runs a new query on workfl_body. A missing datum_od is returned as 1
                // January 1900, which lies before today, so with ExpiraceKAktualnimuDatu set
                // JeStornovatelny returns false.
                workfl_body ado = new workfl_body();
                Str_workfl_body str = ado.NaplnStrukturu(this.IdPoz);
                if(str.datum_od.HasValue) return str.datum_od.Value;
                return new DateTime(1900, 1, 1);
            }
        }
        
        [WFProperty]
        public DateTime DatumDo
        {
            get
            {
                // Like DatumOd, but for datum_do. A missing value gives the same 1900 sentinel.
                workfl_body ado = new workfl_body();
                Str_workfl_body str = ado.NaplnStrukturu(this.IdPoz);
                if(str.datum_do.HasValue) return str.datum_do.Value;
                return new DateTime(1900, 1, 1);
            }
        }

        public string PulDne
        {
            get
            {
                // Reads pul_den from the body row that is not archived (archiv other than "a", or
                // null) and trims it with SafeTrim.
                return SqlPrikaz.ExecuteScalar<string>(@"select pul_den from workfl_body " +
                    " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) " +
                    " and id_poz=" + _idPoz.ToString()).SafeTrim();
            }
        }
        
        [WFProperty]
        public DateTime VyriditDo
        {
            get{
                workfl_body ado = new workfl_body();
                Str_workfl_body str = ado.NaplnStrukturu(this.IdPoz);
                // Returns vyridit_do straight from the body structure, with no sentinel handling.
                return str.vyridit_do;
            }
        }

        [WFProperty]
        public bool CerpaniNV
        {
            get
            {
                // Loads the header and body again instead of using _str_hl, because the overtime
                // period comes from the body's obdobi and the relation from a fresh header.
                workfl_hl adoHL = new workfl_hl();
                Str_workfl_hl strHL = adoHL.NaplnStrukturu(this.IdPoz);
                workfl_body adoBody = new workfl_body();
                Str_workfl_body strBody = adoBody.NaplnStrukturu(this.IdPoz);

                // Both tables cover the same period, person and relation. The first holds the
                // split overtime draw in "hodiny", the second the overtime in "delka".
                // strHL.cislo_pom.Value requires the header to carry a relation.
                DataTable dtCerpani = Dochazka.RozdeleniPrescasu.GetPrescasySrozdelenim(Dochazka.PrescasyZdrojVolani.KontrolaNV, strBody.obdobi, strHL.os_cislo, strHL.cislo_pom.Value, null, null, null, null);
                DataTable dtPrescasy = Dochazka.Prescasy.GetPrescasy(strBody.obdobi, strHL.os_cislo, strHL.cislo_pom.Value);
                
                // DataTable.Compute returns DBNull for a sum over an empty table, which is why
                // both results are checked below before conversion.
                object o = dtCerpani.Compute("Sum(hodiny)", "");
                object p = dtPrescasy.Compute("Sum(delka)", "");
                int hod = 0;
                int del = 0;
                // Convert.ToInt32 rounds fractional sums to the nearest integer, with halves going
                // to the even one. For example a sum of 7.5 becomes 8.
                if (o != null && o != System.DBNull.Value)
                    hod = Convert.ToInt32(o);
                if (p != null && p != System.DBNull.Value)
                    del = Convert.ToInt32(p);

                // The result is true when the drawn hours cover the overtime. For example hod 5
                // and del 8 give false, hod 8 and del 8 give true, and two empty tables (0 and 0)
                // give true.
                if (hod < del)
                    return false;
                else
                    return true;
            }
        }

        [WFProperty]
        public virtual int IdPodniku
        {
            // The company id comes from the issuer's personal number.
            get { return Funkce.Pracovnik.IdPodniku(Vydavatel); }
        }

        [Obsolete("Metoda již není využívána, neboť obsahuje pouze vlastnosti a neobsahuje metody označené atributem WFProperty")]
        public virtual List<strWFProperty> WFProperties
        {
            get
            {
                List<strWFProperty> properties = new List<strWFProperty>();

                // Only properties are gathered, through GetProperties. Members such as VP or
                // CasReseniPlusHodiny carry the attribute but are methods and do not appear in the
                // list.
                var props = from prop in GetType().GetProperties()
                            where System.Attribute.IsDefined(prop, typeof(WFPropertyAttribute))
                            select prop;
                foreach (System.Reflection.PropertyInfo prop in props)
                    properties.Add(new strWFProperty() { PropertyName = prop.Name, ReturnType = prop.PropertyType });

                return properties;
            }
        }

        /// <summary>
        /// Default false. Expirace then reports no expiry without querying anything.
        /// </summary>
        public virtual bool Expirovatelny
        {
            get { return false; }
        }

        /// <summary>
        /// Cache for Expirace. It is filled on the first read and never reset, so one instance
        /// keeps its first result even if the data changes later.
        /// </summary>
        private ExpiraceInfo _expiroval;
        public virtual ExpiraceInfo Expirace
        {
            get
            {
                if (_expiroval == null)
                {
                    // Only expirable types run the full evaluation, which is _expiraceVyhodnoceni
                    // and through it GetExpiraceSettings. The others get a fixed result with
                    // Expiroval set to false.
                    if(Expirovatelny)
                        _expiroval = _expiraceVyhodnoceni();
                    else
                        _expiroval = new ExpiraceInfo() { Expiroval = false };
                }
                return _expiroval;
            }
        }

        /// <summary>
        /// Default false. When true, OsCisloPR and CisloPomPR return null, and OSC_POMER reads
        /// koho_osc and koho_cislo_pom from workfl_hodnoty instead of the header.
        /// </summary>
        public virtual bool ZamecUvedenJindeNezWorkfl_hl
        {
            get { return false; }
        }
        #region Stornovatelny
        
        public virtual bool Stornovatelny
        {
            // Called with no excluded id, so an existing live stabs request always blocks
            // cancellation here.
            get { return JeStornovatelny(); }
        }

        /// <summary>
        /// aVyloucitIdPozStabs - vyloučí id_poz předaného požadavku je použito u storna požadavku typu 'stabs', 
        /// protože při storno tohoto požadavku by byla volána tato funkce, která vrátila false, protože zjistí existenci
        /// původního 'stabs' požadavku
        /// </summary>
        public bool JeStornovatelny(int? aVyloucitIdPozStabs=null)
        {
            // Only dovol, absence and nahrv can be cancelled. The checks run in order and the
            // first failure returns false: the customer must have the stabs type, the request must
            // not be cancelled already, it must not be expired, and no live stabs request may
            // point at it. When ExpiraceKAktualnimuDatu is set, DatumOd must also not lie before
            // today.
            switch (Typ)
            {
                case PozadavekTyp.dovol:
                case PozadavekTyp.absence:
                case PozadavekTyp.nahrv:
                    if (PozadavkyTypy.TypyProZakaznika("stabs") == false)
                        return false;
                    if (Stornovan == true)
                        return false;
                    // Expirace is cached per instance, so this check costs a query only on the
                    // first call.
                    if (this.Expirace.Expiroval == true)
                        return false;
                    // The comparison with true treats a null result as "none exists". For the
                    // three types accepted above the method returns true or false.
                    if (StornoPozadavekPlatnyExistuje(aVyloucitIdPozStabs) == true)
                        return false;
                    if (ExpiraceKAktualnimuDatu == true)
                        if (this.DatumOd < DateTime.Now.Date)
                            return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// aVyloucitIdPozStabs - vyloučí id_poz předaného požadavku je použito u storna požadavku typu 'stabs', 
        /// protože při storno tohoto požadavku by byla volána tato funkce, která vrátila false, protože zjistí existenci
        /// původního 'stabs' požadavku
        /// </summary>
        public bool? StornoPozadavekPlatnyExistuje(int? aVyloucitIdPozStabs=null)
        {
            // Returns null for types that cannot have a stabs request. For dovol, absence and
            // nahrv it returns true or false.
            switch (Typ)
            {
                case PozadavekTyp.dovol:
                case PozadavekTyp.absence:
                case PozadavekTyp.nahrv:
                    break;
                default:
                    return null;
            }
            
            ParametryPrikazu prms = new ParametryPrikazu() 
            { 
                new VelmeZo("id_poz", DbType.Int32, this.IdPoz) 
            };

            // Counts stabs requests whose body id_vazba refers to this request. They must have a
            // process row and a body row that are not archived (archiv null or empty), must not be
            // in state "diskuse", and must have sys_stav o, r or n.
            string sql = 
                " select count(*) " +
                " from workfl_hl, workfl_body, workfl_proc " +
                " where workfl_hl.id_poz=workfl_body.id_poz " +
                " and workfl_proc.id_poz=workfl_hl.id_poz " +
                " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='') " +
                " and (workfl_body.archiv IS NULL or workfl_body.archiv='') " +
                " and typ = 'stabs' " +
                " and workfl_body.id_vazba=@id_poz " +
                " and stav<>'diskuse' " +
                " and sys_stav IN ('o', 'r', 'n')";
            // Only a positive id is excluded. Null, 0 or a negative value leave the query
            // unchanged.
            if (aVyloucitIdPozStabs.HasValue && aVyloucitIdPozStabs.Value > 0)
            {
                sql += " and workfl_hl.id_poz<>@vyloucit_id_poz";
                prms.Add(new VelmeZo("vyloucit_id_poz", DbType.Int32, aVyloucitIdPozStabs.Value));
            }

            // The default 0 is used when the scalar comes back empty, so a missing result reads as
            // "none exist".
            bool zaznamy = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref prms) > 0;

            return zaznamy;
        }
        #endregion

        public virtual bool Stornovan
        {
            get { return _str_hl.storno; }
        }
        
        /// <summary>
        /// Vraci typ enumerátoru typů požadavků
        /// </summary>
        public virtual PozadavekTyp Typ
        {
            // The type is worked out from the runtime class through PozadavkyTypy.TypeToEnum, not
            // read from the database.
            get { return PozadavkyTypy.TypeToEnum(this.GetType()); }
        }
        
        /// <summary>
        /// VP and _vytvorDokument set this on the parent to the enum value of the child type they
        /// are about to create.
        /// </summary>
        public virtual PozadavekTyp TypNew
        {
            get;
            set;
        }
        
        public virtual string StornoURL
        {
            get 
            {
                // The link is built only for a cancellable request. It points at
                // PozadavekDetail.aspx with storno_pozid in an encrypted query string. Otherwise
                // the result is an empty string.
                if (Stornovatelny)
                {
                    NameValueCollection par = new NameValueCollection();
                    par.Add("storno_pozid", this.IdPoz.ToString());

                    QueryStringCrypto crypt = new QueryStringCrypto();
                    string url = "~/Pozadavky/PozadavekDetail.aspx";
                    return crypt.AddEncryptQuery(url, par);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Doplní do těla zprávy upozornění na časový limit aktuálního stavu požadavku, pokud je limit nastaven
        /// </summary>
        /// <param name="telo_zpravy">TMailBody telo zpravy</param>
        public virtual void UpozorneniNaUkonceniPozadavku(ref Email.TMailBody telo_zpravy)
        {
            // Nothing is added when neither this request's id nor the mail body's id reaches
            // workfl_hl.MinIdPoz.
            if (telo_zpravy.IdPozadavku < workfl_hl.MinIdPoz && this.IdPoz < workfl_hl.MinIdPoz)
                return;

            int idPoz = 0;
            // This request's own id is preferred when it is valid. Otherwise the id carried by the
            // mail body is used, for example when this instance was never saved.
            if (this.IdPoz >= workfl_hl.MinIdPoz) idPoz = this.IdPoz;
            else idPoz = telo_zpravy.IdPozadavku;  

            // The master is built with an empty type, and the typ used below is taken from what it
            // loads for the id.
            WorkflowMaster ds = new WorkflowMaster(idPoz, "");

            // The current state for AS notification. Its stav and popis decide whether a limit
            // note is written.
            Str_workfl_stavy strStavy = ds.GetAktualniStavProAS();

            // A second instance of the concrete type is built from the master's type name. This is
            // done because LimitCas is read per request from the state properties stored for that
            // id. The type name is formed as "AlriDor.Pozadavky.Pozadavek" + type, so the class
            // name must match the stored type exactly.
            PozadavekZpracovaniAbstract poz = (PozadavekZpracovaniAbstract)Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + ds.Typ), idPoz);
            // The notification settings are set only when a current state exists and that instance
            // has a stored LimitCas. In every other case the mail body is left untouched.
            if (!string.IsNullOrEmpty(strStavy.stav))
            {
                if (poz.LimitCas.HasValue)
                {
                    telo_zpravy.ASNotifEmailPozadavky = new ASNotifEmailPozadavkySettings()
                    {
                        LimitCas = poz.LimitCas,
                        Stav = strStavy.popis,
                        Typ = ds.Typ,
                        IdPoz = this.IdPoz
                    };
                }
            }
        }

        /// <summary>
        /// Metoda provede korekci treba typu 'odmenysl1' na 'odmenysl', prvni 8 znaku musi byt shodne
        /// </summary>
        /// <param name="ls_typ"></param>
        /// <returns></returns>
        public static string UpravTyp(string ls_typ)
        {
            // Each prefix check returns at the first match. For example "odmenysl1" gives
            // "odmenysl", "zavazek3" gives "zavazek", "pomucky2" gives "pomucky", and "dovol" is
            // returned unchanged.
            if (ls_typ.SafeSubstring(0, 8) == "odmenysl")
                return "odmenysl";
            if(ls_typ.SafeSubstring(0,8)=="dokument")
                return "dokument";
            if (ls_typ.SafeSubstring(0, 7) == "zavazek")
                return "zavazek";
            if (ls_typ.SafeSubstring(0, 7) == "pomucky")
                return "pomucky";
            return ls_typ;
        }

        public static DataTable GetDataTableProZamVPozadavkuStructure()
        {
            // Fixes the column layout shared by GetZamVPozadavku and its callers. GetZamVPozadavku
            // fills only the first five columns and leaves text and typ unset.
            return new DataTable() { Columns = { 
                    new DataColumn("os_cislo", typeof(decimal)), 
                    new DataColumn("cislo_pom", typeof(short)),
                    new DataColumn("prijmeni", typeof(string)),
                    new DataColumn("jmeno", typeof(string)),
                    new DataColumn("kmen_str", typeof(string)),
                    new DataColumn("text", typeof(string)),
                    new DataColumn("typ", typeof(string)),
                } };
        }

        public virtual DataTable GetZamVPozadavku()
        {
            DataTable tbl = GetDataTableProZamVPozadavkuStructure();

            // @id_poz is always supplied, so the SQL returned by an override can use it without
            // declaring it. Extra parameters from the override are appended after it.
            ParametryPrikazu parameters = new ParametryPrikazu() { 
                new VelmeZo("id_poz", DbType.Int32, this.IdPoz)
            };

            string sql = string.Empty;
            List<VelmeZo> pars = new List<VelmeZo>();
            (string sql, List<VelmeZo> parameters) sqlResult = SqlPrikazProZamVPozadavku();
            sql = sqlResult.sql;
            pars = sqlResult.parameters;
            // The base SqlPrikazProZamVPozadavku returns a null parameter list. The
            // null-conditional check skips AddRange in that case.
            if (pars?.Count > 0)
            {
                parameters.AddRange(pars);
            }

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, parameters))
            {
                while (rdr.Read())
                {
                    DataRow row = tbl.Rows.Add();
                    // Columns are read by position, so the override's SELECT must list os_cislo,
                    // cislo_pom, prijmeni, jmeno and kmen_str in that order.
                    row["os_cislo"] = GetNullOrData.GetDecimal(rdr, 0, 0);
                    // A null relation is stored as DBNull rather than left unset, which keeps the
                    // cislo_pom column nullable in the result.
                    row["cislo_pom"] = DBNull.Value;
                    short? pom = GetNullOrData.GetInt16(rdr, 1);
                    if(pom.HasValue)
                        row["cislo_pom"] = pom;
                    row["prijmeni"] = GetNullOrData.GetString(rdr, 2, "");
                    row["jmeno"] = GetNullOrData.GetString(rdr, 3, "");
                    row["kmen_str"] = GetNullOrData.GetString(rdr, 4, "");
                }
            }
            return tbl;
        }

        public virtual (string sql, List<VelmeZo> parameters) SqlPrikazProZamVPozadavku()
        {
            // Returns an empty query with no parameters. Types that list employees override this
            // and return their own SQL.
            return (String.Empty, null);
        }

        public virtual void ZmenaStavuRouter(object sender, Str_pozadavek poz)
        {
            // The dashboard cache is cleared before the external calls are recorded, so lists read
            // after the state change are built fresh.
            PozadavekSeznam.PozadavkyClearDashBoardCache();
            _extCallPrepare(sender, poz);
        }

        /// <summary>
        /// Posune požadavek do zadaného stavu, pokud je validní a stav je pro požadavek definován
        /// </summary>
        public void PodrizenyZadaOZmenuStavu(string stav)
        {
            // Moves the request only when Validate finds no errors for the target state and that
            // state appears among the states defined for this request's type. Otherwise nothing
            // happens and no error is raised.
            if (Validate(stav).IsValid)
            {
                if (WorkflowProces.StavyPozadavkuProTyp(IdPoz).AsEnumerable().Count(aa => aa.Field<string>("stav") == stav) > 0)
                {
                    // The step is taken with addressee 0, a null reason and an empty addressee
                    // string.
                    WorkflowProces.KrokProcesu(IdPoz, stav, 0, null, "");
                }
            }
        }

        /// <summary>
        /// Statická metoda k notifikaci nadřízeného při změně stavu pozadavku
        /// </summary>
        /// <param name="id_nadriz"></param>
        /// <param name="stav"></param>
        public static void NotifyNadrizeneho(int id_nadriz, string stav)
        {
            // The parent's class is resolved from its stored type by
            // GenerujInstanciPozadavkuPodleTypu, so the parent applies its own Validate rules to
            // the requested state.
            PozadavekZpracovaniAbstract nadriz_poz = (PozadavekZpracovaniAbstract)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(id_nadriz);

            nadriz_poz.PodrizenyZadaOZmenuStavu(stav);
        }

        protected virtual short? GetIndex()
        {
            // Takes the trailing digits of the runtime class name. For example a class ending in
            // "3" gives 3, and a name with no trailing digits gives an empty string, so TryParse
            // fails and null is returned.
            string s_index = ParseIndex(this.GetType().Name);
            short index;
            if (Int16.TryParse(s_index, out index))
            {
                return index;
            }
            else
            {
                return null;
            }
        }

        public static string ParseIndex(string typ)
        {
            string s_index = string.Empty;
            // Scans backwards and stops at the first character that is not a digit. For example
            // "abc12" gives "12", "a1b" gives "", and "123" gives "123".
            for (int i = typ.Length - 1; i >= 0; i--)
            {
                if (char.IsDigit(typ[i]))
                    s_index = typ[i].ToString() + s_index;
                else
                    break;
            }
            return s_index;
        }

        private void _extCallPrepare(object sender, Str_pozadavek poz)
        {
            List<Pozadavky.WorkflExtCall> pmIds = new List<Pozadavky.WorkflExtCall>();
            // One or more WorkflExtCall rows are built for each addressee of the request.
            List<decimal> osCisla = WorkflAdresat.GetOsCislaAdresatu(poz.Hlavicka.id_poz);

            // The master is built from the header's id, type and id_master to get the current set
            // of states.
            WorkflowMaster As = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, poz.Hlavicka.id_master);
            workfl_stavy stavy = As.StavyAkt;

            osCisla.ForEach(aa =>
            {
                string emailAdr = AlriDor.Funkce.Pracovnik.GetEmailDoPrace(aa);

                // States whose pristup contains "a" each produce their own row. For example 2
                // addressees and 3 such states give 6 rows. An addressee with no such state still
                // gets one row with an empty state.
                if (stavy.Stavy.Where(bb => bb.pristup.Contains("a")).Count() > 0)
                {
                    foreach (Str_workfl_stavy akt in stavy.Stavy.Where(bb => bb.pristup.Contains("a")))
                    {
                        pmIds.Add(new Pozadavky.WorkflExtCall
                        {
                            ProcId = poz.ProcesStav.id,
                            Adresat = aa,
                            EmailAdresata = emailAdr,
                            Stav = akt.stav,
                            StavText = akt.popis
                        });
                    }
                }
                else
                {
                    pmIds.Add(new Pozadavky.WorkflExtCall
                    {
                        ProcId = poz.ProcesStav.id,
                        Adresat = aa,
                        EmailAdresata = emailAdr,
                        Stav = string.Empty,
                        StavText = string.Empty
                    });
                }
            });

            // The save runs only when at least one row was built, so a request with no addressees
            // writes nothing.
            if (pmIds.Count > 0)
            {
                WorkflExtCall wfExtCall = new WorkflExtCall();
                wfExtCall.Save(pmIds);
            }//IF pmIds.Count
        }

#region Validace daneho stavu
        /// <summary>
        /// Overeni, zda je prevedeni v povolenem stavu
        /// metoda zatim od stavu, které se zakládají v workfl_proces -> od fáze 1 a dál
        /// </summary>
        /// <param name="stav"></param>
        /// <returns></returns>
        public virtual ValidacePozadavku Validate(string stav)
        {
            ValidacePozadavku valid = new ValidacePozadavku();

            // An unsaved request returns an empty result, with no messages and no checks run.
            if (IdPoz == 0)
                return valid;

            WorkflowMaster ds = new WorkflowMaster(this.IdPoz, "");
            string hlaska;
            string adresat;
            int? fazeNext;
            string zdroj_volani;
            string s_faze = string.Empty;
            string s_stav = string.Empty;
            string s_duvod = string.Empty;
            // GetNextFaze can rewrite stav through ref and fills zdroj_volani. Validation runs
            // only when it reports a next phase, using that source.
            if (WorkflowProces.GetNextFaze(ds, ref stav, this, out hlaska, out adresat, out fazeNext, out s_faze, out s_stav, out zdroj_volani, out s_duvod))
            {
                string sTextHlaska;
                if (!WorkflowProces.ProvedValidaci(ds, this, zdroj_volani, out sTextHlaska))
                {
                    // The combined message is split on a double line break and empty pieces are
                    // dropped. For example "A<br/><br/>B" gives two messages, "A" and "B".
                    string[] lst = sTextHlaska.Split(new string[] { "<br/><br/>" }, StringSplitOptions.RemoveEmptyEntries);
                    valid.AddErrorMessages(lst);
                }
            }
            return valid;
        }
#endregion

        public virtual string StornoText(bool separator)
        {
            // The word is passed through ZmenaTextu. When separator is true a single leading space
            // is added so it can be appended to other text.
            return (separator ? " " : "") + Funkce.WebControlHelperProxy.ZmenaTextu("stornováno");
        }

        public virtual string TextFazeCely(int faze, WorkflowMaster master)
        {
            // For example phase 2 with FazeMax 5 gives "2/5".
            return faze.ToString() + "/" + master.FazeMax.ToString();
        }

        /// <summary>
        /// Pokud os. číslo zastupovaného je vyplněno a současně je povoleno nastavování osobních čísel
        /// pak metoda vrací toto os. číslo. Pokud není naplněno, pak vrací os číslo aktuálně příhlášeného uživatele.
        /// Metoda je použita pro načtení osobního čísla při zakládání požadavku při zástupě. 
        /// </summary>
        /// <returns></returns>
        public static decimal VydavatelProNovyPoz()
        {
            //pokud me osCislo(zastupovany), pak se vytvari pozadavek za zadaneho pracovnika
            //jinak je samozrejmě zakladan pozadavek za aktuálně přihlášeného pracovníka
            if (Globals.OsCislo != Globals.OsCisloAktUser && Parametry.ParametrCti("PozadavkyZastup") == "1")
                return Globals.OsCislo;
            else
                return Globals.OsCisloAktUserNeboZastupovany;
        }

        public static DateTime? RetrieveObdobi(int id_poz)
        {
            // Reads obdobi from the body row that is not archived. The id is written into the SQL
            // through ValueToString.
            return AlriDor.Data.SqlPrikaz.ExecuteScalar<DateTime?>("select obdobi " +
                " from workfl_body " +
                " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) " +
                " and id_poz=" + AlriDor.Data.SqlPrikaz.ValueToString(id_poz));
        }

        /// <summary>
        /// Umožnuje založit nový požadavek
        /// </summary>
        /// <param name="typ_pozadavku">Typ pozadavku</param>
        /// <param name="agenda">Nazev agendy, zpravidla workfl_body (kvuli strance), muze se vyskytnout jina stranka</param>
        /// <param name="stav">Predani prvniho platneho stavu (vrací)</param>
        /// <param name="faze">Predani platne faze (vrací)</param>
        /// <returns>id_poz</returns>
        public static int Workfl_hl_insert(string typ_pozadavku, string agenda, ref string stav, ref int? faze)
        {
            // The issuer is resolved through VydavatelProNovyPoz, so a request made while
            // representing someone is issued for the represented person when PozadavkyZastup is
            // "1".
            decimal vydavatel = VydavatelProNovyPoz();

            return Workfl_hl_insert(typ_pozadavku, vydavatel, agenda, ref stav, ref faze);
        }

        /// <summary>
        /// Umožnuje založit nový požadavek
        /// </summary>
        /// <param name="typ_pozadavku">Typ pozadavku</param>
        /// <param name="agenda">Nazev agendy, zpravidla workfl_body (kvuli strance), muze se vyskytnout jina stranka</param>
        /// <param name="stav">Predani prvniho platneho stavu (vrací)</param>
        /// <param name="faze">Predani platne faze (vrací)</param>
        /// <returns>id_poz</returns>
        public static int Workfl_hl_insert(string typ_pozadavku, decimal adc_os_cislo, string agenda, ref string stav, ref int? faze)
        {
            // Delegates with no relation, so the header's cislo_pom stays null.
            return Workfl_hl_insert(typ_pozadavku, adc_os_cislo, null, agenda, ref stav, ref faze);
        }

        public static int Workfl_hl_insert(string typ_pozadavku, decimal adc_os_cislo, short? cislo_pom, string agenda, ref string stav, ref int? faze, 
            int? id_nadriz = null, string ids = null)
        {
            // stav is cleared first. If the type has no usable state, the caller is left with an
            // empty stav when the exception is thrown.
            stav = "";
            // Id 0 builds the master purely from the type, which gives the state list for the
            // first phase.
            WorkflowMaster ds = new WorkflowMaster(0, typ_pozadavku, null);
            workfl_stavy wfs = ds.StavyAkt;

            if (wfs.Stavy.Where(aa => aa.stav != "koncept").ToList().Count == 0)
                throw new Exception("U požadavku typu '" + typ_pozadavku + "' nejsou definovány stavy pro 1. fázi");

            // The first state that is not "koncept" in StavyAkt order becomes both the returned
            // stav and faze. Both are set before the insert, so they change even if the insert
            // fails.
            stav = wfs.Stavy.Where(aa => aa.stav != "koncept").ToList()[0].stav;
            faze = wfs.Stavy.Where(aa => aa.stav != "koncept").ToList()[0].faze;


            Str_workfl_hl str;
            str = new Str_workfl_hl();
            str.os_cislo = adc_os_cislo;
            str.cislo_pom = cislo_pom;
            str.typ = typ_pozadavku;
            str.agenda = agenda;
            // id_os is set only when the organisation lookup for the master's KodOs finds
            // something, meaning a result other than -1.
            int ioid = OrgStruktura.GetIdOs(ds.KodOs);
            if (ioid != -1)
                str.id_os = ioid;
            str.id_nadriz = id_nadriz;
            str.IdS = ids;

            int new_id;
            // The insert returns the new id_poz, which the caller stores as its IdPoz.
            new_id = workfl_hl.Insert(str);

            return new_id;
        }

        /// <summary>
        /// Text požadavku, výchozí implementace vrací id požadavku
        /// </summary>
        public virtual string BuildPozadavekText(int id_poz)
        {
            // The default text is just the id as a string, for example "1234". Subclasses override
            // this for readable text.
            return id_poz.ToString();
        }

        /// <summary>
        /// Vytvoří tělo e-mailové zprávy k požadavku
        /// </summary>
        public virtual Email.TMailBody CreateMailBody(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            //virtualna funkce, ktera pokud je potreba predelava telo zpravy
            Email.TMailBody ret = _createMailBodySetProperties(ref subject, poz, var);

            // The subclass hook builds the body first. The shared properties and the state text in
            // the subject are then applied on top of it.
            if (ret != new Email.TMailBody())
                _mailBodySetCommonProperties(ret, ref subject, poz);
                
            return ret;
        }

        /// <summary>
        /// Doplní společné vlastnosti těla zprávy a text stavu do předmětu a titulku
        /// </summary>
        /// <param name="body"></param>
        /// <param name="subject"></param>
        /// <param name="poz"></param>
        protected void _mailBodySetCommonProperties(Email.TMailBody body, ref string subject, Str_pozadavek poz)
        {
            // The id must be set before the next call, because UpozorneniNaUkonceniPozadavku reads
            // telo_zpravy.IdPozadavku to choose which request to inspect.
            body.Vlozeno = DateTime.Today;
            body.IdPozadavku = poz.Hlavicka.id_poz;
            UpozorneniNaUkonceniPozadavku(ref body);

            // For a valid id, the translated state text is appended to both subject and title. For
            // example the subject "Request" becomes "Request - " followed by the state text.
            if (body.IdPozadavku >= workfl_hl.MinIdPoz)
            {
                string stavText = WorkflowProces.GetStavText(body.IdPozadavku, poz.ProcesStav.stav, poz.ProcesStav.faze);
                stavText = GetNullOrData.GetStringPreklad(stavText);
                subject = subject + " - " + stavText;
                body.Titulek = body.Titulek + " - " + stavText;
            }
        }

        /// <summary>
        /// Defaultní metoda. Virtualni, pokud je potreba predelava TMailBody
        /// </summary>
        /// <param name="poz"></param>
        /// <param name="var"></param>
        /// <returns></returns>
        protected virtual Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The default returns a new empty body. Types that send mail override this hook.
            return new Email.TMailBody();
        }

        /// <summary>
        /// Empty hook. Subclasses delete their own extra rows here. DeleteBase calls it inside the
        /// same transaction, before the shared rows are removed.
        /// </summary>
        public virtual void Delete(long poz_id)
        {
        }

        public virtual void DeleteEnd(long poz_id)
        {
            // The long id is cast to int for the shared delete.
            DeletePozadavekByIdPoz((int)poz_id);
        }

        public static void DeletePozadavekByIdPoz(int poz_id)
        {
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz", poz_id)
            };

            // workfl_ext_call rows are found through workfl_proc ids. They must be deleted first,
            // because the subquery finds nothing once workfl_proc rows for this id are gone.
            SqlPrikaz.ExecuteNonQuery("delete from workfl_ext_call where proc_id IN (select id from workfl_proc where id_poz=@id_poz)", true, prms);
    
            // After the external calls, the header, body, process, record, addressee, value and
            // absence rows are removed, and finally the attachments. All of them are keyed by
            // id_poz.
            workfl_hl.DeletePodlePozadavku(poz_id);
            workfl_body.DeletePodlePozadavku(poz_id);
            workfl_proc.DeletePodlePozadavku(poz_id);
            SqlPrikaz.ExecuteNonQuery("delete from workfl_zazn where id_poz=@id_poz", true, prms);
            SqlPrikaz.ExecuteNonQuery("delete from workfl_adresati where id_poz=@id_poz", true, prms);
            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz", true, prms);
            workfl_absence.DeletePodlePozadavku(poz_id);
            // Attachments are deleted by a filter string on workfl_hl with the id written in
            // through ValueToString.
            Obecne.Prilohy.Delete("workfl_hl", "id_poz=" + SqlPrikaz.ValueToString(poz_id));
        }
        
        public virtual void DeleteBase(long id_poz)
        {
            // Both delete steps share one transaction. Any exception rolls back everything and is
            // rethrown, so a failure in a subclass Delete leaves no shared rows removed.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    Delete(id_poz);
                    DeleteEnd(id_poz);
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Metoda vraci list objektu DateTime, kdy v text vystupu je kazde obdobi pouze jednou. 
        /// </summary>
        /// <param name="ld_od">Vstupni datum</param>
        /// <param name="ld_do">Výstupni datum</param>
        /// <returns></returns>
        public static System.Collections.Generic.List<DateTime> VsechnaObdobiVRozsahu(DateTime ld_od, DateTime ld_do)
        {
            System.Collections.Generic.List<DateTime> ls_obd = new System.Collections.Generic.List<DateTime>();

            // Walks day by day from ld_od to ld_do inclusive. If ld_od is later than ld_do the
            // loop never runs and the list is empty.
            for (DateTime lod_actual = ld_od; lod_actual <= ld_do; lod_actual = lod_actual.AddDays(1))
            {
                // Each day is reduced to the first of its month. For example the 30th of one month
                // through the 2nd of the next gives two entries, the 1st of each month.
                DateTime ldt_obdobi = new DateTime(lod_actual.Year, lod_actual.Month, 1);
                bool lb_nasel = false;

                // A linear search keeps each month once, in the order first met.
                foreach (DateTime dt in ls_obd)
                {
                    if (dt == ldt_obdobi)
                    {
                        lb_nasel = true;
                        break;
                    }
                }

                if (lb_nasel == false)
                {
                    ls_obd.Add(ldt_obdobi);
                }
            }

            return ls_obd;
        }

        /// <summary>
        /// Metoda je určena pro připravení hlavičky tabulky pro stránky update a read only (UN)
        /// </summary>
        /// <returns></returns>
        protected virtual DataTable PropertiesUNCreateTable()
        {
            // Four text columns: control name, property name, allowed values and the value set for
            // the phase. PropertiesUN fills the last one.
            DataTable table = new DataTable() 
            { 
                Columns = 
                { 
                    {"polozka", typeof(string)}, 
                    {"vlastnost", typeof(string)}, 
                    {"hodnoty", typeof(string)}, 
                    {"hodnota", typeof(string)} 
                } 
            };
            return table;
        }

        /// <summary>
        /// Metoda posune požadavek do prvního stavu aktuální fáze, který má nastaven příznak sys_stav2
        /// </summary>
        /// <param name="id_poz">id požadavku</param>
        /// <param name="typ">typ požadavku</param>
        public virtual void AutPosun(int id_poz, string typ)
        {
            string stav = "";
            WorkflowMaster ds = new WorkflowMaster(id_poz, typ);
            // The states of the request's current phase are searched.
            workfl_stavy wfs = ds.StavyAkt;

            for (int a = 0; a < wfs.Stavy.Count; a++)
            {
                // The first state in list order with sys_stav2 set is chosen. If no state has the
                // flag, nothing happens.
                if (wfs.Stavy[a].sys_stav2)
                {
                    stav = wfs.Stavy[a].stav;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(stav))
            {
                // The step is taken in its own transaction, with a fixed reason text and addressee
                // 0.
                WorkflowProces.KrokProcesuTrans(id_poz, stav, "Automaticky provedeno", 0);
            }
        }

        /// <summary>
        /// Pokud je true, pak pozadavek je ve stavu ukončen, a zároveň OK
        /// Kontrola, zda pozadavek je ve stavu sys_stav "o"
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
        public virtual bool IsFinischedOK(int id_poz, ref Str_workfl_proc proc)
        {
            // proc is reset to a new structure first, so callers get an empty one whenever false
            // is returned.
            proc = new Str_workfl_proc();
            if (id_poz == 0) //pro nově zakládaný pozadavek
                return false;

            Str_workfl_proc ado_wf = WorkflowProces.NaplnStrukturuPodleIdPoz(id_poz);

            // Only sys_stav "o" counts as finished OK. In that case the loaded process row is
            // handed back through proc.
            if (ado_wf.sys_stav == "o")
            {
                proc = ado_wf;
                return true;
            }
            else
                return false;
        }

        public virtual string ZmenaStavuDuvod(int id)
        {
            ParametryPrikazu prms = new ParametryPrikazu() 
            { 
                new VelmeZo("id", DbType.Int32, id) 
            };
            // The default empty string is used when the query returns nothing, and the result is
            // trimmed.
            string duvod = SqlPrikaz.ExecuteScalar<string>("select duvod from workfl_proc where id=@id", string.Empty, ref prms).Trim();
            if (String.IsNullOrEmpty(duvod)) duvod = "";
            return duvod;
        }

        public virtual DataTable PropertiesUNGetAll()
        {
            DataTable table = this.PropertiesUNCreateTable();

            // The base rows are added to a fresh table. Subclasses can override
            // PropertiesUNFillImplicit to add or change rows.
            this.PropertiesUNFillImplicit(table);

            return table;
        }

        protected virtual DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // Each row names a page element, one property of it, and the values that property
            // accepts. PropertiesUN later matches these rows against the phase's UI settings.
            DataRow rowDiskuse = table.Rows.Add();
            rowDiskuse["polozka"] = "Diskuse";
            rowDiskuse["vlastnost"] = "Visible";
            rowDiskuse["hodnoty"] = "true/false";

            DataRow rowForm = table.Rows.Add();
            rowForm["polozka"] = "Form1";
            rowForm["vlastnost"] = "Mode";
            rowForm["hodnoty"] = "ReadOnly/Insert/Edit";

            DataRow rowPZS = table.Rows.Add();
            rowPZS["polozka"] = "PanelZmenaStavu";
            rowPZS["vlastnost"] = "Visible";
            rowPZS["hodnoty"] = "true/false";

            // The test is an exact type comparison. Pozadavekdochazka itself gets no PanelAdresat
            // row, but any class derived from it still does.
            if (this.GetType() != typeof(Pozadavekdochazka))
            {
                DataRow rowPA = table.Rows.Add();
                rowPA["polozka"] = "PanelAdresat";
                rowPA["vlastnost"] = "Mode";
                rowPA["hodnoty"] = "ReadOnly/Edit";
            }

            DataRow rowVis = table.Rows.Add();
            rowVis["polozka"] = "Přílohy";
            rowVis["vlastnost"] = "Visible";
            rowVis["hodnoty"] = "true/false";

            DataRow rowModAl = table.Rows.Add();
            rowModAl["polozka"] = "Přílohy";
            rowModAl["vlastnost"] = "Mode";
            rowModAl["hodnoty"] = "ReadOnly/Insert/Edit";

            DataRow rowPrnAl = table.Rows.Add();
            rowPrnAl["polozka"] = "Přílohy";
            rowPrnAl["vlastnost"] = "Print";
            rowPrnAl["hodnoty"] = "true/false";

            DataRow rowPrn = table.Rows.Add();
            rowPrn["polozka"] = "Proces";
            rowPrn["vlastnost"] = "Print";
            rowPrn["hodnoty"] = "true/false";

            DataRow rowPok = table.Rows.Add();
            rowPok["polozka"] = "Pokyny";
            rowPok["vlastnost"] = "Html";
            rowPok["hodnoty"] = "32768";

            DataRow rowPokEN = table.Rows.Add();
            rowPokEN["polozka"] = "Pokyny_EN";
            rowPokEN["vlastnost"] = "Html";
            rowPokEN["hodnoty"] = "32768";

            DataRow rowPokSK = table.Rows.Add();
            rowPokSK["polozka"] = "Pokyny_SK";
            rowPokSK["vlastnost"] = "Html";
            rowPokSK["hodnoty"] = "32768";

            return table;
        }
        
        public virtual DataTable PropertiesUN(string typ, int faze, SpecPristupu spec_adresata)
        {
            // The type name is turned into its id, which is then used to load the phase's UI
            // settings.
            int idtyp = WorkflowMaster.GetIdProTyp(typ);

            DataTable table = PropertiesUNGetAll();

            // A faze of -1 or less returns the rows with hodnota left unset. Only a real phase
            // fills values.
            if (faze > -1)
            {
                workfl_faze ADO = new workfl_faze(idtyp, faze);
                List<Str_workfl_UI> lst = null;

                // The settings list is chosen by access kind: addressee, others, administrator or
                // issuer.
                if (spec_adresata == SpecPristupu.adresat) lst = ADO.UN_Adresat;
                else if (spec_adresata == SpecPristupu.ostatni) lst = ADO.UN_Ostatni;
                else if (spec_adresata == SpecPristupu.spravce) lst = ADO.UN_Spravce;
                else if (spec_adresata == SpecPristupu.vydavatel) lst = ADO.UN_Vydavat;

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    bool found = false;
                    for (int a = 0; a < lst.Count; a++)
                    {
                        // A row matches either by the bare ControlName or by
                        // "PageName.ControlName". The polozka value is trimmed before comparison,
                        // while vlastnost is compared as stored.
                        if (lst[a].ControlName == table.Rows[i]["polozka"].ToString().Trim() ||
                            (lst[a].PageName + "." + lst[a].ControlName) == (table.Rows[i]["polozka"].ToString().Trim()))
                        {
                            if (lst[a].PropertyName == table.Rows[i]["vlastnost"].ToString())
                            {
                                table.Rows[i]["hodnota"] = lst[a].Value;
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        // A row with no matching setting gets an empty string, which differs from
                        // the unset value left when faze is -1.
                        table.Rows[i]["hodnota"] = "";
                    }
                }
            }
            return table;
        }

        public virtual DataTable PropertiesUN(string typ, int faze, string spec_adresata)
        {
            // The name is parsed ignoring case. For example "Adresat" maps to
            // SpecPristupu.adresat, and an unknown name makes Enum.Parse throw ArgumentException.
            SpecPristupu spec = (SpecPristupu)Enum.Parse(typeof(SpecPristupu), spec_adresata, true);
            return PropertiesUN(typ, faze, spec);
        }

        public virtual List<Str_workfl_akce> PropertiesAkce
        {
            // The default returns a new empty list on each read.
            get { return new List<Str_workfl_akce>(); }
        }

        public virtual int Create(int id_nadriz, PozadavekTyp nadriz_typ, string ids, string poznamka)
        {
            // Delegates with no preset state and no addressee.
            return this.Create(String.Empty, String.Empty, id_nadriz, nadriz_typ, ids, poznamka);
        }
        
        /// <summary>
        /// Je vše připraveno k tomu, aby bylo možné vykonat metodu Start
        /// </summary>
        public virtual int Create(string stav, string adresat, int id_nadriz, PozadavekTyp nadriz_typ, string ids, string poznamka)
        {
            // The parent data is gathered before the transaction opens. It also reads the parent's
            // body for vyridit_do, so a missing parent fails before anything is written.
            _parametryZNadrizeneho(stav, adresat, id_nadriz, nadriz_typ, ids, poznamka);

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Order matters here. CreateHlavicku sets IdPoz, Stav and Faze, and CreateBody
                    // then writes rows keyed by that IdPoz.
                    CreateHlavicku();
                    CreateBody();
                    string stav1 = this.Stav;       //Stav je naplněn v metodě CreateHlavicku
                    if (!string.IsNullOrEmpty(stav))    //Pokud je naplněn parametr stav, pak se vezme přednostně (u přednastaveného stavu)
                        stav1 = stav;
                    // The actions for body creation run inside the same transaction. A failure
                    // there also undoes the header and body.
                    WorkflowProces.ProvedAkce(ZdrojVolaniAkce.VytvoreniTela, 0, IdPoz, stav1, this.Faze);

                    SqlPrikaz.Commit();
                }
                catch (Exception e)
                {
                    SqlPrikaz.Rollback();
                    throw e;
                }
            }
            // Returns the new id. Start is not called here; the caller must call it to take the
            // first step.
            return this.IdPoz;
        }

        private void _parametryZNadrizeneho(string stav, string adresat, int id_nadriz, PozadavekTyp nadriz_typ, string ids, string poznamka)
        {
            IdNadriz = id_nadriz;
            NadrizenyPar = new NadrizenyObecnePar();
            NadrizenyPar.Typ = nadriz_typ;
            NadrizenyPar.Stav = stav;
            NadrizenyPar.Adresat = adresat;
            NadrizenyPar.Poznamka = poznamka;

            workfl_body ado = new workfl_body();
            // The child takes the parent's vyridit_do as its own due date, which CreateBodyCommon
            // uses later.
            NadrizenyPar.VyriditDo = ado.NaplnStrukturu(IdNadriz.Value).vyridit_do;
            Ids = ids;

            // A type whose enum name starts with "dokument" gets DokumentPar, which covers
            // dokument and dokument1 to dokument5. typ_dokumentu is copied only when Params
            // carries it.
            if (this.Typ.ToString().StartsWith("dokument"))
            {
                DokumentPar = new DokumentPar();
                if (Params.ContainsKey("typ_dokumentu"))
                    DokumentPar.TypDokumentu = Params.GetValue("typ_dokumentu");
            }
            else if (Typ == PozadavekTyp.dlouzapvoz)
            {
                DlouhodobeZapujceniVozidlaPar = new DlouhodobeZapujceniVozidla();
                // dlouzapvoz requires an onboard or offboard parent, which selects issue or
                // return. Any other parent type throws.
                if (this.NadrizenyPar.Typ == PozadavekTyp.onboard)
                    DlouhodobeZapujceniVozidlaPar.TypOperace = DlouhodobeZapujceniVozidlaTypOperaceEnum.Vydej;
                else if (this.NadrizenyPar.Typ == PozadavekTyp.offboard)
                    DlouhodobeZapujceniVozidlaPar.TypOperace = DlouhodobeZapujceniVozidlaTypOperaceEnum.Vraceni;
                else
                    throw new Exception("Neznámý typ nadřízeného požadavku pro požadavek typu 'dlouzapvoz'. Předpokládaný typ je onboard nebo offboard");
            }
        }

        public virtual decimal? KohoOscDbHodnota(int id_poz)
        {
            // Reads the koho_osc value that CreateBodyCommon stores in workfl_hodnoty.
            return workfl_hodnoty.GetDecimal(id_poz, "koho_osc");
        }

        public virtual short? KohoCisloPomDbHodnota(int id_poz)
        {
            // Reads the koho_cislo_pom value stored beside koho_osc.
            return workfl_hodnoty.GetInt16(id_poz, "koho_cislo_pom");
        }

        public virtual void CreateHlavicku(decimal os_cislo, short? cislo_pom)
        {
            // The protected Stav and Faze fields are passed by ref, so after this call they hold
            // the first usable state and phase of the new request.
            this.IdPoz = Workfl_hl_insert(this.Typ.ToString(), os_cislo, cislo_pom, "workfl_body", ref this.Stav, ref this.Faze, this.IdNadriz, this.Ids);
        }
        
        public virtual void CreateHlavicku()
        {
            decimal os_cislo = 0;
            short? cislo_pom = null;

            // A child copies the parent's person and relation from the parent's header. A
            // stand-alone request uses the issuer resolved for new requests.
            if (this.IdNadriz.HasValue && this.IdNadriz > 0)
            {
                workfl_hl ado_hl = new workfl_hl();
                Str_workfl_hl str_hl = ado_hl.NaplnStrukturu(IdNadriz.Value);
                os_cislo = str_hl.os_cislo;
                cislo_pom = str_hl.cislo_pom;
            }
            else
            {
                os_cislo = PozadavekZpracovaniAbstract.VydavatelProNovyPoz();
                short cp;
                Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Now.Date, out cp);
                // cp > -1 is taken as the sign that a valid relation was found today. Without one
                // the header's cislo_pom stays null.
                if (cp > -1)
                    cislo_pom = cp;
            }
            CreateHlavicku(os_cislo, cislo_pom);
        }

        public virtual void CreateBody()
        {
            // The default body requires a parent. Stand-alone types override CreateBody.
            CreateBodyCommon();
        }
        
        public virtual int CreateBodyCommon(decimal os_cislo, short cislo_pom, string poznamka, DateTime? vyridit_do)
        {
            // The id column is left as a {0} placeholder, and InsertWithSerial is given the table
            // and key column names. verze is fixed at 1.
            string sql = @"insert into workfl_body (id, id_poz, verze,  popis, vyridit_do, obdobi, datum, zapsal) " +
                 "values({0}, @id_poz, 1,  @popis, @vyridit_do, @obdobi, @datum, @zapsal)";
            #region Params

            // obdobi comes from Globals.AktObdobi, datum is today, and zapsal is the actual
            // logged-in user, even when acting for someone else.
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz", this.IdPoz),
                new VelmeZoString("popis", poznamka),
                new VelmeZoDatum("vyridit_do", vyridit_do),
                new VelmeZoDatum("obdobi", Globals.AktObdobi),
                new VelmeZoDatum("datum", DateTime.Now.Date),
                new VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser)
            };

            #endregion

            int ret = SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref prms, true);
            // The person the request is for is saved in workfl_hodnoty. OSC_POMER reads it back
            // for types where ZamecUvedenJindeNezWorkfl_hl is true.
            workfl_hodnoty.Save(this.IdPoz, "koho_osc", os_cislo, true);
            workfl_hodnoty.Save(this.IdPoz, "koho_cislo_pom", cislo_pom, true);

            return ret;
        }
        
        public virtual void CreateBodyCommon()
        {
            // Only child requests can use this overload. IdNadriz must have been set by Create.
            if (!IdNadriz.HasValue)
                throw new Exception("Nelze vytvořit tělo požadavku, není předáno id nadřízeného požadavku");

            // The parent is instantiated from its stored type so that its own OsCisloPR and
            // CisloPomPR overrides decide the person.
            IPozadavek pozInfo = GenerujInstanciPozadavkuPodleTypu("", IdNadriz.Value);
    
            decimal os_cislo = pozInfo.OsCisloPR().GetValueOrDefault();
            // GetValueOrDefault turns a null person into 0, and this is rejected.
            if (os_cislo == 0)
                throw new Exception("Nelze zjistit osobní číslo předmětného zaměstnance z nadřízeného požadavku.");

            // A missing relation becomes -1 here. The relation valid today is then tried, and if
            // that also fails an exception is thrown.
            short cislo_pom = pozInfo.CisloPomPR().GetValueOrDefault(-1);
            if (cislo_pom == -1)
            {
                // pokud nebylo cislo pomeru zjisteno z nadrizeneho pozadavku, zjisti se platny pomer k dnesnimu dni
                short cp;
                Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Now.Date, out cp);
                if (cp == -1)
                    throw new Exception("Nelze zjistit platný poměr pro osobní číslo z nadřízeného požadavku.");
                cislo_pom = cp;
            }


            // The body takes its note and due date from NadrizenyPar, which Create filled.
            CreateBodyCommon(os_cislo, cislo_pom, NadrizenyPar.Poznamka, NadrizenyPar.VyriditDo);
            
        }

        public virtual void CreateBody(decimal? koho_osc, short? koho_cislo_pom, string poznamka, DateTime? vyridit_do)
        {
            // With no relation given, the one valid today for koho_osc is used, or an exception is
            // thrown. koho_osc itself must be present, because .Value is read.
            if (!koho_cislo_pom.HasValue)
            {
                short cp;
                if (Funkce.Prac_pom.Platny_Pomer_Den(koho_osc.Value, DateTime.Now.Date, out cp))
                    koho_cislo_pom = cp;
                else
                    throw new Exception("Pro os. číslo " + koho_osc + " nelze zjistit platný poměr.");
            }
            
            CreateBodyCommon(koho_osc.Value, koho_cislo_pom.Value, poznamka, vyridit_do);
        }

        /// <summary>
        /// Metoda spoušti workflow procesu (provádí krok do dalsí fáze, nového kroku)
        /// </summary>
        public virtual void Start()
        {
            // Both the id and the state must exist, which means Create or an equivalent set-up
            // must have run first.
            if (this.IdPoz == 0)
                throw new InvalidOperationException("Nelze spustit wf, požadavek nemá naplněno IdPoz");

            if (String.IsNullOrEmpty(this.Stav))
                throw new InvalidOperationException("Nelze spustit wf, požadavek nemá naplněno Stav");

            // The null-conditional handles a request that was never given parent data. A parent's
            // addressee string wins, and otherwise the numeric Adresat field is passed.
            if (!String.IsNullOrEmpty(NadrizenyPar?.Adresat))
                WorkflowProces.KrokProcesu(this.IdPoz, this.Stav, 0, Duvod, NadrizenyPar.Adresat);
            else
                WorkflowProces.KrokProcesu(this.IdPoz, this.Stav, this.Adresat, Duvod, "");
        }

        /// <summary>
        /// Vrací id nadřízeného požadavku; u dosud neuloženého požadavku předané id, jinak id z hlavičky požadavku
        /// </summary>
        /// <returns></returns>
        public int? GetIdNadriz()
        {
            // A request not yet saved has only the value passed in. A saved one reads id_nadriz
            // from its header.
            if (IdPoz == 0)
                return this.IdNadriz;
            else
            {
                workfl_hl hl = new workfl_hl();
                return hl.NaplnStrukturu(IdPoz).id_nadriz;
            }
        }

        /// <summary>
        /// Empty hook for types that pre-fill values.
        /// </summary>
        protected virtual void AplikujPredvyplneni()
        {
        }

        /// <summary>
        /// Osobní číslo zaměstnance, pro kterého je požadavek určen
        /// </summary>
        public virtual decimal? OsCisloPR()
        {
            // For an unsaved request this returns the issuer a new request would get. Types that
            // keep the person elsewhere return null.
            if (!ZamecUvedenJindeNezWorkfl_hl)
            {
                if (IdPoz == 0)
                    return VydavatelProNovyPoz();
                return new workfl_hl().NaplnStrukturu(IdPoz).os_cislo;
            }
            return null;
        }

        public virtual Funkce.OSC_POMER OSC_POMER()
        {
            // Three cases apply. With the header as source, an unsaved request gets the new-issuer
            // person with no relation, and a saved one gets the header's person and relation. With
            // workfl_hodnoty as source and a saved id, koho_osc is required. An unsaved request of
            // that kind gets an empty structure.
            Funkce.OSC_POMER osc = new Funkce.OSC_POMER();
            if (!ZamecUvedenJindeNezWorkfl_hl)
            {
                if (IdPoz == 0)
                {
                    osc.Os_cislo = VydavatelProNovyPoz();
                    osc.Cislo_pom = null;
                }
                else
                {
                    Str_workfl_hl hl = new workfl_hl().NaplnStrukturu(IdPoz);
                    osc.Os_cislo = hl.os_cislo;
                    osc.Cislo_pom = hl.cislo_pom;
                }
            }
            else if (IdPoz > 0)
            {
                decimal? koho_osc = KohoOscDbHodnota(IdPoz);
                if (!koho_osc.HasValue)
                    throw new Exception("Nelze zjistit os. číslo pro koho je požadavek určen, není uloženo ve workfl_hodnoty i když typ požadavku má nastaveno ZamecUvedenJindeNezWorkfl_hl==true");
                osc.Os_cislo = koho_osc.Value;
                osc.Cislo_pom = KohoCisloPomDbHodnota(IdPoz);
            }
            return osc;
        }

        public virtual short? CisloPomPR()
        {
            // Returns null for an unsaved request or for types that keep the person outside
            // workfl_hl.
            if (!ZamecUvedenJindeNezWorkfl_hl && IdPoz > 0)
                return new workfl_hl().NaplnStrukturu(IdPoz).cislo_pom;
            return null;
        }

        public virtual decimal? VydavatelOsCislo()
        {
            // Always reads the header, whatever ZamecUvedenJindeNezWorkfl_hl says.
            return new workfl_hl().NaplnStrukturu(IdPoz).os_cislo;
        }

        public virtual DateTime? DatumPrijetiDokumentuProPodrizenyPozadavek()
        {
            // The default is null. Parent types override these two dates to pass them to their
            // children.
            return null;
        }

        public virtual DateTime? DatumVystaveniDokumentuProPodrizenyPozadavek()
        {
            return null;
        }

        /// <summary>
        /// Vytvoří a spustí podřízený požadavek zadaného typu
        /// </summary>
        /// <param name="podminka">číslo vlastnosti pracovního místa:hodnota, nebo prázdné</param>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void VP(string podminka, string typ, string adresat, string poznamka)
        {
            // The child is created only when the condition holds for this request's person. With
            // an empty condition it always proceeds.
            if (!_povolVytvoreniWF(IdPoz, podminka))
                return;

            TypNew = PozadavkyTypy.SysStringToEnum(typ);
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and mscorlib, so the class for typ must live in this assembly.
            PozadavekZpracovaniAbstract poz = (PozadavekZpracovaniAbstract)Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ));
            // This request becomes the parent, and its own Typ is recorded as the parent type.
            // Start follows right away, so the child enters its first step immediately.
            poz.Create(null, adresat, IdPoz, Typ, null, poznamka);
            poz.Start();
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void VP(string typ, string adresat, string poznamka)
        {
            // The overloads without a condition pass null, which _povolVytvoreniWF treats as "no
            // restriction".
            VP(null, typ, adresat, poznamka);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void VP(string typ)
        {
            VP(null, typ, null, null);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument(string adresat, string poznamka, string typ_dokumentu)
        {
            // Dokument creates type "dokument", and DokumentN creates "dokument" followed by N for
            // N from 1 to 5. Each comes with and without a condition.
            _vytvorDokument(null, null, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument(string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(null, podminka, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument1(string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(1, null, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument1(string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(1, podminka, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument2(string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(2, null, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument2(string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(2, podminka, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument3(string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(3, null, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument3(string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(3, podminka, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument4(string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(4, null, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument4(string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(4, podminka, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument5(string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(5, null, adresat, poznamka, typ_dokumentu);
        }

        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual void Dokument5(string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            _vytvorDokument(5, podminka, adresat, poznamka, typ_dokumentu);
        }

        private void _vytvorDokument(int? index, string podminka, string adresat, string poznamka, string typ_dokumentu)
        {
            if (!_povolVytvoreniWF(IdPoz, podminka))
                return;

            // For example index 3 gives "dokument3", and a null index keeps "dokument".
            string typ = "dokument";
            if (index.HasValue)
                typ += index.Value.ToString();

            TypNew = PozadavkyTypy.SysStringToEnum(typ);
            Type typPozadavku = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
            PozadavekZpracovaniAbstract poz = (PozadavekZpracovaniAbstract)Activator.CreateInstance(typPozadavku);
            // This pair is read by _parametryZNadrizeneho during Create and copied into
            // DokumentPar.TypDokumentu.
            poz.Params.Add(new KeyValuePair<string, string>("typ_dokumentu", typ_dokumentu));

            // The addressee is wrapped in square brackets when it is not already. For example
            // "abc" becomes "[abc]", and "[abc]" is kept as it is.
            if (!adresat.StartsWith("["))
                adresat = "[" + adresat + "]";

            poz.Create(null, adresat, IdPoz, Typ, null, poznamka);
            poz.Start();
        }

        /// <summary>
        /// Podmínka ve tvaru 'číslo vlastnosti:hodnota' se vyhodnotí proti pracovnímu místu zaměstnance nadřízeného požadavku
        /// </summary>
        protected virtual bool _povolVytvoreniWF(int id_nadriz, string podminka)
        {
            // An empty condition allows creation. Otherwise it must be "number:value", for example
            // "5:x", checked against the position of the person on the request given by id.
            if (!string.IsNullOrEmpty(podminka))
            {
                List<string> casti = podminka.Split(new char[] { ':' }).ToList();
                // Exactly one colon is allowed. "5" or "5:x:y" throws.
                if (casti.Count != 2)
                    throw new Exception("Podmínka pro vytvoření wf, musí obsahovat číslo vlastnosti dvojtečka a hodnotu");

                PozadavekZpracovaniAbstract nadriz_poz = (PozadavekZpracovaniAbstract)GenerujInstanciPozadavkuPodleTypu(id_nadriz);
                decimal? os_cislo = nadriz_poz.OsCisloPR();
                short? cislo_pom = nadriz_poz.CisloPomPR();
                // If the person or relation cannot be found, the check is skipped and creation is
                // allowed.
                if (os_cislo.HasValue && cislo_pom.HasValue)
                {
                    int? id_mista = Funkce.Prac_pom.Get_id_mista_den(os_cislo.Value, cislo_pom.Value, DateTime.Now.Date);
                    short cislo_vl;
                    if (id_mista.HasValue && short.TryParse(casti[0], out cislo_vl))
                    {
                        // The single attribute is loaded for the position as of today.
                        PracMistAtrib atributy = new PracMistAtrib(new List<int>() { id_mista.Value }, new List<short>() { cislo_vl }, null, DateTime.Now.Date, null, false);
                        // The value must equal the text after the colon exactly, including case.
                        return atributy.AtributyList.Any(aa => aa.Hodnota == casti[1]);
                    }
                    throw new Exception("Podmínka pro vytvoření wf, musí obsahovat číslo vlastnosti dvojtečka a hodnotu");
                }
            }
            return true;
        }

        [WFProperty]
        [WFPropertyAttributeParalelPodriz]
        public virtual void ZmenStavNadrizenemu(string stav)
        {
            // Does nothing when this request has no parent.
            int? id_nadriz = GetIdNadriz();
            if (id_nadriz.HasValue)
                NotifyNadrizeneho(id_nadriz.Value, stav);
        }

        /// <summary>
        /// Všechny podřízené požadavky jsou v zadaném stavu
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual bool PPStavy(string stav)
        {
            // GetPodrizenePozadavkyAktualniStavy already throws when there are no children. True
            // means every non-cancelled child's current state equals stav.
            List<Tuple<int, string, string>> podrizene = GetPodrizenePozadavkyAktualniStavy(IdPoz);
            if (podrizene.Count == 0)
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            return podrizene.Count(aa => aa.Item2 != stav) == 0;
        }

        /// <summary>
        /// Všechny podřízené požadavky prošly zadaným stavem
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual bool PPProsliStavem(string stav)
        {
            // True only when every non-cancelled child has at some time had a process row in state
            // stav.
            List<Tuple<int, bool>> podrizene = PPProsliStavem(IdPoz, stav);
            if (podrizene.Count == 0)
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            if (podrizene.Count(aa => !aa.Item2) > 0)
                return false;
            return true;
        }

        public static List<Tuple<int, bool>> PPProsliStavem(int id_nadriz, string stav)
        {
            List<Tuple<int, bool>> vysledek = new List<Tuple<int, bool>>();
            // Children that are cancelled (storno set and not 0) are ignored.
            string sql = "select H.id_poz from workfl_hl H " +
                " where " +
                " H.id_nadriz=@id_nadriz " +
                " and (H.storno is null or H.storno=0)";
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_nadriz", id_nadriz)
            };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, ref prms))
            {
                while (rdr.Read())
                {
                    int id_poz = GetNullOrData.GetInt32(rdr, 0, 0);
                    // The count has no archive filter, so archived process rows count as passing
                    // through a state. One extra query runs per child.
                    string sqlPocet = "select count(*) from workfl_proc where id_poz=@id_poz and stav=@stav";
                    ParametryPrikazu prmsPocet = new ParametryPrikazu()
                    {
                        new VelmeZoInt32("id_poz", id_poz),
                        new VelmeZoString("stav", stav)
                    };
                    int pocet = SqlPrikaz.ExecuteScalar<int>(sqlPocet, 0, ref prmsPocet);
                    vysledek.Add(Tuple.Create(id_poz, pocet > 0));
                }
            }
            // Having no children is treated as misuse and raises InvalidOperationException.
            if (vysledek.Count == 0)
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            return vysledek;
        }

        /// <summary>
        /// Všechny podřízené požadavky jsou uzavřeny se sys_stav 'o'
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelNadriz]
        public virtual bool PPUzavrenyOK()
        {
            List<Tuple<int, string, string>> podrizene = GetPodrizenePozadavkyAktualniStavy(IdPoz);
            // Counts children with sys_stav "o" and compares with the total. This relies on the
            // called method throwing when there are no children.
            return podrizene.Count == podrizene.Count(aa => aa.Item3 == "o");
        }

        public virtual bool IsPodrizenyPozadavek
        {
            get
            {
                // A saved request reads id_nadriz from its header. An unsaved one uses the
                // IdNadriz passed to Create. A value of 0 or less counts as no parent.
                if (IdPoz > 0)
                {
                    Str_workfl_hl hl = new workfl_hl().NaplnStrukturu(IdPoz);
                    return hl.id_nadriz.GetValueOrDefault() > 0;
                }
                return IdNadriz.HasValue && IdNadriz.Value > 0;
            }
        }

        public static List<Tuple<int, string, string>> GetPodrizenePozadavkyAktualniStavy(int id_nadriz)
        {
            List<Tuple<int, string, string>> vysledek = new List<Tuple<int, string, string>>();
            // Each non-cancelled child is joined to its process rows that are not archived. Those
            // rows give its current stav and sys_stav.
            string sql = "select H.id_poz, P.stav, P.sys_stav from workfl_hl H, workfl_proc P " +
                " where H.id_poz=P.id_poz " +
                " and (P.archiv is null or P.archiv<>'a') " +
                " and H.id_nadriz=@id_nadriz " +
                " and (H.storno is null or H.storno=0)";
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_nadriz", id_nadriz)
            };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, ref prms))
            {
                while (rdr.Read())
                {
                    // State texts are trimmed, so comparisons with stav in PPStavy and
                    // PPUzavrenyOK ignore padding.
                    vysledek.Add(Tuple.Create(GetNullOrData.GetInt32(rdr, 0, 0), GetNullOrData.GetString(rdr, 1, "").Trim(), GetNullOrData.GetString(rdr, 2, "").Trim()));
                }
            }
            if (vysledek.Count == 0)
                throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
            return vysledek;
        }

        /// <summary>
        /// Nadřízený požadavek je v zadaném stavu
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelPodriz]
        public virtual bool NPStav(string stav)
        {
            if (IsPodrizenyPozadavek)
            {
                // Compares the parent's current state text with stav, using the IdNadriz held by
                // this instance.
                if (GetAktualniStavNadrizeneho(IdNadriz.Value).Item2 != stav)
                    return false;
                return true;
            }
            throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
        }

        /// <summary>
        /// Nadřízený požadavek prošel zadaným stavem
        /// </summary>
        [WFProperty]
        [WFPropertyAttributeParalelPodriz]
        public virtual bool NPProselStavem(string stav)
        {
            // True when any process row of the parent, archived or not, has state stav.
            if (IsPodrizenyPozadavek)
                return NadrizenyPozadavekProselStavem(IdNadriz.Value, stav).Item2;
            throw new InvalidOperationException("Nejedná se o nadřízený požadavek, nelze testovat podřízené požadavky");
        }

        public static Tuple<int, string> GetAktualniStavNadrizeneho(int id_nadriz)
        {
            // The state is read from the parent's process row that is not archived. The default is
            // an empty string when none exists.
            string sql = "select stav from workfl_proc P where P.id_poz=@id_poz and (P.archiv is null OR P.archiv<>'a')";
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz", id_nadriz)
            };
            string stav = SqlPrikaz.ExecuteScalar<string>(sql, "", ref prms);
            return Tuple.Create(id_nadriz, stav);
        }

        public static Tuple<int, bool> NadrizenyPozadavekProselStavem(int id_nadriz, string stav)
        {
            // Like PPProsliStavem for children, this count ignores the archive flag.
            string sql = "select count(*) from workfl_proc P where P.id_poz=@id_poz and P.stav=@stav";
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz", id_nadriz),
                new VelmeZoString("stav", stav)
            };
            int pocet = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref prms);
            return Tuple.Create(id_nadriz, pocet > 0);
        }

        [WFPropertyStavu]
        public DateTime? LimitCas
        {
            get
            {
                // Stored as text among the current state's properties in workfl_proc, then
                // converted with String17ToDateTime. A missing value gives null.
                string value = workfl_proc.VlastnostStavuFromDb(IdPoz, "LimitCas");
                if (value != null)
                    return Convert.ToDateTime(Funkce.F_DateTime.String17ToDateTime(value));
                return null;
            }
            // Writing stores the value against the current state, so it applies only while the
            // request stays in that state.
            set { workfl_proc.VlastnostStavuToDb(IdPoz, "LimitCas", value); }
        }

        [WFPropertyStavu]
        public string LimitCasExpression
        {
            // The expression text is stored under the key "LimitVyraz" and evaluated by
            // VyhodnoceniLimitCasVyrazu.
            get { return workfl_proc.VlastnostStavuFromDb(IdPoz, "LimitVyraz"); }
            set { workfl_proc.VlastnostStavuToDb(IdPoz, "LimitVyraz", value); }
        }

        [WFPropertyStavu]
        public DateTime? NotifPrah
        {
            get
            {
                // Parsed the same way as LimitCas. A missing value gives null.
                string value = workfl_proc.VlastnostStavuFromDb(IdPoz, "NotifPrah");
                if (value != null)
                    return Convert.ToDateTime(Funkce.F_DateTime.String17ToDateTime(value));
                return null;
            }
            set { workfl_proc.VlastnostStavuToDb(IdPoz, "NotifPrah", value); }
        }

        [WFPropertyStavu]
        public int? NotifInterval
        {
            get
            {
                int value;
                // Null or non-numeric text gives null. For example "24" gives 24.
                if (int.TryParse(workfl_proc.VlastnostStavuFromDb(IdPoz, "NotifInterval"), out value))
                    return value;
                return null;
            }
            set { workfl_proc.VlastnostStavuToDb(IdPoz, "NotifInterval", value); }
        }

        [WFPropertyStavu]
        public string NotifExpression
        {
            // Stored under "NotifVyraz" and evaluated by VyhodnoceniNotifVyrazu.
            get { return workfl_proc.VlastnostStavuFromDb(IdPoz, "NotifVyraz"); }
            set { workfl_proc.VlastnostStavuToDb(IdPoz, "NotifVyraz", value); }
        }

        public virtual Dictionary<string, Type> PropertiesStavuAvailable
        {
            get
            {
                Dictionary<string, Type> properties = new Dictionary<string, Type>();
                // Lists every public property marked WFPropertyStavu by name and type, including
                // those added by subclasses.
                foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties().Where(p => p.IsDefined(typeof(WFPropertyStavuAttribute), false)))
                    properties.Add(prop.Name, prop.PropertyType);
                return properties;
            }
        }

        [WFProperty]
        public void CasReseniPlusHodiny(int hodiny)
        {
            // Counts from the date and time of the current process step. For example a step at
            // 10:00 with hodiny 5 gives a limit of 15:00 the same day.
            LimitCas = DatumCasReseni.AddHours(hodiny);
        }

        [WFProperty]
        public void CasReseniPlusDny(int dny)
        {
            // AddDays keeps the time of day. For example a step at 10:00 with dny 2 gives 10:00
            // two days later.
            LimitCas = DatumCasReseni.AddDays(dny);
        }

        /// <summary>
        /// Datum a čas aktuálního kroku procesu požadavku
        /// </summary>
        [WFProperty]
        public DateTime DatumCasReseni
        {
            get
            {
                // The time part is parsed from the step's cas text and added as seconds. An empty
                // cas leaves the bare date at midnight.
                Str_workfl_proc proc = workfl_proc.NaplnStrukturuPodleIdPoz(IdPoz, false);
                DateTime datum = proc.datum;
                if (!string.IsNullOrEmpty(proc.cas))
                    datum = datum.AddSeconds(Funkce.Cas_na_min.String6ToDateTime(proc.cas).TotalSeconds);
                return datum;
            }
        }

        [WFProperty]
        public void LimitCas_CasReseniPlusHodiny(int hodiny)
        {
            // Same effect as CasReseniPlusHodiny, under a name that states the target property.
            LimitCas = DatumCasReseni.AddHours(hodiny);
        }

        [WFProperty]
        public void LimitCas_CasReseniPlusDny(int dny)
        {
            LimitCas = DatumCasReseni.AddDays(dny);
        }

        [WFProperty]
        public void LimitCasVyraz(string vyraz)
        {
            // Only the expression text is stored here. It is evaluated later by
            // VyhodnoceniLimitCasVyrazu.
            LimitCasExpression = vyraz;
        }

        [WFProperty]
        public void NotifPrah_CasReseniPlusDny(int dny)
        {
            // Sets the notification threshold from the step time. For example dny 1 gives the same
            // time of day one day later.
            NotifPrah = DatumCasReseni.AddDays(dny);
        }

        [WFProperty]
        public void NotifPrah_CasReseniPlusHodiny(int hodiny)
        {
            NotifPrah = DatumCasReseni.AddHours(hodiny);
        }

        [WFProperty]
        public void NotifInterval_Hodiny(int hodiny)
        {
            // Stores the interval as a whole number of hours.
            NotifInterval = hodiny;
        }

        [WFProperty]
        public void NotifVyraz(string vyraz)
        {
            NotifExpression = vyraz;
        }

        public bool? VyhodnoceniNotifVyrazu()
        {
            // Returns null when no notification expression is stored.
            return _vyhodnoceniVyrazu(NotifExpression, "NotifVyraz");
        }

        public bool? VyhodnoceniLimitCasVyrazu()
        {
            return _vyhodnoceniVyrazu(LimitCasExpression, "LimitCasVyraz");
        }

        private bool? _vyhodnoceniVyrazu(string vyraz, string nazev_vyrazu)
        {
            // Null means no expression is set, which callers can tell apart from false.
            if (string.IsNullOrEmpty(vyraz))
                return null;

            CompiledExpression expression = new CompiledExpression();
            expression.StringToParse = vyraz;
            // A fresh instance of the concrete type is built by id from the cached header's typ,
            // so the expression sees current data. _str_hl must therefore be loaded.
            object pozadavek = Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + _str_hl.typ), new object[] { IdPoz });
            // The instance is registered under the name the text uses. "pozadavek." is checked
            // first. Text that contains neither prefix registers no request object.
            if (expression.StringToParse.Contains("pozadavek."))
                expression.RegisterType("pozadavek", pozadavek);
            else if (expression.StringToParse.Contains("poz."))
                expression.RegisterType("poz", pozadavek);
            expression.RegisterDefaultTypes();

            try
            {
                // The result is converted to bool, so a numeric 0 becomes false. Any error, in
                // parsing or conversion, is wrapped with the expression name and text.
                return Convert.ToBoolean(expression.Eval());
            }
            catch (Exception e)
            {
                throw new Exception("Neplatný výraz v " + nazev_vyrazu + ": " + vyraz, e);
            }
        }

        public DateTime? GetLastNotifCas()
        {
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, this.IdPoz)
            };
            // last_notif is stored as text. Empty or missing gives null, and other values are
            // parsed with String17ToDateTime.
            string last_notif = SqlPrikaz.ExecuteScalar<string>("select last_notif from workfl_hl where id_poz=@id_poz", ref prms);
            if (string.IsNullOrEmpty(last_notif))
                return null;
            return Funkce.F_DateTime.String17ToDateTime(last_notif);
        }

        public virtual int? IdPravaProhlizeni
        {
            // The default is null. GetPopisekPrava reads these two through reflection, and only
            // when they are of type int?.
            get { return null; }
        }

        public virtual int? IdPravaEditace
        {
            get { return null; }
        }

        /// <summary>
        /// Metoda vrací určenou instanci požadavku podle parametru id_poz nebo typ
        /// </summary>
        public static PozadavekZpracovaniAbstract GenerujInstanciPozadavkuPodleTypu(int id_poz)
        {
            // Forwards with an empty type, so the type is read from the header.
            return PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(String.Empty, id_poz);
        }

        /// <summary>
        /// Metoda vrací určenou instanci požadavku podle parametru id_poz nebo typ
        /// Použit je reflection dynamicky
        /// </summary>
        /// <param name="id_poz">Primarni klíč hlavičky požadavku (workfl_hl->'id_poz')</param>
        /// <param name="typ">Požadavek lze vytvořit i podle typu</param>
        /// <returns></returns>
        public static PozadavekZpracovaniAbstract GenerujInstanciPozadavkuPodleTypu(string typ, int id_poz)
        {
            // At least a type or a positive id is needed. With both empty an ArgumentException
            // naming id_poz is thrown.
            if (String.IsNullOrEmpty(typ) && id_poz == 0)
            {
                throw new ArgumentException("id_poz");
            }

            if (id_poz > 0 && String.IsNullOrEmpty(typ))
            {
                workfl_hl ado = new workfl_hl();
                // The type is read from the header only when none was given. A given type wins
                // even if it differs from the stored one.
                typ = ado.NaplnStrukturu(id_poz).typ;
            }
            // The class is looked up in the assembly loaded by the name "Zdroje". If it is missing
            // there, GetType returns null and CreateInstance throws.
            System.Reflection.Assembly a = System.Reflection.Assembly.Load("Zdroje");
            string url2 = "AlriDor.Pozadavky.Pozadavek" + typ;
            // The id constructor is used, so the instance loads its header immediately.
            return (PozadavekZpracovaniAbstract)Activator.CreateInstance(a.GetType(url2), new object[] { id_poz });
        }

        public string GetSysStav()
        {
            return GetSystav(this.IdPoz);
        }

        public static string GetSystav(int id_pozadavku)
        {
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZo("id_pozadavku", DbType.Int32, id_pozadavku)
            };
            // Unlike most queries here, "not archived" means archiv null or empty. Null is
            // returned when no such row exists.
            return SqlPrikaz.ExecuteScalar<string>("select sys_stav from workfl_proc where id_poz=@id_pozadavku and (archiv is null or archiv='')", ref prms);
        }

        internal ExpiraceSettings GetExpiraceSettingsKAktualnimuDatu()
        {
            // A second instance is built by type and id only to read DatumOd, and that date is
            // compared with today.
            return new ExpiraceSettings() { PlatnostDo = ((PozadavekZpracovaniAbstract)GenerujInstanciPozadavkuPodleTypu(this.Typ.ToString(), this.IdPoz)).DatumOd, ReferencniDatum = DateTime.Now.Date, PlatnostDoSpec = ExpiraceDatumSpec.Datum };
        }

        internal ExpiraceSettings GetExpiraceSettings2()
        {
            ExpiraceSettings expVysl = new ExpiraceSettings();

            decimal? os_cislo = null;
            DateTime? obdobi = null;
            string status = null;
            DateTime? datum_od = null, datum_do = null;
            // One joined row is read with the owner, period, process status and the body's from
            // and to dates, using the rows that are not archived.
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("select H.os_cislo, B.obdobi, P.sys_stav, B.datum_od, B.datum_do " +
                string.Format(" from workfl_hl H, workfl_body B, workfl_proc P ") +
                string.Format(" where H.id_poz={0}", IdPoz) +
                " and H.id_poz=B.id_poz " +
                " and H.id_poz=P.id_poz " +
                " and P.stav<>'diskute' " +
                " and (P.archiv is null or P.archiv<>'a') and (B.archiv is null or B.archiv <> 'a')"))
            {
                if (rdr.Read())
                {
                    os_cislo = GetNullOrData.GetDecimal(rdr, 0);
                    obdobi = GetNullOrData.GetDateTime(rdr, 1);
                    status = GetNullOrData.GetString(rdr, 2);
                    datum_od = GetNullOrData.GetDateTime(rdr, 3);
                    datum_do = GetNullOrData.GetDateTime(rdr, 4);
                    // A missing datum_do takes datum_od. For example a single-day request with
                    // only datum_od set gets the same date as both limits.
                    if (datum_do == null && datum_od != null)
                        datum_do = datum_od;
                }
            }
            // With no row, or no owner or period, empty settings are returned.
            // _expiraceVyhodnoceni then reports no expiry.
            if (os_cislo == null || obdobi == null)
                return expVysl;

            // Priority order: first datum_do against today, then datum_od against today, and
            // otherwise the request's period against the company's current period for that
            // employee.
            if (ExpiraceKAktualnimuDatuProtiDatumDo == true && datum_do != null)
            {
                expVysl.PlatnostDo = datum_do;
                expVysl.ReferencniDatum = DateTime.Now.Date;
                expVysl.PlatnostDoSpec = ExpiraceDatumSpec.Datum;
            }
            else if (ExpiraceKAktualnimuDatu == true)
            {
                expVysl.PlatnostDo = datum_od;
                //aktuální den
                expVysl.ReferencniDatum = DateTime.Now.Date;
                expVysl.PlatnostDoSpec = ExpiraceDatumSpec.Datum;
            }
            else
            {
                expVysl.PlatnostDo = obdobi;
                //aktuální období
                expVysl.ReferencniDatum = ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo.Value, 1);
                expVysl.PlatnostDoSpec = ExpiraceDatumSpec.ObdobiKalendarni;
            }

            // The process status is carried along so the evaluation can exempt finished requests.
            expVysl.SysStav = status;

            return expVysl;
        }

        protected virtual ExpiraceInfo _expiraceVyhodnoceni()
        {
            ExpiraceInfo vysl = new ExpiraceInfo() { Expiroval = false };

            ExpiraceSettings set = GetExpiraceSettings();

            vysl.PlatnostDo = set.PlatnostDo;
            vysl.PlatnostDoSpec = set.PlatnostDoSpec;
            vysl.ReferencniDatum = set.ReferencniDatum;
            vysl.PlatnostDoSpec = set.PlatnostDoSpec;

            // Requests with sys_stav "o" or "s" never expire.
            if(set.SysStav == "o" || set.SysStav == "s")
            {
                vysl.Expiroval = false;
            }
            else
            {
                // Any missing date or spec, or an unsaved request, returns "not expired" with no
                // message.
                if(!vysl.PlatnostDo.HasValue || !vysl.ReferencniDatum.HasValue || !vysl.PlatnostDoSpec.HasValue || this.IdPoz==0)
                    return vysl;
                // Expiry starts only after the limit. For example a limit on the 10th with today
                // the 10th is still valid, while today the 11th expires.
                if(vysl.ReferencniDatum <= vysl.PlatnostDo)
                    return vysl;
                vysl.Expiroval = true;
                _expiraceMessageCreate(ref vysl);
            }
            return vysl;
        }

        protected virtual ExpiraceSettings GetExpiraceSettings()
        {
            // The default settings come from GetExpiraceSettings2. Subclasses can supply their
            // own.
            return GetExpiraceSettings2();
        }

        protected virtual void _expiraceMessageCreate(ref ExpiraceInfo expInfo)
        {
            expInfo.Message = string.Empty;
            // The message is cleared first and stays empty unless the request expired.
            if(!expInfo.Expiroval)
                return;
            // The wording says "datum" for a date limit and "obdobi" for a calendar period. Both
            // dates are shown in the current culture's short date format.
            string sp = expInfo.PlatnostDoSpec == ExpiraceDatumSpec.Datum ? "datum" : "obdobi";
            expInfo.Message = Funkce.WebControlHelperProxy.ZmenaTextu("[%Požadavek expiroval, nelze s ním dále pracovat, poslední " + sp + " platnosti je {0}%].", expInfo.PlatnostDo.Value.ToString("d"));
            expInfo.Message += Funkce.WebControlHelperProxy.ZmenaTextu("[%Aktuální " + sp + "%]: " + expInfo.ReferencniDatum.Value.ToString("d"));
        }

        public virtual DateTime ReferencniDatumProcesu()
        {
            DateTime dt = DateTime.Now.Date;
            // Today is the default. A case that needs data falls back to today when that data is
            // missing.
            switch (ReferencniDatumSetting)
            {
                case ReferencniDatumProcesuSettingEnum.ObdobiVPozadavkuPrvniDen:
                    workfl_body body = new workfl_body(IdPoz);
                    // Uses the first day of the body's period, or today when the period is
                    // missing.
                    dt = body.GetObdobiOd().GetValueOrDefault(DateTime.Now.Date);
                    break;
                case ReferencniDatumProcesuSettingEnum.ObdobiVPozadavkuPosledniDen:
                    workfl_body body1 = new workfl_body(IdPoz);
                    DateTime? obdobiOd = body1.GetObdobiOd();
                    // Uses the last day of the body's period, through the PosledniDen extension.
                    dt = obdobiOd.HasValue ? obdobiOd.Value.PosledniDen() : DateTime.Now.Date;
                    break;
                case ReferencniDatumProcesuSettingEnum.DatumZalozeniPozadavku:
                    // Unsaved requests have no first-phase date, so today is returned directly.
                    if(this.IdPoz == 0)
                        return dt;
                    workfl_proc proc = new workfl_proc();
                    DateTime? datum = proc.GetDatumPrvniFaze(IdPoz);
                    if (datum != null)
                        dt = datum.Value;
                    break;
                case ReferencniDatumProcesuSettingEnum.DatumOd:
                    if(this.IdPoz == 0)
                        return dt;
                    workfl_body body2 = new workfl_body(IdPoz);
                    // Uses the body's datum_od, or today when it is missing.
                    dt = body2.GetDatumOd().GetValueOrDefault(DateTime.Now.Date);
                    break;
                default:
                    break;
            }
            return dt;
        }

        public virtual ReferencniDatumProcesuSettingEnum ReferencniDatumSetting
        {
            // The default is today's date. Subclasses choose one of the request-based options.
            get { return ReferencniDatumProcesuSettingEnum.AktualniDatum; }
        }

        /// <summary>
        /// Vrací popisek typu požadavku a id práv pro prohlížení a editaci, pokud typ končí indexem
        /// </summary>
        public static (string popisek, int? idPravaProhlizeni, int? idPravaEditace) GetPopisekPrava(string typ, bool zkraceny)
        {
            // A property value is read only when it exists and is exactly int?. Any other type
            // yields null.
            Func<object, Type, string, int?> hodnotaPrava = (instance, type, property) =>
            {
                int? hodnota = null;
                System.Reflection.PropertyInfo prop = type.GetProperty(property);
                if (prop != null && prop.PropertyType == typeof(int?))
                    hodnota = (int?)prop.GetValue(instance);
                return hodnota;
            };

            // Only types ending in digits are handled. For example "dovol" returns three nulls,
            // while "dokument2" goes on to look up class "Pozadavekdokument2".
            string s_index = ParseIndex(typ);
            if (string.IsNullOrEmpty(s_index))
                return (null, null, null);
            Convert.ToInt32(s_index);

            int? idPravaProhlizeni = null;
            int? idPravaEditace = null;
            string popisek = string.Empty;
            string nazevTypu = "AlriDor.Pozadavky.Pozadavek" + typ;
            // Unlike GenerujInstanciPozadavkuPodleTypu, this looks in the executing assembly. A
            // class not found there leaves an empty label and null rights.
            Type typPozadavku = System.Reflection.Assembly.GetExecutingAssembly().GetType(nazevTypu);
            if (typPozadavku != null)
            {
                // The parameterless constructor is used, so no header is loaded. The rights and
                // label must not depend on request data.
                object instance = Activator.CreateInstance(typPozadavku);
                idPravaEditace = hodnotaPrava(instance, typPozadavku, "IdPravaEditace");
                idPravaProhlizeni = hodnotaPrava(instance, typPozadavku, "IdPravaProhlizeni");
                // The type must declare a public GetPopisek(bool). A null return becomes an empty
                // string.
                popisek = (string)(typPozadavku.GetMethod("GetPopisek", new Type[] { typeof(bool) }).Invoke(instance, new object[] { zkraceny }) ?? string.Empty);
            }
            return (popisek, idPravaProhlizeni, idPravaEditace);
        }

        public virtual void BeforeCreateNewPozadavek()
        {
            // Clears the attachment memory before a new request is started, so attachments from
            // earlier work are not carried into it.
            Obecne.Prilohy.ResetMem();
        }
        #endregion
    }
}
