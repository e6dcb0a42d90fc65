/*
 * Struct bundling a TGridViewNested grid with its data source and a row count; being a struct, it
 * is copied on assignment.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using AlriDor.WebControlsAlone;
using System.Web.UI.HtmlControls;

namespace AlriDor.WebControls
{
    public struct StrTGridViewNested
    {
        public TGridViewNested Grid;

        public System.Collections.IEnumerable Data;
        
        public int RowCount;
    }
}
