/*
 * Serves a report of productive and unproductive kilometres. Index renders the parameter page with
 * today as the default period, LoadVeiculos and LoadLinhas return selector data as JSON, GetData
 * renders the report, and ExportPdf and ExportExcel return generated output as JSON. Every action
 * reads from a MySQL context built from the mysql value; firebird is accepted and copied to the
 * model but opens no connection. Index sets the request flag on Util, and GetData reads that flag
 * without setting it. Both exports build their filters through Servico.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class FCVKMProdutidoImprodutivoController : Controller
    {
        /// <summary>
        /// Entry point for the parameter page; filtros seeds the Filtro, and Empresas adds a
        /// company list on top of it.
        /// </summary>
        public ActionResult Index(string id = "",
                                  int? width = null,
                                  int? height = null,
                                  string firebird = "",
                                  string mysql = "",
                                  string filtros = "",
                                  string Empresas = "",
                                  string requisicaointerna = "")
        {
            try
            {
                var filtroObj = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only the &quot; entity is turned back into a quote; any other HTML entity
                    // stays as received, unlike the HtmlDecode used in the line-efficiency
                    // controller.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtroObj.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // A request that carries an id gets an empty JSON result with no data, before any
                // default date or database work.
                if (!string.IsNullOrEmpty(id))
                    return new JsonResult()
                    {
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet
                    };

                // Both ends are today's date in dd/MM/yyyy, so the default period is a single day;
                // it is added after the filters parsed from filtros.
                filtroObj.AddFiltro("data", DateTime.Now.ToString("dd/MM/yyyy"),
                    DateTime.Now.ToString("dd/MM/yyyy"), "entre");

                ContextConfigService con = new ContextConfigService();
                // Always MySQL; the firebird parameter plays no part in choosing the connection.
                var dataContext = con.ConfigMySql(mysql);

                var service = new FCVKMProdutidoImprodutivoService(dataContext, filtroObj);

                var model = service.GetParams();
                // This is set before the lookups below, which use Util.GetRequisicaoInterna as the
                // AppSettings key; it is true only for "1" after trimming and lower-casing.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                // The model keeps Empresas with its quotes already restored.
                model.Empresas = Empresas;
                model.filtros = filtros;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportPdf";
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                // Four callback addresses go into dados; GetData sets the same four keys again, so
                // both views find them.
                model.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadVeiculos");
                model.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadLinhas");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/GetData");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportExcel");

                return View("Params", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Lists vehicles for the selected companies and operations; each of those two filters is
        /// optional and is added only when present.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "",
                                       string mysql = "",
                                       string Empresas = "",
                                       string operacoes = "")
        {
            try
            {
                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtroObj.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                if (!string.IsNullOrEmpty(operacoes))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filtroObj.AddFiltro("operacoes", operacoes, string.Empty, "lista");
                }

                ContextConfigService con = new ContextConfigService();
                var dataContext = con.ConfigMySql(mysql);

                var service = new FCVKMProdutidoImprodutivoService(dataContext, filtroObj);

                return Json(service.LoadVeiculos("todos", ""), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Lists the lines for the selected companies and vehicles within a period.
        /// </summary>
        public JsonResult LoadLinhas(string firebird = "",
                                       string mysql = "",
                                       string Empresas = "",
                                       string veiculos = "",
                                       string dataInicio = "",
                                       string dataFim = "")
        {
            try
            {
                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtroObj.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                if (!string.IsNullOrEmpty(veiculos))
                {
                    veiculos = veiculos.Replace("&quot;", "\"");
                    filtroObj.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                }

                // The period is always added, even when both dates are empty.
                filtroObj.AddFiltro("data", dataInicio, dataFim, "entre");

                ContextConfigService con = new ContextConfigService();
                var dataContext = con.ConfigMySql(mysql);

                var service = new FCVKMProdutidoImprodutivoService(dataContext, filtroObj);

                return Json(service.LoadLinhas(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Applies all six selections and renders the full Index view rather than a partial one.
        /// </summary>
        public ActionResult GetData(string id = "",
                                  int? width = null,
                                  int? height = null,
                                  string firebird = "",
                                  string mysql = "",
                                  string empresas = "",
                                  string dataInicio = "",
                                  string dataFim = "",
                                  string veiculos = "",
                                  string linhas = "",
                                  string tabelas = "",
                                  string jornadas = "")
        {
            try
            {
                IBaseViewModel model;

                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(empresas))
                {
                    empresas = empresas.Replace("&quot;", "\"");
                    filtroObj.AddFiltro("empresas", empresas, string.Empty, "lista");
                }

                // Vehicles, lines, tables and journeys are added unconditionally with an empty
                // second value, so empty selections still become filter entries.
                filtroObj.AddFiltro("data", dataInicio, dataFim, "entre");
                filtroObj.AddFiltro("veiculos", veiculos, "", "lista");
                filtroObj.AddFiltro("linhas", linhas, "", "lista");
                filtroObj.AddFiltro("tabelas", tabelas, "", "lista");
                filtroObj.AddFiltro("jornadas", jornadas, "", "lista");

                ContextConfigService con = new ContextConfigService();
                var dataContext = con.ConfigMySql(mysql);

                var service = new FCVKMProdutidoImprodutivoService(dataContext, filtroObj);

                model = service.GetData(false);

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                // model.filtros holds the serialized Filtro built here, including the date range,
                // rather than an incoming filtros string.
                model.filtros = filtroObj.ToString();
                // This action sets no request flag, so the key is whatever value Util currently
                // holds.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportPdf";
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadVeiculos");
                model.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadLinhas");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/GetData");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportExcel");

                // A full View with layout, where the line-efficiency report's GetData returns a
                // partial view.
                return View("Index", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Exports a PDF from the same eight inputs that GetData filters on, using a service built
        /// by Servico.
        /// </summary>
        public JsonResult ExportPdf(string mysql = "", string empresas = "", string dataInicio = "", string dataFim = "",
                                    string veiculos = "", string linhas = "", string tabelas = "", string jornadas = "")
        {
            try
            {
                var service = Servico(mysql, empresas, dataInicio, dataFim, veiculos, linhas, tabelas, jornadas);
                return new JsonResult() { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Logged, then null, so the caller receives no JSON body.
                return null;
            }
        }

        /// <summary>
        /// The Excel counterpart of ExportPdf; it is built by the same Servico helper, so both
        /// exports share one set of filters.
        /// </summary>
        public JsonResult ExportExcel(string mysql = "", string empresas = "", string dataInicio = "", string dataFim = "",
                                      string veiculos = "", string linhas = "", string tabelas = "", string jornadas = "")
        {
            try
            {
                var service = Servico(mysql, empresas, dataInicio, dataFim, veiculos, linhas, tabelas, jornadas);
                return new JsonResult() { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        // The report that GetData shows, for the exports.
        private FCVKMProdutidoImprodutivoService Servico(string mysql, string empresas, string dataInicio, string dataFim,
                                                          string veiculos, string linhas, string tabelas, string jornadas)
        {
            // A fresh Filtro with no filtros string, so only the explicit parameters below decide
            // what is exported.
            var filtroObj = new Filtro();

            if (!string.IsNullOrEmpty(empresas))
                filtroObj.AddFiltro("empresas", empresas.Replace("&quot;", "\""), string.Empty, "lista");

            filtroObj.AddFiltro("data", dataInicio, dataFim, "entre");
            filtroObj.AddFiltro("veiculos", veiculos, "", "lista");
            filtroObj.AddFiltro("linhas", linhas, "", "lista");
            filtroObj.AddFiltro("tabelas", tabelas, "", "lista");
            filtroObj.AddFiltro("jornadas", jornadas, "", "lista");

            ContextConfigService con = new ContextConfigService();
            // The helper has no try block of its own, so any failure while building the context or
            // service surfaces in the calling export's catch.
            return new FCVKMProdutidoImprodutivoService(con.ConfigMySql(mysql), filtroObj);
        }
    }
}
