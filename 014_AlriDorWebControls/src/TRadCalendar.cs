/*
 * A RadCalendar that hands itself to PlanovaciKalendar.VzlozSpecalniDnyDoKalendare at
 * construction, except in design mode. The OnInit and OnPreRender overrides only call the base.
 */
using System;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    public class TRadCalendar : RadCalendar
    {
        public TRadCalendar()
        {
            if (!Globals.IsDesignMode)
            {
                AlriDor.Funkce.PlanovaciKalendar.VzlozSpecalniDnyDoKalendare(this);
            }
            
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
    }
}
