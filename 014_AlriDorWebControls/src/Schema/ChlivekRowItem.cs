using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls.Schema
{
    /// <summary>
    /// Formatting of one row of a SystemSchemaChlivek box, identified by Poradi; Cislo says what the row shows.
    /// </summary>
    public class ChlivekRowItem
    {
        public int Poradi;
        public int Cislo;
        public string BarvaPozadi = "";
        public string BarvaTextu = "";
        public string FontFace = "";
        public string FontWeight = "";
        public bool Bold;
        public bool Underline;
        public bool Italic;
        public int FontSize;
        public int Height;
        public HorizontalAlign HorAlign;
    }

    public class ChlivekRowCollection : List<ChlivekRowItem>
    {
    }
}
