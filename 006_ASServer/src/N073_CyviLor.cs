using System;

namespace ASServer
{
    /// <summary>
    /// Registers the CyviLor web service as a notification type, so the server hosts it under the
    /// CyviLor info code.
    /// </summary>
    class N073_CyviLor : WebService
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.CyviLor;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Webová služba CyviLor";
            }
        }

        public override Type WebServiceType
        {
            get
            {
                return typeof(AlriDor.AS.WCF.CyviLor);
            }
        }
    }
}
