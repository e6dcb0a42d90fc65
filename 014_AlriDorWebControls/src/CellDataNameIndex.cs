/*
 * Holds a cell index paired with a data name; the two-argument constructor leaves DataColumnType
 * null until assigned separately.
 */
using System;

namespace AlriDor.WebControls
{
    public struct CellDataNameIndex
    {
        public int CellIndex;
        public string DataName;
        public Type DataColumnType;

        public CellDataNameIndex(int cellIndex, string dataName)
        {
            CellIndex = cellIndex;
            DataName = dataName;
            DataColumnType = null;
        }
    }
}
