/*
 * Serves the monthly tasks chart by wrapping a Repository<Tarefas> in TarefasMensaisService. The
 * filter comes from the filtros string, and the DbContext is chosen from the mysql and firebird
 * values. Index renders the chart when id is empty and otherwise returns GetFilter from a service
 * built without a repository. Detalhamento adds the clicked month and legend entry to the filter
 * and renders the drill-down view. ExportPdf takes the firebird, mysql and filtros values that
 * Index copies to the view model and returns GeneratePDF's output as JSON. Each action logs any
 * exception through Logger.Error.
 */
using System;
using System.Data.Entity;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Components;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Dado da consulta -
    /// </summary>
    public class TarefasMensaisController : Controller
    {
        #region Index

        /// <summary>
        /// Método de consulta
        /// </summary>
        /// <param name="id">The id.</param>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Position = "", string requisicaointerna="")
        {
            try
            {
                // Util keeps this flag, and Util.GetRequisicaoInterna later returns the
                // AppSettings key used for both addresses, so it must be set first. Only "1",
                // ignoring case and spaces, makes it true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // An empty id means render the chart. A non-empty id goes to the else branch and
                // returns GetFilter instead.
                if (string.IsNullOrEmpty(id))
                {
                    var filtro = new Filtro(filtros);

                    // No filter values gives an empty JsonResult that allows GET, and no view is
                    // rendered.
                    if(!filtro.ContemValores())return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    //Realiza a troca de conexão

                    var service = new ContextConfigService();
                    DbContext contexto;

                    // The emptiness test ignores commas: mysql ",," counts as empty, so firebird
                    // is tried, then ContextEntity. The original strings reach ConfigMySql and
                    // ConfigFirebird.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        contexto = service.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        contexto = service.ConfigFirebird(firebird);
                    else 
                        contexto = new ContextEntity();
                
                    // The service gets one repository over the chosen context plus the parsed
                    // filter.
                    Services servico = new TarefasMensaisService(new Repository<Tarefas>(contexto), filtro);
                    // A null width is sent as 0. Both setters are called before GetData.
                    servico.setTotalWidth(width ?? 0);
                    servico.setGraphID(Position);

                    IBaseViewModel viewModel = servico.GetData();

                    // These fields echo the request, including the firebird, mysql and filtros
                    // values ExportPdf accepts.
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    // The export address is the AppSettings server address, selected by the Util
                    // flag, plus this controller's ExportPdf route.
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TarefasMensais/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;

                    return View("Index", viewModel);
                }
                else
                {
                    var service = new TarefasMensaisService();
                    return service.GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                // An exception from either branch is logged, and the shared 404 error view is
                // rendered.
                return View("../Error/_404");
            }
        }
        #endregion
        #region Detalhamento

        /// <summary>
        /// Detalhamentoes the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public ActionResult Detalhamento(string id = "", string filtros = "", string eixoX = "", string eixoY = "", string legenda = "")
        {
            try
            {

                var filtro = new Filtro(filtros);
                if (!filtro.ContemValores()) return new JsonResult {JsonRequestBehavior = JsonRequestBehavior.AllowGet};

                // There are no firebird or mysql parameters here, so the drill-down always queries
                // a new ContextEntity.
                DbContext contexto = new ContextEntity();
                
                // These entries are added after the ContemValores test, so that test sees only
                // filtros. eixoX becomes "mes" and legenda becomes "nomeStatus", both of kind
                // "igual".
                filtro.AddFiltro("mes", eixoX, string.Empty, "igual");
                filtro.AddFiltro("nomeStatus", legenda, string.Empty, "igual");

                Services servico = new TarefasMensaisService(new Repository<Tarefas>(contexto),filtro);
                IBaseViewModel viewModel = servico.GetDataDetalhamento();

                viewModel.id = id;
                viewModel.filtros = filtros;
                // The Util flag is not set in this action, so the key is whatever value Util last
                // held.
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                return View("Detalhamento", viewModel);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                return View("../Error/_404");
            }
        }
        #endregion

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // filtros is URL-decoded and then HTML-decoded before parsing, while Index parses
                // it raw; there is no ContemValores test here.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                var service = new ContextConfigService();
                System.Data.Entity.DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = service.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = service.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity();

                Services servico = new TarefasMensaisService(new Repository<Tarefas>(contexto), filtro);

                // No width or graph id is set before GeneratePDF, whose result becomes the JSON
                // Data.
                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // The exception is logged and null is returned, which MVC emits as an empty
                // response.
                return null;
            }
        }
    }
}
