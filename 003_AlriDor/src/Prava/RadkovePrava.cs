/*
 * Builds the row-level rights of one person, identified by personal number, for one or more dates:
 * which employees, employment relationships and cost centres that person may see or edit. The
 * constructor clears all sets and chooses a rights type code, from a per-person exception, a
 * system parameter or the profile session value. It then runs the loader for that type (access
 * tables, systemization, organizational structure, Active Directory, evidence field, position
 * codes, stored rights data), and every loader fills the same three sets through shared add
 * helpers. Afterwards the public members only read these sets, either to answer membership checks
 * or to build comma lists and SQL WHERE fragments. NastavPravaProfil stores profile values in
 * session state, where _initPrava and _initPravaViceIco read them back, and then loads the rights
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Sestavy;
using AlriDor.Systemizace;
using AlriDor.Diagnostics;
using System.Text.RegularExpressions;
using AlriDor.Personal;
using AlriDor.OrgStru;
using AlriDor.PracovniMista;

using AlriDor.Ciselniky;

namespace AlriDor.Prava
{
    /// <summary>
    /// Holds one loaded rights set. The constructors and NastavPravaProfil are the only callers
    /// that fill or clear it; all other public members only read it.
    /// </summary>
    public class RadkovePrava
    {
        #region Private

        /// <summary>
        /// Date the rights were loaded for, taken from the first date given to _initPrava and
        /// compared by KontrolaCasovosti.
        /// </summary>
        private DateTime _nacteno;

        /// <summary>
        /// Rights type in effect. It stays NENACTENO after _reset and is assigned from the chosen
        /// type code only when _initPrava finishes.
        /// </summary>
        private RadpravaTyp _typ;
        /// <summary>
        /// With PO_POMERECH, entries keep their employment-relationship number; otherwise the add
        /// helpers drop it and entries are per employee only. Only _initSystemizace sets it, and it
        /// does so before adding anything.
        /// </summary>
        private RadpravaParam _param;
        /// <summary>
        /// _os_cisloAdd checks this list and skips its numbers, while GetPristupnaOscisla appends
        /// them to its comma list.
        /// </summary>
        private List<decimal> _budZmenyList = new List<decimal>(); // v tomto seznamu jsou obsazeny os. ktere nemaji pravo pristupu, ale maji pravo zmenu z pohledu casovace

        // seznam os cisel ke kterym je dan uzivatel opravnen
        private OsCislaStack _osCisla = new OsCislaStack();
        // seznam os. cisel, ktere jsou ve striktnim podrizenu
        private OsCislaStack _osCislaPrime = new OsCislaStack();

        // seznam stredisek ke kterym je uzivatel opravnen
        private HashSet<string> _strediskaList = new HashSet<string>();


        #endregion

        #region Private metody
        private RadkovePrava() { }
        /// <summary>
        /// Returns every field except _nacteno to its empty state. Each initialization runs it
        /// first, so rights of a previous user or profile are not mixed into the new set.
        /// </summary>
        private void _reset()
        {
            _typ = RadpravaTyp.NENACTENO;
            _param = RadpravaParam.NIC;
            _budZmenyList.Clear();
            _strediskaList.Clear();
            _osCisla.Clear();
            _osCislaPrime.Clear();
        }

        /// <summary>
        /// Loads rights from systemization. TypRadPravSystemiz selects the systemization variant
        /// passed to NajdiPodrizeneZam, and RadPravSystemizPomery set to "a" switches to
        /// per-relationship entries. This switch happens before any add, because the add helpers
        /// read Parametr.
        /// </summary>
        private void _initSystemizace(decimal osCislo, DateTime keDni)
        {
            int TypRad = Convert.ToInt32(Parametry.ParametrCti("TypRadPravSystemiz"));  // typ systemizace 1,2 nebo 3

            _param = Parametry.ParametrCti("RadPravSystemizPomery") == "a" ? RadpravaParam.PO_POMERECH : RadpravaParam.NIC;

            List<StrPracPom> vsPodrizeni = new List<StrPracPom>();
            List<string> vsPracStred = new List<string>();
            // Both lists are filled by reference: every subordinate relationship, and the cost
            // centres they work on. The centres are added without loading their staff, because the
            // subordinates are already in the list.
            NajdiPodrizeneZam.get(osCislo, keDni, ref vsPodrizeni, true, ref vsPracStred, true, false, TypRad);

            foreach (StrPracPom par in vsPodrizeni)
            {
                _os_cisloAdd(par.OsCislo, par.CisloPom);
            }
            foreach (string sstr in vsPracStred)
            {
                _strediskoAdd(sstr, false);
            }

            // Direct subordinates come from a second lookup with the direct-only flag set.
            _initPrimePodrizene(osCislo, keDni);
        }

        /// <summary>
        /// Loads subordinates through the Active Directory connection, starting at level 1 so the
        /// person's own reports become direct subordinates.
        /// </summary>
        private void _initActiveDirectory(decimal osCislo, DateTime keDni, RadpravaTyp typ)
        {
            BraneVio.WriteLine("_initActiveDirectory start", "RadkovePrava", osCislo.ToString());

            _nactiPodrizAD(osCislo, 1);
            // Runs only when a deputy attribute is configured. Each person the user deputises for
            // has their subtree loaded at level 1, so that person's reports also count as direct.
            if (!string.IsNullOrEmpty(Globals.ADPripojeni.AttrName_Zastupce))
            {
                foreach (decimal iOs_cislo in Globals.ADPripojeni.KohoZastupuje(osCislo, 0))
                {
                    _nactiPodrizAD(iOs_cislo, 1);
                }
            }

            BraneVio.WriteLine("_initActiveDirectory end", "RadkovePrava", osCislo.ToString());
        }

        /// <summary>
        /// Position-code based rights; all of the work is done in _nactiPodrizRai.
        /// </summary>
        private void _initRBPrava(decimal os_cislo ,DateTime keDni)
        {
            BraneVio.WriteLine("_initRBPrava start", "RadkovePrava", os_cislo.ToString());

            _nactiPodrizRai(os_cislo, keDni);

            BraneVio.WriteLine("_initRBPrava end", "RadkovePrava", os_cislo.ToString());
        }

        /// <summary>
        /// Loads rights from a stored text value. Outside profile mode the rows belong to the user
        /// or to any role the user holds now; in profile mode they belong to the profile kept in
        /// session state. Before each lookup the user name is passed through
        /// SpravaUziv.SparovaniUzivatele together with that table's validity condition.
        /// </summary>
        private void _initPravaViceIco(string user, DateTime keDni)
        {

            string uzivatel = string.Empty;
            List<int?> role_id = new List<int?>();

            ParametryPrikazu paramP = new ParametryPrikazu();
            // Role assignments are checked for validity against the current time, not against
            // keDni.
            string pod = " dat_od<='" + F_DateTime.DateTimeToString17(DateTime.Now) + "' and (dat_do>='" + F_DateTime.DateTimeToString17(DateTime.Now) + "' or dat_do is null) ";


            if (!UzivProfily.ModulProfily())
            {
                string userna = SpravaUziv.SparovaniUzivatele(user, "prv_user_role", "userna", pod);
                paramP.Add(new VelmeZoString("userna", userna));
                role_id = SqlPrikaz.ExecuteScalarList<int?>("SELECT role_id FROM prv_user_role WHERE " + pod + " AND userna = @userna", null, ref paramP);
            }
            else
                role_id = Role_id.OfType<int?>().ToList();


            // The validity condition is rebuilt here for keDni and applies to the rights rows.
            pod = " plati_od <= '" + F_DateTime.DateTimeToString17(keDni) + "' AND ( plati_do >= '" + F_DateTime.DateTimeToString17(keDni) + "' OR plati_do IS NULL )";
            user = SpravaUziv.SparovaniUzivatele(user, "prv_rad_prava", "uzivatel", pod);

            string sql1 = "";

            if (!UzivProfily.ModulProfily())
            {
                sql1 = "SELECT data FROM prv_rad_prava WHERE ( uzivatel = @user";
                paramP.Add(new VelmeZoString("user", user));

                // Each non-null role adds an OR branch with its own parameter, whose value is that
                // role's pseudo user name. The counter also advances for null entries, so roles
                // [5, null, 8] produce @role1 and @role3.
                int i2 = 1;
                foreach (int? RolID in role_id)
                {
                    if (RolID != null)
                    {
                        sql1 += " OR uzivatel = @role" + i2.ToString();
                        paramP.Add(new VelmeZoString("role" + i2.ToString(), "Role č. " + RolID.Value.ToString()));
                    }
                    i2++;
                }
                sql1 += " ) AND " + pod;
            }
            else
            {
                // In profile mode only the profile's rows are read; roles are not used.
                paramP.Add(new VelmeZoInt32("Profil_id", Profil_id));
                sql1 = "SELECT data from prv_profily_prava where id_profilu =@Profil_id AND " + pod;
            }

            IDataReader readerp1 = null;
            try
            {
                readerp1 = SqlPrikaz.ExecuteReader(sql1, paramP);
                while (readerp1.Read())
                {
                    // An empty or null value ends the whole method, so any rows after it are not
                    // processed.
                    string sdata = GetNullOrData.GetBlobString(readerp1, 0);
                    if (string.IsNullOrEmpty(sdata))
                    {
                        return;
                    }

                    // Each comma-separated token is one entry: the first character is its kind and
                    // the rest is the identifier. For "O123,S4500,P2": employee 123 is granted,
                    // cost centre 4500 is granted together with everyone whose home centre it is,
                    // and enterprise 2 is granted. Tokens starting with any other letter are
                    // ignored.
                    Regex r = new Regex(@"[^,]+", RegexOptions.IgnoreCase);
                    foreach (Match m in r.Matches(sdata))
                    {
                        string param = m.Value.Trim();
                        if (param != "")
                        {
                            string typ = param.Substring(0, 1);
                            string id = param.Substring(1, param.Length - 1);
                            if (typ != "" && id != "")
                            {
                                if (typ == "O")
                                {
                                    // An identifier that cannot be converted is skipped, and the
                                    // loop continues.
                                    try
                                    {
                                        decimal os_cislo = Convert.ToDecimal(id);
                                        _os_cisloAdd(os_cislo);
                                    }
                                    catch
                                    {
                                        // pokud se nepodari zjistit os. cislo, pokracujeme dal                                        
                                    }

                                }
                                else if (typ == "S")
                                {
                                    // True, because the centre is granted explicitly, so the
                                    // employees whose home centre it is are granted as well.
                                    _strediskoAdd(id, true);
                                }
                                else if (typ == "P")
                                {
                                    // The enterprise identifier must convert to int; otherwise the
                                    // token is skipped.
                                    try
                                    {
                                        int id_podniku = Convert.ToInt32(id);
                                        _podnikAdd(id_podniku);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }

                }
            }
            finally
            {
                // Closes and disposes the reader on every exit path, including the early return
                // above.
                if (readerp1 != null)
                {
                    if (!readerp1.IsClosed)
                        readerp1.Close();
                    readerp1.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the organizational structure of type "rprava" valid on keDni and grants its
        /// subordinates, its direct subordinates and its subordinate cost centres of osCislo. The
        /// centres are added without their staff.
        /// </summary>
        private void _initOrganizacniStruktura(decimal osCislo, DateTime keDni)
        {
            OrgStruktura os = new OrgStruktura();
            os.InitFromTyp("rprava", keDni);


            foreach (decimal iOs_cislo in os.PodrizeniZamestnanci(osCislo))
            {
                _os_cisloAdd(iOs_cislo);
            }
            foreach (decimal iOs_cislo in os.PrimiPodrizeniZamestnanci(osCislo))
            {
                _os_cisloAddPrime(iOs_cislo);
            }
            foreach (string iStredisko in os.PodrizeneStrediska(osCislo))
            {
                _strediskoAdd(iStredisko, false);
            }


        }

        /// <summary>
        /// Grants every employee who shares a configured field value with the current user.
        /// Evid_udaj must have the form "table.column", because the second part of the split is
        /// required. Only the tables prac_pom, pracovnici and stred are handled; any other table
        /// throws.
        /// </summary>
        private void _initEvidencniPolozka(decimal osCislo, DateTime keDni)
        {
            string evidParam = UzivProfily.Evid_udaj;

            string tabulka = evidParam.Split('.')[0].Trim();
            string polozka = evidParam.Split('.')[1].Trim();

            string sql = "";
            DateTime datum = Globals.AktObdobi;

            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "polozka", DbType.String, polozka);
            SqlPrikaz.AddInParametr(param, "datum", DbType.DateTime, datum);
            // The parameters take Globals.OsCislo and Globals.AktObdobi, not the osCislo and keDni
            // arguments.
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, Globals.OsCislo);

            switch (tabulka)
            {
                case "prac_pom":
                    // prac_pom: employees with a relationship whose column equals that column in
                    // one of the user's relationships. Only relationships not ended before the
                    // period date count, and distinct merges people with several matching
                    // relationships.
                    sql = "select distinct b.os_cislo as os_cislo from pracovnici a, pracovnici b, prac_pom c, prac_pom d where a.os_cislo = @os_cislo and a.os_cislo = c.os_cislo and b.os_cislo = d.os_cislo and c." +
                        polozka + " = d." + polozka + " and (d.datum_ukonc is null or d.datum_ukonc >= @datum)";
                    break;
                case "pracovnici":
                    // pracovnici: employees whose own record has the same column value as the
                    // user's record.
                    sql = "select b.os_cislo as os_cislo from pracovnici a, pracovnici b where a.os_cislo =@os_cislo and a." + polozka + " = b." + polozka;
                    break;
                case "stred":
                    // stred: employees whose home cost centre shares the column value with the
                    // user's home centre.
                    sql = "select b.os_cislo as os_cislo from pracovnici a, pracovnici b, stred c, stred d where a.os_cislo = @os_cislo and a.kmen_str = c.str and b.kmen_str = d.str and c." +
                        polozka + " = d." + polozka;
                    break;

                default:
                    throw new Exception("Řádková práva nelze inicializovat -> V nastavení práv dle evidečního údaje byla zjištěna neobsluhovaná tabulka: " + tabulka);
            }

            using (var reader = SqlPrikaz.ExecuteReader(sql, param))
            {
                while (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    // A NULL number is read as 0 and skipped.
                    if (os_cislo != 0)
                        _os_cisloAdd(os_cislo);
                }
            }

            // Cost centres are then taken from the home centres of everyone granted so far, which
            // includes entries from earlier dates when several dates are loaded.
            foreach (var k in _osCisla.List)
            {
                string str = Pracovnik.KmenStr(k.Os_cislo);
                if (!string.IsNullOrEmpty(str))
                {
                    if (!_strediskaList.Contains(str))
                        _strediskoAdd(str, false);
                }
            }

        }

        /// <summary>
        /// Adds direct subordinates from systemization, keeping relationship numbers when
        /// PO_POMERECH is active. The centre list filled by the lookup is not used.
        /// </summary>
        private void _initPrimePodrizene(decimal osCislo, DateTime keDni)
        {
            List<StrPracPom> vsPrimepodrizeni = new List<StrPracPom>();
            List<string> lstStr = new List<string>();
            int TypRad = Convert.ToInt32(Parametry.ParametrCti("TypRadPravSystemiz"));  // typ systemizace 1,2 nebo 3
            NajdiPodrizeneZam.get(osCislo, keDni, ref vsPrimepodrizeni, true, ref lstStr, true, true, TypRad);

            foreach (StrPracPom par in vsPrimepodrizeni)
            {
                _os_cisloAddPrime(par.OsCislo, par.CisloPom);
            }

        }

        /// <summary>
        /// Finds where a code's trailing zero pairs begin; it returns that prefix length and puts
        /// the prefix in vystup. It expects a 10-character code and tests zero runs of 10, 8, 6, 4
        /// and 2 characters from the left. For "1234000000", offsets 0 and 2 fail, and at offset 4
        /// the rest "000000" matches, so vystup is "1234" and the result is 4. An all-zero code, or
        /// a code without trailing "00", returns 0 with an empty vystup.
        /// </summary>
        private int _get00dvojici(string vstup, out string vystup)
        {
            vystup = "";
            List<string> k = new List<string>();
            for (int s = 5; s > 0; s--) { k.Add(new string('0', s * 2)); }

            for (int s = 0; s < k.Count; s++)
            {
                if (vstup.Substring(s * 2) == k[s])
                {
                    vystup = vstup.Substring(0, s * 2);
                    return s * 2;
                }
            }
            return 0;
        }


        /// <summary>
        /// Walks the Active Directory hierarchy below os_cislo depth first. Each report is granted
        /// and its home cost centre is added without staff; at level 1 the report is also marked
        /// direct.
        /// </summary>
        private void _nactiPodrizAD(decimal os_cislo, int level)
        {

            BraneVio.WriteLine("_nactiPodrizAD start", "RadkovePrava", os_cislo.ToString());

            foreach (decimal OsCislo in Globals.ADPripojeni.PrimiPodrizeni(os_cislo, 0))
            {
                if (level == 1)
                {
                    _os_cisloAddPrime(OsCislo);
                }

                // The home centre comes from a query that embeds the number. An empty result adds
                // no centre.
                string str = SqlPrikaz.ExecuteScalarString("select kmen_str from pracovnici where os_cislo = " + OsCislo.ToString(), "");
                str = str.Trim();
                if (!string.IsNullOrEmpty(str))
                    _strediskoAdd(str, false);  // V tomto pripade se pro zjednoduseni volani pouziva funcke s parametrem, 
                // ten je true jen pokud jde primysh nadrizenych.

                _os_cisloAdd(OsCislo);

                // Recursion goes to deeper levels unless _typ is ACTIVEDIRECTORY_PRIMY. Deeper
                // levels never enter the direct list, because level is then above 1.
                if (_typ != RadpravaTyp.ACTIVEDIRECTORY_PRIMY)
                    _nactiPodrizAD(OsCislo, level + 1);
            }

            BraneVio.WriteLine("_nactiPodrizAD konec", "RadkovePrava", os_cislo.ToString());
        }

        /// <summary>
        /// Derives subordinates from the structure of cost centre and work-place codes. For each
        /// relationship valid on keDni, the non-zero prefix of the work centre selects every
        /// 10-character cost centre that starts with it, and everyone working there on keDni is
        /// granted. A person is also marked direct when their work-place code matches the user's
        /// code, either on the first 10 characters or on the prefix plus everything after the two
        /// characters that follow it.
        /// </summary>
        private void _nactiPodrizRai(decimal os_cislo, DateTime keDni)
        {
            CisStredisko c = new CisStredisko();
            DataTable stred = c.VsechnaPracStrediska(keDni, false);

            // vyber pomery
            foreach (StrPracPom pp in Prac_pom.GetPomery(os_cislo, keDni))
            {
                List<string> lstStr = new List<string>();

                object[] oz;
                // oz receives the values of the requested columns for this relationship.
                Prac_pom.GetPolozky(os_cislo, pp.CisloPom, new string[] { "prac_str" }, keDni, out oz);

                foreach (object pol in oz)
                {
                    // A missing work centre ends the whole method, not only this relationship.
                    if (pol == null || pol == DBNull.Value) return;
                    string sPrac_str = Convert.ToString(pol).Trim();
                    string sPrac_str_CasText = "";
                    int iPocetNul = _get00dvojici(sPrac_str, out sPrac_str_CasText);
                    string sPrac_str_PracMist = "";

                    // oz is reused for the work-place id, but the loop keeps enumerating the array
                    // it started with.
                    Prac_pom.GetPolozky(os_cislo, pp.CisloPom, new string[] { "id_pracmist" }, keDni, out oz);
                    if (oz != null)
                    {
                        if (oz.Length == 0) continue;
                        sPrac_str_PracMist = PracMisto.CisloPM(Convert.ToInt32(oz[0]));
                        // Only work-place codes with "01" from the 11th character onward are used;
                        // all others are skipped.
                        if (sPrac_str_PracMist.Substring(10) != "01") continue;
                    }


                    // A work centre without trailing zero pairs is matched as a whole: the full
                    // code becomes the prefix, with length 10.
                    if ((iPocetNul == 0) && (sPrac_str_PracMist.Substring(10) == "01"))
                    {
                        sPrac_str_CasText = sPrac_str;
                        iPocetNul = 10;
                    }

                    if (iPocetNul == 0 && sPrac_str_CasText == "") continue;

                    // Collects every cost centre whose trimmed code has 10 characters and begins
                    // with the prefix. With prefix "1234" of length 4, both "1234560000" and
                    // "1234000000" match.
                    for (int j = 0; j < stred.Rows.Count; j++)
                    {
                        string dr_stred = stred.Rows[j]["str"].ToString();

                        if (dr_stred.Trim().Length == 10)
                        {
                            if (dr_stred.Substring(0, iPocetNul) == sPrac_str_CasText)
                            {
                                lstStr.Add(dr_stred);
                            }
                        }
                    }
                    foreach (string ddr_stred in lstStr)
                    {
                        // Runs one query per matching centre and returns employees with a
                        // relationship there valid on keDni, together with their work-place code.
                        using (IDataReader reader = SqlPrikaz.ExecuteReader("select A.os_cislo, B.cis_pracmist from prac_pom A, prac_mist B where A.prac_str=" + SqlPrikaz.ValueToString(ddr_stred) +
                            " and A.datum_nastupu<=" + SqlPrikaz.ValueToString(keDni) +  // dat_od
                            " and (A.datum_ukonc>=" + SqlPrikaz.ValueToString(keDni) + " or A.datum_ukonc is null)" +
                            " and A.id_pracmist=B.id_pracmist"))
                        {
                            while (reader.Read())
                            {
                                decimal OsCislo = GetNullOrData.GetDecimal(reader, 0, 0);
                                string sPracMi = GetNullOrData.GetString(reader, 1, "");

                                // Everyone found is granted; the test below decides only whether
                                // they are also marked direct.
                                _os_cisloAdd(OsCislo);
                                // Work-place codes shorter than 12 characters never make a person
                                // direct.
                                if (sPracMi.Length >= 12)
                                    if (sPracMi.Substring(0, 10) == sPrac_str_PracMist.Substring(0, 10) ||
                                        (sPracMi.Substring(0, iPocetNul) == sPrac_str_CasText &&
                                        sPracMi.Substring(iPocetNul + 2) == sPrac_str_PracMist.Substring(iPocetNul + 2)))
                                        _os_cisloAddPrime(OsCislo);
                            }
                            reader.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Direct entries do not pass the _budZmenyList check.
        /// </summary>
        private void _os_cisloAddPrime(decimal oscis)
        {
            _addRadPravaPrime(oscis);
        }

        private void _os_cisloAddPrime(decimal oscis, short? cislo_pom)
        {
            _addRadPravaPrime(oscis, cislo_pom);
        }

        /// <summary>
        /// Grants without a relationship number.
        /// </summary>
        private void _os_cisloAdd(decimal os_cislo)
        {
            _os_cisloAdd(os_cislo, null);
        }

        /// <summary>
        /// Skips employees listed in _budZmenyList, so loaders that use this helper leave them out
        /// of _osCisla.
        /// </summary>
        private void _os_cisloAdd(decimal os_cislo, short? cislo_pom)
        {
            if (_budZmenyList.Contains(os_cislo))
                return;

            _addRadPrava(os_cislo, cislo_pom);
        }

        /// <summary>
        /// Provede inicializaci radkovych prav pro uzivatele. 
        /// </summary>
        /// <param name="uzivatel"></param>
        private bool _initStandardRadkova(string uzivatel, DateTime keDni)
        {

            // Loads rights from the access tables: pristup_prac for employees and pristup_stred
            // for cost centres, both filtered by validity at keDni and by the ViceIco condition.
            // Returns false without loading anything when the name is not a valid database user.
            AlriDor.Obecne.ViceIco VIco = new AlriDor.Obecne.ViceIco();
            // An empty name throws instead of returning false.
            if (string.IsNullOrEmpty(uzivatel))
                throw new ArgumentNullException("uzivatel", "_initStandardRadkova");

            if (!DbPlatforma.IsDbUserOk(uzivatel))
            {
                _typ = RadpravaTyp.NEEXISTIJICI_UZIVATEL;
                return false;
            }

            _typ = RadpravaTyp.STANDARD;
            _nacteno = keDni;

            decimal os_cislo;
            string str;
            string tmp;
            bool _uziv = false;
            // This text form of the time is bound as @cas in the dat_od/dat_do comparisons.
            string time = keDni.ToString("yyyy-MM-dd HHmmss");

            // With zobraz_bud_zm = A, pending timer changes of home cost centre are read first. An
            // employee moving to a centre the user can access is granted now; otherwise the
            // employee goes to _budZmenyList.
            if (Funkce.Parametr_cti.Get("zobraz_bud_zm").ToUpper() == "A")
            {
                // pracovnici, kteri maji byt zobrazeni i kdyz jsou mimo rad.pravo
                tmp = "SELECT A.os_cislo, A.hodnota " +
                    " FROM timer_data A, timer_sez B, pracovnici C " +
                    " WHERE A.id = B.id " +
                    " AND A.plati_od <= " + SqlPrikaz.DateTimeToString(DateTime.Now) +
                    " AND (A.plati_do IS NULL OR A.plati_do >= " + SqlPrikaz.DateTimeToString(keDni) + ") " +
                    " AND A.provedeno = 'n' " +
                    " AND B.tabulka = 'pracovnici' " +
                    " AND B.polozka = 'kmen_str' " +
                    " AND A.os_cislo IS NOT NULL " +
                    " AND A.hodnota IS NOT NULL " +
                    " AND A.os_cislo=C.os_cislo " +
                    " AND " + VIco.Podminka("C");

                using (IDataReader reader = SqlPrikaz.ExecuteReader(tmp))
                {
                    while (reader.Read())
                    {
                        os_cislo = reader.GetDecimal(0);
                        str = reader.GetString(1);
                        if (str == null)
                            str = "";

                        // pokud je pracovnik pro tuto budouci zmenu na strediska uvedenym v pristupu, nezobrazi se ve strome
                        // ale zobrazi se v zadavani a schvalovani zadosti pro hr.
                        ParametryPrikazu parStr = _parametryUzivatel(uzivatel, time);
                        parStr.Add(new VelmeZoString("pristup_str", str));
                        if (_pocet(@"SELECT count(*)
                                     FROM pristup_stred, stred
                                     WHERE pristup_str = @pristup_str
                                     AND uzivatel = @uzivatel
                                     AND pristup_str=stred.str
                                     AND " + VIco.Podminka("stred") +
                                     @" AND dat_od <= @cas
                                     AND (dat_do IS NULL OR dat_do >= @cas)", parStr) > 0)
                        {
                            _os_cisloAdd(os_cislo);
                        }
                        else
                        {
                            _budZmenyList.Add(os_cislo);
                        }
                    }
                    reader.Close();
                }
            }

            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("uzivatel", uzivatel));
            par.Add(new VelmeZo("cas", time));
            tmp = "SELECT pristup_osc " +
                  "  FROM pristup_prac,pracovnici " +
                  "  WHERE uzivatel = @uzivatel " +
                  "  AND pristup = 0 " +
                  "  AND dat_od <= @cas " +
                  "  AND (dat_do IS NULL OR dat_do >= @cas) " +
                  "  AND pracovnici.os_cislo=pristup_prac.pristup_osc " +
                  "  AND " + VIco.Podminka("pracovnici", ref par);

            using (IDataReader reader = SqlPrikaz.ExecuteReader(tmp, ref par))
            {
                // Any valid row with pristup 0 means the user has an explicit list of employees.
                if (reader.Read()) // uzivatel plane nastaven pro jeste jineho pracovika
                    _uziv = true;
                reader.Close();
            }


            // With an explicit list, or for an external user, only listed employees are granted:
            // those with pristup 1, and those with pristup 0 that no other user holds with pristup
            // 1. Otherwise every employee who passes the ViceIco condition is granted.
            if (_uziv || Globals.IsExternalUser)
            {
                ParametryPrikazu par1 = new ParametryPrikazu();
                par1.Add(new VelmeZo("uzivatel", uzivatel));
                par1.Add(new VelmeZo("cas", time));
                tmp = "SELECT DISTINCT pristup_osc " +
                   " FROM pristup_prac, pracovnici " +
                   "  WHERE uzivatel = @uzivatel" +
                   "  AND pristup_prac.pristup_osc = pracovnici.os_cislo AND " + VIco.Podminka("pracovnici", ref par1) +
                   "  AND dat_od <= @cas " +
                   "  AND(dat_do IS NULL " +
                   "  OR dat_do >= @cas)" +
                   "  AND(pristup = 1 " +
                   "      OR(pristup = 0" +
                   "      AND pristup_osc NOT IN" +
                   "           (SELECT DISTINCT pristup_osc" +
                   "           FROM pristup_prac" +
                   "           WHERE NOT uzivatel = @uzivatel" +
                   "           AND pristup = 1" +
                   "           AND dat_od <= @cas" +
                   "           AND(dat_do IS NULL OR dat_do >= @cas))" +
                   "      ))";
                using (IDataReader reader = SqlPrikaz.ExecuteReader(tmp, ref par1))
                {
                    while (reader.Read())
                    {
                        os_cislo = reader.GetDecimal(0);
                        // These rows go straight to _addRadPrava, so _budZmenyList is not checked
                        // for them.
                        _addRadPrava(os_cislo);
                    }
                    reader.Close();
                }
            }
            else
            {
                tmp = "select os_cislo from pracovnici " +
                " WHERE " + VIco.Podminka();

                IDataReader reader = null;
                try
                {
                    reader = SqlPrikaz.ExecuteReader(tmp);
                    while (reader.Read())
                    {
                        os_cislo = reader.GetDecimal(0);
                        _addRadPrava(os_cislo);
                    }

                }
                finally
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
            }



            // pokud v pristu na stredisko je nejake data, pak je doplim do seznamu stredisek
            tmp = "SELECT count(*) " +
                "  FROM pristup_stred,stred " +
                "  WHERE pristup_stred.uzivatel = @uzivatel" +
                "  AND pristup_stred.dat_od <= @cas" +
                "  AND (pristup_stred.dat_do IS NULL OR pristup_stred.dat_do >= @cas)" +
                "  AND pristup_stred.pristup_str IS NOT NULL " +
                "  AND pristup_stred.pristup_str=stred.str " +
                "  AND " + VIco.Podminka("stred");
            // When cost-centre access rows exist, or for an external user, those centres are
            // granted. Then employees whose home centre lies outside them are removed again, so
            // the employee list is narrowed to the granted centres.
            if (_pocet(tmp, _parametryUzivatel(uzivatel, time)) > 0 || Globals.IsExternalUser)
            {
                using (IDataReader reader = SqlPrikaz.ExecuteReader(@"SELECT pristup_str " +
                   "   FROM pristup_stred,stred " +
                   "   WHERE pristup_stred.uzivatel = @uzivatel" +
                   "   AND pristup_stred.dat_od <= @cas" +
                   "   AND (pristup_stred.dat_do IS NULL OR pristup_stred.dat_do >= @cas)" +
                   "   AND pristup_stred.pristup_str IS NOT NULL " +
                   "   AND pristup_stred.pristup_str=stred.str " +
                   "   AND " + VIco.Podminka("stred"), _parametryUzivatel(uzivatel, time)))
                {
                    while (reader.Read())
                    {
                        str = reader.GetString(0);
                        str = str.Trim();
                        _strediskoAdd(str, false);
                    }
                    reader.Close();
                }

                // Takes every centre outside the user's access list and removes its home employees
                // from both lists, including people granted through pristup_prac or the timer
                // step.
                using (IDataReader reader = SqlPrikaz.ExecuteReader(@"SELECT str from stred 
                                                                       where " + VIco.Podminka("stred") + @"
                                                                       and str not in
                                                                       (SELECT pristup_str " +
                      "   FROM pristup_stred,stred " +
                      "   WHERE pristup_stred.uzivatel = @uzivatel" +
                      "   AND pristup_stred.dat_od <= @cas" +
                      "   AND (pristup_stred.dat_do IS NULL OR pristup_stred.dat_do >= @cas)" +
                      "   AND pristup_stred.pristup_str IS NOT NULL " +
                      "   AND pristup_stred.pristup_str=stred.str " +
                      "   AND " + VIco.Podminka("stred") + ")", _parametryUzivatel(uzivatel, time)))
                {
                    while (reader.Read())
                    {
                        str = reader.GetString(0);
                        str = str.Trim();
                        _strRemoveOsCisla(str);
                    }
                    reader.Close();
                }


            }
            else // pokud ne, pak doplnim ze zadanych
            {
                // Without centre access rows, the centres are taken from the home centres of the
                // granted employees.
                foreach (var k in _osCisla.List)
                {
                    string st = Pracovnik.KmenStr(k.Os_cislo);
                    if (!string.IsNullOrEmpty(st))
                    {
                        if (!_strediskaList.Contains(st))
                            _strediskoAdd(st, false);
                    }
                }
            }

            return true;
        }

        private static ParametryPrikazu _parametryUzivatel(string uzivatel, string cas)
        {
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("uzivatel", uzivatel));
            par.Add(new VelmeZo("cas", cas));
            return par;
        }

        /// <summary>
        /// Returns the first column of the first row as int, or 0 when there is no row or the value
        /// is NULL.
        /// </summary>
        private static int _pocet(string sql, ParametryPrikazu par)
        {
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, par))
            {
                if (reader.Read() && !reader.IsDBNull(0))
                    return Convert.ToInt32(reader.GetValue(0));
            }
            return 0;
        }

        /// <summary>
        /// Adds a cost centre only once. A centre already in the set is ignored completely, so a
        /// second call with vcetneOsCisel = true does not load its employees.
        /// </summary>
        private void _strediskoAdd(string stredisko, bool vcetneOsCisel)
        {
            if (_strediskaList.Contains(stredisko))
                return;

            if (vcetneOsCisel)
            {
                decimal os_cislo;
                ParametryPrikazu par = new ParametryPrikazu();
                par.Add(new VelmeZoString("stredisko", stredisko));
                // Loads the employees whose home centre is this one and adds them through
                // _os_cisloAdd, so _budZmenyList applies.
                using (IDataReader reader = SqlPrikaz.ExecuteReader(@"SELECT os_cislo 
                    FROM pracovnici 
                    WHERE kmen_str = @stredisko", par))
                {
                    while (reader.Read())
                    {
                        os_cislo = reader.GetDecimal(0);
                        _os_cisloAdd(os_cislo);
                    }
                    reader.Close();
                }

            }
            _strediskaList.Add(stredisko);
        }

        /// <summary>
        /// Grants every employee of the enterprise and each of their home centres. Those centres
        /// are added with their staff, so employees of other enterprises on the same centres are
        /// granted too.
        /// </summary>
        private void _podnikAdd(int id_podniku)
        {
            // vytvorim DSO pracovniku, kteri maji id_podniku = predany parametr
            using (IDataReader reader = SqlPrikaz.ExecuteReader(@"SELECT os_cislo, kmen_str FROM pracovnici WHERE id_podniku = " +
                SqlPrikaz.ValueToString(id_podniku)))
            {
                while (reader.Read())
                {

                    decimal? os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo");
                    if (os_cislo != null)
                        _os_cisloAdd(os_cislo.Value);

                    string kmen_str = GetNullOrData.GetString(reader, "kmen_str", true);
                    if (kmen_str != null)
                        _strediskoAdd(kmen_str, true);

                }
                reader.Close();
            }

        }

        /// <summary>
        /// Removes every employee whose home centre is the given one from both the full and the
        /// direct list.
        /// </summary>
        private void _strRemoveOsCisla(string stredisko)
        {
            decimal os_cislo;
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZoString("stredisko", stredisko));
            using (IDataReader reader = SqlPrikaz.ExecuteReader(@"SELECT os_cislo 
                    FROM pracovnici 
                    WHERE kmen_str = @stredisko", par))
            {
                while (reader.Read())
                {
                    os_cislo = reader.GetDecimal(0);
                    _os_cisloRemove(os_cislo);
                }
                reader.Close();
            }
        }
        private void _os_cisloRemove(decimal os_cislo)
        {
            _osCisla.Remove(os_cislo);
            _osCislaPrime.Remove(os_cislo);
        }

        private void _os_cisloRemove(decimal os_cislo, short? cislo_pom)
        {
            _osCisla.Remove(os_cislo, cislo_pom);
            _osCislaPrime.Remove(os_cislo, cislo_pom);
        }

        /// <summary>
        /// Without PO_POMERECH the relationship number is dropped, so adding (100, 2) and then
        /// (100, 3) gives two entries for 100, both without a number.
        /// </summary>
        private void _addRadPrava(decimal os_cislo, short? cislo_pom)
        {
            if (Parametr != RadpravaParam.PO_POMERECH)
                cislo_pom = null;

            _osCisla.Add(os_cislo, cislo_pom);
        }


        private void _addRadPrava(decimal os_cislo)
        {
            _addRadPrava(os_cislo, null);
        }

        /// <summary>
        /// Same rule as _addRadPrava, applied to the direct list.
        /// </summary>
        private void _addRadPravaPrime(decimal os_cislo, short? cislo_pom)
        {
            if (Parametr != RadpravaParam.PO_POMERECH)
                cislo_pom = null;

            _osCislaPrime.Add(os_cislo, cislo_pom);
        }

        private void _addRadPravaPrime(decimal os_cislo)
        {
            _addRadPravaPrime(os_cislo, null);
        }


        // keDni lze specifikovat i pro specialni pripad radkovych prav vice IC, kde je 
        // dany uzivatel opravnen pracovat s PP u dvou ruznych IC. v takovem pripade lze 
        // do pole keDni vlozit dva ruzne datumy, kazdy z jednoho obdobi, kazde ic. 
        private void _initPrava(decimal os_cislo, DateTime?[] keDni)
        {
            // -1 means no type has been chosen yet. Outside profile mode a per-person exception
            // takes precedence over the system parameter TypRadPrav.
            int typPrav = -1;

            if (!UzivProfily.ModulProfily())
                typPrav = RadkovePravaVyjimky.Vyjimka(os_cislo);


            if (typPrav == -1)
            {
                string sTypPrav = Parametry.ParametrCti("TypRadPrav");
                // In profile mode the type comes from the session value written by
                // NastavPravaProfil; if that value cannot be read, systemization is used.
                if (UzivProfily.ModulProfily())
                    try
                    {
                        sTypPrav = AlriDor.Obecne.SessionInfo.GetVariable("profily_trp").ToString();
                    }
                    catch
                    {
                        sTypPrav = ((int)RadpravaTyp.SYSTEMIZACE).ToString();
                    }

                if (!string.IsNullOrEmpty(sTypPrav))
                {
                    typPrav = Convert.ToInt32(sTypPrav);
                    // Outside profile mode code 3 becomes 0. Code 0 loads nothing, and OsCislo
                    // then denies everyone except the current user.
                    if (!UzivProfily.ModulProfily() && typPrav == 3)
                        typPrav = 0;
                }
            }

            // jednotlive schvalovatele je mozne testovat na aktualni datum,
            // inicialne se to tyka schvalovani prijeti a storna, ale muze se
            // tat treba jeste rozviji. 
            for (int i = 0; i < keDni.Length; i++)
            {
                if (keDni[i] == null)
                    break;

                if (typPrav != 0)
                {
                    if (typPrav == (int)RadpravaTyp.STANDARD)
                    {
                        string uzivatel = SpravaUziv.UzivatelPodleOsobnihoCisla(os_cislo);
                        _initStandardRadkova(uzivatel, keDni[i].Value);
                        _initPrimePodrizene(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.SYSTEMIZACE)
                    {
                        _initSystemizace(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.VSICHNI)
                    {
                        _initPrimePodrizene(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.ACTIVEDIRECTORY ||
                             typPrav == (int)RadpravaTyp.ACTIVEDIRECTORY_PRIMY)
                    {
                        // Active Directory does not depend on a date, so it is loaded only for the
                        // first date.
                        if (i == 0)
                            _initActiveDirectory(os_cislo, keDni[i].Value, (RadpravaTyp)typPrav);
                    }

                    else if (typPrav == (int)RadpravaTyp.RB)
                    {
                        _initRBPrava(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.VICE_ICO)
                    {
                        string uzivatel = SpravaUziv.UzivatelPodleOsobnihoCisla(os_cislo);
                        _initPravaViceIco(uzivatel, keDni[i].Value);
                        if (!UzivProfily.ModulProfily())
                            _initPrimePodrizene(os_cislo, keDni[i].Value);  // pokud se jde podle ADAM profilu, netreba
                    }
                    else if (typPrav == (int)RadpravaTyp.ORGSTRU)
                    {
                        _initOrganizacniStruktura(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.EVIDENCNI_POLOZ)
                    {
                        _initEvidencniPolozka(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.ALVEBEX)
                    {
                        _initAlvebexPrava(os_cislo, keDni[i].Value);
                    }
                    else if (typPrav == (int)RadpravaTyp.SYSTEMIZACE_PRAC)
                    {
                        _initSystemizace(os_cislo, keDni[i].Value);
                    }
                }

                _initSpeciality(keDni[i].Value);
            }

            // The type is stored only after all loaders have run. The first date must not be null,
            // or .Value throws.
            _typ = (RadpravaTyp)typPrav;
            _nacteno = keDni[0].Value;

        }
        /// <summary>
        /// Alvebex systemization: direct subordinates from the first call become direct entries,
        /// and all subordinates from the second call become ordinary ones. Each contributes the
        /// work centre of its relationship, without that centre's staff, and needs a non-null
        /// Cislo_pom.
        /// </summary>
        private void _initAlvebexPrava(decimal os_cislo, DateTime datum)
        {
            SystemizaceAlvebex onew = new SystemizaceAlvebex();
            var prim = onew.GetPodrizene(new OSC_POMER { Os_cislo = os_cislo }, datum, true, false);
            foreach (var p in prim)
            {
                _os_cisloAddPrime(p.Os_cislo);
                string str = Prac_pom.Get_prac_str(p.Os_cislo, p.Cislo_pom.Value);
                if (!string.IsNullOrEmpty(str))
                    _strediskoAdd(str, false);
            }

            var vichni = onew.GetPodrizene(new OSC_POMER { Os_cislo = os_cislo }, datum, false, false);
            foreach (var p in vichni)
            {
                _os_cisloAdd(p.Os_cislo);
                string str = Prac_pom.Get_prac_str(p.Os_cislo, p.Cislo_pom.Value);
                if (!string.IsNullOrEmpty(str))
                    _strediskoAdd(str, false);
            }
        }
        private void _initSpeciality(DateTime adatum)
        {
        }

        #endregion

        /// <summary>
        /// Logs and skips loading for personal number 0 in the desktop app, in AS, or whenever the
        /// code does not run as the web app. In every other case, including 0 in the web app, the
        /// rights are loaded. A skipped instance keeps type NENACTENO.
        /// </summary>
        public RadkovePrava(decimal os_cislo, DateTime?[] keDni)
        {
            BraneVio.WriteLine("RadkovePrava", "RadkovePrava start", "");
            _reset();

            if (os_cislo == 0 && Globals.IsDesktopApp())
                BraneVio.WriteLine("RadkovePrava", "RadkovePrava se neinicializují os_cislo==0 && Globals.IsKsOleModul()==true", "");
            else if (os_cislo == 0 && Globals.IsAS())
                BraneVio.WriteLine("RadkovePrava", "RadkovePrava se neinicializují os_cislo==0 && Globals.IsAS==true", "");
            else if (os_cislo == 0 && !Globals.IsWebApp())
                BraneVio.WriteLine("RadkovePrava", "RadkovePrava se neinicializují os_cislo==0 && Globals.IsWebApp() == false", "");
            else
            {
                _initPrava(os_cislo, keDni);
                BraneVio.WriteLine("RadkovePrava", "RadkovePrava inicializace provedena", "");
            }

            BraneVio.WriteLine("RadkovePrava", "RadkovePrava konec", "");

        }

        /// <summary>
        /// Single-date form, wrapped in a one-element array.
        /// </summary>
        public RadkovePrava(decimal os_cislo, DateTime keDni)
            : this(os_cislo, new DateTime?[] { keDni })
        { }

        #region Public interface

        public RadpravaTyp TypPrav
        {
            get { return _typ; }
        }

        public RadpravaParam Parametr
        {
            get { return _param; }
        }

        public DateTime Nacteno { get { return _nacteno; } }

        /// <summary>
        /// Profile id kept in session state. NastavPravaProfil sets it and _initPravaViceIco reads
        /// it in profile mode.
        /// </summary>
        public static int Profil_id
        {
            get
            {
                return Convert.ToInt32(Obecne.SessionInfo.GetVariable("profil_id"));
            }
            set
            {
                Obecne.SessionInfo.SetVariable("profil_id", value);
            }
        }

        /// <summary>
        /// Role ids of the active profile, kept in session state. The getter casts the stored
        /// value, so it must be an int array or null.
        /// </summary>
        public static int[] Role_id
        {
            get
            {
                return (int[])Obecne.SessionInfo.GetVariable("role_id_profil");
            }
            set
            {
                Obecne.SessionInfo.SetVariable("role_id_profil", value);
            }
        }


        /// <summary>
        /// Compares only the calendar date with the loaded date; the time of day is ignored.
        /// </summary>
        public bool KontrolaCasovosti(DateTime datum)
        {
            if (datum.Date == _nacteno.Date)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Counts the comma-separated entries. The full list includes _budZmenyList and may repeat
        /// a person who has several relationships, so this counts entries, not distinct people.
        /// </summary>
        public int GetCountPristupnych(bool jenPrime)
        {
            string ppc;

            if (jenPrime)
                ppc = GetPristupnaOscislaPrimych();
            else
                ppc = GetPristupnaOscisla();


            if (string.IsNullOrEmpty(ppc))
                return 0;

            string[] store = ppc.Split(',');
            return store.Length;
        }

        /// <summary>
        /// Returns the same comma list through os_cisla (empty when there is none), together with
        /// its entry count.
        /// </summary>
        public int GetPristupnaOsCisla(ref string os_cisla)
        {
            os_cisla = "";
            string podrizeni = GetPristupnaOscisla();
            if (string.IsNullOrEmpty(podrizeni))
                return 0;

            os_cisla = podrizeni;
            string[] store = podrizeni.Split(',');
            return store.Length;
        }

        /// <summary>
        /// Vrati seznam prava prisutpnych os. cisel oddelenych carkou.
        /// </summary>
        /// <returns></returns>
        public string GetPristupnaOscisla()
        {
            // Numbers from _osCisla, one per entry, followed by the _budZmenyList numbers;
            // duplicates are not removed.
            var s = _osCisla.List.Select(pp => pp.Os_cislo).ToList();
            s.AddRange(_budZmenyList);

            return string.Join(",", s);
        }

        public List<decimal> GetPristupnaOsCislaList()
        {
            // Distinct personal numbers only; _budZmenyList is not included.
            return _osCisla.List.Select(pp => pp.Os_cislo).Distinct().ToList();
        }

        public List<OSC_POMER> GetPristupnePomeryList()
        {
            return _osCisla.List;
        }
        public List<OSC_POMER> GetPristupnePrimePomeryList()
        {
            return _osCislaPrime.List;
        }
        /// <summary>
        /// Builds an OR of per-entry conditions, where an entry with a relationship number also
        /// requires that column. With entries (5, 1) and (7, none), table t and columns oc and cp,
        /// the result is "((t.oc=5 and t.cp=1) or (t.oc=7))". An empty set gives an empty string.
        /// </summary>
        public string GetPristupnePomeryProWhere(string tabulka, string sloupec_os_cislo, string sloupec_cislo_pom)
        {
            if (_osCisla.List.Count == 0)
                return "";

            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            for (int i = 0; i < _osCisla.List.Count; i++)
            {
                OSC_POMER o = _osCisla.List[i];
                sb.Append("(");
                sb.Append(tabulka + "." + sloupec_os_cislo + "=" + o.Os_cislo.ToString());
                if (o.Cislo_pom.HasValue)
                {
                    sb.Append(" and ");
                    sb.Append(tabulka + "." + sloupec_cislo_pom + "=" + o.Cislo_pom.ToString());
                }
                sb.Append(")");

                if (i < _osCisla.List.Count - 1)
                {
                    sb.Append(" or ");
                }

            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Builds an IN condition on distinct numbers, split into IN lists of at most 1000 values
        /// joined by OR. With 1500 numbers the result is "(t.c in (first 1000) or t.c in (remaining
        /// 500))". With no entries it falls back to equality with the current user or the person
        /// that user represents.
        /// </summary>
        public string GetPristupnaOsCislaProWhere(string tabulka, string sloupec_os_cislo)
        {
            if (_osCisla.List.Count == 0)
                return tabulka + "." + sloupec_os_cislo + "=" + Globals.OsCisloAktUserNeboZastupovany.ToString();

            var os_cisla = _osCisla.List.Select(pp => pp.Os_cislo).Distinct().ToList();

            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            sb.Append(tabulka + "." + sloupec_os_cislo + " in (");

            for (int i = 0; i < os_cisla.Count; i++)
            {
                bool allInOne = false;
                sb.Append(os_cisla[i].ToString());

                // A list is closed after every 1000th value and after the last value; a new IN
                // list opens only when more values follow.
                if ((i + 1) % 1000 == 0 || i == os_cisla.Count - 1)
                {
                    sb.Append(")");
                    allInOne = true;
                }
                else
                    sb.Append(",");

                if (allInOne && i < os_cisla.Count - 1)
                {
                    sb.Append(" or " + tabulka + "." + sloupec_os_cislo + " in (");
                }
            }
            // Odebrani posledni carky
            if (sb.ToString().EndsWith(","))
                sb = sb.Remove(sb.Length - 1, 1);

            sb.Append(")");


            return sb.ToString();
        }

        /// <summary>
        /// Adds one OR branch per distinct employee, ANDing in that employee's relationship numbers
        /// when there are any. With 5 having numbers 1 and 2 and 7 having none, roughly " ((a.x=5
        /// AND ( b.y=1 or b.y=2 ))OR(a.x=7) )". An empty set gives " (0=1) ", which matches no row.
        /// </summary>
        public string GetPristupnaOsCislaCislaPomProWhere(string tabulka_os_cislo, string sloupec_os_cislo, string tabulka_cislo_pom, string sloupec_cislo_pom)
        {
            string Where = "";

            var os_cisla = _osCisla.List.Select(pp => pp.Os_cislo).Distinct().ToList();

            if (os_cisla.Count == 0)
                return " (0=1) ";


            Where = " (";

            foreach (decimal os in os_cisla)
            {
                string wherePr = GetPristupnaCislaPomWhere(os, tabulka_cislo_pom, sloupec_cislo_pom);
                // The " ( 0=0 ) " answer means no relationship restriction, so the branch tests
                // only the employee.
                wherePr = wherePr.Contains("0=0") ? "" : " AND" + wherePr;

                Where += string.Format("({0}.{1}={2}{3})OR", tabulka_os_cislo, sloupec_os_cislo, os, wherePr);

            }


            // Cuts the "OR" left after the last branch.
            Where = Where.Substring(0, Where.Length - 2);

            Where += " )";

            return Where;
        }

        /// <summary>
        /// Returns only this employee's entries that carry a number; the list is empty when the set
        /// was loaded without PO_POMERECH.
        /// </summary>
        public List<short> GetPristupnaCislaPom(decimal os_cislo)
        {
            return _osCisla.List.Where(par => par.Os_cislo == os_cislo && par.Cislo_pom.HasValue).Select(sl => sl.Cislo_pom.Value).ToList();
        }

        /// <summary>
        /// ORs the employee's relationship numbers, giving " ( t.c=1  or  t.c=2 ) ". With no
        /// numbers the result is " ( 0=0 ) ", which is always true.
        /// </summary>
        public string GetPristupnaCislaPomWhere(decimal os_cislo, string tabulka, string sloupec)
        {
            string Where = "";

            System.Collections.Generic.List<Int16> cislaPom = GetPristupnaCislaPom(os_cislo);

            if (cislaPom.Count == 0)
                return " ( 0=0 ) ";


            Where = " ( ";

            for (int i = 0; i < cislaPom.Count; i++)
            {
                {
                    Where += string.Format(" {0}.{1}={2} ", tabulka, sloupec, cislaPom[i]);

                    if (i < cislaPom.Count - 1)
                        Where += " or ";
                }
            }

            Where += " ) ";

            return Where;
        }

        public string GetPristupnaCislaPomWhere(decimal os_cislo)
        {
            // Defaults to prac_pom.cislo_pom.
            return GetPristupnaCislaPomWhere(os_cislo, "prac_pom", "cislo_pom");
        }


        public string GetPristupnaOscislaPrimych()
        {
            // Comma list of the direct entries in order, without removing duplicates.
            return string.Join(",", _osCislaPrime.List.Select(pp => pp.Os_cislo).ToList());
        }

        public List<OSC_POMER> PrimeList
        {
            get { return _osCislaPrime.List; }
        }

        public List<decimal> GetPristupnaOscislaPrimychList(decimal? removeOsCislo)
        {
            // Returns a new list of the direct numbers. removeOsCislo drops only its first
            // occurrence, as List.Remove does.
            List<decimal> ret = new List<decimal>(_osCislaPrime.List.Select(pp => pp.Os_cislo).ToList());
            if (removeOsCislo.HasValue)
                ret.Remove(removeOsCislo.Value);
            return ret;
        }


        /// <summary>
        /// Vrati zda dany os. cislo muze editovat 
        /// </summary>
        /// <param name="osCislo">Rodne cislo</param>
        /// <returns></returns>
        public bool OsCislo(decimal osCislo, bool jenPrime)
        {
            // Passes no relationship number; the three-argument overload makes the decision.
            return OsCislo(osCislo, null, jenPrime);
        }

        public bool OsCislo(decimal osCislo, short cislo_pom)
        {
            // Uses the global direct-only setting.
            return OsCislo(osCislo, cislo_pom, Globals.JenPrimiPodrizeni);
        }

        /// <summary>
        /// Decides access for one employee, optionally one relationship. The relationship number is
        /// kept only for systemization with PO_POMERECH. The checks then run in this order:
        /// excluded persons are denied when exclusion is enabled, the current user is always
        /// allowed, VSICHNI allows everyone unless only direct subordinates are asked for, unloaded
        /// or invalid types deny, and finally the direct list alone or both lists are searched.
        /// </summary>
        public bool OsCislo(decimal osCislo, short? cislo_pom, bool jenPrime)
        {
            BraneVio.WriteLine("RadkovePrava", "OsCislo start", osCislo.ToString());

            // nema smysl se zabyvat cislem pomeru pokud nedelame radkova prava posystemizaci
            // NEBO both pokud by to i delalo, pokud prisel napr. jen osCislo, nebude radkova prava omezena jen
            // na jeh primarni pomer
            if (TypPrav != RadpravaTyp.SYSTEMIZACE)
                cislo_pom = null;


            if (Parametr == RadpravaParam.PO_POMERECH)
            {
                if (!cislo_pom.HasValue)
                {
                    // With RadPravSysPomHL = a and no number given, the employee's relationship
                    // valid today is used, so only an entry for that relationship grants access.
                    if (Parametry.ParametrCti("RadPravSysPomHL") == "a")
                    {
                        short cp;
                        if (Prac_pom.Platny_Pomer_Den(osCislo, DateTime.Now.Date, out cp))
                            cislo_pom = cp;
                    }
                }


            }
            else
                cislo_pom = null;



            // This runs before the current-user rule, so an excluded person is denied even access
            // to their own record.
            if (Globals.VyjmoutMimoevStav && Mimoevidence(osCislo, cislo_pom))
                return false;

            if (osCislo == Globals.OsCisloAktUser)
            {
                // vzdy je pristupny akt. nasatveny pracovnik
                BraneVio.WriteLine("RadkovePrava", "OsCisloAktUser", osCislo.ToString());
                return true;
            }
            else
            {
                if (!jenPrime && TypPrav == RadpravaTyp.VSICHNI)
                {
                    // vzdy pristupni vsichni
                    BraneVio.WriteLine("RadkovePrava", "RadpravaTyp.VSICHNI", osCislo.ToString());
                    return true;
                }
                else
                {
                    if (TypPrav == RadpravaTyp.NEEXISTIJICI_UZIVATEL ||
                        TypPrav == 0 ||
                        TypPrav == RadpravaTyp.CHYBA)
                    {
                        // zpravidla pri spusteni casovace, kdy jde pouze o generovani validito
                        BraneVio.WriteLine("RadkovePrava", "Neplatny uzivatel / prava nejsou nactena", osCislo.ToString());
                        return false;
                    }

                    // With jenPrime only _osCislaPrime is searched, and without a relationship
                    // number any entry for the employee matches.
                    if (jenPrime)
                    {
                        // je do prav nactena osCislo PRESNE s cislem pomeru
                        if (!cislo_pom.HasValue)
                            return _osCislaPrime.Contains(osCislo);


                        if (_osCislaPrime.Contains(osCislo, cislo_pom))
                        {
                            BraneVio.WriteLine("RadkovePrava", "primy podrizeny", osCislo.ToString());
                            return true;
                        }

                    }
                    else
                    {
                        // Either list grants access, so a direct subordinate missing from _osCisla
                        // is still allowed.
                        if (!cislo_pom.HasValue)
                            return _osCisla.Contains(osCislo) || _osCislaPrime.Contains(osCislo);

                        if (_osCisla.Contains(osCislo, cislo_pom) || _osCislaPrime.Contains(osCislo, cislo_pom))
                        {
                            // je do prav nactena osCislo PRESNE s cislem pomeru
                            BraneVio.WriteLine("RadkovePrava", "podrizeny", osCislo.ToString());
                            return true;
                        }
                    }
                }
            }

            BraneVio.WriteLine("RadkovePrava", "OsCislo konec", osCislo.ToString());
            return false;
        }

        /// <summary>
        /// Looks the person up in a list of relationships out of evidence today, built from the
        /// mn001 report definition with both dates set to today. The list is cached under one
        /// shared key until CacheInfo's absolute limit passes, and every instance reuses it until
        /// then. Without a number, any relationship of the person matches.
        /// </summary>
        public bool Mimoevidence(decimal os_cislo, short? cislo_pom)
        {
            List<OSC_POMER> ret = CacheInfo.GetItemFromCache("mimoev_stav") as List<OSC_POMER>;
            if (ret == null)
            {
                ret = new List<OSC_POMER>();

                // dostane datatable ktery obsahuje os. cisla(DECIMAL) a  % 1:n  cisla pomeru(SHORT)
                DefSestavy_mn001 def = new DefSestavy_mn001();

                DataTable dt = def.Retrieve(null, DateTime.Now.Date, DateTime.Now.Date, true);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    OSC_POMER newizer = new OSC_POMER();
                    newizer.Os_cislo = Convert.ToDecimal(dt.Rows[i]["os_cislo"]);
                    if (Parametr != RadpravaParam.PO_POMERECH)
                        cislo_pom = null;

                    newizer.Cislo_pom = Convert.ToInt16(dt.Rows[i]["cislo_pom"]);
                    ret.Add(newizer);
                }

                CacheInfo.AddItemToCache("mimoev_stav",
                        ret, DateTime.Now.AddMinutes(CacheInfo.GetAbsoluteLimit), System.Web.Caching.CacheItemPriority.Normal);
            }

            // zda je zadany nalezen v tomto seznamu
            if (!cislo_pom.HasValue)
                return ret.Any(item => item.Os_cislo == os_cislo);
            else
                return ret.Any(item => item.Os_cislo == os_cislo && item.Cislo_pom == cislo_pom);
        }

        public bool Mimoevidence(decimal os_cislo)
        {
            // Any relationship of the person matches.
            return Mimoevidence(os_cislo, null);
        }


        /// <summary>
        /// Vrati zda dany os. cislo muze editovat aktualne nastavene pracoviste
        /// </summary>
        /// <param name="osCislo">Rodne cislo</param>
        /// <returns></returns>
        public bool OsCislo(decimal osCislo)
        {
            // Uses the global direct-only setting.
            return OsCislo(osCislo, Globals.JenPrimiPodrizeni);
        }

        /// <summary>
        /// Cost-centre check. VSICHNI, certain named customers combined with systemization or RB,
        /// and the parameter PravaStrediska = n all allow every centre. Otherwise an empty code is
        /// denied, and any other code must be in the loaded centre set after trimming.
        /// </summary>
        public bool Stredisko(string stred)
        {
            // pokud jde o vsichni pak je vzdy pristup na vsechna strediska
            if (TypPrav == RadpravaTyp.VSICHNI)
                return true;

            //test pro DALMEVIK
            if (TypPrav == RadpravaTyp.SYSTEMIZACE && Zakaznik.IsCurrent("DALMEVIK"))
                return true;

            if (TypPrav == RadpravaTyp.SYSTEMIZACE && Zakaznik.IsCurrent("SYLAVO GROUP"))
                return true;

            if (TypPrav == RadpravaTyp.RB && Zakaznik.IsCurrent("DALRANIA"))
                return true;

            if (Parametry.ParametrCti("PravaStrediska") == "n")
                return true;

            if (string.IsNullOrEmpty(stred))
                return false;


            stred = stred.Trim();
            // pokud je stredisko v seznamu pak
            // je pristupne
            if (_strediskaList.Contains(stred))
                return true;


            // jinak neni pristupne
            return false;
        }


        public bool Pravo(decimal os_cislo, string stred)
        {
            // pokud jde o vsichni pak je vzdy pristup na vsechna os. cisla
            // pokud jde o pracovnika v seznamu pak je take pristupny
            return OsCislo(os_cislo);
        }

        public bool Pravo(decimal os_cislo, short cislo_pom, string stred)
        {
            // pokud jde o vsichni pak je vzdy pristup na vsechna os. cisla
            // pokud jde o pracovnika v seznamu pak je take pristupny
            return OsCislo(os_cislo, cislo_pom, Globals.JenPrimiPodrizeni);
        }

        public bool Pravo(decimal os_cislo, string stred, bool jenPrime)
        {
            // pokud jde o vsichni pak je vzdy pristup na vsechna os. cisla
            // pokud jde o pracovnika v seznamu pak je take pristupny
            return OsCislo(os_cislo, jenPrime);
        }
        public bool Pravo(decimal os_cislo, short cislo_pom, string stred, bool jenPrime)
        {
            // pokud jde o vsichni pak je vzdy pristup na vsechna os. cisla
            // pokud jde o pracovnika v seznamu pak je take pristupny
            return OsCislo(os_cislo, cislo_pom, jenPrime);
        }
        #endregion

        /// <summary>
        /// Display name for a rights type code; any code without a name gives an empty string.
        /// </summary>
        public static string TypPravText(int cislo)
        {
            if (cislo == 1)
                return "Standardní";
            if (cislo == 2)
                return "Systemizace";
            if (cislo == 3)
                return "Všichni";
            if (cislo == 4)
                return "Active Directory";
            if (cislo == 104)
                return "AD jen přímý podřízení";
            if (cislo == 5)
                return "Seznam";
            if (cislo == 6)
                return "Organizační struktura";
            if (cislo == 102)
                return "Systemizace dle prac. místa";

            return "";
        }

        /// <summary>
        /// True when at least one granted entry belongs to someone other than the current user.
        /// Outside profile mode it is also true when the global Globals.RadkovePrava instance has
        /// type VSICHNI, whatever this instance holds.
        /// </summary>
        public bool PodrizExists()
        {
            if (!UzivProfily.ModulProfily() && Globals.RadkovePrava.TypPrav == RadpravaTyp.VSICHNI)
                return true;

            if (_osCisla.List.Count > 0)
                return _osCisla.List.Where(item => item.Os_cislo != Globals.OsCisloAktUser).Count() > 0;

            return false;
        }
        /// <summary>
        /// Same test on the direct list, without the VSICHNI shortcut.
        /// </summary>
        public bool PodrizPrimyExists()
        {
            if (_osCislaPrime.List.Count > 0)
                return _osCislaPrime.List.Where(item => item.Os_cislo != Globals.OsCisloAktUser).Count() > 0;

            return false;
        }

        /// <summary>
        /// Reloads the rights for a profile. The profile's type code is mapped to an internal type
        /// code and stored in session state together with the role ids and the profile id, where
        /// _initPrava reads it back. For example, typ_prav 21 stores ORGSTRU as text, so the
        /// organizational-structure loader runs. Outside profile mode it returns false and changes
        /// nothing.
        /// </summary>
        public bool NastavPravaProfil(decimal os_cislo, int typ_prav, DateTime?[] keDni, int[] role_id, int id_profilu)
        {
            if (UzivProfily.ModulProfily())
            {
                BraneVio.WriteLine("RadkovePrava", "RadkovePrava start", "");
                // Clears every set except _nacteno first, so the profile's rights replace the
                // previous ones.
                _reset();
                int profily_trp = -1;

                switch (typ_prav)
                {
                    case 0: // \"uzivatel\"); 
                        profily_trp = 0;
                        break;
                    case 1:
                        profily_trp = (int)RadpravaTyp.VICE_ICO;  //(\"RP standard profil\"); 
                        break;
                    case 11:
                        profily_trp = 2; //(\"RP systemizace profil\"); 
                        break;
                    case 21:
                        profily_trp = (int)RadpravaTyp.ORGSTRU; //(\"RP org. strukt. profil\"); 
                        break;
                    case 31:
                        profily_trp = (int)RadpravaTyp.ACTIVEDIRECTORY;  //(\"RP Active Directory profil\"); 
                        break;
                    case 99:
                        // 99 stores 3, which stays 3 because the 3-to-0 conversion in _initPrava
                        // applies only outside profile mode.
                        profily_trp = 3;
                        break;
                    case 15:
                        profily_trp = 102; //(\"RP systemizace dle prac. místa");  
                        break;
                    case 5:
                        profily_trp = (int)RadpravaTyp.EVIDENCNI_POLOZ;    // (\"RP Evid. polozka");  
                        break;
                    default:
                        // An unknown code reloads with whatever type is already in session, then
                        // reports false.
                        _initPrava(os_cislo, keDni);
                        return false;
                }

                Role_id = role_id;
                Profil_id = id_profilu;
                // Must be written before _initPrava, which reads profily_trp.
                AlriDor.Obecne.SessionInfo.SetVariable("profily_trp", profily_trp.ToString()); // vypnuti v profilech

                _initPrava(os_cislo, keDni);
                return true;
            }

            return false;
        }
    }
}
