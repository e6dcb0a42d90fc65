/*
 * Builds payroll CSV files from database queries, encrypts each with a PGP public key, uploads the
 * encrypted copies to an SFTP server and then deletes the local files. Export drives the run.
 * _ExportRPAY always writes a salary-rate file. _ExportCOMP writes a previous-month cost file only
 * once the month is closed and not yet exported, and it records the month in the stored parameter
 * ExpMezdObd. Every file goes through the constructor's temp folder, and the outcome is returned
 * in a Response, with progress and errors raised through the two events.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AlriDor.Prenosy.SelteVel
{
    /// <summary>
    /// One instance keeps the SFTP and PGP settings and the temp folder, and each call to Export
    /// writes new files with a timestamp in the name.
    /// </summary>
    public class ExportMezd
    {
        #region log

        public delegate void ProcessExceptionHandler(Exception ex);
        public event ProcessExceptionHandler ProcessException;

        /// <summary>
        /// Each caught exception is first passed to ExceptionUtility and then, if a handler is
        /// attached, raised through ProcessException.
        /// </summary>
        void _LogProcess(Exception ex)
        {
            ExceptionUtility.LogProcess(ex);

            if (ProcessException != null)
            {
                ProcessException.Invoke(ex);
            }
        }

        public delegate void LogMessageHandler(LogMessageType typ, string msg);
        public event LogMessageHandler OnLogMessage;

        /// <summary>
        /// Progress messages reach only OnLogMessage subscribers; with no subscriber they are
        /// dropped.
        /// </summary>
        void _LogMessage(LogMessageType typ, string msg)
        {
            if (OnLogMessage != null)
            {
                OnLogMessage.Invoke(typ, msg);
            }
        }

        #endregion

        private string _is_sftp_server;
        private string _is_sftp_port;
        private string _is_sftp_login;
        private string _is_sftp_pwd;
        private string _is_sftp_subfolder;
        private string _is_pgp_public_key_file;

        /// <summary>
        /// File paths are built as this value plus a backslash plus the file name.
        /// </summary>
        private string _tempDir;

        public ExportMezd(
            string as_sftp_server,
            string as_sftp_port,
            string as_sftp_login,
            string as_sftp_pwd,
            string as_sftp_subfolder,
            string as_pgp_public_key_file,
            string as_tempDir
            )
        {
            _LogMessage(LogMessageType.Message, "Inicializace");

            _is_sftp_server = as_sftp_server;
            _is_sftp_port = as_sftp_port;
            _is_sftp_login = as_sftp_login;
            _is_sftp_pwd = as_sftp_pwd;
            _is_sftp_subfolder = as_sftp_subfolder;
            _is_pgp_public_key_file = as_pgp_public_key_file;

            _tempDir = as_tempDir;
        }


        public Response Export()
        {
            Response reaction = new Response();

            _LogMessage(LogMessageType.Message, "EXPORT-ZAČÁTEK");

            // The lists hold only files that were actually created, so the finally blocks delete
            // exactly those files, even after a failure partway through.
            List<string> exportedCSVs = new List<string>();
            List<string> exportedPGPs = new List<string>();

            //1. Create output files
            try
            {
                // The rate file is always added, and the cost file is added only when _ExportCOMP
                // returns a path instead of an empty string.
                exportedCSVs.Add(_ExportRPAY());

                string comp = _ExportCOMP();
                if (!string.IsNullOrEmpty(comp))
                {
                    exportedCSVs.Add(comp);
                }

                //2. Encrypt output files using PGP
                foreach (string file in exportedCSVs)
                {
                    _LogMessage(LogMessageType.Message, "Vytvářím PGP šifrovaný soubor " + file + ".PGP");

                    // Each CSV gets a sibling file named with ".PGP" appended, and that path is
                    // recorded only after EncryptFile returns.
                    PGPEncrypt.EncryptFile(file, file + ".PGP", _is_pgp_public_key_file, false, false);
                    exportedPGPs.Add(file + ".PGP");
                }
            }
            catch (Exception ex)
            {
                _LogProcess(ex);
                reaction.Exception = ex;
                reaction.Message = "Chyba";
            }
            finally
            {
                _LogMessage(LogMessageType.Message, "Mažu CSV soubory");

                //Delete CSV
                foreach (string f in exportedCSVs)
                {
                    // The plain CSVs are removed whether or not encryption succeeded, so
                    // unencrypted payroll data is not left in the temp folder.
                    File.Delete(f);
                }
            }

            //3. Upload encrypted files to SFTP
            try
            {
                // This step runs even after a failure above, using whichever encrypted files were
                // made. Only the configuration errors thrown by _uploadFilesToSFTP reach the catch
                // below.
                _uploadFilesToSFTP(exportedPGPs);

                reaction.Message = "OK";
            }
            catch (Exception ex)
            {
                _LogProcess(ex);
                reaction.Exception = ex;
                reaction.Message = "Chyba";
            }
            finally
            {
                _LogMessage(LogMessageType.Message, "Mažu PGP soubory");

                //Delete PGP
                foreach (string f in exportedPGPs)
                {
                    // The encrypted files are removed after the upload attempt, whatever its
                    // result.
                    File.Delete(f);
                }
            }

            _LogMessage(LogMessageType.Message, "EXPORT-KONEC");

            return reaction;
        }


        string _ExportRPAY()
        {
            // The timestamp goes down to the second, so each run writes a new file name.
            string fileSuffix = DateTime.Now.ToString("yyyyMMddHHmmss");

            string file = _tempDir + "\\PO_LG_CZE_RPAY_" + fileSuffix + ".CSV";

            _LogMessage(LogMessageType.Message, "Vytvářím " + file);

            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
            using (StreamWriter w = new StreamWriter(fs, new UTF8Encoding(false)))
            {
                // An employment qualifies if it overlaps the current calendar month (obdPrvni to
                // obdPosl), while its salary record must be valid today (@dnes).
                DateTime obdPrvni = DateTime.Today.PrvniDen();
                DateTime obdPosl = obdPrvni.PosledniDen();

                string sql = @"SELECT z.evid_cislo, s.tarif, s.typ_mzdy, s.platnost_od, s.os_cislo, s.cislo_pom FROM pracovnici z, prac_pom p, prac_postup s " +
                                @"WHERE z.os_cislo=p.os_cislo and p.os_cislo=z.os_cislo and s.os_cislo=z.os_cislo " +
                                @" and s.cislo_pom=p.cislo_pom  and z.evid_cislo is not NULL and z.evid_cislo<>'' " +
                                @" and p.druh_pom='1' and p.datum_nastupu<=@obdPosl and (p.datum_ukonc>=@obdPrvni or p.datum_ukonc is null) " +
                                @" and s.prac_kateg IN  (1,2,10,20,30) and s.platnost_od<=@dnes and (s.platnost_do is null or s.platnost_do>=@dnes) " +
                                @" ORDER BY z.evid_cislo";

                ParametryPrikazu param = new ParametryPrikazu()
                        {
                            new VelmeZo("obdPrvni", obdPrvni),
                            new VelmeZo("obdPosl", obdPosl),
                            new VelmeZo("dnes", DateTime.Today)
                        };

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, param))
                {
                    while (dr.Read())
                    {
                        // GetString has no null check here; the WHERE clause already excludes NULL
                        // and empty evid_cislo.
                        string zfp_id = dr.GetString(0).Trim();
                        decimal tarif = GetNullOrData.GetDecimal(dr, 1, 0);
                        int typ_mzdy = GetNullOrData.GetInt32(dr, 2, 0);
                        DateTime platnost_od = GetNullOrData.GetDateTime(dr, 3, obdPrvni);

                        decimal os_cislo = GetNullOrData.GetDecimal(dr, 4, 0);
                        short cislo_pom = GetNullOrData.GetInt16(dr, 5, 0);

                        ParametryPrikazu p = new ParametryPrikazu()
                        {
                            new VelmeZoOsCislo(os_cislo),
                            new VelmeZoCisloPom(cislo_pom),
                            new VelmeZo("tarif", DbType.Decimal, tarif),
                            new VelmeZo("platnost_od", platnost_od)
                        };

                        // The date is moved back to the start of the current tariff run: it
                        // becomes the latest end of an earlier record with a different tariff,
                        // plus one day. For example, if a different rate ended on the 31st, the
                        // line is dated the 1st of the next month, even when several same-tariff
                        // records followed. The fallback is platnost_od minus one day, so when
                        // that value comes back, adding one day restores platnost_od.
                        platnost_od = SqlPrikaz.ExecuteScalar<DateTime>(
                           @"select max(platnost_do) from prac_postup where os_cislo=@os_cislo and cislo_pom=@cislo_pom and tarif<>@tarif and platnost_od<@platnost_od",
                           platnost_od.AddDays(-1), ref p
                       ).AddDays(1);

                        string wages_type;
                        // Types 1 and 6 map to the hourly code. Every other value, including 0 for
                        // a NULL typ_mzdy, maps to "MON".
                        switch (typ_mzdy)
                        {
                            case 1://hodinová
                            case 6://sdruž
                                wages_type = "CZE_HOURLY_12-163.05";
                                break;
                            default://měsíční
                                wages_type = "MON";
                                break;
                        }

                        // There is no header row. A line looks like
                        // id;date;Base_Salary;185.50;currency;MON, and the amount always uses a
                        // dot and two decimals because of the invariant culture.
                        string csvLine =
                            zfp_id + ";" +
                            platnost_od.ToString("yyyy-MM-dd") + ";" +
                            "Base_Salary" + ";" +
                            tarif.ToString("0.00", CultureInfo.InvariantCulture) + ";" +
                            Globals.KodMeny + ";" +
                            wages_type;

                        w.WriteLine(csvLine);
                    }
                }
            }

            return file;
        }

        string _ExportCOMP()
        {
            // This is the first day of the previous month. The export runs only when
            // Globals.AktObdobi is later than that date, which the log message treats as the month
            // being closed.
            DateTime mesic = DateTime.Today.PrvniDen().AddMonths(-1);

            if (Globals.AktObdobi <= mesic)
            {
                _LogMessage(LogMessageType.Message, "Ignoruji - Měsíc " + mesic.ToString("MM/yyyy") + " ještě není uzavřen");
                return "";
            }

            // ExpMezdObd stores the last exported month as "yyyy-MM". A match means that month was
            // already written, so no second cost file is produced.
            if (Funkce.Parametr_cti.Get("ExpMezdObd", Globals.AktObdobi, 0) == mesic.ToString("yyyy-MM"))
            {
                _LogMessage(LogMessageType.Message, "Ignoruji - soubory za měsíc " + mesic.ToString("MM/yyyy") + " již byly exportovány");
                return "";
            }

            string fileSuffix = DateTime.Now.ToString("yyyyMMddHHmmss");
            string file = _tempDir + "\\PO_LG_CZE_COMP_" + fileSuffix + ".CSV";

            _LogMessage(LogMessageType.Message, "Vytvářím " + file);

            DateTime dt_od = DateTime.Today.MinulyPrvniDen();
            DateTime dt_do = dt_od.PosledniDen();

            string error = "";
            _LogMessage(LogMessageType.Message, "Rozpočítávám sociální a zdravotní pojištění za firmu na jednotlivé zaměstnance");
            // A failed split is only logged and the file is still written. Employments with no row
            // in the split tables then get 0 from nnz.Get.
            NakladyNaZam nnz = new NakladyNaZam(dt_od, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                _LogMessage(LogMessageType.Error, "Rozpočítání skončilo chybou: " + error);
            }

            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
            using (StreamWriter w = new StreamWriter(fs, new UTF8Encoding(false)))
            {
                // pom_zal rows are taken for the period itself (p.datum = dt_od), and the
                // employment must overlap dt_od to dt_do.
                string sql = @"SELECT z.evid_cislo, z.os_cislo, p.cislo_pom, p.datum_nastupu FROM pracovnici z, pom_zal p " +
                        @"WHERE z.os_cislo=p.os_cislo and p.os_cislo=z.os_cislo and p.druh_pom='1' " +
                        @" and p.datum=@obdPrvni and p.datum_nastupu<=@obdPosl and (p.datum_ukonc>=@obdPrvni or p.datum_ukonc is null)" +
                        @"and z.evid_cislo is not NULL and z.evid_cislo<>'' ORDER BY z.evid_cislo";

                ParametryPrikazu param = new ParametryPrikazu()
                        {
                            new VelmeZo("obdPrvni", dt_od),
                            new VelmeZo("obdPosl", dt_do),
                        };

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, param))
                {
                    while (dr.Read())
                    {
                        string zfp_id = dr.GetString(0).Trim();
                        decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0);
                        short cislo_pom = GetNullOrData.GetInt16(dr, 2, 0);
                        DateTime dtNastup = GetNullOrData.GetDateTime(dr, 3).Value;

                        // Someone who joined during the month is reported from their start day;
                        // everyone else is reported from dt_od.
                        DateTime zmena_od = dtNastup > dt_od ? dtNastup : dt_od;

                        ParametryPrikazu param2 = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", os_cislo),
                            new VelmeZo("cislo_pom", cislo_pom),
                            new VelmeZo("datum", dt_od)
                        };

                        // This sums only codes whose ciselnik entry has zapoc_hruba = '1', for
                        // this employment and period. The default is 0.
                        decimal norm_plat = SqlPrikaz.ExecuteScalar<decimal>(
                            @"SELECT sum(p.castka) FROM pichacky p, ciselnik c WHERE p.kod=c.kod and c.zapoc_hruba='1' and p.os_cislo=@os_cislo and p.cislo_pom=@cislo_pom and p.datum=@datum and p.castka is not null",
                            0, ref param2
                        );

                        decimal firma = nnz.Get(os_cislo, cislo_pom);

                        // The third column is left empty, so a line looks like
                        // id;date;;gross;company-cost.
                        string csvLine =
                            zfp_id + ";" +
                            zmena_od.ToString("yyyy-MM-dd") + ";;" +
                            norm_plat.ToString("0.00", CultureInfo.InvariantCulture) + ";" +
                            firma.ToString("0.00", CultureInfo.InvariantCulture);

                        w.WriteLine(csvLine);
                    }
                }
            }


            // The month is marked as exported once the file is written, which is before Export
            // encrypts and uploads it.
            Funkce.Parametr_cti.Set("ExpMezdObd", mesic.ToString("yyyy-MM"), 0);

            return file;
        }

        void _uploadFilesToSFTP(List<string> files)
        {
            // This check and the port check below are the only exceptions thrown to Export.
            if (string.IsNullOrEmpty(_is_sftp_server))
            {
                throw new Exception("SFTP: Není nastaven SFTP server");
            }

            int sftpPort;
            try
            {
                // Convert.ToInt32 turns a null string into 0, and it throws only for text that is
                // not an integer or is out of range.
                sftpPort = Convert.ToInt32(_is_sftp_port);
            }
            catch (Exception)
            {
                throw new Exception("SFTP: hodnota nastavená v SFTP Port není číslo");
            }

            SFTP sftp = new SFTP();

            try
            {
                _LogMessage(LogMessageType.Message, "SFTP: Připojuji k " + _is_sftp_server + ":" + _is_sftp_port + "..");

                sftp.of_Connect(_is_sftp_server, sftpPort, _is_sftp_login, _is_sftp_pwd, "");

                _LogMessage(LogMessageType.Message, "SFTP: Připojeno");

                //Set subfolder
                if (!string.IsNullOrWhiteSpace(_is_sftp_subfolder))
                {
                    _LogMessage(LogMessageType.Message, "SFTP: Změna adresáře:" + _is_sftp_subfolder);

                    // Every later upload goes into this remote directory.
                    sftp.of_ChangeDirectory(_is_sftp_subfolder);

                    _LogMessage(LogMessageType.Message, "SFTP: Adresář změněn na " + _is_sftp_subfolder);
                }

                //Upload
                foreach (string f in files)
                {
                    _LogMessage(LogMessageType.Message, "SFTP: Upload souboru " + f);

                    string fileName = Path.GetFileName(f);

                    // The remote name is just the local file name, without the temp folder path.
                    sftp.of_UploadFile(f, fileName);
                }
            }
            catch (Exception ex)
            {
                _LogProcess(ex);
            }

            //Disconnect
            if (sftp.IsConnected)
            {
                _LogMessage(LogMessageType.Message, "SFTP: Odpojuji");
                sftp.of_Disconnect();
                _LogMessage(LogMessageType.Message, "SFTP: Odpojeno");
            }

        }

    }
}
