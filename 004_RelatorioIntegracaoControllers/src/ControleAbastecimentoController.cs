/*
 * Builds the fuel-supply report page and its PDF and Excel exports from a filter string, a company
 * list and a choice of database. Each action picks a DbContext the same way: a MySQL setting
 * first, then a Firebird one, and otherwise the "ConnectionEntity" entity context. It then runs
 * ControleAbastecimentoService with that context and the filter. Index stores the internal-request
 * flag on the static Util, and the flag's value selects the AppSettings key whose base address
 * begins every export URL placed on the view model. Failures are logged through Elmah and end in
 * an error view or a null JSON result.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto;
using Dashboard.Contexto.Data;
using System.Data.Entity;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Servicos.Relatorios;

using Infraestrutura;
using System.Web.Configuration;
using Dashboard.Contexto.Models;

namespace RelatorioIntegracao.Controllers
{
    public class ControleAbastecimentoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // This must run before the Util.GetRequisicaoInterna reads below. Only the text
                // "1" after trimming and lowering, such as " 1 ", counts as internal; "true" or
                // "yes" do not.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // An empty id renders the report itself. Any non-empty id skips to the filter-only
                // branch further down.
                if (string.IsNullOrEmpty(id))
                {
                    var myfiltro = new Filtro(filtros);
                    // A filter without values queries nothing and returns a JsonResult with no
                    // Data.
                    if (!myfiltro.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    // The company list is appended as a "lista" filter only when one is supplied,
                    // so an empty Empresas leaves the parsed filter unchanged.
                    if (!string.IsNullOrEmpty(Empresas))
                        myfiltro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                   
                    var serviceConfig = new ContextConfigService();
                    DbContext context;
                    // Commas are removed before the emptiness test, so a value made only of
                    // commas, such as ",,", counts as absent and falls through to Firebird or the
                    // default context.
                    if (string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = !string.IsNullOrEmpty(firebird.Replace(",", ""))
                                      ? serviceConfig.ConfigFirebird(firebird)
                                      : new ContextEntity("ConnectionEntity");
                    else
                        context = serviceConfig.ConfigMySql(mysql);

                    var report = new ControleAbastecimentoService(context, myfiltro);
                    IBaseViewModel data = report.GetData();
                    
                    data.id = id;
                    data.width = width;
                    data.height = height;
                    data.firebird = firebird;
                    data.mysql = mysql;
                    data.filtros = filtros;
                    // Export addresses are plain concatenation of the configured base and a route,
                    // so the base setting must carry its own trailing separator.
                    data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleAbastecimento/ExportPdf";    
                    // The Excel address has no dedicated property and travels in the dados bag
                    // under this key.
                    data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleAbastecimento/ExportExcel");
                    data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    data.DashboardTitle = titulo;
                    data.FontColor = fontColor;
                    data.BackgroundColor = backgroundColor;
                    data.Title = "Controle de Abastecimento";
                    data.Empresas = Empresas;
                    return View("Index", data);
                    }
                // With an id, only the filter definition is produced, and no database context is
                // created.
                var filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");

                var reportFilter = new ControleAbastecimentoService(filtro);
                return reportFilter.GetFilter();
            }
            catch (Exception ex)
            {
                // Any failure, including context setup, is logged and answered with the shared
                // error view rather than an HTTP error status.
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public System.Web.Mvc.JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // URL decoding runs first and HTML decoding second, so "%26quot%3B" becomes
                // "&quot;" and then a double quote.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                var serviceConfig = new ContextConfigService();
                DbContext context;
                if (string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = !string.IsNullOrEmpty(firebird.Replace(",", ""))
                                  ? serviceConfig.ConfigFirebird(firebird)
                                  : new ContextEntity("ConnectionEntity");
                else
                    context = serviceConfig.ConfigMySql(mysql);

                var report = new ControleAbastecimentoService(context, filtro);

                // The generated PDF value is serialized as JSON. GET is allowed, so the address
                // built in Index can be requested directly.
                return new JsonResult { Data = report.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                // MVC turns a null action result into an empty response, so the error detail
                // exists only in the Elmah log.
                return null;
            }
        }

        public System.Web.Mvc.JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // Decoding and context choice are the same as in ExportPdf; only the generated
                // output differs.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                var serviceConfig = new ContextConfigService();
                DbContext context;
                if (string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = !string.IsNullOrEmpty(firebird.Replace(",", ""))
                                  ? serviceConfig.ConfigFirebird(firebird)
                                  : new ContextEntity("ConnectionEntity");
                else
                    context = serviceConfig.ConfigMySql(mysql);

                var report = new ControleAbastecimentoService(context, filtro);

                return new JsonResult { Data = report.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
