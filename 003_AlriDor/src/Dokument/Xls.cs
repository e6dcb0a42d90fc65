/*
 * Wraps a Syncfusion XlsIO engine to open a workbook file, choose an active worksheet by index and
 * close the engine's workbooks. Open must run before SetWorkSheetActive, which reads WorkBook.
 */
using Syncfusion.XlsIO;

namespace AlriDor.Dokument {
    public class Xls {
        private ExcelEngine _xlsEngine { get; set; }
        public bool IsOpened { get; private set; }
        public string FileName { get; private set; }
        public IWorkbook WorkBook { get; set; }
        public IWorksheet WorkSheetActive { get; set; }


        public Xls() {
            _xlsEngine = new ExcelEngine();
            this.WorkSheetActive = null;
        }

        public bool SetWorkSheetActive(int index) {
            // Cleared first, so a failed call leaves no worksheet active.
            this.WorkSheetActive = null;
            // Accepts indexes up to Count - 1; with three sheets, index 3 returns false.
            if(this.WorkBook.Worksheets.Count > 0 && ! (index > this.WorkBook.Worksheets.Count - 1)) {
                this.WorkSheetActive = this.WorkBook.Worksheets[index];

                return true;
            } else
                return false;
        }

        public IWorkbook Open(string fileName) {
            this.FileName = fileName;
            this.WorkBook = this._xlsEngine.Excel.Workbooks.Open(fileName);
            this.IsOpened = true;

            return this.WorkBook;
        }

        public void Close() {
            // Closes every workbook the engine holds.
            this._xlsEngine.Excel.Workbooks.Close();
            this.IsOpened = false;
        }

    }
}
