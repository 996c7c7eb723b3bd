/*
 * Serves the CumprimentoVerificacaoSetores report, read through the SetoresRealizados and
 * Motoristas repositories. Index either renders the report view with data or, when an id is
 * passed, returns the service's filter result. ExportPdf and ExportExcel return generated file
 * data as JSON. Each action builds a Filtro from the request, adds the company list when one is
 * given, and picks a DbContext in a fixed order: MySQL settings first, then Firebird, else the
 * ContextEntity named ConnectionEntity. Failures are logged; Index then shows the error view and
 * the exports return null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Repository;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Configuration;
using System.Web;

using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no fields, so every action rebuilds its filter, context and service from the request
    /// values alone.
    /// </summary>
    public class CumprimentoVerificacaoSetoresController : Controller
    {
        /// <summary>
        /// An empty id means first access and yields the full view. Any other id only returns
        /// GetFilter from a service built with the filter alone. Parameters default to empty
        /// strings, so absent query values take the empty paths below.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null,
                                  string firebird = "", string mysql = "", string filtros = "",
                                  string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                // Only the text "1", after trimming and lower-casing, turns the flag on: " 1 "
                // gives true, while "true" or "" give false. It is set before any AppSettings
                // lookup, because Util.GetRequisicaoInterna is the key used for the addresses
                // below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    /**
                    * Primeiro acesso,
                    * Contém a estrutura básica do filtro
                    */
                    Filtro objFiltro = new Filtro(filtros);

                    // A filter with no values ends the request with a JsonResult that carries no
                    // Data, before any database context is created.
                    if (!objFiltro.ContemValores())
                        return new JsonResult()
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet
                        };

                    // The company list becomes a "lista" filter with an empty second value. When
                    // Empresas is empty, no company restriction is added.
                    if (!string.IsNullOrEmpty(Empresas))
                        objFiltro.AddFiltro("empresas", Empresas, "", "lista");

                    System.Data.Entity.DbContext context;
                    
                    ContextConfigService contextConfig = new ContextConfigService();
                    // Commas are stripped only for this emptiness test, so a value of "," or ",,,"
                    // counts as missing and falls through, while the original string is still what
                    // gets passed on. MySQL wins when both are given, and ConnectionEntity is the
                    // fallback.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = contextConfig.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = contextConfig.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                    // Both repositories are built on the same context, so the service reads
                    // SetoresRealizados and Motoristas through one connection.
                    CumprimentoVerificacaoSetoresService service = new CumprimentoVerificacaoSetoresService(
                        new Repository<Dashboard.Contexto.Models.SetoresRealizados>(context),
                        new Repository<Dashboard.Contexto.Models.Motoristas>(context),
                        objFiltro);

                    IBaseViewModel modelview = service.GetData();

                    // The raw request values are copied back onto the model so the view keeps the
                    // same id, size, database settings and filter string.
                    modelview.id = id;
                    modelview.width = width;
                    modelview.height = height;
                    modelview.firebird = firebird;
                    modelview.mysql = mysql;
                    modelview.filtros = filtros;
                    // Export addresses are the configured base address with the controller and
                    // action path appended by plain concatenation, so the base must already end
                    // with a slash for the path to join.
                    modelview.ViewAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "CumprimentoVerificacaoSetores/ExportPdf";
                    modelview.ServerAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    modelview.dados.Add("ViewAddressExcel", ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "CumprimentoVerificacaoSetores/ExportExcel");
                    modelview.Empresas = Empresas;
                    return View("Index", modelview);
                }
                else
                {

                    /**
                     * Requisição apenas para buscar o JsonResult
                     */
                    Filtro objFiltro = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                        objFiltro.AddFiltro("empresas", Empresas, "", "lista");

                    CumprimentoVerificacaoSetoresService service = new CumprimentoVerificacaoSetoresService(objFiltro);

                    // This branch creates no context; the filter alone drives GetFilter.
                    return service.GetFilter();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one raised while opening the context, is logged and the
                // error view replaces the report.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }
        /// <summary>
        /// Unlike Index, the filter text is URL-decoded and then HTML-decoded, so "%26quot%3B"
        /// becomes "&amp;quot;" and then a double quote. Empresas only has "&amp;quot;" replaced by
        /// quotes. The value from GeneratePDF is returned as the JSON Data and is allowed over GET.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), "", "lista");

                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                Services service = new CumprimentoVerificacaoSetoresService(
                    new Repository<Dashboard.Contexto.Models.SetoresRealizados>(context),
                    new Repository<Dashboard.Contexto.Models.Motoristas>(context),
                    filtro);

                return new JsonResult()
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // After logging, the action returns null instead of a JSON body.
                return null;
            }
        }

        /// <summary>
        /// Repeats ExportPdf step by step, with GenerateExcel in place of GeneratePDF, so any
        /// change to decoding or context choice has to be made in both.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), "", "lista");

                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                Services service = new CumprimentoVerificacaoSetoresService(
                    new Repository<Dashboard.Contexto.Models.SetoresRealizados>(context),
                    new Repository<Dashboard.Contexto.Models.Motoristas>(context),
                    filtro);

                return new JsonResult()
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
