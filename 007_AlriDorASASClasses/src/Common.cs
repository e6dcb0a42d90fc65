/*
 * Simple data classes and string helpers. Seance carries a process, machine, user, connection name
 * and start and last-activity times; ExitRunMaP pairs a file with an exit code and process id;
 * KurzovniListek formats its five fields into one line; MyExtensions counts substring occurrences
 * and cuts text out between markers.
 */
using System;
using System.IO;

namespace AlriDor.AS.ASClasses
{
    public class Seance
    {
        public int ProcessId { get; set; }
        public string MachineName { get; set; }
        public int MachineProcId { get; set; }
        public string UserName { get; set; }
        public string DbConnectName { get; set; }
        public DateTime StartSession { get; set; }
        public DateTime LastActivity { get; set; }
        public string ControllCheckFromUser { get; set; }
        public int RandomSeed { get; set; }
        public Guid UserGuid { get; set; }
    }

    public class AttachedFile
    {
        public string Name { get; set; }
        public string Content { get; set; }//string
    }
    public class ExitRunMaP
    {
        public FileInfo FileInfo { get; set; }
        public int ExitCode { get; set; }
        public int ProcessId { get; set; }
    }
    public class KurzovniListek
    {
        public string Zeme { get; set; }
        public string Mena { get; set; }
        public int Mnozstvi { get; set; }
        public string Kod { get; set; }
        public float Kurz { get; set; }
        /// <summary>
        /// Returns the same text as ToString, exposed as a property instead of a method.
        /// </summary>
        public string DisplayedText
        {
            get
            {
                return this.ToString();
            }
        }
        public override string ToString()
        {
            return string.Format("Země: {0};\t měna: {1}; množství: {2}; kód: {3}; kurz: {4}", Zeme, Mena,
                Mnozstvi, Kod, Kurz);
        }
    }

    public static class MyExtensions
    {
        // Metoda pro počítadlo přítpomnosti
        public static int CountOfPattern(this string str, string what)
        {
            // Null, empty and whitespace-only input gives 0 without searching, even when the
            // pattern itself is whitespace.
            if (string.IsNullOrWhiteSpace(str))
                return 0;

            int count = 0;
            int index = -1;
            // Searching again from index + 1 counts overlapping matches: "aaa" with "aa" matches
            // at 0 and 1, giving 2.
            while ((index = str.IndexOf(what, index + 1)) != -1)
                count++;

            return count;
        }

        // Metoda pro extrakci z textu mezi
        public static string Between(this string str, string what)
        {
            // Uses one marker for both ends: "x|y|z" with "|" gives "y".
            return Between(str, what, what);
        }

        public static string Between(this string str, string what1, string what2)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(str))
                return str;

            var startIndex = 0;
            // A null or empty start marker, or one that is not found, leaves startIndex at 0, so
            // extraction starts at the beginning.
            if (!string.IsNullOrEmpty(what1))
            {
                startIndex = str.IndexOf(what1);
                if (startIndex >= 0)
                    startIndex += what1.Length;
                else
                    startIndex = 0;
            }
            var endIndex = -1;
            if (!string.IsNullOrEmpty(what2))
                endIndex = str.IndexOf(what2, startIndex);

            // With no end marker, or none found, everything after the start marker is returned.
            if (endIndex < 0)
                return str.Substring(startIndex);

            return str.Substring(startIndex, endIndex - startIndex);
        }
    }
}
