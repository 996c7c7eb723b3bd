using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web.Configuration;
using System.Web.Mvc;


namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Serves the collection summary report. Index renders the report directly when id is empty,
    /// and the exports rebuild the same service to produce a PDF or Excel file.
    /// </summary>
    public class ResumoColetaController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Set before branching, so it is in place for the AppSettings lookups below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    Filtro filter = new Filtro(filtros);
                    // If filtros yields no values, an empty JSON result is returned before any
                    // data source is opened.
                    if (!filter.ContemValores()) { return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet }; }

                    // Unlike ResultadoGCEPT, Empresas goes through full HTML decoding here, not
                    // just the &quot; replacement.
                    if (!string.IsNullOrEmpty(Empresas)) { filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista"); }

                    IBaseViewModel retorno;

                    DbContext contexto;

                    ContextConfigService contextConfigService = new ContextConfigService();

                    if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                    else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                    // The service is typed through the Services interface, and GetData,
                    // GeneratePDF and GenerateExcel are all called through it.
                    Dashboard.Dominio.Interfaces.Services service = new Dashboard.Dominio.Servicos.Relatorios.ResumoColetaService(contexto, filter);

                    retorno = service.GetData(false);

                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    retorno.filtros = filtros;
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColeta/ExportPdf";
                    retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColeta/ExportExcel");
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                    return View("Index", retorno);
                }
                else
                {
                    // With a non-empty id, the filter definition comes from a service built
                    // without a context or a filter.
                    return new Dashboard.Dominio.Servicos.Relatorios.ResumoColetaService().GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the filter from the encoded filtros string plus Empresas. Of the parameters,
        /// only firebird, mysql, filtros and Empresas are read.
        /// </summary>
        public JsonResult ExportPdf(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",string requisicaointerna = "")
        {
            try
            {
                // The URL is decoded first and then the HTML entities, so "%26quot%3B" ends up as
                // a quote.
                Filtro filter = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas)) { filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista"); }

                DbContext contexto;

                ContextConfigService contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                Dashboard.Dominio.Interfaces.Services service = new Dashboard.Dominio.Servicos.Relatorios.ResumoColetaService(contexto, filter);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure the error is logged and MVC sends an empty response.
                return null;
            }
        }

        public JsonResult ExportExcel(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro filter = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas)) { filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista"); }

                DbContext contexto;

                ContextConfigService contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                Dashboard.Dominio.Interfaces.Services service = new Dashboard.Dominio.Servicos.Relatorios.ResumoColetaService(contexto, filter);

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
