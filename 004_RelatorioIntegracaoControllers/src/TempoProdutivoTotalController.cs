/*
 * Produces the total productive-time chart from TempoProdutivoTotalService, which reads
 * SetoresRealizados and TabelasRepositorio repositories built on one DbContext, and exports the
 * same data as PDF data in JSON. When id is empty, Index builds the view model; otherwise it
 * returns the service's filter result. ExportPdf decodes filtros, repeats the context choice, and
 * skips width and graph id. Both actions add a non-empty Empresas as "empresas" of kind "lista",
 * and they log exceptions via Infraestrutura.ElmahLog.Logger.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Dado da consulta -
    /// </summary>
    public class TempoProdutivoTotalController : Controller
    {
        /// <summary>
        /// Método de consulta
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas="", string requisicaointerna="", string Position="")
        {
            try
            {
                // MVC binds action parameters by name, so requisicaointerna and Position bind the
                // same way as in the other controllers despite their order here. Only "1", trimmed
                // and lower-cased, sets the Util flag true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    var f = new Filtro(filtros);

                    // The ContemValores test runs before Empresas is added, so empty filtros
                    // returns an empty JsonResult even when Empresas is given.
                    if (!f.ContemValores()) return new JsonResult {JsonRequestBehavior = JsonRequestBehavior.AllowGet};
                    // Empresas goes in raw here; ExportPdf first replaces &quot; with a double
                    // quote.
                    if (!string.IsNullOrEmpty(Empresas)) f.AddFiltro("empresas", Empresas, string.Empty, "lista");

                    //Realiza a troca de conexão
                    var service = new ContextConfigService();
                    System.Data.Entity.DbContext contexto;

                    // The comma-free copy is only the test: "," counts as empty. MySQL wins over
                    // firebird, and ContextEntity is the fallback.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        contexto = service.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        contexto = service.ConfigFirebird(firebird);
                    else
                        contexto = new ContextEntity();

                    // Both repositories use the same contexto, so both tables are read through one
                    // DbContext.
                    Services servico = new TempoProdutivoTotalService(new Repository<SetoresRealizados>(contexto),new Repository<TabelasRepositorio>(contexto),f);
                    servico.setGraphID(Position);
                    // A missing width becomes 0. Graph id and width are set before GetData.
                    servico.setTotalWidth(width ?? 0);

                    IBaseViewModel viewModel = servico.GetData();

                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    // The export address is the AppSettings server address, keyed by the Util
                    // flag, plus this controller's ExportPdf route.
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoProdutivoTotal/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;

                    return View("Index", viewModel);
                }

                // Reached for a non-empty id. There is no ContemValores test, the service has no
                // repositories, and its GetFilter result is returned.
                var filtro = new Filtro(filtros);
                if(!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                Services service2 = new TempoProdutivoTotalService(filtro);

                return service2.GetFilter();

            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);

                // Any exception is logged, and the shared 404 error view is rendered.
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // filtros is URL-decoded and then HTML-decoded, unlike Index, which parses it raw.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                // &quot; is turned back into a double quote so Empresas matches the form Index
                // receives.
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                var service = new ContextConfigService();
                System.Data.Entity.DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = service.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = service.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity();

                // No ContemValores test, width or graph id is applied before GeneratePDF.
                Services servico = new TempoProdutivoTotalService(new Repository<SetoresRealizados>(contexto), new Repository<TabelasRepositorio>(contexto), filtro);

                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                // A failure is logged and null is returned, which MVC sends as an empty response.
                return null;
            }
        }
    }
}
