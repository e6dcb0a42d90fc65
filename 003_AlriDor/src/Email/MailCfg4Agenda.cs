/*
 * Reads the mail type codes configured for an agenda from the first matching `telef_ag` row. The
 * codes come from columns `tel_kam1` to `tel_kam3`, so there are at most three.
 */
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System.Collections.Generic;





namespace AlriDor.Email
{
    /// <summary>
    /// pomocné třídy pro email a mzdovou komisi
    /// </summary>
    public class MailCfg4Agenda
    {
        /// <summary>
        /// Returns the codes in column order and skips empty values. When no row matches the
        /// agenda, the list is empty.
        /// </summary>
        public static List<string> AdresatMailTypes(short agenda)
        {
            List<string> vratit = new List<string>();
            string mailtype = "";

            string sql = @"SELECT tel_kam1,tel_kam2,tel_kam3 FROM telef_ag WHERE agenda=@ag";
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("ag", agenda));
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
            {
                // Only the first row is read, even if the agenda matches several rows.
                if (dr.Read())
                {
                    mailtype = GetNullOrData.GetString(dr, 0, true);
                    // A column that yields null or an empty string adds no entry, so the list can
                    // hold between zero and three codes.
                    if (!string.IsNullOrEmpty(mailtype))
                        vratit.Add(mailtype);

                    mailtype = GetNullOrData.GetString(dr, 1, true);
                    if (!string.IsNullOrEmpty(mailtype))
                        vratit.Add(mailtype);

                    mailtype = GetNullOrData.GetString(dr, 2, true);
                    if (!string.IsNullOrEmpty(mailtype))
                        vratit.Add(mailtype);
                }
            }
            return vratit;
        }
    }
}
