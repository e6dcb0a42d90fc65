using Syncfusion.XlsIO;

namespace ASServer
{
    /// <summary>
    /// A workbook opened for reading: its sheets and the one being read.
    /// </summary>
    public class Excel
    {
        private ExcelEngine _engine;
        private IWorkbook _workbook;

        /// <summary>The sheet chosen by SetWorkSheetActive.</summary>
        public IWorksheet ActiveWorkSheet { get; private set; }

        public void Open(string aFilePath)
        {
            _engine = new ExcelEngine();
            _workbook = _engine.Excel.Workbooks.Open(aFilePath);
        }

        /// <summary>
        /// Makes the sheet with the given index (from 0) the active one; false when there is none.
        /// </summary>
        public bool SetWorkSheetActive(int aIndex)
        {
            if (_workbook == null || aIndex < 0 || aIndex >= _workbook.Worksheets.Count)
            {
                return false;
            }
            ActiveWorkSheet = _workbook.Worksheets[aIndex];
            return true;
        }

        /// <summary>Closes the workbook (the engine closes what it opened).</summary>
        public void Close()
        {
            _engine?.Dispose();
            _workbook = null;
            _engine = null;
            ActiveWorkSheet = null;
        }
    }
}
