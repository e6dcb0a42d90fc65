/*
 * Lists rows of sko_cisl with cislo, text_osve and a combined label, and looks up text_osve for a
 * single code. The full overload appends a caller-supplied condition to a fixed base query and
 * reads through a reader closed in finally. It can then re-sort the result through the default
 * view. The parameterless overload is the one marked as the data-source select.
 */
using AlriDor.Data;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Ciselniky
{
    [DataObject]
    public class CisSkoCisl : CisBaseDb
    {
        public override string SelectNazev
        {
            get { return "select text_osve from sko_cisl where cislo = '@cislo'"; }
        }

        public DataTable SkoCislSeznam(string sort, string podminka, bool pridatPrazdnyRadek)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("text_osve", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));

            IDataReader rdr = null;
            try
            {
                if (pridatPrazdnyRadek)
                {
                    dt.Rows.Add();
                }
                // WHERE 1=1 lets podminka be appended as-is, so podminka must begin with its own
                // AND, as in the parameterless overload.
                string sqlSelect = "SELECT cislo, text_osve FROM sko_cisl WHERE 1=1";

                if (!string.IsNullOrEmpty(podminka))
                {
                    sqlSelect += podminka;
                }

                rdr = SqlPrikaz.ExecuteReader(sqlSelect);

                while (rdr.Read())
                {
                    string cislo = GetNullOrData.GetString(rdr, "cislo").Trim();
                    // text_osve is read through GetStringPreklad, while cislo uses plain
                    // GetString.
                    string text_osve = GetNullOrData.GetStringPreklad(rdr, "text_osve").Trim();
                    string cely_nazev = cislo + " - " + text_osve;

                    var dr = dt.Rows.Add();
                    dr["cislo"] = cislo;
                    dr["text_osve"] = text_osve;
                    dr["cely_nazev"] = cely_nazev;
                }
            }
            finally
            {
                // The reader is closed and disposed even when reading throws.
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr.Dispose();
                }
            }

            // sort must not be null. A value such as "text_osve" is applied to the default view,
            // and ToTable builds a new table in that order, with the blank row sorted along with
            // the rest.
            if (sort.Length > 0)
            {
                dt.DefaultView.Sort = sort;
                dt = dt.DefaultView.ToTable();
            }
            return dt;
        }

        public DataTable SkoCislSeznam(string sort, string podminka)
        {
            return SkoCislSeznam(sort, podminka, false);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SkoCislSeznam()
        {
            // Default list: sorted by text_osve, limited to rows whose nenabizet is 2 or null,
            // with no blank row.
            return SkoCislSeznam("text_osve", " AND ( nenabizet = 2 OR nenabizet IS NULL )", false);
        }

        public static string TextOsve(string cislo)
        {
            // cislo is trimmed before it is turned into a literal, so a null cislo throws here.
            return SqlPrikaz.ExecuteScalarStringPreklad("SELECT text_osve FROM sko_cisl WHERE cislo = " + SqlPrikaz.ValueToString(cislo.Trim()), "");
        }
    }
}
