/*
 * Returns a fixed list of relationship terms as a two-column table, optionally led by an empty
 * row. It uses no database or resource lookup.
 */
using System.Data;

namespace AlriDor.Ciselniky
{
    [AuthorAttribute("AB", "2014-03-24")]
    public class CisRodinVztahy
    {
        /// <summary>
        /// Each row stores the same text in vztah and vztah_text, so the stored value and the shown
        /// text are identical. The fourteen rows keep the order in which they are added, so a new
        /// term goes where it should appear in the list.
        /// </summary>
        public DataTable SeznamRodinVztahu(bool pridatPrazdnyRadek)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("vztah", typeof(string));
            dt.Columns.Add("vztah_text", typeof(string));
            if (pridatPrazdnyRadek)
            {
                // The blank row has DBNull in both columns and comes before all terms.
                dt.Rows.Add();
            }
            var dr = dt.Rows.Add();
            dr["vztah"] = "syn";
            dr["vztah_text"] = "syn";
            var dr1 = dt.Rows.Add();
            dr1["vztah"] = "dcera";
            dr1["vztah_text"] = "dcera";
            var dr2 = dt.Rows.Add();
            dr2["vztah"] = "dítě";
            dr2["vztah_text"] = "dítě";
            var dr3 = dt.Rows.Add();
            dr3["vztah"] = "vnuk";
            dr3["vztah_text"] = "vnuk";
            var dr4 = dt.Rows.Add();
            dr4["vztah"] = "vnučka";
            dr4["vztah_text"] = "vnučka";
            var dr5 = dt.Rows.Add();
            dr5["vztah"] = "v péči";
            dr5["vztah_text"] = "v péči";
            var dr6 = dt.Rows.Add();
            dr6["vztah"] = "manžel";
            dr6["vztah_text"] = "manžel";
            var dr7 = dt.Rows.Add();
            dr7["vztah"] = "manželka";
            dr7["vztah_text"] = "manželka";
            var dr8 = dt.Rows.Add();
            dr8["vztah"] = "druh";
            dr8["vztah_text"] = "druh";
            var dr9 = dt.Rows.Add();
            dr9["vztah"] = "družka";
            dr9["vztah_text"] = "družka";
            var dr10 = dt.Rows.Add();
            dr10["vztah"] = "matka";
            dr10["vztah_text"] = "matka";
            var dr11 = dt.Rows.Add();
            dr11["vztah"] = "otec";
            dr11["vztah_text"] = "otec";
            var dr12 = dt.Rows.Add();
            dr12["vztah"] = "partner";
            dr12["vztah_text"] = "partner";
            var dr13 = dt.Rows.Add();
            dr13["vztah"] = "partnerka";
            dr13["vztah_text"] = "partnerka";
            return dt;
        }
    }
}
