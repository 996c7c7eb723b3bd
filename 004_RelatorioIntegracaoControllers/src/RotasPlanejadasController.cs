/*
 * Serves the planned-routes report in three stages. Index renders the parameter page,
 * LoadSetoresRotas feeds that page a JSON list, and GetData renders the result table as a partial
 * view whose model carries the ExportPdf and ExportExcel addresses. Every action builds a Filtro
 * and opens a Firebird DbContext from the firebird argument through ContextConfigService. It then
 * hands that context's connection string to RotasPlanejadasService. Every generated address starts
 * with the AppSettings entry keyed by Util.GetRequisicaoInterna. Only Index assigns that static
 * value, so the other actions use whatever it was last set to.
 */
#region

using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;

#endregion

namespace RelatorioIntegracao.Controllers
{
    public class RotasPlanejadasController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position="", string requisicaointerna="")
        {
            try
            {
                // A non-empty id short-circuits to a JSON result with no Data, so the parameter
                // page is built only when id is empty.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }
                var filtro = new Filtro(filtros);
                var contextConfig = new ContextConfigService();
                // The connection is Firebird in every action of this controller; mysql is only
                // copied into the view model.
                DbContext context = contextConfig.ConfigFirebird(firebird);


                var service = new RotasPlanejadasService(filtro);
                var viewModel = service.GetParams(context.Database.Connection.ConnectionString, Empresas);
                // Only the text "1", after trimming and lowercasing, gives true: " 1 " gives true,
                // while "01" or "true" give false. It must be assigned before the AppSettings
                // lookups below, which use it as their key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtros;
                // If the key is missing from AppSettings the indexer returns null, and the
                // concatenations below then produce bare relative paths such as
                // "RotasPlanejadas/GetData".
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Rotas Planejadas";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                
                // No separator is inserted, so the configured base address needs its own trailing
                // slash for the action path to append correctly.
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/GetData");
                viewModel.dados.Add("ViewAddresSetoresRotas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/LoadSetoresRotas");
                return View("Params", viewModel);
            }
            catch (Exception exception)
            {
                // Any failure is logged and answered with the 404 error view instead of
                // propagating.
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the sectors/routes list as JSON for the parameter page; the filter stays empty
        /// and the setores text is passed to the service unchanged.
        /// </summary>
        public ActionResult LoadSetoresRotas(string firebird = "", string mysql = "", string Empresas = "", string setores = "")
        {
            try
            {
                var filtro = new Filtro();
                var contextConfig = new ContextConfigService();
                var service = new RotasPlanejadasService(filtro);

                DbContext context = contextConfig.ConfigFirebird(firebird);

                return Json(service.LoadSetoresRotas(context.Database.Connection.ConnectionString, setores), JsonRequestBehavior.AllowGet);
            
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                // MVC runs a null ActionResult as an empty result, so a failure reaches the caller
                // as a response with no body.
                return null;
            }
        }


        public ActionResult GetData(string id = "", int? width = null,int? height = null,string firebird = "",string mysql = "",string titulo = "",string fontColor = "",string backgroundColor = "",string Empresas = "",string Position = "",int page = 0, string setoresrotas = "")
        {
            try
            {
                var filtro = new Filtro();

                // The setoresrotas selection is the only filter, added as a "lista" entry with no
                // second value.
                filtro.AddFiltro("setoresrotas", setoresrotas, null, "lista");

                var contextConfig = new ContextConfigService();
                DbContext context = contextConfig.ConfigFirebird(firebird);

                // Page is set in the initializer so it is in place before GetData runs; the
                // default 0 applies when the request carries no page.
                var service = new RotasPlanejadasService(filtro, context.Database.Connection.ConnectionString){Page = page};
                var viewModel = service.GetData(false);
                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                // Serialized from the Filtro built here, not copied from the request, so export
                // requests receive the setoresrotas selection as a string that new Filtro(string)
                // parses.
                viewModel.filtros = filtro.ToString();
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Rotas Planejadas";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/ExportPdf";
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/ExportExcel");
                return PartialView("Index", viewModel);

            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // URL-decoding runs first and HTML-decoding second, so "%26quot%3B" becomes
                // "&quot;" and then a double quote; escapes from either layer are undone before
                // Filtro parses the text.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                var contextConfig = new ContextConfigService();
                DbContext context = contextConfig.ConfigFirebird(firebird);
                var service = new RotasPlanejadasService(filtro, context.Database.Connection.ConnectionString);
                // The PDF result is wrapped as JSON with GET allowed.
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }


        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // Same decoding and service setup as ExportPdf, returning GenerateExcel's result
                // instead.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                var contextConfig = new ContextConfigService();
                DbContext context = contextConfig.ConfigFirebird(firebird);
                var service = new RotasPlanejadasService(filtro, context.Database.Connection.ConnectionString);
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

    }
}
