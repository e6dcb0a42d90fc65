using System;

using AlriDor;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;


namespace ASServer
{
    /// <summary>
    /// Base for a notification kind that has its own row in cis_notifikaci. A derived class
    /// supplies KodInfo, and that value becomes both Typ and, in most cases, Kod.
    /// </summary>
    public abstract class NotifInfo : Notif
    {
		#region Atributy

		protected int _kod;
		private const int _deleteBatch = 5000;
		private NotifInfoData _dataInfo;
		protected Int16 _cilMazaniSetting;
        #endregion

        /// <summary>
        /// Kód notifikace - vrací hodnotu Kod z enumu ENotifikaceInfoKod.
        /// </summary>
        public abstract Objects.ENotifikaceInfoKod KodInfo { get; }

		#region Vlastnosti

		/// <summary>
		/// Aby se notifikace v okne "Ruční notifikace" zobrazila jako zapnutá.
		/// </summary>
		public override bool Nabizet => true;

		/// <summary>
		/// Typ notifikace - kód přetypovaný na Int16.
		/// </summary>
		public override Int16 Typ => (Int16)KodInfo;

		/// <summary>
		/// Kód konkrétní notifikace (Typ třídy/Kód v číselníku Cis_notif)
		/// </summary>
        public int Kod
        {
            get
			{
				// The template system is one enum value that stands for many catalogue rows, so
				// its Kod comes from _kod rather than from the enum. Every other kind uses its
				// enum value as Kod.
				if (KodInfo == Objects.ENotifikaceInfoKod.N099SablonovaciSystem)
					return _kod;
				else
					return (Int32)KodInfo;
			}
        }

		/// <summary>
		/// Zjistí, zda je notifikace aktivní ve smyslu povolena (priorita).
		/// </summary>
		public bool IsEnabled
		{
			// Priority decides whether the notification is on. When the column is NULL it loads as
			// -1, and a missing row leaves it at 0, so both count as disabled.
			get => DataInfo.Priorita > 0;
		}

		/// <summary>
		/// Zjistí, zda je notifikace uvolněna, případně zda je aktivní rozšíření aplikace, ke kterému patří.
		/// </summary>
		public bool IsReleased
		{
			get
			{
				// Being released on its own is enough. Only an unreleased notification falls back
				// to whether its application extension is active.
				var retVal = ASFunkce.MaUvolnene(Kod);

				// pokud notifikace není uvolněna, rozhodne aktivita rozšíření aplikace
				if (!retVal && !string.IsNullOrEmpty(RozsireniAplikace))
					retVal = Globals.RAActive(RozsireniAplikace);

				return retVal;
			}
		}

		/// <summary>
		/// Cíl mazání zpráv notifikace.
		/// </summary>
		public Int16 CilMazani
		{
			// The getter returns the value stored in the database. The setter only keeps the
			// wanted value for InsertIntoDB, so reading right after setting still gives the old
			// database value.
			get => DataInfo.CilMazani;
			set
			{
				_cilMazaniSetting = value;
			}
		}

		/// <summary>
		/// Obsahuje informace o notifikaci převzaté z databáze, resp. s možností je v notifikaci změnit.
		/// </summary>
		public NotifInfoData DataInfo
		{
			get
			{
				// The first access runs the catalogue queries in NotifInfoData. Later reads reuse
				// the loaded object until a new one is assigned.
				if (_dataInfo == null)
					_dataInfo = new NotifInfoData(this);

				return _dataInfo;
			}
			set
			{
				_dataInfo = value;
			}
		}

		#endregion	//	Vlastnosti

		/// <summary>
		/// Rozšíření aplikace, jehož aktivita uvolňuje notifikaci.
		/// </summary>
		public string RozsireniAplikace { get; set; }

		#region Veřejné metody

        private void _GetData()
        {

		}

		/// <summary>
		/// Vloží notifikaci jako systémovou do databáze, případně aktualizuje její název a cíl mazání.
		/// </summary>
		public void InsertIntoDB()
		{
			// 0 rows inserts the notification and 1 row refreshes it. More than 1 row is left
			// untouched here, and loading the data would throw on duplicates anyway.
			var pocet = SqlPrikaz.ExecuteScalarInt32($"SELECT COUNT(kod) FROM cis_notifikaci WHERE kod = {Kod}");
			if (pocet == 0)
			{
				var cmdText = "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, priorita, cil_mazani, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7, specifikum_8, specifikum_9, specifikum_10) VALUES (@Kod, @Nazev, @Aplikace, @DruhOdezvy, @Priorita, @CilMazani, @Specifikum01, @Specifikum02, @Specifikum03, @Specifikum04, @Specifikum05, @Specifikum06, @Specifikum07, @Specifikum08, @Specifikum09, @Specifikum10)";
				var cmdParams = new ParametryPrikazu
				{
					new VelmeZo("Kod", (short)Kod),
					new VelmeZo("Nazev", Nazev, ""),
					new VelmeZo("Aplikace", "0"),
					new VelmeZo("DruhOdezvy", "E", ""),
					new VelmeZo("Priorita", Priorita), 
					new VelmeZo("CilMazani", _cilMazaniSetting),
					new VelmeZo("Specifikum01", DataInfo.TaskParameters?.Specifikum01, System.Data.DbType.String),
					new VelmeZo("Specifikum02", DataInfo.TaskParameters?.Specifikum02, System.Data.DbType.String),
					new VelmeZo("Specifikum03", DataInfo.TaskParameters?.Specifikum03, System.Data.DbType.String),
					new VelmeZo("Specifikum04", DataInfo.TaskParameters?.Specifikum04, System.Data.DbType.String),
					new VelmeZo("Specifikum05", DataInfo.TaskParameters?.Specifikum05, System.Data.DbType.String),
					new VelmeZo("Specifikum06", DataInfo.TaskParameters?.Specifikum06, System.Data.DbType.String),
					new VelmeZo("Specifikum07", DataInfo.TaskParameters?.Specifikum07, System.Data.DbType.String),
					new VelmeZo("Specifikum08", DataInfo.TaskParameters?.Specifikum08, System.Data.DbType.String),
					new VelmeZo("Specifikum09", DataInfo.TaskParameters?.Specifikum09, System.Data.DbType.String),
					new VelmeZo("Specifikum10", DataInfo.TaskParameters?.Specifikum10, System.Data.DbType.String)
				};
				// With no row yet, DataInfo finds nothing, so TaskParameters is null and all ten
				// specifikum columns are written as NULL.
				SqlPrikaz.ExecuteNonQuery(cmdText, false, cmdParams);
			}
			else if (pocet == 1)
			{
				// u vybraných notifikací aktualizuji název
				if (Kod == 34 || Kod == 35 || Kod == 63 || Kod == 84 || Kod == 87 || Kod == 92 || Kod == 93)
				{
					SqlPrikaz.ExecuteNonQuery( "UPDATE cis_notifikaci SET nazev = @nazev WHERE kod = @kod", true, new ParametryPrikazu {
													  new VelmeZo("kod", System.Data.DbType.Int16, Kod)
													  , new VelmeZo("nazev", System.Data.DbType.String, Nazev) });
				}

				const string cmdText = "SELECT COUNT(*) FROM cis_notifikaci WHERE kod = @kod AND cil_mazani = @cil_mazani";
				var cmdParams = new ParametryPrikazu
				{
					new VelmeZo("kod", System.Data.DbType.Int16, Kod)
					,new VelmeZo("cil_mazani", System.Data.DbType.String, _cilMazaniSetting)
				};

				// The deletion target is written only when the stored value differs from the
				// wanted one, which avoids a needless update.
				if (SqlPrikaz.ExecuteScalarInt32(cmdText, cmdParams, 0) == 0)
				{
					SqlPrikaz.ExecuteNonQuery("UPDATE cis_notifikaci SET cil_mazani = @cil_mazani WHERE kod = @kod", false, cmdParams);
				}
			}
		}

		/// <summary>
		/// Uloží chybu do zprvy DB a pokud ji tam ještě nemá, uloží i do zpr_notif.
		/// </summary>
		public void SaveErr(string aErrorMessage, bool aIsSameLastError = false)
		{
			// A null or empty message is dropped without saving or auditing.
			if (String.IsNullOrEmpty(aErrorMessage))
				return;

			// A repeated error only goes to the audit log, so users don't get duplicate messages.
			if (aIsSameLastError)
			{
				ASAudit.Write(this, "Stejná chyba jako poslední. Chyba nebude znovu ukládána do databáze. Chyba: " + aErrorMessage);
			}
			else
			{
				try
				{
					// Id 0 means the notification record doesn't exist yet. It must be saved first
					// so the message can refer to its Id.
					if (Id == 0)
						Save(ref aErrorMessage);

					var zmId = ASZpravy.Insert(Id, Zprava.TypZpravy.Chyba, null, null, null
						, Datum_od, Datum_do, Cas_od, Cas_do
						, Priorita, null
						, null, null, (short)Objects.ZPRAVY_STAVY.NEPRECTENO
						, ref aErrorMessage);

					var zm = ASZpravy.GetZprava(zmId);
					ASZpravy.Verificate(Kod, zm, aErrorMessage);

					ASAudit.Write(this, "Chyba: " + aErrorMessage);
				}
				catch (Exception e)
				{
					// Failures are only audited and never rethrown, so a failed error record
					// doesn't stop the caller.
					ASAudit.Write(this, e);
				}
			}
		}

		/// <summary>
		/// Uloží údaj do zpravy a pokud ji tam ještě nemá, uloží i do zpr_notif.
		/// </summary>
		public void SaveInfo(String aInfo)
		{
			try
			{
				var errTxt = String.Empty;
				if (Id == 0)
					Save(ref errTxt);

				// If saving the notification record failed, no message is written, because it
				// would have no valid Id to point to.
				if (!String.IsNullOrEmpty(errTxt))
				{
					ASAudit.Write(this, "Chyba při ukládání do tabulky 'zpr_notif'. " + errTxt);
					return;
				}

				var zmId = ASZpravy.Insert(Id, Zprava.TypZpravy.Chyba, null, null, null
					, Datum_od, Datum_do, Cas_od, Cas_do
					, Priorita, null
					, null, aInfo, (short)Objects.ZPRAVY_STAVY.NEPRECTENO
					, ref errTxt);

				if (!String.IsNullOrEmpty(errTxt))
				{
					ASAudit.Write(this, "Chyba při ukládání do tabulky 'zpravy'. " + errTxt);
					return;
				}

				var zm = ASZpravy.GetZprava(zmId);
				ASZpravy.Verificate(Kod, zm, errTxt);

				// The info text goes to the audit log only after both inserts have succeeded.
				ASAudit.Write(this, "Info: " + aInfo, false);
			}
			catch (Exception e)
			{
				ASAudit.Write(this, e);
			}
		}
		#endregion	//	Veřejné metody
	}
}
