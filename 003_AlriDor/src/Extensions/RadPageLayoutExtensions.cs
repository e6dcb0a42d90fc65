/*
 * Shows or hides a Telerik layout column or row at every responsive breakpoint at once. It sets
 * each of the five Hidden flags, Xs through Xl, to the opposite of visible. Passing false
 * therefore hides the element at every screen size.
 */
using Telerik.Web.UI;

namespace AlriDor.Extensions
{
    public static class RadPageLayoutExtensions
    {

        /// <summary>
        /// Nastaví viditelnost pro všechny pohledy
        /// </summary>
        /// <param name="layoutColumn"></param>
        public static void SetVisibleAllSizes(this LayoutColumn layoutColumn, bool visible)
        {
            layoutColumn.HiddenXs = !visible;
            layoutColumn.HiddenSm = !visible;
            layoutColumn.HiddenMd = !visible;
            layoutColumn.HiddenLg = !visible;
            layoutColumn.HiddenXl = !visible;
        }

        /// <summary>
        /// Nastaví viditelnost pro všechny pohledy
        /// </summary>
        /// <param name="layoutRow"></param>
        public static void SetVisibleAllSizes(this LayoutRow layoutRow, bool visible)
        {
            layoutRow.HiddenXs = !visible;
            layoutRow.HiddenSm = !visible;
            layoutRow.HiddenMd = !visible;
            layoutRow.HiddenLg = !visible;
            layoutRow.HiddenXl = !visible;
        }
    }
}
