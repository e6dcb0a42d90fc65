/*
 * Runs an import of passages as a scheduled task and records its outcome on a message. Process
 * saves the notification record, inserts one message linked to it, and then runs the import with
 * the hours-back value from the first task parameter. The import reports through four events: the
 * exception handler stores the error text and the completed handler stores the result text. After
 * Run, the message is verified with one of those texts. Prepare does nothing.
 */
using AlriDor.AS.ASClasses;
using AlriDor.ZakSpec.DochImportPruchoduAltaTia;
using System;
using System.Data.SqlTypes;
using AlriDor.Obecne;
using AlriDor.Zpravy;

namespace ASServer.Tasks
{
	/// <summary>
	/// Načítání dat docházky
	/// </summary>
	class N114_PruchodyRealEstate : Notification
	{
		/// <summary>
		/// Řetězec chybové zprávy.
		/// </summary>
		private string _errMessage;

		/// <summary>
		/// Řetězec informační zprávy.
		/// </summary>
		private string _message;


		public N114_PruchodyRealEstate()
		{
		}

		public override Objects.ENotifikaceInfoKod KodInfo
		{
			get { return Objects.ENotifikaceInfoKod.N114PruchodyRealEstate; }
		}

		/// <summary>
		/// Název typu notifikace
		/// </summary>
		public override string NazevTypu
		{
			get { return "Načítání průchodů BRILEVEX REAL ESTATE"; }
		}

		/// <summary>
		/// Nastavení dat pro provedení notifikace
		/// </summary>
		public override void Prepare()
		{
		}

		/// <summary>
		/// Provedení notifikace
		/// </summary>
		public override void Process()
		{
			// Both fields are reset so that a previous run's result or error cannot leak into this
			// run's verification.
			_errMessage = string.Empty;
			_message = string.Empty;
			string errMsg = string.Empty;

			// A failed save or message insert throws before the try block is reached, so in that
			// case no message is verified.
			base.Save(ref errMsg);
			if (string.IsNullOrEmpty(errMsg))
				ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={base.Id}.");
			else
				throw new ASException(this, errMsg);

			int zpravaId = ASZpravy.Insert(Id, (AlriDor.Zpravy.Zprava.TypZpravy)Objects.ENotifZpravaTyp.Zprava, "-1", Predmet, null, Datum_od, Datum_do, Cas_od, Cas_do, Priorita, Grupa, null, null, ref errMsg);
			if (string.IsNullOrEmpty(errMsg))
				ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={zpravaId}.");
			else
				throw new ASException(this, errMsg);

			Zprava zprava = ASZpravy.GetZprava(zpravaId);

			try
			{
				//## načítání průchodů za x hodin zpět
				string specifik = DataInfo.TaskParameters.Specifikum01;
				int hodinyZpet = 0;
				// An empty parameter leaves 0 hours; a non-integer value throws, and the catch
				// below turns that into a verification error.
				if (!string.IsNullOrEmpty(specifik) && !int.TryParse(specifik, out hodinyZpet))
				{
					throw new Exception("Chybná hodnota parametru 'Hodiny zpět pro načtení průchodů'.");
				}
				ASAudit.Write(this, $"Nastavení parametrů úlohy 'Hodiny zpět pro načtení průchodů': {hodinyZpet}.");

				//## načtení průchodů
				ASAudit.Write(this, "Spuštění importu.");
				var ulohaImport = new DochImportPruchoduAltaTia(hodinyZpet);
				ulohaImport.UlohaStartedEvent += Import_UlohaStartedEvent;
				ulohaImport.UlohaCompletedEvent += Import_UlohaCompletedEvent;
				ulohaImport.UlohaRunningEvent += Import_UlohaRunningEvent;
				ulohaImport.UlohaExceptionEvent += Import_UlohaExceptionEvent;
				ulohaImport.Run();
				ASAudit.Write(this, "Konec importu.");

				// An error stored by the exception event takes precedence; otherwise the
				// completion text becomes the message info.
				if (string.IsNullOrEmpty(_errMessage))
				{
					zprava.Info = _message;
					ASZpravy.Verificate(Kod, zprava, string.Empty);
				}
				else
					ASZpravy.Verificate(Kod, zprava, _errMessage);
			}
			catch (Exception e)
			{
				errMsg = e.Message;
				ASAudit.Write(this.Kod, e);
				ASZpravy.Verificate(Kod, zprava, errMsg);
			}
		}

		private void Import_UlohaExceptionEvent(object sender, ASUlohaExceptionArgs args)
		{
			// Only the last reported exception message is kept, and it decides the verification
			// result in Process.
			this._errMessage = args.Exception.Message;
			ASAudit.Write(this, args.Data, true);
			ASAudit.Write(this, args.Exception);
		}

		private void Import_UlohaRunningEvent(object sender, ASUlohaArgs args)
		{
			ASAudit.Write(this, args.Message);
		}

		private void Import_UlohaCompletedEvent(object sender, ASUlohaArgs args)
		{
			// This text becomes the message info when no error was reported.
			this._message = args.Message;
			ASAudit.Write(this, args.Message);
		}

		private void Import_UlohaStartedEvent(object sender, ASUlohaArgs args)
		{
			ASAudit.Write(this, args.Message);
		}
	}
}
