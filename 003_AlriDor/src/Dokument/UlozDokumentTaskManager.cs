using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dokument
{
    /// <summary>
    /// Manager pro uložení dokumentů do DB.
    /// </summary>
    public class UlozDokumentTaskManager
    {
        /// <summary>
        /// Keyed by id_poz from dok_pozadavky. Each value holds the save delegate, the document
        /// bytes and the source row.
        /// </summary>
        private Dictionary<int, (UlozDokumentDelegate, byte[], DataRow)> taskDictionary = new Dictionary<int, (UlozDokumentDelegate, byte[], DataRow)>();

        /// <summary>
        /// Přidá úkol do dictionary, který lze pak spustit pomocí key
        /// </summary>
        /// <param name="ulozDokument"></param>
        /// <param name="data"></param>
        /// <param name="row">row z tabulky dok_pozadavky</param>
        public void AddTask(UlozDokumentDelegate ulozDokument, byte[] data, DataRow row)
        {
            // Rows with a null id_poz are silently not queued. A duplicate id replaces the earlier
            // task.
            var id_poz = AlriDor.Data.GetNullOrData.GetInt32(row["id_poz"]);
            if (id_poz is not null)
            {
                taskDictionary[id_poz.Value] = (ulozDokument, data, row); // key nastavíme jako id žádosti tj. id dokumentu
            }
        }

        public void ExecuteTaskByKey(int id_poz)
        {
            if (taskDictionary.TryGetValue(id_poz, out var task))
            {
                // The task is removed only after the delegate returns. If it throws, the task
                // stays queued and can be retried.
                task.Item1(task.Item2, task.Item3);
                taskDictionary.Remove(id_poz);
            }
        }

        public bool GetDocument(int id_poz, out string? nazev, out string? pripona, out byte[]? file)
        {
            if (taskDictionary.TryGetValue(id_poz, out var task))
            {
                file = task.Item2;
                nazev = task.Item3[@"nazevDokumentu"].ToString();
                pripona = task.Item3[@"typ"].ToString();
                return true;
            }
            else
            {
                file = null;
                nazev = null;
                pripona = null;
                return false;
            }
        }

        /// <summary>
        /// vrátí seznam dokumentů na uložení, které byly vybrány v listview
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<PDF> GetDocuments(List<int> ids)
        {
            // This selects by the row's "id" column, not by the dictionary key id_poz.
            // Convert.ToInt32 throws on a DBNull id.
            return taskDictionary.ToList()
                .FindAll(task => ids.Contains(Convert.ToInt32(task.Value.Item3[@"id"])))
                .Select(task => new PDF(task.Value.Item2)) // vytvoříme PDF object s byte[]
                .ToList();
        }

        public bool TaskExists(int id_poz)
        {
            return taskDictionary.ContainsKey(id_poz);
        }

        public void ClearAll()
        {
            taskDictionary.Clear();
        }

        /// <summary>
        /// Returns null when the session holds no manager or holds an object of a different type.
        /// </summary>
        public static UlozDokumentTaskManager? FromSession()
        {
            return AlriDor.Obecne.SessionInfo.GetVariable(@"podpisDokumentuUlozTaskManager") as UlozDokumentTaskManager;
        }

        public void SaveToSession()
        {
            AlriDor.Obecne.SessionInfo.SetVariable(@"podpisDokumentuUlozTaskManager", this);
        }

        public static void Remove()
        {
            AlriDor.Obecne.SessionInfo.RemoveVariable(@"podpisDokumentuUlozTaskManager");
        }
    }
}
