/*
 * Popup page that picks one of three grids from the id query parameter. cispolozek shows the
 * attendance code list, projekty lists projects for the date, and ukoly lists the tasks of the
 * projekt parameter for that date. OnInit stores the date and project in fields that the
 * NeedDataSource handlers read later. Each handler also sets the page title.
 */
using AlriDor;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using System;
using Telerik.Web.UI;

namespace ObveRia.Dochazka
{
    public partial class DchUkolyKody : AlriDor.Obecne.TPopUpPage
    {
        private DateTime _datum;
        private DateTime Datum { get { return _datum; } set { _datum = value; } }

        private string _projekt;
        private string Projekt { get { return _projekt; } set { _projekt = value; } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // For any other id this method sets no view index, and Projekt stays null unless id is
            // ukoly.
            if (Request.Params["id"] == "cispolozek")
                mv.ActiveViewIndex = 0;
            else if (Request.Params["id"] == "projekty")
                mv.ActiveViewIndex = 1;
            else if (Request.Params["id"] == "ukoly")
            {
                mv.ActiveViewIndex = 2;
                Projekt = Request.Params["projekt"];
            }
            // The date is parsed for every id, although only the project and task grids use it.
            Datum = AlriDor.Data.SqlPrikaz.StringToDateTime(Request.Params["datum"]);
        }

        protected void tgv_CisPolozek_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            tgv_CisPolozek.DataSource = CisDchKody.DbSelect();
            TitleStranky = "[%Docházkové kódy%]";
        }
        protected void tgv_projekty_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            tgv_projekty.DataSource = AlriDor.Dochazka.dch_poriz_ukolu.Projekty(Datum);
            TitleStranky = "[%Projekty%]";
        }

        protected void tgv_ukoly_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            tgv_ukoly.DataSource = AlriDor.Dochazka.dch_poriz_ukolu.Ulohy_pro_projekt(Projekt, Datum);
            TitleStranky = "[%Úkoly%]";
        }
    }
}
