/*
 * Turns a stored recipient rule into lists of os_cislo/cislo_pom pairs and Adresa entries. An
 * Adresat holds a selection rule (Oj_typ with the Oj text and an optional Sql query), a superior
 * relation (Vztah), a target kind (Cil) and free address text (Adres). NaplnList reads people from
 * these, maps them through StrukturaOrganizace to the people themselves or their superiors, and,
 * when Typ is 0, builds Adresa objects into ListAdres. Both classes serialize themselves through
 * ISerializable under fixed key names, storing the wrapped CilAdresy, OrgJednTyp and
 * VztahNadrizenosti only as their short Hodnota values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Pairs a target kind with one address string. The parameterless constructor gives a default
    /// CilAdresy and leaves Hodnota null.
    /// </summary>
    [Serializable()]
    public class Adresa : System.Runtime.Serialization.ISerializable
    {
        private CilAdresy _cil;
        private string _adresa;

        public Adresa()
        {
            _cil = new CilAdresy();
        }
        public Adresa(CilAdresy cil, string adresa)
        {
            _cil = cil;
            _adresa = adresa;
        }

        public CilAdresy Cil_adresy
        {
            get { return _cil; }
            set { _cil = value; }
        }
        public string Hodnota
        {
            get { return _adresa; }
            set { _adresa = value; }
        }


        /// <summary>
        /// Rebuilds CilAdresy from the short that GetObjectData writes under not_adr_cil. The key
        /// names here and in GetObjectData must stay in step, or deserialization fails.
        /// </summary>
        public Adresa(System.Runtime.Serialization.SerializationInfo serInfo, System.Runtime.Serialization.StreamingContext context)
        {
            this._cil = new CilAdresy((short)serInfo.GetValue("not_adr_cil", typeof(short)));
            this._adresa = (string)serInfo.GetValue("not_adr_adr", typeof(string));
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("not_adr_cil", this._cil.Hodnota);
            info.AddValue("not_adr_adr", this._adresa);
        }
    }

    /// <summary>
    /// The public fields are the inputs to NaplnList, and ListOsCislo and ListAdres are its
    /// outputs. Each call appends to both lists without clearing them.
    /// </summary>
    [Serializable()]
    public class Adresat : System.Runtime.Serialization.ISerializable
    {
        public short Typ;
        public OrgJednTyp Oj_typ;
        public string Oj;
        public string Sql;
        public VztahNadrizenosti Vztah;
        public CilAdresy Cil;
        public string Adres;

        public List<Adresa> ListAdres = new List<Adresa>();
        public List<Funkce.OSC_POMER> ListOsCislo = new List<Funkce.OSC_POMER>();

        public Adresat()
        {
            Oj_typ = new OrgJednTyp();
            Vztah = new VztahNadrizenosti();
            Cil = new CilAdresy();
        }

        public void NaplnList(decimal? p_os_cisla)
        {
            List<Funkce.OSC_POMER> _list = new List<Funkce.OSC_POMER>();

            switch ((int)this.Oj_typ.Hodnota)
            {
                case 1:
                    if (!String.IsNullOrEmpty(this.Oj))
                    {
                        // Each run of digits in Oj is one os_cislo, so "12;x 34" gives 12 and 34.
                        // A run that Convert.ToDecimal rejects, for example one too long for
                        // decimal, is skipped silently, and so is a failing value from the Sql
                        // result below.
                        System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"\d+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        foreach (System.Text.RegularExpressions.Match mat in r.Matches(this.Oj))
                        {
                            try
                            {
                                _list.Add(new Funkce.OSC_POMER() { Os_cislo = Convert.ToDecimal(mat.Value) });
                            }
                            catch { }
                        }
                    }
                    if (!String.IsNullOrEmpty(this.Sql))
                    {
                        foreach (string ss in this._getListOcFromSql(p_os_cisla))
                        {
                            try
                            {
                                _list.Add(new Funkce.OSC_POMER() { Os_cislo = Convert.ToDecimal(ss) });
                            }
                            catch { }
                        }
                    }
                    break;

                case 2:
                    if (!String.IsNullOrEmpty(this.Oj))
                    {
                        // Here the digit runs are workplace ids, collected as "12, 34, ".
                        // _getOcFromPM expects exactly this trailing comma and space.
                        System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"\d+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        System.Text.RegularExpressions.MatchCollection mateches = r.Matches(this.Oj);
                        string s = "";
                        foreach (System.Text.RegularExpressions.Match mat in mateches)
                        {
                            s += mat.Value + ", ";
                        }
                        _list.AddRange(this._getOcFromPM(s));
                    }
                    if (!String.IsNullOrEmpty(this.Sql))
                    {
                        List<string> ls = this._getListOcFromSql(p_os_cisla);
                        string s = "";
                        foreach (string ss in ls)
                        {
                            decimal id;
                            // Sql values are parsed with the current culture and written back in
                            // invariant form, so only numbers reach the IN list and a non-numeric
                            // value is dropped.
                            if (Decimal.TryParse(ss, out id))
                            {
                                s += id.ToString(CultureInfo.InvariantCulture) + ", ";
                            }
                        }
                        _list.AddRange(this._getOcFromPM(s));
                    }
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }

            if (this.ListOsCislo == null)
            {
                this.ListOsCislo = new List<Funkce.OSC_POMER>();
            }

            this.ListOsCislo.AddRange(this._getVztazenaOs(_list));

            List<Adresa> _adrList = new List<Adresa>();

            if (this.Typ == 0)
            {
                if (!String.IsNullOrEmpty(this.Adres))
                {
                    // Splits Adres at semicolons and trims each piece, so "p1; p2" gives "p1" and
                    // "p2". Every piece takes this.Cil as its target.
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"([^\;])+(?=(;|\b))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (System.Text.RegularExpressions.Match mat in r.Matches(this.Adres))
                    {
                        Adresa a = new Adresa(this.Cil, mat.Value.Trim());
                        _adrList.Add(a);
                    }
                }

                // For Email the os_cislo itself is stored as the address text. For Osobni_email
                // FindEmail is asked for each person, and when it finds nothing the entry falls
                // back to an Email target holding the os_cislo. Other targets add only the Adres
                // pieces.
                switch ((int)this.Cil.Hodnota)
                {
                    case (int)SystemZprav.CilAdresy.Email:
                        foreach (Funkce.OSC_POMER os_cislo in this.ListOsCislo)
                        {
                            _adrList.Add(new Adresa(this.Cil, os_cislo.Os_cislo.ToString()));
                        }
                        break;
                    case (int)SystemZprav.CilAdresy.Osobni_email:
                        foreach (Funkce.OSC_POMER os_cislo in this.ListOsCislo)
                        {
                            string email = Zpravy.FindEmail(os_cislo.Os_cislo);
                            if (String.IsNullOrEmpty(email))
                            {
                                _adrList.Add(new Adresa(new CilAdresy((short)SystemZprav.CilAdresy.Email), os_cislo.Os_cislo.ToString()));
                                continue;
                            }
                            _adrList.Add(new Adresa(this.Cil, email));
                        }
                        break;
                }

                if (this.ListAdres == null)
                {
                    this.ListAdres = new List<Adresa>();
                }

                this.ListAdres.AddRange(_adrList);
            }
        }

        /// <summary>
        /// ListOsCislo is not among the serialized values, so after deserialization it is the empty
        /// list from its initializer until NaplnList runs again.
        /// </summary>
        public Adresat(System.Runtime.Serialization.SerializationInfo serInfo, System.Runtime.Serialization.StreamingContext context)
        {
            this.Typ = (short)serInfo.GetValue("not_adresat_typ", typeof(short));
            this.Oj_typ = new OrgJednTyp((short)serInfo.GetValue("not_adresat_oj_typ", typeof(short)));
            this.Oj = (string)serInfo.GetValue("not_adresat_oj", typeof(string));
            this.Sql = (string)serInfo.GetValue("not_adresat_sql", typeof(string));
            this.Vztah = new VztahNadrizenosti((short)serInfo.GetValue("not_adresat_vztah", typeof(short)));
            this.Cil = new CilAdresy((short)serInfo.GetValue("not_adresat_cil", typeof(short)));
            this.Adres = (string)serInfo.GetValue("not_adresat_adresa", typeof(string));
            this.ListAdres = (List<Adresa>)serInfo.GetValue("not_adresat_list", typeof(List<Adresa>));
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("not_adresat_typ", this.Typ);
            info.AddValue("not_adresat_oj_typ", this.Oj_typ.Hodnota);
            info.AddValue("not_adresat_oj", this.Oj);
            info.AddValue("not_adresat_sql", this.Sql);
            info.AddValue("not_adresat_vztah", this.Vztah.Hodnota);
            info.AddValue("not_adresat_cil", this.Cil.Hodnota);
            info.AddValue("not_adresat_adresa", this.Adres);
            info.AddValue("not_adresat_list", this.ListAdres);
        }

        /// <summary>
        /// For each gathered person this returns the person itself (for Zadny_nadrizeny or any
        /// unknown Vztah), only the direct superiors, or all superiors found by walking up the
        /// structure. When a superior relation is chosen, the person is not included. Only the
        /// Vsichni_nadrizeni branch checks the result list before adding.
        /// </summary>
        private List<Funkce.OSC_POMER> _getVztazenaOs(List<Funkce.OSC_POMER> _list)
        {
            List<Funkce.OSC_POMER> os_cisla = new List<Funkce.OSC_POMER>();

            foreach (Funkce.OSC_POMER os_cislo in _list)
            {
                switch ((int)this.Vztah.Hodnota)
                {
                    case (int)SystemZprav.VztahNadrizenosti.Vsichni_nadrizeni:
                        Obecne.StrukturaOrganizace so = new Obecne.StrukturaOrganizace();
                        this._getNadrizene(os_cislo, ref os_cisla, so);
                        break;
                    case (int)SystemZprav.VztahNadrizenosti.Primi_nadrizeni:
                        Obecne.StrukturaOrganizace _so = new Obecne.StrukturaOrganizace();
                        if (_so.PrimyNadrizenyExists(os_cislo))
                        {
                            os_cisla.AddRange(_so.NajdiPrimeNadrizene(os_cislo));
                        }
                        break;
                    case (int)SystemZprav.VztahNadrizenosti.Zadny_nadrizeny:
                    default:
                        os_cisla.Add(os_cislo);
                        break;
                }
            }

            return os_cisla;
        }

        /// <summary>
        /// Depth-first walk: each direct superior is added if the list does not yet contain it, and
        /// then its own superiors are visited through the same StrukturaOrganizace. os_cisla is
        /// shared across the whole recursion, so every level adds to one list.
        /// </summary>
        private void _getNadrizene(Funkce.OSC_POMER oc, ref List<Funkce.OSC_POMER> os_cisla, Obecne.StrukturaOrganizace so)
        {
            if (so.PrimyNadrizenyExists(oc))
            {
                foreach (Funkce.OSC_POMER _oc in so.NajdiPrimeNadrizene(oc))
                {
                    if (!os_cisla.Contains(_oc))
                    {
                        os_cisla.Add(_oc);
                    }
                    this._getNadrizene(_oc, ref os_cisla, so);
                }
            }
        }

        private List<string> _getListOcFromSql(decimal? os_cisla)
        {
            List<string> _list = new List<string>();

            if (this.Sql.Contains("@os_cislo") && !os_cisla.HasValue)
            {
                return _list;
            }

            string sql = this.Sql;

            if (os_cisla.HasValue)
            {
                sql = SqlPrikaz.AddInParametr(this.Sql, "os_cislo", DbType.Decimal, os_cisla);
            }

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    string value = dr.IsDBNull(0) ? null : dr[0].ToString().Trim();
                    if (!String.IsNullOrEmpty(value) && !_list.Contains(value))
                    {
                        _list.Add(value);
                    }
                }
            }

            return _list;
        }

        private List<Funkce.OSC_POMER> _getOcFromPM(string whereinid)
        {
            List<Funkce.OSC_POMER> _list = new List<Funkce.OSC_POMER>();

            // Removes the trailing ", " left by the callers, so "12, 34, " becomes "12, 34". An
            // empty string skips the query and yields an empty list.
            whereinid = whereinid == "" ? "" : whereinid.Substring(0, whereinid.Length - 2);

            if (whereinid != "")
            {
                // Keeps only employments current at this moment: a start not after now or unknown,
                // and an end not before now or unknown. A null os_cislo or cislo_pom is read as 0.
                string command = @"SELECT DISTINCT p.os_cislo, cislo_pom FROM prac_pom p 
                WHERE ( p.datum_nastupu <= " + SqlPrikaz.ValueToString(DateTime.Now) + @" OR p.datum_nastupu IS NULL ) AND 
                    ( p.datum_ukonc >= " + SqlPrikaz.ValueToString(DateTime.Now) + @" OR p.datum_ukonc IS NULL )
                    AND p.id_pracmist IN ( " + whereinid + " )";

                using (IDataReader dr = SqlPrikaz.ExecuteReader(command))
                {
                    while (dr.Read())
                    {
                        decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                        short cislo_pom = GetNullOrData.GetInt16(dr, 1, 0);
                        _list.Add(new Funkce.OSC_POMER() { Os_cislo = os_cislo, Cislo_pom = cislo_pom });
                    }
                }
            }

            return _list;
        }
    }
}
