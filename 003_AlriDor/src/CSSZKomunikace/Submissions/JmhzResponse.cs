/*
 * Reads a JMHZ XML response for a submission, turns it into a JmhzResponse with per-item results,
 * and writes those results back against the submission's forms. GetJmhzResponse loads the XML
 * through DZMH25 and passes it to ParseResponse. It then maps each item's subtype to a form id,
 * records errors and updates each matched form's status. Finally it returns the overall result
 * text and hands the counts back through the out parameters.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

namespace AlriDor.CSSZKomunikace.Submissions
{
	// Třída pro zpracování odpovědi od JMHZ
	public class JmhzResponse
	{
		public DateTime GatewayTimestamp { get; set; }
		public string Type { get; set; }
		public string Result { get; set; }
		public string ErrorMessage { get; set; }
		public int ErrorNumber { get; set; }
		public int Count { get; set; }
		public int CountError { get; set; }
		public int CountWarning { get; set; }
		public List<JmhzResponseItem> Items { get; set; } = new List<JmhzResponseItem>();

		/// <summary>
		/// Elements are matched by local name at any depth, so any XML namespace or nesting is
		/// accepted. Missing or unparsable values keep their defaults (0 or null). Any exception is
		/// rethrown, wrapped with the original as its inner exception.
		/// </summary>
		private static JmhzResponse ParseResponse(string xmlZprava)
		{
			try
			{
				JmhzResponse jmhzResponse = new JmhzResponse();

				// 1. Načtení XML dokumentu
				XDocument xmlDoc = XDocument.Parse(xmlZprava);

				// 2. Hledáme GatewayTimestamp (může být v jakémkoli pořadí)
				var gatewayTimestampElement = xmlDoc.Descendants()
					.FirstOrDefault(e => e.Name.LocalName == "GatewayTimestamp");
				DateTime gatewayTimestamp;
				if (gatewayTimestampElement != null && DateTime.TryParse(gatewayTimestampElement.Value, out gatewayTimestamp))
				{
					jmhzResponse.GatewayTimestamp = gatewayTimestamp;
				}
				else
				{
					// MinValue marks a missing or unreadable timestamp. This value is later passed
					// to SaveError as is.
					jmhzResponse.GatewayTimestamp = DateTime.MinValue;
				}

				// 3. Najdeme element ProcessingResult
				var procResultElement = xmlDoc.Descendants()
					.FirstOrDefault(e => e.Name.LocalName == "ProcessingResult");
				if (procResultElement != null)
				{
					jmhzResponse.Type = procResultElement.Attribute("type")?.Value;
					jmhzResponse.Result = procResultElement.Attribute("result")?.Value;
					jmhzResponse.ErrorMessage = procResultElement.Attribute("errMsg")?.Value;

					int errNum;
					if (int.TryParse(procResultElement.Attribute("errNumber")?.Value, out errNum))
					{
						jmhzResponse.ErrorNumber = errNum;
					}
					int count;
					if (int.TryParse(procResultElement.Attribute("count")?.Value, out count))
					{
						jmhzResponse.Count = count;
					}
					int countErr;
					if (int.TryParse(procResultElement.Attribute("countErr")?.Value, out countErr))
					{
						jmhzResponse.CountError = countErr;
					}
					int countWar;
					if (int.TryParse(procResultElement.Attribute("countWar")?.Value, out countWar))
					{
						jmhzResponse.CountWarning = countWar;
					}
				}

				// 4. Projdeme všechny elementy Item
				foreach (var itemElement in xmlDoc.Descendants().Where(e => e.Name.LocalName == "Item"))
				{
					// The item's error number comes from the attribute "errNum", while the
					// ProcessingResult element uses "errNumber". Sqnr and Result are upper-cased
					// so that the "ERROR" and "OK" checks in GetJmhzResponse do not depend on
					// letter case.
					int errNum;
					jmhzResponse.Items.Add(new JmhzResponseItem
					{
						Sqnr = itemElement.Attribute("sqnr")?.Value.ToUpper(),
						Subtype = itemElement.Attribute("subtype")?.Value,
						Result = itemElement.Attribute("result")?.Value.ToUpper(),
						ErrorMessage = itemElement.Attribute("errMsg")?.Value,
						ErrorNumber = int.TryParse(itemElement.Attribute("errNum")?.Value, out errNum) ? errNum : 0
					});
				}

				return jmhzResponse;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception("Chyba při parsování XML odpovědi z JMHZ.", ex);
			}
		}

		/// <summary>
		/// The out parameters are assigned only when processing succeeds; every failure throws
		/// instead. The returned text joins the overall result with any error message, e.g. result
		/// "ERROR" with errMsg "bad" gives "ERROR: bad", and "OK" with no message gives "OK".
		/// </summary>
		public static string GetJmhzResponse(string idPodani, int idBaliku, out int count, out int countErr, out int countWar)
		{
			string xmlString = DZMH25.GetXmlFromBlob(idPodani);

			if (string.IsNullOrWhiteSpace(xmlString))
			{
				throw new System.Exception("Načtené XML z blobu je null nebo prázdné pro id_podani: " + idPodani);
			}

			JmhzResponse xmlParsed = JmhzResponse.ParseResponse(xmlString);

			if (xmlParsed == null)
			{
				throw new System.Exception("Nezdařilo se parsovat XML odpověď z blobu pro id_podani: " + idPodani);
			}

			try
			{
				foreach (JmhzResponseItem item in xmlParsed.Items)
				{
					// A blank subtype becomes "global", and "global" matches no branch below, so
					// such items get no form id.
					item.Subtype = string.IsNullOrWhiteSpace(item.Subtype) ? "global" : item.Subtype?.ToLower();

					if(item.Subtype == "souhrn")
					{
						item.IdForm = DZMH25.GetIdFormulare(idBaliku, 1).Item1;
					} else if (item.Subtype == "pvpoj")
					{
						item.IdForm = DZMH25.GetIdFormulare(idBaliku, 2).Item1;
					} else if (item.Subtype == "form")
					{
						item.IdForm = DZMH25.GetIdFormulare(item.Sqnr, new List<int> { idBaliku }).Item1;
					} else
					{
						item.IdForm = null;
					}

					// Existing errors for the form are deleted before the new one is saved, so a
					// form keeps only the errors from the latest response.
					if (item.Result == "ERROR" && item.IdForm.HasValue)
					{
						DZMH25.DeleteErrorsByFormId(item.IdForm.Value);
					}

					// An error is saved even when no form matched; in that case the form id passed
					// is null.
					if (item.Result == "ERROR")
					{
						DZMH25.SaveError(
							item.IdForm, string.Empty, item.Sqnr,
							item.ErrorType, item.Subtype, item.ErrorNumber,
							item.ErrorMessage, idBaliku,
							xmlParsed.GatewayTimestamp, false
						);
					}

					// Any result other than "OK", such as "ERROR", sets the status to "1".
					string status = item.Result == "OK" ? "0" : "1";

					if (item.IdForm.HasValue)
					{
						DZMH25.UpdateForm(item.IdForm.Value, status);
					}
				}

				count = xmlParsed.Count;
				countErr = xmlParsed.CountError;
				countWar = xmlParsed.CountWarning;

				return xmlParsed.Result + (string.IsNullOrWhiteSpace(xmlParsed.ErrorMessage) ? string.Empty : ": " + xmlParsed.ErrorMessage);
			}
			catch (System.Exception ex)
			{
				throw new System.Exception("Chyba při ukládání chyb a aktualizaci formulářů pro id_podani: " + idPodani, ex);
			}
		}

		public class JmhzResponseItem
		{
			// atributy ze sekce Items
			public string Sqnr { get; set; }
			public string Identifier { get; set; }
			public string Subtype { get; set; }
			public string Period { get; set; }
			public string Result { get; set; }
			public int ErrorNumber { get; set; }
			public string ErrorMessage { get; set; }

			// ZKS atributy
			public int? IdForm { get; set; }
			/// <summary>
			/// SaveError receives this value as the error type, so every saved error is tagged
			/// "odpoved".
			/// </summary>
			public string ErrorType = "odpoved";
		}
	}
}
