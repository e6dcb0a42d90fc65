/*
 * Builds the employee phone-list report: DataBind runs a SQL query over employees, departments and
 * contacts, then groups the rows in memory into one row per os_cislo. Other methods read contacts
 * for one person, list the contact types, and export contacts as MECARD or vCard text. A
 * configured pattern list decides which contact types are shown, and every path filters through
 * jeKontaktPovolenyNaPortalu. The whole telefony table is loaded into _kontakty on first use and
 * cached for the instance's lifetime, together with the two most frequent contact types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.Ciselniky;
using AlriDor.Extensions;
using AlriDor.Systemizace;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    [DataObject]
    public class DefSestavy_TelSeznam : SestavaParent
    {
        /// <summary>
        /// Per-instance cache of every allowed telefony row (tel_kam, tel_cislo, os_cislo), filled
        /// once by InitKontakty; null means not loaded yet.
        /// </summary>
        private DataTable _kontakty;
        /// <summary>
        /// Set by InitKontakty to the most frequent phone-like tel_kam; stays null if no type
        /// matches.
        /// </summary>
        public string Nejcastejsi_typ_telefonu;
        public string Nejcastejsi_typ_emailu;

        /// <summary>
        /// Raw pattern list from the ZakázanéKontakty parameter, read only once in the constructor.
        /// </summary>
        private string _parZakKont { get; set; }
        public DefSestavy_TelSeznam()
        {

            // A missing parameter gives null, which becomes "", and an empty value allows every
            // contact type.
            _parZakKont = Parametry.ParametrCti(@"ZakázanéKontakty")?.Trim() ?? "";
            

        }

        /// <summary>
        /// Limits each name filter to 24 characters through InputChecker and packs the arguments
        /// into RetrieveArgs, whose fields DataBind reads back (OAS0 tel_kam, OAS1 prijmeni, OAS2
        /// jmeno, OAB1 archiv, OAB2 mimoevid).
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Retrieve(string tel_kam, string prijmeni, string jmeno, bool archiv, bool mimoevid)
        {
            prijmeni = InputChecker.Text(prijmeni, 24, "Příjmení");
            jmeno = InputChecker.Text(jmeno, 24, "Jméno");
            return Retrieve(new RetrieveArgs() { OAS0 = tel_kam, OAS1 = prijmeni, OAS2 = jmeno, OAB1 = archiv, OAB2 = mimoevid });
        }

        /// <summary>
        /// The original_ values act as the key, so only the tel_cislo of the one contact of that
        /// person and type is rewritten.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, false)]
        public void Update(string tel_cislo, decimal original_os_cislo, string original_tel_kam)
        {
            ParametryPrikazu param = new ParametryPrikazu()
            {
                new VelmeZo("tel_cislo", DbType.String, tel_cislo),
                new VelmeZo("os_cislo", DbType.Decimal, original_os_cislo),
                new VelmeZo("tel_kam", DbType.String, original_tel_kam)
            };
            SqlPrikaz.ExecuteNonQuery(
                "UPDATE telefony SET tel_cislo = @tel_cislo WHERE ( os_cislo = @os_cislo ) and ( tel_kam = @tel_kam )", true, param);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            string tel_kam = args.OAS0;
            string prijmeni = args.OAS1;
            string jmeno = args.OAS2;
            bool archiv = args.OAB1;
            bool mimoevid = args.OAB2;

            // Null filters become empty so the regex matches below find nothing and add no
            // conditions.
            tel_kam = tel_kam == null ? string.Empty : tel_kam;
            prijmeni = prijmeni == null ? string.Empty : prijmeni;
            jmeno = jmeno == null ? string.Empty : jmeno;

            // Splits the comma list into contact types without trimming, e.g. "Mobil domů,E-mail
            // domů" gives two entries, but "a, b" gives "a" and " b".
            var expression = new Regex("[^,]+", RegexOptions.IgnoreCase);
            MatchCollection mcm = expression.Matches(tel_kam);

            List<string> l_typy = new List<string>();
            foreach (Match m in mcm)
            {
                l_typy.Add(m.Value);
            }

            // Each word of a name filter becomes its own LIKE term, e.g. prijmeni "Nov ák" gives
            // the terms Nov and ák.
            expression = new Regex(@"\w+", RegexOptions.IgnoreCase);
            MatchCollection prij = expression.Matches(prijmeni);
            MatchCollection jm = expression.Matches(jmeno);

            // When Dny_Mimo.IsDbMesEnabled is false, a constant 0.0 AS mes keeps the mes column
            // present, so the projection below can still read it.
            string prikaz =
                @"SELECT p.os_cislo, p.titul, p.prijmeni, p.jmeno, " + (Dny_Mimo.IsDbMesEnabled ? @"mimo.mes, " : @"0.0 AS mes, ") +
                @"p.kmen_str, s.nazev, p.datum_nastupu, p.datum_vystupu, u.os_cislo as prtl_os, t.tel_kam " +
                "FROM pracovnici p " +
                " INNER JOIN stred s ON p.kmen_str = s.str";
            // These conditions are appended while the ON clause of the stred join is still open,
            // so they must come before the next JOIN is added.
            if (prij.Count != 0)
            {
                prikaz += " AND (";
                foreach (Match match in prij)
                {
                    prikaz += " UPPER (p.prijmeni) LIKE UPPER ('%" + match.Value + "%') OR";
                }
                // Removes the trailing " OR" (three characters). For "Nov ák" this leaves " AND (
                // UPPER (p.prijmeni) LIKE UPPER ('%Nov%') OR UPPER (p.prijmeni) LIKE UPPER
                // ('%ák%') )".
                prikaz = prikaz.Substring(0, prikaz.Length - 3);
                prikaz += " )";
            }
            if (jm.Count != 0)
            {
                prikaz += " AND (";
                foreach (Match match in jm)
                {
                    prikaz += " UPPER (p.jmeno) LIKE UPPER ('%" + match.Value + "%') OR";
                }
                prikaz = prikaz.Substring(0, prikaz.Length - 3);
                prikaz += " )";
            }
            // Without archiv, only people whose start date is not after today and whose end date
            // is today or later, or missing, are kept.
            if (!archiv)
            {
                prikaz +=
                    " AND p.datum_nastupu <= " + SqlPrikaz.DateTimeToString(DateTime.Today) +
                    " AND (p.datum_vystupu >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + " OR p.datum_vystupu IS NULL )";
            }

            // The inner join yields one row per contact, so a person appears several times until
            // the grouping below.
            prikaz += " INNER JOIN telefony t ON p.os_cislo = t.os_cislo";
            prikaz += " LEFT OUTER JOIN prtl_users u ON p.os_cislo = u.os_cislo ";
            prikaz += Dny_Mimo.getMesSqlLeftOuterJoin(null, null, SqlPrikaz.DateTimeToString(DateTime.Today), null, false, "p.os_cislo", null);

            prikaz += " ORDER BY p.prijmeni, p.jmeno";

            var tmpDt = SqlPrikaz.ExecuteCommand(prikaz);



            // Drops disallowed contact types and, if a type list was given, other types too. It
            // then groups by os_cislo and, unless mimoevid is set, keeps only people for whom
            // Dny_Mimo.Get at the current time returns 0. The email and telefon columns come from
            // the cached _kontakty through the most frequent types, not from the filtered rows.
            tmpDt = tmpDt
                .AsEnumerable()
                .Where(x => jeKontaktPovolenyNaPortalu(GetNullOrData.GetString(x["tel_kam"])) && (l_typy.Count==0 || l_typy.Contains(GetNullOrData.GetString(x["tel_kam"]))) )
                .GroupBy(x => new { os_cislo = GetNullOrData.GetDecimal(x["os_cislo"], decimal.Zero) })
                .Where(g => mimoevid || Dny_Mimo.Get(g.Key.os_cislo, 0, DateTime.Now, DateTime.Now) == 0 )
                .OrderBy(g => GetNullOrData.GetString(g.First()["prijmeni"])!)
                .Select(g => new
                {
                    os_cislo = g.Key.os_cislo,
                    jmeno = GetNullOrData.GetString(g.First()["jmeno"]),
                    prijmeni = GetNullOrData.GetString(g.First()["prijmeni"]),
                    titul = GetNullOrData.GetString(g.First()["titul"]),
                    mes = GetNullOrData.GetDecimal(g.First()["mes"]),
                    kmen_str = GetNullOrData.GetString(g.First()["kmen_str"]),
                    nazev = GetNullOrData.GetString(g.First()["nazev"]),
                    image = @"~/Obecne/EmployeePhoto.aspx?os_cislo=" + g.Key.os_cislo + "&maxHeight=34&maxWidth=34",
                    email = KontaktEmail(g.Key.os_cislo),
                    telefon = KontaktTel(g.Key.os_cislo),
                    prtl_os = GetNullOrData.GetDecimal(g.First()["prtl_os"]),
                })
                .ToDataTable();

            // Stores the result in the inherited Table before returning it.
            Table = tmpDt;
            return Table;
        }

        /// <summary>
        /// Column names must match the property names of the anonymous object projected in
        /// DataBind.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                new SestavaSloupec(){Nazev = "os_cislo",Hlavicka ="Osobní číslo", Typ = typeof(decimal)},
                new SestavaSloupec(){Nazev = "jmeno",Hlavicka ="Jméno", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "prijmeni",Hlavicka ="Příjmení", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "titul",Hlavicka ="Titul", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "kmen_str",Hlavicka ="Km. stř.", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "nazev",Hlavicka ="Název střediska", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "email",Hlavicka ="E-mail", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "telefon",Hlavicka ="Telefon", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "image",Hlavicka ="Fotka", Typ = typeof(string)},
                new SestavaSloupec(){Nazev = "prtl_os",Hlavicka ="Portal uživ.", Typ = typeof(decimal)}
            };
        }

        /// <summary>
        /// Same as the three-argument overload with pouze_povolene set to false.
        /// </summary>
        public DataTable Kontakty(decimal os_cislo, string tel_kam)
        {
            return Kontakty(os_cislo,tel_kam, false);
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Kontakty(decimal os_cislo, string tel_kam, bool pouze_povolene)
        {
            tel_kam = tel_kam == null ? string.Empty : tel_kam;

            // Same comma splitting as in DataBind. The list is passed as one parameter for the IN
            // clause, which is added only when at least one type was given.
            var vyraz = new Regex("[^,]+", RegexOptions.IgnoreCase);
            MatchCollection mcm = vyraz.Matches(tel_kam);

            List<string> l_typy = new List<string>();
            foreach (Match m in mcm)
            {
                l_typy.Add(m.Value);
            }

            ParametryPrikazu param = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("tel_kam", DbType.String, l_typy)
            };

            string prikaz = @"SELECT t.tel_kam, t.tel_cislo, t.poznamka "
                          + @"FROM telefony t "
                          + @"WHERE t.os_cislo = @os_cislo";
            if (mcm.Count != 0)
            {
                prikaz += " AND t.tel_kam IN (@tel_kam)";
            }

            // tel_kam holds the display text, while tel_kam_ident keeps the raw trimmed type for
            // use as a key.
            DataTable tel = new DataTable("telefony");
            tel.Columns.Add("tel_kam", typeof(string));
            tel.Columns.Add("tel_cislo", typeof(string));
            tel.Columns.Add("tel_kam_ident", typeof(string));
            tel.Columns.Add("poznamka", typeof(string));

            IDataReader rdr = null;
            try
            {
                rdr = SqlPrikaz.ExecuteReader(prikaz, ref param);
                while (rdr.Read())
                {
                    DataRow radek = tel.NewRow();
                    string typKontaktu = GetNullOrData.GetString(rdr, "tel_kam", string.Empty).Trim();
                    // Rows of disallowed types are skipped, so the table can come back empty even
                    // when the person has contacts.
                    if (jeKontaktPovolenyNaPortalu(typKontaktu))
                    {
                        // The type is wrapped in [% %] and passed to ReadGlobalResource.ZmenaTextu
                        // for display. The number and note are HTML-encoded.
                        radek["tel_kam"] = ReadGlobalResource.ZmenaTextu("[%" + typKontaktu + "%]");
                        radek["tel_cislo"] = GetNullOrData.GetString(rdr, "tel_cislo", string.Empty).Trim().HtmlEncode();
                        radek["tel_kam_ident"] = typKontaktu.Trim();
                        radek["poznamka"] = GetNullOrData.GetString(rdr, "poznamka", string.Empty).Trim().HtmlEncode();
                        tel.Rows.Add(radek);
                    }

                }
            }
            finally
            {
                // Runs even when reading throws, so the reader is always closed and disposed.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr.Dispose();
                }
            }
            return tel;
        }

        /// <summary>
        /// Uses the cached table, so repeated calls cost no query. Returns the first number of the
        /// most frequent e-mail type for the person, or null.
        /// </summary>
        public string KontaktEmail(decimal os_cislo)
        {
            if (_kontakty == null)
            {
                InitKontakty();
            }
            // A null type joins in as an empty string, so the filter then looks for tel_kam = ''.
            DataRow[] dr = _kontakty.Select("tel_kam = '"+Nejcastejsi_typ_emailu+"' AND os_cislo = " + os_cislo.ToString());
            if (dr.Count() > 0)
            {
                return (string) dr[0]["tel_cislo"];
            }
            return null;
        }
        /// <summary>
        /// Same as KontaktEmail, but for the most frequent phone type.
        /// </summary>
        public string KontaktTel(decimal os_cislo)
        {
            if (_kontakty == null)
            {
                InitKontakty();
            }
            DataRow[] dr = _kontakty.Select("tel_kam = '" + Nejcastejsi_typ_telefonu + "' AND os_cislo = " + os_cislo.ToString());
            if (dr.Count() > 0)
            {
                return (string)dr[0]["tel_cislo"];
            }
            return null;
        }

        /// <summary>
        /// Safe to call repeatedly: the query runs only while _kontakty is null.
        /// </summary>
        public void InitKontakty()
        {
            if (_kontakty == null)
            {
                _kontakty = SqlPrikaz.ExecuteCommand("SELECT tel_kam, tel_cislo, os_cislo FROM telefony");
                // Disallowed types are removed here, so every consumer of the cache sees only
                // allowed contacts.
                _kontakty = _kontakty.AsEnumerable()
                    .Where(k=>jeKontaktPovolenyNaPortalu(GetNullOrData.GetString(k["tel_kam"])))
                    .Select(k => new
                    {
                        tel_kam = GetNullOrData.GetString(k["tel_kam"]),
                        tel_cislo = GetNullOrData.GetString(k["tel_cislo"]),
                        os_cislo = GetNullOrData.GetDecimal(k["os_cislo"]),
                    })
                    .ToDataTable();
                // Must come after _kontakty is assigned. getMostCommonContactType calls
                // InitKontakty again, and the non-null cache makes that inner call return at once.
                getMostCommonContactType(out Nejcastejsi_typ_telefonu,out Nejcastejsi_typ_emailu) ;
            }
        }

        /// <summary>
        /// Returns true only when both a phone type and an e-mail type were found. The out values
        /// are set in either case.
        /// </summary>
        public bool getMostCommonContactType(
             out string telefon,
             out string email
        )
        {
            InitKontakty();

            // Contact types ordered from most to least used. For example, 120 "Telefon do práce",
            // 100 "E-mail do práce" and 40 "Mobil domů" give telefon "Telefon do práce" and email
            // "E-mail do práce".
            var tel_tmp = _kontakty
                .AsEnumerable()
                .GroupBy(kontakt => new {kam=GetNullOrData.GetString(kontakt["tel_kam"]) })
                .OrderByDescending(grouped => grouped.Count())
                .Select(grouped => grouped.Key.kam)
                .ToList()
                ;

            // Case-insensitive substring tests. The first, that is most frequent, type containing
            // "mail" wins.
            email = tel_tmp.FirstOrDefault(x => x?.ToLower()?.Contains("mail") == true);
            telefon = tel_tmp.FirstOrDefault(x => x?.ToLower()?.Contains("telefon") == true   || x?.ToLower()?.Contains("mobile") == true || x?.ToLower()?.Contains("mobil") == true || x?.ToLower()?.Contains("cell") == true);

            if (string.IsNullOrEmpty(telefon) || string.IsNullOrEmpty(email))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns false when tel_kam fully matches any pattern in the parameter. Each
        /// '|'-separated piece is trimmed and used as a regular expression, not as literal text.
        /// </summary>
        public bool jeKontaktPovolenyNaPortalu(string tel_kam)
        {
            string reg = parZakazaneKontakty;
            if (string.IsNullOrEmpty(reg)) return true;

            // E.g. "Mobil domů | E-mail.*" becomes "^Mobil domů$|^E-mail.*$", so each piece must
            // match the whole type, ignoring case.
            reg = "^" + string.Join("$|^", reg.Split('|').Select(s=>s?.Trim()??"") ) + "$";
            tel_kam = tel_kam?.Trim() ?? "";

            try
            {
                var rr = new Regex(reg, RegexOptions.IgnoreCase);
                return !rr.IsMatch(tel_kam);
            }
            catch (Exception)
            {
                // An invalid pattern is reported as a NoticeException quoting the parameter value,
                // instead of the raw regex error.
                throw new AlriDor.Exceptions.NoticeException(ReadGlobalResource.ZmenaTextu("[%Při aplikaci hodnoty parametru ZakázanéKontakty '{0}' došlo k chybě%]", parZakazaneKontakty));
            }

        }

        private string parZakazaneKontakty => _parZakKont;

        /// <summary>
        /// Distinct non-empty contact types that are allowed. The returned column is named kam, not
        /// tel_kam.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable CiselnikTypuKontaktu()
        {
            string prikaz = @"SELECT DISTINCT t.tel_kam FROM telefony t";

            var tel = new DataTable("tel_kam");
            tel.Columns.Add("tel_kam", typeof(string));

            IDataReader rdr = null;
            try
            {
                rdr = SqlPrikaz.ExecuteReader(prikaz);
                while (rdr.Read())
                {
                    DataRow radek = tel.NewRow();
                    
                    string typ = GetNullOrData.GetString(rdr, "tel_kam", true);

                    if (typ!=null && typ != string.Empty)
                    {
                        radek["tel_kam"] = typ;
                        tel.Rows.Add(radek);
                    }
                }
            }
            finally
            {
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr.Dispose();
                }
            }
            return tel.AsEnumerable()
                    .Where(k => jeKontaktPovolenyNaPortalu(GetNullOrData.GetString(k["tel_kam"])))
                    .Select(k => new
                    {
                        kam = GetNullOrData.GetString(k["tel_kam"]),
                    })
                    .ToDataTable();

        }

        /// <summary>
        /// Builds MECARD text with the name, the department as NOTE, and one TEL or EMAIL entry per
        /// known type. Contacts of any other type are left out.
        /// </summary>
        public string GetMeCard(decimal os_cislo)
        {
            string vystup = "";

            if (_kontakty == null)
            {
                InitKontakty();
            }

            DataTable kontakty = _kontakty.AsEnumerable()
                .Where(k => GetNullOrData.GetDecimal(k["os_cislo"])==os_cislo)
                .Select(k => new
                {
                    tel_kam = GetNullOrData.GetString(k["tel_kam"]),
                    tel_cislo = GetNullOrData.GetString(k["tel_cislo"]),
                    os_cislo = GetNullOrData.GetDecimal(k["os_cislo"]),
                })
                .ToDataTable();

            vystup += @"MECARD:" + "\n" ;
            vystup += string.Format("N:{0};\n",
                Pracovnik.CeleJmeno(os_cislo, "{titul} {jmeno} {prijmeni}{titul_za}"));
            string Oddeleni = Ciselniky.CisStredisko.Nazev(Pracovnik.KmenStr(os_cislo));
            if (!string.IsNullOrEmpty(Oddeleni))
            {
                vystup += string.Format("NOTE:{0};\n", Oddeleni);
            }

            // Rows come from the cache, so disallowed types are already absent.
            foreach (DataRow radek in kontakty.Rows)
            {
                if (radek["tel_cislo"] != null || radek["tel_kam"] != null)
                {
                    switch ((string)radek["tel_kam"])
                    {
                        case "Telefon do práce":
                            vystup += string.Format("TEL:{0};\n",radek["tel_cislo"]);
                            break;
                        case "Telefon domů":
                            vystup += string.Format("TEL:{0};\n", radek["tel_cislo"]);
                            break;
                        case "Mobilní telefon":
                            vystup += string.Format("TEL:{0};\n", radek["tel_cislo"]);
                            break;
                        case "Mobil do práce":
                            vystup += string.Format("TEL:{0};\n", radek["tel_cislo"]);
                            break;
                        case "Mobil domů":
                            vystup += string.Format("TEL:{0};\n", radek["tel_cislo"]);
                            break;
                        case "E-mail do práce":
                            vystup += string.Format("EMAIL:{0};\n", radek["tel_cislo"]);
                            break;
                        case "E-mail domů":
                            vystup += string.Format("EMAIL:{0};\n", radek["tel_cislo"]);
                            break;
                    }
                }
            }

            // Removes the final newline. The result starts with "MECARD:\n" and ends with the last
            // ";" entry.
            vystup= vystup.Trim();
            return vystup;
        }



        /// <summary>
        /// When windows is set, the text is encoded in code page 1250; otherwise it is encoded in
        /// UTF-8.
        /// </summary>
        public byte[] GetBinaryVCard(decimal os_cislo, bool windows)
        {
            string fileContent = GetVCard(os_cislo);

            byte[] binary;


            if (windows)
            {
                binary = System.Text.Encoding.GetEncoding(1250).GetBytes(fileContent);
            }
            else
            {
                binary = System.Text.Encoding.UTF8.GetBytes(fileContent);
            }
            return binary;

        }


        /// <summary>
        /// Builds vCard 3.0 text from the cached contacts. N follows the standard order
        /// family;given;additional;prefix;suffix, and ORG joins the company and the department with
        /// ';' as name and unit.
        /// </summary>
        public string GetVCard(decimal os_cislo)
        {
            string vystup = "";

            if (_kontakty == null)
            {
                InitKontakty();
            }

            DataTable kontakty = _kontakty.AsEnumerable()
                .Where(k => GetNullOrData.GetDecimal(k["os_cislo"]) == os_cislo)
                .Select(k => new
                {
                    tel_kam = GetNullOrData.GetString(k["tel_kam"]),
                    tel_cislo = GetNullOrData.GetString(k["tel_cislo"]),
                    os_cislo = GetNullOrData.GetDecimal(k["os_cislo"]),
                })
                .ToDataTable();

            vystup += "BEGIN:VCARD\nVERSION:3.0\n";
            vystup += string.Format("FN;CHARSET=UTF-8:{0}\n",
                Pracovnik.CeleJmeno(os_cislo, "{titul} {jmeno} {prijmeni}{titul_za}"));
            vystup += string.Format("N;CHARSET=UTF-8:{0}\n",
                Pracovnik.CeleJmeno(os_cislo, "{prijmeni};{jmeno};;{titul};{titul_za}"));

            string Oddeleni = Ciselniky.CisStredisko.Nazev(Pracovnik.KmenStr(os_cislo));
            string Organizace = ViceIco.GetNazevPodniku(ViceIco.GetIdPodnikuZamestnance(os_cislo));

            List<string> organizace = new List<string>(); 
            if (!string.IsNullOrEmpty(Organizace))
            {
                organizace.Add(Organizace);
            }
            if (!string.IsNullOrEmpty(Oddeleni))
            {
                organizace.Add(Oddeleni);
            }
            if (organizace.Count > 0)
            {
                vystup += string.Format("ORG;CHARSET=UTF-8:{0}\n", string.Join(";", organizace));
            }
            // TITLE is written only when the employment record has a non-empty NazevPracmista.
            StrPracPom osc_pom = Globals.GetOsCisloPomer(os_cislo, -1);
            if (!string.IsNullOrEmpty(osc_pom.NazevPracmista))
            {
                vystup += string.Format("TITLE;CHARSET=UTF-8:{0}\n", osc_pom.NazevPracmista);
            }

            // Each known type maps to a TEL type set (work/home, voice, cell) or an EMAIL type.
            // Unknown types are skipped.
            foreach (DataRow radek in kontakty.Rows)
            {
                if (radek["tel_cislo"] != null || radek["tel_kam"] != null)
                {
                    switch ((string)radek["tel_kam"])
                    {
                        case "Telefon do práce":
                            vystup += string.Format("TEL;TYPE=work,voice;VALUE=uri:{0}\n",
                                radek["tel_cislo"]);
                            break;
                        case "Telefon domů":
                            vystup += string.Format("TEL;TYPE=home,voice;VALUE=uri:{0}\n",
                                radek["tel_cislo"]);
                            break;
                        case "Mobilní telefon":
                            vystup += string.Format("TEL;TYPE=cell,voice;VALUE=uri:{0}\n",
                                radek["tel_cislo"]);
                            break;
                        case "Mobil do práce":
                            vystup += string.Format("TEL;TYPE=cell,work,voice;VALUE=uri:{0}\n",
                                radek["tel_cislo"]);
                            break;
                        case "Mobil domů":
                            vystup += string.Format("TEL;TYPE=cell,home,voice;VALUE=uri:{0}\n",
                                radek["tel_cislo"]);
                            break;
                        case "E-mail do práce":
                            vystup += string.Format("EMAIL;CHARSET=UTF-8;TYPE=work:{0}\n",
                                radek["tel_cislo"]);
                            break;
                        case "E-mail domů":
                            vystup += string.Format("EMAIL;CHARSET=UTF-8;TYPE=home:{0}\n",
                                radek["tel_cislo"]);
                            break;
                    }
                }
            }

            // Unlike every line above it, END:VCARD gets no trailing newline.
            vystup += @"END:VCARD";
            return vystup;
        }
    }
}
