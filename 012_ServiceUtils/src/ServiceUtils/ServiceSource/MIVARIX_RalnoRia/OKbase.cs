/*
 * Sends single records to the OKbase SOAP services through WCF clients: an employee, an
 * organisational unit, a work place, or the deletion of an employment relationship. Each of the
 * four public send methods runs the same sequence: create a client from a named endpoint
 * configuration, load the credentials from appSettings into the shared static fields, set the
 * certificate callback, and rebuild the binding with the security timestamp turned off. It then
 * writes an audit record, sends a one-element array, closes the client and passes the result to a
 * ResponseProcess overload. ResponseProcess turns the error list returned by the service into a
 * wcfException, except for one delete error that is only logged. A failure inside the try block
 * aborts the client and is rethrown to the caller.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using OKbaseService.ServiceReferenceZamestnanec;
using OKbaseService.ServiceReferenceOrganizacniStruktura;
using OKbaseService.ServiceReferencePPV;


namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia
{
    class OKbase
    {
        #region OK system, web service constants

        /// <summary>
        /// Credentials shared by all send methods; each method calls _Init to reload them just
        /// before copying them onto its client, so they need no setup beforehand.
        /// </summary>
        private static string _UserName;
        private static string _Password;

        #endregion

        #region OK system, web service functions

        /// <summary>
        /// Reads the OKbase_UserName and OKbase_Password app settings; a missing key leaves the
        /// field null, and that null is then assigned to the client credentials as is.
        /// </summary>
        private static void _Init()
        {
            _UserName = System.Configuration.ConfigurationManager.AppSettings["OKbase_UserName"];
            _Password = System.Configuration.ConfigurationManager.AppSettings["OKbase_Password"];
        }

        /// <summary>
        /// Sends one employee to the employee import service; aZaznamID is used only in the audit
        /// call.
        /// </summary>
        public static void ZamestnanciImport(ZamestnanecType aZam, long aZaznamID)
        {
            // The client is created and configured before the try block, so an exception during
            // configuration propagates without reaching the Abort in the catch.
            ZamestnanecServiceClient client = new ZamestnanecServiceClient("ZamestnanecServiceSoap11");
            _Init();
            client.ClientCredentials.UserName.UserName = _UserName;
            client.ClientCredentials.UserName.Password = _Password;

            // ServicePointManager holds this callback process-wide for HTTPS requests; it accepts
            // a server certificate only when no SSL policy errors were reported, and every send
            // method reassigns the same rule.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate(object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

            // Builds an element collection from the configured binding; the timestamp change below
            // takes effect only once these elements are wrapped in the CustomBinding assigned to
            // the endpoint, and that must happen before the first call opens the channel.
            BindingElementCollection bindingElements = client.Endpoint.Binding.CreateBindingElements();
            SecurityBindingElement security = bindingElements.Find<System.ServiceModel.Channels.SecurityBindingElement>();
            // Turns off the Timestamp element in the outgoing security header.
            security.IncludeTimestamp = false;
            client.Endpoint.Binding = new CustomBinding(bindingElements);

            try
            {
                // The audit record is written before the request is sent, so an exception from the
                // audit call skips the service call, and a service failure occurs after the audit
                // entry exists.
                MiroRix.AuditRecord(aZam, aZaznamID, "Insert", "Zamestnanec");

                // This instance is replaced by the service's return value a few lines below.
                OKbaseService.ServiceReferenceZamestnanec.ImportResultType importResult = new OKbaseService.ServiceReferenceZamestnanec.ImportResultType();
                zamestnanciImportRequest request = new zamestnanciImportRequest();
                // The service takes an array; this method always sends exactly one employee.
                request.zamestnanci = new ZamestnanecType[1];
                request.zamestnanci[0] = aZam;

                importResult = client.zamestnanciImport(request);
                // Close runs before the result is checked, so the connection is released even when
                // ResponseProcess then throws.
                client.Close();
                //typ ImportResultType
                ResponseProcess(importResult); //vyhodi wcfException v pripade chyb ze strany OK systemu
            }
            catch
            {
                // Abort is used here because Close on a faulted channel would throw again; the
                // bare throw then rethrows the original exception with its stack trace.
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Same sequence as ZamestnanciImport, against the organisational structure service, with
        /// one unit in organizacniJednotka.
        /// </summary>
        public static void OrganizacniStrukturaImport(OrganizacniJednotkaType aOJ, long aZaznamID)
        {
            OrganizacniStrukturaServiceClient client = new OrganizacniStrukturaServiceClient("OrganizacniStrukturaServiceSoap11");
            _Init();
            client.ClientCredentials.UserName.UserName = _UserName;
            client.ClientCredentials.UserName.Password = _Password;

            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate(object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

            BindingElementCollection bindingElements = client.Endpoint.Binding.CreateBindingElements();
            SecurityBindingElement security = bindingElements.Find<System.ServiceModel.Channels.SecurityBindingElement>();
            security.IncludeTimestamp = false; //by default, it's set to true
            client.Endpoint.Binding = new CustomBinding(bindingElements);

            try
            {
                MiroRix.AuditRecord(aOJ, aZaznamID, "Insert", "Organizační struktura");

                OKbaseService.ServiceReferenceOrganizacniStruktura.ImportResultType importResult = new OKbaseService.ServiceReferenceOrganizacniStruktura.ImportResultType();
                organizacniStrukturaImportRequest request = new organizacniStrukturaImportRequest();
                request.organizacniJednotka = new OrganizacniJednotkaType[1];
                request.organizacniJednotka[0] = aOJ; 

                importResult = client.organizacniStrukturaImport(request);
                client.Close();
                //typ ImportResultType
                ResponseProcess(importResult); //vyhodi wcfException v pripade chyb ze strany OK systemu
            }
            catch
            {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Uses the same client, endpoint and request type as OrganizacniStrukturaImport, but fills
        /// only the pracovniMisto array and leaves organizacniJednotka unset.
        /// </summary>
        public static void PracovniMistoImport(PracovniMistoType aPM, long aZaznamID)
        {
            OrganizacniStrukturaServiceClient client = new OrganizacniStrukturaServiceClient("OrganizacniStrukturaServiceSoap11");
            _Init();
            client.ClientCredentials.UserName.UserName = _UserName;
            client.ClientCredentials.UserName.Password = _Password;

            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate(object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

            BindingElementCollection bindingElements = client.Endpoint.Binding.CreateBindingElements();
            SecurityBindingElement security = bindingElements.Find<System.ServiceModel.Channels.SecurityBindingElement>();
            security.IncludeTimestamp = false; //by default, it's set to true
            client.Endpoint.Binding = new CustomBinding(bindingElements);

            try
            {
                MiroRix.AuditRecord(aPM, aZaznamID, "Insert", "Pracovní místo");

                OKbaseService.ServiceReferenceOrganizacniStruktura.ImportResultType importResult = new OKbaseService.ServiceReferenceOrganizacniStruktura.ImportResultType();
                organizacniStrukturaImportRequest request = new organizacniStrukturaImportRequest();
                request.pracovniMisto = new PracovniMistoType[1];
                request.pracovniMisto[0] = aPM;

                importResult = client.organizacniStrukturaImport(request);
                client.Close();
                //typ ImportResultType
                ResponseProcess(importResult); //vyhodi wcfException v pripade chyb ze strany OK systemu
            }
            catch
            {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Deletes one employment relationship. Unlike the imports, the audit is recorded as
        /// "Delete", and the result goes to the two-argument ResponseProcess, which tolerates one
        /// specific not-found error.
        /// </summary>
        public static void PPVDelete(PpvDeleteType aPPVDel, long aZaznamID)
        {
            PpvServiceClient client = new PpvServiceClient("PpvServiceSoap11");
            _Init();
            client.ClientCredentials.UserName.UserName = _UserName;
            client.ClientCredentials.UserName.Password = _Password;

            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate(object obj, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

            BindingElementCollection bindingElements = client.Endpoint.Binding.CreateBindingElements();
            SecurityBindingElement security = bindingElements.Find<System.ServiceModel.Channels.SecurityBindingElement>();
            security.IncludeTimestamp = false; //by default, it's set to true
            client.Endpoint.Binding = new CustomBinding(bindingElements);

            try
            {
                MiroRix.AuditRecord(aPPVDel, aZaznamID, "Delete", "Pracovní poměr");

                OKbaseService.ServiceReferencePPV.ImportResultType importResult = new OKbaseService.ServiceReferencePPV.ImportResultType();
                ppvDeleteRequest request = new ppvDeleteRequest();
                request.ppvDeleteRequest1 = new PpvDeleteType[1];
                request.ppvDeleteRequest1[0] = aPPVDel;

                // The generated client method takes the PpvDeleteType array itself, so only the
                // array from the request wrapper is passed.
                importResult = client.ppvDelete(request.ppvDeleteRequest1);
                client.Close();
                //typ ImportResultType
                ResponseProcess(importResult, "PPVDelete"); //vyhodi wcfException v pripade chyb ze strany OK systemu
            }
            catch
            {
                client.Abort();
                throw;
            }
        }
        #endregion

        #region OK system, processing XSD response structure

        /// <summary>
        /// Joins all returned errors into one numbered message and throws it; a null or empty error
        /// list returns without throwing. Example: errors A/x and B/y give "[1] Name: A ; Message:
        /// x [2] Name: B ; Message: y ", which wcfException then prefixes.
        /// </summary>
        public static void ResponseProcess(OKbaseService.ServiceReferencePPV.ImportResultType response)
        {
            if (response.error != null)
            {
                string errorMsg = "";
                short i = 0;
                foreach (OKbaseService.ServiceReferencePPV.ErrorType err in response.error)
                {
                    i++;
                    errorMsg += "[" + i.ToString() + "] Name: " + err.name + " ; "
                                + "Message: " + err.message + " ";
                }
                // The message is non-empty exactly when at least one error was present, because
                // each entry adds its bracketed number even when name and message are null.
                if (errorMsg.Length > 0)
                {
                    throw new wcfException(errorMsg);
                }
            }
        }


        /// <summary>
        /// Only the first error is inspected. If its message is exactly "Nenalezeno PPV.", it goes
        /// to InnerAudit with the same label that wcfException would add, and the method returns
        /// normally. Otherwise the whole list goes to the one-argument overload. With a null error
        /// list, or a sender other than "PPVDelete", nothing is done.
        /// </summary>
        public static void ResponseProcess(OKbaseService.ServiceReferencePPV.ImportResultType response, string aSender)
        {
            if (aSender == "PPVDelete" && response.error != null)
            {
                OKbaseService.ServiceReferencePPV.ErrorType err = response.error[0];
                if (err.message == "Nenalezeno PPV.") //zarazka pro provedeni AUDIT insertu, pokud uz neexistuje PPV v RalnoRiau
                {
                    string errorMsg = "<Zpráva webové služby>: "
                        + "[1] Name: " + err.name + " ; "
                        + "Message: " + err.message;
                    MiroRix.InnerAudit(0, errorMsg);
                    return;
                }
                else
                    ResponseProcess(response);
            }
        }

        /// <summary>
        /// Same numbering and throw as the PPV overload, for the employee service's own
        /// ImportResultType.
        /// </summary>
        public static void ResponseProcess(OKbaseService.ServiceReferenceZamestnanec.ImportResultType response)
        {
            if (response.error != null)
            {
                string errorMsg = "";
                short i = 0;
                foreach (OKbaseService.ServiceReferenceZamestnanec.ErrorType err in response.error)
                {
                    i++;
                    errorMsg += "[" + i.ToString() + "] Name: " + err.name + " ; "
                                + "Message: " + err.message + " ";
                }
                if (errorMsg.Length > 0)
                {
                    throw new wcfException(errorMsg);
                }
            }
        }

        /// <summary>
        /// Same numbering and throw as the PPV overload, for the organisational structure service's
        /// ImportResultType.
        /// </summary>
        public static void ResponseProcess(OKbaseService.ServiceReferenceOrganizacniStruktura.ImportResultType response)
        {
            if (response.error != null)
            {
                string errorMsg = "";
                short i = 0;
                foreach (OKbaseService.ServiceReferenceOrganizacniStruktura.ErrorType err in response.error)
                {
                    i++;
                    errorMsg += "[" + i.ToString() + "] Name: " + err.name + " ; "
                                + "Message: " + err.message + " ";
                }
                if (errorMsg.Length > 0)
                {
                    throw new wcfException(errorMsg);
                }
            }
        }

        #endregion

        #region Inner exception

        /// <summary>
        /// Thrown by the ResponseProcess overloads. The constructor prefixes the joined error text
        /// with a fixed label, while transport and WCF failures propagate as their own exception
        /// types.
        /// </summary>
        public class wcfException : Exception
        {
            public wcfException(string message) : base("<Zpráva webové služby>: " + message) { }
        }

        #endregion

    }
}
