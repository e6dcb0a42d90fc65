/*
 * Event data carrying an optional selected id, a RadListViewDataItem and the Editacni flag.
 */
using System;
using Telerik.Web.UI;

namespace AlriDor.Bulletin
{
    public class BulletinEventArgs : EventArgs
    {
        public int? SelectedId { get; set; }
        public RadListViewDataItem Item { get; set; }
        public bool Editacni { get; set; }
    }
}
