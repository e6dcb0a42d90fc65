using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AlriDor.Data;
using AlriDor.Ciselniky;
using System.Data;

namespace AlriDor.OrgStru
{
    /// <summary>
    /// Slouzi k identifikaci organizacni struktury na zaklade kodu nebo id_orgstru.
    /// </summary>
    public class OrgStruktura
    {
        private int _id;
        private string _kod = null;
        private string _nazev = null;
        private int _ostra = 0;
        private DateTime? _datumOd = null;
        private DateTime? _datumDo = null;

        /// <summary>
        /// Vraci informaci o tom, zda je zprovozněna organizační struktura
        /// </summary>
        public static bool Zapnuta
        {
            get
            {
                bool existujeOstra = IsOstraExist(DateTime.Now.Date);
                // Both conditions must hold: the current customer is one of the three listed
                // codes, and a live structure is valid today.
                return (Zakaznik.IsCurrent("MELRETIA") || Zakaznik.IsCurrent("TALTANO") || Zakaznik.IsCurrent("ALVEVAN"))
                    && existujeOstra;
            }
        }

        /// <summary>
        /// Vraci true, pokud ke dni existuje ostrá organizační struktura.
        /// </summary>
        /// <param name="keDni"></param>
        /// <returns></returns>
        public static bool IsOstraExist(DateTime keDni)
        {
            // A structure counts as valid on keDni when its open-ended bounds (null) or its
            // inclusive bounds cover that day, and only live ones (ostra = 1) are counted.
            string sql = "select count(*)  from org_stru where" +
                  " (datum_od is null or datum_od <= " + SqlPrikaz.ValueToString(keDni) + ")" +
                  " and (datum_do is null or datum_do >= " + SqlPrikaz.ValueToString(keDni) + ")" +
                  " and ostra = 1";
            int pocet = 0;
            // The cache key does not contain keDni. While the entry lives, a call for any date
            // gets the count cached by whichever date was asked first.
            object cache = CacheInfo.GetItemFromCache("IsOstraExist_Orgstru");
            if (cache != null)
            {
                pocet = (int)cache;
            }
            else
            {
                // The 0 passed here is the fallback when the query gives no value, so in that case
                // the method reports false.
                pocet = SqlPrikaz.ExecuteScalarInt32(sql, 0);
                CacheInfo.AddItemToCache("IsOstraExist_Orgstru", pocet, 1, System.Web.Caching.CacheItemPriority.Normal);
            }

            return pocet > 0;
        }

        /// <summary>
        /// Vraci ID aktualni organizacni struktury.
        /// </summary>
        /// <param name="kodOs">Kód organizační struktury</param>
        /// <param name="keDni"></param>
        /// <returns></returns>
        public static int GetIdOs(string kodOs, DateTime keDni)
        {
            // -1 is the "not found" value for an empty code and, through the scalar default, for a
            // code with no live structure on that day.
            int orgStru = -1;
            if (String.IsNullOrEmpty(kodOs))
            {
                return orgStru;
            }
            orgStru = SqlPrikaz.ExecuteScalarInt32(
                "select id from org_stru where" +
                " (datum_od is null or datum_od <= " + SqlPrikaz.ValueToString(keDni) + ")" +
                " and (datum_do is null or datum_do >= " + SqlPrikaz.ValueToString(keDni) + ")" +
                " and ostra = 1 and kod = " + SqlPrikaz.ValueToString(kodOs), -1);
            return orgStru;
        }

        /// <summary>
        /// Vraci ID aktualni organizacni struktury.
        /// </summary>
        /// <param name="kodOs">Kód organizační struktury</param>
        /// <returns></returns>
        public static int GetIdOs(string kodOs)
        {
            // Uses today's date without a time part, so structures whose datum_do is today still
            // match.
            return GetIdOs(kodOs, DateTime.Now.Date);
        }

        /// <summary>
        /// Vrací datovou tabulku ve formátu id, kod, nazev  s organizačními strukturami
        /// které platí v rámci předaného dne
        /// </summary>
        /// <param name="keDni"></param>
        /// <param name="addEmtpyRow"></param>
        /// <returns></returns>
        public static DataTable SeznamStruktur(DateTime keDni, bool addEmtpyRow)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("id", typeof(int));
            tbl.Columns.Add("kod", typeof(string));
            tbl.Columns.Add("nazev", typeof(string));
            tbl.Columns.Add("datum_od", typeof(DateTime));
            tbl.Columns.Add("datum_do", typeof(DateTime));
            if (addEmtpyRow)
            {
                // The empty row goes in before the data rows, so it is always the first row, with
                // DBNull in every column.
                tbl.Rows.Add();
            }


            using (IDataReader reader = SqlPrikaz.ExecuteReader(@"select id, kod, nazev, datum_od, datum_do from org_stru where" +
                " (datum_od is null or datum_od <= " + SqlPrikaz.ValueToString(keDni) + ")" +
                " and (datum_do is null or datum_do >= " + SqlPrikaz.ValueToString(keDni) + ")" +
                " and ostra=1", null))
            {
                while (reader.Read())
                {
                    DataRow row = tbl.Rows.Add();
                    row["id"] = GetNullOrData.GetInt32(reader, "id");
                    // GetString on a null kod would make Trim throw, so kod is expected to be
                    // non-null in valid structures.
                    row["kod"] = GetNullOrData.GetString(reader, "kod").Trim();
                    row["nazev"] = GetNullOrData.GetDbString(reader, "nazev");
                    row["datum_od"] = GetNullOrData.GetDbDateTime(reader, "datum_od");
                    row["datum_do"] = GetNullOrData.GetDbDateTime(reader, "datum_do");
                }
            }

            return tbl;
        }

        /// <summary>
        /// Id organizační struktury
        /// </summary>
        public int ID
        {
            get { return _id; }
        }

        /// <summary>
        /// Kód organizační struktury
        /// </summary>
        /// <returns></returns>
        public string Kod
        {
            get { return _kod; }
        }

        /// <summary>
        /// Název organizační struktury
        /// </summary>
        public string Nazev
        {
            get { return _nazev; }
        }

        /// <summary>
        /// Je organizační struktura ostrá.
        /// </summary>
        public bool JeOstra
        {
            get { return _ostra == 1; }
        }

        /// <summary>
        /// Platí organizační struktura od nebo null
        /// </summary>
        public DateTime? PlatiOd
        {
            get { return _datumOd; }
        }

        /// <summary>
        /// Platí organizační struktura do nebo null
        /// </summary>
        public DateTime? PlatiDo
        {
            get { return _datumDo; }
        }

        /// <summary>
        /// Doinicializuje objekt metadat identifikován odpovídajícím id_orgstru
        /// </summary>
        private bool LoadOrgStru(int id)
        {
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                        "select kod, nazev, ostra, datum_od, datum_do from org_stru where id = " + id.ToString(), null))
            {
                if (reader.Read())
                {
                    _id = id;
                    _kod = GetNullOrData.GetString(reader, "kod");
                    // Codes and names are trimmed, so callers can compare them without extra
                    // padding.
                    if (_kod != null) _kod = _kod.Trim();
                    _nazev = GetNullOrData.GetString(reader, "nazev");
                    if (_nazev != null) _nazev = _nazev.Trim();
                    // A null ostra reads as 0, so such a structure is reported as not live.
                    _ostra = (short)GetNullOrData.GetInt16(reader, "ostra", 0);
                    _datumOd = GetNullOrData.GetDateTime(reader, "datum_od");
                    _datumDo = GetNullOrData.GetDateTime(reader, "datum_do");
                    return true;
                }
                else
                {
                    // On a miss the id is still stored while code, name and dates stay as they
                    // were. Check the return value before using the other properties.
                    _id = id;
                    return false;
                }
            }
        }

        /// <summary>
        /// Doinicializuje objekt identifikován odpovídajícím id_orgstru
        /// </summary>
        public bool Init(int id)
        {
            return LoadOrgStru(id);
        }

        public bool Init(string kod, DateTime keDni)
        {
            // The code goes through the input checker with a 10-character limit before it is put
            // into SQL.
            kod = Security.InputChecker.Text(kod, 10, "kod");
            // Unlike GetIdOs, this lookup does not filter on ostra, so it can pick a non-live
            // structure. A miss yields -1, and loading id -1 returns false.
            int idOrgStru = SqlPrikaz.ExecuteScalar<int>(
                    "select id from org_stru where kod = " + SqlPrikaz.ValueToString(kod) + " and " +
                    "(datum_od is null or datum_od <= " + SqlPrikaz.ValueToString(keDni) + ") and " +
                    "(datum_do is null or datum_do >= " + SqlPrikaz.ValueToString(keDni) + ")", -1);
            return LoadOrgStru(idOrgStru);
        }

        public bool InitFromTyp(string typOS, DateTime keDni)
        {
            string parametrKod = string.Empty;

            // Maps the short type name to the extended parameter that holds the code of the
            // structure to use. An unknown type throws rather than falling back.
            switch (typOS)
            {
                case "stred":
                    parametrKod = "os_stred";
                    break;
                case "rprava":
                    parametrKod = "os_rprava";
                    break;
                case "pm":
                    parametrKod = "os_pm";
                    break;
                case "naklstru":
                    parametrKod = "os_naklstru";
                    break;
                default:
                    throw new Exceptions.NoticeException("Neznámý typ organizační struktury: " + typOS);
            }

            string kod = Funkce.Parametr_cti.Get(parametrKod);
            // An unset parameter throws, so a missing configuration is never taken as "no
            // structure".
            if (string.IsNullOrEmpty(kod))
            {
                throw new Exceptions.NoticeException(String.Format("Hodnota rozšiřujícího parametru {0} není vyplněna.", parametrKod));
            }
            return this.Init(kod, keDni);
        }

        /// <summary>
        /// Vrátí systémový typ org. jednotky
        /// </summary>
        /// <param name="idOj"></param>
        /// <returns></returns>
        public OrgJednTyp GetOjSysTyp(int idOj)
        {
            // A unit that is not in this structure reads as 0, and is cast to the enum as such.
            // Callers that pass -1 get that value.
            int sysTyp = SqlPrikaz.ExecuteScalar<int>(
                        "select sys_typ from org_jedn where" +
                        " id_orgstru = " + this._id.ToString() +
                        " and id = " + idOj.ToString(), 0);
            return (OrgJednTyp)sysTyp;
        }

        public static string GetOjSysTypPopisek(OrgJednTyp typ)
        {
            switch (typ)
            {
                case OrgJednTyp.OsobniCislo:
                    return "Zaměstnanec";
                case OrgJednTyp.OrganizacniJednotka:
                    return "Org. jednotka";
                case OrgJednTyp.PracMisto:
                    return "Pracovní místo";
                case OrgJednTyp.Stredisko:
                    return "Středisko";
                case OrgJednTyp.Kontejner:
                    return "Kontejner";
                default:
                    return "Nespecifikováno";
            }
        }

        /// <summary>
        /// Vrací Kód org jednotky
        /// </summary>
        /// <param name="idOj"></param>
        /// <returns></returns>
        public string GetOjKod(int idOj)
        {
            string kod = SqlPrikaz.ExecuteScalar<string>(
                        "select kod from org_jedn where" +
                        " id_orgstru = " + this._id.ToString() +
                        " and id = " + idOj.ToString());
            // Returns null when the unit is not in this structure. Otherwise the code is trimmed.
            if (kod == null) return kod;
            return kod.Trim();
        }


        /// <summary>
        /// Vrací id org jedntky která má konkrétní kód a typ
        /// </summary>
        /// <param name="kod"></param>
        /// <param name="typ"></param>
        /// <returns></returns>
        public int GetOjId(string kod, OrgJednTyp typ)
        {
            // The same 10-character check as in Init. Employee units use the personal number as
            // their code, so that number must fit in 10 characters.
            kod = Security.InputChecker.Text(kod, 10, "kod");
            return SqlPrikaz.ExecuteScalar<int>(
                        "select id from org_jedn where" +
                        " id_orgstru = " + this._id.ToString() +
                        " and kod = " + SqlPrikaz.ValueToString(kod) + " and sys_typ = " + ((int)typ).ToString(), -1);
        }

        /// <summary>
        /// Vrací seznam ID organizačních jednotek viz struktura, které jsou na nejvyšší 
        /// úrovni ve stromu a nemají nadřízené jednotky
        /// </summary>
        /// <returns></returns>
        public int[] Roots()
        {
            List<int> data = new List<int>();

            // Roots are the units with no superior, returned in poradi order.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                "select id, poradi from org_jedn where" +
                " id_nadrizene is null" +
                " and id_orgstru = " + SqlPrikaz.ValueToString(this.ID) +
                " order by poradi", null))
            {
                while (reader.Read())
                {
                    int val = GetNullOrData.GetInt32(reader, 0, -1);
                    if (val != -1)
                    {
                        data.Add(val);
                    }
                }
                reader.Close();
            }

            return data.ToArray();
        }

        /// <summary>
        /// vrací id org jednotky, která je nadřízená org jednotce předaného ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int Parent(int id)
        {
            // Returns -1 both for a root unit (whose null superior falls back to the default) and
            // for an id not in this structure.
            return SqlPrikaz.ExecuteScalar<int>(
                        "select id_nadrizene from org_jedn where" +
                        " id = " + SqlPrikaz.ValueToString(id) +
                        " and id_orgstru = " + SqlPrikaz.ValueToString(this.ID), -1);
        }

        /// <summary>
        /// Vrací id nejbližší nadřízené org jednotky daného systémového typu
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <param name="hledanyTyp"></param>
        /// <returns></returns>
        public int Ancestor(int vychoziId, OrgJednTyp hledanyTyp)
        {
            // Walks upward one query per level and skips the starting unit itself. Returns -1 when
            // no ancestor has the wanted type.
            int id_parent = this.Parent(vychoziId);
            while (id_parent != -1)
            {
                int id_act = id_parent;
                OrgJednTyp SysTyp = this.GetOjSysTyp(id_act);
                if (SysTyp == hledanyTyp)
                {
                    return id_parent;
                }
                id_parent = this.Parent(id_act);
            }
            return id_parent;
        }

        /// <summary>
        /// Vrací seznam org jednotek, které jsou vykší ve stromu ozačních jednotek, než org jednotka předaného ID
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <returns></returns>
        public int[] Ancestors(int vychoziId)
        {
            List<int> data = new List<int>();

            // The result is ordered from the nearest superior up to the root.
            int id_parent = this.Parent(vychoziId);
            while (id_parent != -1)
            {
                int id_act = id_parent;
                data.Add(id_act);
                id_parent = this.Parent(id_act);
            }
            return data.ToArray();
        }

        /// <summary>
        /// Vrací seznam org jednotek, které jsou výpshe ve stromu org jepdnotek, než org jednotka 
        /// předaného ID a mají daný systémový typ
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <param name="hledanyTyp"></param>
        /// <returns></returns>
        public int[] Ancestors(int vychoziId, OrgJednTyp hledanyTyp)
        {
            List<int> data = new List<int>();

            int id_parent = this.Parent(vychoziId);
            while (id_parent != -1)
            {
                int id_act = id_parent;
                OrgJednTyp SysTyp = this.GetOjSysTyp(id_act);
                if (SysTyp == hledanyTyp)
                {
                    data.Add(id_act);
                }
                id_parent = this.Parent(id_act);
            }
            return data.ToArray();
        }

        /// <summary>
        /// Vrací seznam org jednotek, které jsou bezprostředně podřízeny org jednotce předaného ID
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <returns></returns>
        public int[] Children(int vychoziId)
        {
            List<int> data = new List<int>();

            // Direct subordinates, ordered by poradi. The starting unit is not included.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                "select id, poradi from org_jedn where" +
                " id_orgstru = " + this.ID.ToString() +
                " and id_nadrizene = " + vychoziId.ToString() +
                " order by poradi", null))
            {
                while (reader.Read())
                {
                    int val = GetNullOrData.GetInt32(reader, 0, -1);
                    if (val != -1)
                    {
                        data.Add(val);
                    }
                }
                reader.Close();
            }

            return data.ToArray();
        }

        /// <summary>
        /// vrací seznam org jednotek, které jsou bezprostředně podřízeny org jednotce předaného ID
        /// a mají daný systémový typ.
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <param name="hledanyTyp"></param>
        /// <returns></returns>
        public int[] Children(int vychoziId, OrgJednTyp hledanyTyp)
        {
            List<int> data = new List<int>();
            int idTyp = (int)hledanyTyp;
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                "select id, poradi from org_jedn where" +
                " id_orgstru = " + this.ID.ToString() +
                " and id_nadrizene = " + vychoziId.ToString() +
                " and sys_typ = " + idTyp.ToString() +
                " order by poradi", null))
            {
                while (reader.Read())
                {
                    int val = GetNullOrData.GetInt32(reader, 0, -1);
                    if (val != -1)
                    {
                        data.Add(val);
                    }
                }
                reader.Close();
            }

            return data.ToArray();
        }

        /// <summary>
        /// Vrací seznam org jednotek, které jsou v hierachii pod org jednotkou 
        /// předaného ID
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <returns></returns>
        public int[] Descendants(int vychoziId)
        {
            List<int> data = new List<int>();

            // Depth-first pre-order: each child is followed right away by its whole subtree.
            // Example: A with children B and C, where B has D, gives B, D, C. This costs one query
            // per unit.
            int[] children = this.Children(vychoziId);
            foreach (int child in children)
            {
                data.Add(child);
                int[] childDesc = Descendants(child);
                foreach (int desc in childDesc)
                {
                    data.Add(desc);
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Vrací seznam org jednotek, které jsou v hierachii pod org jednotkou
        /// předaného ID a mají daný systémový typ.
        /// </summary>
        /// <param name="vychoziId"></param>
        /// <param name="hledanyTyp"></param>
        /// <returns></returns>
        public int[] Descendants(int vychoziId, OrgJednTyp hledanyTyp)
        {
            List<int> data = new List<int>();

            // Collects the whole subtree first and then filters it, with one extra type query per
            // unit, so the pre-order is kept.
            int[] descendants = Descendants(vychoziId);
            foreach (int desc in descendants)
            {
                if (this.GetOjSysTyp(desc) == hledanyTyp)
                {
                    data.Add(desc);
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Vrací osobní čísla přímých nadřízených zaměstnance. Pokud je nadřízenou jednotkou
        /// zaměstnance kontejner, vrací osobní čísla zaměstnanců z nejbližšího nadřízeného
        /// kontejneru, který nějaké zaměstnance obsahuje. Jinak vrací osobní číslo nejbližšího
        /// nadřízeného zaměstnance.
        /// </summary>
        /// <param name="osCislo">Objekt reprezentující osobní číslo zaměstnance a k němu se vztahující datum</param>
        /// <returns>Pole obsahující osobní čísla nalezených nadřízených zaměstnanců.</returns>
        public decimal[] PrimiNadrizeniZamestnanci(Funkce.OSC_POMER osCislo)
        {
            List<decimal> data = new List<decimal>();
            string zamOsCislo = osCislo.Os_cislo.ToString();

            // Employee units are found by using the personal number as their code. An employee who
            // is not in the structure gives -1, and the lookups below then work with -1 and type
            // 0.
            int idOj = this.GetOjId(zamOsCislo, OrgJednTyp.OsobniCislo);
            int parentOj = this.Parent(idOj);

            if (this.GetOjSysTyp(parentOj) == OrgJednTyp.Kontejner)
            {
                // The search starts from the nearest container above the employee's own container,
                // so colleagues in the same container are never returned. It keeps moving up to
                // further containers.
                for (int i = this.Ancestor(parentOj, OrgJednTyp.Kontejner); i != -1; i = this.Ancestor(i, OrgJednTyp.Kontejner))
                {
                    int[] childs = this.Children(i, OrgJednTyp.OsobniCislo);
                    foreach (int child in childs)
                    {
                        string children = this.GetOjKod(child);
                        if (children != null)
                        {
                            // Employee unit codes must be numeric. A non-numeric code makes
                            // Convert.ToDecimal throw FormatException.
                            decimal children1 = Convert.ToDecimal(children);
                            data.Add(children1);
                        }
                    }

                    // Stops at the first container upward that holds at least one employee
                    // directly. Empty containers are passed over.
                    if (data.Count > 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                // When the parent is not a container, the nearest employee-type ancestor at any
                // distance is taken, so units in between are skipped. At most one number is
                // returned.
                int parent = this.Ancestor(idOj, OrgJednTyp.OsobniCislo);
                if (parent != -1)
                {
                    string parent1 = this.GetOjKod(parent);
                    if (parent1 != null)
                    {
                        decimal par2 = Convert.ToDecimal(parent1);
                        data.Add(par2);
                    }
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Vrací osobní čísla všech zaměstnanců v hierarchii pod zaměstnancem s předaným osobním číslem.
        /// Pokud je zaměstnanec v kontejneru, přidá i zaměstnance pod kontejnery v něm umístěnými.
        /// </summary>
        /// <param name="osCislo"></param>
        /// <returns></returns>
        public decimal[] PodrizeniZamestnanci(decimal osCislo)
        {
            List<decimal> data = new List<decimal>();

            int idOj = this.GetOjId(osCislo.ToString(), OrgJednTyp.OsobniCislo);
            // An employee who is not in this structure gives an empty array rather than an error.
            if (idOj == -1) return data.ToArray();

            int[] descendants = this.Descendants(idOj, OrgJednTyp.OsobniCislo);
            foreach (int desc in descendants)
            {
                string desc1 = this.GetOjKod(desc);
                if (desc1 != null)
                {
                    decimal desc2 = Convert.ToDecimal(desc1);
                    data.Add(desc2);
                }
            }

            int parent = this.Parent(idOj);
            // The extra set comes from containers that are siblings of the employee inside the
            // parent container. The employee's own subtree was already covered above.
            if (this.GetOjSysTyp(parent) == OrgJednTyp.Kontejner)
            {
                int[] neighbors = this.Children(parent, OrgJednTyp.Kontejner);
                foreach (int neighbor in neighbors)
                {
                    int[] neidesc = this.Descendants(neighbor, OrgJednTyp.OsobniCislo);
                    foreach (int neidesc1 in neidesc)
                    {
                        string neidesc2 = this.GetOjKod(neidesc1);
                        if (neidesc2 != null)
                        {
                            decimal neidesc4 = Convert.ToDecimal(neidesc2);
                            data.Add(neidesc4);
                        }
                    }
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Vrací osobní čísla zaměstnanců bezprostředně podřízených zaměstnanci s předaným osobním číslem.
        /// Pokud je zaměstnanec v kontejneru, přidá i zaměstnance přímo umístěné v kontejnerech v něm.
        /// </summary>
        /// <param name="osCislo"></param>
        /// <returns></returns>
        public decimal[] PrimiPodrizeniZamestnanci(decimal osCislo)
        {
            List<decimal> data = new List<decimal>();

            int idOj = this.GetOjId(osCislo.ToString(), OrgJednTyp.OsobniCislo);
            if (idOj == -1) return data.ToArray();

            // Only direct employee children count here. Employees below an intermediate
            // non-employee unit are not included.
            int[] descendants = this.Children(idOj, OrgJednTyp.OsobniCislo);
            foreach (int desc in descendants)
            {
                string desc1 = this.GetOjKod(desc);
                if (desc1 != null)
                {
                    decimal desc2 = Convert.ToDecimal(desc1);
                    data.Add(desc2);
                }
            }

            int parent = this.Parent(idOj);
            if (this.GetOjSysTyp(parent) == OrgJednTyp.Kontejner)
            {
                int[] neighbors = this.Children(parent, OrgJednTyp.Kontejner);
                foreach (int neighbor in neighbors)
                {
                    // Only employees placed directly in the sibling containers are added, not
                    // deeper ones.
                    int[] neidesc = this.Children(neighbor, OrgJednTyp.OsobniCislo);
                    foreach (int neidesc1 in neidesc)
                    {
                        string neidesc2 = this.GetOjKod(neidesc1);
                        if (neidesc2 != null)
                        {
                            decimal neidesc3 = Convert.ToDecimal(neidesc2);
                            data.Add(neidesc3);
                        }
                    }
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Vraci kódy všech středisek, která jsou v hierarchii pod zaměstnancem s předaným osobním číslem.
        /// Pokud je zaměstnanec v kontejneru, přidá i střediska pod kontejnery v něm umístěnými.
        /// </summary>
        /// <param name="osCislo"></param>
        /// <returns></returns>
        public string[] PodrizeneStrediska(decimal osCislo)
        {
            List<string> data = new List<string>();

            int idOj = this.GetOjId(osCislo.ToString(), OrgJednTyp.OsobniCislo);
            if (idOj == -1) return data.ToArray();

            // Returns cost-centre codes as text, with no numeric conversion, so non-numeric codes
            // are allowed here.
            int[] descendants = this.Descendants(idOj, OrgJednTyp.Stredisko);
            foreach (int desc in descendants)
            {
                string desc1 = this.GetOjKod(desc);
                if (desc1 != null)
                {
                    data.Add(desc1);
                }
            }

            int parent = this.Parent(idOj);
            if (this.GetOjSysTyp(parent) == OrgJednTyp.Kontejner)
            {
                int[] neighbors = this.Children(parent, OrgJednTyp.Kontejner);
                foreach (int neighbor in neighbors)
                {
                    int[] neidesc = this.Descendants(neighbor, OrgJednTyp.Stredisko);
                    foreach (int neidesc1 in neidesc)
                    {
                        string neidesc2 = this.GetOjKod(neidesc1);
                        if (neidesc2 != null)
                        {
                            data.Add(neidesc2);
                        }
                    }
                }
            }

            return data.ToArray();
        }
    }// end of class of OrgStruktura

    /// <summary>
    /// Třída pro organizační jednotku.
    /// </summary>
    public class OrgJednotka
    {
        /// <summary>
        /// Id org jednotky.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Kód org jednotky.
        /// </summary>
        public string Kod { get; private set; }

        /// <summary>
        /// Id nadřízené org jednotky.
        /// </summary>
        public int? IdNadrizene { get; private set; }
        
        /// <summary>
        /// Název org jednotky.
        /// </summary>
        public string Nazev { get; private set; }
        
        /// <summary>
        /// Id org. struktury.
        /// </summary>
        public int IdOrgStru { get; private set; }
        
        /// <summary>
        /// Systémový typ org jednotky.
        /// </summary>
        public OrgJednTyp SysTyp { get; private set; }
        
        /// <summary>
        /// Pořadí org. jednotky v rámci větve hierarchie.
        /// </summary>
        public int? Poradi { get; private set; }

        /// <summary>
        /// Konstruktor třídy.
        /// </summary>
        private OrgJednotka()
        {
        }

        public OrgJednotka(int id)
        {
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                "select kod, id_nadrizene, nazev, id_orgstru, sys_typ, poradi from org_jedn where id = " + id.ToString(), null))
            {
                if (reader.Read())
                {
                    this.ID = id;
                    this.Kod = GetNullOrData.GetString(reader, "kod");
                    if (this.Kod != null) this.Kod = this.Kod.Trim();
                    this.IdNadrizene = GetNullOrData.GetInt32(reader, "id_nadrizene");
                    this.Nazev = GetNullOrData.GetString(reader, "nazev");
                    if (this.Nazev != null) this.Nazev = this.Nazev.Trim();
                    // A null id_orgstru reads as -1 and a null sys_typ as 0. id_nadrizene and
                    // poradi stay null when empty.
                    this.IdOrgStru = (int)GetNullOrData.GetInt32(reader, "id_orgstru", -1);
                    this.SysTyp = (OrgJednTyp)GetNullOrData.GetInt32(reader, "sys_typ", 0);
                    this.Poradi = GetNullOrData.GetInt32(reader, "poradi");
                }
                else
                {
                    // A missing unit throws, so a constructed object always has its ID set.
                    throw new Exception("Organizační jednotka ID " + id.ToString() + " neexistuje.");
                }
            }
        }

        public KeyValuePair<string, string>[] GetAtributy()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                "select id_atributu, hodnota from oj_atrib where " +
                "id_oj = " + ID.ToString(), null))
            {
                while (reader.Read())
                {
                    int attrId = GetNullOrData.GetInt32(reader, "id_atributu", 0);
                    // This runs one extra query per attribute row while the reader is still open.
                    string attrNazev =
                        SqlPrikaz.ExecuteScalar<string>(
                                "select nazev from cis_oj_atrib where id = " + attrId.ToString());
                    string attrHodnota = GetNullOrData.GetString(reader, "hodnota");
                    // Attribute names are dictionary keys, so two attributes with the same name
                    // make Add throw. A null name or value makes Trim throw.
                    data.Add(attrNazev.Trim(), attrHodnota.Trim());
                }
                reader.Close();
            }
            return data.ToArray();
        }

    }// end of class of OrgJednotka

    [System.ComponentModel.DataObject]
    public class OrgStrukturaSchema
    {
        private DataTable _items;
        private OrgStruktura _orgStru;

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable NacistOrgStrukturu(DateTime datum, string kod)
        {
            if (String.IsNullOrEmpty(kod))
            {
                // With no code, the result is an empty table with the same columns, so bound
                // controls still find their fields.
                return _createTable();
            }

            _orgStru = new OrgStruktura();
            // The result of Init is not checked. If the code does not resolve, Roots runs for the
            // id left by the failed load.
            _orgStru.Init(kod, datum);
            _vytvor_strukturu(kod, datum);

            return _items;
        }

        private void _vytvor_strukturu(string kod, 
                DateTime datum)
        {
            int[] vychozi_prvky = _orgStru.Roots();
            _nactiNadrizenost(vychozi_prvky);
        }

        /// <summary>
        /// Vytvoreni nové datové tabulky.
        /// </summary>
        /// <returns></returns>
        private DataTable _createTable()
        {
            _items = new DataTable();

            _items.Columns.Add("id");
            _items.Columns.Add("id_nadriz");
            _items.Columns.Add("nazev");
            _items.Columns.Add("typ");
            _items.Columns.Add("kod");
            _items.Columns.Add("imageurl");
            _items.Columns.Add("box_id");

            return _items;
        }

        /// <summary>
        /// Nacte do nove tabulky jednotky uvedene v poli id "vychozi_prvky"
        /// a rekurzivne vsechny jejich podrizene jednotky.
        /// </summary>
        /// <param name="vychozi_prvky"></param>
        private void _nactiNadrizenost(int[] vychozi_prvky)
        {
            // The table is recreated, so every call starts from empty rows.
            _items = _createTable();

            foreach (int id_nadriz in vychozi_prvky)
            {
                _org_stru_AddPrime(null, id_nadriz);
            }
        }

        private void _org_stru_AddPrime(int? nadriz, int podriz)
        {
            OrgJednTyp SysTyp = _orgStru.GetOjSysTyp(podriz);
            string kod = _orgStru.GetOjKod(podriz);
            string nazev = "";
            string imageUrl = "";

            // Employee units show the person's name from the personal number in kod, which must be
            // numeric. Other non-cost-centre types keep an empty name and image.
            if (SysTyp == OrgJednTyp.OsobniCislo)
            {
                nazev = Funkce.Pracovnik.TitulJmenoPrijmeni(Convert.ToDecimal(kod));
                imageUrl = "~/Obecne/EmployeePhoto.aspx?os_cislo=" + kod +
                                "&maxHeight=48&maxWidth=48";
            }
            else if (SysTyp == OrgJednTyp.Stredisko)
            {
                nazev = CisStredisko.Nazev(kod);
                imageUrl = "~/Obecne/EmployeePhoto.aspx?os_cislo=" + kod +
                                "&maxHeight=48&maxWidth=48";
            }

            // The row is added before the children are recursed into, so every parent row comes
            // before its subordinates. The root rows keep id_nadriz empty.
            DataRow row = _items.Rows.Add();
            row["id"] = podriz;
            if (nadriz != null)
            {
                row["id_nadriz"] = nadriz;
            }
            row["nazev"] = nazev;
            // DataTable column lookup falls back to a case-insensitive match, so this writes to
            // the "imageurl" column.
            row["ImageUrl"] = imageUrl;
            row["typ"] = OrgStruktura.GetOjSysTypPopisek(SysTyp);
            row["kod"] = kod;

            int[] predstaveni = _orgStru.Children(podriz);
            foreach (int predstav in predstaveni)
            {
                _org_stru_AddPrime(podriz, predstav);
            }
        }
    } //end of class of OrgStrukturaSchema
}
