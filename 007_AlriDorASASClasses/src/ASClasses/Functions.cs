/*
 * Records one AS login in the archive tables and resolves e-mail addresses by type priority.
 * ArchivacePrihlaseniAS gathers session data, hashes it into a fingerprint, then inserts a logarch
 * row and a logarch_prop row that share one session id. The user name comes from ASDatabase, so it
 * is filled only after CreateDatabase has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.AS.ASClasses;
using AlriDor.PriveNor;
using AlriDor.Zpravy;
using System.Management;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Security.Cryptography;
using System.Net.Mail;

namespace ASClasses
	{
	public class Functions
		{
		public static string GetEmail(decimal aOsCislo, string aTypyEmailu)
			{
			// A comma-separated list such as "a,b" becomes ["a","b"]; null is passed on as null,
			// not as an empty list.
			List<string> typyEmailu = aTypyEmailu != null ? aTypyEmailu.Split(',').ToList() : null;
			return Pracovnik.GetEmailDlePriorityTypu(aOsCislo, typyEmailu);
			}

		public static void ArchivacePrihlaseniAS()
			{
			DateTime dt = DateTime.Now;
			DateTime obdobi = AlriDor.Globals.AktObdobi;

			//tabulka logarcha
			int session_id = SqlPrikaz.NextVal("logarch", "session_id", 1, true);
			int app_processid = Process.GetCurrentProcess().Id;
			// Null (no user found in the connection string, or a read error) becomes empty, so
			// both the fingerprint and the insert get a value.
			string uzivatel = ASDatabase.GetUserName() ?? string.Empty;
			string verze = ASInfo.Version;
			string app_type = "AS";
			string stanica = "Neznámý";
			try { stanica = System.Environment.MachineName; } catch { stanica = "Neznámý"; }

			//otisk a jeho parametry
			string dat_prihlaseni = dt.ToString("yyyy-MM-dd HH:mm:ss");
			// Zero-padded year-month-day of the period, in the same layout as the login timestamp
			// above.
			string sobdobi = obdobi.Year.ToString ("D4") + "-" + obdobi.Month.ToString("D2") + "-" + obdobi.Day.ToString ("D2");

			// Padding and then trimming leaves each value with its surrounding whitespace removed,
			// so the fingerprint depends only on the trimmed texts.
			string s = $"HASH{session_id}{app_processid}{dat_prihlaseni}{sobdobi}{uzivatel.PadLeft (64).Trim()}{verze.Trim ()}{stanica.PadLeft (128).Trim ()}";

			string otisk = HashAndCrypto.GetHash(s, HashAndCrypto.HashType.MD5);

			string sql = "INSERT INTO logarch (session_id, app_type, app_processid, dat_prihlaseni, obdobi, verze, uzivatel, stanice, otisk) " +
			                   " VALUES (@session_id, @app_type, @app_processid, @dat_prihlaseni, @obdobi, @verze, @uzivatel, @stanice, @otisk)";

			ParametryPrikazu sqlParam = new ParametryPrikazu()
				{
					new VelmeZo("session_id", session_id),
					new VelmeZo("app_type", app_type),
					new VelmeZo("app_processid", app_processid),
					new VelmeZo("dat_prihlaseni", F_DateTime.DateTimeToString19(dt)),
					new VelmeZo("obdobi", obdobi),
					new VelmeZo("verze", verze),
					new VelmeZo("uzivatel", uzivatel),
					new VelmeZo("stanice", stanica),
					new VelmeZo("otisk", otisk)
				};
			try
				{
				// Failures of either insert, and of the service-name lookup, are swallowed. If the
				// second insert fails, the logarch row stays without its property row.
				SqlPrikaz.ExecuteNonQuery(sql, ref sqlParam, true);
				//tabulka logarch_prop
				string polozka = "InstanceName";
				string hodnota = ASInfo.ServiceName;
				sql = "INSERT INTO logarch_prop (session_id, polozka, hodnota) " +
						" VALUES (@session_id, @polozka, @hodnota)";
				sqlParam = new ParametryPrikazu()
						{
								new VelmeZo("session_id", session_id, System.Data.DbType.Int32),
								new VelmeZo("polozka", polozka, System.Data.DbType.String),
								new VelmeZo("hodnota", hodnota ?? "")
						};
				SqlPrikaz.ExecuteNonQuery(sql, ref sqlParam, true);
				}
			catch { }
			}

		}
	}
