/*
 * Serves the "Contestação Analítico" report through ASP.NET MVC actions that share one path. Each
 * action turns query-string arguments into a Filtro, chooses a DbContext from the mysql or
 * firebird argument or the named ConnectionEntity connection, and passes both to a new
 * ContestacaoAnaliticoService. Index renders the Params view carrying the data, Excel and PDF
 * endpoint URLs. GetData renders the chart through the Index partial, and the export actions
 * return the service's generated output as JSON. Exceptions are logged: view actions then render
 * the _404 view, and JSON actions return null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class ContestacaoAnaliticoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Unlike the consumption Index, no default date filter is added; only the
                // serialized filtros and the optional company list are applied.
                var filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");


                DbContext context;
                var configService = new ContextConfigService();
                // mysql takes precedence over firebird, and a value made only of commas counts as
                // absent; with neither, the named ConnectionEntity connection is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                var service = new ContestacaoAnaliticoService(context, filtro);
                IBaseViewModel dadosGrafico = service.GetParams();

                // This must be set before the Util.GetRequisicaoInterna reads below, which pick
                // the appSettings base address. Only "1", after trimming and lower-casing, makes
                // it true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                dadosGrafico.id = id;
                dadosGrafico.width = width;
                dadosGrafico.height = height;
                dadosGrafico.firebird = firebird;
                dadosGrafico.mysql = mysql;
                dadosGrafico.filtros = filtros;
                dadosGrafico.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                dadosGrafico.DashboardTitle = titulo;
                dadosGrafico.FontColor = fontColor;
                dadosGrafico.BackgroundColor = backgroundColor;
                dadosGrafico.Title = "Contestação Analítico";
                dadosGrafico.Empresas = HttpUtility.HtmlDecode(Empresas);
                dadosGrafico.Position = Position;
                dadosGrafico.Requisicao = Util.GetRequisicaoInterna;
                // Only the PDF, Excel and data endpoints are published; this report has no
                // option-list endpoints.
                dadosGrafico.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoAnalitico/ExportPdf";
                dadosGrafico.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoAnalitico/ExportExcel");
                dadosGrafico.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoAnalitico/GetData");

                return View("Params", dadosGrafico);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the filters from individual arguments and sizes the service to the given width,
        /// using 0 when width is null. It renders the GetData(false) result through the Index
        /// partial after adding display settings and export URLs. A null result gives an empty
        /// response, and exceptions are logged before the _404 view is rendered.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "",
                                    string empresasRelatorio = "", string tipoAvaliacao = "", string setores = "", string requisicao = "")
        {
            try
            {
                // The mapped requisicao becomes the appSettings key for the server and export
                // addresses, so this runs before any lookup.
                requisicao = Util.Requisicao(requisicao);
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // The date range is always compared with entre here, since this report takes no
                // tipodata argument.
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                filtro.AddFiltro("tipoAvaliacao", tipoAvaliacao, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");

                // The string form is stored in dadosGrafico.filtros, matching the filtros argument
                // that Index parses back.
                var filtros = filtro.ToString();
                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                var service = new ContestacaoAnaliticoService(context, filtro);
                service.setTotalWidth(width ?? 0);
                IBaseViewModel dadosGrafico = service.GetData(false);
                if (dadosGrafico != null)
                {
                    dadosGrafico.id = id;
                    dadosGrafico.width = width;
                    dadosGrafico.height = height;
                    dadosGrafico.firebird = firebird;
                    dadosGrafico.mysql = mysql;
                    dadosGrafico.filtros = filtros;
                    dadosGrafico.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    dadosGrafico.DashboardTitle = titulo;
                    dadosGrafico.FontColor = fontColor;
                    dadosGrafico.BackgroundColor = backgroundColor;
                    dadosGrafico.Title = "Contestação Analítico";
                    dadosGrafico.Empresas = HttpUtility.HtmlDecode(Empresas);
                    dadosGrafico.Position = Position;
                    dadosGrafico.Requisicao = requisicao;
                    dadosGrafico.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ContestacaoAnalitico/ExportPdf";
                    dadosGrafico.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    dadosGrafico.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ContestacaoAnalitico/ExportExcel");

                    return PartialView("Index", dadosGrafico);
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
        /// <summary>
        /// Uses the same filters as GetData plus a login filter compared with igual. Only the date
        /// filter gets a label ("Período"), while login receives an empty fifth argument. The
        /// result of GenerateExcel is returned as GET-allowed JSON, or null when anything throws.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string tipoAvaliacao = "",
            string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filtro.AddFiltro("data", datainicio, datafim, "entre", "Período");
                filtro.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                filtro.AddFiltro("tipoAvaliacao", tipoAvaliacao, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");
                // The login filter is added even when login is empty; only the company filter is
                // skipped on empty input.
                filtro.AddFiltro("login", login, string.Empty, "igual", "");

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                ContestacaoAnaliticoService service = new ContestacaoAnaliticoService(context, filtro);
                return new JsonResult
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Mirrors ExportExcel but gives the date filter no label, and returns the result of
        /// GeneratePDF as GET-allowed JSON, or null after logging an exception.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string tipoAvaliacao = "",
                                    string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                filtro.AddFiltro("tipoAvaliacao", tipoAvaliacao, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");
                filtro.AddFiltro("login", login, string.Empty, "igual", "");

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                ContestacaoAnaliticoService service = new ContestacaoAnaliticoService(context, filtro);
                return new JsonResult
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
