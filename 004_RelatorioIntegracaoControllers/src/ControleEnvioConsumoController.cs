/*
 * Drives the consumption-sending report in two steps: Index renders a parameter view, and GetData
 * renders the report as a partial view. ExportJSon and ExportPdf return service output as JSON.
 * Each action builds its own Filtro: Index from the filtros string, the others from the company
 * list and a date range. Each chooses a DbContext with MySQL first, Firebird second and the
 * "ConnectionEntity" context last. Index stores the internal-request flag on the static Util and
 * places the GetData, ExportJSon and ExportPdf addresses on the model. GetData instead resolves
 * its settings key through Util.Requisicao.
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
    public class ControleEnvioConsumoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {

                // There is no check for empty filter values here, so Index always builds the
                // parameters page.
                var myfiltro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    myfiltro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // A "data" range filter with both bounds empty is added, so the service sees a
                // date filter before the user has chosen any dates.
                myfiltro.AddFiltro("data", string.Empty, string.Empty, "entre");

                var serviceConfig = new ContextConfigService();
                DbContext context;
                if (string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = !string.IsNullOrEmpty(firebird.Replace(",", ""))
                                  ? serviceConfig.ConfigFirebird(firebird)
                                  : new ContextEntity("ConnectionEntity");
                else
                    context = serviceConfig.ConfigMySql(mysql);

                // Parameters are loaded before the internal-request flag is stored at the next
                // step. In this action, the first reads of that flag are the address lines below.
                var data = new ControleEnvioConsumoService(context, myfiltro).GetParams();
                
                // Only "1", after trimming and lowering, marks the request as internal.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                data.id = id;
                data.width = width;
                data.height = height;
                data.firebird = firebird;
                data.mysql = mysql;
                data.filtros = filtros;
                // Each address is the base configured under the current internal or external key,
                // followed by a route of this controller.
                data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                data.DashboardTitle = titulo;
                data.FontColor = fontColor;
                data.BackgroundColor = backgroundColor;
                data.Title = "Controle de Envio de Consumo";
                data.Empresas = Empresas;
                data.Position = Position;
                // The key in use is also put on the model, next to the addresses built from it.
                data.Requisicao = Util.GetRequisicaoInterna;
                data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleEnvioConsumo/ExportPdf";
                // The extra addresses go into the dados bag under these keys and point at the
                // ExportJSon and GetData actions of this controller.
                data.dados.Add("ViewAddresExportJSon", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleEnvioConsumo/ExportJSon");
                data.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ControleEnvioConsumo/GetData");
                return View("Params", data);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public System.Web.Mvc.JsonResult ExportJSon(string firebird = "", string mysql = "", string Empresas = "",
                                                                string tipo = "", string datainicio = "",
                                                                string datafim = "", string chave = "",
                                                                string horainicio = "", string horafim = "",
                                                                string diaSemana = "", string agrupamento = ""
            )
        {
            try
            {
                // Only the exact, case-sensitive key "ControleConsumo" is handled. Any other
                // chave, including an empty one, returns null, which MVC sends as an empty
                // response.
                if (chave.Equals("ControleConsumo"))
                {
                    // The filter starts empty, so only the companies and the date range from the
                    // query apply.
                    var filtro = new Filtro();
                    
                    if (!string.IsNullOrEmpty(Empresas))
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                    
                        // The date range is added even when both dates are empty, and its
                        // comparison kind is fixed to "entre".
                        filtro.AddFiltro("data",datainicio , datafim, "entre");
                   
                    var serviceConfig = new ContextConfigService();
                    DbContext context;
                    if (string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = !string.IsNullOrEmpty(firebird.Replace(",", ""))
                                      ? serviceConfig.ConfigFirebird(firebird)
                                      : new ContextEntity("ConnectionEntity");
                    else
                        context = serviceConfig.ConfigMySql(mysql);
                    var report = new ControleEnvioConsumoService(context, filtro);

                    // GET must be allowed explicitly, or MVC refuses to return JSON for a GET
                    // request.
                    return Json(report.ExportJSon(),JsonRequestBehavior.AllowGet);
                }
                return null;
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "",
                                  string mysql = "", string titulo = "", string fontColor = "",
                                  string backgroundColor = "", string Empresas = "", string Position = "",
                                  string tipo = "", string datainicio = "", string datafim = "", string tipodata = "",
                                  string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "",
                                  string requisicao = "", int? variacao = null, string tpVariacao = "", int? media = null,
                                  string tpMedia = "", string subtipo1 = "", string subtipo2 = "", string subtipo3 = ""
            )
        {
            try
            {
                // requisicao is replaced by what Util.Requisicao returns. The result is then the
                // AppSettings key for every address below.
                requisicao = Util.Requisicao(requisicao);
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // tipodata supplies the comparison kind of the date filter, where the other
                // actions fix it as "entre".
                filtro.AddFiltro("data", datainicio, datafim, tipodata);



                // The filter is serialized after all filters are added, so the model's filtros
                // describes exactly this query.
                var filtros = filtro.ToString();

                var serviceConfig = new ContextConfigService();
                DbContext context;
                if (string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = !string.IsNullOrEmpty(firebird.Replace(",", ""))
                                  ? serviceConfig.ConfigFirebird(firebird)
                                  : new ContextEntity("ConnectionEntity");
                else
                    context = serviceConfig.ConfigMySql(mysql);

                var report = new ControleEnvioConsumoService(context, filtro);
                // A missing width is passed to the service as 0.
                report.setTotalWidth(width ?? 0);
                IBaseViewModel data = report.GetData();

                // A null model returns null, which is an empty response, and no error view is
                // shown.
                if (data != null)
                {
                    data.id = id;
                    data.width = width;
                    data.height = height;
                    data.firebird = firebird;
                    data.mysql = mysql;
                    data.filtros = filtros;
                    data.ServerAddress = WebConfigurationManager.AppSettings[requisicao];

                    data.DashboardTitle = titulo;
                    data.FontColor = fontColor;
                    data.BackgroundColor = backgroundColor;
                    data.Title = "Controle de Envio de Consumo";
                    data.Empresas = Empresas;
                    data.Position = Position;
                    data.Requisicao = requisicao;
                    data.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ControleEnvioConsumo/ExportPdf";
                    data.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // A partial view renders without the layout page.
                    return PartialView("Index", data);
                }
                return null;
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public System.Web.Mvc.JsonResult ExportPdf(string firebird = "", string mysql = "",
                                                                string tipo = "", string datainicio = "",
                                                                string datafim = "", string tipodata = "",
                                                                string horainicio = "", string horafim = "",
                                                                string diaSemana = "", string agrupamento = "",
                                                                string requisicao = "", int? variacao = null, string tpVariacao = "", int? media = null,
                                                                string tpMedia = "", string subtipo1 = "", string subtipo2 = "", string subtipo3 = "", string Empresas = ""
            )
        {
            try
            {
                var filtro = new Filtro();
                
                if (!string.IsNullOrEmpty(Empresas)) 
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                
                filtro.AddFiltro("data", datainicio, datafim, tipodata);

                var serviceConfig = new ContextConfigService();
                DbContext context;
                // The precedence matches the other actions but is written as an if/else chain:
                // MySQL, then Firebird, then the default entity context.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = serviceConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = serviceConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                var report = new ControleEnvioConsumoService(context, filtro);

                // The company and date arguments are the only inputs that reach the filter. The
                // generated PDF value is returned as JSON.
                return new JsonResult { Data = report.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
