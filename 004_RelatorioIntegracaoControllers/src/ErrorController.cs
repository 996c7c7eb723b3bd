/*
 * Renders the general error view and the _404 view that the report controllers return on failure.
 */
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers {

    public class ErrorController : Controller {
        public ActionResult Index() {
            return View();
        }

        public ActionResult _404() {
            return View();
        }
    }

}
