using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web.Configuration;
using System.Web.Mvc;


namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Serves the GCEPT period report. Index returns the parameter page, GetData renders the result
    /// as a partial view, and the two exports return their output as JSON.
    /// </summary>
    public class ResultadoGCEPTController : Controller
    {
        /// <summary>
        /// Builds the report service on one data source. A non-empty mysql wins over firebird, and
        /// if neither is given the "ConnectionEntity" context is used. On any exception it logs the
        /// error and returns null.
        /// </summary>
        public Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService GetService(string mysql, string firebird, IFiltro filtro)
        {
            try
            {
                DbContext contexto;

                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                // Commas are stripped only for this test, so a value like ",,," counts as empty
                // and falls through to the next source. The untouched string is still passed to
                // the config call.
                if (!string.IsNullOrEmpty(mysql.Replace(",",""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }
                
                // All six repositories share the same contexto instance, so every query the
                // service runs goes through one context.
                return new Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService(new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.GCEPTPeriodos>(contexto),new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.TelemetriaHrom>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.AlarmesHromTelemetria>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.Motoristas> (contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.DescricaoAlarmesOperacao>(contexto) , new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.GCEPTCriterioDesempate> (contexto),  filtro);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }

            
        }

        
        /// <summary>
        /// The parameter page is built only when id is empty. Any other id gets an empty JSON
        /// result.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "")
        {

            try
            {
                Filtro filter = new Filtro(filtros);

                // The filter is completed before GetService, because the service receives it at
                // construction.
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only &quot; is turned back into a quote here. The decoded value is both
                    // stored as a list filter and echoed to the view.
                    Empresas = Empresas.Replace("&quot;","\"");
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                

                if (string.IsNullOrEmpty(id))
                {
                    // The date filter defaults to "hoje" with no explicit bounds.
                    filter.AddFiltro("data", "", "", "hoje");

                    Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService service = GetService(mysql, firebird, filter);
                    IBaseViewModel retorno = service.GetParams();

                    // The flag is trimmed and compared case-insensitively with "1", and anything
                    // else sets false. It is set on Util rather than passed along, so it must run
                    // before the AppSettings lookups below that read Util.GetRequisicaoInterna.
                    Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    retorno.Empresas = Empresas;
                    retorno.filtros = filtros;
                    // Routes are appended directly to the configured base address, so that setting
                    // must end with "/" for the URLs to be well formed.
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/ExportPdf";
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    retorno.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/GetData");
                    retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/ExportExcel");



                    return View("Params", retorno);
                }

                return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }  
        }
        
        /// <summary>
        /// Builds the filter from individual query values instead of a filtros string. The result
        /// is then serialized so the rendered view can hand it to the exports.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", int page = 0,string tipoRelatorio = "", string periodos = "", string kilometragemMinima = "", string pontuacaoMinima="", string Empresas = "", string requisicao = "")
        {

            try
            {
                // Util.Requisicao maps the raw value to the AppSettings key used for every address
                // below.
                requisicao = Util.Requisicao(requisicao);

                IBaseViewModel retorno = null;
                
                    Filtro filter = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // periodos and tipoRelatorio are always added, even when empty. The two minimums
                // are added only when given, and they use the "maior" comparison.
                filter.AddFiltro("periodos", periodos, string.Empty, "lista");
                filter.AddFiltro("tipoRelatorio", tipoRelatorio, null, "");
                if (!string.IsNullOrEmpty(kilometragemMinima)) { filter.AddFiltro("kilometragemMinima", kilometragemMinima, string.Empty, "maior"); }
                if (!string.IsNullOrEmpty(pontuacaoMinima)) { filter.AddFiltro("pontuacaoMinima", pontuacaoMinima, string.Empty, "maior"); }

                // Serialized only after every AddFiltro, so the string carries all the filters
                // above.
                string filtros = filter.ToString();

                    DbContext contexto;

                    Dashboard.Dominio.Servicos.Relatorios.ContextConfigService contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                    // This repeats the source selection in GetService inline. A failure here
                    // reaches the catch below and shows the error view instead of yielding a null
                    // service.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                    else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }
                    Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService service = new Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService(new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.GCEPTPeriodos>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.TelemetriaHrom>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.AlarmesHromTelemetria>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.Motoristas>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.DescricaoAlarmesOperacao>(contexto), new Dashboard.Dominio.Repository<Dashboard.Contexto.Models.GCEPTCriterioDesempate>(contexto), filter);

                    retorno = service.GetData(false);

                    // A null result returns a null ActionResult, which MVC sends as an empty
                    // response.
                    if (retorno != null)
                    {
                        retorno.mysql = mysql;
                        retorno.filtros = filtros;
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    retorno.Empresas = Empresas;
                    retorno.Requisicao = requisicao;
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ResultadoGCEPT/ExportPdf";
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ResultadoGCEPT/ExportExcel");

                    return PartialView("Index", retorno);
                    }
                    return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string requisicao = "")
        {
            try
            {
                // The URL is decoded before the HTML entities. For example, "%26quot%3B" becomes
                // "&quot;" and then a quote character.
                Filtro filter = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));


                Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService service = GetService(mysql, firebird, filter);

                // Requisicao is set after construction and before GeneratePDF.
                service.Requisicao = requisicao;

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null makes MVC send an empty response, so the caller only sees that
                // the export produced nothing.
                return null;
            }

            
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string requisicao = "")
        {
            try
            {
                Filtro filter = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

               Dashboard.Dominio.Servicos.Relatorios.GCEPTPeriodosService service = GetService(mysql, firebird, filter);

                service.Requisicao = requisicao;

                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
            
        }
        
    }
}
