/*
 * Builds a configurable employee report whose columns come from a comma-separated list stored for
 * each report in prtl_sestavy.sloupce. Each list item is one of three kinds: a table column chosen
 * by a two-letter prefix, a computed value marked with the "ff" prefix, or a column whose value
 * goes through a named function after an '&'. DataBind parses the list and puts the employee
 * number and the employment number in the first two select positions. It then builds one SQL query
 * over the referenced tables, drops rows the current user may not see, and fills Table with raw or
 * function-computed values. Functions are public methods of a KomplexniSestava_Funkce instance
 * called by reflection, and GetSloupce declares the output columns, whose names must equal the
 * list items.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Text;

namespace AlriDor.Sestavy
{
    [DataObject]
    public class DefSestavy_komplexni : SestavaParent
    {
        /// <summary>
        /// One parsed report column: the output column name, the expression used in the SELECT, and
        /// the function that computes or transforms the value.
        /// </summary>
        public struct StrSloupce
        {
            /// <summary>
            /// Definition item exactly as split from the list, untrimmed; it is trimmed only when
            /// used as the Table column key, so the trimmed text must match a name declared in
            /// GetSloupce.
            /// </summary>
            public string Polozka;
            /// <summary>
            /// Table-qualified column such as "prac_pom.druh_pom", or the literal "-1"; empty for
            /// pure "ff" items, which then select '' so reader ordinals stay aligned with the list.
            /// </summary>
            public string DbName;
            /// <summary>
            /// Set only for the "-1" placeholder; the row loop takes value types from the reader
            /// itself.
            /// </summary>
            public Type DbType;
            /// <summary>
            /// Name of a public method on _lInstance; empty when the value is copied unchanged.
            /// </summary>
            public string FunkceName;
        }

        /// <summary>
        /// One instance per report object whose public methods act as the report functions;
        /// _reflexniFunkce looks them up by name on every call.
        /// </summary>
        KomplexniSestava_Funkce _lInstance;

        /// <summary>
        /// The title keeps {obdobi} as literal text here; the function object is created once
        /// through its parameterless constructor.
        /// </summary>
        public DefSestavy_komplexni() : base()
        {
            Nadpis     = "Komplexní evidenční sestava {obdobi}";
            _lInstance = (KomplexniSestava_Funkce)Activator.CreateInstance(typeof(KomplexniSestava_Funkce));
        }
        
        /// <summary>
        /// Wraps the report id in RetrieveArgs and hands it to the RetrieveArgs overload.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(int idSestavy)
        {
            var args = new RetrieveArgs();
            args.IdSestavy = idSestavy;

            return Retrieve(args);
        }


        /// <summary>
        /// Builds and runs the query for the report args.IdSestavy and fills Table row by row.
        /// Position i in sloupceData is also ordinal i in the data reader, and every step below
        /// keeps the two in step.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            var tabulky = new List<string>(); // tabulky ve FROM
            var polozky = new List<string>();

            // An empty definition string makes the parser throw, because splitting it yields one
            // empty item.
            var sloupceData = _zpracujSeznamPolozek(SqlPrikaz.ExecuteScalarString(
                "select sloupce from prtl_sestavy where id=" + args.IdSestavy, ""), out polozky, out tabulky);


            StrSloupce strSl;
            // nutny zm_os_cislo a bud pp_cislo_pom nebo -1
            strSl = new StrSloupce();
            strSl.Polozka = "zm_os_cislo";
            strSl.DbName  = "pracovnici.os_cislo";
            // The select list is reserved for row-level rights: position 0 is always
            // pracovnici.os_cislo, and the user's items move on to start at position 2 after the
            // next insert.
            sloupceData.Insert(0, strSl);
            // pracovnici is always in FROM so that position 0 has a source; this also means
            // tabulky is never empty when the FROM list is built.
            if (!tabulky.Contains("pracovnici")) tabulky.Add("pracovnici");
            if (tabulky.Contains("prac_pom"))
            {
                strSl = new StrSloupce();
                strSl.Polozka = "pp_cislo_pom";
                strSl.DbName  = "prac_pom.cislo_pom";
            }
            else
            {
                // StrSloupce is a struct, so reusing strSl changes only the local copy and the
                // entry already at position 0 keeps its values. Polozka still reads "zm_os_cislo",
                // but the row loop never writes position 1 into the row.
                strSl.DbType = typeof(Int16);
                strSl.DbName = "-1";
            }
            sloupceData.Insert(1, strSl);

            // SQL tabulky pro FROM
            string sfrom = "";
            foreach (string tab in tabulky)
            {
                sfrom += tab + ",";
            }
            // Removes the trailing comma; the string cannot be empty because tabulky holds at
            // least pracovnici.
            sfrom = sfrom.Substring(0, sfrom.Length - 1);

            // vytvoreni vazeb ( aliasy jsou prefixu (zm,pp,vz) + _ + nazev sloupce)
            string sWhere = "";
            // FROM lists the tables comma-separated, so these conditions are what stop the query
            // returning their cross product; a single table needs none.
            if (tabulky.Count > 1)
            {
                // vise tabulek -> propojit
                for (int i = 0; i < tabulky.Count; i++)
                {
                    if (tabulky[i] == "stred") continue; // do stred musi byt vzdy spojeni zvlast

                    // Example: items "pp_druh_pom,cs_nazev" give tabulky [prac_pom, stred,
                    // pracovnici]. The pair loop yields only
                    // "prac_pom.os_cislo=pracovnici.os_cislo" because stred is skipped on both
                    // sides, and the block below adds "pracovnici.kmen_str=stred.str".
                    string tabFrom = tabulky[i];
                    for (int j = i + 1; j < tabulky.Count; j++)
                    {
                        string tabTo = tabulky[j];
                        
                        if ( tabTo == "stred") continue; // do stred musi byt vzdy spojeni zvlast!!

                        if (!string.IsNullOrEmpty(sWhere) ) sWhere += " and ";
                        // Every pair of non-stred tables is linked on os_cislo, so n such tables
                        // give n*(n-1)/2 conditions, all joined with "and".
                        sWhere += " " + tabFrom + ".os_cislo=" + tabTo + ".os_cislo ";
                    }
                }

                // stred is matched on its str column rather than on os_cislo: through
                // pracovnici.kmen_str, with prac_pom.prac_str as the alternative branch.
                if (tabulky.Contains("stred"))
                {
                    if (tabulky.Contains("pracovnici"))
                    {
                        if (!string.IsNullOrEmpty(sWhere)) sWhere += " and ";
                        sWhere += " pracovnici.kmen_str=stred.str ";
                    }
                    else if (tabulky.Contains("prac_pom"))
                    {
                        if (!string.IsNullOrEmpty(sWhere)) sWhere += " and ";
                        sWhere += " prac_pom.prac_str=stred.str ";
                    }
                }
            }



            // SQL sloupce pro SELECT
            StringBuilder sb = new StringBuilder();
            // Items without a DbName select the literal '' so that each reader ordinal equals the
            // list index, even for function-only columns.
            foreach (StrSloupce st in sloupceData)
            {
                if (!string.IsNullOrEmpty(st.DbName))
                    sb.Append(st.DbName + ",");
                else
                    sb.Append("'',");
            }
            string sSelect = sb.ToString();
            // Removes the trailing comma; the list always holds at least the two reserved entries.
            sSelect = "select " + sSelect.Substring(0, sSelect.Length - 1);



            string sql = sSelect;
            sql = sql + " from " + sfrom;
            if (!string.IsNullOrEmpty(sWhere))
                sql = sql + " where " + sWhere;

            // The reader is closed and disposed in finally, even when a conversion, a function
            // call or a rights check throws.
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while (dr.Read())
                {
                    // The row is added before its rights are known and removed again on refusal;
                    // the break after each removal stops further work on that row.
                    DataRow sestRadek = Table.Rows.Add();

                    decimal lOsCislo = 0;
                    // Until ordinal 1 is read, the employment number stays -1.
                    Int16   lPom     = -1;

                    for (int i = 0; i < sloupceData.Count; i++)
                    {
                        // Ordinal 0 is checked against employee-level rights. On success it falls
                        // through to the normal handling below, so the zm_os_cislo column is
                        // written into the row.
                        if (i == 0)                          // os_cislo
                        {
                            lOsCislo = (decimal)GetNullOrData.GetDecimal(dr, i);
                            if (!Globals.RadkovePrava.OsCislo(lOsCislo))
                            {
                                Table.Rows.Remove(sestRadek);
                                break;
                            }
                        }
                        else if (i == 1)                // cislo_pom
                        {
                            // A null cislo_pom reads as -1, the same value as the placeholder
                            // column, so reports without prac_pom check rights with -1. Passing
                            // rows continue past the normal handling, so ordinal 1 never reaches
                            // the output.
                            lPom = GetNullOrData.GetInt16(dr, i, -1);
                            if (Globals.RadkovePrava.OsCislo(lOsCislo, lPom))
                            {
                                continue;
                            }
                            else
                            {
                                Table.Rows.Remove(sestRadek);
                                break;
                            }

                        }

                        if (!string.IsNullOrEmpty(sloupceData[i].DbName))
                        {
                            object[] funkPars = new object[1];
                            // The value is converted by its runtime type. A DBNull, or any type
                            // not listed (for example double or long), leaves funkPars[0] null,
                            // which becomes DBNull.Value in the row or a null argument to the
                            // function.
                            Type ldbType = dr[i].GetType();
                            if (ldbType == typeof(string))
                            {
                                funkPars[0] = GetNullOrData.GetDbString(dr, i);
                            }
                            else if (ldbType == typeof(decimal))
                            {
                                funkPars[0] = GetNullOrData.GetDbDecimal(dr, i);
                            }
                            else if (ldbType == typeof(int))
                            {
                                funkPars[0] = GetNullOrData.GetDbInt32(dr, i);
                            }
                            else if (ldbType == typeof(Int16))
                            {
                                funkPars[0] = GetNullOrData.GetDbInt16(dr, i);
                            }
                            else if (ldbType == typeof(DateTime))
                            {
                                funkPars[0] = GetNullOrData.GetDbDateTime(dr, i);
                            }



                            // '&' items: the column value goes through the named function. For
                            // example, "vz_obor&ff_obor_text" passes vzdelani.obor to obor_text
                            // and stores the result under the full item name.
                            if (!string.IsNullOrEmpty(sloupceData[i].FunkceName))
                            {
                                sestRadek[sloupceData[i].Polozka.Trim()] = _reflexniFunkce(sloupceData[i].FunkceName, funkPars);
                            }
                            else
                            {
                                sestRadek[sloupceData[i].Polozka.Trim()] = (funkPars[0] == null) ? DBNull.Value : funkPars[0];
                            }
                        }
                        else if (!string.IsNullOrEmpty(sloupceData[i].FunkceName))
                        {
                            // Pure "ff" items receive the row's employee number and employment
                            // number (-1 without prac_pom). A method declaring a single parameter
                            // gets only the employee number; see _reflexniFunkce.
                            sestRadek[sloupceData[i].Polozka.Trim()] = _reflexniFunkce(sloupceData[i].FunkceName, new object[] { lOsCislo, lPom });

                        }
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }

            return Table;
        }

        /// <summary>
        /// Looks up funkName among the public methods of the function object's type and invokes it.
        /// One-parameter methods get only par[0], with DBNull replaced by "", DateTime.MinValue or
        /// the int 0 according to the parameter type; any other parameter count gets par unchanged.
        /// Per reflection rules, an unknown name gives a null MethodInfo, so GetParameters throws
        /// NullReferenceException, and an overloaded name makes GetMethod throw
        /// AmbiguousMatchException.
        /// </summary>
        private object _reflexniFunkce(string funkName, object[] par)
        {
            MethodInfo mi  = _lInstance.GetType().GetMethod(funkName);
            var        pi  = mi.GetParameters();

            object retVal = null;
            if (pi.Length == 1)
            {
                if (par[0] == DBNull.Value)
                {
                    if (pi[0].ParameterType == typeof(string))
                    {
                        par[0] = "";
                    }
                    else if (pi[0].ParameterType == typeof(DateTime))
                    {
                        par[0] = DateTime.MinValue;
                    }
                    else
                    {
                        par[0] = 0;
                    }
                }
                retVal = mi.Invoke(_lInstance, new object[] { par[0] });
            }
            else
            {
                retVal = mi.Invoke(_lInstance, par);
            }
            return retVal;
        }


/// <summary>
/// Splits the definition on commas and turns each item into a StrSloupce, collecting distinct table
/// names in first-seen order; polozky receives the raw items. Example:
/// "zm_prijmeni,pp_id_pracmist&amp;ff_cnaz_pm,ff_vek" gives DbNames "pracovnici.prijmeni",
/// "prac_pom.id_pracmist" and "". The function names are "", "cnaz_pm" and "vek", and tabulky is
/// [pracovnici, prac_pom].
/// </summary>
private List<StrSloupce> _zpracujSeznamPolozek(string sezn_sloupcu, out List<string> polozky, out List<string> tabulky)
{
    string[] poleSloupcu = sezn_sloupcu.Split(',');
    polozky              = new List<string>();
    polozky.AddRange(poleSloupcu);

    List<StrSloupce> result   = new List<StrSloupce>();
    tabulky                   = new List<string>();

    foreach (var sl in poleSloupcu)
    {
        StrSloupce strSl = new StrSloupce();
        strSl.Polozka    = sl;
        _rozdelPolozku(sl, out string pref, out string coln, out string pref_funk, out string funkName);

        if (!string.IsNullOrEmpty(funkName))
        {
            strSl.FunkceName = funkName;
        }

        if (!string.IsNullOrEmpty(coln))
        {
            // The column part is concatenated into SQL text, so it is limited to letters, digits
            // and underscores before use; the table part comes only from the fixed prefix map.
            if (!_jeNazevSloupce(coln))
            {
                throw new Exception("Neplatný název sloupce v definici sestavy");
            }

            string tname = _prefixToTableName(pref);
            strSl.DbName = tname + "." + coln;

            if (!tabulky.Contains(tname)) tabulky.Add(tname);
        }

        result.Add(strSl);
    }

    return result;
}


        /// <summary>
        /// Splits an item into a two-character prefix and a name starting at the fourth character,
        /// skipping the separator at index 2. Each part needs at least three characters; shorter
        /// parts make Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private void _rozdelPolozku(string polozka, out string prefColname, out string colName, out string prefFunkName, out string funkName)
        {
            if (string.IsNullOrEmpty(polozka))
            {
                throw new Exception("Parametr polozka není vyplněn");
            }

            // Polozky mohou obsahovat '&' - pro vyhledani udaje
            if (polozka.IndexOf("&") > -1)
            {
                // Only the first two '&' parts are used. For example, "jz_jazyk&ff_jazyk_nazev"
                // gives column prefix "jz", column "jazyk", function prefix "ff" and function
                // "jazyk_nazev"; the function prefix itself is not checked.
                var spolozky = polozka.Split('&');
                prefColname  = spolozky[0].Substring(0, 2).Trim();
                colName      = spolozky[0].Substring(3).Trim();
                prefFunkName = spolozky[1].Substring(0, 2).Trim();
                funkName     = spolozky[1].Substring(3).Trim();

                return;
            }

            var pref = polozka.Substring(0, 2).Trim();
            var col  = polozka.Substring(3).Trim();
            // "ff" items carry only a function: "ff_vek" yields funkName "vek" with empty column
            // parts.
            if (pref == "ff")
            {
                prefFunkName = pref;
                funkName     = col;
                prefColname  = "";
                colName      = "";
                return;
            }

            prefFunkName = "";
            funkName     = "";
            // Any other prefix denotes a plain table column, e.g. "cs_nazev" gives "cs" and
            // "nazev".
            prefColname  = pref;
            colName      = col;
        }

        /// <summary>
        /// An empty name is rejected. char.IsLetterOrDigit also accepts non-ASCII letters, such as
        /// accented ones.
        /// </summary>
        private static bool _jeNazevSloupce(string nazev)
        {
            if (string.IsNullOrEmpty(nazev)) return false;
            foreach (char c in nazev)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_')) return false;
            }
            return true;
        }

        /// <summary>
        /// Prefix-to-table map; an unrecognised prefix returns an empty string.
        /// </summary>
        private string _prefixToTableName(string pref)
        {
            if (pref == "zm") return "pracovnici";
            if (pref == "pp") return "prac_pom";
            if (pref == "cs") return "stred";
            if (pref == "vz") return "vzdelani";
            if (pref == "jz") return "jaz_znal";
            return "";
        }


    /// <summary>
    /// Declares the output columns and their types. Each key must equal a trimmed definition item,
    /// including composite '&amp;' items, because DataBind writes values by that exact name;
    /// zm_os_cislo must be present for position 0.
    /// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public override SestavaSloupce GetSloupce()
    {
        return new SestavaSloupce
        {
            { "cs_nazev",               typeof(string)},
            { "cs_cis_divize",          typeof(int)},
            { "cs_skup_str",            typeof(int)},
            { "zm_os_cislo",            typeof(decimal)},
            { "zm_prijmeni",            typeof(string)},
            { "zm_jmeno",               typeof(string)},
            { "zm_titul",               typeof(string)},
            { "zm_rodne_jmeno",         typeof(string)},
            { "zm_rodne_cislo",         typeof(string)},
            { "zm_misto_narozeni",      typeof(string)},
            { "zm_rodin_stav",          typeof(string)},
            { "zm_narodnost",           typeof(string)},
            { "zm_st_prisl",            typeof(string)},
            { "zm_cislo_op",            typeof(string)},
            { "zm_cislo_pasu",          typeof(string)},
            { "zm_bran_pov",            typeof(string)},
            { "zm_ulice_trv",           typeof(string)},
            { "zm_misto_trv",           typeof(string)},
            { "zm_psc_trv",             typeof(string)},
            { "zm_posta_trv",           typeof(string)},
            { "zm_ulice_prech",         typeof(string)},
            { "zm_misto_prech",         typeof(string)},
            { "zm_psc_prech",           typeof(string)},
            { "zm_posta_prech",         typeof(string)},
            { "zm_kmen_str",            typeof(string)},
            { "zm_vypl_str",            typeof(int)},
            { "zm_druh_slevy",          typeof(int)},
            { "zm_zmen_prac_sch",       typeof(string)},
            { "zm_vyziv_os_nvc",        typeof(int)},
            { "zm_vyziv_os_exm",        typeof(int)},
            { "zm_druh_duchodu",        typeof(string)},
            { "ff_druh_duchodu_popis",  typeof(string)},
            { "zm_duchod_od",           typeof(DateTime)},
            { "zm_clen_roh",            typeof(string)},
            { "zm_vybor_oh",            typeof(int)},
            { "zm_datum_nastupu",       typeof(DateTime)},
            { "zm_datum_vystupu",       typeof(DateTime)},
            { "zm_datum_zmeny",         typeof(DateTime)},
            { "zm_uhrn_pojist",         typeof(decimal)},
            { "zm_dan_sleva",           typeof(string)},
            { "zm_sleva_od",            typeof(DateTime)},
            { "zm_student",             typeof(string)},
            { "zm_uhrn_dan_zakl",       typeof(decimal)},
            { "zm_uhrn_dani",           typeof(decimal)},
            { "zm_dan_zakl_cizi",       typeof(decimal)},
            { "zm_dan_cizi",            typeof(decimal)},
            { "zm_uhrn_nem",            typeof(decimal)},
            { "zm_zakl_sraz_dan",       typeof(decimal)},
            { "zm_srazk_dan",           typeof(decimal)},
            { "zm_m_dan_zakl_cizi",     typeof(decimal)},
            { "zm_m_dan_cizi",          typeof(decimal)},
            { "zm_m_uhrn_nem",          typeof(decimal)},
            { "zm_m_zakl_sraz_dan",     typeof(decimal)},
            { "zm_m_srazk_dan",         typeof(int)},
            { "zm_m_dan_zakl",          typeof(decimal)},
            { "zm_m_dan",               typeof(decimal)},
            { "zm_rocni_odpoc",         typeof(decimal)},
            { "zm_dan_roc_zakl",        typeof(decimal)},
            { "zm_dluh",                typeof(decimal)},
            { "zm_vek_duchod",          typeof(int)},
            { "zm_mes_duchod",          typeof(int)},
            { "zm_zam_roky",            typeof(int)},
            { "zm_zam_dny",             typeof(int)},
            { "zm_zdrav_poj",           typeof(int)},
            { "zm_zdrav_poj_od",        typeof(DateTime)},
            { "zm_min_zdrav_poj",       typeof(int)},
            { "zm_cis_poj_cizi",        typeof(string)},
            { "zm_deti_pro_duch",       typeof(int)},
            { "zm_uhrn_dan_z_c",        typeof(decimal)},
            { "zm_uhrn_pojist_c",       typeof(decimal)},
            { "ff_vek",                 typeof(int)},
            { "ff_roky_zam",            typeof(int)},
            { "ff_jubil_prac",          typeof(int)},
            { "ff_jubil_ziv",           typeof(int)},
            { "ff_jubil_celkem",        typeof(int)},
            { "pp_cislo_pom",           typeof(int)},
            { "pp_druh_pom",            typeof(string)},
            { "pp_doba_uvazku",         typeof(string)},
            { "pp_prac_str",            typeof(string)},
            { "pp_skup_prac",           typeof(string)},
            { "pp_prac_kateg",          typeof(int)},
            { "pp_jkz",                 typeof(int)},
            { "pp_pov_funkce",          typeof(string)},
            { "pp_mzd_stup",            typeof(int)},
            { "pp_trida",               typeof(int)},
            { "pp_zak_uvazek",          typeof(decimal)},
            { "pp_hod_uvazek",          typeof(decimal)},
            { "pp_smena",               typeof(int)},
            { "pp_duvod_kratsi",        typeof(string)},
            { "pp_typ_kal",             typeof(int)},
            { "pp_rozp_kateg",          typeof(string)},
            { "pp_vykaz",               typeof(string)},
            { "pp_rez_zakazka",         typeof(string)},
            { "pp_typ_mzdy",            typeof(int)},
            { "pp_tarif",               typeof(decimal)},
            { "pp_os_hodn",             typeof(decimal)},
            { "pp_typ_premii",          typeof(int)},
            { "pp_prem_cast",           typeof(decimal)},
            { "pp_premie_proc_ind",     typeof(decimal)},
            { "pp_pripl_zvlastni",      typeof(decimal)},
            { "pp_pripl_vedeni",        typeof(decimal)},
            { "pp_odpr_pro_dov",        typeof(int)},
            { "pp_neodpr_dny",          typeof(int)} ,
            { "pp_ex_dov",              typeof(string) },
            { "pp_navaz_dov",           typeof(string)} ,
            { "pp_dov_narok",           typeof(int)} ,
            { "pp_dov_cerpana",         typeof(decimal)},
            { "pp_dov_kracena",         typeof(decimal)},
            { "pp_zbyv_rd_min_rok",     typeof(decimal)},
            { "pp_rd_letos",            typeof(decimal)},
            { "ff_dovolena_zbyva_z_minula", typeof(decimal)},
            { "ff_dovolena_zustatek",   typeof(decimal)},
            { "pp_trv_dov",             typeof(string)},
            { "pp_trv_nem",             typeof(string)},
            { "pp_dny_ro_dov",          typeof(decimal)},
            { "pp_hod_ro_dov",          typeof(decimal)},
            { "pp_kcs_dov",             typeof(decimal)},
            { "pp_kcs_dov_1",           typeof(decimal)},
            { "pp_kcs_dov_2",           typeof(decimal)},
            { "pp_kcs_dov_3",           typeof(decimal)},
            { "pp_kcs_dov_4",           typeof(decimal)},
            { "pp_prum_dov",            typeof(decimal)},
            { "pp_min_prum_dov",        typeof(decimal)},
            { "pp_dny_ro_nem",          typeof(decimal)},
            { "pp_kcs_nem",             typeof(decimal)},
            { "pp_prum_nem",            typeof(decimal)},
            { "pp_min_prum_nem",        typeof(decimal)},
            { "pp_dny_nemoci",          typeof(int)},
            { "pp_praxe",               typeof(int)},
            { "pp_praxe_dny",           typeof(int)},
            { "pp_potl_min_mzdy",       typeof(string)},
            { "pp_datum_nastupu",       typeof(DateTime)},
            { "pp_duvod_nast",          typeof(string)},
            { "pp_datum_zmeny",         typeof(DateTime)},
            { "pp_datum_ukonc",         typeof(DateTime)},
            { "pp_duvod_ukonc",         typeof(string)},
            { "zm_titul_za",                typeof(string)},
            { "zm_zps_od",                  typeof(DateTime)},
            { "zm_zps_do",                  typeof(DateTime)},
            { "zm_datum_1_nast",            typeof(DateTime)},
            { "zm_duchod_do",               typeof(DateTime)},
            { "zm_op_plat",                 typeof(DateTime)},
            { "zm_pas_plat",                typeof(DateTime)},
            { "pp_druh_pom_j",              typeof(string)},

            { "pp_zk_doba",                 typeof(DateTime) },
            { "pp_kl_po_zam",               typeof(string)},
            { "pp_id_pracmist",             typeof(int)},
            { "pp_id_pracmist&ff_cnaz_pm",  typeof(string)},

            { "pp_datum_pr_sml",            typeof(DateTime) },
            { "pp_datum_plan_odch",         typeof(DateTime) },
            { "pp_datum_skut_nast",         typeof(DateTime) },
            { "pp_dov_generovat",           typeof(string)},
            { "pp_dov_kratit",              typeof(string)},
            { "pp_cislo_platvym",           typeof(int)},
            { "pp_cislo_dodatsml",          typeof(int)},
            { "pp_dov_predmin",             typeof(decimal)},
            { "pp_doplnkova_1",             typeof(string)},
            { "zm_prihl_jm",                typeof(string)},

            { "vz_stupen",                  typeof(string)},
            { "vz_obor",                    typeof(string)},
            { "vz_obor&ff_obor_text",        typeof(string)},
            { "vz_druh_zkousky",            typeof(string)},
            { "vz_zamereni",                typeof(string)},
            { "vz_skola",                   typeof(string)},
            { "vz_rok_ukonc",               typeof(int)},


            { "jz_jazyk",                   typeof(string)},
            { "jz_jazyk&ff_jazyk_nazev",    typeof(string)},
            { "jz_stupen",                  typeof(string)},
            { "ff_skol_akci_pocet",         typeof(int)},
            { "ff_skol_akci_dnu",           typeof(decimal)},
            { "ff_skol_akci_naklady",       typeof(decimal)},
            { "ff_profese_zam",             typeof(string)},
            { "ff_hruba_mzda",              typeof(decimal)},
            { "ff_celk_plat_mk",            typeof(decimal)},
        };
    }
        
    }
}
