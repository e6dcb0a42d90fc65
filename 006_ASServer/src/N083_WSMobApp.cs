/*
 * Declares the mobile-application web service. It hosts the CyviLorMob service type, and its
 * constructor sets priority -1 and the application extension MOBI_APP.
 */
using AlriDor.AS.WCF;
using AlriDor.Data;
using System;
using System.Data.SqlClient;

namespace ASServer
{
    public class N083_WSMobApp : WebService
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N083WSMobApp; }
        }

        public override string NazevTypu
        {
            get { return"Webová služba mobilní aplikace"; }
        }

        public override Type WebServiceType
        {
            get { return typeof(CyviLorMob); }
        }

        public N083_WSMobApp()
        {
            Priorita = -1;
            RozsireniAplikace = "MOBI_APP";
        }
    }
}
