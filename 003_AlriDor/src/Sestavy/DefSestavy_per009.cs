/*
 * Builds a report of work positions valid on a key date, comparing the places each position
 * requires with how many are filled, and adds centre, division, group and category names to each
 * row. DataBind fills the inherited Table in stages. One SQL query adds a row per position with
 * its systemisation flag and occupancy. A batch attribute load then fills the remaining attributes
 * and the required and free counts, and rows whose centre the user's row rights reject are
 * removed. Three lookup passes write names for the distinct group, division and category numbers
 * left. DataBind_smazat is a separate per-row build that filters positions by a scope chosen in
 * the arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Data;
using AlriDor.Ciselniky;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    [DataObject]
    public class DefSestavy_per009 : SestavaParent
    {
        /// <summary>
        /// Entry point that uses today's date as the key date; the flag travels in OAB1 and decides
        /// whether occupancy counts contracts or sums their contracted workload.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(bool pouzit_uvazky)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = DateTime.Now.Date;
            args.OAB1 = pouzit_uvazky;
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The key date drives every validity test in the query and the centre list.
            DateTime datum = args.DatumOd;
            AlriDor.Prava.RadkovePrava rp = Globals.RadkovePrava;

            decimal pozadovano = 0, obsazeno = 0, volnych = 0;
            //hodnoty volby:
            bool pouzit_uvazky = args.OAB1;

            CisStredisko cstr = new CisStredisko();
            // Loaded once for the key date and searched in memory for each row below, rather than
            // queried per position.
            DataTable strediska = cstr.VsechnaStrediska(datum, datum);

            // Switches the occupancy subquery: with two active contracts of workload 1.0 and 0.5,
            // count(*) yields 2 while sum(smluv_pom_uv) yields 1.5. Only one of these two fixed
            // fragments is spliced into the SQL.
            string pocet = " count(*) ";
            if (pouzit_uvazky)
                pocet = " sum(smluv_pom_uv) ";

            //naplnim radky tabulky
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("datum", DbType.Date, datum));
            // Selects positions valid on @datum, where a NULL start or end counts as open, skips
            // ids of zero or below and orders by position number. Column 3 counts systemisation
            // records valid on the date; column 4 measures contracts started by the date and not
            // ended before it.
            IDataReader dr = SqlPrikaz.ExecuteReader(@"select id_pracmist, cis_pracmist, naz_pracmist, (select count(*) from systemizace S where S.id_pracmist=prac_mist.id_pracmist " +
                " and (datum_od<=@datum or datum_od IS NULL) and (datum_do>=@datum or datum_do IS NULL))," +
                " (select " + pocet + " from prac_pom P " +
                " where P.id_pracmist=prac_mist.id_pracmist " +
                " and datum_nastupu<=@datum and (datum_ukonc>=@datum or datum_ukonc is null)) " +
                " from prac_mist " +
                " where (datum_od<=@datum " +
                " or datum_od IS NULL) " +
                " and (datum_do>=@datum or datum_do IS NULL) " +
                " and id_pracmist > 0 " +
                " order by cis_pracmist", par);
            while (dr.Read())
            {
                int id_mista = GetNullOrData.GetInt32(dr, 0, 0);
                string cis_pracmist = GetNullOrData.GetString(dr, 1);
                string naz_pracmist = GetNullOrData.GetString(dr, 2);
                int systemiz = GetNullOrData.GetInt32(dr, 3, 0);

                // Turns the count into a 0/1 flag, so a position with 3 valid systemisation
                // records still shows 1.
                if (systemiz > 1)
                    systemiz = 1;

                // sum() gives a decimal and is NULL when no contract is active, while count()
                // gives an integer; both are read with 0 as the fallback so the row holds a
                // number.
                if (pouzit_uvazky)
                    obsazeno = GetNullOrData.GetDecimal(dr, 4, 0);
                else
                    obsazeno = GetNullOrData.GetInt32(dr, 4, 0);

                // Only the key, name, occupancy and flag are set here; the next pass fills the
                // remaining columns.
                DataRow row = Table.Rows.Add();
                row["id_mista"] = id_mista;
                row["prac_misto"] = (cis_pracmist + " " + naz_pracmist);
                row["obsazeno"] = obsazeno;
                row["systemiz"] = systemiz;
            }
            dr.Close();

            // Ids of all rows, so the five attribute kinds can be loaded for every position in one
            // PracMistAtrib call, taken at today's date rather than the report date.
            List<int> ids = Table.AsEnumerable().Select(aa => aa.Field<int>("id_mista")).ToList();
            List<short> prac_misto_obsazeno_atributy_cisla = new List<short>();
            prac_misto_obsazeno_atributy_cisla.Add((short)DalsiAtributyPM.STR);
            prac_misto_obsazeno_atributy_cisla.Add((short)DalsiAtributyPM.PracKateg);
            prac_misto_obsazeno_atributy_cisla.Add((short)DalsiAtributyPM.Vedouci);
            prac_misto_obsazeno_atributy_cisla.Add((short)DalsiAtributyPM.VzdelaniJaz);
            prac_misto_obsazeno_atributy_cisla.Add((short)DalsiAtributyPM.Pozadavky);
            DateTime dnes = DateTime.Now;
            PracMistAtrib pracmistatrib = new PracMistAtrib(ids, prac_misto_obsazeno_atributy_cisla, null, dnes.Date);

            foreach (DataRow row in Table.Rows)
            {
                int id_mista = Convert.ToInt32(row["id_mista"]);
                obsazeno = 0;
                // obsazeno is reset for each row and read back from the row, so a DBNull value
                // counts as 0.
                if (row["obsazeno"] != DBNull.Value)
                    obsazeno = Convert.ToDecimal(row["obsazeno"]);

                // The centre code read here is later matched against the centre list and checked
                // against row rights.
                string str = pracmistatrib.HodnotaAtributu(id_mista, (short)1);
                row["str"] = str;
                int prac_kateg;
                // A category that is not a whole number leaves the column DBNull, so the category
                // name pass skips it.
                if (Int32.TryParse(pracmistatrib.HodnotaAtributu(id_mista, (short)6), out prac_kateg))
                    row["prac_kateg"] = prac_kateg;

                //vedouci místo
                string vedouci = pracmistatrib.HodnotaAtributu(id_mista, (short)60);
                // Flag is 1 only when the value starts with A in either case; "N" or an empty
                // value gives 0.
                row["vedouci"] = (!String.IsNullOrEmpty(vedouci) && vedouci.Substring(0, 1).ToUpper() == "A") ? 1 : 0;

                //jazykové vzdělání místo
                string vzdelani_jaz = pracmistatrib.HodnotaAtributu(id_mista, (short)63);
                // Any non-empty value counts as a language requirement.
                row["jaz_vzdelani"] = (!String.IsNullOrEmpty(vzdelani_jaz)) ? 1 : 0;

                string pozadavky = pracmistatrib.HodnotaAtributu(id_mista, (short)4);
                // An empty requirement means one place is expected; a non-empty value that
                // StrDecNum cannot turn into a number gives 0.
                pozadovano = 1;
                if (!String.IsNullOrEmpty(pozadavky))
                    pozadovano = F_String.StrDecNum(pozadavky) ?? 0;
                row["pozadovano"] = pozadovano;

                // Can go negative: 1 required with occupancy 1.5 gives -0.5 free.
                volnych = pozadovano - obsazeno;
                row["volnych"] = volnych;

                // If several centres share the code, each non-null field ends up with the value
                // from the last matching row; with no match, the name, division and group stay
                // DBNull.
                IEnumerable<DataRow> qdt = strediska.AsEnumerable().Where(aa => aa.Field<string>("str") == str);
                foreach (var item in qdt.Select(aa => new { nazev = aa.Field<string>("nazev"), cis_divize = aa.Field<int?>("cis_divize"), skup_str = aa.Field<int?>("skup_str") }))
                {
                    if (item.nazev != null)
                        row["str_nazev"] = item.nazev;
                    if (item.cis_divize != null)
                        row["cis_divize"] = item.cis_divize;
                    if (item.skup_str != null)
                        row["skup_str"] = item.skup_str;
                }
            }

            //smazání pracovních míst které nejsou v pravu
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                // Rows with no centre are dropped, as well as rows the user's row rights do not
                // allow.
                string strRadku = Table.Rows[i]["str"].SafeString();
                if (string.IsNullOrEmpty(strRadku) || !rp.Stredisko(strRadku))
                {
                    // After RemoveAt the next row shifts into index i, so stepping back keeps it
                    // from being skipped.
                    Table.Rows.RemoveAt(i);
                    i--;
                }
            }

            //vložení skupin a divizí do pracovních míst #1
            IEnumerable<int> q2 = Table.AsEnumerable().Where(aa=>aa.Field<int?>("skup_str") != null).Select(aa => aa.Field<int>("skup_str")).Distinct<int>();
            // Each distinct group number is looked up once and written as the number, a space and
            // the name to every row carrying it; an unknown number leaves just the number and a
            // trailing space.
            CisSkupStred skupstr = new CisSkupStred();
            DataTable skup_nazev = skupstr.VsechnySkupiny();
            foreach (int ss in q2)
            {
                string nazev = skup_nazev.AsEnumerable().Where(aa => aa.Field<int>("skup_str") == ss).Select(aa => aa.Field<string>("skup_nazev")).FirstOrDefault();
                foreach (var row in Table.Select("skup_str=" + ss))
                    row["skup_nazev"] = ss + " " + nazev;
            }

            // Same pass for divisions, taking the name from naz_divize.
            IEnumerable<int> q3 = Table.AsEnumerable().Where(aa => aa.Field<int?>("cis_divize") != null).Select(aa => aa.Field<int>("cis_divize")).Distinct<int>();
            CisDivize cdivize = new CisDivize();
            DataTable div_nazev = cdivize.VsechnyDivize();
            foreach (int ss in q3)
            {
                string nazev = div_nazev.AsEnumerable().Where(aa => aa.Field<int>("cis_divize") == ss).Select(aa => aa.Field<string>("naz_divize")).FirstOrDefault();
                foreach (var row in Table.Select("cis_divize=" + ss))
                    row["divize_nazev"] = ss + " " + nazev;
            }

            //vložení pracovních kategorií do položky prac_kateg_nazev #2
            DataTable pkt = CisPracKateg.Seznam(false);
            // Read as short? because prac_kateg is declared Int16 in GetSloupce; another type
            // would make Field throw.
            IEnumerable<short> q4 = Table.AsEnumerable().Where(aa => aa.Field<short?>("prac_kateg") != null).Select(aa => aa.Field<short>("prac_kateg")).Distinct<short>();
            foreach (short vs in q4)
            {
                string nazev = pkt.AsEnumerable().Where(aa => aa.Field<short>("cislo") == vs).Select(aa => aa.Field<string>("nazev")).FirstOrDefault();
                foreach (var row in Table.Select("prac_kateg=" + vs))
                    row["prac_kateg_nazev"] = vs + " " + nazev;
            }

            // Rows keep the position-number order from the query, minus those removed for rights.
            return Table;
        }

        /// <summary>
        /// Alternative build that returns the still-empty Table when OAS0 is null; otherwise it
        /// always measures occupancy by summed workload and reads each attribute with a separate
        /// AtributPM call per position at the key date.
        /// </summary>
        protected DataTable DataBind_smazat(RetrieveArgs args)
        {
            DateTime datum = args.DatumOd;
            AlriDor.Prava.RadkovePrava rp = Globals.RadkovePrava;
            decimal pozadovano = 0, obsazeno = 0, volnych = 0;
            int? i_count = 0;
            if (args.OAS0 == null)
                return Table;

            //naplnim radky tabulky
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("datum", DbType.Date, datum));
            IDataReader dr = SqlPrikaz.ExecuteReader(@"select id_pracmist, cis_pracmist, naz_pracmist, (select count(*) from systemizace S where S.id_pracmist=prac_mist.id_pracmist " +
                " and (datum_od<=@datum or datum_od IS NULL) and (datum_do>=@datum or datum_do IS NULL))," +
                " (select sum(smluv_pom_uv) from prac_pom P " +
                " where P.id_pracmist=prac_mist.id_pracmist " +
                " and datum_nastupu<=@datum and (datum_ukonc>=@datum or datum_ukonc is null)) " +
                " from prac_mist " +
                " where (datum_od<=@datum " +
                " or datum_od IS NULL) " +
                " and (datum_do>=@datum or datum_do IS NULL) " +
                " and id_pracmist > 0 " +
                " order by cis_pracmist", par);
            while (dr.Read())
            {
                var id_mista = GetNullOrData.GetInt32(dr, 0, 0);
                var cis_pracmist = GetNullOrData.GetString(dr, 1);
                var naz_pracmist = GetNullOrData.GetString(dr, 2);
                var systemiz = GetNullOrData.GetInt32(dr, 3, 0);
                obsazeno = GetNullOrData.GetDecimal(dr, 4, 0);

                string str = PracovniMista.PracMisto.AtributPM(id_mista, (short)DalsiAtributyPM.STR, datum);
                ParametryPrikazu par2 = new ParametryPrikazu();

                // With "vse" every position is kept; any other scope first requires a centre that
                // row rights allow, and "stred", "divize" and "skup" each add a further match,
                // while other values keep only that rights check.
                if (args.OAS0 != "vse")
                {
                    if (String.IsNullOrEmpty(str))
                        continue;

                    if (!String.IsNullOrEmpty(str))
                    {
                        if (!rp.Stredisko(str))
                            continue;
                        if (args.OAS0 == "stred")
                        {
                            // Centre scope keeps only positions whose centre equals PracStr
                            // exactly.
                            if (args.PracStr != str)
                                continue;
                        }
                        else if (args.OAS0 == "divize")
                        {
                            par2 = new ParametryPrikazu();
                            par2.Add(new VelmeZo("divize", DbType.Int32, args.Divize));
                            par2.Add(new VelmeZo("str", DbType.String, str));
                            // Keeps the position only when the stred table has a row tying its
                            // centre to the requested division.
                            i_count = SqlPrikaz.ExecuteScalar<int>("select count(*) from stred where cis_divize=@divize and str=@str", ref par2);
                            if (i_count == 0)
                                continue;
                        }
                        else if (args.OAS0 == "skup")
                        {
                            par2 = new ParametryPrikazu();
                            // Group scope also takes its group number from the Divize argument.
                            par2.Add(new VelmeZo("skup_str", DbType.Int32, args.Divize));
                            par2.Add(new VelmeZo("stred", DbType.String, str));
                            i_count = SqlPrikaz.ExecuteScalar<int>("select count(*) from stred where skup_str=@skup_str and str=@stred", ref par2);
                            if (i_count == 0)
                                continue;
                        }
                    }
                }

                DataRow row = Table.Rows.Add();
                // Unlike DataBind, the number and name are trimmed and joined with a hyphen.
                row["prac_misto"] = cis_pracmist.Trim() + "-" + naz_pracmist.Trim();
                string prac_kateg = PracovniMista.PracMisto.AtributPM(id_mista, (short)DalsiAtributyPM.PracKateg, datum);
                if (!String.IsNullOrEmpty(prac_kateg))
                {
                    // Stores the full category name rather than the number.
                    string naz = CisPracKateg.CelyNazev(prac_kateg);
                    row["prac_kateg"] = naz;
                }
                string vedouci = PracovniMista.PracMisto.AtributPM(id_mista, (short)DalsiAtributyPM.Vedouci, datum);
                // Same A-prefix rule as in DataBind, stored as a boolean.
                row["vedouci"] = (!String.IsNullOrEmpty(vedouci) && vedouci.Substring(0, 1).ToUpper() == "A") ? true : false;
                string vzdelani_jaz = PracovniMista.PracMisto.AtributPM(id_mista, (short)DalsiAtributyPM.VzdelaniJaz, datum);
                row["jaz_vzdelani"] = (!String.IsNullOrEmpty(vzdelani_jaz)) ? true : false;
                // Always false in this build.
                row["zvlastni"] = false;
                row["systemiz"] = systemiz;
                string pozadavky = PracovniMista.PracMisto.AtributPM(id_mista, (short)DalsiAtributyPM.Pozadavky, datum);
                // Same rule as DataBind: 1 required by default, 0 for a value StrDecNum cannot
                // parse.
                pozadovano = 1;
                if (!String.IsNullOrEmpty(pozadavky))
                    pozadovano = F_String.StrDecNum(pozadavky) ?? 0;
                volnych = pozadovano - obsazeno;
                row["pozadovano"] = pozadovano;
                row["volnych"] = volnych;
                row["obsazeno"] = obsazeno;
            }
            dr.Close();

            return Table;
        }

        /// <summary>
        /// Column set used by both builds; three-argument entries carry a display caption and
        /// two-argument ones do not. id_mista must stay Int32 and prac_kateg Int16 to match the
        /// Field calls in DataBind.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce() 
            {
                {"id_mista", typeof(Int32)},
                {"cis_divize", typeof(Int32)},
                {"divize_nazev", typeof(String)},
                {"skup_str", typeof(Int32)},
                {"skup_nazev", typeof(String)},
                {"str", typeof(String)},
                {"str_nazev", typeof(String)},
                {"prac_misto", "Pracovní místo", typeof(String)}, 
                {"prac_kateg", "Pracovní kategorie", typeof(Int16)}, 
                {"prac_kateg_nazev", typeof(String)},
                {"systemiz", "Systemiz.", typeof(Int32)}, 
                {"vedouci", "Vedoucí", typeof(Int32)},
                {"jaz_vzdelani", "Jazyk. vzdělání", typeof(Int32)},
                {"zvlastni", "Zvláštní pož.", typeof(Boolean)}, 
                {"pozadovano", "Požadováno", typeof(Decimal)}, 
                {"volnych", "Volných", typeof(Decimal)}, 
                {"obsazeno", "Obsazeno", typeof(Decimal)} 
            }; 
        }

    }
}
