/*
 * Logs a user in from a card number typed or swiped into TB_Karta. On a POST raised by a control
 * whose id ends in "LoginButton", Construct first blanks and expires the incoming session cookie.
 * TextChanged calls LoginKartou, which rejects forbidden characters and calls GetLogin. GetLogin
 * opens Globals.Db, looks up the login by the hashed card number and formats it. On success the
 * user is initialised, a Uzivatel with a GDPR audit is stored in Globals, and the attempt is
 * logged through LogonLogger before the redirect; failures appear in ErrorLabel.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Uzivatele;
using System.Security.Principal;
using AlriDor;
using System.IO;
using AlriDor.Funkce;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using AlriDor.AD;
using AlriDor.Exceptions;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Obecne;
using System.Web.Security;
using static AlriDor.Data.SqlPrikaz;
using System.Data.SqlClient;
namespace ObveRia
{
	public partial class LoginKarta : TPrePage
	{
		public LoginKarta()
		{
			IsLoginPage = true;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			AlriDor.Funkce.F_Telerik.AddSkinReferenceLinks(Page);
		}

		protected override void Construct()
		{
			base.Construct();
			// Only POSTs whose __EVENTTARGET ends with "LoginButton" reach the cookie loop; any
			// other request leaves the cookies untouched.
			if (HttpContext.Current.Request.HttpMethod == "POST")
			{
				if (HttpContext.Current.Request.Form["__EVENTTARGET"] != null)
					if ((HttpContext.Current.Request.Form["__EVENTTARGET"]).EndsWith("LoginButton"))
					{
						if (HttpContext.Current.Request.Cookies != null)
						{
							for (int i = 0; i < HttpContext.Current.Request.Cookies.Count; i++)
							{
								if (HttpContext.Current.Request.Cookies[i].Name == "ASP.NET_SessionId")
								{
									HttpContext.Current.Request.Cookies[i].Value = "";
									// The expiry is moved 20 months back when it lies in the
									// future or was never set (DateTime.MinValue).
									if (HttpContext.Current.Request.Cookies[i].Expires > DateTime.Now || HttpContext.Current.Request.Cookies[i].Expires == DateTime.MinValue)
										HttpContext.Current.Request.Cookies[i].Expires = DateTime.Now.AddMonths(-20);
								}
							}
						}
					}
			}

		}

		protected override void Page_Load(object sender, EventArgs e)
		{
			base.Page_Load(sender, e);
		}

		#region přihlašování kartou

		protected void TB_Karta_TextChanged(object sender, EventArgs e)
		{
			LoginKartou();
		}

		protected void LoginKartou()
		{
			BraneVio.WriteLine("LoginKartou start");
			// isLogged becomes true only when GetLogin returns a non-empty login. It later drives
			// the GDPR audit flag, the "OK" log line and the redirect.
			bool isLogged = false;
			ErrorLabel.Visible = false;
			Globals.ClearDb();
			string cisloKarty = TB_Karta.Text.Trim();
			string charsForbidden = "'\";()[]{}<>*%&@!-+\\";
			string dbName = AlriDor.Data.DatabasePodleParam.GetDefautlDbName();
			string login = null;
			try
			{
				// Any forbidden character stops the attempt before the database is touched. For
				// example, "12-34" fails on '-', and the message names that character.
				foreach (char c in cisloKarty)
				{
					if (charsForbidden.Contains(c.ToString()))
						throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Vstup obsahuje nepovolené znaky%] '" + c + "'"));
				}
				login = GetLogin(cisloKarty, dbName);

				isLogged = !string.IsNullOrEmpty(login);

				if (!isLogged)
					throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Přihlášení se nezdařilo%]."));

				SpravaUziv.InicializaceUzivatele(login);
			}
			catch (Exception ex)
			{
				// Every exception from validation, GetLogin or InicializaceUzivatele lands here.
				// The login written to the log is still null if GetLogin threw.
				ErrorLabel.Text = ex.Message.Trim();
				ErrorLabel.Visible = true;
				LogonLogger.WriteLine(login, "karta", ErrorLabel.Text);
			}
			finally
			{
				// The box is cleared on success and failure alike, so the next swipe starts from
				// an empty field.
				TB_Karta.Text = "";
			}

			BraneVio.WriteLine("CookieMode", FormsAuthentication.CookieMode.ToString());
			BraneVio.WriteLine("CookiesSupported", FormsAuthentication.CookiesSupported.ToString());

			// The user object is built only while the connection opened by GetLogin is still live
			// for the same database. GetLogin clears it on its own failures, so a card that was
			// not found skips this block.
			if (Globals.IsDbConected && Globals.DBName == dbName)
			{
				Uzivatel uziv = new Uzivatel();
				uziv.Initialize(dbName, login, this.Request);
				uziv.SetGDPRAudit(isLogged);
				AlriDor.Globals.UzivatelInfo = uziv;
			}

			if (isLogged)
			{
				LogonLogger.WriteLine(login, "karta", "OK");

				SpravaUziv.RedirectFromLoginPage(login);
			}
			BraneVio.WriteLine("LoginKartou end");
		}



		/// <summary>
		/// Opens Globals.Db for dbName and returns the formatted login belonging to the card. An
		/// empty card number, no matching row or any database error clears Globals.Db and rethrows,
		/// so callers see a LoginException or the original error.
		/// </summary>
		public static string GetLogin(string cisloKarty, string dbName)
		{
			BraneVio.WriteLine("KartaLogin start", "SpravaUziv");
			string login = string.Empty;
			Globals.Db = DatabasePodleParam.Create(dbName);
			try
			{
				if (string.IsNullOrEmpty(cisloKarty))
					throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Nepodařilo se načíst číslo karty%]."));

				// Only the hash is stored in chip_code, so the raw card number is hashed the same
				// way as SpravaKaret and the card import store it (MD5, 20 characters) before lookup.
				string hashCisloKarty = AlriDor.HashAndCrypto.GetHash(cisloKarty, AlriDor.HashAndCrypto.HashType.MD5, 20);

				// The card hash is passed as the @chip_code parameter rather than concatenated.
				// Because of the left join, "cis_prukazu is null" matches users with no prukazy
				// row or one whose cis_prukazu is null.
				string sql = "select login from prtl_users " +
							 "left join prukazy on prukazy.os_cislo = prtl_users.os_cislo " +
							 "where chip_code = @chip_code and cis_prukazu is null and system_pouziti = 1 and portal = 'p' and vazba_osve = 0";

				ParametryPrikazu parametry = new ParametryPrikazu();
				AddInParametr(parametry, "chip_code", System.Data.DbType.String, hashCisloKarty);

				System.Data.DataTable data = ExecuteCommand(sql, ref parametry);

				// Zero rows is an error; when several rows match, the first one's login is used.
				if (data.Rows.Count < 1)
					throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Tato karta není vedena u žádého zaměstnance%]."));

				login = data.Rows[0][0].ToString().Trim();

				login = SpravaUziv.FormatujLogin(login, null);

				BraneVio.WriteLine("KartaLogin konec return '" + login + "'", "SpravaUziv");
				return login;
			}
			catch (Exception ex)
			{
				Globals.ClearDb();
				throw ex;
			}
		}
		#endregion

	}
}
