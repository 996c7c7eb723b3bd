/*
 * Serves a multi-line summary report in two modes chosen by id. Without an id, Index renders the
 * report from the filtros string; with one, it returns the service's filter result. ExportPdf and
 * ExportExcel rebuild the filter from an encoded filtros value and return generated output as
 * JSON. Every action that reads data chooses its source the same way: mysql with content first,
 * then firebird, then ContextEntity.
 */
using Dashboard.Contexto.Data;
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
    public class FCVMultilinhasController : Controller
    {
        public ActionResult Index(string id = "",
                                  int? width = null,
                                  int? height = null,
                                  string firebird = "",
                                  string mysql = "",
                                  string filtros = "",
                                  string titulo = "",
                                  string fontColor = "",
                                  string backgroundColor = "",
                                  string Empresas = "",
                                  string Position = "",
                                  string requisicaointerna = "")
        {
            try
            {
                // Set at the very start so both branches see it; it is true only for "1" after
                // trimming and lower-casing.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // An empty id selects the report branch; any other id value selects the filter
                // branch below.
                if (string.IsNullOrEmpty(id))
                {
                    var filtroObj = new Filtro(filtros);

                    // Without filter values, the action stops with an empty JSON result carrying
                    // no data, before any context is opened.
                    if (!filtroObj.ContemValores())
                        return new JsonResult()
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet
                        };

                    // Empresas is used as received here, with no HTML decoding or &quot;
                    // replacement, unlike in the export actions.
                    if (!string.IsNullOrEmpty(Empresas))
                        filtroObj.AddFiltro("empresas", Empresas, string.Empty, "lista");

                    ContextConfigService con = new ContextConfigService();
                    DbContext dataContext;
                    // A value made only of commas counts as empty, so the next source is tried.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        dataContext = con.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        dataContext = con.ConfigFirebird(firebird);
                    else
                        dataContext = new ContextEntity();

                    var service = new FCVMultilinhasService(dataContext, filtroObj);
                    var model = service.GetData(false);
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVMultilinhas/ExportPdf";
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVMultilinhas/ExportExcel");
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "FCV Resumida Multilinhas";
                    model.Empresas = Empresas;
                    // Renders Index directly; this controller has no separate parameter page.
                    return View("Index", model);
                }
                else
                {
                    var filtroObj = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                        filtroObj.AddFiltro("empresas", Empresas, string.Empty, "lista");

                    // This constructor takes no context, so the filter branch opens no database
                    // connection here.
                    var service = new FCVMultilinhasService(filtroObj);
                    // The service's result is returned as the action result unchanged.
                    return service.GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "",
                                    string filtros = "", string Empresas = "")
        {
            try
            {
                // filtros is URL-decoded and then HTML-decoded before parsing, so a value carrying
                // both encodings still parses.
                var filtroObj = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", Empresas.Replace("&quot;", "\""),
                            string.Empty, "lista");

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();

                var service = new FCVMultilinhasService(dataContext, filtroObj);
                return new JsonResult()
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Null after logging, so the caller receives no JSON body.
                return null;
            }
        }

        /// <summary>
        /// Uses the same decoding, filters and source choice as ExportPdf; only GenerateExcel
        /// differs.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "",
                                      string filtros = "", string Empresas = "")
        {
            try
            {
                var filtroObj = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", Empresas.Replace("&quot;", "\""),
                            string.Empty, "lista");

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();

                var service = new FCVMultilinhasService(dataContext, filtroObj);
                return new JsonResult()
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
