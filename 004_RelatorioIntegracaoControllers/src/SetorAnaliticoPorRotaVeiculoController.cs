/*
 * Serves the per-vehicle route-sector analytic report through Index (parameter page), GetData
 * (result partial view) and ExportExcel (spreadsheet as JSON). Each action picks its database the
 * same way. It uses MySQL when mysql holds anything besides commas, then Firebird under the same
 * test on firebird, and otherwise the ContextEntity named "ConnectionEntity". GetData and
 * ExportExcel rebuild the Filtro from identically named individual arguments, so the same
 * arguments yield the same filter in both. Index writes Util.SetRequisicaoInterna. GetData instead
 * takes its AppSettings key from Util.Requisicao applied to its own requisicao argument.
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
    public class SetorAnaliticoPorRotaVeiculoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null,int? height = null,string firebird = "",string mysql = "",string filtros = "",string titulo = "",string fontColor = "",string backgroundColor = "", string Empresas = "",string Position = "", string requisicaointerna = "")
        {
            try
            {
                var filtro = new Filtro(filtros);
                // Empresas is HTML-decoded before becoming a "lista" filter and is skipped when
                // null or empty.
                if (!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista","");
                // The "data" entry is added on every call with empty bounds and the "mes" kind,
                // whatever filtros contained.
                filtro.AddFiltro("data",string.Empty,string.Empty,"mes","");
                DbContext context;

                var contextConfig = new ContextConfigService();
                // Commas are stripped only for the emptiness test: "," or ",," count as empty and
                // fall through to Firebird, while ConfigMySql receives the unmodified string.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                
                var service = new SetorAnaliticoPorRotaVeiculoService(context, filtro);
                var viewModel = service.GetParams();
                // True only for "1" after trimming and lowercasing. The key chosen here drives the
                // AppSettings lookups below and is stored in the view model as Requisicao.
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
                viewModel.Title = "Rotas Analítico por Veículo";
                viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                viewModel.Position = Position;
                viewModel.Requisicao = Util.GetRequisicaoInterna;
                // In this controller the Excel address goes into ViewAddress, while the data
                // address goes into dados.
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "SetorAnaliticoPorRotaVeiculo/ExportExcel";
                
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "SetorAnaliticoPorRotaVeiculo/GetData");
                return View("Params", viewModel);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }
        public ActionResult GetData(string id = "", int? width = null, int? height = null,string firebird = "",string mysql = "",string titulo = "",string fontColor = "",string backgroundColor = "",string Empresas = "",string Position = "",string tipo = "",string datainicio = "",string datafim = "",string tipodata = "",string horainicio = "",string horafim = "",string diaSemana = "",string agrupamento = "",string requisicao = "",float? variacao = null,string tpVariacao = "",float? media = null,string tpMedia = "",string operacoes = "",string setores = "",string veiculos = "")
        {
            try
            {
                // The returned value, not Util.GetRequisicaoInterna, is the AppSettings key for
                // ServerAddress, ViewAddress and Requisicao below.
                requisicao = Util.Requisicao(requisicao);
                IBaseViewModel viewModel;
                var filtro = new Filtro();
                if (!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // tipodata becomes the kind of the date filter, with datainicio and datafim as its
                // two bounds. operacoes, setores and veiculos follow as "lista" entries, even when
                // empty.
                filtro.AddFiltro("data",datainicio,datafim,tipodata,"");
                filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista", "");
                filtro.AddFiltro("setores", setores, string.Empty, "lista", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");

                // Serialized before the service runs, so the view model carries exactly the filter
                // built from these arguments.
                var filtros = filtro.ToString();
                DbContext context;

                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new SetorAnaliticoPorRotaVeiculoService(context, filtro);
                // A missing width is passed as 0, and it is set before GetData is called.
                service.setTotalWidth(width ?? 0);
                viewModel = service.GetData(false);
                // When the service yields no view model the action returns null, which MVC runs as
                // an empty result.
                if (viewModel != null)
                {
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Title = "Rotas Analítico por Veículo";
                    viewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                    viewModel.Position = Position;
                    viewModel.Requisicao = requisicao;
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "SetorAnaliticoPorRotaVeiculo/ExportExcel";
                    return PartialView("Index", viewModel);
                }
                return null;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the filter exactly as GetData does, from individual arguments rather than from
        /// a serialized filtros string.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string requisicao = "", float? variacao = null, string tpVariacao = "", float? media = null, string tpMedia = "", string operacoes = "", string setores = "", string veiculos = "", string Empresas = "")
        {
            try
            {
                
                var filtro = new Filtro();
                if (!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                filtro.AddFiltro("data", datainicio, datafim, tipodata,"");
                filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista", "");
                filtro.AddFiltro("setores", setores, string.Empty, "lista", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                DbContext context;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                var service = new SetorAnaliticoPorRotaVeiculoService(context, filtro);
                // The spreadsheet result is returned as JSON with GET allowed; on failure the null
                // return below gives an empty response.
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
