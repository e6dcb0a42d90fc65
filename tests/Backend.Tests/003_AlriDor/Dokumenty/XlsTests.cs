/*
 * Saves a two-sheet workbook with ClosedXML to a temp file, opens it with Xls and checks choosing
 * the active sheet and closing.
 */
using System;
using System.IO;
using AlriDor.Dokument;
using ClosedXML.Excel;
using Xunit;

namespace Backend.Tests.Dokumenty
{
    /// <summary>AlriDor.Dokument.Xls: opening a workbook and choosing its active sheet.</summary>
    public class XlsTests
    {
        [Fact]
        public void Open_ReadsTheSheetsAndSetWorkSheetActiveStopsAtTheLastOne()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            using (var book = new XLWorkbook())
            {
                book.AddWorksheet("Mzdy");
                book.AddWorksheet("Dochazka");
                book.SaveAs(path);
            }

            var xls = new Xls();
            xls.Open(path);

            Assert.True(xls.IsOpened);
            // Sheet indexes start at zero: 1 is the second and last sheet, and 2 is past the end.
            Assert.True(xls.SetWorkSheetActive(1));
            Assert.NotNull(xls.WorkSheetActive);
            Assert.False(xls.SetWorkSheetActive(2));
            // A failed choice leaves no active sheet at all, not the previously chosen one.
            Assert.Null(xls.WorkSheetActive);
            xls.Close();
            Assert.False(xls.IsOpened);
        }
    }
}
