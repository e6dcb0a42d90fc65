using System;
using System.Web.Http;

namespace ObveRia
{
    /// <summary>
    /// The portal's application (Global.asax): registers the Web API routes, under which the PDF
    /// viewer (Dokumenty/PdfViewer.ascx) calls ~/api/PdfViewer/{action}.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            GlobalConfiguration.Configure(config =>
            {
                config.MapHttpAttributeRoutes();
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
            });
        }
    }
}
