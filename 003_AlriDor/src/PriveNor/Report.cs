/*
 * Holds one report message: a ReportType and its text, both set by the constructor.
 */
namespace AlriDor.PriveNor
{
    public class Report
    {
        public ReportType Type;
        public string Text;

        public Report(ReportType aType, string aText)
        {
            this.Type = aType;
            this.Text = aText;
        }
    }
}
