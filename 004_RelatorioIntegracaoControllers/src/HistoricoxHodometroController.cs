/*
 * Serves the Historico x Hodometro report. Index renders the parameter view, GetVeiculos returns
 * vehicles for the chosen filters, and GetData renders the report partial. ExportPdf and
 * ExportExcel wrap the service's generated output in JSON. Every action turns its arguments into a
 * Filtro and picks a DbContext from the mysql or firebird connection arguments, or from the named
 * default. It then hands both to a new HistoricoxHodometroService. The rendered views receive the
 * addresses of the other actions, built from an app setting chosen by the internal-request flag.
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
    /// <summary>
    /// Keeps no state of its own. Each action builds its own context and service per request and
    /// logs failures through Logger instead of letting them reach the client.
    /// </summary>
    public class HistoricoxHodometroController : Controller
    {
        /// <summary>
        ///     Action inicial do Historico x Hodometro
        /// </summary>
        /// <param name="id">Id da Div aonde o relatório será renderizado</param>
        /// <param name="width">Largura máxima do relatório</param>
        /// <param name="height">Altura máxima do relatório</param>
        /// <param name="firebird">String de conexão com o banco de dados.</param>
        /// <param name="filtros">Lista de Filtros a serem inseridos na Where Query do Relatório</param>
        /// <param name="titulo">Titulo do relatório no Dashboard</param>
        /// <param name="fontColor">Representa a mesma informação que a propridade CSS Color</param>
        /// <param name="backgroundColor">Representa a mesma informação que a propridade CSS Background-Color</param>
        /// <param name="Position">Posição na tela de inicialização do relatório</param>
        /// <param name="requisicaointerna">Verifica se o relatório está sendo requisitado pelo Dashboard</param>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
           string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", 
            string Position="", string requisicaointerna = "")
        {
            try
            {
                // Here filtros is parsed as given, while the export actions URL-decode and
                // HTML-decode it first. The Empresas list is HTML-decoded before it is added as a
                // list filter.
                var filter = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas),string.Empty,"lista", "");

                DbContext ctx;
                var config = new ContextConfigService();
                // A non-empty mysql wins, then firebird, then the ConnectionEntity entry. Commas
                // are stripped before the emptiness test, so a value such as "," becomes "" and
                // falls through to the next option.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                var relatorioHistoricoxHodometroService = new HistoricoxHodometroService(ctx, filter);
                // GetParams builds the parameter view model from the filter. The fields assigned
                // after this call carry this request's values into the view.
                var viewModel = relatorioHistoricoxHodometroService.GetParams();
                // Must run before the AppSettings lookups below, because Util.GetRequisicaoInterna
                // supplies the setting key for every address built here. Only "1" after trimming
                // and lowercasing turns the flag on, so " 1 " does and "true" does not.
                Util.SetRequisicaoInterna = (requisicaointerna.Trim().ToLower().Equals("1"));
                
                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtros;
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                viewModel.Title = "Historico x Hodometro";
                viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                viewModel.Position = Position;
                viewModel.Requisicao = Util.GetRequisicaoInterna;
                // Each address is the configured base plus the controller and action path.
                // ViewAddress holds the PDF export, and the Excel, data and vehicle addresses go
                // into dados under fixed keys.
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/ExportPdf";
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/ExportExcel");
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/GetData");
                viewModel.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/GetVeiculos");

                // Renders the Params view rather than Index, which is the partial that GetData
                // returns.
                return View("Params", viewModel);
            }
            catch (Exception err)
            {
                // Any failure, including one while opening the connection, is logged and answered
                // with the 404 error view instead of an exception.
                Logger.Error(err);
                return View("../Error/_404");
            }
        }

        /// <summary>
        ///     Método utilizado para exportar para PDF
        /// </summary>
        /// <param name="firebird">String de conexão</param>
        /// <param name="filtros">Lista de Filtros pré-definidos da Url</param>
        /// <param name="Empresas">Lista de empresas passadas pelo personalizado</param>
        /// <param name="datainicio">Data Inicio pós custom.aspx</param>
        /// <param name="datafim">Data Fim pós custom.aspx</param>
        /// <param name="veiculos">Array de Veiculos do chart</param>
        public JsonResult ExportPdf(string firebird = "" ,string mysql = "", string filtros = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                // filtros is URL-decoded first and then HTML-decoded, so entities that survive URL
                // decoding are also turned back into characters before parsing.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // Only &quot; is restored to a double quote in Empresas here, whereas Index
                // HTML-decodes the whole value.
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                // The date range and the vehicle list are added even when their arguments are
                // empty, leaving Filtro to decide what empty values mean.
                filter.AddFiltro("data", datainicio, datafim, "entre", "");
                filter.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");

                DbContext ctx;
                var config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                // The service receives the context and the finished filter. GeneratePDF's result
                // becomes the JSON Data, and AllowGet lets the action answer GET requests.
                Services relatorioHistHodService = new HistoricoxHodometroService(ctx, filter);
                return new JsonResult {Data = relatorioHistHodService.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet};
            }
            catch (Exception err)
            {
                // After logging, null is returned, so the caller gets an empty response rather
                // than an error view.
                Logger.Error(err);
                return null;
            }
        }

        /// <summary>
        /// Mirrors ExportPdf step for step, differing only in calling GenerateExcel.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                filter.AddFiltro("data", datainicio, datafim, "entre", "");
                filter.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");

                DbContext ctx;
                var config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                Services relatorioHistHodService = new HistoricoxHodometroService(ctx, filter);
                return new JsonResult { Data = relatorioHistHodService.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet};
            }
            catch (Exception err)
            {
                Logger.Error(err);
                return null;
            }
        }

        /// <summary>
        /// Returns vehicles matching the companies, vehicle type and date range. The operation,
        /// control group and macro sector lists narrow the result further when present.
        /// </summary>
        public JsonResult GetVeiculos(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "", string datafim = "", string tipo_veiculo = "", string operacoes = "", string grupodecontrole = "", string macrosetor = "")
        {
            try
            {
                // Starts from an empty Filtro because there is no filtros argument, so only the
                // arguments below shape the query.
                var filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // tipo_veiculo is added unconditionally with null as its second value, and the
                // same string is also passed to LoadVeiculos below.
                filter.AddFiltro("tipo_veiculo", tipo_veiculo, null, "lista", "");
                filter.AddFiltro("data", datainicio, datafim, "entre", "");
                // An empty JSON array "[]" counts as no operations and adds no filter. Otherwise
                // &quot; entities are turned back into quotes before the list is added, as for the
                // two lists that follow.
                if (!string.IsNullOrEmpty(operacoes) && !operacoes.Equals("[]")) { operacoes = operacoes.Replace("&quot;", "\""); filter.AddFiltro("operacoes", operacoes, string.Empty, "lista", "");}
                if (!string.IsNullOrEmpty(grupodecontrole)) { grupodecontrole = grupodecontrole.Replace("&quot;", "\""); filter.AddFiltro("grupodecontrole", grupodecontrole, string.Empty, "lista", "");}
                if (!string.IsNullOrEmpty(macrosetor)) { macrosetor = macrosetor.Replace("&quot;", "\""); filter.AddFiltro("macrosetor", macrosetor, string.Empty, "lista", "");}

                DbContext ctx;
                var config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                var relatorioHistHodService = new HistoricoxHodometroService(ctx, filter);

                // Json serializes the vehicle list; on any exception the catch below logs it and
                // returns null.
                return Json(relatorioHistHodService.LoadVeiculos(tipo_veiculo), JsonRequestBehavior.AllowGet);
            }
            catch (Exception err)
            {
                Logger.Error(err);
                return null;
            }
        }

        /// <summary>
        ///     Método para consumir o serviço e retornar os dados do relatorio apartir do Dashboard
        /// </summary>
        /// <param name="id">Id da Div aonde o relatório será renderizado</param>
        /// <param name="width">Largura máxima do relatório</param>
        /// <param name="height">Altura máxima do relatório</param>
        /// <param name="firebird">String de conexão com o banco de dados.</param>
        /// <param name="titulo">Titulo do relatório no Dashboard</param>
        /// <param name="fontColor">Representa a mesma informação que a propridade CSS Color</param>
        /// <param name="backgroundColor">Representa a mesma informação que a propridade CSS Background-Color</param>
        /// <param name="Position">Posição na tela de inicialização do relatório</param>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position= "",
            string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "")
        {
            try
            {
                // Util.Requisicao maps the incoming requisicao to the AppSettings key for this
                // response, instead of using the value Index sets through
                // Util.SetRequisicaoInterna.
                requisicao = Util.Requisicao(requisicao);
                IBaseViewModel viewModel;     
                        
                var filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                filter.AddFiltro("data", datainicio, datafim, "entre", "");
                filter.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                // The filter is serialized back to a string, and this string, not a filtros
                // argument, is what the view model carries as filtros.
                string filters = filter.ToString();
                
                DbContext ctx;
                var config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = config.ConfigFirebird(firebird);
                else ctx = new ContextEntity("ConnectionEntity");

                var relatorioHistHodService = new HistoricoxHodometroService(ctx, filter);
                // A missing width is passed to the service as 0.
                relatorioHistHodService.setTotalWidth(width ?? 0);
                // If GetData(false) returns null, the action returns null and nothing is rendered.
                viewModel = relatorioHistHodService.GetData(false);

                if (viewModel != null)
                {
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filters;
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Title = "Historico x Hodometro";
                    viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                    viewModel.Position = Position;
                    viewModel.Requisicao = requisicao;
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometro/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometro/ExportExcel");
                    viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometro/GetData");
                    viewModel.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometro/GetVeiculos");

                    // Returns the Index partial, meant for the div named by id.
                    return PartialView("Index", viewModel);
                }
                return null;
            }
            catch (Exception err)
            {
                Logger.Error(err);
                return View("../Error/_404");
            }
        }
    }
}
