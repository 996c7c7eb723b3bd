/*
 * Serves the per-minute telemetry report. Index renders the parameter page with addresses for
 * GetData, LoadSubTipo and ExportExcel, LoadSubTipo returns JSON for a given tipo, and GetData
 * renders the result partial view. ExportPdf and ExportExcel regenerate output from the serialized
 * filtros. Each action constructs TelemetriaPorMinutoService from the Filtro alone, so firebird
 * and mysql never reach the service. Empresas is cleaned differently per action. Index turns
 * &quot; into a double quote, LoadSubTipo HTML-decodes it, and GetData and both exports strip
 * &quot; entirely.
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
    public class TelemetriaPorMinutoController : Controller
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
                
                if(!String.IsNullOrEmpty(Empresas)){
                    // For &quot;7&quot; this yields "7" with quotes, whereas GetData produces 7.
                    // The modified Empresas is also what the view model keeps.
                    Empresas = Empresas.Replace("&quot;", "\"");   
                    filtro.AddFiltro("empresas", Empresas, String.Empty , "lista");
                }

                DbContext context;
                var contextConfig = new ContextConfigService();
                context = contextConfig.ConfigFirebird(firebird);
                
                var service = new TelemetriaPorMinutoService(filtro);
                var viewModel = service.GetParams();
                // True only for "1" after trimming and lowercasing, and assigned before the
                // AppSettings lookups that use it as their key.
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
                viewModel.Title = "Telemetria Por Minuto";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorMinuto/GetData");
                // The key is spelled "ViewAddresSubtipo" and the path "LoadSubtipo". MVC matches
                // action names case-insensitively, so the path still reaches LoadSubTipo, but any
                // lookup in dados must use this exact key.
                viewModel.dados.Add("ViewAddresSubtipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorMinuto/LoadSubtipo");
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorMinuto/ExportExcel");
                return View("Params", viewModel);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }
        
        public JsonResult LoadSubTipo(string firebird = "", string mysql = "", string Empresas = "", string tipo = "")
        {
            try
            {
                var filtro = new Filtro();
                // HtmlDecode turns &quot; into a double quote here, giving the same quoting as
                // Index.
                if(!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                // tipo is an "igual" entry with no second value.
                filtro.AddFiltro("tipo", tipo, null, "igual");
                var service = new TelemetriaPorMinutoService(filtro);                

                return Json(service.LoadSubTipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        public ActionResult GetData(string id = "", int? width = null,int? height = null,string firebird = "",string mysql = "",string titulo = "",string fontColor = "",string backgroundColor = "",string Empresas = "",string Position = "",int page = 0, string horaInicial = "", string horaFinal = "",string operacao ="", string tipo="",string subTipo="",string operacaoPagina="",string tipo_relatorio="",bool excessos_penalizados=false){
            try
            {
                IBaseViewModel viewModel;
                var filtro = new Filtro();
                
                // Here &quot; is removed rather than replaced, so &quot;7&quot; enters both the
                // filter and the view model as 7.
                if (!String.IsNullOrEmpty(Empresas)) {
                    Empresas = Empresas.Replace("&quot;", "");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }
                // operacao, tipo and operacaoPagina are "igual" entries and subTipo is a "lista"
                // entry. Each one is added even when empty.
                filtro.AddFiltro("operacao", operacao, null, "igual");
                filtro.AddFiltro("tipo", tipo, null, "igual");
                filtro.AddFiltro("subTipo", subTipo, null, "lista");
                filtro.AddFiltro("operacaoPagina", operacaoPagina, null, "igual");
                // A status entry is present on every call: true adds "F", while false or an absent
                // flag adds "T".
                if (excessos_penalizados)
                    filtro.AddFiltro("status", "F", null, "lista");
                else
                    filtro.AddFiltro("status", "T", null, "lista");
                // horaInicial and horaFinal become the two bounds of an "entre" date filter.
                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                // Captured as text for the view model's filtros; the export actions parse such a
                // string with new Filtro(string) after decoding it.
                var filtros = filtro.ToString();
                
                var service = new TelemetriaPorMinutoService(filtro);
                service.setTotalWidth(width ?? 0);
                // Page is assigned before GetData runs; it defaults to 0 when the request carries
                // none.
                service.page = page;
                viewModel = service.GetData(false);
                if (viewModel != null)
                {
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
                    viewModel.Title = "Telemetria Por Minuto";
                    viewModel.Empresas = Empresas;
                    viewModel.Position = Position;
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorMinuto/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                    viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorMinuto/ExportExcel"); 
                    return PartialView("Index", viewModel);
                }
                // A null view model leads to a null return, which MVC runs as an empty result.
                return null;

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
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // The filter parsed from filtros gets a further empresas entry whenever Empresas
                // is given, with &quot; stripped as in GetData.
                if(!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", ""), String.Empty , "lista");
                var service = new TelemetriaPorMinutoService(filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if(!String.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", ""), String.Empty , "lista");
                var service = new TelemetriaPorMinutoService(filtro);
                // Same decoding and Empresas handling as ExportPdf, returning GenerateExcel's
                // result as JSON with GET allowed.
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
