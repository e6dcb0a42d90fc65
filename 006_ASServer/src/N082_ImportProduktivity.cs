/*
 * Imports productivity coefficients from spreadsheet files into the prodratio table. Process first
 * stores a notification and a waiting FTP-type message, then reads the input and output
 * directories from the task parameters. It handles the input directory's files one at a time: the
 * first sheet is read from row 2 until the year column is empty, new rows are inserted, and the
 * file is moved to the output directory. The outcome, either a success text or a shortened error,
 * is written back to the message through ASZpravy.Verificate. FilePath and XlsDoc hold the file
 * currently being processed and are shared by the private helpers, so those helpers must run in
 * sequence.
 */
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriDor.Obecne;
using AlriDor.Dokument;
using AlriDor.Data;
using ASServer;

namespace ASServer
{
    class N082_ImportProduktivity : Notification
    {
        #region Properties
        string OutputDir { get; set; }
        string InputDir { get; set; }
        string FilePath { get; set; }
        Excel XlsDoc { get; set; }

        /// <summary>
        /// Holds one spreadsheet row. Datum is the first day of Mesic in Rok, and building it
        /// throws ArgumentOutOfRangeException when Mesic is outside 1 to 12.
        /// </summary>
        private class Produktivita
        {
            public string Stred { get; set; }
            public decimal? OsCislo { get; set; }
            public int Mesic { get; set; }
            public int Rok { get; set; }
            public DateTime Datum { get { return new DateTime(Rok, Mesic, 1); } }
            public decimal Koeficient { get; set; }

        }

        #endregion Properties
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N082ImportProduktivity; }
        }

        public override string NazevTypu
        {
            get { return "Import souborů produktivity"; }
        }

        /// <summary>
        /// Sets a window from now to two minutes later on today's date; Process stores these values
        /// on the notification and its message.
        /// </summary>
        public N082_ImportProduktivity()
        {
            Cas_od = DateTime.Now;
            Cas_do = Cas_od?.AddMinutes(2);
            Datum_od = Cas_od?.Date;
            Datum_do = Datum_od;
        }

        /// <summary>
        /// Left empty because the whole import runs in Process.
        /// </summary>
        public override void Prepare()
        {
        }

        public override void Process()
        {
            string lError = string.Empty;
            
            // A failed save ends Process with an ASException before any message is queued or any
            // file is read.
            Save(ref lError);
            
            if (string.IsNullOrEmpty(lError))
            {
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.", false);
            }
            else
            {
                throw new ASException(this, lError);
            }

            Int32 lIdZpravy = Zpravy.Insert(Id, Zprava.TypZpravy.FTP,
                "-1", null, Predmet, null,
                Datum_od, Datum_do
                , Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"), Priorita, Grupa, (short)(int)Zprava.StavZpravy.Ceka
                , "UTF8", null, null, null, null, ref lError);

            if (string.IsNullOrEmpty(lError))
            {
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={lIdZpravy}.", false);
            }
            else
            {
                throw new ASException(this, lError);
            }

            // Specifikum01 supplies the input directory and Specifikum02 the output directory.
            InputDir = DataInfo.TaskParameters.Specifikum01;
            OutputDir = DataInfo.TaskParameters.Specifikum02;

            Zprava zpr = ASZpravy.GetZprava(lIdZpravy);

            try
            {
                // A missing directory is handled like any other import error: the catch below
                // stores its text on the queued message instead of letting it escape.
                if (string.IsNullOrEmpty(InputDir))
                {
                    throw new Exception("Parametr pro vstupní adresář není vyplněn.");
                }
                else if (string.IsNullOrEmpty(OutputDir))
                {
                    throw new Exception("Parametr pro výstupní adresář není vyplněn.");
                }

                // An exception from any file stops the import. Files already processed have been
                // moved, while the failing file and all later ones remain in the input directory.
                ImportData();

                zpr.Info = "Import proběhl úspěšně.";

                ASZpravy.Verificate(Kod, zpr, "");

                ASAudit.Write(this, zpr.Info ?? "", false);
            }
            catch (Exception ex)
            {
                lError = ex.Message;
                // Long texts are shortened: a 300-character message becomes its first 230
                // characters plus ' ... Více v logu.', which is 247 characters in all.
                if (!string.IsNullOrEmpty(lError) && lError.Length > 250)
                {
                    lError = lError.Substring(0, Math.Min(230, lError.Length)) + " ... Více v logu.";
                }

                ASZpravy.Verificate(Kod, zpr, lError);
            }
        }

        private void ImportData()
        {
            string[] files = GetFiles();

            foreach (string file in files)
            {
                FilePath = file;

                ProcessFile();
               
            }
        }

        /// <summary>
        /// Moves the processed file into OutputDir with a timestamp suffix down to ten-thousandths
        /// of a second. For example, data.xlsx becomes data_ plus 18 digits plus .xlsx, which keeps
        /// repeated imports of the same name apart.
        /// </summary>
        private void MoveFileToDir()
        {
            string fileName = string.Empty;
            string fileExtension = string.Empty;

            try
            {
                fileName = Path.GetFileNameWithoutExtension(FilePath);
                fileExtension = Path.GetExtension(FilePath);

                string currDateTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                string confirmedFile = OutputDir + "\\" + fileName + "_" + currDateTime + fileExtension;

                File.Move(FilePath, confirmedFile);

                ASAudit.Write(this, "Přesun souboru " + FilePath + " do " + confirmedFile + ".", false);

            }
            catch (Exception ex)
            {
                // Any failure during the move is rethrown as an IOException with the original
                // exception kept as the inner exception.
                throw new IOException("Při kopírování souboru " + fileName + " do adresáře " + OutputDir + ", nastala chyba.", ex);
            }
        }

        private string[] GetFiles()
        {
            // Takes every file directly inside InputDir, whatever its extension; subdirectories
            // are not searched.
            string[] files = Directory.GetFiles(InputDir);

            return files;
        }

        private void ProcessFile()
        {
            try
            {
                XlsDoc = new Excel();
                XlsDoc.Open(FilePath);

                List<Produktivita> produktivityList = new List<Produktivita>();

                ASAudit.Write(this, "Zpracování souboru. " + Path.GetFileName(FilePath) + ".", false);

                // Only the first worksheet is read.
                if (!XlsDoc.SetWorkSheetActive(0))
                {
                    throw new Exception("V souboru " + FilePath + " se nepodařilo nastavit 1. list XLS dokumentu jako aktivní. Pravděpodobně v souboru není žádný list.");
                }

                // Reading starts at row 2, so row 1 is never read.
                int line = 2;

                while (true)
                {
                    var data = GetDataRow(line);

                    if (data.Rok <= 0) // Detekce konce importu
                    {
                        break;
                    }

                    produktivityList.Add(data);

                    line++;
                }

                // A file with no data rows still reaches the move below and goes to the output
                // directory.
                if (produktivityList.Count > 0)
                {
                    InsertData(produktivityList);
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The document is closed whether or not reading succeeded; the move after this
                // block runs only when no exception escaped.
                XlsDoc.Close();
            }
            MoveFileToDir();
        }

        private Produktivita GetDataRow(int aRow)
        {
            Produktivita produktivita = new Produktivita();
            int rok = 0;

            // Columns are A Stred, B os_cislo, C month, D year and E coefficient. The year is
            // checked first because a year that is missing or not a number leaves Rok at 0, which
            // ends the file.
            if (int.TryParse(XlsDoc.ActiveWorkSheet.Range[$"D{aRow}"].Value, out rok))
            {
                produktivita.Rok = rok;
            }
            else
            {
                return produktivita;
            }

            produktivita.Stred = (XlsDoc.ActiveWorkSheet.Range[$"A{aRow}"].Value)?.Trim();

            decimal osCislo = 0;
            if (decimal.TryParse(XlsDoc.ActiveWorkSheet.Range[$"B{aRow}"].Value, out osCislo))
            {
                produktivita.OsCislo = osCislo;
            }
            else
            {
                return produktivita;
            }

            // When a row has a year but an unreadable month or coefficient, an exception naming
            // the row aborts the whole import.
            if(int.TryParse(XlsDoc.ActiveWorkSheet.Range[$"C{aRow}"].Value, out rok))
            {
                produktivita.Mesic = rok;
            }
            else
            {
                throw new Exception($"V souboru {FilePath}, na řádku {aRow}, neplatný měsíc ve sloupci C.");
            }

            decimal koeficient = 0;
            if (decimal.TryParse(XlsDoc.ActiveWorkSheet.Range[$"E{aRow}"].Value, out koeficient))
            {
                produktivita.Koeficient = koeficient;
            }
            else
            {
                throw new Exception($"V souboru {FilePath}, na řádku {aRow}, neplatný koeficient ve sloupci E.");
            }

            
            return produktivita;
        }

        /// <summary>
        /// Inserts an item only when prodratio has no row with the same stred, datum and koeficient
        /// whose os_cislo matches or is null, so importing the same values again adds no rows.
        /// </summary>
        private void InsertData(List<Produktivita> aData)
        {
            foreach (var item in aData)
            {
                int pocetZaznamu = 0;
                string sqlPar = "SELECT COUNT(*) FROM prodratio" +
                        " WHERE stred = " + SqlPrikaz.ValueToString(item.Stred) + " AND (os_cislo = " + SqlPrikaz.ValueToString(item.OsCislo) + " OR os_cislo IS NULL) AND datum = " + SqlPrikaz.ValueToString(item.Datum) +
                        " AND koeficient = " + SqlPrikaz.ValueToString(item.Koeficient);

                
                pocetZaznamu = (int)SqlPrikaz.ExecuteScalarInt32(sqlPar);

                if (pocetZaznamu <= 0)
                {
                    SqlPrikaz.ExecuteNonQuery("INSERT INTO prodratio (stred, os_cislo, datum, koeficient) VALUES (" + SqlPrikaz.ValueToString(item.Stred)
                                                + "," + SqlPrikaz.ValueToString(item.OsCislo) + "," + SqlPrikaz.ValueToString(item.Datum) + "," + SqlPrikaz.ValueToString(item.Koeficient)
                                                + ")");
                }
            }
        }
    }
}
