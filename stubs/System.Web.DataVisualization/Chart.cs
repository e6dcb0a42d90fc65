// Stand-in for System.Web.DataVisualization (System.Web.UI.DataVisualization.Charting), ASP.NET's chart control,
// which Mono does not ship. A chart is a renderer: this Chart is a plain WebControl that holds its series and legends
// (with the texts the portal's localisation translates) and draws no picture.
using System.Collections.ObjectModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.DataVisualization.Charting
{
    public class Chart : WebControl
    {
        private readonly SeriesCollection _series = new SeriesCollection();
        private readonly LegendCollection _legends = new LegendCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SeriesCollection Series { get { return _series; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public LegendCollection Legends { get { return _legends; } }
    }

    public class Series
    {
        public string Name { get; set; }
        public string LegendText { get; set; }
        public string LegendToolTip { get; set; }
        public string ToolTip { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
        public string Title { get; set; }
    }

    public class SeriesCollection : Collection<Series>
    {
    }

    public class LegendCollection : Collection<Legend>
    {
    }
}
