/*
 * Builds the monthly collection summary report: Index renders the parameter screen, GetData
 * renders the report as a partial view, and ExportExcel and ExportPdf return the service's output
 * as JSON that GET requests may read. All four actions choose the database context in the same way
 * and pass a Filtro to a new ResumoColetaMensalService. Index takes the filter as a serialized
 * filtros string. The other three actions build the filter from separate query values (empresas,
 * date range, tipofiltro and lista), so an export follows the same conditions as the GetData call
 * that uses the same values. Errors are logged, and then either the 404 error view or a null
 * result is returned.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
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
    public class ResumoColetaMensalController : Controller
    {
        /// <summary>
        /// Unlike the other controllers' Index actions, this one does not branch on id. It always
        /// builds the service and renders the Params view. filtros is passed to Filtro exactly as
        /// received, with no URL or HTML decoding.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
               
                Filtro filter = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only Empresas is HTML-decoded here, so an encoded quote in the company list
                    // becomes a real quote before it enters the filter.
                    filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                DbContext contexto;

                ContextConfigService contextConfigService = new ContextConfigService();

                // MySQL is tried first, then Firebird, then the ConnectionEntity connection. A
                // value made only of commas is treated as empty, so it falls through to the next
                // option.
                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                ResumoColetaMensalService service = new ResumoColetaMensalService(contexto, filter);
                // GetParams runs before the internal-request flag is set. The flag only affects
                // the AppSettings key read in the assignments that follow.
                IBaseViewModel retorno = service.GetParams();

                // The flag is true only when requisicaointerna is "1" after trimming and
                // lowercasing, so " 1 " counts and "true" does not. It has to be set before any
                // Util.GetRequisicaoInterna read below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                retorno.id = id;
                retorno.width = width;
                retorno.height = height;
                retorno.firebird = firebird;
                retorno.mysql = mysql;
                retorno.filtros = filtros;
                retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                retorno.DashboardTitle = titulo;
                retorno.FontColor = fontColor;
                retorno.BackgroundColor = backgroundColor;
                // The title is fixed in code and does not come from the request. The titulo
                // parameter goes to DashboardTitle instead.
                retorno.Title = "Resumo de Coleta Mensal";
                retorno.Empresas = HttpUtility.HtmlDecode(Empresas);
                retorno.Position = Position;
                retorno.Requisicao = Util.GetRequisicaoInterna;
                retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/ExportPdf";
                retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/ExportExcel");
                retorno.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/GetData");

                // The Params view receives the original filtros string, not the filter with
                // empresas added. It gets the GetData address through dados["ViewAddressData"].
                return View("Params", retorno);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Builds a new Filtro from the separate query values instead of a filtros string. It
        /// serializes that filter back onto the view model and renders the Index partial view.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string tipofiltro = "", string lista = "", string requisicao = "")
        {

            try
            {
                // From here on, the value returned by Util.Requisicao replaces the raw parameter
                // as the AppSettings key and as retorno.Requisicao.
                requisicao = Util.Requisicao(requisicao);

                IBaseViewModel retorno;

               
                    Filtro filter = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) { filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista"); }

                // The date filter uses the "entre" mode with datainicio and datafim as its two
                // bounds. The tipofiltro and listafiltro filters are always added, even when their
                // values are empty.
                filter.AddFiltro("data", datainicio, datafim, "entre");
                filter.AddFiltro("tipofiltro", tipofiltro, string.Empty, "igual");
                filter.AddFiltro("listafiltro", lista, string.Empty, "lista");
                

                // The serialized form is taken after all filters are added, so the view model
                // carries empresas, data, tipofiltro and listafiltro together.
                string filtros = filter.ToString();

                DbContext contexto;

                ContextConfigService contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                ResumoColetaMensalService service = new ResumoColetaMensalService(contexto, filter);

                // The width is passed to the service before GetData, so the layout sees it. A
                // missing width becomes 0. For example, width=null gives setTotalWidth(0).
                service.setTotalWidth(width ?? 0);
                retorno = service.GetData(false);

                // A null result from the service skips all assignments. Returning null from an MVC
                // action produces an empty response.
                if (retorno != null)
                {
                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    retorno.filtros = filtros;
                    // Unlike Index, the addresses here use the normalized requisicao value as the
                    // AppSettings key, not Util.GetRequisicaoInterna.
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    retorno.DashboardTitle = titulo;
                    retorno.FontColor = fontColor;
                    retorno.BackgroundColor = backgroundColor;
                    retorno.Title = "Resumo de Coleta Mensal";
                    retorno.Empresas = HttpUtility.HtmlDecode(Empresas);
                    retorno.Position = Position;
                    retorno.Requisicao = requisicao;
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ResumoColetaMensal/ExportPdf";
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ResumoColetaMensal/ExportExcel");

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

        /// <summary>
        /// Builds the same four filters that GetData builds from the same query values and returns
        /// GenerateExcel's result as JSON. setTotalWidth is not called on this path.
        /// </summary>
        public JsonResult ExportExcel(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string tipofiltro = "", string lista = "", string requisicao = "")
        {
            try
            {
                Filtro filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas)) { filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista"); }

                filter.AddFiltro("data", datainicio, datafim, "entre");
                filter.AddFiltro("tipofiltro", tipofiltro, string.Empty, "igual");
                filter.AddFiltro("listafiltro", lista, string.Empty, "lista");

                DbContext contexto;

                ContextConfigService contextConfigService = new ContextConfigService();

                // The context is chosen in the same order as in the other actions: MySQL, then
                // Firebird, then ConnectionEntity.
                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                ResumoColetaMensalService service = new ResumoColetaMensalService(contexto, filter);

                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and the action returns null, which gives an
                // empty response instead of the error view.
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Matches ExportExcel, except that it returns GeneratePDF's result. It builds the same
        /// empresas, data, tipofiltro and listafiltro filters from the query values.
        /// </summary>
        public JsonResult ExportPdf(string id ="", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string tipofiltro = "", string lista = "", string requisicao = "")
        {
            try
            {
                Filtro filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas)) { filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista"); }

                filter.AddFiltro("data", datainicio, datafim, "entre");
                filter.AddFiltro("tipofiltro", tipofiltro, string.Empty, "igual");
                filter.AddFiltro("listafiltro", lista, string.Empty, "lista");

                DbContext contexto;

                ContextConfigService contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) { contexto = contextConfigService.ConfigMySql(mysql); }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) { contexto = contextConfigService.ConfigFirebird(firebird); }
                else { contexto = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity"); }

                ResumoColetaMensalService service = new ResumoColetaMensalService(contexto, filter);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned, so the caller receives an empty response
                // body.
                Logger.Error(ex);
                return null;
            }
        }

    }
}
