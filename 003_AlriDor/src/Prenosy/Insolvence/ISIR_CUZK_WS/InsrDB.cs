using System;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS
{
	/// <summary>
	/// Stav zpracovani ISIR v e_param 'insr_last_id': hodnoty oddelene znakem | (id | cas zpracovani | cas synchronizace | posledni rodne cislo).
	/// Casy operaci nad DB se zapisuji do logu ISIR (InsrAudit) podle konfiguracniho souboru.
	/// </summary>
	public class InsrDB
	{
		private TimeMonitor _TimeMonitor;
		private string _ConfigFile;
		private string _LogPath;

		public InsrDB(string aConfigFile, string aLogPath)
		{
			_ConfigFile = aConfigFile;
			_LogPath = aLogPath;
			_TimeMonitor = new TimeMonitor();
			_TimeMonitor.OnStop += _LogTimeDelay;
		}

		/// <summary>
		/// Ulozi do nastaveni udaje o zpracovani.
		/// </summary>
		public void UpdateParamsInsr(long aID, DateTime aCasZpracovani, DateTime? aCasSynchronizace, string aLastProcessNumber)
		{
			string hodnota = aID.ToString() + "|" + aCasZpracovani.ToString("d.M.yyyy HH:mm:ss") + "|"
				+ (aCasSynchronizace.HasValue ? aCasSynchronizace.Value.ToString("d.M.yyyy HH:mm:ss") : "") + "|" + aLastProcessNumber;
			_Update(hodnota);
		}

		/// <summary>
		/// Zapise hodnotu na pozici aIndex nastaveni (hodnoty oddelene znakem |).
		/// </summary>
		public void UpdateParamsInsr(short aIndex, Object aValue)
		{
			string[] arrHodnota = (Parametr_cti.Get("insr_last_id") ?? "").Split('|');
			string aHodnota = "";
			if (aValue != null)
			{
				aHodnota = aValue is DateTime ? ((DateTime)aValue).ToString("d.M.yyyy HH:mm:ss") : aValue.ToString();
			}
			if (aIndex < arrHodnota.Length)
				arrHodnota[aIndex] = aHodnota;

			_Update(string.Join("|", arrHodnota));
		}

		/// <summary>
		/// Vraci pozadovanou polozku nastaveni.
		/// </summary>
		public string GetParamInsr(short aIndex)
		{
			string[] arr = (Parametr_cti.Get("insr_last_id") ?? "").Split('|');
			return arr.Length > aIndex ? arr[aIndex] : "";
		}

		private void _Update(string aHodnota)
		{
			ParametryPrikazu par = new ParametryPrikazu();
			par.Add("hodnota", aHodnota);
			_TimeMonitor.Start("UPDATE e_param insr_last_id = " + aHodnota);
			SqlPrikaz.ExecuteNonQuery("UPDATE e_param SET hodnota = @hodnota WHERE polozka = 'insr_last_id'", parametry: par);
			_TimeMonitor.Stop();
		}

		private void _LogTimeDelay()
		{
			new InsrAudit(_ConfigFile, _LogPath).WriteAuditTimeDB(_TimeMonitor, _TimeMonitor.Message);
		}
	}
}
