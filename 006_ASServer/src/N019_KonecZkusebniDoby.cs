/*
 * Finds employees whose probation period ends and turns them into stored e-mail messages, which
 * are sent later. Prepare calls GetData to read employment relations with a probation end date of
 * today or later. It narrows them by the task's day parameters, then branches on Specifikum08.
 * When that parameter is empty, each employee gets their own notification record and a message to
 * their work e-mail. Otherwise one line per employee is collected into a single summary, stored
 * under one notification and addressed to each listed recipient. Process later fetches the stored
 * messages due now through ASZpravy and sends each one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ASClasses;
using KS = AlriDor;


namespace ASServer
{
	/// <summary>
	/// Kod, Priorita, Grupa, Predmet, Datum_od, Datum_do, Save and SaveErr are not declared in this
	/// class, so they come from the Notification base class.
	/// </summary>
	public class N019_KonecZkusebniDoby : Notification
	{
		#region Vlastnosti

		public override Objects.ENotifikaceInfoKod KodInfo
		{
			get { return Objects.ENotifikaceInfoKod.N019KonecZkusebniDoby; }
		}

		public override string NazevTypu
		{
			get { return "Ukončení zkušební doby"; }
		}

		#endregion

		#region Přípravná metoda

		/// <summary>
		/// Připravná metoda.
		/// </summary>
		public override void Prepare()
		{
			string Error = String.Empty;

			#region Proměnné

			StringBuilder sbEmaily = new StringBuilder();
			// Specifikum08 is a comma-separated list of recipients; it decides between individual
			// messages and one summary for the whole run.
			string strEmailAdresa = DataInfo.TaskParameters.Specifikum08;

			#endregion

			//Načtení dat
			DataTable dt = GetData();
			ASAudit.Write(this, $"Načteno poměrů: {dt.Rows.Count}.", false);

			#region Filtrace

			string parDays = DataInfo.TaskParameters.Specifikum01;
			string parDaysUloha = DataInfo.TaskParameters.Specifikum02;

			// The zk_doba column index, together with Specifikum01 and Specifikum02, lets the
			// shared template helper narrow the rows by probation end date.
			int nIndexCol = dt.Columns.IndexOf("zk_doba");
			dt = N099_Sablona.FilteringByReferenceDate(dt, nIndexCol, parDays, parDaysUloha);
			ASAudit.Write(this, $"Počet poměrů po filtraci dat dle parametrů: {dt.Rows.Count}.", false);

			#endregion

			#region Vygenerování e-mailové zprávy

			decimal os_cislo;
			short cislo_pom;
			DateTime datum;
			string titul,
					 jmeno,
					 prijmeni,
					 titul_za;
			string nameEmployee;
			string strEmail;
			string body;
			foreach (DataRow dr in dt.Rows)
			{
				// Missing values fall back to 0, -1 and DateTime.MaxValue, and missing titles fall
				// back to an empty string, so later string building never sees DBNull.
				os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(dr["os_cislo"], decimal.Zero);
				cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(dr["cislo_pom"], -1);
				datum = AlriDor.Data.GetNullOrData.GetDateTime(dr["zk_doba"], DateTime.MaxValue);
				titul = AlriDor.Data.GetNullOrData.GetString(dr["titul"], "", true);
				jmeno = AlriDor.Data.GetNullOrData.GetString(dr["jmeno"], true);
				prijmeni = AlriDor.Data.GetNullOrData.GetString(dr["prijmeni"], true);
				titul_za = AlriDor.Data.GetNullOrData.GetString(dr["titul_za"], "", true);

				strEmail = AlriDor.Funkce.Pracovnik.GetEmailDoPrace(os_cislo);

				if (String.IsNullOrEmpty(strEmailAdresa))
				{
					// A new instance per employee gives each message its own zpr_notif row, whose
					// Id links the message to that employee's notification.
					N019_KonecZkusebniDoby notif = new N019_KonecZkusebniDoby();

					// The address is checked before Save, so an invalid work e-mail leaves no
					// notification row. The check takes the address by ref, and Insert uses
					// whatever value it leaves.
					if (AlriDor.Zpravy.Zpravy.IsEmailAdres(ref strEmail) == false)
					{
						notif.SaveErr($"E-mail do práce pro zaměstnance s os. č. {os_cislo} nemá spávný tvar.", false);
						continue;
					}

					notif.Os_Cislo = os_cislo;
					notif.Save(ref Error);
					ASAudit.Write(notif, $"Vytvoření notifikace. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.", false);
					if (String.IsNullOrEmpty(Error) == false)
					{
						ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {Error}", true);
						continue;
					}

					//Text zpráy
					body = $"Dne {datum.ToShortDateString()} Vám končí zkušební doba";
					// The relation number is left out only for the BRIVONIA_GROUP customer, for
					// whom GetData already limits relations to druh_pom = 1.
					if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP") == false)
						body += $" na pracovním poměru číslo {cislo_pom}";
					else
						body += ".";
					body = Objects.TransformTextEmailToHtmlEmail(body);
					ASAudit.Write(notif, $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.", false);

					// The message is only stored here with the notification's subject, validity
					// range and a 000000–235959 sending window; delivery happens in Process.
					int id = AlriDor.Zpravy.Zpravy.Insert(
						notif.Id, AlriDor.Zpravy.Zprava.TypZpravy.Email, strEmail, 0,
						notif.Predmet, body, notif.Datum_od, notif.Datum_do,
						"000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref Error);
					ASAudit.Write(notif, $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo}, zpravy.id={id}.", false);

					if (String.IsNullOrEmpty(Error) == false)
					{
						ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {Error}", true);
						continue;
					}
				}
				else
				{
					// Trim removes the spaces left by empty titles; for example, an empty title, a
					// first name, a surname and an empty suffix title give just "first surname".
					nameEmployee = $"{titul} {jmeno} {prijmeni} {titul_za}".Trim();
					sbEmaily.Append($"Dne {datum.ToShortDateString()} končí zkušební doba zaměstnanci {nameEmployee} s osobním číslem {os_cislo}");
					if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP") == false)
						sbEmaily.AppendLine($" na pracovním poměru číslo {cislo_pom}.");
					else
						sbEmaily.AppendLine($".");
				} //if (String.IsNullOrEmpty(strEmailAdresa))
			} //foreach (DataRow dr in dt.Rows)
			#endregion

			// Nothing is stored when no employee passed the filters, so an empty summary is never
			// created.
			if (String.IsNullOrEmpty(strEmailAdresa) == false && sbEmaily.Length > 0)
			{
				List<string> emailAddresses = new List<string>();
				// Empty entries between commas are dropped, but spaces around an address are kept
				// and go into the validity check as they are.
				emailAddresses = strEmailAdresa.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

				// One notification without Os_Cislo is shared by every summary message; if saving
				// it fails, the whole summary is abandoned.
				N019_KonecZkusebniDoby notif = new N019_KonecZkusebniDoby();
				notif.Save(ref Error);
				ASAudit.Write(notif, $"Vytvoření notifikace. zpr_notif.id={notif.Id}.", false);
				if (String.IsNullOrEmpty(Error) == false)
				{ 
					ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {Error}", true);
					return;
				}

				foreach (string item in emailAddresses)
				{
					string email = item;
					// A copy is checked so the loop variable stays unchanged; Insert receives the
					// original item, not the checked copy.
					if (AlriDor.Zpravy.Zpravy.IsEmailAdres(ref email) == false)
					{
						ASAudit.Write(this, $"E-mail '{item}' zadaný v parametrech úlohy nemá spávný tvar.", true);
						continue;
					}

					//Text zpráy
					body = sbEmaily.ToString();
					body = Objects.TransformTextEmailToHtmlEmail(body);
					ASAudit.Write(notif, $"Vytvoření těla zprávy. zpr_notif.id={notif.Id}.", false);

					int id = AlriDor.Zpravy.Zpravy.Insert(
						notif.Id, AlriDor.Zpravy.Zprava.TypZpravy.Email, 
						item, 0,
						notif.Predmet, body, notif.Datum_od, notif.Datum_do,
						"000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref Error);
					ASAudit.Write(notif, $"Zápis zprávy do databáze. zpravy.id={id}.", false);

					// A failed insert is only audited, and the remaining addresses are still
					// processed.
					if (String.IsNullOrEmpty(Error) == false)
						ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {Error}", true);
				}
			} //if (String.IsNullOrEmpty(strEmailAdresa) == false && sbEmaily.Length > 0)
		} //public override void Prepare()

		#endregion Metody

		#region Odesílání zpráv

		/// <summary>
		/// Hlavní metoda.
		/// </summary>
		public override void Process()
		{
			// Objects.Init runs before anything else here. The message ids are fetched through
			// ASZpravy for this notification and the current time, and each loaded message is sent
			// with Kod.
			Objects.Init();
			List<int> zpravyId = ASZpravy.GetZpravyId(this, DateTime.Now, true);
			ASAudit.Write(this, $"Počet záznamů k odeslání: {zpravyId.Count}.", false);
			List<AlriDor.Zpravy.Zprava> zpravy = AlriDor.Zpravy.Notif.GetZpravy(zpravyId);
			ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.", false);
			foreach (AlriDor.Zpravy.Zprava item in zpravy)
			{
				ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={item.Id}, e-mail={item.Adresa}.", false);
				ASZpravy.SendZpravy(Kod, item);
			} //foreach (Zprava zprava in zpravy)
		} //public override void Process()

		#endregion Metody

		#region Pomocné privátní metody

		/// <summary>
		/// Metoda kterou je nahrazována aktuální data v tabulkovém formátu.
		/// </summary>
		public override DataTable GetData()
		{
			// This is true when a summary recipient list is configured; it changes both duplicate
			// checks below.
			bool bPosilatVsechny = !String.IsNullOrWhiteSpace(DataInfo.TaskParameters.Specifikum08);

			DataTable dt = new DataTable();
			dt.Columns.Add("os_cislo", typeof(decimal));
			dt.Columns.Add("cislo_pom", typeof(int));
			dt.Columns.Add("zk_doba", typeof(DateTime));
			dt.Columns.Add("titul", typeof(string));
			dt.Columns.Add("jmeno", typeof(string));
			dt.Columns.Add("prijmeni", typeof(string));
			dt.Columns.Add("titul_za", typeof(string));

			StringBuilder sb = new StringBuilder();
			// In summary mode, any notification of this type with datum_od today ends the run with
			// an empty table, so the summary is stored at most once a day.
			sb.Append($"SELECT COUNT(id) FROM zpr_notif WHERE typ = {Kod} AND datum_od = {KS.Data.SqlPrikaz.ValueToString(DateTime.Today)}");
			if (bPosilatVsechny && KS.Data.SqlPrikaz.ExecuteScalarInt16(sb.ToString(), 0) > 0)
			{
				ASAudit.Write(this, $"Tento den již byla notifikace zaslána.", false);
				return dt;
			}

			sb.Clear();

			#region SQL

			sb.Append("SELECT ppv.os_cislo, ppv.cislo_pom, ppv.zk_doba, z.titul, z.jmeno, z.prijmeni, z.titul_za ");
			sb.Append("FROM prac_pom ppv, pracovnici z ");
			sb.Append("WHERE ppv.os_cislo = z.os_cislo ");
			// Relations that ended before probation would end are excluded, and only probation end
			// dates from today on are read.
			sb.Append("AND (datum_ukonc >= zk_doba OR datum_ukonc IS NULL) ");
			sb.Append("AND zk_doba >= ").Append(KS.Data.SqlPrikaz.ValueToString(DateTime.Today));
			if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP") == true)
				sb.Append(" AND ppv.druh_pom = 1");

			// The latest probation end comes first, with ties ordered by name; the summary lines
			// follow this row order.
			sb.Append(" ORDER BY ppv.zk_doba DESC, z.prijmeni, z.jmeno, z.titul_za, z.titul");

			#endregion SQL

			decimal os_cislo;
			short cislo_pom;
			DateTime? datum;
			using (IDataReader rd = KS.Data.SqlPrikaz.ExecuteReader(sb.ToString()))
			{
				while (rd.Read())
				{
					os_cislo = KS.Data.GetNullOrData.GetDecimal(rd, "os_cislo", decimal.Zero);
					cislo_pom = KS.Data.GetNullOrData.GetInt16(rd, "cislo_pom", -1);
					// Rows without a probation end date are skipped.
					datum = KS.Data.GetNullOrData.GetDateTime(rd, "zk_doba");
					if (datum.HasValue == true)
					{
						#region Den, kdy doba končí, je po datu zpracování.

						// In individual mode, the duplicate check is made per employee, so someone
						// already notified today is skipped while others are still read. The
						// builder that held the main query is reused for this check.
						if (bPosilatVsechny == false)
						{
							sb.Clear();
							sb.Append($"SELECT COUNT(id) FROM zpr_notif WHERE typ = {Kod} AND datum_od = {KS.Data.SqlPrikaz.ValueToString(DateTime.Today)}");
							sb.Append($" AND os_cislo = {os_cislo}");
							if (KS.Data.SqlPrikaz.ExecuteScalarInt16(sb.ToString(), 0) > 0)
							{
								ASAudit.Write(this, $"Tento den již byla notifikace pro os. číslo {os_cislo} zaslána.", false);
								continue;
							}
						} //if (bPosilatVsechny == false)

						DataRow dr = dt.NewRow();
						dr["os_cislo"] = os_cislo;
						dr["cislo_pom"] = cislo_pom;
						dr["zk_doba"] = (object)datum ?? DBNull.Value;
						dr["titul"] = KS.Data.GetNullOrData.GetString(rd, "titul", true);
						dr["jmeno"] = KS.Data.GetNullOrData.GetString(rd, "jmeno", true);
						dr["prijmeni"] = KS.Data.GetNullOrData.GetString(rd, "prijmeni", true);
						dr["titul_za"] = KS.Data.GetNullOrData.GetString(rd, "titul_za", true);
						dt.Rows.Add(dr);

						#endregion
					} //if (datum.HasValue == true)
				} //while (rd.Read())
			} //using (IDataReader rd = KS.Data.SqlPrikaz.ExecuteReader(sb.ToString()))

			return dt;
		} //public override DataTable GetData()
		#endregion
	} //public class N019_KonecZkusebniDoby : Notification
} //namespace ASServer
