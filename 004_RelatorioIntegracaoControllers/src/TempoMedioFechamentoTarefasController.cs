/*
 * Serves the average task-closing-time report over Tarefas records. Index sets the
 * internal-request flag, returns the service's filter for a non-empty id, and otherwise builds a
 * Filtro from filtros and renders the model from TempoMedioFechamentoTarefasService. Detalhamento
 * narrows the same kind of filter to one team code and renders the detail view. ExportPdf rebuilds
 * the service from decoded filters and returns its PDF output as JSON. Failures are logged, after
 * which the views fall back to the error view and the export to null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class TempoMedioFechamentoTarefasController: Controller
    {
        public ActionResult Index(string id = "", Nullable<System.Int32> width = null, Nullable<System.Int32> height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string requisicaointerna = "")
        {
            try
            {
                // Set first because the AppSettings lookups below use Util.GetRequisicaoInterna as
                // their key. Only "1", after trimming and lower-casing, enables it.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                IBaseViewModel model;
                // A non-empty id returns GetFilter from a service built without repository or
                // filter, while an empty id produces the report.
                if (string.IsNullOrEmpty(id))
                {
                    Filtro oFiltro = new Filtro(filtros);
                    // A filter with no values means an empty JSON result and no database access.
                    if (!oFiltro.ContemValores())
                        return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    DbContext context;
                    ContextConfigService oContextConfigService = new ContextConfigService();
                    // mysql wins over firebird, values made only of commas count as empty, and
                    // ConnectionEntity is the fallback.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = oContextConfigService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = oContextConfigService.ConfigFirebird(firebird);
                    else context = new ContextEntity("ConnectionEntity");
                    Services oServices = new TempoMedioFechamentoTarefasService(new Repository<Tarefas>(context), oFiltro);
                    model = oServices.GetData(false);
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoTarefas/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    // Title and colors are passed straight from the request, and no Excel address
                    // is added to dados.
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    return View("Index", model);
                }
                else
                {
                    TempoMedioFechamentoTarefasService oServices = new TempoMedioFechamentoTarefasService();
                    return oServices.GetFilter();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Detalhamento has no mysql or firebird arguments, so it always reads through the
        /// ContextEntity named ConnectionEntity.
        /// </summary>
        public ActionResult Detalhamento(string id = "", string filtros = "")
        {
            try
            {
                IBaseViewModel model;
                Filtro filtro = new Filtro(filtros);
                if (!filtro.ContemValores())
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                DbContext context = new ContextEntity("ConnectionEntity");
                // The team filter is added after the ContemValores check, so the incoming filter
                // still needs values of its own. The id becomes an "igual" match on codigo_equipe.
                filtro.AddFiltro("codigo_equipe", id, string.Empty, "igual", "");
                Services oServices = new TempoMedioFechamentoTarefasService(new Repository<Tarefas>(context), filtro);
                model = oServices.GetDataDetalhamento();
                model.id = id;
                model.filtros = filtros;
                // This action does not set the internal-request flag, so the key is whatever value
                // Util last held.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoTarefas/ExportPdf";
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                return View("Detalhamento", model);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // Decoding runs URL first, then HTML, so "%26quot%3B" becomes "&quot;" and then a
                // double quote.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                var service = new ContextConfigService();
                System.Data.Entity.DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = service.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = service.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");

                Services servico = new TempoMedioFechamentoTarefasService(new Repository<Tarefas>(contexto), filtro);

                // AllowGet is required because MVC refuses JSON responses to GET requests by
                // default.
                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
