/*
 * Defines EventArgs payloads for an import run. The start and completion args carry a Directory,
 * and completion also carries a PocetZpracovanych count. The per-file args carry FilePath, and the
 * per-item args carry an ImportovanaPolozka. The two error variants add Chyba text and a settable
 * AbortProcessing flag, and the per-item success args add a settable Zpracovano flag.
 */
using System;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class ImportPTOdmenyProcessOneArgs : EventArgs
    {
        public ImportovanaPolozka Data { get; set; }
        public bool Zpracovano { get; set; }
    }
    public class ImportPTOdmenyProcessFileErrorArgs : EventArgs
    { 
        public string FilePath { get; set; }
        public string Chyba { get; set; }
        public bool AbortProcessing { get; set; }

    }

    public class ImportPTOdmenyProcessFileArgs : EventArgs{
        public string FilePath { get; set; }
    }

    public class ImportPTOdmenyProcessOneErrorArgs : EventArgs
    {
        public ImportovanaPolozka Data { get; set; }
        public string Chyba { get; set; }
        public bool AbortProcessing { get; set; }
    }


    public class ImportPTOdmenyProcessCompletedArgs : EventArgs
    {
        public int PocetZpracovanych { get; set; }
        public string Directory { get; set; }
    }

    public class ImportPTOdmenyProcessStartedArgs : EventArgs
    {
        public string Directory { get; set; }
    }
}
