/*
 * Declares, in the Schema namespace, a delegate reporting a changed row index and three value
 * types. StrSystemSchemaParam holds fields such as Datum, IdPracmista, SirkaChlivku, colours, font
 * settings and alignment. StrSystemSchemaRadek holds per-row Poradi, Cislo, colours and font
 * settings. NodeChlivek is a tree node linking an NVNode, its child nodes and a
 * SystemSchemaChlivek.
 */
#region References

using System;
using System.Collections.Generic;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using AlriDor;
using AlriDor.WebControlsAlone;
using AlriDor.Data;
using AlriDor.Sluzebky;
using AlriDor.Ciselniky;
using AlriDor.Obecne;
using System.Linq.Expressions;

#endregion

namespace AlriDor.WebControls.Schema
{
    public delegate void ChangedRowIndex(object sender, int row);

    /// <summary>
    /// Only StrSystemSchemaParam carries the Serializable attribute, so it alone can take part in
    /// runtime serialization.
    /// </summary>
    [Serializable]
    public struct StrSystemSchemaParam
    {
        public DateTime Datum;
        public Boolean PodrizeneStromy;
        public int IdPracmista;
        public short PracmistUroven;
        public int SirkaChlivku;

        public string ChlivekBarvaPozadi;
        public string ChlivekBarvaTextu;
        public string Position;
        public string FontFace;
        public string FontWeight;
        public Boolean Bold;
        public Boolean Underline;
        public Boolean Italic;
        public int FontSize;
        public HorizontalAlign HorAlign;
        public int PrvkuNa2urovni;
        public String Nadpis;
    }

    public struct StrSystemSchemaRadek
    {
        public short Poradi;
        public short Cislo;
        public string BarvaPozadi;
        public string BarvaTextu;
        public string FontFace;
        public string FontWeight;
        public Boolean Bold;
        public Boolean Underline;
        public Boolean Italic;
        public int FontSize;
        public HorizontalAlign HorAlign;
    }

    public struct NodeChlivek
    {
        public AlriDor.Data.NVNode Node;
        /// <summary>
        /// Child holds nested NodeChlivek values, so the tree is built from struct copies; Child
        /// stays null until assigned.
        /// </summary>
        public List<NodeChlivek> Child;
        public SystemSchemaChlivek Chlivek;
    }

}
