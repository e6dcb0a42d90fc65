/*
 * Finds employments ending today or later whose work position carries key activities, filters them
 * by the reference-date task parameters, and queues HTML e-mail lists of them. GetData builds a
 * table with one row per pair of employment and key activity. Prepare filters that table, saves
 * one notification record and queues every message under that record's Id. Messages go first to
 * each address in the task parameter, then to each supervisor found for the listed employees, and
 * each supervisor receives only their own subordinates. If filtering leaves no rows, nothing is
 * saved or sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using AlriDor.Zpravy;

namespace ASServer.Tasks
{
	/// <summary>
	/// Notification of type N110; the work happens in Prepare, and GetData supplies its rows.
	/// </summary>
	class N110_KlicovaCinnost : Notification
	{
		public N110_KlicovaCinnost()
		{
		}

		public override Objects.ENotifikaceInfoKod KodInfo
		{
			get
			{
				return Objects.ENotifikaceInfoKod.N110KlicovaCinnost;
			}
		}

		public override string NazevTypu
		{
			get
			{
				return "Ukončení pracovních poměrů s klíčovou činností";
			}
		}

		/// <summary>
		/// Reads and filters the source rows, then builds and queues the e-mail messages; it
		/// returns early, saving nothing, when no employment passes the filter.
		/// </summary>
		public override void Prepare()
		{
			string errMsg = string.Empty;
			var body = new StringBuilder();
			var emails = DataInfo.TaskParameters.Specifikum08;
			DataTable dtSource = GetData();
			ASAudit.Write(this, $"Načteno poměrů: {dtSource.Rows.Count}.");
			string fromProperty = DataInfo.TaskParameters.Specifikum01;                 //pokud je předaný parametr tak dataTable filtrujeme podle parametru
			string targetProperty = DataInfo.TaskParameters.Specifikum02;
			// Rows are kept or dropped by their termination date in the datum_ukonc column,
			// compared with the reference values from the first two task parameters.
			dtSource = N099_Sablona.FilteringByReferenceDate(dtSource, dtSource.Columns.IndexOf("datum_ukonc"), fromProperty, targetProperty);
			ASAudit.Write(this, $"Počet poměrů po filtraci dat dle parametrů: {dtSource.Rows.Count}.");
			if (dtSource.Rows.Count == 0)
				return;
			// A fresh instance is saved as the notification record, and every message below is
			// linked to its Id.
			var notif = new N110_KlicovaCinnost();
			notif.Save(ref errMsg);
			ASAudit.Write(notif, $"Vytvoření notifikace. zpr_notif.id={notif.Id}.");
			if (emails?.Length > 0)
			{
				// notify to EMAIL
				ASAudit.Write(this, "Příprava pro odeslání notifikací na e-mail zadaný v parametrech úlohy.");
				body.Append("Seznam zaměstnanců, kterým končí pracovní poměr s klíčovou činností.");
				body.Append("<br/><br/>");
				// dtSource has one row per key activity, so an employment with two activities
				// appears twice; Distinct compares all anonymous-type properties by value and
				// collapses those rows into one header per employment.
				foreach (var p in (from x in dtSource.AsEnumerable()
							select new { osCislo = x.Field<decimal>("os_cislo"),
												cisloPom = x.Field<short>("cislo_pom"),
												prijmeni = x.Field<string>("jmeno"),
												jmeno = x.Field<string>("prijmeni"),
												titul = x.Field<string>("titul"),
												titulZa = x.Field<string>("titul_za"),
												datumUkonc = x.Field<DateTime>("datum_ukonc")
							}).Distinct())
				{
					body.Append("<table>");
					string name = $"{p.titul} {p.jmeno} {p.prijmeni} {p.titulZa}".Trim();
					body.Append(string.Format("<tr><td><strong><u>{0}, Os. číslo: {1}, Číslo pom.: {2}, Datum ukončení: {3}</u><strong></td></tr>", name,
																										p.osCislo.ToString("F0"),
																										p.cisloPom,
																										p.datumUkonc.ToString("dd.MM.yyyy")));
					// The filter reads every row of the same employment again, so the two
					// activities from the example each become one line under that header; F0
					// formatting keeps any decimal part out of the filter expression.
					foreach (var klic in dtSource.Select($"os_cislo = {p.osCislo.ToString("F0")} AND cislo_pom = {p.cisloPom}"))
					{
						body.Append($"<tr><td>Klíčová činnost: <b>{klic["naz_cinnost"]}</b></td></tr>");
					}
					body.Append("</table>");
					body.Append("<br/>");
				}
				var _email = new List<string>();
				_email = emails.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				// A failed save of the notification record ends the whole method here, so neither
				// the listed addresses nor the supervisors receive messages.
				if (!string.IsNullOrEmpty(errMsg))
				{
					ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {errMsg}", true);
					return;
				}
				foreach (string _em in _email)
				{
					string email = _em;
					// An invalid address is logged as an error and skipped; the remaining
					// addresses are still processed.
					if (!Zpravy.IsEmailAdres(ref email))
					{
						ASAudit.Write(this, $"E-mail '{_em}' zadaný v parametrech úlohy nemá spávný tvar.", true);
						continue;
					}
					// Every listed address receives the same body.
					var textEmail = body.ToString();
					ASAudit.Write(notif, $"Vytvoření těla zprávy. zpr_notif.id={notif.Id}.");
					int id = Zpravy.Insert(notif.Id, AlriDor.Zpravy.Zprava.TypZpravy.EMail, _em, 0, notif.Predmet, textEmail, notif.Datum_od, notif.Datum_do, Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"), Priorita, Grupa, (short)10, "UTF8", null, null, null, null, ref errMsg);
					ASAudit.Write(notif, $"Zápis zprávy do databáze. zpravy.id={id}.");
					if (!string.IsNullOrEmpty(errMsg))
						ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {errMsg}", true);
				}
			}

			// notify to EMPLOYEES
			ASAudit.Write(this, "Příprava pro odeslání notifikací nadřízeným zaměstnnacům.");
			int column = dtSource.Columns.IndexOf("os_cislo");
			int column2 = dtSource.Columns.IndexOf("cislo_pom");
			// Recipients are the supervisors of the employees found through the os_cislo and
			// cislo_pom columns; each entry is keyed by the supervisor's personal number and holds
			// that supervisor's subordinates.
			var dtRecp = NotificationsRecipients.GetPrijemci(Kod, NotificationsRecipients.EVztahyAdresatu.Nadrizeny, column, column2, dtSource);
			ASAudit.Write(this, $"Počet nalezených příjemců: {dtRecp.Count}.");
			foreach (var recp in dtRecp)
			{
				// The body is rebuilt for each supervisor, so each one sees only their own
				// subordinates.
				body.Clear();
				var key = recp.Key;
				ASAudit.Write(this, $"Příprava notifikace pro os. číslo příjemce: {key.ToString("F0")}.");
				// The message goes to the supervisor's work e-mail; if that address is invalid,
				// the error is stored on the notification and the supervisor is skipped.
				var emailBox = Pracovnik.GetEmailDoPrace(key);
				if (!Zpravy.IsEmailAdres(ref emailBox))
				{
					notif.SaveErr($"E-mail příjemce '{emailBox}' nemá spávný tvar.");
					continue;
				}
				body.Append("Seznam zaměstnanců, kterým končí pracovní poměr s klíčovou činností.");
				body.Append("<br/><br/>");
				foreach (var podrizeny in recp.Value)
				{
					ASAudit.Write(Kod, $"Vytvoření textové informace podřízeného zaměstnance s os. číslem: {podrizeny.Os_cislo.ToString("F0")}.");
					// Rows are matched by personal number only, so every ending employment of a
					// subordinate is listed, each under its own header.
					foreach (var p in dtSource.AsEnumerable().Select(r => new {osCislo = r.Field<decimal>("os_cislo"),
													cisloPom = r.Field<short>("cislo_pom"),
													prijmeni = r.Field<string>("jmeno"),
													jmeno = r.Field<string>("prijmeni"),
													titul = r.Field<string>("titul"),
													titulZa = r.Field<string>("titul_za"),
													datumUkonc = r.Field<DateTime>("datum_ukonc")	}).Where(x => x.osCislo == podrizeny.Os_cislo).Distinct())
					{
						body.Append("<table>");
						string name = $"{p.titul} {p.jmeno} {p.prijmeni} {p.titulZa}".Trim();
						body.Append(string.Format("<tr><td><strong><u>{0}, Os. číslo: {1}, Číslo pom.: {2}, Datum ukončení: {3}</u><strong></td></tr>", name,
																											p.osCislo.ToString("F0"),
																											p.cisloPom,
																											p.datumUkonc.ToString("dd.MM.yyyy")));
						foreach (var klic in dtSource.Select($"os_cislo = {p.osCislo.ToString("F0")} AND cislo_pom = {p.cisloPom}"))
						{
							body.Append($"<tr><td>Klíčová činnost: <b>{klic["naz_cinnost"]}</b></td></tr>");
						}
						body.Append("</table>");
						body.Append("<br/>");
					}
				}
				if (body.Length > 0)
				{
					var textEmail = body.ToString();
					ASAudit.Write(notif, $"Vytvoření těla zprávy. zpr_notif.id={notif.Id}.");
					int id = Zpravy.Insert(notif.Id, AlriDor.Zpravy.Zprava.TypZpravy.EMail, emailBox, 0, notif.Predmet, textEmail, notif.Datum_od, notif.Datum_do, Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"), Priorita, Grupa, (short)10, "UTF8", null, null, null, null, ref errMsg);
					ASAudit.Write(notif, $"Zápis zprávy do databáze. zpravy.id={id}.");
					if (!string.IsNullOrEmpty(errMsg))
						ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {errMsg}", true);
				}
			}
		}

		/// <summary>
		/// Returns one row per pair of an employment ending today or later and a key activity of
		/// its work position; employments without a key activity contribute no rows.
		/// </summary>
		public override DataTable GetData()
		{
			var result = new DataTable();
			result.Columns.Add("os_cislo", typeof(decimal));
			result.Columns.Add("cislo_pom", typeof(short));
			result.Columns.Add("datum_ukonc", typeof(DateTime));
			result.Columns.Add("titul", typeof(string));
			result.Columns.Add("jmeno", typeof(string));
			result.Columns.Add("prijmeni", typeof(string));
			result.Columns.Add("titul_za", typeof(string));
			result.Columns.Add("id_pracmist", typeof(int));
			result.Columns.Add("cis_pracmist", typeof(string));
			result.Columns.Add("naz_pracmist", typeof(string));
			result.Columns.Add("cis_cinnost", typeof(string));
			result.Columns.Add("naz_cinnost", typeof(string));
			// Rows arrive ordered by termination date and then by name, and this order carries
			// into the e-mail lists.
			string selectPom = "SELECT ppv.os_cislo, ppv.cislo_pom, ppv.datum_ukonc, ppv.id_pracmist, z.titul, z.jmeno, z.prijmeni, z.titul_za " +
							   "FROM prac_pom ppv, pracovnici z " +
							   $"WHERE ppv.os_cislo = z.os_cislo AND ppv.datum_ukonc >= {SqlPrikaz.ValueToString(DateTime.Today)}" +
							   "ORDER BY ppv.datum_ukonc, z.prijmeni, z.jmeno, z.titul_za, z.titul, z.os_cislo".Trim();
			using (IDataReader dr = SqlPrikaz.ExecuteReader(selectPom, null))
			{
				while (dr.Read())
				{
					decimal osCislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo");
					// A null employment number becomes -1 and a null termination date becomes
					// DateTime.MaxValue.
					short cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom", -1);
					int idPracmis = (int)GetNullOrData.GetInt32(dr, "id_pracmist");
					DateTime datumUkonc = GetNullOrData.GetDateTime(dr, "datum_ukonc", DateTime.MaxValue);
					// If the employment has a career record valid today, the work position from
					// its first row replaces the one stored on the employment.
					var dtPostup = Prac_postup.Get(osCislo, cisloPom, DateTime.Today);
					if (dtPostup.Rows.Count > 0)
					{
						idPracmis = GetNullOrData.GetInt32(dtPostup.Rows[0]["id_pracmist"], 0); //nadřízené pracovní místo v dané kombinaci os. číslo a čísla pom (Platí datum_od, datum_do zaměstnance)
					}
					//klíčová činnost (infotyp 27)
					var vlastnosti = new PracMisto(idPracmis, datumUkonc, 0, 27, true).VlastnostiAtributu(27);
					foreach (var p in vlastnosti)
					{
						string cisloCinnosti = p.Hodnota?.Trim();
						// An activity is kept only when it is non-empty and marked as key (klicova
						// = 1) in cis_cinnosti; single quotes are doubled so the value stays a
						// single SQL string literal.
						if (string.IsNullOrEmpty(cisloCinnosti) || SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(cislo) FROM cis_cinnosti WHERE cislo = '{cisloCinnosti.Replace("'", "''")}' AND klicova = 1", 0) == 0)
							continue;
						string nazCinnosti = p.HodnotaText?.Trim();
						string cisPrMis = PracMisto.CisloPM(idPracmis);
						string nazPrMis = PracMisto.NazevPM(idPracmis);
						// The name and title columns come from the current reader row, so each
						// activity row repeats the same person data.
						var row = result.NewRow();
						row["os_cislo"] = osCislo;
						row["cislo_pom"] = cisloPom;
						row["datum_ukonc"] = datumUkonc;
						row["titul"] = GetNullOrData.GetString(dr, "titul", true);
						row["jmeno"] = GetNullOrData.GetString(dr, "jmeno", true);
						row["prijmeni"] = GetNullOrData.GetString(dr, "prijmeni", true);
						row["titul_za"] = GetNullOrData.GetString(dr, "titul_za", true);

						row["id_pracmist"] = idPracmis;
						row["cis_pracmist"] = cisPrMis;
						row["naz_pracmist"] = nazPrMis;
						row["cis_cinnost"] = cisloCinnosti;
						row["naz_cinnost"] = nazCinnosti;
						result.Rows.Add(row);
					}
				}
			}
			return result;
		}
	}
}
