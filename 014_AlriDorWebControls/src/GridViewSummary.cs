/*
 * Declares, outside any namespace, grid summary callbacks for custom operations, footer rows and
 * group rows, the operation kinds Sum, Avg, Count and Custom, and a per-column, per-group result
 * method.
 */
using System.Web.UI.WebControls;

public delegate void CustomSummaryOperation(string column, string groupName, object value);

public delegate void FooterEvent(GridViewRow row);

public delegate void GroupEvent(string groupName, object[] values, GridViewRow row);

public enum SummaryOperation
{
    Sum = 0,
    Avg = 1,
    Count = 2,
    Custom = 3
}

public delegate object SummaryResultMethod(string column, string groupName);
