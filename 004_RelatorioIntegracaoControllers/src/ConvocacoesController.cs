/*
 * Serves the convocation report, and every action builds a MySQL context from the mysql argument.
 * The firebird value is only copied onto the view model. Index renders a parameter view for the
 * current day and puts the LoadVeiculos, LoadMotoristas, GetData and ExportExcel addresses on the
 * model. LoadVeiculos and LoadMotoristas return JSON lists narrowed by company, date, operations
 * and, for drivers, vehicles. GetData and ExportPdf build the same company, date, vehicle, driver
 * and report-type filter to render or export the report. ExportExcel instead rebuilds its filter
 * from an encoded filtros string. Failures are logged through Elmah.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Enums;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;

using System.Web.Configuration;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;

namespace RelatorioIntegracao.Controllers
{
    public class ConvocacoesController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
                                  string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                var filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only the &quot; entity is decoded. The decoded text also replaces Empresas,
                    // so the model receives it.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // A non-empty id returns an empty JSON result before any database work. Only an
                // empty id reaches the parameters page.
                if (!string.IsNullOrEmpty(id)) return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                // Both bounds are today's date from the server clock in day/month/year form, so
                // the initial view covers a single day.
                filtro.AddFiltro("data", DateTime.Now.ToString("dd/MM/yyyy"), DateTime.Now.ToString("dd/MM/yyyy"), "entre");

                var serviceConfig = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                // There is no Firebird or default fallback: the mysql argument goes to ConfigMySql
                // even when it is empty.
                var context = serviceConfig.ConfigMySql(mysql);

                var report = new ConvocacoesService(context, filtro);
                var data = report.GetParams();
                // The internal-request flag is stored after GetParams. The address lines below are
                // its first readers in this action.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");


                data.id = id;
                data.width = width;
                data.height = height;
                data.firebird = firebird;
                data.mysql = mysql;
                data.Empresas = Empresas;
                data.filtros = filtros;
                data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportPdf";
                data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                // The four follow-up addresses go into the dados bag under distinct keys, each
                // pointing at an action of this controller.
                data.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/LoadVeiculos");
                data.dados.Add("ViewAddressMotoristas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna]+ "Convocacoes/LoadMotoristas");
                data.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/GetData");
                data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportExcel");
                return View("Params", data);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public System.Web.Mvc.JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "",
                                                      string operacoes = "", string dataInicio = "", string dataFim = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // The same &quot; decoding is done on each list parameter before it becomes a
                    // "lista" filter.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // The date range is always added, even with empty bounds.
                filtro.AddFiltro("data", dataInicio, dataFim, "entre");

                // Operations narrow the vehicle list only when supplied.
                if (!string.IsNullOrEmpty(operacoes))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista");
                }

                var serviceConfig = new ContextConfigService();
                var context = serviceConfig.ConfigMySql(mysql);

                var report = new ConvocacoesService(context, filtro);

                return Json(report.LoadVeiculos("todos",""), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        public System.Web.Mvc.JsonResult LoadMotoristas(string firebird = "", string mysql = "", string Empresas = "",
                                                        string operacoes = "", string dataInicio = "", string dataFim = "", 
                                                        string veiculos = "", int codigoUsuarioDashboard = 0
            )
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                filtro.AddFiltro("data", dataInicio, dataFim, "entre");

                if (!string.IsNullOrEmpty(operacoes))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista");
                }

                // Vehicles are an extra narrowing step on top of companies, dates and operations,
                // so the driver list can follow the vehicles already chosen.
                if (!string.IsNullOrEmpty(veiculos))
                {
                    veiculos = veiculos.Replace("&quot;", "\"");
                    filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                }

                var serviceConfig = new ContextConfigService();
                var context = serviceConfig.ConfigMySql(mysql);

                var report = new ConvocacoesService(context, filtro);

                // codigoUsuarioDashboard defaults to 0 when the query omits it and is passed to
                // the service unchanged.
                return Json(report.LoadMotoristas(codigoUsuarioDashboard), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// MVC model binding ignores case, so an "Empresas" query value still fills the lowercase
        /// empresas parameter.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
                                  string empresas = "", string dataInicio = "", string dataFim = "", string veiculos = "", string motoristas = "", 
                                  string tiporelatorio = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(empresas))
                {
                    empresas = empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", empresas, string.Empty, "lista");
                }

                // The date range is always added with the fixed "entre" kind.
                filtro.AddFiltro("data", dataInicio, dataFim, "entre");

                // Vehicles and drivers are added even when empty, unlike the company list, which
                // is added only when present.
                filtro.AddFiltro("veiculos", veiculos, "", "lista");
                filtro.AddFiltro("motoristas", motoristas, "", "lista");

                // The report type is an "igual" filter, added even when empty.
                filtro.AddFiltro("tiporelatorio", tiporelatorio, "", "igual");

                var serviceConfig = new ContextConfigService();
                var context = serviceConfig.ConfigMySql(mysql);
                var report = new ConvocacoesService(context, filtro);
                // A null model would make the next assignment throw, and the catch would then
                // render the error view.
                IBaseViewModel data = report.GetData();
                data.id = id;
                data.width = width;
                data.height = height;
                data.firebird = firebird;
                data.mysql = mysql;
                // The model keeps the serialized form of the filter built here, not a filtros
                // argument as in the other controllers.
                data.filtros = filtro.ToString();
                // Util.GetRequisicaoInterna is read without being set in this action. It holds
                // whatever value the static Util last received, for example from Index.
                data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportPdf";
                data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportExcel");
                // This renders the full "Index" view, not a partial one.
                return View("Index", data);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public System.Web.Mvc.JsonResult ExportPdf(string firebird = "", string mysql = "", string empresas = "",
                               string dataInicio = "", string dataFim = "", string veiculos = "", string motoristas = "",
                               string tiporelatorio = ""
                              )
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(empresas))
                {
                    empresas = empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", empresas, string.Empty, "lista");
                }

                // These filters are the same as in GetData, so the PDF covers the same rows as the
                // rendered report.
                filtro.AddFiltro("data", dataInicio, dataFim, "entre");
                filtro.AddFiltro("veiculos", veiculos, "", "lista");
                filtro.AddFiltro("motoristas", motoristas, "", "lista");
                filtro.AddFiltro("tiporelatorio", tiporelatorio, "", "igual");

                var serviceConfig = new ContextConfigService();
                var context = serviceConfig.ConfigMySql(mysql);

                var report = new ConvocacoesService(context, filtro);

                return new JsonResult { Data = report.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        public System.Web.Mvc.JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // filtros is URL-decoded and then HTML-decoded, so "%26quot%3B" becomes a double
                // quote before Filtro parses it.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                var serviceConfig = new ContextConfigService();
                var context = serviceConfig.ConfigMySql(mysql);

                var report = new ConvocacoesService(context, filtro);

                // The generated Excel value is returned as JSON. On failure the action returns
                // null, which MVC sends as an empty response.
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
