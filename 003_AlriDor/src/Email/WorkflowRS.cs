namespace AlriDor.Email
{
    using DORDEREN.Classes;
    using DORDEREN.Report;
    using DORDEREN.Interface;
    using System.Dynamic;
    using System.Data.Common;
    using System.Web.Hosting;
    using static DORDEREN.Util;
    using static DORDEREN.Classes.DAL;
    using DORDEREN.Classes.Data;
    using System.Data.OleDb;
    using System.Web;
    using DORDEREN.Classes.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Cache;
    using DocumentFormat.OpenXml.Wordprocessing;
    using DORDEREN.PriveNor.Client;
    using DORDEREN.PriveNor.Client.Helpers;
    using DORDEREN.Email;
    using AlriDor.Pozadavky;

    /// <summary>
    /// Zero means no OAuth2 and plain credentials; the other values pick provider and protocol.
    /// </summary>
    public enum OAuth2Method
    {
        Ne = 0,
        MS_SMTP = 1,
        GMail_SMTP = 2,
        MS_Graph_API = 3,
        GMail_API = 4,
    }

    /// <summary>
    /// Motiv použitý v rámci výstupů služby.
    /// </summary>
    public enum Styles
    {
        /// <summary>
        /// Starts at one, so a default Styles value matches no named member.
        /// </summary>
        helpdesk = 1
    }
}
