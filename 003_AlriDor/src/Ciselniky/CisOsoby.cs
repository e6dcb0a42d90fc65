/*
 * Builds lists and name lookups over persons of one type by joining osoby with osoby_typ. An
 * instance holds the type and uses it in SelectNazev. The static Seznam overloads fill in
 * defaults, such as the current employee's company from Globals and the default columns, template
 * and ordering, and they all end in the full overload. That overload assembles the SQL text and
 * runs it with an extra cely_nazev column. It then fills that column from a {column} template for
 * each row and can remove duplicate rows.
 */
using System;
using System.Data;
using AlriDor.Data;
using System.Linq;
using AlriDor.Obecne;
using System.Text.RegularExpressions;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Univerzální číselník pro osoby. Implementace dle typu.
    /// </summary>
    [AuthorAttribute("XY", "2009-08-14")]
    public class CisOsoby : CisBaseDb
    {
        /// <summary>
        /// Person type set by the public constructor and written into the query text of
        /// SelectNazev.
        /// </summary>
        private string _typOsoby;

        /// <summary>
        /// Privátní konstruktor
        /// </summary>
        private CisOsoby()
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="typOsoby">Typ osoby</param>
        public CisOsoby(string typOsoby)
        {
            _typOsoby = typOsoby;
        }

        public override string SelectNazev
        {
            // The type goes into the SQL as a literal with each apostrophe doubled, and a null
            // type becomes ''; the person is then matched by n_pole1 against @cislo within that
            // type.
            get { return "select osoby.nazev from osoby, osoby_typ where osoby.id_osoby = osoby_typ.id_osoby and osoby_typ.n_pole1 = @cislo and osoby_typ.typ = '" + (_typOsoby ?? "").Replace("'", "''") + "'"; }
        }

        #region Seznam
        /// <summary>
        /// Seznam podle typu osoby
        /// </summary>
        /// <param name="typOsoby">Typ osoby</param>
        /// <returns></returns>
        public static DataTable Seznam(string typOsoby)
        {
            return Seznam(typOsoby, Globals.ViceIcoInfo.IdPodnikuAktZamestnance); //hlavni podnik
        }

        public static DataTable Seznam(string typOsoby, Nullable<int> id_podniku)
        {
            return Seznam(typOsoby, id_podniku, null, null, null);
        }

        /// <summary>
        /// Keeps the default columns, template and ordering but lets the caller switch off
        /// duplicate removal.
        /// </summary>
        public static DataTable Seznam(string typOsoby, Nullable<int> id_podniku, bool distinct)
        {
            return Seznam(typOsoby, id_podniku, null, null, null, null, distinct);
        }

        public static DataTable Seznam(string typOsoby, string pole, string cely_nazev_format_string, string order_by)
        {
            return Seznam(typOsoby, Globals.ViceIcoInfo.IdPodnikuAktZamestnance, pole, cely_nazev_format_string, order_by);
        }

        public static DataTable Seznam(string typOsoby, string pole, string cely_nazev_format_string, string where, string order_by)
        {
            return Seznam(typOsoby, Globals.ViceIcoInfo.IdPodnikuAktZamestnance, pole, cely_nazev_format_string, where, order_by);
        }

        public static DataTable Seznam(string typOsoby, Nullable<int> id_podniku, string pole, string cely_nazev_format_string, string order_by)
        {
            return Seznam(typOsoby, id_podniku, pole, cely_nazev_format_string, null, order_by);
        }

        public static DataTable Seznam(string typOsoby, Nullable<int> id_podniku, string pole, string cely_nazev_format_string, string where, string order_by)
        {
            // Every overload without the distinct flag ends here with distinct set to true.
            return Seznam(typOsoby, id_podniku, pole, cely_nazev_format_string, where, order_by, true);
        }


        public static DataTable Seznam(string typOsoby, Nullable<int> id_podniku, string pole, string cely_nazev_format_string, string where, string order_by, bool distinct)
        {
            // Empty arguments fall back to the columns n_pole1 and nazev, the template "{n_pole1}
            // - {nazev}" and ordering by n_pole1, so the default template's placeholders match the
            // default columns.
            pole = string.IsNullOrEmpty(pole) ? "n_pole1,nazev" : pole;
            cely_nazev_format_string = string.IsNullOrEmpty(cely_nazev_format_string) ? "{n_pole1} - {nazev}" : cely_nazev_format_string;
            order_by = string.IsNullOrEmpty(order_by) ? "n_pole1" : order_by;

            string strSQL = "SELECT " + (string.IsNullOrEmpty(pole) ? "*" : pole)
                            + @" FROM osoby INNER JOIN osoby_typ ON osoby_typ.id_osoby = osoby.id_osoby ";
            DataTable dt;
            MatchCollection mc;

            // A WHERE clause, including the caller's where text, is added only when a type or a
            // company id is given, and the company filter applies only to ids above zero. pole,
            // where and order_by go in as raw SQL, so they must be valid fragments. Example: type
            // "ab", id 3 and where "x = 1" give "WHERE x = 1 AND osoby_typ.typ = 'ab' AND
            // osoby.id_podniku = 3 ORDER BY n_pole1".
            if (!string.IsNullOrEmpty(typOsoby) || id_podniku.HasValue)
            {
                strSQL += "WHERE"
                          + (string.IsNullOrEmpty(where) ? "" : " " + where + " AND");
                strSQL += (string.IsNullOrEmpty(typOsoby) ? "" : " osoby_typ.typ = '" + typOsoby.Replace("'", "''") + "'")
                          + (string.IsNullOrEmpty(typOsoby) || !id_podniku.HasValue || id_podniku <= 0 ? "" : " AND")
                          + (!id_podniku.HasValue || id_podniku <= 0 ? "" : " osoby.id_podniku = " + id_podniku.ToString());
            }
            strSQL += " ORDER BY " + order_by;

            // The extra cely_nazev column is requested so that the loop below can fill it for each
            // row.
            dt = SqlPrikaz.ExecuteCommand(strSQL, new DataColumn[] { new DataColumn("cely_nazev", typeof(string)) }, true);

            // Captures the text inside each pair of braces that holds no braces itself, so
            // "{n_pole1} - {nazev}" yields the matches n_pole1 and nazev.
            Regex regex = new Regex(@"(?<=\{)([^\{\}]*)(?=\})");
            mc = regex.Matches(cely_nazev_format_string);

            foreach (DataRow dr in dt.Rows)
            {
                string value = cely_nazev_format_string;
                foreach (Match m in mc)
                {
                    // Each placeholder must name a column of the result, or the row indexer
                    // throws. For example, n_pole1 7 and nazev "Alfa" give "7 - Alfa", and a
                    // DBNull value becomes an empty string.
                    value = value.Replace("{" + m.Value + "}", dr[m.Value].ToString());
                }
                dr["cely_nazev"] = value;
            }

            if (distinct)
            {
                // ToTable(true) keeps one row for each distinct combination of all column values,
                // cely_nazev included.
                dt = dt.DefaultView.ToTable(true);
            }

            return dt;
        }
        #endregion

    }


}
