/*
 * Builds SOAP request envelopes for a time-and-attendance web service, posts them over HTTP with
 * Basic authentication, and reads results back from the XML responses. Each request builder starts
 * from GetEnvelope, finds the operation element it created by its "urn:" qualified name, appends
 * child elements in a fixed order, and serializes the document to an indented string. That string
 * is passed to GetRONResponse with the matching action name, and the caller parses the reply, as
 * GetApprovaLevelDate does for approval states. Static helpers convert between the internal
 * employee/contract pair and the service's contract number, and map codes through a database
 * conversion function.
 */
using System;
using AlriDor.Funkce;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;
using AlriDor.Data;

namespace AlriDor.Prenosy.RON
{	
	/// <summary>
	/// Holds only the endpoint and credentials given at construction; every request builder creates
	/// a new XmlDocument, so instances keep no per-request state.
	/// </summary>
	public class WebServiceRON
	{
		/// <summary>
		/// Target URL for every POST made by GetRONResponse.
		/// </summary>
		private readonly string _endpoint;
		/// <summary>
		/// Combined with the password into the Basic authorization header on each request.
		/// </summary>
		private readonly string _username;
		private readonly string _password;

		public WebServiceRON(string aEndpoint, string aUsername, string aPassword)
		{
			_endpoint = aEndpoint;
			_username = aUsername;
			_password = aPassword;
		}


		//******************************************************************************************************
		//
		//    WebService - objekty a funkce
		//
		//******************************************************************************************************

		#region WebService - objekty a funkce
		
		private void CreateElement(XmlDocument aDoc, XmlElement aParent, string aName, string aInnerText)
		{
			// Created without a namespace, so child elements serialize unprefixed inside the
			// "urn:" operation element.
			XmlElement Element = aDoc.CreateElement(aName);
			Element.InnerText = aInnerText;
			aParent.AppendChild(Element);
		}

		/// <summary>
		/// Zaokrouhlí hodnotu na zadaný formát, prázdné hodnoty nebo null nechá bez úpravy
		/// </summary>
		public static string RoundDecimal(string aValue, string aFormat)
		{
			string ret = aValue;

			// If StrDecNum yields null, the input string is returned unchanged, including null or
			// empty input.
			decimal? val = F_String.StrDecNum(aValue);
			if (val != null)
			{
				// The Czech culture gives a decimal comma, so 1.5 with format "0.00" becomes
				// "1,50".
				ret = val.Value.ToString(aFormat, new System.Globalization.CultureInfo("cs-CZ"));
			}

			return ret;
		}

		public static string GetContractNumber(OSC_POMER aOscPomer)
		{
			// Cislo_pom is read through .Value, so an OSC_POMER whose Cislo_pom is null throws
			// here.
			return GetContractNumber(aOscPomer.Os_cislo, aOscPomer.Cislo_pom.Value);
		}

		public static string GetContractNumber(decimal aOsCislo, Int16 aCisloPom)
		{
			// The contract number is the personal number followed by the employment number padded
			// to two digits; for example 1234 and 5 give "1234" + "05" = "123405".
			string strPom = aCisloPom.ToString().PadLeft(2, '0');
			return aOsCislo.ToString() + strPom;
		}

		public static OSC_POMER GetOscPomer(string aRONContractNumber)
		{
			// Reverses GetContractNumber by taking the last two characters as the employment
			// number, so "123405" gives Os_cislo 1234 and Cislo_pom 5; the round trip holds only
			// for employment numbers from 0 to 99, because PadLeft never shortens a longer value.
			string strPom = aRONContractNumber.Substring(aRONContractNumber.Length - 2);
			string strOsCislo = aRONContractNumber.Substring(0, aRONContractNumber.Length - 2);
			return new OSC_POMER() { Os_cislo = Convert.ToDecimal(strOsCislo), Cislo_pom = Convert.ToInt16(strPom) };
		}

		private static string SqlLiteral(string aValue)
		{
			// Doubles single quotes so the value can sit inside a quoted SQL string literal; null
			// stays null.
			return aValue?.Replace("'", "''");
		}

		/// <summary>
		/// Provede konverzi kódu výsledku do RON, pro přístupový systém je konverze jiná
		/// </summary>
		public static string ConvertCode(string aCode)
		{
			string code = SqlLiteral(aCode);
			// Looks the code up in the 'DCH KÓDY' conversion group, passing the same escaped code
			// as both the second and the fourth argument of sf_konverze_get.
			return SqlPrikaz.ExecuteScalarString("SELECT dbo.sf_konverze_get('DCH KÓDY', '" + code + "', 0, '" + code + "')", true);
		}

		public static string ConvertToEventType(string aCode)
		{
			string code = SqlLiteral(aCode);
			// Same lookup as ConvertCode, but in the 'RON_EVENT_TYPES' group.
			return SqlPrikaz.ExecuteScalarString("SELECT dbo.sf_konverze_get('RON_EVENT_TYPES', '" + code + "', 0, '" + code + "')", true);
		}

		public static bool IsSoapFault(string aResponse)
		{
			// A plain text search for the literal prefixed tag, so it matches only when the fault
			// element uses exactly the "SOAP-ENV" prefix.
			return aResponse.Contains("<SOAP-ENV:Fault>");
		}

		public static string GetSoapFault(string aSoapAction, string aResponse)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(aResponse);

			// The prefix is mapped to the SOAP 1.1 envelope namespace, so the XPath below matches
			// the Fault element whatever prefix the response uses; faultcode and faultstring are
			// looked up without a namespace.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");

			XmlNode faultCodeNode = doc.SelectSingleNode("//soap:Fault/faultcode", nsmgr);
			XmlNode faultStringNode = doc.SelectSingleNode("//soap:Fault/faultstring", nsmgr);

			// A missing faultcode or faultstring node becomes an empty string instead of throwing.
			string faultCode = faultCodeNode?.InnerText ?? "";
			string faultString = faultStringNode?.InnerText ?? "";

			return "Chyba v odpovědi webové služby RON. SoapAction: " + aSoapAction + ", FaultCode: " + faultCode + ", FaultString: " + faultString + ".";
		}

		public XmlDocument GetEnvelope(string aResultName)
		{
			XmlDocument document = new XmlDocument();
			XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);

			// The new document has no root yet, so DocumentElement is null and InsertBefore adds
			// the declaration as the first node; the envelope appended next follows it.
			XmlElement rootElement = document.DocumentElement;
			document.InsertBefore(declaration, rootElement);

			// Declares the namespaces used by the service's operation elements, xsi and the SOAP
			// encoding; the Header stays empty.
			XmlElement envelope = document.CreateElement("soapenv", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");

			envelope.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			envelope.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
			envelope.SetAttribute("xmlns:soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
			envelope.SetAttribute("xmlns:urn", "urn:RON_Time_And_AttendanceIntf-IRON_Time_And_Attendance");
			envelope.SetAttribute("xmlns:soapenc", "http://schemas.xmlsoap.org/soap/encoding/");
			document.AppendChild(envelope);

			XmlElement header = document.CreateElement("soapenv", "Header", "http://schemas.xmlsoap.org/soap/envelope/");
			envelope.AppendChild(header);

			XmlElement body = document.CreateElement("soapenv", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
			envelope.AppendChild(body);
						
			// Created with the "urn" prefix, which is why every caller can find it again with
			// GetElementsByTagName("urn:" + name).
			XmlElement result = document.CreateElement("urn", aResultName, "urn:RON_Time_And_AttendanceIntf-IRON_Time_And_Attendance");			
			result.SetAttribute("soapenv:encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/");
			body.AppendChild(result);

			return document;
		}


		public string GetMonthlyRequestXML(DateTime aDateFrom, DateTime aDateTo, string aContractNumber, string[] aContractNumbers, string aSubdivisionType, string aSubdivision, string[] aRequiredResultTypeCodes, Int16 aOnlyApprovedByLevel)
		{
			// Differs from GetDailyRequestXML only in the operation name passed to
			// GetRONRequestXML.
			return GetRONRequestXML("getMonthlyResults", aDateFrom, aDateTo, aContractNumber, aContractNumbers, aSubdivisionType, aSubdivision, aRequiredResultTypeCodes, aOnlyApprovedByLevel);
		}

		public string GetDailyRequestXML(DateTime aDateFrom, DateTime aDateTo, string aContractNumber, string[] aContractNumbers, string aSubdivisionType, string aSubdivision, string[] aRequiredResultTypeCodes, Int16 aOnlyApprovedByLevel)
		{
			return GetRONRequestXML("getDailyResults", aDateFrom, aDateTo, aContractNumber, aContractNumbers, aSubdivisionType, aSubdivision, aRequiredResultTypeCodes, aOnlyApprovedByLevel);
		}

		public string GetAttendanceApprovalStates(DateTime aMonth, string aContractNumber)
		{
			string ContractName = "GetAttendanceApprovalStates";
			XmlDocument document = GetEnvelope(ContractName);
			// Takes the first match; GetEnvelope creates exactly one element with this qualified
			// name.
			XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + ContractName)[0];

			// The month is sent as a full date; only aMonth's date part is written, for example a
			// March month sent as "yyyy-03-dd".
			CreateElement(document, result, "month", aMonth.ToString("yyyy-MM-dd"));

			// With a null or empty contract number the element is left out rather than sent empty.
			if (!string.IsNullOrEmpty(aContractNumber))
			{
				CreateElement(document, result, "contractNumber", aContractNumber);
			}

			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { Indent = true }))
			{
				document.WriteTo(writer);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Shared builder for the daily and monthly result requests; it writes the children in the
		/// order shown, and each optional part is left out when null or empty, or when its level is
		/// zero or less.
		/// </summary>
		public string GetRONRequestXML(string aResultName, DateTime aDateFrom, DateTime aDateTo, string aContractNumber, string[] aContractNumbers, string aSubdivisionType, string aSubdivision, string[] aRequiredResultTypeCodes, Int16 aOnlyApprovedByLevel)
		{
			XmlDocument document = GetEnvelope(aResultName);
			XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + aResultName)[0];

            CreateElement(document, result, "dateFrom", aDateFrom.ToString("yyyy-MM-dd"));
			CreateElement(document, result, "dateTo", aDateTo.ToString("yyyy-MM-dd"));

			if (!string.IsNullOrEmpty(aContractNumber))
			{
				CreateElement(document, result, "contractNumber", aContractNumber);
			}
			
			// Each contract number becomes its own "string" child under one contractNumbers
			// wrapper; an empty array adds no wrapper at all.
			if (aContractNumbers != null && aContractNumbers.Length > 0)
			{
				XmlElement contractNumbers = document.CreateElement("contractNumbers");
				result.AppendChild(contractNumbers);
				foreach (string item in aContractNumbers)
				{
					CreateElement(document, contractNumbers, "string", item);
				}
			}

			if (!string.IsNullOrEmpty(aSubdivisionType))
			{
				CreateElement(document, result, "SubdivisionType", aSubdivisionType);
			}

			if (!string.IsNullOrEmpty(aSubdivision))
			{
				CreateElement(document, result, "Subdivision", aSubdivision);
			}

			if (aRequiredResultTypeCodes != null && aRequiredResultTypeCodes.Length > 0)
			{
				XmlElement requiredResultTypeCodes = document.CreateElement("requiredResultTypeCodes");
				result.AppendChild(requiredResultTypeCodes);
				foreach (string item in aRequiredResultTypeCodes)
				{
					CreateElement(document, requiredResultTypeCodes, "string", item);
				}
			}

			// A level of zero or below leaves OnlyApprovedByLevel out of the request.
			if (aOnlyApprovedByLevel > 0)
			{
				CreateElement(document, result, "OnlyApprovedByLevel", aOnlyApprovedByLevel.ToString());
			}

			// Serialization writes into a StringBuilder, so the result is an in-memory string
			// ready for GetRONResponse to encode as UTF-8.
			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { Indent = true }))
			{
				document.WriteTo(writer);
			}

			return builder.ToString();
		}

		public string GetRONRequestInsertAbsence(String aContractNumber, String aEventType, DateTime aDateFrom, DateTime? aDateTo, int? aOrder, int? aLengthType, String aTimeFrom, String aTimeTo)
		{
			string methodName = "insertAbsence";
			XmlDocument document = GetEnvelope(methodName);
			XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + methodName)[0];

			// contractNumber, eventType and dateFrom are always written, even when empty; the
			// remaining elements appear only when their values are given.
			CreateElement(document, result, "contractNumber", aContractNumber);
			CreateElement(document, result, "eventType", aEventType);
			CreateElement(document, result, "dateFrom", aDateFrom.ToString("yyyy-MM-dd"));
			if (aDateTo != null)
				CreateElement(document, result, "dateTo", aDateTo.Value.ToString("yyyy-MM-dd"));
			if (aOrder != null)
				CreateElement(document, result, "order", aOrder.Value.ToString());
			if (aLengthType != null)
				CreateElement(document, result, "lengthType", aLengthType.ToString());
			if (!String.IsNullOrEmpty(aTimeFrom))
				CreateElement(document, result, "timeFrom", aTimeFrom);
			if (!String.IsNullOrEmpty(aTimeTo))
				CreateElement(document, result, "timeTo", aTimeTo);

			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { Indent = true }))
			{
				document.WriteTo(writer);
			}

			return builder.ToString();
		}

        public string GetRONRequestDeleteAbsence(String aContractNumber, DateTime aDateFrom, int aOrder)
        {
            // Formats the date and order the same way the other builders do, then uses the string
            // overload.
            return GetRONRequestDeleteAbsence(aContractNumber, aDateFrom.ToString("yyyy-MM-dd"), aOrder.ToString());
        }

        /// <summary>
        /// Inserts the strings as given, so callers of this overload must already supply the date
        /// in yyyy-MM-dd form.
        /// </summary>
        public string GetRONRequestDeleteAbsence(String aContractNumber, String aDateFrom, String aOrder)
		{
			string methodName = "deleteAbsence";
			XmlDocument document = GetEnvelope(methodName);
			XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + methodName)[0];

			CreateElement(document, result, "contractNumber", aContractNumber);
			CreateElement(document, result, "dateFrom", aDateFrom);
			CreateElement(document, result, "order", aOrder);

			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { Indent = true }))
			{
				document.WriteTo(writer);
			}

			return builder.ToString();
		}
        
        public string GetRONRequestDeleteAbsences(String aContractNumber, DateTime aDateFrom, DateTime aDateTo)
        {
            // Unlike deleteAbsence, which targets one absence by date and order, this request
            // names a date range and has no optional elements.
            string methodName = "deleteAbsences";
            XmlDocument document = GetEnvelope(methodName);
            XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + methodName)[0];

            CreateElement(document, result, "contractNumber", aContractNumber);
            CreateElement(document, result, "dateFrom", aDateFrom.ToString("yyyy-MM-dd"));
            CreateElement(document, result, "dateTo", aDateTo.ToString("yyyy-MM-dd"));

            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings() { Indent = true }))
            {
                document.WriteTo(writer);
            }

            return builder.ToString();
        }

        public string GetRONRequestGetAbsences(String aContractNumber, DateTime aDateFrom, DateTime? aDateTo, int? aOrder)
		{
			string methodName = "getAbsences";
			XmlDocument document = GetEnvelope(methodName);
			XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + methodName)[0];

			// The date range is open-ended when aDateTo is null, and order is sent only when
			// given.
			CreateElement(document, result, "contractNumber", aContractNumber);
			CreateElement(document, result, "dateFrom", aDateFrom.ToString("yyyy-MM-dd"));
			if (aDateTo != null)
				CreateElement(document, result, "dateTo", aDateTo.Value.ToString("yyyy-MM-dd"));
			if (aOrder != null)
				CreateElement(document, result, "order", aOrder.ToString());

			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true }))
			{
				document.WriteTo(writer);
			}

			return builder.ToString();
		}
        
        public string GetRONRequestGetEventTypes(Boolean aOnlyAbsences, Boolean aExcludeSystemEvents)
        {
            string methodName = "getEventTypes";
            XmlDocument document = GetEnvelope(methodName);
            XmlElement result = (XmlElement)document.GetElementsByTagName("urn:" + methodName)[0];

            // Boolean.ToString gives "True" or "False", so it is lowercased to the "true" or
            // "false" form used by XML Schema booleans.
            CreateElement(document, result, "onlyAbsences", aOnlyAbsences.ToString().ToLower());
            CreateElement(document, result, "excludeSystemEvents", aExcludeSystemEvents.ToString().ToLower());

            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true }))
            {
                document.WriteTo(writer);
            }

            return builder.ToString();
        }

        public string GetRONResponse(string aSoapAction, string aXMLRequest)
		{
			string responseFromServer = string.Empty;
			// The SOAPAction header is the service interface URN joined to the operation name with
			// "#", for example "...IRON_Time_And_Attendance#getAbsences".
			string soapAction = "urn:RON_Time_And_AttendanceIntf-IRON_Time_And_Attendance#" + aSoapAction;

			HttpWebRequest request;
			request = (HttpWebRequest)WebRequest.Create(_endpoint);

			request.Headers.Add("SOAPAction", soapAction);
			request.ContentType = "text/xml;charset=\"utf-8\"";
			request.Accept = "text/xml";
			request.Method = "POST";

			string username = _username;
			string password = _password;
			// Basic authentication: "username:password" is ASCII-encoded and Base64-encoded, then
			// sent as "Basic <value>".
			string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}"));
			string authorizationHeader = "Basic " + credentials;
			request.Headers.Add("Authorization", authorizationHeader);
			 
			// The request body must be written in full before GetResponse is called;
			// HttpWebRequest sends it when the stream is closed.
			using (Stream stream = request.GetRequestStream())
			{
				byte[] bytes = Encoding.UTF8.GetBytes(aXMLRequest);
				stream.Write(bytes, 0, bytes.Length);
			}			

			try
			{
				using (WebResponse response = request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						responseFromServer = reader.ReadToEnd();

						// A SOAP fault returned with a success status is turned into an ordinary
						// Exception carrying the parsed fault text; it is not a WebException, so
						// the catch below lets it through to the caller.
						if (IsSoapFault(responseFromServer))
						{
							throw new Exception(GetSoapFault(aSoapAction, responseFromServer));
						}
					}
				}
			}
			catch (WebException ex)
			{
				// For HTTP error statuses the server's reply body is read and rethrown together
				// with the status code; when there is no response at all, as with a connection
				// failure, the original WebException is thrown again.
				using (WebResponse response = ex.Response)
				{
					if (response != null)
					{
						HttpWebResponse httpResponse = (HttpWebResponse)response;
						using (StreamReader reader = new StreamReader(response.GetResponseStream()))
						{
							string errorText = reader.ReadToEnd();
							throw new Exception($"Chyba: {httpResponse.StatusCode}. {errorText}");
						}
					}
					else
					{
						throw ex;
					}
				}
			}						
			return responseFromServer;
		}
		
		public DateTime? GetApprovaLevelDate(Int16 aLevel, DateTime aMonth, string aContractNumber)
		{
			DateTime? result = null;

			Int16 level = aLevel;
			// The request is built with this class's own builder and sent synchronously, so any
			// transport or SOAP error from GetRONResponse propagates out of this method.
			string request = GetAttendanceApprovalStates(aMonth, aContractNumber);
			string response = GetRONResponse("getAttendanceApprovalStates", request);

			XmlDocument document = new XmlDocument();
			document.LoadXml(response);

			XmlNamespaceManager xnm = new XmlNamespaceManager(document.NameTable);
			xnm.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
			xnm.AddNamespace("ns", "urn:RON_Time_And_AttendanceIntf");

			// Matches by local tag name only, so the ns and soapenv prefixes registered above play
			// no part in the lookup.
			XmlNodeList ronResults = document.GetElementsByTagName("TAttendanceApprovalState");
			foreach (XmlNode ronResult in ronResults)
			{
				// The child name is built from the level, for example level 2 reads
				// "Level_2_DateTo".
				string dateTo = ronResult[String.Format("Level_{0}_DateTo", level)].InnerText;
				DateTime dateToDate = DateTime.MinValue;
				// Dates that do not parse in the current culture are skipped; when several states
				// parse, the last one in document order wins, and if none parse the result stays
				// null.
				if (DateTime.TryParse(dateTo, out dateToDate))
				{
					result = dateToDate;
				}
			}
			return result;
		}		
		
		public string GetTestData()
		{
			// Returns a fixed getMonthlyResults response with two TMonthlyResult records, in the
			// same shape the service sends, for use without calling the service.
			return @"<?xml version=""1.0""?>
                            <SOAP-ENV:Envelope xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:SOAP-ENC=""http://schemas.xmlsoap.org/soap/encoding/"">
                                <SOAP-ENV:Body>
                                    <getMonthlyResultsResponse xmlns=""urn:RON_Time_And_AttendanceIntf-IRON_Time_And_Attendance"">
                                        <return xmlns=""urn:RON_Time_And_AttendanceIntf"">
                                            <TMonthlyResult>
                                                <Employee_ID>1</Employee_ID>
                                                <Contract_Number>100</Contract_Number>
                                                <Contract_StartDate>2020-01-01</Contract_StartDate>
                                                <Month>2024-11-01</Month>
                                                <ResultTypeCode>100</ResultTypeCode>
                                                <ResultTypeDescription>Odpracovaná doba</ResultTypeDescription>
                                                <Hours>161.99</Hours>
                                                <Days>18.3</Days>
                                                <CalendarDays>0</CalendarDays>
                                                <Remark xsi:nil=""true""/>
                                            </TMonthlyResult>
                                            <TMonthlyResult>
                                                <Employee_ID>1</Employee_ID>
                                                <Contract_Number>100</Contract_Number>
                                                <Contract_StartDate>2020-01-01</Contract_StartDate>
                                                <Month>2024-11-01</Month>
                                                <ResultTypeCode>995</ResultTypeCode>
                                                <ResultTypeDescription>Celkový přesčas</ResultTypeDescription>
                                                <Hours>1.75</Hours>
                                                <Days>0</Days>
                                                <CalendarDays>0</CalendarDays>
                                                <Remark xsi:nil=""true""/>
                                            </TMonthlyResult>
                                        </return>
                                    </getMonthlyResultsResponse>
                                </SOAP-ENV:Body>
                            </SOAP-ENV:Envelope>";
		}

		#endregion

	}
}
