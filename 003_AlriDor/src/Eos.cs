/*
 * Looks up employees in the EOS database opened by the static constructor, searching by login with
 * any domain prefix removed or by personal number. GetOsCislo and GetRolesForUser strip the domain
 * through UpravaLoginu and throw SecurityException when no active row (Platnost = 1) matches.
 * GetLogin returns an empty string in that case instead. GetRolesForUser first resolves the login
 * to an ID_Pracovnik and then reads that worker's roles for the application id loaded once at type
 * initialization.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;
using System.Security;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor
{
	public class Eos
	{
		/// <summary>
		/// Shared by every method and set once in the static constructor, so if that constructor
		/// fails, every later use of the class throws TypeInitializationException.
		/// </summary>
		private static Database _eosDB;
		/// <summary>
		/// Application id that filters PIS_ROLE rows in GetRolesForUser.
		/// </summary>
		private static int _idAplikace;

		/// <summary>
		/// Private constructor, so the class is used only through its static members.
		/// </summary>
		private Eos()
		{ }

		static Eos()
		{
			_eosDB = DatabaseFactory.CreateDatabase("hidden_eos");
			_idAplikace = Funkce.Parametr_cti.GetInt32("EOS_APPL");
		}

		/// <summary>
		/// Odstranění názvu domény z proměnné login
		/// </summary>
		/// <param name="login"></param>
		/// <returns></returns>
		private static string UpravaLoginu(string login)
		{
			// Keeps the part after the first backslash, so "DOMAIN\novak" becomes "novak". A login
			// with no backslash, or with one at index 0, is returned unchanged.
			int iPos = login.IndexOf("\\");
			if (iPos > 0 && iPos < login.Length)
			{
				login = login.Substring(iPos + 1);
			}
			return login;
		}

		/// <summary>
		/// Získá osobní číslo uživatele v EOSu pro zadaný login
		/// </summary>
		/// <param name="login">login uživatele</param>
		/// <returns></returns>
		public static decimal GetOsCislo(string login)
		{
			decimal osCislo = 0;

			// Odstranění jména domény z login
			login = UpravaLoginu(login);

			string cmdStr = "SELECT uzivpole1 FROM EOS_Pracovnik WHERE Platnost = 1 AND UzivJmeno = @login";
			DbCommand cmd = _eosDB.GetSqlStringCommand(cmdStr);
			_eosDB.AddInParameter(cmd, "@login", DbType.String, login);
			using (IDataReader rdr = _eosDB.ExecuteReader(cmd))
			{
				if (rdr.Read())
				{
					string sOsCislo = rdr.GetString(0);
					// An empty personal number is refused the same way as a missing user.
					if (string.IsNullOrEmpty(sOsCislo))
					{
						throw new System.Security.SecurityException("K uživateli " + login + " nebylo v EOSu nalezeno osobní číslo. Přístup byl zamítnut.");
					}
					else
					{
						// decimal.Parse uses the current culture and throws FormatException for
						// non-numeric text; for example, "00123" gives 123.
						osCislo = decimal.Parse(sOsCislo);
					}
				}
				else
				{

					throw new System.Security.SecurityException("Neplatný uživatel " + login + ", uživatel nenalezen v EOSu. Přístup byl zamítnut.");
				}
				rdr.Close();
			}

			return osCislo;
		}

		/// <summary>
		/// Získá login uživatele v EOSu pro zadané osobní číslo
		/// </summary>
		/// <param name="osCislo">osobní číslo uživatele</param>
		/// <returns></returns>
		public static string GetLogin(decimal osCislo)
		{
			string login = "";

			string cmdStr = "SELECT UzivJmeno FROM EOS_Pracovnik WHERE Platnost = 1 AND uzivpole1 = @osCislo";
			DbCommand cmd = _eosDB.GetSqlStringCommand(cmdStr);
			// The number is matched as text formatted with the current culture, so 123m is sent as
			// "123".
			_eosDB.AddInParameter(cmd, "@osCislo", DbType.String, osCislo.ToString());
			using (IDataReader rdr = _eosDB.ExecuteReader(cmd))
			{
				// Only the first matching row is read, and no match leaves the empty string.
				if (rdr.Read())
				{
					login = rdr.GetString(0);
					if (login == null)
					{
						login = "";
					}
				}
				rdr.Close();
			}

			return login;
		}


		/// <summary>
		/// Získá seznam rolí z EOS pro login
		/// </summary>
		/// <param name="login">login uživatele</param>
		/// <returns></returns>
		public static string[] GetRolesForUser(string login)
		{

			List<string> roles = new List<string>();

			// Odstranění jména domény z login
			login = UpravaLoginu(login);

			string cmdStr = "SELECT ID_Pracovnik FROM EOS_Pracovnik WHERE Platnost = 1 AND UzivJmeno = @login";
			DbCommand cmd = _eosDB.GetSqlStringCommand(cmdStr);
			_eosDB.AddInParameter(cmd, "@login", DbType.String, login);
			using (IDataReader rdr = _eosDB.ExecuteReader(cmd))
			{
				if (rdr.Read())
				{
					// The role query runs while the outer reader is still open on the same
					// database.
					int idPracovnik = rdr.GetInt32(0);
					// Role
					cmdStr = "SELECT role FROM PIS_ROLE WHERE id_aplikace = @idAplikace AND id_pracovnik = @idPracovnik";
					DbCommand cmd2 = _eosDB.GetSqlStringCommand(cmdStr);
					_eosDB.AddInParameter(cmd2, "@idAplikace", DbType.Int32, _idAplikace);
					_eosDB.AddInParameter(cmd2, "@idPracovnik", DbType.Int32, idPracovnik);
					using (IDataReader rdr2 = _eosDB.ExecuteReader(cmd2))
					{
						while (rdr2.Read())
						{
							string role = rdr2.GetString(0);
							// Empty role strings are skipped and the rest are trimmed; duplicates
							// are kept.
							if (!string.IsNullOrEmpty(role))
							{
								role = role.Trim();
								roles.Add(role);
							}
						}
						rdr2.Close();
					}
				}
				else
				{
					throw new System.Security.SecurityException("Neplatný uživatel " + login + ", uživatel nenalezen v EOSu. Přístup byl zamítnut.");
				}
				rdr.Close();
			}
			// A known worker with no roles yields an empty array, whereas an unknown login throws
			// above.
			return roles.ToArray();

		}

	}
}
