using System;
using System.Data;
using System.IO;
using Syncfusion.XlsIO;

namespace AlriDor.Dokument
{
    /// <summary>
    /// Sesit Excel nacteny z dat (XlsIO). Prvni list lze vratit jako tabulku textu.
    /// </summary>
    public class Excel : IDisposable
    {
        private readonly ExcelEngine _engine = new ExcelEngine();

        public IWorkbook WorkBook { get; private set; }

        public string FileName { get; private set; }

        public Excel(byte[] data) : this(data, null)
        {
        }

        public Excel(byte[] data, string fileName) : this(new MemoryStream(data), fileName)
        {
        }

        public Excel(Stream stream, string fileName)
        {
            FileName = fileName;
            WorkBook = _engine.Excel.Workbooks.Open(stream);
        }

        /// <summary>
        /// Vsechny vyplnene bunky prvniho listu jako texty; prvni radek listu je prvnim radkem tabulky
        /// (zahlavi se nepreskakuje). Prazdny sesit dava prazdnou tabulku.
        /// </summary>
        public DataTable ToDataTable()
        {
            if (WorkBook.Worksheets.Count == 0)
            {
                return new DataTable();
            }
            IWorksheet list = WorkBook.Worksheets[0];
            return list.ExportDataTable(list.UsedRange, ExcelExportDataTableOptions.None);
        }

        /// <summary>
        /// Prevod sesitu do PDF potrebuje vykreslovac tabulek (Syncfusion ExcelToPdfConverter), ktery zde neni.
        /// </summary>
        public PDF ToPDF(bool dispose = false)
        {
            throw new NotSupportedException("Sešit Excel nelze převést do PDF (chybí převodník).");
        }

        public void Dispose()
        {
            _engine.Dispose();
        }
    }
}
