/*
 * Loads the cis_notifikaci row for one notification code into mostly read-only fields at
 * construction, and copes with databases that lack the email_od, typ_email_prij or skupina
 * columns. Setting PrvniSpusteni writes the new value straight back to that row. The static
 * SetNotifInfo uses reflection to find every concrete NotifInfo subclass in the executing
 * assembly, creates each one and calls its InsertIntoDB, which reads its own row through this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using AlriDor.AS;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;


namespace ASServer
{
	/// <summary>
	/// Data a informace o notifikaci z databáze.
	/// </summary>
	public class NotifInfoData
	{
		#region Atributy
		/// <summary>
		/// These fields are filled only by _GetData when a row for Kod exists, except _nazev, which
		/// the NotifInfo constructor may set first. With no row, or if reading fails, they keep
		/// their defaults (null or 0).
		/// </summary>
		private string _aplikace;
		private string _druhOdezvy;
		private DateTime? _datumOd;
		private DateTime? _datumDo;
		private string _typPeriody;
		private decimal? _perioda;
		private DateTime? _prvniSpusteni;
		private int _priorita;
		private string _nazev;
		private string _emailOdesilatele;
		private string _typEmailuPrijemce;
		private string _skupina;
		private Int16 _cilMazani;
		/// <summary>
		/// Stays null until _GetData reads a row, so callers must allow for null, as InsertIntoDB
		/// does with ?..
		/// </summary>
		public TaskParametersType TaskParameters { get; set; }
		#endregion

		#region Konstruktory
		/// <summary>
		/// The notification's own name is copied before loading, so _GetData uses the database name
		/// only when this one is empty. Like the other constructor, it throws if cis_notifikaci
		/// holds duplicate codes.
		/// </summary>
		public NotifInfoData(NotifInfo aNotifInfo)
		{
			Kod = aNotifInfo.Kod;
			_nazev = aNotifInfo.Nazev;
			_GetData();
		}
		public NotifInfoData(int aKod)
		{
			Kod = aKod;
			_GetData();
		}
		#endregion

		#region Vlastnosti

		public int Kod { get; }
		public string Nazev
		{
			get { return _nazev; }
		}
		public string Aplikace
		{
			get { return _aplikace; }
		}
		public string DruhOdezvy
		{
			get { return _druhOdezvy; }
		}
		public DateTime? DatumOd
		{
			get { return _datumOd; }
		}
		public DateTime? DatumDo
		{
			get { return _datumDo; }
		}
		public string TypPeriody
		{
			get { return _typPeriody; }
		}
		public decimal? Perioda
		{
			get { return _perioda; }
		}
		public DateTime? PrvniSpusteni
		{
			get { return _prvniSpusteni; }
			// The value is stored at once. It is formatted by DateTimeToString17, the counterpart
			// of GetDateTimeFromString17 used when reading, and null is written as an empty
			// string.
			set
			{
				_prvniSpusteni = value;
				string math = null;
				if (_prvniSpusteni.HasValue)
				{
					math = F_DateTime.DateTimeToString17(_prvniSpusteni.Value);
				}

				string cmdText = $"UPDATE cis_notifikaci SET spustit = @spustit WHERE kod = {Kod}";
				var cmdParams = new ParametryPrikazu
				{
					new VelmeZo("spustit", System.Data.DbType.String, math ?? string.Empty)
				};
				SqlPrikaz.ExecuteNonQuery(cmdText, true, cmdParams);
			}
		}


		/// <summary>
		/// Indikuje přítomnost doplňkových sloupců Priorita, EmailOdesilatele, TypEmailuPrijemce, Skupina.
		/// </summary>
		public bool ExtendedProperties => true;


		public int Priorita
		{
			get => _priorita;
			set
			{
				_priorita = value;
			}
		}
		/// <summary>
		/// When the column is empty or missing, the address falls back first to parameter
		/// AS_E_Odesilatel and then to AS_odesilatel. The result is cached in the field, so the
		/// lookups run again only while it stays empty.
		/// </summary>
		public string EmailOdesilatele
		{
			get
			{
				if (string.IsNullOrEmpty(_emailOdesilatele))
					_emailOdesilatele = Parametr_cti.Get("AS_E_Odesilatel")?.Trim();

				if (string.IsNullOrEmpty(_emailOdesilatele))
					_emailOdesilatele = Parametr_cti.Get("AS_odesilatel")?.Trim();

				return _emailOdesilatele;
			}
		}
		public string TypEmailuPrijemce
		{
			get { return _typEmailuPrijemce; }
		}
		public string Skupina
		{
			get { return _skupina; }
		}
		public Int16 CilMazani
		{
			get { return _cilMazani; }
		}

		#endregion	//	Vlastnosti

		#region Veřejné metody

		/// <summary>
		/// Returns every type in the executing assembly that can be assigned to T, except T itself.
		/// Abstract types are included, so callers must filter them out.
		/// </summary>
		public static List<Type> FindImplementedNotif<T>()
		{
			var derivedType = typeof(T);
			var retVal = new List<Type>();

			var assembly = Assembly.GetExecutingAssembly();

			foreach (var implText in assembly.GetTypes()
				.Distinct()
				.Where(n => n != derivedType && derivedType.IsAssignableFrom(n)))
			{
				retVal.Add(implText);
			}

			return retVal;
		}
		
		/// <summary>
		/// Nastaví v databázi info notifikačních systémů.
		/// </summary>
		public static void SetNotifInfo()
		{
			var lst = FindImplementedNotif<NotifInfo>();

			foreach (var aType in lst)
			{
				if (aType.IsAbstract)
					continue;

				// Each subclass needs a public parameterless constructor, or Activator throws and
				// the rest of the loop is abandoned. InsertIntoDB reads DataInfo, which builds a
				// NotifInfoData, so every registered notification triggers a full _GetData round
				// trip.
				var ni = (NotifInfo)Activator.CreateInstance(aType);

				// Types whose Kod is zero or negative are created but never registered.
				if (ni.Kod > 0)
					ni.InsertIntoDB();
			}
		}

		#endregion //	Veřejné metody

		#region Private metody

		private void _GetData()
		{
			// COUNT(DISTINCT) is compared with COUNT to detect repeated codes. For example, codes
			// 1, 2, 2 give 2 against 3 and throw. This check sits outside the try below, so the
			// exception reaches the caller.
			var ctCount = SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(DISTINCT kod) FROM cis_notifikaci");
			var cnt = SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(kod) FROM cis_notifikaci");

			if (ctCount != cnt)
			{
				throw new Exception("Nejednoznačnost v cis_notifikaci. Některé kódy jsou duplicitní.");
			}

			// Některým klientům chybí v cis_notifikaci sloupec email_od a EmailOdesilatele
			string emailOdesilatelSloupec = "email_od";
			// Each optional column is probed. If the probe query fails, the constant "1" takes the
			// column's place, so the SELECT still runs, and the later reads skip that column.
			try
			{
				SqlPrikaz.ExecuteNonQuery("SELECT COUNT(email_od) FROM cis_notifikaci");
			}
			catch
			{
				emailOdesilatelSloupec = "1";
			}


			// Některým klientům chybí v cis_notifikaci sloupec typ_email_prij a TypEmailuPrijemce
			string typEmailuPrijemceSloupec = "typ_email_prij";
			try
			{
				SqlPrikaz.ExecuteNonQuery("SELECT COUNT(typ_email_prij) FROM cis_notifikaci");
			}
			catch
			{
				typEmailuPrijemceSloupec = "1";
			}

			// Některým klientům chybí v cis_notifikaci sloupec skupina a Skupina
			string skupinaSloupec = "skupina";
			try
			{
				SqlPrikaz.ExecuteNonQuery("SELECT COUNT(skupina) FROM cis_notifikaci");
			}
			catch
			{
				skupinaSloupec = "1";
			}
			
			var selectSql = "SELECT nazev, aplikace, druh_odezvy, datum_od, datum_do, typ_periody, perioda, spustit, priorita" +
				", " + emailOdesilatelSloupec + ", " + typEmailuPrijemceSloupec + ", " + skupinaSloupec +
				",  specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10 FROM cis_notifikaci" +
				$" WHERE kod = {Kod}";

			System.Data.IDataReader dr = null;
			try
			{
				dr = SqlPrikaz.ExecuteReader(selectSql);

				if (dr.Read())
				{
					_aplikace = GetNullOrData.GetString(dr, "aplikace");
					_druhOdezvy = GetNullOrData.GetString(dr, "druh_odezvy");
					_datumOd = GetNullOrData.GetDateTime(dr, "datum_od");
					_datumDo = GetNullOrData.GetDateTime(dr, "datum_do");
					_typPeriody = GetNullOrData.GetString(dr, "typ_periody");
					_perioda = GetNullOrData.GetDecimal(dr, "perioda", 1);

					var spustitString = GetNullOrData.GetString(dr, "spustit");
					_prvniSpusteni = GetNullOrData.GetDateTimeFromString17(spustitString);

					_priorita = GetNullOrData.GetInt32(dr, "priorita", -1);

					if (emailOdesilatelSloupec == "email_od")
						_emailOdesilatele = GetNullOrData.GetString(dr, "email_od");
					if (typEmailuPrijemceSloupec != "1")
						_typEmailuPrijemce = GetNullOrData.GetString(dr, "typ_email_prij");

					// Pokud název nepřišel z notifikace, načte se z databáze.
					if (String.IsNullOrEmpty(Nazev))
					{
						_nazev = GetNullOrData.GetString(dr, "nazev");
					}

					if (skupinaSloupec != "1")
						_skupina = GetNullOrData.GetString(dr, "skupina");

					TaskParameters = new TaskParametersType();

					TaskParameters.Specifikum01 = GetNullOrData.GetString(dr, "specifikum_1");
					TaskParameters.Specifikum02 = GetNullOrData.GetString(dr, "specifikum_2");
					TaskParameters.Specifikum03 = GetNullOrData.GetString(dr, "specifikum_3");
					TaskParameters.Specifikum04 = GetNullOrData.GetString(dr, "specifikum_4");
					TaskParameters.Specifikum05 = GetNullOrData.GetString(dr, "specifikum_5");
					TaskParameters.Specifikum06 = GetNullOrData.GetString(dr, "specifikum_6");
					TaskParameters.Specifikum07 = GetNullOrData.GetString(dr, "specifikum_7");
					TaskParameters.Specifikum08 = GetNullOrData.GetString(dr, "specifikum_8");
					TaskParameters.Specifikum09 = GetNullOrData.GetString(dr, "specifikum_9");
					TaskParameters.Specifikum10 = GetNullOrData.GetString(dr, "specifikum_10");

					// For codes 10 and 68 the stored priority is replaced by 10 after reading.
					// Whenever their row is found, IsEnabled (Priorita > 0) is therefore true for
					// them.
					if (Kod == 10)
						_priorita = 10;

					if (Kod == 68)
						_priorita = 10;
				}
			}
			catch (Exception e)
			{
				// Any failure while reading is only written to the audit log, so fields set before
				// the failure keep their values and the rest stay at their defaults.
				ASAudit.Write(Kod, e);
			}
			finally
			{
				// The reader is closed and disposed even when reading failed.
				if (dr != null)
				{
					if (!dr.IsClosed)
						dr.Close();

					dr.Dispose();
				}
			}
		}

		#endregion	//	Private metody
	}
}
