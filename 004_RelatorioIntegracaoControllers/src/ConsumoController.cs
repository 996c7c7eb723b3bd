/*
 * Serves the "RPM x Tempo" consumption report as ASP.NET MVC actions. Index renders the parameter
 * screen. The other actions answer the URLs that Index puts on the model: the agrupamento and
 * subtipo option lists, the chart partial, and the Excel and PDF exports. Every action follows the
 * same path: it turns query-string arguments into a Filtro, picks a DbContext from the mysql or
 * firebird argument or the named default connection, and passes both to a new ConsumoService whose
 * result it returns. The controller keeps no fields, and every endpoint URL is built from an
 * appSettings base address chosen by a key that Util supplies.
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
    /// <summary>
    /// Each action creates its own Filtro, context and service, so the controller object carries no
    /// filter state from one request to the next.
    /// </summary>
    public class ConsumoController : Controller
    {
        /// <summary>
        /// Builds the parameter page. It seeds the filter from the serialized filtros string and
        /// asks the service for parameter data. It then stamps display settings and endpoint URLs
        /// onto the returned model and renders the Params view. Any exception is logged and the
        /// shared _404 error view is rendered instead.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Filtro(filtros) rebuilds filters from their string form. GetData stores
                // filtro.ToString() in the same filtros field, so the two forms meet here.
                var filtro = new Filtro(filtros);
                // Empresas arrives HTML-encoded and is decoded before it becomes a list filter.
                // When it is null or empty, no company filter is added at all.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // A date filter is added with empty start and end and the comparison type mes
                // before the service reads its parameters.
                filtro.AddFiltro("data", string.Empty, string.Empty, "mes");
                DbContext context;
                var configService = new ContextConfigService();
                // A non-empty mysql takes precedence over firebird, and the named ConnectionEntity
                // connection is the fallback. Commas are stripped only for this test, so "," or
                // ",," counts as empty, while the unmodified string, commas included, is what the
                // config method receives.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                var service = new ConsumoService(context, filtro);
                // GetParams runs before any display field is set, so it works only from the filter
                // and the context. The returned model is filled in afterwards.
                IBaseViewModel dadosGrafico = service.GetParams();
                // This must run before the Util.GetRequisicaoInterna reads below, which use it as
                // the appSettings key for the server address and every URL. Only the text "1",
                // after trimming and lower-casing, sets it true: " 1 " does, "" or "yes" do not.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                dadosGrafico.id = id;
                dadosGrafico.width = width;
                dadosGrafico.height = height;
                dadosGrafico.firebird = firebird;
                dadosGrafico.mysql = mysql;
                dadosGrafico.filtros = filtros;
                // If the key is missing from appSettings the indexer yields null. String
                // concatenation treats null as empty, so the URLs below then become bare relative
                // paths such as "Consumo/ExportPdf".
                dadosGrafico.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                dadosGrafico.DashboardTitle = titulo;
                dadosGrafico.FontColor = fontColor;
                dadosGrafico.BackgroundColor = backgroundColor;
                dadosGrafico.Title = "RPM x Tempo";
                dadosGrafico.Empresas = HttpUtility.HtmlDecode(Empresas);
                dadosGrafico.Position = Position;
                dadosGrafico.Requisicao = Util.GetRequisicaoInterna;
                // The PDF endpoint is placed in ViewAddress; the remaining endpoints go into dados
                // under fixed keys. Renaming a key or a route changes what the parameter page
                // receives.
                dadosGrafico.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/ExportPdf";
                dadosGrafico.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/ExportExcel");
                dadosGrafico.dados.Add("ViewAddresAgrupamento", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/LoadAgrupamento");
                dadosGrafico.dados.Add("ViewAddresSubTipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/LoadSubTipo");
                dadosGrafico.dados.Add("ViewAddresSubTipoVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/LoadSubTipoVeiculos");
                dadosGrafico.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Consumo/GetData");
                return View("Params", dadosGrafico);
            }
            catch (Exception ex)
            {
                // Failures from any step, including context configuration, end here; the caller
                // sees only the error view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the agrupamento options for the current filter set as JSON that GET requests may
        /// receive. Unlike GetData, tipo and agrupamento use the two-argument AddFiltro, so no
        /// comparison type is given. On an exception it logs and returns null, which MVC turns into
        /// an empty response.
        /// </summary>
        public JsonResult LoadAgrupamento(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "",
            string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "")
        {
            try
            {
                // Starts from an empty Filtro rather than a serialized string, so only this
                // request's arguments shape the query.
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("tipo", tipo);
                filtro.AddFiltro("agrupamento", agrupamento);
                // The date comparison comes from tipodata, while hora always uses entre with
                // horainicio and horafim as its bounds.
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                filtro.AddFiltro("hora", horainicio, horafim, "entre");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista");
                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                var service = new ConsumoService(context, filtro);
                return Json(service.LoadAgrupamento(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Renders the chart as the Index partial view. The filters are rebuilt from individual
        /// arguments, the service is told the available width, and the GetData(false) result
        /// receives display settings and export URLs. When the service returns null the action
        /// returns null, giving an empty response; exceptions are logged and the _404 view is
        /// rendered.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
                                    string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "",
                                    string diaSemana = "", string agrupamento = "", string requisicao = "", float? variacao = null, string tpVariacao = "", float? media = null, string tpMedia = "",
                                    string subtipo1 = "", string subtipo2 = "", string subtipo3 = "")
        {
            try
            {
                // Util.Requisicao maps the incoming requisicao to the key used for every
                // appSettings lookup below, so it must come first. Unlike Index, this action does
                // not assign Util.SetRequisicaoInterna.
                requisicao = Util.Requisicao(requisicao);
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // Here tipo and agrupamento carry the explicit comparison igual, which the
                // option-list actions leave out.
                filtro.AddFiltro("tipo", tipo, string.Empty, "igual");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual");
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista");
                filtro.AddFiltro("hora", horainicio, horafim, "entre");

                // Three separate subtipo list filters, each passed even when its value is empty.
                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista");
                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista");
                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista");

                // A null float? becomes an empty string through ToString, and tpVariacao gives the
                // comparison type. A value such as 2.5 is formatted with the current culture, so
                // it may arrive as "2,5".
                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao);
                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia);

                // The filter is serialized here and later stored in dadosGrafico.filtros, so the
                // rendered chart carries the exact filter string that produced it.
                var filtros = filtro.ToString();
                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                var service = new ConsumoService(context, filtro);
                // A missing width becomes 0; width=800 calls setTotalWidth(800).
                service.setTotalWidth(width ?? 0);
                IBaseViewModel dadosGrafico = service.GetData(false);
                if (dadosGrafico != null)
                {
                    dadosGrafico.id = id;
                    dadosGrafico.width = width;
                    dadosGrafico.height = height;
                    dadosGrafico.firebird = firebird;
                    dadosGrafico.mysql = mysql;
                    dadosGrafico.filtros = filtros;
                    // This uses the key returned by Util.Requisicao above, and the relative
                    // endpoint paths below are appended to this base.
                    dadosGrafico.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    dadosGrafico.DashboardTitle = titulo;
                    dadosGrafico.FontColor = fontColor;
                    dadosGrafico.BackgroundColor = backgroundColor;
                    dadosGrafico.Title = "RPM x Tempo";
                    dadosGrafico.Empresas = HttpUtility.HtmlDecode(Empresas);
                    dadosGrafico.Position = Position;
                    dadosGrafico.Requisicao = requisicao;
                    dadosGrafico.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "Consumo/ExportPdf";
                    dadosGrafico.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // Only the Excel URL goes into dados here; the option-list and data URLs are
                    // set only by Index.
                    dadosGrafico.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "Consumo/ExportExcel");
                    return PartialView("Index", dadosGrafico);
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
        /// Takes the same filters as LoadAgrupamento plus a subtipo list, and returns
        /// service.LoadSubTipo() as GET-allowed JSON. On an exception it logs and returns null.
        /// </summary>
        public JsonResult LoadSubTipo(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "",
                                        string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string subtipo = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("tipo", tipo);
                filtro.AddFiltro("agrupamento", agrupamento);
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                filtro.AddFiltro("hora", horainicio, horafim, "entre");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista");
                filtro.AddFiltro("subtipo", subtipo, string.Empty, "lista");

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new ConsumoService(context, filtro);
                return Json(service.LoadSubTipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// The arguments and filters are identical to LoadSubTipo; only the service call differs,
        /// returning LoadSubTipoVeiculos() instead.
        /// </summary>
        public JsonResult LoadSubTipoVeiculos(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = ""
                                            , string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string subtipo = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("tipo", tipo);
                filtro.AddFiltro("agrupamento", agrupamento);
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                filtro.AddFiltro("hora", horainicio, horafim, "entre");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista");
                filtro.AddFiltro("subtipo", subtipo, string.Empty, "lista");
                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new ConsumoService(context, filtro);
                return Json(service.LoadSubTipoVeiculos(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Builds the same filters as GetData, but every non-company filter gets a fifth argument
        /// such as "Tipo", "Data" or "Variação", which ExportPdf omits. The company filter takes
        /// none. The result of GenerateExcel is returned as GET-allowed JSON, or null when anything
        /// throws.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string tipo = "", string datainicio = "", string datafim = "",
                                        string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "",
                                        string agrupamento = "", string requisicao = "", float? variacao = null, string tpVariacao = "", float? media = null, string tpMedia = "",
                                        string subtipo1 = "", string subtipo2 = "", string subtipo3 = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filtro.AddFiltro("tipo", tipo, string.Empty, "igual", "Tipo");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "Agrupamento");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "Data");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "Dia Semana");
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "Hora");

                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "SubTipo1");
                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "SubTipo2");
                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista", "SubTipo3");

                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao, "Variação");
                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia, "Média");

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                // The service is created only after every filter is added, so it sees the complete
                // set.
                var service = new ConsumoService(context, filtro);
                return new JsonResult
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
        /// <summary>
        /// Mirrors ExportExcel with the same arguments and comparison types but no fifth arguments,
        /// and returns the result of GeneratePDF as GET-allowed JSON, or null after logging an
        /// exception.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string tipo = "", string datainicio = "", string datafim = "",
                                        string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "",
                                        string agrupamento = "", string requisicao = "", float? variacao = null, string tpVariacao = "", float? media = null, string tpMedia = "",
                                        string subtipo1 = "", string subtipo2 = "", string subtipo3 = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("tipo", tipo, string.Empty, "igual");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual");
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista");
                filtro.AddFiltro("hora", horainicio, horafim, "entre");

                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista");
                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista");
                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista");

                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao);
                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia);

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var service = new ConsumoService(context, filtro);
                return new JsonResult
                {
                    Data = service.GeneratePDF(),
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
