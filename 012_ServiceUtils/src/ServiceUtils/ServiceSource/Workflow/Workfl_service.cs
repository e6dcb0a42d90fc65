using System;
using System.Collections.Generic;
using AlriDor;
using AlriDor.Pozadavky;

namespace ServiceUtils.ServiceSource.Workflow
{
    /// <summary>
    /// The "WorfklService" job: one pass of the workflow request notifications, which sends the
    /// reminder e-mails set on the states of the requests of the current period.
    /// </summary>
    public class Workfl_service
    {
        public void EmailNotification()
        {
            Globals.Db = AlriDor.Data.DatabasePodleParam.Create("mzdy");
            DateTime obdobi = new DateTime(Globals.AktObdobi.Year, Globals.AktObdobi.Month, 1);
            ASPozadavky pozadavky = new ASPozadavky(new ASPozadavkyParam(new List<ASPozadavkyUloha> { ASPozadavkyUloha.Notifikace })
            {
                ObdobiOd = obdobi.AddMonths(-3),
                ObdobiDo = obdobi.AddMonths(7).AddDays(-1)
            });
            pozadavky.Process();
        }
    }
}
