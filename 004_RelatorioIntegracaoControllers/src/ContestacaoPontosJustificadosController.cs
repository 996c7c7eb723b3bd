/*
 * Serves the justified-points contestation report with four actions that share one pattern. Each
 * action builds a Filtro from request values, picks a DbContext from the mysql or firebird
 * arguments, and asks a ContestacaoPontosJustificadosService for parameters, the report body, or
 * an Excel or PDF export. Index fills the model with the addresses of GetData and both exports,
 * using an AppSettings base selected through a flag stored on Util. Unlike the sibling reports, no
 * evaluation-type filter is built here.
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
    public class ContestacaoPontosJustificadosController : Controller
    {
        /// <summary>
        /// Parameter page. The raw filtros string seeds the Filtro and is stored on the model
        /// unchanged.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro filter = new Filtro(filtros);

                // Applies only to a non-empty Empresas, which is decoded from HTML entities first;
                // for example, "&amp;" becomes "&".
                if (!string.IsNullOrEmpty(Empresas)) filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                System.Data.Entity.DbContext context;
                ContextConfigService config = new ContextConfigService();

                // Removing commas makes an all-comma value count as empty, so ",," falls through
                // to firebird and then to the "ConnectionEntity" connection name. mysql is checked
                // first, and the original string is passed on.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoPontosJustificadosService service = new ContestacaoPontosJustificadosService(context, filter);
                // GetParams is called before the flag is set, and the fields after the flag
                // assignment depend on it.
                IBaseViewModel model = service.GetParams();

                // True only when the trimmed, lower-cased value equals "1". GetRequisicaoInterna
                // supplies the resulting key for ServerAddress, Requisicao and every address
                // below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                // The AppSettings entry selected by the flag is the base shared by ServerAddress
                // and the three action addresses.
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Contestação Pontos Justificados";
                model.Empresas = HttpUtility.HtmlDecode(Empresas);
                model.Position = Position;
                model.Requisicao = Util.GetRequisicaoInterna;
                // Plain concatenation: the base must already end with the separator for the path
                // to join correctly.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/ExportPdf";
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/ExportExcel");
                // Only Index provides ViewAddressData; it points at GetData.
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/GetData");

                // Shared "Params" view; GetData renders this controller's "Index" view instead.
                return View("Params", model);
            }
            catch (Exception ex)
            {
                // Any exception is logged and the shared 404 error view is shown.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Report body. The filter is rebuilt from separate fields, with the period as datainicio
        /// and datafim, and the report has no evaluation-type filter.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",  string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "")
        {
            try
            {
                // Must run before the AppSettings lookups, which all use the key Util.Requisicao
                // returns.
                requisicao = Util.Requisicao(requisicao);
                Filtro filter = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // One "entre" filter spans datainicio to datafim.
                filter.AddFiltro("data", datainicio, datafim, "entre", "");
                filter.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista", "");
                // The list filters are added even when empty, unlike Empresas.
                filter.AddFiltro("setores", setores, string.Empty, "lista", "");

                // Text form of the filter as built from the request. It is stored in
                // model.filtros.
                string _filtro = filter.ToString();

                System.Data.Entity.DbContext context;
                ContextConfigService config = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoPontosJustificadosService service = new ContestacaoPontosJustificadosService(context, filter);
                // A missing width is sent as 0.
                service.setTotalWidth(width ?? 0);
                IBaseViewModel model = service.GetData();
                // With no model, the action returns null and MVC sends an empty response.
                if (model != null)
                {
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = _filtro;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Contestação Pontos Justificados";
                    model.Empresas = HttpUtility.HtmlDecode(Empresas);
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    // Same address construction as Index, without a ViewAddressData entry.
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ContestacaoPontosJustificados/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ContestacaoPontosJustificados/ExportExcel");

                    // Partial render of the Index view, without a layout.
                    return PartialView("Index", model);
                }

                // Only reached when GetData produced no model.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Excel export. Its filter is GetData's plus a login filter.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                Filtro filter = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // "Período" as the fifth argument appears only in the Excel export; ExportPdf and
                // GetData pass an empty string.
                filter.AddFiltro("data", datainicio, datafim, "entre", "Período");
                filter.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista", "");
                filter.AddFiltro("setores", setores, string.Empty, "lista", "");
                // Login is matched with "igual" and is added even when empty.
                filter.AddFiltro("login", login, string.Empty, "igual", "");

                System.Data.Entity.DbContext context;
                ContextConfigService config = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoPontosJustificadosService service = new ContestacaoPontosJustificadosService(context, filter);

                // AllowGet lets GET requests receive this JSON; without it MVC throws.
                return new JsonResult
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Failures are logged and return null rather than a view.
                return null;
            }
        }

        /// <summary>
        /// PDF export, set up like ExportExcel apart from the period filter's fifth argument.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                Filtro filter = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");

                // Empty fifth argument, as in GetData.
                filter.AddFiltro("data", datainicio, datafim, "entre", "");
                filter.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista", "");
                filter.AddFiltro("setores", setores, string.Empty, "lista", "");
                filter.AddFiltro("login", login, string.Empty, "igual", "");

                System.Data.Entity.DbContext context;
                ContextConfigService config = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoPontosJustificadosService service = new ContestacaoPontosJustificadosService(context, filter);

                // The result of GeneratePDF is serialized as the JSON payload.
                return new JsonResult
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Logged, then a null JsonResult is returned.
                return null;
            }
        }
    }
}
