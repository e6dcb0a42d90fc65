using AlriDor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Třída s výčtem funkcí volaných ze starého .NET kvůli funkčnosti balíčku DocumentFormat.Wordprocessing (od .NET 5.0)
    /// </summary>
    public class DoctXGenerateNetBridge : DoctXGenerate
    {
        private int _id_blob_sablona;
        private Dictionary<string, string> _dict_merge_values;
        private byte[] _finalyFile;
        private bool _notFoundFieldError = true;
        private string _emptyValue = "";
        public DoctXGenerateNetBridge()
        {
            _dict_merge_values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Id_infoblob v DB, kde se nachází šablona
        /// </summary>
        public int Id_blob_sablona { get => _id_blob_sablona; set => _id_blob_sablona = value; }
        /// <summary>
        /// Zdroj dat pro aplikaci do šablony
        /// </summary>
        public Dictionary<string, string> Dict_merge_values { get => _dict_merge_values; set => _dict_merge_values = value; }
        /// <summary>
        /// Nastavení logiky funkcí : True - Vyhodi vyjimku, pokud nenaleze pozadovanou polozku ze zdroje dat. False - Dosadi do poloyzky prazdny znak
        /// </summary>
        public bool NotFoundFieldError { get => _notFoundFieldError; set => _notFoundFieldError = value; }
        /// <summary>
        /// Prázdný znak, který se bude doplňovat do prázdných položek.
        /// </summary>
        public string EmptyValue { get => _emptyValue; set => _emptyValue = value; }

        /// <summary>
        /// Metoda pro přidání položky do slovníku - dictionary, která slouží jako data zdroj, do kterého se šablona vkládá a na konci se doplní.
        /// </summary>
        /// <param name="fieldName">Název položky v šabloně.</param>
        /// <param name="value">Hodnota, která se má do šablony vložit</param>
        /// <param name="error">Vypíše případnou chybovou hlášku.</param>
        /// <returns></returns>
        public bool AddNewValue(string fieldName, string value, out string error)
        {
            error = "";
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                error = CreateError("Není vyplněn argument fieldName", new ArgumentNullException(nameof(fieldName)));
                return false;
            }
            if (string.IsNullOrEmpty(value))
            {
                error = CreateError("Není vyplněn argument value", new ArgumentNullException(nameof(value)));
                return false;
            }
            try
            {
                _dict_merge_values.Add(fieldName, value);
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se přidat položku do slovníku", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Metoda pro dohledání šablony s fieldsy v db pomocí atributu _id_blob_sablona, načtení šablony a vložení dat do šablony. Výstupná data se uloží do bloku soubour _finalyFile.
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool InsertDataIntoDocument(out string error)
        {
            error = "";
            try
            {
                _finalyFile = InsertDataIntoDocument(LoadTemplateFromDB(_id_blob_sablona), _dict_merge_values, _emptyValue, _notFoundFieldError);
                if (_finalyFile.Length != 0)
                    return true;
                else
                    error = CreateError("Metoda InsertDataIntoDocument vrátila blob nulové délky.", new Exception());
                return false;
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se vygenerovat Dokument.", e);
                return false;
            }
        }

        /// <summary>
        /// Metoda vygeneruje dokuemnt se šablonou na daném url. Metoda bere šablonu ze souborového systému. Nová vstupní šablona se uloží do _finalyFile.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="outputUrl"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool GenerateDocument(string url, string outputUrl, out string error)
        {
            error = "";
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                using (FileStream file = new FileStream(url, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesInStream = new byte[file.Length];
                    file.Read(bytesInStream, 0, (int)file.Length);
                    memStream.Write(bytesInStream, 0, (int)file.Length);

                    _finalyFile = InsertDataIntoDocument(bytesInStream, _dict_merge_values);

                    SaveToFile(outputUrl, _finalyFile);
                }
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se vygenerovat document", e);
                return false;
            }

            return true;
        }

        private string CreateError(string message, Exception e)
        {
            return ExceptionUtility.HtmlEncode(new Exception(message, e));
        }

        /// <summary>
        /// Metoda vrací soubor s koncovkou DocX, který se nachází na předaném url.
        /// </summary>
        /// <param name="path">Url na které je uložen .xdot soubor na souborovém systému</param>
        public bool ConvertDotXtoDocX(string path, string newFilePath, out string error)
        {
            error = "";
            try
            {
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesInStream = new byte[file.Length];
                    file.Read(bytesInStream, 0, (int)file.Length);
                    SaveToFile(newFilePath, ConvertDotXtoDocX(bytesInStream, Path.GetFileName(path)));
                }
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se převést šablonu na dokument.", e);
                return false;
            }
            return true;
        }

        public bool SaveToFile(string fileName, out string error)
        {
            error = "";
            try
            {
                if (_finalyFile != null && _finalyFile.Length != 0)
                {
                    SaveToFile(fileName, _finalyFile);
                }
                else
                {
                    error = CreateError("Document pro uložení není vytvořen", new NullReferenceException(""));
                    return false;
                }
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se uložit soubor", e);
                return false;
            }
            return true;
        }

        public bool SaveToDatabase(int? id_agenda, string adresat, decimal id_adresat, string platnost_od, string platnost_do, string dat_system, string dat_vystaveni, string vystavil,
        string poznamka, string platnost, string stav, string externi_druh, string externi_cesta, int id_predlohy, string portal, short pouziti, out string error)
        {
            error = "";
            try
            {
                if (_finalyFile != null && _finalyFile.Length != 0)
                {
                    int? id_saved_blob;
                    id_saved_blob = default;
                    SqlPrikaz.SaveByteToInfoBlob(ref id_saved_blob, id_adresat, default, pouziti, default, default,
                        _finalyFile, false, default, default, "docx"
                        , true);

                    string cmd_insert = "INSERT INTO dok_agenda (id,id_dokumenty,id_agenda,adresat,id_adresat,platnost_od,platnost_do,dat_system,dat_vystaveni,"
                + "vystavil,poznamka,platnost,stav,externi_druh,externi_cesta,id_predlohy,vazba_blob,typ_souboru,portal) VALUES({0}, -2,"
                + $"{SqlPrikaz.ValueToString(id_agenda)}, {SqlPrikaz.ValueToString(adresat)}, {SqlPrikaz.ValueToString(id_adresat)}, {SqlPrikaz.ValueToString(platnost_od)}, {SqlPrikaz.ValueToString(platnost_do)}, {SqlPrikaz.ValueToString(dat_system)}, {SqlPrikaz.ValueToString(dat_vystaveni)}, "
                + $"{SqlPrikaz.ValueToString(vystavil)}, {SqlPrikaz.ValueToString(poznamka)}, {SqlPrikaz.ValueToString(platnost)}, {SqlPrikaz.ValueToString(stav)}, {SqlPrikaz.ValueToString(externi_druh)}, {SqlPrikaz.ValueToString(externi_cesta)}, {SqlPrikaz.ValueToString(id_predlohy)},"
                + $"{SqlPrikaz.ValueToString(id_saved_blob)},{SqlPrikaz.ValueToString("docx")} , {SqlPrikaz.ValueToString(portal)})";
                    SqlPrikaz.InsertWithSerial(cmd_insert,
                        "dok_agenda", "id", true);
                }
                else
                {
                    error = CreateError("Document pro uložení není vytvořen", new NullReferenceException(""));
                    return false;
                }
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se uložit soubor do databáze", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Metoda vkládá data do šablony, která je předaná.
        /// </summary>
        /// <param name="sDocumentBase64">Šablona ve formátu base64 ve stringu.</param>
        /// <param name="mergeValueSourceJSON">Zdroj dat pro padding do šablony.</param>
        /// <param name="error">Chybová hláška, pokud něco selže.</param>
        /// <returns></returns>
        public bool InsertDataIntoDocument(string sDocumentBase64, string mergeValueSourceJSON, out string error, string emptyValue = "", bool notFoundFieldError = true)
        {
            error = "";
            try
            {
                byte[] sDocument = Convert.FromBase64String(sDocumentBase64);
                Dictionary<string, string> mergeValueSource = JsonToDictionary(mergeValueSourceJSON);

                _finalyFile = InsertDataIntoDocument(sDocument, mergeValueSource, _emptyValue, _notFoundFieldError);
            }
            catch (Exception e)
            {
                error = CreateError("Nepodařilo se vytvořit dokument", e);
                return false;
            }
            return true;
        }

        private static Dictionary<string, string> JsonToDictionary(string jsonString)
        {
            Dictionary<string, string> data = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            JObject json = JObject.Parse(jsonString);
            foreach (KeyValuePair<string, JToken> keyPair in json)
            {
                data.Add(keyPair.Key, keyPair.Value.ToString());
            }
            return data;
        }
    }
}
