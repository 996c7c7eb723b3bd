/*
 * Serves a line-efficiency report across several requests. Index renders the parameter page,
 * GetLinhas returns a line list as JSON, GetData renders the report body, and ExportPdf and
 * ExportExcel return generated output as JSON. Each action builds its own Filtro from query values
 * and its own database context, so the controller keeps no data between requests. Index and
 * GetData write the addresses of the other actions into the model. Failures are logged; the view
 * actions then show the error view and the JSON actions return null.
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
    public class FCVEficienciaLinhaController : Controller
    {
        /// <summary>
        /// Every parameter defaults to empty or null, so a bare request still reaches the service.
        /// filtros seeds the Filtro, while titulo, fontColor, backgroundColor and Position are only
        /// copied into the model for the view.
        /// </summary>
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
                var filtroObj = new Filtro(filtros);

                // Empresas arrives HTML-encoded and is decoded before it becomes a list filter;
                // when it is empty, no company filter is added at all.
                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                // Commas are stripped only for this test, so a value such as ",," counts as empty
                // and the next source is tried. mysql wins over firebird, and ContextEntity is
                // used when neither has content. The untouched string is what goes to ConfigMySql
                // or ConfigFirebird.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();

                var service = new FCVEficienciaLinhaService(dataContext, filtroObj);

                // The model comes from the service first; every assignment below overwrites or
                // adds to what GetParams returned.
                var model = service.GetParams();
                // This must run before the AppSettings lookups below, because
                // Util.GetRequisicaoInterna supplies the key they read. The flag is true only for
                // "1" after trimming and lower-casing, so " 1 " counts and "true" does not.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                // The configured base is joined to the route with no separator added, so the
                // setting must end in a slash for the addresses below to be well formed.
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "FCV Eficiência de Linha";
                model.Empresas = HttpUtility.HtmlDecode(Empresas);
                model.Position = Position;
                model.Requisicao = Util.GetRequisicaoInterna;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/ExportPdf";
                // The Excel, data and line addresses travel in the dados map rather than in
                // dedicated properties; the view reads them by these exact keys.
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/ExportExcel");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/GetData");
                model.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVEficienciaLinha/GetLinhas");
                // This renders the Params view, not Index; the report itself is fetched afterwards
                // through the GetData address set above.
                return View("Params", model);
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad connection string or bad filter text, is logged and
                // answered with the shared 404 error view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the lines that match the chosen companies, period and vehicles as JSON, so the
        /// parameter page can fill a line selector.
        /// </summary>
        public JsonResult GetLinhas(string firebird = "",
                                    string mysql = "",
                                    string Empresas = "",
                                    string datainicio = "",
                                    string datafim = "",
                                    string veiculos = "")
        {
            try
            {
                // This starts from an empty Filtro; unlike Index, no filtros string is taken here,
                // only the explicit query values.
                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // The period is one "entre" filter with datainicio as the first value and datafim
                // as the second; both are passed as received, even when empty.
                filtroObj.AddFiltro("data", datainicio, datafim, "entre");
                // Here the unused second value is null, while the other actions pass an empty
                // string in the same slot.
                filtroObj.AddFiltro("veiculos", veiculos, null, "lista");

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();

                var service = new FCVEficienciaLinhaService(dataContext, filtroObj);

                return Json(service.LoadLinhas(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // After logging, null is returned, so the page gets no JSON body rather than an
                // error view.
                return null;
            }
        }

        /// <summary>
        /// Builds the report body with all selections applied and returns it as a partial view.
        /// </summary>
        public ActionResult GetData(string id = "",
                                    int? width = null,
                                    int? height = null,
                                    string firebird = "",
                                    string mysql = "",
                                    string titulo = "",
                                    string fontColor = "",
                                    string backgroundColor = "",
                                    string Empresas = "",
                                    string Position = "",
                                    string datainicio = "",
                                    string datafim = "",
                                    string veiculos = "",
                                    string linhas = "",
                                    string requisicao = "")
        {
            try
            {
                // Util.Requisicao turns the raw requisicao value into the AppSettings key used
                // below, instead of the flag that Index sets on Util.
                requisicao = Util.Requisicao(requisicao);
                IBaseViewModel model;

                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtroObj.AddFiltro("data", datainicio, datafim, "entre");
                filtroObj.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                filtroObj.AddFiltro("linhas", linhas, string.Empty, "lista");

                // The filter text is serialized from the Filtro built here, before the service
                // exists; this text, not any incoming filtros value, becomes model.filtros.
                var filtros = filtroObj.ToString();

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();

                var service = new FCVEficienciaLinhaService(dataContext, filtroObj);
                // A missing width becomes 0 before it is passed as the total width.
                service.setTotalWidth(width ?? 0);
                model = service.GetData(false);

                // When the service returns no model, all the setup below is skipped.
                if (model != null)
                {
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "FCV Eficiência de Linha";
                    model.Empresas = HttpUtility.HtmlDecode(Empresas);
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/ExportExcel");
                    model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/GetData");
                    model.dados.Add("ViewAddressLinhas", WebConfigurationManager.AppSettings[requisicao] + "FCVEficienciaLinha/GetLinhas");

                    // PartialView applies no layout around the Index view.
                    return PartialView("Index", model);
                }

                // This is reached only when GetData produced no model; MVC treats a null action
                // result as an empty response.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the same empresas, data, veiculos and linhas filters that GetData uses, and
        /// returns the service's PDF output wrapped as JSON.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "",
                                    string mysql = "",
                                    string datainicio = "",
                                    string datafim = "",
                                    string veiculos = "",
                                    string linhas = "",
                                    string requisicao = "",
                                    string Empresas = "",
                                    string login = "")
        {
            try
            {
                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtroObj.AddFiltro("data", datainicio, datafim, "entre");
                filtroObj.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                filtroObj.AddFiltro("linhas", linhas, string.Empty, "lista");

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();
                var service = new FCVEficienciaLinhaService(dataContext, filtroObj);

                // Without AllowGet, ASP.NET MVC refuses to send JSON for a GET request, so this
                // setting lets the result be fetched with a plain GET.
                return new JsonResult()
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // As in GetLinhas, the caller receives no JSON body after a logged failure.
                return null;
            }
        }

        /// <summary>
        /// Uses the same filters and source choice as ExportPdf; only the service call differs.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "",
                                    string mysql = "",
                                    string datainicio = "",
                                    string datafim = "",
                                    string veiculos = "",
                                    string linhas = "",
                                    string requisicao = "",
                                    string Empresas = "",
                                    string login = "")
        {
            try
            {
                var filtroObj = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtroObj.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtroObj.AddFiltro("data", datainicio, datafim, "entre");
                filtroObj.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                filtroObj.AddFiltro("linhas", linhas, string.Empty, "lista");

                DbContext dataContext;
                ContextConfigService con = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    dataContext = con.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    dataContext = con.ConfigFirebird(firebird);
                else
                    dataContext = new ContextEntity();

                var service = new FCVEficienciaLinhaService(dataContext, filtroObj);

                // GenerateExcel's result becomes the Data of the JSON result, so the MVC JSON
                // serializer must be able to serialize whatever it returns.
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
