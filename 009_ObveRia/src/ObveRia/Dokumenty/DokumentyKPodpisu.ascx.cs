using System;
using System.Data;
using AlriDor;
using AlriDor.Data;
using Telerik.Web.UI;

namespace ObveRia.Dokumenty
{
    /// <summary>
    /// The documents waiting for the signed-in employee's signature (dok_podpisy_proc not yet signed),
    /// listed on SezDokuPodp and SezDokuHromadny.
    /// </summary>
    public partial class DokumentyKPodpisu : System.Web.UI.UserControl
    {
        protected void TRG_dokumenty_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            var pars = new ParametryPrikazu { new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser) };
            TRG_dokumenty.DataSource = SqlPrikaz.ExecuteCommand("SELECT p.id_podpisu, p.nazev, p.typ_souboru, pp.datum_zalozeni" +
                " FROM dok_podpisy p INNER JOIN dok_podpisy_proc pp ON pp.id_podpisu = p.id_podpisu" +
                " WHERE pp.os_cislo = @os_cislo AND pp.system_status = 0 ORDER BY pp.datum_zalozeni", ref pars);
        }

        /// <summary>The page's stored settings are loaded: the list is read again under them.</summary>
        public void LoadSettings(object sender, PersistenceManagerLoadAllStateEventArgs e)
        {
            TRG_dokumenty.Rebind();
        }
    }
}
