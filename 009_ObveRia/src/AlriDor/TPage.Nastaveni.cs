using System;
using AlriDor.Obecne;
using Telerik.Web.UI;

namespace AlriDor
{
    /// <summary>
    /// The page's stored settings: the RadPersistenceManager of the page keeps its state per
    /// employee, page and version (DatabaseStorageProvider); with AutomatickyUlozitNastaveni it
    /// is loaded on the first request and saved on every postback.
    /// </summary>
    public partial class TPage
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            RadPersistenceManager manager = RadPersistenceManager.GetCurrent(this);
            if (manager == null)
                return;
            manager.StorageProvider = new DatabaseStorageProvider(Globals.OsCisloAktUser + ";" + AppRelativeVirtualPath + ";nastaveni", VerzeStranky);
            manager.LoadAllState += On_LoadSettings;
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            RadPersistenceManager manager = RadPersistenceManager.GetCurrent(this);
            if (manager == null || !AutomatickyUlozitNastaveni)
                return;
            if (IsPostBack)
                manager.SaveState();
            else
                manager.LoadState();
        }

        /// <summary>Runs after the persistence manager has loaded the page's settings.</summary>
        internal virtual void On_LoadSettings(object sender, PersistenceManagerLoadAllStateEventArgs e)
        {
        }
    }
}
