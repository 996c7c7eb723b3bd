/*
 * Sets up MVC at startup: Razor is the only view engine, .axd requests stay out of routing, and
 * one controller/action/id route has no default controller.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace RelatorioIntegracao
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new RazorViewEngine());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional },
                new[] { "RelatorioIntegracao.Controllers" });
        }
    }
}
