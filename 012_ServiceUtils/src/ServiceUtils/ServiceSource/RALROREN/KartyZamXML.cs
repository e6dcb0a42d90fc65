/*
 * Builds an XML export of employee records from the payroll database. The constructor turns a
 * target folder and a variant string into file paths. ExportAll wraps the element built by
 * Employees in a root with an export timestamp and saves it to the path it is given. Employees
 * runs one SQL query that picks a main employment relation per person, reads further relation and
 * workplace data for each row, and turns every value into a trimmed string through
 * DBValueToString. A failure during export is appended as an entry to an XML exception file in the
 * same folder and then rethrown.
 */
using System;
using System.Data;
using AlriDor.Data;
using System.IO;
using System.Xml.Linq;
using AlriDor.Obecne;

namespace ServiceUtils.ServiceSource.RALROREN
{
	public class KartyZamXML
	{
		#region Meotdy
		/// <summary>
		/// Sets Path to the folder with a trailing backslash, then derives File and FileException
		/// from it; for a variant string matching neither known value, File stays unset.
		/// </summary>
		public KartyZamXML(string aCil, string aVarianta)
		{
			Path = aCil;
			// LastIndexOf returns -1 when there is no backslash, so "C:\out" gets one appended and
			// "C:\out\" does not; an empty aCil gives -1 + 1 == 0 == Length, so Path stays empty.
			if (aCil.LastIndexOf('\\') + 1 != aCil.Length)
				Path += @"\";

			if (aVarianta == "RALROREN_KartyZam_denni")
				File = Path + "KS_KartyZam.xml";

			// The monthly variant puts a six-digit year-and-month stamp ("yyyyMM") into the name,
			// so each month gets its own file.
			if (aVarianta == "RALROREN_KartyZam_mesicni")
				File = Path + "KS_KartyZam" + DateTime.Today.Date.ToString("yyyyMM") + ".xml";

			FileException = Path + "KartyZam_Exception.xml";
		}

		/// <summary>
		/// aCil here is the full output file path, independent of the folder passed to the
		/// constructor.
		/// </summary>
		public void ExportAll(string aCil)
		{
			// The session database variable is set before Employees issues any query.
			SessionInfo.SetVariable("DatabazeName", "mzdy");

			// The "s" format gives a sortable local timestamp such as 2000-01-31T08:05:00; it is
			// taken before the query runs.
			var actualTime = DateTime.Now.ToString("s");
			try
			{
				// The resulting tree is DalbeRex > ExportInfo > DateTime and DalbeRex > Data >
				// EmployeeUpdate > Employee elements; because Save comes after construction,
				// nothing is written if Employees throws.
				var xEmploees = new XElement("DalbeRex",
					new XElement("ExportInfo", new XElement("DateTime", actualTime)),
					new XElement("Data", Employees()));
				xEmploees.Save(aCil);
			}
			catch (Exception ex)
			{
				// Only the message goes into the exception XML, and the bare throw keeps the
				// original stack trace for the caller.
				WriteAuditException(ex.Message);
				throw;
			}
		}

		private XElement Employees()
		{
			// Today's date is the effective date for the workplace attribute lookup of the job
			// title.
			var zacatekUcO =  DateTime.Today.Date;
			// hlavni_ppv_CTE picks one relation per person: an active relation of kind '1' if the
			// person has not left; otherwise, if the exit date is today or earlier, the relation
			// with the latest end date (lowest number on ties); otherwise the lowest-numbered
			// relation active today. Dates are compared as yyyy-mm-dd strings (style 126), so time
			// parts are ignored. Column st is '2' when the chosen relation is not active today,
			// otherwise '0' or '1' depending on whether sf_mimevi returns 0.
			var SQLtxt = @"WITH hlavni_ppv_CTE (os_cislo, cislo_pom)
			                   AS (
				                 SELECT z.os_cislo
			                            ,CASE WHEN (CONVERT(char(10), z.datum_vystupu, 126) >= CONVERT(char(10), GETDATE(), 126) OR z.datum_vystupu IS NULL) AND ppv.cislo_pom IS NOT NULL
				                            THEN ppv.cislo_pom
			                            ELSE
				                            CASE WHEN CONVERT(char(10), z.datum_vystupu, 126) <= CONVERT(char(10), GETDATE(), 126)
					                            THEN (SELECT TOP(1) ppv2.cislo_pom FROM prac_pom ppv2 WHERE ppv2.os_cislo = z.os_cislo ORDER BY ppv2.datum_ukonc DESC, ppv2.cislo_pom ASC)
				                            ELSE
					                            (
						                            SELECT MIN(ppv2.cislo_pom) FROM prac_pom ppv2 WHERE ppv2.os_cislo = z.os_cislo
							                            AND CONVERT(char(10), ppv2.datum_nastupu, 126) <= CONVERT(char(10), GETDATE(), 126)
							                            AND (CONVERT(char(10), ppv2.datum_ukonc, 126) >= CONVERT(char(10), GETDATE(), 126) OR ppv2.datum_ukonc IS NULL)
					                            )
				                            END
			                            END
				                   FROM pracovnici z
			                       LEFT OUTER JOIN prac_pom ppv ON ppv.os_cislo = z.os_cislo
				                        AND ppv.druh_pom = '1'
				                        AND CONVERT(char(10), ppv.datum_nastupu, 126) <= CONVERT(char(10), GETDATE(), 126)
				                        AND (CONVERT(char(10), ppv.datum_ukonc, 126) >= CONVERT(char(10), GETDATE(), 126) OR ppv.datum_ukonc IS NULL)
			                      )
	                           , timer_data_ppv_CTE (id_bz, os_cislo, cislo_pom, polozka, hodnota, plati_od, plati_do)
		                        AS (
			                       SELECT td.id_budzmeny, td.os_cislo, td.cislo_pom, ts.polozka, td.hodnota, td.plati_od, td.plati_do
			                       FROM timer_data td, timer_sez ts
			                       WHERE td.id = ts.id
			                         AND ts.tabulka = 'prac_pom'
			                         AND td.provedeno = 'n'
		                          )

	                           SELECT 
		                              z.id_podniku
		                              ,z.os_cislo
		                              ,z.jmeno
		                              ,z.prijmeni
		                              ,z.titul
		                              ,z.titul_za			
			                          ,z.rodne_jmeno
		                              ,ppv.cislo_pom
		                              ,(SELECT TOP(1) t.tel_cislo FROM telefony t WHERE t.os_cislo = z.os_cislo AND t.tel_kam = 'Telefon do práce') AS telefon
		                              ,(SELECT TOP(1) t.tel_cislo FROM telefony t WHERE t.os_cislo = z.os_cislo AND t.tel_kam = 'E-mail do práce') AS email

			                          ,CASE WHEN NOT (CONVERT(char(10), ppv.datum_nastupu, 126) <= CONVERT(char(10), GETDATE(), 126)
									                  AND (CONVERT(char(10), ppv.datum_ukonc, 126) >= CONVERT(char(10), GETDATE(), 126) OR ppv.datum_ukonc IS NULL))
				                           THEN '2'
				                           ELSE CASE WHEN dbo.sf_mimevi(z.os_cislo, CONVERT(char(10), GETDATE(),126)) = 0 THEN '0' ELSE '1' END
				                      END AS st
		                              ,ppv.prac_str AS	prac_str

                                      ,ppv.datum_nastupu AS dat_nastup_ppv
                                      ,ppv.datum_ukonc AS dat_ukonc_ppv
				                      ,ppv.druh_pom AS druh_pom
		                              ,hppv.cislo_pom																												

	                           FROM pracovnici z
		                            INNER JOIN hlavni_ppv_CTE hppv ON z.os_cislo = hppv.os_cislo
		                            INNER JOIN prac_pom ppv ON ppv.os_cislo = hppv.os_cislo AND ppv.cislo_pom = hppv.cislo_pom   
";
			SQLtxt += @" ORDER BY z.os_cislo";

			var xEmploees = new XElement("EmployeeUpdate");
			// Declared outside the loop so the catch block can name the person being processed; 0
			// means no row had been read yet.
			var os_cis = 0M;
			try
			{
				using (var dr = SqlPrikaz.ExecuteReader(SQLtxt))
				{
					while (dr.Read())
					{
						object o = null;
						// The direct casts need the columns to arrive as decimal and short; any
						// other type throws InvalidCastException, which the catch below wraps.
						os_cis = (decimal)dr["os_cislo"];
						var cislo_pom = (short)dr["cislo_pom"];
						AlriDor.Data.GetNullOrData.GetDateTime(dr, "dat_nastup_ppv");
						AlriDor.Data.GetNullOrData.GetDateTime(dr, "dat_ukonc_ppv");
						// The order of these item names fixes the indices 0 to 4 read from hodnoty
						// below.
						string[] polozky = { "prac_str", "id_pracmist", "hod_uvazek", "typ_mzdy", "trida" };
						object[] hodnoty;
						AlriDor.Funkce.Prac_pom.GetPolozky(os_cis, cislo_pom, polozky, out hodnoty);

						// Both null and DBNull count as missing for every relation item.
						var strukturaOrg = hodnoty[0] == null || hodnoty[0] == DBNull.Value ? null : Convert.ToString(hodnoty[0]);
						int? idPracMist_PPV = hodnoty[1] != null && hodnoty[1] != DBNull.Value ? Convert.ToInt32(hodnoty[1]) : (int?)null;
						decimal? hodinUvazku = hodnoty[2] != null && hodnoty[2] != DBNull.Value ? Convert.ToDecimal(hodnoty[2]) : (decimal?)null;
						int? typMzdy = hodnoty[3] != null && hodnoty[3] != DBNull.Value ? Convert.ToInt32(hodnoty[3]) : (int?)null;
						int? tridaPPV = hodnoty[4] != null && hodnoty[4] != DBNull.Value ? Convert.ToInt32(hodnoty[4]) : (int?)null;
						o = GetNullOrData.GetDbInt32(dr, "id_podniku");
						var CompanyNo = DBValueToString(os_cis, o, "CompanyNo");
						var PersonalNumber = DBValueToString(os_cis, os_cis, "PersonalNumber");
						var SystemizationNo = DBValueToString(os_cis, idPracMist_PPV != null ? (object)AlriDor.PracovniMista.PracMisto.CisloPM(idPracMist_PPV.Value) : DBNull.Value, "SystemizationNo");
						o = GetNullOrData.GetDbString(dr, "jmeno",true);
						var FirstName = DBValueToString(os_cis, o, "FirstName");
						o = GetNullOrData.GetDbString(dr, "prijmeni",true);
						var LastName = DBValueToString(os_cis, o, "LastName");
						o = GetNullOrData.GetDbString(dr, "titul", true);
						var TittleBefore = DBValueToString(os_cis, o, "TittleBefore");
						o = GetNullOrData.GetDbString(dr, "titul_za", true);
						var TittleAfter = DBValueToString(os_cis, o, "TittleAfter");
						o = GetNullOrData.GetDbString(dr, "rodne_jmeno", true);
						var PreviousName = DBValueToString(os_cis, o, "PreviousName");


						// The job title comes from workplace attribute 12 as of today, parsed as a
						// workplace id whose name is used. If there is no workplace, the attribute
						// is null or not numeric, or the name is null, o stays DBNull and the
						// element is empty.
						o = DBNull.Value;
						if (idPracMist_PPV != null)
						{
							var s = AlriDor.PracovniMista.PracMisto.AtributPM(idPracMist_PPV.Value, 12, zacatekUcO);
							if (s != null)
							{
								int i;
								if (int.TryParse(s, out i))
								{
									var cpv = AlriDor.PracovniMista.PracMisto.NazevPM(i); 
									o = cpv != null ? (object)cpv : DBNull.Value;
								}
							}
						}
						var JobTitle = DBValueToString(os_cis, o, "JobTitle");

						o = strukturaOrg != null ? (object)strukturaOrg : DBNull.Value;
						var Department = DBValueToString(os_cis, o, "Department");
						o = GetNullOrData.GetDbString(dr, "telefon", true);
						var PhoneNo = DBValueToString(os_cis, o, "PhoneNo");
						o = GetNullOrData.GetDbString(dr, "email", true);
						var Email = DBValueToString(os_cis, o, "Email");
						o = GetNullOrData.GetDbString(dr, "st");
						var Status = DBValueToString(os_cis, o, "Status");
						o = GetNullOrData.GetDbDateTime(dr, "dat_nastup_ppv");
						// The "yyyy-MM-dd" format gives dates such as 2000-01-31; a null date
						// gives an empty string.
						var StartingDate = DBValueToString(os_cis, o, "yyyy-MM-dd", "StartingDate");
						o = GetNullOrData.GetDbDateTime(dr, "dat_ukonc_ppv");
						var TerminationDate = DBValueToString(os_cis, o, "yyyy-MM-dd", "TerminationDate");

						o = GetNullOrData.GetDbString(dr, "druh_pom", true);
						var LabourLawRelation = DBValueToString(os_cis, o, "LabourLawRelation");
						// Hours are emitted only when an organisational structure exists; a null
						// hodinUvazku becomes an empty string, and the decimal is printed with the
						// current culture.
						o = strukturaOrg == null ? DBNull.Value : (object)hodinUvazku;
						var WeeklyWorkHours = DBValueToString(os_cis, o, "WeeklyWorkHours");
						// Missing wage type or class becomes an IS NULL test. For example, typMzdy
						// 3 with no class gives "... AND typ_mzdy = 3 AND trida IS NULL".
						o = SqlPrikaz.ExecuteScalarString(@"SELECT poznamka FROM tarify WHERE 1 = 1" +
														   " AND " + (typMzdy == null ? "typ_mzdy IS NULL" : "typ_mzdy = " + typMzdy) +
														   " AND " + (tridaPPV == null ? "trida IS NULL" : "trida = " + tridaPPV), "", true);
						var EmployeeClassification = DBValueToString(os_cis, o, "EmployeeClassification");


						// Every Employee gets all eighteen child elements in a fixed order, even
						// when their values are empty strings.
						var itemEmployee = new XElement("Employee");
						itemEmployee.Add(new XElement("CompanyNo", CompanyNo));
						itemEmployee.Add(new XElement("PersonalNumber", PersonalNumber));
						itemEmployee.Add(new XElement("SystemizationNo", SystemizationNo));
						itemEmployee.Add(new XElement("FirstName", FirstName));
						itemEmployee.Add(new XElement("LastName", LastName));
						itemEmployee.Add(new XElement("TittleBefore", TittleBefore));
						itemEmployee.Add(new XElement("TittleAfter", TittleAfter));
						itemEmployee.Add(new XElement("PreviousName", PreviousName));
						itemEmployee.Add(new XElement("JobTittle", JobTitle));
						itemEmployee.Add(new XElement("Department", Department));
						itemEmployee.Add(new XElement("PhoneNo", PhoneNo));
						itemEmployee.Add(new XElement("Email", Email));
						itemEmployee.Add(new XElement("Status", Status));
						itemEmployee.Add(new XElement("StartingDate", StartingDate));
						itemEmployee.Add(new XElement("TerminationDate", TerminationDate));
						itemEmployee.Add(new XElement("LabourLawRelation", LabourLawRelation));
						itemEmployee.Add(new XElement("WeeklyWorkHours", WeeklyWorkHours));
						itemEmployee.Add(new XElement("EmployeeClassification", EmployeeClassification));

						xEmploees.Add(itemEmployee);
					}
				}
			}
			catch (Exception ex)
			{
				// For example, a failure on person 1234 yields "Os. číslo = 1234 | <message>",
				// followed by the inner message and the stack trace on separate lines. The new
				// Exception keeps this text but not the original exception type.
				var message = "";	
				if (os_cis > 0)
					message = "Os. číslo = " + os_cis + " | ";
				message += ex.Message;
				if (ex.InnerException != null)
					message += "\n" + ex.InnerException.Message;
				if (ex.StackTrace != null)
					message += "\n" + ex.StackTrace;
				throw new Exception(message);
			}
			return xEmploees;
		}

		/// <summary>
		/// DBNull gives "". With an empty format the value goes through Convert.ToString and Trim.
		/// With a non-empty format only DateTime and decimal values are formatted, and any other
		/// type gives "".
		/// </summary>
		private string DBValueToString(decimal aOs_cislo, object aObj, string aFormat, string aNazevElementu)
		{
			var os_cislo = Convert.ToString(aOs_cislo);
			string vrat  = "";
			if (aObj != DBNull.Value)
			{
				if (aFormat == "")
				{
					vrat= Convert.ToString(aObj).Trim();
				}
				else
				{
					if (aObj is DateTime)
					{
						vrat = ((DateTime) aObj).ToString(aFormat);
					}
					else if (aObj is decimal)
					{
						vrat = ((decimal)aObj).ToString(aFormat);
					}
				}
			}

			return vrat;
		}
		/// <summary>
		/// Uses an empty format, so the value is converted with Convert.ToString and trimmed.
		/// </summary>
		private string DBValueToString(decimal aOs_cislo, object aObj, string aNazevElementu)
		{
			 return DBValueToString(aOs_cislo, aObj, "", aNazevElementu);
		}

		//Exception
		private void WriteAudit(string mess)
		{
			// Appends one timestamped line to a plain-text log in Path; the writer opens in append
			// mode, so the file is created if it is missing.
			var FileName = "KartyZam_Exception.log";
			var ss = Path + FileName;
			var text = DateTime.Now + " | " + mess;
			var _w = new StreamWriter(ss, true);
			_w.WriteLine(text);
			_w.Close();
		}
		private void WriteAuditXML(string aFile, XElement aXML)
		{
			// Creates an empty KartyZam root on first use so that the Load below always finds a
			// document.
			if (!System.IO.File.Exists(aFile))
			{
				try
				{
					var xml = new XElement("KartyZam");
					xml.Save(aFile);
				}
				catch
				{
					throw;
				}
			}

			// The whole file is loaded, extended and saved again on every call, so each entry
			// costs a full rewrite.
			var xmlFile = XElement.Load(aFile);
			xmlFile.Add(aXML);
			xmlFile.Save(aFile);
		}
		private void WriteAuditException(string aException)
		{
			// Produces an Exception element carrying DateTime and File attributes and a Text
			// child, appended to FileException.
			var audit = PrepareAudit(aException, "Exception");
			WriteAuditXML(FileException, audit);
		}
		private XElement PrepareAudit(string aText, string aTypeMessage)
		{
			// d.M.yyyy leaves out leading zeros, e.g. 5.3.2000 08:05:00.
			var now = DateTime.Now.ToString("d.M.yyyy HH:mm:ss");
			return new XElement(aTypeMessage,
				new XAttribute("DateTime" , now),
				new XAttribute("File" , File),
				new XElement("Text", aText));
		}
		
		#endregion

		/// <summary>
		/// Read only by PrepareAudit as an attribute of audit entries; ExportAll saves to its own
		/// argument instead.
		/// </summary>
		public string File { get; set; }
		public string Path { get; set; }
		/// <summary>
		/// Always KartyZam_Exception.xml inside Path, set by the constructor.
		/// </summary>
		public string FileException { get; set; }

	}
}
