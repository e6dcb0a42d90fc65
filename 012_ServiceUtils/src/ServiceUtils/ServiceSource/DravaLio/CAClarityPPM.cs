/*
 * Sends employment records to a remote SOAP endpoint as resource write requests. ZpracujZaznam
 * stores the export description in _data and calls ImportContract. ImportContract first logs in
 * through GetSessionID, then reads the matching prac_pom rows. For each row it gathers the name
 * and e-mail, writes an audit line, builds a write envelope and posts it through GetResponse. The
 * user, password and address are read once in the constructor and reused for every request. The
 * call returns "OK" only when the last row's response holds the success marker; otherwise it
 * returns that row's raw response, or "" when no row matched.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace ServiceUtils.ServiceSource.DravaLio
{
    /// <summary>
    /// One instance serves one audit record, and every audit entry it writes is tagged with that
    /// record's ID.
    /// </summary>
    class CAClarityPPM
    {
        /// <summary>
        /// Audit record ID passed to every MiroRix.InnerAudit call.
        /// </summary>
        private long _IDZaznamu;
        /// <summary>
        /// Set by ZpracujZaznam before ImportContract runs; its Podminka text becomes the WHERE
        /// condition of the employment query.
        /// </summary>
        private ExportOsCislo _data;

        private string _url = "";
        /// <summary>
        /// These initial values are replaced in the constructor by appSettings values, which are
        /// null when a key is missing.
        /// </summary>
        private string _user = "<user>";
        private string _password = "<password>";

        public CAClarityPPM(long aIDZaznamu)
        {
            // Settings are read once per instance, so the login and all resource requests use the
            // same credentials and address.
            _user = ConfigurationManager.AppSettings["CAClarityPPM_user"];
            _password = ConfigurationManager.AppSettings["CAClarityPPM_password"];
            _url = ConfigurationManager.AppSettings["CAClarityPPM_address"];

            _IDZaznamu = aIDZaznamu;
        }

        /// <summary>
        /// Returns whatever ImportContract returns; the catch only rethrows, so any exception
        /// reaches the caller unchanged.
        /// </summary>
        public string ZpracujZaznam(ExportOsCislo data)
        {
            string result = "OK";
            _data = data;
            try
            { 
                result = ImportContract();
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        private string ImportContract()
        {
            string result = "";
            string sessionID = "";
            // Login must succeed before any row is read; an empty session ID ends the call before
            // the database query runs.
            sessionID = GetSessionID();
            if (String.IsNullOrEmpty(sessionID))
            {
                return "Nenalezeno SessionID";
            }
            IDataReader dr = null;
            try
            {
                // The rows are read by column name below; _data.Podminka is appended as the whole
                // WHERE condition.
                dr = SqlPrikaz.ExecuteReader(@"SELECT os_cislo,cislo_pom,druh_pom,datum_nastupu,datum_ukonc,zak_uvazek FROM prac_pom WHERE " + _data.Podminka, null);
                while (dr.Read())
                {
                    int osCislo = Convert.ToInt32(dr["os_cislo"]);
                    short cisloPom = Convert.ToInt16(dr["cislo_pom"]);
                    string druhPom = GetNullOrData.GetString(dr, "druh_pom", "");
                    DateTime dt;
                    object dtDB;
                    string datumNastupu = "";


                    // Dates are sent as yyyy-MM-dd, so 5 March 2021 becomes "2021-03-05"; a NULL
                    // start date leaves hireDate as an empty attribute.
                    dtDB = GetNullOrData.GetDbDateTime(dr, "datum_nastupu");
                    if (dtDB != DBNull.Value)
                    {
                        dt = (DateTime)dtDB;
                        datumNastupu = dt.ToString("yyyy-MM-dd");
                    }
                    string datumUkonc = "";
                    string datumUkoncString = "";
                    dtDB = GetNullOrData.GetDbDateTime(dr, "datum_ukonc");
                    if (dtDB != DBNull.Value)
                    {
                        dt = (DateTime)dtDB;
                        datumUkonc = dt.ToString("yyyy-MM-dd");
                        // This string carries its own leading space and attribute name, so a NULL
                        // end date drops the terminationDate attribute entirely instead of sending
                        // it empty.
                        datumUkoncString = " terminationDate=\"" + datumUkonc + "\"";
                    }

                    // A NULL workload becomes 0 and is sent as availability 0.
                    decimal zakUvazek = GetNullOrData.GetDecimal(dr, "zak_uvazek", 0);


                    string jmeno1 = "";
                    string prijmeni = "";
                    string celeJmeno1 = "";
                    object[] values1;

                    // Index 0 is read as the surname and index 1 as the first name, in the order
                    // the names are requested.
                    Pracovnik.GetPolozky(osCislo, new string[] { "prijmeni", "jmeno"}, out values1);
                    prijmeni = values1[0].ToString().Trim();
                    jmeno1 = values1[1].ToString().Trim();
                    celeJmeno1 = jmeno1 + " " + prijmeni;
                    
                    string eMail1 = "";
                    // The work e-mail is tried first, then the payslip e-mail, then the home
                    // e-mail; if all three are empty a fixed placeholder is used, so emailAddress
                    // is never empty.
                    eMail1 = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + osCislo.ToString() + " AND tel_kam = 'E-mail do práce'", "");
                    if (eMail1 == "")
                    {
                        eMail1 = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + osCislo.ToString() + " AND tel_kam = 'E-mail výpl.lístek'", "");
                        if (eMail1 == "")
                        {
                            eMail1 = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + osCislo.ToString() + " AND tel_kam = 'E-mail domů'", "");
                            if (eMail1 == "")
                                eMail1 = "noreply@mail.example";                           
                        }
                    }

                    // Records every value before the request is built, so the audit shows the
                    // input even if the request later fails.
                    string audit = 	"Data | os_cislo: " + osCislo.ToString() + 
                                    " | cislo_pom: " + cisloPom.ToString() + 
                                    " | druh_pom: " + druhPom +
                                    " | jmeno: " + jmeno1 +
                                    " | prijmeni: " + prijmeni +
                                    " | cele_jmeno: " + celeJmeno1 +
                                    " | e-mail: " + eMail1 +
                                    " | datum_nastupu: " + datumNastupu +
                                    " | datum_ukonc: " + datumUkonc +
                                    " | zak_uvazek: " + zakUvazek.ToString();

                    MiroRix.InnerAudit(_IDZaznamu, audit);

                    // Joins personal number and employment number, so 1234 and 2 give "1234-2" and
                    // each employment becomes its own resource.
                    string resourceID = osCislo.ToString() + "-" + cisloPom.ToString();
                    // Text values go through EscapeXml before being placed in elements or
                    // attributes. The availability value has its comma replaced by a period, so a
                    // workload formatted as "0,5" under a comma-decimal culture is sent as "0.5".
                    String request = @"<SOAP-ENV:Envelope xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:SOAP-ENC=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">" +
                        @"<SOAP-ENV:Header><m:Auth xmlns:m=""http://www.niku.com/xog/Object"">" +
                        @"<m:SessionID>" + EscapeXml(sessionID) + @"</m:SessionID>" +
                        @"<m:Username>" + EscapeXml(_user) + @"</m:Username>" +
                        @"<m:Password>" + EscapeXml(_password) + @"</m:Password>" +
                        @"</m:Auth></SOAP-ENV:Header>" +
                        @"<SOAP-ENV:Body><NikuDataBus xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:noNamespaceSchemaLocation=""../xsd/nikuxog_resource.xsd"">" +
                        @"<Header action=""write"" externalSource=""NIKU"" objectType=""resource"" version=""12.0.6.5471""/>" +
                        @"<Resources>" +
                        @"<Resource employmentType=""" + EscapeXml(druhPom) + @""" isActive=""true"" isExternal=""false"" externalId="""" resourceId=""" + EscapeXml(resourceID) + @""" resourceType=""LABOR""  hireDate=""" + datumNastupu + @"""" + datumUkoncString +">" +
                        @"<PersonalInformation displayName=""" + EscapeXml(celeJmeno1) + @""" emailAddress=""" + EscapeXml(eMail1) + @""" firstName=""" + EscapeXml(jmeno1) + @""" lastName=""" + EscapeXml(prijmeni) + @"""/>" + 
                        @"<ManagementInformation availability=""" + zakUvazek.ToString().Replace(",", ".") + @"""/>" +
                        @"<CustomInformation>" +
                        @"<ColumnValue name=""z1_kuzk_cislopomeru"">" + cisloPom.ToString() + @"</ColumnValue>" +
                        @"</CustomInformation>" +
						@"<Calendar baseCalendar=""Standard"" resetCalendar=""false""/>" +
                        @"</Resource>" +
                        @"</Resources>" +
                        @"</NikuDataBus></SOAP-ENV:Body></SOAP-ENV:Envelope>";
                    // Masks the password before auditing; the search text is built with the same
                    // EscapeXml call, so it matches exactly what was inserted.
                    MiroRix.InnerAudit(_IDZaznamu, "Request_ImportContract | " + request.Replace("<m:Password>" + EscapeXml(_password) + "</m:Password>", "<m:Password>***</m:Password>"));
                    result = GetResponse(request);
                    // Only a response containing this exact marker is audited and turned into
                    // "OK"; otherwise result keeps the raw response, which the next row may
                    // overwrite.
                    if (result.IndexOf("<Status state=\"SUCCESS\"/>") >= 0)
                    {
                        MiroRix.InnerAudit(_IDZaznamu, "Response_ImportContract | " + result);
                        result = "OK";
                    }
                }
            }
            finally
            {
                // The reader is closed and disposed even when a request throws partway through the
                // rows.
                if (dr != null)
                {
                    if(!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Posts the envelope to _url as UTF-8 text/xml and returns the response body. Lines are
        /// joined with no separator, so line breaks are lost; failed HTTP calls surface as
        /// exceptions.
        /// </summary>
        private string GetResponse(String aRequest)
        {
            String Proc = "";
            StreamReader Response = null;
            HttpWebResponse objResponse = null;
            try
            {
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(_url);

                // Credentials are attached only when both user and password are non-empty.
                if (_user != "" && _password != "")
                {
                    NetworkCredential netCredential = new NetworkCredential(_user, _password);
                    Request.Credentials = netCredential;
                }

                byte[] PostBuffer = System.Text.Encoding.UTF8.GetBytes(aRequest);
                Request.Method = "POST";
                Request.ContentType = "text/xml";
                // Uses the UTF-8 byte count rather than the string length, so accented characters
                // in names are counted correctly.
                Request.ContentLength = PostBuffer.Length;
                Request.GetRequestStream().Write(PostBuffer, 0, PostBuffer.Length);
                objResponse = (HttpWebResponse)Request.GetResponse();
                Response = new StreamReader(objResponse.GetResponseStream());
                while (!Response.EndOfStream)
                {
                    String S = Response.ReadLine();
                    Proc += S;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closing both the reader and the response releases the connection on success and
                // on failure.
                if (Response != null)
                    Response.Close();

                if (objResponse != null)
                    objResponse.Close();
            }

            return Proc;
        }

        /// <summary>
        /// Sends a login envelope with the user and password and returns the text of the SessionID
        /// element, or "" if it is not found; the raw response is audited before parsing.
        /// </summary>
        private string GetSessionID()
        {
            string result = "";

            String sessReq = @"<SOAP-ENV:Envelope xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:SOAP-ENC=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><SOAP-ENV:Body>" +
                @"<m:Login xmlns:m=""http://www.niku.com/xog/Object"">" +
                @"<m:Username>" + EscapeXml(_user) + @"</m:Username>" +
                @"<m:Password>" + EscapeXml(_password) + @"</m:Password>" +
                @"</m:Login></SOAP-ENV:Body></SOAP-ENV:Envelope>";

            String sessProc = GetResponse(sessReq);
            MiroRix.InnerAudit(_IDZaznamu, "Response_SessionID | " + sessProc);
            if (sessProc != null)
            {
                TextReader Rdr = new StringReader(sessProc);
                XmlDocument Xml = new XmlDocument();
                Xml.Load(Rdr);
                // Only direct children of the root named exactly "soapenv:Body", prefix included,
                // are checked, and only their first child is taken; a response using another
                // prefix yields "".
                foreach (XmlNode oData in (from XmlNode nd in Xml.DocumentElement
                                           where nd.Name == "soapenv:Body"
                                           select nd.FirstChild))
                {
                    if (oData.Name == "SessionID")
                    {
                        // The session ID is the text of the element's first child node.
                        result = oData.FirstChild.Value;
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entities; null passes
        /// through as null.
        /// </summary>
        private static string EscapeXml(string aValue)
        {
            return aValue == null ? null : SecurityElement.Escape(aValue);
        }

    }
}
