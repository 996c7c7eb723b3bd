/*
 * Serves the digital tachograph report. A single Index action either renders the full report or,
 * when an id is given, returns whatever ActionResult TacografoDigitalService.GetFilter produces.
 * ExportPdf rebuilds the filter from the serialized filtros and returns the PDF result as JSON.
 * The database is MySQL if mysql holds more than commas, then Firebird by the same test on
 * firebird, then the ContextEntity named "ConnectionEntity".
 */
#region

using System;
using System.Data;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System.Data.Entity;
#endregion

namespace RelatorioIntegracao.Controllers
{
    public class TacografoDigitalController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "",string Position="",string requisicaointerna="", string Empresas = "")
        {
            try
            {
                // Set before the branch on id, so it applies whichever path runs and precedes the
                // address lookups below. Only "1" after trimming and lowercasing gives true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    IBaseViewModel viewModel;
                    var filtro = new Filtro(filtros);
                    // Empresas enters the filter as received, without HTML decoding.
                    if (!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    
                    DbContext context;
                    var contextConfig = new ContextConfigService();
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = contextConfig.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = contextConfig.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                    var service = new TacografoDigitalService(context, filtro);
                    // Width (0 when absent) and Position, as the graph id, are handed to the
                    // service before GetData is called.
                    service.setTotalWidth(width ?? 0);
                    service.setGraphID(Position);
                    viewModel = service.GetData(false);
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    // ViewAddress points at this controller's ExportPdf action.
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TacografoDigital/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Empresas = Empresas;
                    return View("Index", viewModel);
                }
                else
                {
                    // With an id, no view model is built: the same filter and context setup feeds
                    // GetFilter, and its result is returned directly as the response.
                    var filtro = new Filtro(filtros);
                    if (!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                    DbContext context;
                    var contextConfig = new ContextConfigService();
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = contextConfig.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = contextConfig.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                    var service = new TacografoDigitalService(context, filtro);
                    return service.GetFilter();
                }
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
                // URL-decoded first, then HTML-decoded, before Filtro parses it.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));
                // Only &quot; is replaced here: &quot;A&quot; becomes A wrapped in literal double
                // quotes, and other entities stay as they are.
                if (!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");

                DbContext context;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new TacografoDigitalService(context, filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A failure is logged and the null return yields an empty response.
                return null;
            }
        }
    }
}
