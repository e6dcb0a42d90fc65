/*
 * Binds the inherited row logic to ZalTable. Reads and company-wide deletes work there through the
 * base methods, per-row DbInsert and DbDelete always throw InvalidOperationException, and
 * MoveRowsHere copies rows from the active table into this one.
 */
using System;
using System.Data.Common;

using AlriDor.Data;

namespace AlriDor.Dochazka
{
    public class DchCistyVykazZalD4 : DchCistyVykazD4
    {
        public override string TableName => ZalTable;

        public DchCistyVykazZalD4(decimal os_cislo, short cislo_pom)
            : base(os_cislo, cislo_pom)
        {
            
        }

        public DchCistyVykazZalD4()
            : base()
        {

        }

        public override void DbInsert(string aTable = "")
        {
            string tab = TableName;
            if (!String.IsNullOrEmpty(aTable))
            {
                tab = aTable;
            }

            throw new InvalidOperationException("Nad tabulkou " + tab + " nelze provádět Insert");
        }

        public override void DbDelete(DateTime adOd, DateTime adDo, string aTable = "")
        {
            string usetabulku = TableName;
            if (!String.IsNullOrEmpty(aTable))
            {
                usetabulku = aTable;
            }
            throw new InvalidOperationException("Nad tabulkou " + usetabulku + " nelze provádět Delete");
        }

        /// <summary>
        /// Moves rows from ActiveTable into ZalTable. Rows already in ZalTable for the same period
        /// are not cleared first.
        /// </summary>
        public override void MoveRowsHere(int id_podniku, DateTime obdobi_od, DateTime obdobi_do)
        {
            _moveRows(DchCistyVykazD4.ActiveTable, DchCistyVykazD4.ZalTable, id_podniku, obdobi_od, obdobi_do);
        }

        public override void MoveRowsHere(int id_podniku, DateTime obdobi)
        {
            MoveRowsHere(id_podniku, obdobi, obdobi);
        }
    }
}
