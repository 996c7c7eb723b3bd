/*
 * Serves the Ultima Parada report to the dashboard. Index either renders the report or, when an id
 * is given, returns the service's filter result, while ExportPdf and ExportExcel wrap the
 * generated output in JSON. Each data path builds a Filtro and picks a DbContext from the mysql or
 * firebird arguments or the ConnectionEntity default. It then wraps the context in a Repository of
 * VeiculosUltimaParada for a new UltimaParadaService. Failures are logged and answered with the
 * error view or null.
 */
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Interfaces.Repository;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class UltimaParadaController : Controller
    {
        /// <summary>
        /// Action que trata o atendimento ao Dashboard
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string filtros = "", string titulo = "", string fontColor = "",
            string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Set first because every AppSettings lookup in the report branch reads its key
                // through Util.GetRequisicaoInterna. Only "1" after trimming and lowercasing
                // enables the flag.
                Util.SetRequisicaoInterna = (requisicaointerna.Trim().ToLower().Equals("1"));

                // An empty id selects the report itself. Any other id asks the service for its
                // filter result without opening a database context.
                if (string.IsNullOrEmpty(id))
                {
                    var filter = new Filtro(filtros);

                    // With no filter values the action returns a JsonResult without Data and never
                    // touches the database.
                    if (!filter.ContemValores())
                    {
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }

                    // Empresas is added as given, with no HTML decoding or &quot; replacement,
                    // unlike the export actions.
                    if (!string.IsNullOrEmpty(Empresas))
                        filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                    DbContext ctx;
                    var config = new ContextConfigService();
                    // Same connection choice as the other actions: mysql, then firebird, then
                    // ConnectionEntity, with commas stripped before each emptiness test.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        ctx = config.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        ctx = config.ConfigFirebird(firebird);
                    else ctx = new ContextEntity("ConnectionEntity");

                    var relatorioRepo = new Repository<VeiculosUltimaParada>(ctx);
                    Services relatorioService = new UltimaParadaService(relatorioRepo, filter);
                    // If GetData(false) returned null, the assignments below would throw and the
                    // catch would render the error view.
                    IBaseViewModel viewModel = relatorioService.GetData(false);

                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    // The export addresses are the configured base plus the controller and action
                    // path. The PDF address goes in ViewAddress and the Excel one under a key in
                    // dados.
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "UltimaParada/ExportPdf";
                    viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "UltimaParada/ExportExcel");
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Title = "Relatório de Última Parada de Veículos";
                    viewModel.Empresas = Empresas;

                    return View("Index", viewModel);
                }
                else
                {
                    var filter = new Filtro(filtros);
                    if (!string.IsNullOrEmpty(Empresas))
                        filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");

                    // This constructor takes only the filter, so GetFilter runs without a
                    // repository or connection, and its ActionResult is returned directly.
                    Services relatorioService = new UltimaParadaService(filter);
                    return relatorioService.GetFilter();
                }
            }
            catch (Exception err)
            {
                Logger.Error(err);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Action que gera as imagens para serem exportadas no PDF
        /// </summary>
        public JsonResult ExportPdf(string firebird = "",string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {

                // filtros is URL-decoded and then HTML-decoded, and Empresas has only &quot;
                // restored, exactly as in ExportExcel.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");


                DbContext ctx;
                var config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                var relatorioRepo = new Repository<VeiculosUltimaParada>(ctx);
                Services ultimaParadaService = new UltimaParadaService(relatorioRepo, filter);
                // GeneratePDF's result becomes the JSON Data, with AllowGet so GET requests are
                // answered.
                return new JsonResult
                {
                    Data = ultimaParadaService.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
                
            }
            catch (Exception err)
            {
                Logger.Error(err);
                // A logged failure yields null instead of JSON.
                return null;
            }
        }

        /// <summary>
        /// Action que gera a exportação para Excel
        /// </summary>
        public JsonResult ExportExcel(string firebird = "",string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {

                // Same decoding, filter and connection steps as ExportPdf, ending in GenerateExcel
                // instead.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");


                DbContext ctx;
                var config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                var relatorioRepo = new Repository<VeiculosUltimaParada>(ctx);
                Services ultimaParadaService = new UltimaParadaService(relatorioRepo, filter);
                return new JsonResult
                {
                    Data = ultimaParadaService.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception err)
            {
                Logger.Error(err);
                return null;
            }
        }
    }
}
