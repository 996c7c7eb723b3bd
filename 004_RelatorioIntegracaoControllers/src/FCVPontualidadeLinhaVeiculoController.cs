/*
 * Serves a report of punctuality by line and vehicle. Index builds the parameter screen, GetData
 * renders the report body, ExportExcel and ExportPdf return generated files as JSON, and GetLinhas
 * returns the line options as JSON. Each action builds a Filtro from its arguments, picks a
 * database context from mysql and firebird, and hands both to a new
 * FCVPontualidadeLinhaVeiculoService. Index and GetData also copy the caller's display settings
 * onto the model and add the addresses of this controller's other actions, read from an
 * AppSettings entry, so the page can call back here. Every action logs its exceptions instead of
 * letting them propagate.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{   
    /// <summary>
    /// The controller holds no fields; each action opens its own context and service from its own
    /// arguments.
    /// </summary>
    public class FCVPontualidadeLinhaVeiculoController : Controller
    {
        /// <summary>
        /// Entry point for the parameter screen: filtros arrives as an already serialized filter
        /// string for the Filtro constructor, while the display arguments are only copied onto the
        /// model.
        /// </summary>
        public ActionResult Index(string id = "",int? width = null, int? height = null,string firebird = "", string mysql = "", string filtros = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                var filtro = new Filtro(filtros);
                // The empresas filter is added only for a non-empty value, and its text is
                // HTML-decoded first, so an entity-encoded list reaches the filter in plain form.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                System.Data.Entity.DbContext contexto;
                var ctx = new ContextConfigService();

                // The context has a fixed precedence: MySQL wins over Firebird, and a value counts
                // only if something other than commas remains, so mysql = ",," counts as absent;
                // if both are blank, the "ConnectionEntity" context is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = ctx.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = ctx.ConfigFirebird(firebird); 
                else
                        contexto = new ContextEntity("ConnectionEntity");
                var fcvPontualidadeLinhaVeiculoService = new FCVPontualidadeLinhaVeiculoService(contexto, filtro);
                // The assignments below are applied on top of whatever model GetParams returns for
                // this filter and context.
                var viewModel = fcvPontualidadeLinhaVeiculoService.GetParams();

                // This must run before the lookups below, because every address there is keyed by
                // Util.GetRequisicaoInterna; only "1" after trimming and lowercasing turns it on,
                // so " 1 " does and "true" does not, and a null value throws into the catch.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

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
                viewModel.Title = "FCV Pontualidade por Linha e Veículo";
                viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                viewModel.Position = Position;
                viewModel.Requisicao = Util.GetRequisicaoInterna;
                // The setting and the path are joined with no separator, so the setting must end
                // in "/" for the path to follow it; if the key is missing, the null setting joins
                // as empty and a relative "FCVPontualidadeLinhaVeiculo/ExportPdf" results.
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/ExportPdf";

                // These entries give the view the addresses of the Excel export, the data partial
                // and the line list of this same controller.
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/ExportExcel");
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/GetData");
                viewModel.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVPontualidadeLinhaVeiculo/GetLinhas");

                // Only the parameters are rendered here; the report body is produced by GetData.
                return View("Params", viewModel);
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad connection argument, is logged and shown as the _404
                // error view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Renders the report body; unlike Index, it rebuilds the filter from individual arguments
        /// rather than from a serialized string.
        /// </summary>
        public ActionResult GetData(string id = "",int? width = null, int? height = null, string firebird = "",string mysql = "", string titulo = "", string fontColor = "",
            string backgroundColor = "", string Empresas = "",string Position = "",string datainicio = "", string datafim = "", string veiculos = "",string linhas = "",
            string requisicao = "")
        {
            try
            {
                // The value Util.Requisicao returns becomes the AppSettings key for every address
                // below and is also echoed on the model.
                requisicao = Util.Requisicao(requisicao);
                Filtro filtros = new Filtro();
                
                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // The dates go in as a pair with the "entre" operator and veiculos and linhas as
                // lists; these three are added even when empty, unlike empresas.
                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                filtros.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtros.AddFiltro("linhas", linhas, string.Empty, "lista", "");

                // The filter is serialized here and stored on the model, so the rendered partial
                // carries this request's filters as text.
                string strfiltro = filtros.ToString();

                System.Data.Entity.DbContext contexto;
                var ctx = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = ctx.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = ctx.ConfigFirebird(firebird);
                    else
                        contexto = new ContextEntity("ConnectionEntity");

                var fcvPontualidadeLinhaVeiculoService = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);
                // A missing width reaches the service as 0.
                fcvPontualidadeLinhaVeiculoService.setTotalWidth(width ?? 0);

                var dados = fcvPontualidadeLinhaVeiculoService.GetData(false);

                // When the service yields no data, the action returns null, which MVC sends as an
                // empty response instead of the partial.
                if (dados != null)
                {
                    dados.id = id;
                    dados.width = width;
                    dados.height = height;
                    dados.firebird = firebird;
                    dados.mysql = mysql;
                    dados.filtros = strfiltro;
                    dados.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    dados.DashboardTitle = titulo;
                    dados.FontColor = fontColor;
                    dados.BackgroundColor = backgroundColor;
                    dados.Title = "FCV Pontualidade por Linha e Veículo";
                    dados.Empresas = HttpUtility.HtmlDecode(Empresas);
                    dados.Position = Position;
                    dados.Requisicao = requisicao;
                    dados.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "FCVPontualidadeLinhaVeiculo/ExportPdf";
                    dados.ServerAddress = WebConfigurationManager.AppSettings[requisicao];

                    dados.dados.Add("ViewAddressExcel",
                        WebConfigurationManager.AppSettings[requisicao] + "FCVPontualidadeLinhaVeiculo/ExportExcel");
                    dados.dados.Add("ViewAddressData",
                        WebConfigurationManager.AppSettings[requisicao] + "FCVPontualidadeLinhaVeiculo/GetData");
                    dados.dados.Add("ViewAddressLinhas",
                        WebConfigurationManager.AppSettings[requisicao] + "FCVPontualidadeLinhaVeiculo/GetLinhas");

                    // PartialView applies no layout, so only the report markup is returned.
                    return PartialView("Index", dados);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns GenerateExcel's result as JSON, with the filter and context built as in GetData;
        /// AllowGet lets a plain GET fetch it.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "",string mysql = "", string datainicio = "",string datafim = "",string veiculos = "",string linhas = "", string requisicao = "", string Empresas = "")
        {
            try
            {
                var filtros = new Filtro();
                
                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                filtros.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtros.AddFiltro("linhas", linhas, string.Empty, "lista", "");

                System.Data.Entity.DbContext contexto;
                var ctx = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = ctx.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = ctx.ConfigFirebird(firebird);
                    else
                        contexto = new ContextEntity("ConnectionEntity");

                var fcvPontualidadeLinhaVeiculoService = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);

                return new JsonResult { Data = fcvPontualidadeLinhaVeiculoService.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex); 
                // On failure the exception is logged and the caller gets a null result, which MVC
                // sends as an empty response.
                return null;
            }
        }

        /// <summary>
        /// Builds its filter and context exactly as ExportExcel does, so both exports cover the
        /// same rows only while the two stay in step.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string veiculos = "", string linhas = "",string requisicao = "",string Empresas = "")
        {
            try
            {
                var filtros = new Filtro();
                
                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                filtros.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                filtros.AddFiltro("linhas", linhas, string.Empty, "lista", "");

                System.Data.Entity.DbContext contexto;
                var ctx = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = ctx.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = ctx.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");
                
                var fcvPontualidadeLinhaVeiculoService = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);
                return new JsonResult { Data = fcvPontualidadeLinhaVeiculoService.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex); 
                return null;
            }
        }

        /// <summary>
        /// Returns the line options as JSON for the given companies, period and vehicles.
        /// </summary>
        public JsonResult GetLinhas(string firebird = "",string mysql = "", string Empresas = "", string datainicio = "",string datafim = "",string veiculos = "", string linhas = "")
        {

            try
            {
                Filtro filtros = new Filtro();
                
                if (!string.IsNullOrEmpty(Empresas))
                    filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                filtros.AddFiltro("data", datainicio, datafim, "entre", "");
                // No linhas filter is added here, so the list is not narrowed by lines already
                // chosen; veiculos gets null instead of string.Empty as its second value.
                filtros.AddFiltro("veiculos", veiculos, null, "lista", "");

                System.Data.Entity.DbContext contexto;
                var ctx = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = ctx.ConfigMySql(mysql);
                else
                    if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = ctx.ConfigFirebird(firebird);
                    else
                        contexto = new ContextEntity("ConnectionEntity");

                var fcvPontualidadeLinhaVeiculoService = new FCVPontualidadeLinhaVeiculoService(contexto, filtros);

                // Whatever LoadLinhas returns is serialized as is, and AllowGet permits a plain
                // GET.
                return Json(fcvPontualidadeLinhaVeiculoService.LoadLinhas(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }


}
