/*
 * Serves the "Contestação Resumo Avaliação" report through four MVC actions. Index renders a
 * parameter form, GetData renders the report body as a partial view, and ExportExcel and ExportPdf
 * return generated files as JSON. Each action turns request values into a Filtro and picks a
 * DbContext from the mysql and firebird values. It then hands both to
 * ContestacaoResumoAvaliacaoService. The two view actions also copy the request's display settings
 * onto the view model the service returns. They build addresses from an appSettings entry whose
 * key comes from Util, so the form produced by Index calls back into GetData and the two exports
 * of this same controller.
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
    public class ContestacaoResumoAvaliacaoController : Controller
    {
        /// <summary>
        /// Builds the parameter form. The Filtro is rebuilt from the serialized filtros string, and
        /// that same string is echoed back on data.filtros. The company filter is added only when
        /// Empresas has text, after HTML decoding undoes entity escaping such as &amp;amp; in the
        /// query value.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                  string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                DbContext context;
                ContextConfigService config = new ContextConfigService();
                // The context is chosen in a fixed order: MySQL first, then Firebird, then the
                // named "ConnectionEntity" connection. Commas are removed only for the emptiness
                // test, so mysql = ",," becomes "" and counts as absent. The original string,
                // commas included, is what ConfigMySql or ConfigFirebird receives.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoResumoAvaliacaoService service = new ContestacaoResumoAvaliacaoService(context, filtro);

                // GetParams supplies the model behind the form, and the assignments below fill in
                // the request-specific fields on it.
                IBaseViewModel data = service.GetParams();

                // Only "1" sets the flag, after trimming and lower-casing, so " 1 " counts but
                // "true" does not. The value is assigned on the Util type, not on this controller.
                // Every AppSettings lookup below reads Util.GetRequisicaoInterna, so this line
                // must stay ahead of them.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                data.id = id;
                data.width = width;
                data.height = height;
                data.firebird = firebird;
                data.mysql = mysql;
                data.filtros = filtros;
                // The appSettings value is used as a base address, and route names are
                // concatenated to it with no separator. The configured value therefore needs its
                // trailing slash for "ContestacaoResumoAvaliacao/ExportPdf" to land on a valid
                // path.
                data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                data.DashboardTitle = titulo;
                data.FontColor = fontColor;
                data.BackgroundColor = backgroundColor;
                data.Title = "Contestação Resumo Avaliação";
                data.Empresas = HttpUtility.HtmlDecode(Empresas);
                data.Position = Position;
                data.Requisicao = Util.GetRequisicaoInterna;
                data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoResumoAvaliacao/ExportPdf";
                // dados holds the addresses the form needs beyond ViewAddress: the Excel export
                // here, and the GetData action on the next line.
                data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoResumoAvaliacao/ExportExcel");

                data.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoResumoAvaliacao/GetData");

                // The model is rendered with the shared "Params" view rather than a view named
                // after this action.
                return View("Params", data);
            }
            catch (Exception ex)
            {
                // Whatever the cause, the exception is logged and the user sees the 404 error
                // view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Renders the report body. The filter is built from individual query values rather than a
        /// serialized string. Its ToString form is then stored in data.filtros, so the partial view
        /// carries the filter actually applied.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
                                   string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
                    string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "")
        {
            try
            {
                // Util.Requisicao turns the incoming value into the appSettings key for every
                // address below. This action uses that local key, not the static flag that Index
                // sets.
                requisicao = Util.Requisicao(requisicao);
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                // The date range goes in as the two bounds of an "entre" filter, while list
                // filters leave the second value empty. These three filters are added even when
                // their values are empty, unlike empresas. How Filtro treats an empty value is
                // left to it.
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");

                string filtros = filtro.ToString();

                DbContext context;
                ContextConfigService config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoResumoAvaliacaoService service = new ContestacaoResumoAvaliacaoService(context, filtro);

                // A missing width becomes 0 for the service. For example, a request without width
                // calls setTotalWidth(0), while data.width below keeps the null.
                service.setTotalWidth(width ?? 0);

                var data = service.GetData(false);

                // When the service returns null, the action returns null, which MVC turns into an
                // empty response. The caller then gets no markup and no error view.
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
                    data.Title = "Contestação Resumo Avaliação";
                    data.Empresas = HttpUtility.HtmlDecode(Empresas);
                    data.Position = Position;
                    data.Requisicao = requisicao;
                    // No ViewAddressData entry is added here, because this view only needs the
                    // export addresses.
                    data.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ContestacaoResumoAvaliacao/ExportPdf";
                    data.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ContestacaoResumoAvaliacao/ExportExcel");

                    // PartialView renders "Index" without a layout, so the markup can be inserted
                    // into the page that hosts the form.
                    return PartialView("Index", data);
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
        /// Uses the same filter as GetData plus a "login" equality filter, and passes an extra
        /// "Período" argument on the date filter that ExportPdf does not pass. The result goes out
        /// as JSON, and AllowGet is needed because MVC rejects JSON results on GET requests
        /// otherwise.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "",
            string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("data", datainicio, datafim, "entre", "Período");
                filtro.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");
                filtro.AddFiltro("login", login, string.Empty, "igual");

                DbContext context;
                ContextConfigService config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoResumoAvaliacaoService service = new ContestacaoResumoAvaliacaoService(context, filtro);

                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // On failure the error is logged and null is returned, so the client receives an
                // empty response instead of JSON.
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Mirrors ExportExcel with the same filters, including login, but without the "Período"
        /// argument, and asks the service for a PDF.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "",
                                   string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");

                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");
                filtro.AddFiltro("login", login, string.Empty, "igual");

                DbContext context;
                ContextConfigService config = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = config.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = config.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                ContestacaoResumoAvaliacaoService service = new ContestacaoResumoAvaliacaoService(context, filtro);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
