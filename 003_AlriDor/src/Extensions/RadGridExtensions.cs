/*
 * Extends Telerik grid table views. One method joins the active column filters into a single
 * SQL-style condition string. The others collect columns of a requested type from the master table
 * and, recursively, from every nested detail table. Filter text comes from each column's own
 * EvaluateFilterExpression and is then rewritten so date and boolean literals read as quoted
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Telerik.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.Extensions
{
	public static class RadGridExtensions
	{

		public static string GetSqlFilterExpression(this GridTableView grid)
		{
			var sb = new StringBuilder();
			foreach (GridColumn gridColumn in grid.RenderColumns)
			{
				if (gridColumn.SupportsFiltering())
				{
					// Use the script filtering as a more reliable way to create a filter expression
					var scriptFilter = gridColumn.EvaluateFilterExpression();
					if (!String.IsNullOrEmpty(scriptFilter))
					{
						var range = gridColumn as GridDateTimeColumn;

						if (range != null && (range.EnableRangeFiltering))
						{

							scriptFilter = scriptFilter.Replace(",", " ");
						}

						if (range != null)
						{
							scriptFilter = scriptFilter.Replace("DATETIME'", "'");
						}

						// Boolean literals are quoted, e.g. "[Active] = True" becomes "[Active] =
						// 'True'".
						scriptFilter = scriptFilter.Replace(" True", " 'True'").Replace(" False", " 'False'");

						if (sb.Length > 0)
						{
							sb.Append(" AND ");
						}
						// Each column's expression is wrapped in parentheses and joined with AND.
						// No active filter yields an empty string.
						sb.AppendFormat("({0})", scriptFilter);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Master table columns come first, then detail tables depth first, each followed by its
		/// own nested detail tables.
		/// </summary>
		public static IEnumerable<T> GetAllColumns<T>(this RadGrid grid) where T : GridColumn
		{
			List<T> columns = new List<T>();

			columns.AddRange(grid.MasterTableView.Columns.OfType<T>());

			foreach (GridTableView tableView in grid.MasterTableView.DetailTables)
			{
				columns.AddRange(GetColumnsFromTableView<T>(tableView));
			}

			return columns;
		}

		private static IEnumerable<T> GetColumnsFromTableView<T>(GridTableView tableView) where T : GridColumn
		{
			var columns = tableView.Columns.OfType<T>().ToList();
			foreach (GridTableView detailView in tableView.DetailTables)
			{
				columns.AddRange(GetColumnsFromTableView<T>(detailView));
			}

			return columns;
		}
	}
}
