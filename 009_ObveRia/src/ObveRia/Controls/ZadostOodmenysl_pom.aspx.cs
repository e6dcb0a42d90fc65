/*
 * Exposes a page web method that reports which employees, in a list of entries held in session,
 * have entries whose code requires a note but whose note is empty. It parses the JSON input, loads
 * those codes from the database, picks the session list by request id and joins the two into an
 * HTML list of employee and code lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.WebControls;
using AlriDor.Obecne;

using AlriDor.Pozadavky;
using System.Xml.Serialization;
using System.Data;
using Telerik.Web.UI.Calendar;
using ObveRia.Controls;


namespace ObveRia.Controls
{
    public partial class ZadostOodmenysl_pom : System.Web.UI.Page
    {
        /// <summary>
        /// Test poznamek
        /// </summary>
        /// <param name="data">JSON pole s id_pozadavku a insert</param>
        /// <returns>Html</returns>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string TestujPoznamky(string data)
        {
            var s = new System.Web.Script.Serialization.JavaScriptSerializer();
            dynamic d = s.Deserialize<dynamic>(data);
            int id_pozadavku = 0;
            if (!String.IsNullOrEmpty(d[0]["id_pozadavku"]))
                id_pozadavku = Convert.ToInt32(d[0]["id_pozadavku"]);


            // The second array element carries the insert flag; the first carries the request id,
            // left at 0 when missing or empty.
            bool ins = Convert.ToBoolean(d[1]["insert"]);
            int id_ins = 0;
            // When inserting, the session key uses 0 instead of the request id, so a request with
            // id 15 reads key SessionConstanta + "15" only when not inserting.
            if (!ins) id_ins = id_pozadavku;

            System.Text.StringBuilder str = new System.Text.StringBuilder();

            string sql_kody = @"select distinct kod from poriz_kody where povinna_pozn='a' ";
            DataTable dt = SqlPrikaz.ExecuteCommand(sql_kody);

            // Field<short> expects the kod column to be typed as short.
            List<short> lst_kody = dt.AsEnumerable().Select(aa => aa.Field<short>("kod")).ToList();
            if (lst_kody.Count > 0)
            {
                List<System.Web.UI.Pair> lstPair = new List<System.Web.UI.Pair>();
                var prom = SessionInfo.GetVariable(Pozadavekodmenysl.SessionConstanta + id_ins.ToString());
                // With no list in session, nothing is collected and the result stays empty.
                if (prom != null)
                {
                    List<AlriDor.Pozadavky.Str_porizovak> lstCalc = (List<AlriDor.Pozadavky.Str_porizovak>)prom;
                    foreach (Str_porizovak item in lstCalc)
                    {
                        var vc = item.Items.Where(aa => lst_kody.Contains((short)aa.Kod) && String.IsNullOrEmpty(aa.Poznamka)).
                           Select(aa => new System.Web.UI.Pair()
                           {
                               First = item.Os_cislo,
                               Second = aa.Kod,
                           });

                        lstPair.AddRange(vc);
                    }
                }
                if (lstPair.Count > 0)
                {
                    str.AppendLine(WebControlHelper.ZmenaTextu("<b>[%Nevyplněny poznámky u následujících zaměstnanců a kódů%]</b>:<br/>"));

                    lstPair.ForEach(aa =>
                   {
                       // First holds Os_cislo boxed as an object and is unboxed to decimal, so
                       // Os_cislo must be a decimal.
                       str.AppendLine(String.Format("{0}  {1}<br/>", Pracovnik.OsCisloPrijmeniJmeno((decimal)aa.First), aa.Second));
                   });
                }

            }

            // Returns an empty string when there are no such codes or no missing notes.
            return str.ToString();
        }

    }

}
