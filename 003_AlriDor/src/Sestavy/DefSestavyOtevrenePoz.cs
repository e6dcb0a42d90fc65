/*
 * Builds the open-requests report for one period and returns it as a DataTable. The report shows
 * requests of every expirable request type. An optional parameter-driven list of employees whose
 * requests are dropped from the result. The report then adds addressee and creator columns. For
 * types whose employees are listed inside the request, it splits each request into one row per
 * employee. Finally it strips text markers and trims the columns to a fixed set. Request classes
 * are found by reflection from enum names, so each enum member needs a matching class. NacistPB
 * runs DataBind and serializes the result into a string.
 */
using AlriDor.Data;
using AlriDor.Pozadavky;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace AlriDor.Sestavy
{
    public class DefSestavyOtevrenePoz
    {

        public DataTable DataBind(DateTime obdobi)
        {
            // Stays empty when the parameter is missing or not an integer, and then no rows are
            // filtered out later.
            List<decimal> nepoc_zam = new List<decimal>();
            string nepoc_vypl_str = Parametr_cti.Get("nepoc_vypl_str");
            int vypl_str;
            if (int.TryParse(nepoc_vypl_str, out vypl_str))
            {
                // Selects employees with the given vypl_str whose employment overlaps the month:
                // they started by its last day and had not left before obdobi.
                string s = string.Format("select os_cislo from pracovnici where vypl_str={0} " +
                    "and datum_nastupu<=@posl and (datum_vystupu>=@obdobi OR datum_vystupu is null)",vypl_str);
                ParametryPrikazu param = new ParametryPrikazu 
                {
                    new VelmeZoDatum("obdobi", obdobi),
                    new VelmeZoDatum("posl", obdobi.PosledniDen())
                };
                nepoc_zam = SqlPrikaz.ExecuteCommand(s, ref param).
                    AsEnumerable().
                    Select(aa => Convert.ToDecimal(aa.Field<decimal>("os_cislo"))).ToList();
            }

            Array pp_typy = typeof(PozadavekTyp).GetEnumValues();
            var exp_typePoz_nezamec_indent = new List<Tuple<string, bool>>();
            foreach (PozadavekTyp pp_typ in pp_typy)
            {
                if (pp_typ != PozadavekTyp.nespecifikovano)
                {
                    // No id is passed here, so the parameterless constructor is used only to read
                    // the type's flags.
                    object poz = _createInstancePozadavku(pp_typ.ToString());
                    // Each request class must expose public bool properties with these two names,
                    // because GetProperty returns null otherwise and the GetValue call then
                    // throws.
                    bool expi = (bool)poz.GetType().GetProperty("Expirovatelny", typeof(bool)).GetValue(poz);                    
                    bool indet = (bool)poz.GetType().GetProperty("ZamecUvedenJindeNezWorkfl_hl", typeof(bool)).GetValue(poz);                    
                    if (expi)
                    {
                        // Item2 marks the types whose rows are expanded per employee further down;
                        // only expirable types are kept at all.
                        var tu = Tuple.Create(pp_typ.ToString(), indet);
                        exp_typePoz_nezamec_indent.Add(tu);
                    }
                }
            }

            string pozTypList = String.Join(",", exp_typePoz_nezamec_indent.Select(aa => aa.Item1).ToList());

            PozadavekSeznam po = new PozadavekSeznam();
            // The fixed 1900 to 2100 dates give a range wide enough to cover any request, and
            // obdobi is passed for both period arguments.
            DataTable dt_poz = po.Retrieve(0, "vse", pozTypList, "vse", new DateTime(1900,1,1), new DateTime(2100,1,1), obdobi, obdobi, "", "vsebp", "r,n");
            //odfiltrovat nepoctecky                
            if (nepoc_zam.Count > 0)
            {                
                // ToList takes a snapshot first, because removing rows while enumerating the
                // table's own rows would change the collection being iterated.
                foreach (DataRow row in dt_poz.AsEnumerable().Where(row => nepoc_zam.Contains(row.Field<decimal>("os_cislo"))).ToList())
                {
                        dt_poz.Rows.Remove(row);
                }
            }
            dt_poz.Columns.Add("adresat", typeof(string));
            dt_poz.Columns.Add("vytvoril", typeof(string));
            dt_poz.Columns.Add("vytvoril_os_cislo", typeof(decimal));
            dt_poz.Columns.Add("vytvoril_cislo_pom", typeof(short));
            for (int i = 0; i < dt_poz.Rows.Count; i++)
            {
                int id_poz = Convert.ToInt32(dt_poz.Rows[i]["id_poz"]);
                decimal os_cislo = Convert.ToDecimal(dt_poz.Rows[i]["os_cislo"]);
                // Stays -1 when the request row has no cislo_pom.
                short cislo_pom = -1;
                if (dt_poz.Rows[i]["cislo_pom"] != DBNull.Value)
                {
                    cislo_pom = Convert.ToInt16(dt_poz.Rows[i]["cislo_pom"]);
                }
                // The creator's numbers are copied into separate columns now, because the
                // expansion step below overwrites os_cislo and cislo_pom with the employees named
                // in the request.
                dt_poz.Rows[i]["vytvoril_os_cislo"] = os_cislo;
                dt_poz.Rows[i]["vytvoril_cislo_pom"] = cislo_pom;

                List<string> adresati = WorkflowProces.GetAdresati(id_poz);
                // Duplicates are removed and at most two names are kept; for example a, b, a, c
                // gives "a,b".
                string adresati_str = string.Join(",", adresati.Distinct().Take(2).ToList());
                dt_poz.Rows[i]["adresat"] = adresati_str;
                // Produces the number and full name separated by a space, for example "1234 "
                // followed by the name.
                dt_poz.Rows[i]["vytvoril"] = string.Format("{0} {1}",os_cislo, Pracovnik.CeleJmeno(os_cislo));
            }

            //naplnim zamestnance kteri jsou v pozadavku - prvni do puvodniho radku, kazdy dalsi do noveho radku
            foreach (Tuple<string, bool> tu in exp_typePoz_nezamec_indent.Where(aa => aa.Item2).ToList())
            {
                // The type name from the enum is put into a DataTable filter expression, picking
                // the rows of that type only.
                DataRow[] rows = dt_poz.Select("typp='" + tu.Item1 + "'");
                for (int i = 0; i < rows.Length; i++)
                {
                    int id_poz = Convert.ToInt32(rows[i]["id_poz"]);
                    // Marks the row as processed; rows copied from it inherit the mark, and the
                    // loop after the expansion removes it again.
                    rows[i]["typp"] = "-" + tu.Item1;
                    object[] values = null;
                    DataRow dr_poz = null;
                    object odkud = _createInstancePozadavku(tu.Item1, id_poz);
                    // Each such class must have a public parameterless instance method
                    // GetZamVPozadavku returning a DataTable; it is invoked with no arguments.
                    DataTable dt_zam = (DataTable)odkud.GetType().GetMethod("GetZamVPozadavku").Invoke(odkud, new object[] {});
                    for (int j = 0; j < dt_zam.Rows.Count; j++)
                    {
                        // The first employee overwrites the original row, and each further
                        // employee gets a new row built from the original values. For example,
                        // three employees give the original row plus two added rows. With no
                        // employees, the row keeps the creator's data.
                        if (j == 0)
                        {
                            // ItemArray returns a copy taken before the first employee's fields
                            // are written, so added rows start from the original request values.
                            values = rows[i].ItemArray;
                            dr_poz = rows[i];
                        }
                        else
                        {
                            dr_poz = dt_poz.Rows.Add(values);
                        }
                        dr_poz["os_cislo"] = dt_zam.Rows[j]["os_cislo"];
                        dr_poz["cislo_pom"] = dt_zam.Rows[j]["cislo_pom"];
                        dr_poz["kmen_str"] = dt_zam.Rows[j]["kmen_str"];
                        dr_poz["prijmeni"] = dt_zam.Rows[j]["prijmeni"];
                        dr_poz["jmeno"] = dt_zam.Rows[j]["jmeno"];
                    }
                }
            }

            //strip "-"
            foreach (DataRow dr_poz in dt_poz.Rows)
            {
                string s = dr_poz["typp"].ToString();
                if (s.StartsWith("-"))
                {
                    // Removes the processing mark added during expansion, so typp again holds the
                    // plain type name.
                    dr_poz["typp"] = s.Substring(1);
                }

                if (dr_poz["text"] != DBNull.Value)
                {
                    string st = dr_poz["text"].ToString();
                    // Deletes the "[%" and "%]" delimiters but keeps the text between them; the
                    // same is done for typ below.
                    dr_poz["text"] = st.Replace("[%","").Replace("%]","");
                }

                if (dr_poz["typ"] != DBNull.Value)
                {
                    string st = dr_poz["typ"].ToString();
                    dr_poz["typ"] = st.Replace("[%", "").Replace("%]", "");
                }
            }                                    

            //odfiltruju neco co tam nema co délat
            DataTable tab_zamToPoz_str = PozadavekZpracovaniAbstract.GetDataTableProZamVPozadavkuStructure();
            // Keeps text, adresat, id_poz, typp and vytvoril, plus any column present in the
            // structure table; every other column is removed, including the added creator columns
            // unless the structure has them.
            for(int i = 0; i < dt_poz.Columns.Count;i++)
            {
                if (dt_poz.Columns[i].ColumnName != "text" &&
                    dt_poz.Columns[i].ColumnName != "adresat" &&
                    dt_poz.Columns[i].ColumnName != "id_poz" &&
                    dt_poz.Columns[i].ColumnName != "typp" &&
                    dt_poz.Columns[i].ColumnName != "vytvoril" &&
                    !tab_zamToPoz_str.Columns.Contains(dt_poz.Columns[i].ColumnName))
                {
                    dt_poz.Columns.Remove(dt_poz.Columns[i]);
                    // Removing a column shifts the later ones down by one, so the index steps back
                    // to avoid skipping the next column.
                    i--;
                }
            }

            return dt_poz;
        }

        /// <summary>
        /// Resolves the class by the name "AlriDor.Pozadavky.Pozadavek" + typ, so every enum member
        /// except nespecifikovano needs a class with that exact name. With an id above zero, the
        /// constructor that takes an int is used.
        /// </summary>
        private object _createInstancePozadavku(string typ, int id_poz = 0)
        {
            // Type.GetType with a name that is not assembly-qualified only searches the calling
            // assembly and the core library, so the request classes must live there.
            var theType = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
            object instance = null;

            if (id_poz > 0)
            {
                instance = Activator.CreateInstance(theType, new object[] { id_poz });
            }
            else
            {
                instance = Activator.CreateInstance(theType);
            }

            return instance;
        }

        [PBProxyMethod]
        public static void NacistPB(DateTime obdobi, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            DefSestavyOtevrenePoz sestava = new DefSestavyOtevrenePoz();
            DataTable dt = sestava.DataBind(obdobi);
            // The table is turned into a string in DataWindow data style with its structure, and
            // that string is the only result handed back through the ref parameter.
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(dt);
            dt.Dispose();
            GC.SuppressFinalize(dt);
        }
    }
}
