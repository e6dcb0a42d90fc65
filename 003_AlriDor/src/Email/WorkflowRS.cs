/*
 * Declares two enums: OAuth2Method, whose zero member is Ne, and Styles, which holds only helpdesk
 * = 1, so a default Styles value of 0 matches no member.
 */
namespace AlriDor.Email
{
    using System.Dynamic;
    using System.Data.Common;
    using System.Web.Hosting;
    using System.Data.OleDb;
    using System.Web;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Cache;
    using DocumentFormat.OpenXml.Wordprocessing;
    using AlriDor.Pozadavky;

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
        helpdesk = 1
    }
}
