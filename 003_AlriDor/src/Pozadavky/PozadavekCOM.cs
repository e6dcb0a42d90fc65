/*
 * A COM-visible facade that passes user, request and workflow operations on to SpravaUziv,
 * Pozadavek, WorkflowMaster, WorkflowProces and the Insert methods of the request classes. Most
 * methods catch any exception, write its type, message and stack trace, plus those of any inner
 * exception, to BraneVio, and rethrow it unchanged. SetStav, GetUIControlProperty and
 * GetNabidkaStavuEx throw unless Globals.OsCisloAktUserNeboZastupovany is nonzero, so a user has
 * to be in place before they are called. The static Insert_* methods and
 * GetConnectionStringWithoutPassword pass their arguments straight through, with no logging.
 */
using System;
using System.Linq;
using AlriDor.Diagnostics;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Funkce;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.Pozadavky
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[PBProxyClass(DbConnectionNeeded = true, AllConstructors = true, AllMethods = true, AllProperties = true)]
	public class PozadavekCOM
	{
		/// <summary>
		/// Discards the number returned by SpravaUziv and gives the caller only the success flag.
		/// </summary>
		public bool NastavUzivatele(string login, string typ_overeni)
		{
			decimal os_cislo = 0;
			bool ok = false;
			try
			{
				ok = SpravaUziv.NastavUzivatele(login, typ_overeni, out os_cislo);
			}
			catch (Exception e)
			{
				BraneVio.WriteLine("PozadavekCOM.NastavUzivatele: " + e.GetType().Name + ":" + e.Message + "\r\n" + e.StackTrace);
				if (e.InnerException != null)
				{
					BraneVio.WriteLine("PozadavekCOM.NastavUzivatele: InnerException: " + e.InnerException.GetType().Name + ":" + e.InnerException.Message + "\r\n" + e.InnerException.StackTrace);
				}
				// A bare throw keeps the original stack trace for the COM caller.
				throw;
			}
			return ok;
		}

		/// <summary>
		/// os_cislo is reset to 0 and then filled by SpravaUziv.NastavUzivatele through its out
		/// parameter.
		/// </summary>
		public bool NastavUzivatele(string login, string typ_overeni, ref decimal os_cislo)
		{
			bool ok = false;
			os_cislo = 0;
			try
			{
				ok = SpravaUziv.NastavUzivatele(login,  typ_overeni, out os_cislo);
			}
			catch (Exception e)
			{
				BraneVio.WriteLine("PozadavekCOM.NastavUzivatele: " + e.GetType().Name + ":" + e.Message + "\r\n" + e.StackTrace);
				if (e.InnerException != null)
				{
					BraneVio.WriteLine("PozadavekCOM.NastavUzivatele: InnerException: " + e.InnerException.GetType().Name + ":" + e.InnerException.Message + "\r\n" + e.InnerException.StackTrace);
				}
				throw;
			}
			return ok;
		}

		public int IdVazbyToIdPoz(string typ, int id_vazby)
		{
			int id_poz = 0;
			try
			{
				id_poz = Pozadavek.IdVazbyToIdPoz(typ, id_vazby);
			}
			catch (Exception ex)
			{
				BraneVio.WriteLine("PozadavekCOM.IdVazbyToIdPoz: " + ex.GetType().Name + ":" + ex.Message + "\r\n" + ex.StackTrace);
				if (ex.InnerException != null)
				{
					BraneVio.WriteLine("PozadavekCOM.IdVazbyToIdPoz: InnerException: " + ex.InnerException.GetType().Name + ":" + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
				}
				throw;
			}
			return id_poz;
		}

		public int IdPozToIdVazby(int id_poz, out string tabulka)
		{
			int id_vazby = 0;
			tabulka = "";
			try
			{
				id_vazby = Pozadavek.IdPozToIdVazby(id_poz, out tabulka);
			}
			catch (Exception ex)
			{
				BraneVio.WriteLine("PozadavekCOM.IdPozToIdVazby: " + ex.GetType().Name + ":" + ex.Message + "\r\n" + ex.StackTrace);
				if (ex.InnerException != null)
				{
					BraneVio.WriteLine("PozadavekCOM.IdPozToIdVazby: InnerException: " + ex.InnerException.GetType().Name + ":" + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
				}
				throw;
			}
			return id_vazby;
		}

		/// <summary>
		/// Builds the master with an empty typ. The state text is looked up with st.faze and
		/// st.stav, but the returned phase number and its description come from wfPoz.FazePosl. The
		/// return value is st.stav.
		/// </summary>
		public string GetStav(int id_poz, out string stav_text, out int faze_posl, out string faze_text, out string duvod)
		{
			try
			{
				WorkflowMaster wfPoz = new WorkflowMaster(id_poz, "", null);
				Str_workfl_proc st = workfl_proc.NaplnStrukturuPodleIdPoz(id_poz, true);
				stav_text = workfl_stavy.GetStavText(wfPoz.IdMaster, st.faze, st.stav);
				duvod = st.duvod;
				faze_posl = wfPoz.FazePosl;
				workfl_faze faze = new workfl_faze(wfPoz.IdMaster, wfPoz.FazePosl);
				faze_text = faze.Popis;

				return st.stav;
			}
			catch (Exception ex)
			{
				BraneVio.WriteLine("PozadavekCOM.GetStav: " + ex.GetType().Name + ":" + ex.Message + "\r\n" + ex.StackTrace);
				if (ex.InnerException != null)
				{
					BraneVio.WriteLine("PozadavekCOM.GetStav: InnerException: " + ex.InnerException.GetType().Name + ":" + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
				}
				throw;
			}
		}

		/// <summary>
		/// Same as GetNabidkaStavuEx with an empty typ.
		/// </summary>
		public void GetNabidkaStavu(int id_poz, out string[] stavy, out string[] stavy_popis, out int faze_akt, out string faze_popis)
		{
			GetNabidkaStavuEx(id_poz, "", out stavy, out stavy_popis, out faze_akt, out faze_popis);
		}

		/// <summary>
		/// Only TargetInvocationException is caught here, and its inner exception is rethrown with
		/// throw ex.InnerException, which starts a new stack trace. The original trace therefore
		/// survives only in the log line. Any other exception type passes through without being
		/// logged.
		/// </summary>
		public void SetStav(int id_poz, string stav, string duvod, decimal adresat)
		{
			if (Globals.OsCisloAktUserNeboZastupovany == 0)
			{
				throw new Exception("Nelze nastavit stav bez zosobnění uživatele!");
			}
			try
			{
				WorkflowProces.KrokProcesuTrans(id_poz, stav, duvod, adresat);
			}
			catch(System.Reflection.TargetInvocationException ex)
			{
				BraneVio.WriteLine("PozadavekCOM.SetStav: " + ex.GetType().Name + ":" + ex.Message + "\r\n" + ex.StackTrace);
				if (ex.InnerException != null)
				{
					BraneVio.WriteLine("INNEREXCEPTION: " + ex.InnerException.GetType().Name + ":" + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
					throw ex.InnerException;
				}
			}
		}

		/// <summary>
		/// Has no try/catch. Every call, successful or not, logs its arguments together with the
		/// value returned by Get_UN.
		/// </summary>
		public string GetUIControlProperty(int id_poz, string typ, string controlName, string property)
		{
			if (Globals.OsCisloAktUserNeboZastupovany == 0)
			{
				throw new Exception("Nelze načíst nastavení uživatelského prvku bez zosobnění uživatele!");
			}

			var wfPoz = new WorkflowMaster(id_poz, typ, null);
			var value = wfPoz.Get_UN(String.Empty, controlName, property);
			BraneVio.WriteLine("PozadavekCOM.GetUIControlProperty(id_poz=" + id_poz + ", typ=" + typ + ", controlName=" + controlName + ", property=" + property + "): " + value);

			return value;
		}

		/// <summary>
		/// Returns a multi-line diagnostic text: the connection string with the password removed,
		/// then the platform string. On platforms whose string contains "ORACLE" (case-sensitive),
		/// it adds the current schema from sys_context, with no trailing line break.
		/// </summary>
		public string ConnectInfo()
		{
			string info = "";
			if (Globals.Db == null)
			{
				return "Globals.Db == null";
			}
			else
			{
				string connStr = AlriDor.Data.DbPlatforma.GetConnectionStringWithoutPassword("");
				info += "Db.ConnectionString=" + F_String.TrimNoNull(connStr) + "\r\n";
				connStr = Globals.DbPlatformaString;
				info += "Platforma=" + F_String.TrimNoNull(connStr) + "\r\n";
				if (Globals.DbPlatformaString.Contains("ORACLE"))
				{
					connStr = SqlPrikaz.ExecuteScalarString("select sys_context('USERENV','CURRENT_SCHEMA') from dual");
					info += "CURRENT_SCHEMA=" + F_String.TrimNoNull(connStr);
				}
			}
			return info;
		}

		public static string GetConnectionStringWithoutPassword(string ConnectionString)
		{
			return (AlriDor.Data.DbPlatforma.GetConnectionStringWithoutPassword(ConnectionString));
		}

		/// <summary>
		/// Because id_poz is passed by ref, any value Pozadaveksluzc.Insert assigns to it reaches
		/// the COM caller.
		/// </summary>
		public static void Insert_sluzc(ref int id_poz, decimal vydavatel,  DateTime datum_od, DateTime datum_do, string cil, string ucel, string druh_dopr,
			 string tabulka, int ev_cislo, DateTime vyridit_do, decimal adresat, string novy_stav, string duvod)
		{
			Pozadaveksluzc.Insert(ref id_poz, vydavatel, datum_od, datum_do, cil, ucel, druh_dopr, tabulka, ev_cislo, vyridit_do, adresat, novy_stav, duvod);
		}

		/// <summary>
		/// Differs from Insert_sluzc only in the nullable cislo_pom, which is handed to the
		/// matching Insert overload.
		/// </summary>
		public static void Insert_sluzc2(ref int id_poz, decimal vydavatel, short? cislo_pom, DateTime datum_od, DateTime datum_do, string cil, string ucel, string druh_dopr,
			 string tabulka, int ev_cislo, DateTime vyridit_do, decimal adresat, string novy_stav, string duvod)
		{
			Pozadaveksluzc.Insert(ref id_poz, vydavatel, cislo_pom, datum_od, datum_do, cil, ucel, druh_dopr, tabulka, ev_cislo, vyridit_do, adresat, novy_stav, duvod);
		}

		public static void Insert_premiegum(ref int id_poz, DateTime vyridit_do, DateTime obdobi, decimal zapsal)
		{
			Pozadavekpremiegum.Insert(ref id_poz, vyridit_do, obdobi, zapsal);
		}

		/// <summary>
		/// Adds mzd_kody and otherwise delegates like the four-argument overload.
		/// </summary>
		public static void Insert_premiegum(ref int id_poz, DateTime vyridit_do, DateTime obdobi, decimal zapsal, string mzd_kody)
		{
			Pozadavekpremiegum.Insert(ref id_poz, vyridit_do, obdobi, zapsal, mzd_kody);
		}

		/// <summary>
		/// The user check sits inside the try, so its exception is also logged. Both log lines
		/// carry the name GetNabidkaStavu.
		/// </summary>
		public void GetNabidkaStavuEx(int id_poz, string typ, out string[] stavy, out string[] stavy_popis, out int faze_akt, out string faze_popis)
		{
			try
			{
				if (Globals.OsCisloAktUserNeboZastupovany == 0)
				{
					throw new Exception("Nelze zjistit nabídku stavů bez zosobnění uživatele!");
				}

				WorkflowMaster wfPoz = new WorkflowMaster(id_poz, typ, null);
				// A null list of accessible states gives n = 0, so the caller gets empty arrays
				// rather than null. For example, three accessible states give two arrays of length
				// 3 with each state code and its description at the same index.
				int n = (wfPoz.StavyAktPristupne == null) ? 0 : wfPoz.StavyAktPristupne.Count;
				stavy = new string[n];
				stavy_popis = new string[n];
				if (n > 0)
				{
					for (int i = 0; i < n; i++)
					{
						stavy[i] = wfPoz.StavyAktPristupne[i].stav;
						stavy_popis[i] = wfPoz.StavyAktPristupne[i].popis;
					}
				}
				// Reports the phase from FazeZprac, whereas GetStav reports FazePosl.
				faze_akt = wfPoz.FazeZprac;
				workfl_faze faze = new workfl_faze(wfPoz.IdMaster,wfPoz.FazeZprac);
				faze_popis = faze.Popis;
			}
			catch (Exception ex)
			{
				BraneVio.WriteLine("PozadavekCOM.GetNabidkaStavu: " + ex.GetType().Name + ":" + ex.Message + "\r\n" + ex.StackTrace);
				if (ex.InnerException != null)
				{
					BraneVio.WriteLine("PozadavekCOM.GetNabidkaStavu: InnerException: " + ex.InnerException.GetType().Name + ":" + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
				}
				throw;
			}
		}
	}
}
