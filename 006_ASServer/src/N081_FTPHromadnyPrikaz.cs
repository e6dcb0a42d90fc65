/*
 * Queues files stored in info_blob for FTP upload and later uploads them, but only while the
 * e_param item 'hb_as' valid today equals "a". Prepare takes the current period's blobs that no
 * notification of this type references yet. For each blob it saves a notification, links the blob
 * through zpr_notif.zdroj_info, queues an FTP message and attaches the blob under a generated file
 * name. Process sends the attachments of due messages using the FTP settings configured for this
 * notification code, then records the outcome for each message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.AS;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Zpravy;

namespace ASServer {
    class N081_FTPHromadnyPrikaz : Notification {
        public override Objects.ENotifikaceInfoKod KodInfo {
            get { return Objects.ENotifikaceInfoKod.N081FTPHromadnyPrikaz; }
        }

        public override string NazevTypu {
            get { return "Odesílání hromadného příkazu"; }
        }

        public override void Prepare() {
            if (_GetParam("hb_as") != "a")
                return;

            string lError = string.Empty;
            string lFile = string.Empty;

            int lBanka = -1;

            DataTable dt = GetData();

            // The FTP settings are looked up once per run by notification code; their Path becomes
            // the address of every queued message.
            ASServer.Configuration.FtpSettingElement ftpSetting = ASServer.Configuration.FtpConfigurationSection.GetSetting(Kod);

            foreach (DataRow dr in dt.Rows) {
                N081_FTPHromadnyPrikaz notif = new N081_FTPHromadnyPrikaz();

                int a_id = (int)GetNullOrData.GetInt32(dr["id"]);
                DateTime lPouzitiOd = (DateTime)GetNullOrData.GetDateTime(dr["datum_od"]);

                // A row whose period start is DateTime.MinValue is logged and skipped. It is not
                // linked, so it stays eligible on the next run.
                if (lPouzitiOd == DateTime.MinValue)
                {
                    ASAudit.Write(notif, $"Nepodařilo se zjistit období pro záznam info_blob.id={a_id}. {lError}", true);
                    continue;
                }

                ASAudit.Write(notif, "Zpracování notifikace pro hromadný příkaz.", false);

                notif.Os_Cislo = 0;
                notif.Predmet = "";
                notif.Save(ref lError);

                ASAudit.Write(notif, $"Vytvoření notifikace. zpr_notif.id={notif.Id}.", false);

                // When the save fails, the blob is not linked, so GetData offers it again on a
                // later run.
                if (!string.IsNullOrEmpty(lError)) {
                    ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {lError}", true);
                    continue;
                }

                // The blob id stored in zdroj_info is what the NOT IN clause in GetData checks,
                // which keeps a linked blob from being queued again for this type. The update runs
                // only when the save produced a positive Id.
                if (notif.Id > 0 && SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET zdroj_info = {SqlPrikaz.ValueToString(a_id)} WHERE id = {notif.Id}") == 0)
                {
                    ASAudit.Write(notif, $"Chyba při aktualizaci sloupce 'zpr_notif.zdroj_info'. {lError}", true);
                }

                ASAudit.Write(notif, $"Vytvoření zprávy. zpr_notif.id={notif.Id}.", false);

                // Queued as waiting within the notification's date and time window, with times
                // formatted as HHmmss; an unset time is passed as null.
                Int32 lIdZpravy = Zpravy.Insert(notif.Id, Zprava.TypZpravy.FTP, ftpSetting.Path, lBanka, string.Empty, null,
                    notif.Datum_od, notif.Datum_do
                    , notif.Cas_od?.ToString("HHmmss"), notif.Cas_do?.ToString("HHmmss"), Priorita, Grupa, (short)(int)Zprava.StavZpravy.Ceka, null, null, null, null, null, ref lError);

                ASAudit.Write(notif, $"Zápis zprávy do databáze. zpravy.id={lIdZpravy}.", false);
                if (!string.IsNullOrEmpty(lError))
                {
                    ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {lError}", true);
                    continue;
                }

                // The name carries the period start as a four-digit year followed by a two-digit
                // month, so month 3 yields Homebanking_, the year, then 03 and .txt.
                lFile = $"Homebanking_{lPouzitiOd.ToString("yyyyMM")}.txt";

                // The attachment refers to the blob by id; Process loads the bytes from info_blob
                // when it sends the file.
                Zpravy.InsertPriloha(lIdZpravy, a_id, lFile);

                ASAudit.Write(notif, $"Vložení přílohy ke zprávě. zpravy.id={lIdZpravy}, id_blob={a_id}.", false);
            }
        }

        #region FTP

        public override void Process() 
        {
            if (_GetParam("hb_as") != "a")
                return;

            // inicializace
            Objects.Init();

            ASServer.Configuration.FtpSettingElement ftpSetting = ASServer.Configuration.FtpConfigurationSection.GetSetting(Kod);

            //zanalezení a načtení notifikací
            List<int> iZpravy = ASZpravy.GetZpravyId(this, DateTime.Now, true);

            ASAudit.Write(this, $"Počet záznamů k odeslání: {iZpravy.Count}.", false);

            List<Zprava> lZpravy = Notif.GetZpravy(iZpravy);

            ASAudit.Write(this, $"Počet souborů k odeslání: {lZpravy.Count}.", false);


			// Each message is verified once, after all of its attachments have been tried.
			foreach (var zprava in lZpravy)
            {
                string lChybaUpload = string.Empty;

                foreach (var lPriloha in zprava.Prilohy)
                {
                    byte[] bytesData = SqlPrikaz.LoadByteFromInfoBlob(lPriloha.Id_Blob.Value);
                    // The stored bytes are decoded as UTF-16 and re-encoded as UTF-8, so the
                    // uploaded file is UTF-8 text.
                    string xmlDoc = System.Text.Encoding.Unicode.GetString(bytesData);
                    byte[] bytesSend = System.Text.Encoding.UTF8.GetBytes(xmlDoc);

                    ASAudit.Write(this, $"Odeslání souboru na FTP. zpravy.id={zprava.Id}, ftp={zprava.Adresa}.", false);

					// A new client is built for each attachment from the configured path,
					// credentials, SSL flag and certificate file.
					FtpsClient ftpClient = new FtpsClient(ftpSetting.Path, ftpSetting.UserName, ftpSetting.Pwd, ftpSetting.UseSSL, ftpSetting.CertFile, true);
					bool result = ftpClient.UploadFile(lPriloha.Nazev, bytesSend, ref lChybaUpload);

					if (!result)
                    {
                        ASAudit.Write(Kod, $"Chyba při odesílání souboru na FTP. {lChybaUpload}.", true);
                    }
                    else
                    {
                        // A success clears the error text, so the value passed to Verificate
                        // reflects the result of the message's last attachment.
                        lChybaUpload = string.Empty;
                    }
                }

                ASZpravy.Verificate(Kod, zprava, lChybaUpload);
            }
        }

        #endregion

        #region Privates

        public DataTable GetData()
        {
            DataTable lDt = new DataTable();

            lDt.Columns.Add("id", typeof(int));
            lDt.Columns.Add("datum_od", typeof(DateTime));
            lDt.Columns.Add("datum_do", typeof(DateTime));

            // Removing the cached AktObdobi entry keeps Globals.AktObdobi from being served from
            // the cache.
            CacheInfo.RemoveItemFromCache("AktObdobi");
            DateTime dtObdobi = AlriDor.Globals.AktObdobi;

            // Selects blobs with usage KK whose period start equals the current period and that no
            // zpr_notif row of this type references through zdroj_info.
            string lSqlPrikaz = "SELECT "
                                + " id"
                                + ", datum_od"
                                + ", datum_do"
                                + " FROM info_blob"
                                + string.Format(" WHERE pouziti = {0}", (int)Objects.AnoNe.KK)
                                + " AND datum_od = " + SqlPrikaz.ValueToString(dtObdobi)
                                + string.Format(" AND id NOT IN (SELECT zdroj_info FROM zpr_notif WHERE typ = {0} AND zdroj_info IS NOT NULL)", (int)Kod);

            using (var rdr = SqlPrikaz.ExecuteReader(lSqlPrikaz))
            {
                while (rdr.Read())
                {
                    // A row that cannot be read is reported through ASException and left out of
                    // the table; reading continues with the next row.
                    try
                    {
                        DataRow lDr = lDt.NewRow();

                        lDr["id"] = GetNullOrData.GetInt32(rdr, "id");
                        lDr["datum_od"] = GetNullOrData.GetDbDateTime(rdr, "datum_od");
                        lDr["datum_do"] = GetNullOrData.GetDbDateTime(rdr, "datum_do");
                        
                        lDt.Rows.Add(lDr);
                    }
                    catch (Exception ex)
                    {
                        new ASException(this, ex);
                    }
                }
                rdr.Close();
            }

            return lDt;
        }

        /// <summary>
        /// Returns the hodnota of the 'hb_as' item valid today. A null plati_od or plati_do counts
        /// as open-ended.
        /// </summary>
        private string _GetParam(string aParam)
        {
            DateTime d = DateTime.Today;
            string sqlPar = $@"SELECT hodnota FROM e_param WHERE polozka = 'hb_as' AND(plati_od IS NULL OR plati_od <= {SqlPrikaz.ValueToString(d)}) AND(plati_do IS NULL OR plati_do >= {SqlPrikaz.ValueToString(d)})";

            return SqlPrikaz.ExecuteScalarString(sqlPar);
        }
        #endregion
    }
}
