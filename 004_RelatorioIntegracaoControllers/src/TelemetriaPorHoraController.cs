/*
 * Serves an hourly telemetry report as ASP.NET MVC actions. Index renders the "Params" screen and
 * puts into the view model the URLs of this controller's other actions, which the client page
 * calls: GetData renders the report partial, ExportPdf and ExportExcel return generated files as
 * JSON, and the Load* actions return JSON option lists. Apart from Index's early return for a
 * non-empty id, each action turns its query parameters into a Filtro, picks a DbContext (MySQL,
 * then Firebird, then the default ContextEntity), and builds a TelemetriaPorHoraService from
 * repositories that share that one context. Failures are logged and become an error view or a null
 * result.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Diagnostics;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Contexto = Dashboard.Contexto;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no fields, so no state is shared between actions; each request builds its own context,
    /// filter and service from scratch.
    /// </summary>
    public class TelemetriaPorHoraController : Controller
    {
        /// <summary>
        /// Every parameter has a default, so a bare request still reaches the view. The filtros
        /// string is kept on the view model so that later calls carry the same filter.
        /// </summary>
        public ActionResult Index(
            string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // A non-empty id short-circuits before any database work and returns a JsonResult
                // with no Data set.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // Starts from the serialized filter the caller passes. By contrast, GetData and
                // the Load* actions start from an empty Filtro and build it from individual
                // fields.
                Filtro filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // HTML-encoded quotes in the company list are turned back into real quote
                    // characters before the list filter is added. GetData and the exports strip
                    // them instead.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // Context selection, repeated in every action below: mysql wins if it has any
                // character other than commas, else firebird, else ContextEntity. For example
                // mysql="," and firebird="x" is treated as empty MySQL, so ConfigFirebird("x") is
                // used.
                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                // This constructor takes only the operations, hourly telemetry and
                // telemetry-configuration repositories, which is enough for GetParams to fill the
                // parameter screen.
                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                new Repository<Contexto.Models.Operacoes>(context),
                new Repository<Contexto.Models.TelemetriaHro>(context),
                new Repository<Contexto.Models.ConfiguracoesTelemetria>(context),
                filtro);

                // The service supplies the view model; everything below only adds request values
                // and addresses to it.
                IBaseViewModel viewModel = telemetriaPorHoraService.GetParams();

                // The flag is true only when the trimmed, lower-cased value is exactly "1" (" 1 "
                // is true; "true" or "" is false). It must be set before the lines below, because
                // GetRequisicaoInterna is then used as the AppSettings key for every address.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtros;
                // If the chosen AppSettings key is missing, the indexer returns null. The
                // concatenations below then produce bare relative paths such as
                // "TelemetriaPorHora/ExportPdf".
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                // The report title is fixed here rather than taken from a parameter; titulo goes
                // to DashboardTitle instead.
                viewModel.Title = "Telemetria Por Hora";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                // Requisicao carries the key forward so that later calls from the page can pass it
                // back as the requisicao parameter.
                viewModel.Requisicao = Util.GetRequisicaoInterna;
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/ExportPdf";
                // These dados keys are read by name on the client side. Each key's value points at
                // the action of this controller with the matching name, so renaming a key or an
                // action must be done on both sides.
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/GetData");
                viewModel.dados.Add("ViewAddresSubtipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadSubtipo");
                viewModel.dados.Add("ViewAddresTipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadTipo");
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/ExportExcel");
                viewModel.dados.Add("ViewAddresVinculacao", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadVinculacao");
                viewModel.dados.Add("ViewAddresSubtipoVinculo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadSubtipoVinculacao");
                viewModel.dados.Add("ViewAddresCarregaOperacao", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorHora/LoadOperacaoGrupoMacro");

                return View("Params", viewModel);
            }
            catch (Exception e)
            {
                // Any exception, including a failing context configuration, is logged and answered
                // with the shared 404 error view instead of the parameter screen.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Unlike Index, the filter is built from individual fields and then serialized. The page
        /// is selected by page, and the boolean switches are copied straight onto the service.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", int page = 0, string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "", string subTipo = "", string operacaoPagina = "", string tipo_relatorio = "", bool ranking_sintetico = false, bool pontos = false, string km_corte = "", string requisicao = "", bool agrupado = false)
        {
            try
            {
                // Util.Requisicao turns the incoming value into the AppSettings key used for all
                // addresses in this response.
                requisicao = Util.Requisicao(requisicao);
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here the encoded quotes are removed, not converted to '"', so the company
                    // list reaches the filter without quote characters.
                    Empresas = Empresas.Replace("&quot;", "");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }
                // The date filter uses the "entre" mode with horaInicial and horaFinal as its two
                // bounds; either may be an empty string.
                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");

                filtro.AddFiltro("operacao", operacao);
                filtro.AddFiltro("tipo", tipo);
                filtro.AddFiltro("subTipo", subTipo, null, "lista");
                // The page operation is filtered only for the detailed report; a synthetic ranking
                // request leaves it out of the filter.
                if (!ranking_sintetico) filtro.AddFiltro("operacaoPagina", operacaoPagina);
                filtro.AddFiltro("tipo_relatorio", tipo_relatorio);
                // Booleans are stored as "True" or "False" via bool.ToString. ExportPdf and
                // ExportExcel later read ranking_sintetico back from the serialized filter with
                // Convert.ToBoolean, which accepts that form.
                filtro.AddFiltro("ranking_sintetico", ranking_sintetico.ToString());
                // km_corte is added with the "maior" mode, so it acts as a greater-than cut-off.
                filtro.AddFiltro("km_corte", km_corte, null, "maior");
                filtro.AddFiltro("pontos", pontos.ToString());

                // The filter is serialized only after every AddFiltro call, so the string handed
                // to the view, and from there to the exports, holds all of them.
                string filtros = filtro.ToString();

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                // Sends every SQL command Entity Framework issues on this context to the debug
                // output, which helps when tracing the report's queries.
                context.Database.Log = s => Debug.WriteLine(s);

                // The arguments are positional and all share one context. ExportPdf and
                // ExportExcel pass the same 22 repositories in the same order, so a change to this
                // list has to be made in all three places.
                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.TelemetriaHro>(context),
                    new Repository<Contexto.Models.TelemetriaHroa1>(context),
                    new Repository<Contexto.Models.TelemetriaHroa2>(context),
                    new Repository<Contexto.Models.TelemetriaHrom>(context),
                    new Repository<Contexto.Models.TelemetriaRo>(context),
                    new Repository<Contexto.Models.TelemetriaRoa1>(context),
                    new Repository<Contexto.Models.TelemetriaRoa2>(context),
                    new Repository<Contexto.Models.TelemetriaRom>(context),
                    new Repository<Contexto.Models.AlarmesHroTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesHroa1Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesHroa2Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesHromTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoa1Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoa2Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesRomTelemetria>(context),
                    new Repository<Contexto.Models.OperacoesVinculacoesTabelas>(context),
                    new Repository<Contexto.Models.Operacoes>(context),
                    new Repository<Contexto.Models.Veiculos>(context),
                    new Repository<Contexto.Models.Motoristas>(context),
                    new Repository<Contexto.Models.Agrupamento>(context),
                    new Repository<Contexto.Models.DescricaoAlarmesOperacao>(context),
                    filtro
                );

                // A missing width becomes 0. These settings are assigned before GetData so that
                // the call runs with them.
                telemetriaPorHoraService.setTotalWidth(width ?? 0);
                telemetriaPorHoraService.page = page;
                telemetriaPorHoraService.ranking_sintetico = ranking_sintetico;
                telemetriaPorHoraService.pontos = pontos;
                telemetriaPorHoraService.agrupado = agrupado;

                // A null result skips all view-model decoration and falls through to return null.
                IBaseViewModel viewModel = telemetriaPorHoraService.GetData();

                // When the service returns no model, the action returns null, which MVC sends as
                // an empty response.
                if (viewModel != null)
                {
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Title = "Telemetria Por Hora";
                    viewModel.Empresas = Empresas;
                    viewModel.Position = Position;
                    viewModel.Requisicao = requisicao;
                    // Only the export and operation-loading addresses are added here; the
                    // parameter-screen addresses were set up by Index.
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "TelemetriaPorHora/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "TelemetriaPorHora/ExportExcel");
                    viewModel.dados.Add("ViewAddresCarregaOperacao", WebConfigurationManager.AppSettings[requisicao] + "TelemetriaPorHora/LoadOperacaoGrupoMacro");
                    // The report type is passed to the partial through dados as well as through
                    // the serialized filter.
                    viewModel.dados.Add("tipo_relatorio", tipo_relatorio);

                    // Renders the "Index" view as a partial, without the layout, so the page can
                    // insert it into the parameter screen.
                    return PartialView("Index", viewModel);
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the filter from the string that GetData serialized. Pontos, ordering and
        /// agrupado come from the request, not from that string.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", bool pontos = false, int? orderBy = null, bool orderType = true, string requisicao = "", bool agrupado = false)
        {
            try
            {
                // The filter string is URL-decoded first and HTML-decoded second. For example,
                // "%26quot%3B" becomes "&quot;" and then '"'.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                // Companies are added again from the request with quotes stripped, the same way
                // GetData adds them.
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", ""), string.Empty, "lista");

                // Pontos is appended from this request's own parameter, alongside the value
                // already present in the decoded filter.
                filtro.AddFiltro("pontos", pontos.ToString());

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.TelemetriaHro>(context),
                    new Repository<Contexto.Models.TelemetriaHroa1>(context),
                    new Repository<Contexto.Models.TelemetriaHroa2>(context),
                    new Repository<Contexto.Models.TelemetriaHrom>(context),
                    new Repository<Contexto.Models.TelemetriaRo>(context),
                    new Repository<Contexto.Models.TelemetriaRoa1>(context),
                    new Repository<Contexto.Models.TelemetriaRoa2>(context),
                    new Repository<Contexto.Models.TelemetriaRom>(context),
                    new Repository<Contexto.Models.AlarmesHroTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesHroa1Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesHroa2Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesHromTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoa1Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoa2Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesRomTelemetria>(context),
                    new Repository<Contexto.Models.OperacoesVinculacoesTabelas>(context),
                    new Repository<Contexto.Models.Operacoes>(context),
                    new Repository<Contexto.Models.Veiculos>(context),
                    new Repository<Contexto.Models.Motoristas>(context),
                    new Repository<Contexto.Models.Agrupamento>(context),
                    new Repository<Contexto.Models.DescricaoAlarmesOperacao>(context),
                    filtro
                );

                telemetriaPorHoraService.Requisicao = requisicao;
                // Read from the decoded filter, not from a request parameter. If it yields null,
                // Convert.ToBoolean gives false; a value that is not "True" or "False" throws and
                // ends in the catch below.
                telemetriaPorHoraService.ranking_sintetico = Convert.ToBoolean(filtro.PegarValorCampo("ranking_sintetico"));
                telemetriaPorHoraService.pontos = pontos;
                telemetriaPorHoraService.agrupado = agrupado;
                // Sorting options are set only for the PDF export; ExportExcel sets neither.
                telemetriaPorHoraService.orderBy = orderBy;
                telemetriaPorHoraService.orderType = orderType;

                // Whatever GeneratePDF returns is serialized as the JSON body. AllowGet is needed
                // because MVC otherwise refuses a JsonResult on a GET request.
                return new JsonResult
                {
                    Data = telemetriaPorHoraService.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // On failure the client gets an empty response instead of JSON, so the page has to
                // handle a missing body.
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as ExportPdf but sets no agrupado, orderBy or orderType, and
        /// calls GenerateExcel.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", bool pontos = false, string requisicao = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", ""), string.Empty, "lista");

                // As in ExportPdf, pontos from the request is appended to the decoded filter.
                filtro.AddFiltro("pontos", pontos.ToString());

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.TelemetriaHro>(context),
                    new Repository<Contexto.Models.TelemetriaHroa1>(context),
                    new Repository<Contexto.Models.TelemetriaHroa2>(context),
                    new Repository<Contexto.Models.TelemetriaHrom>(context),
                    new Repository<Contexto.Models.TelemetriaRo>(context),
                    new Repository<Contexto.Models.TelemetriaRoa1>(context),
                    new Repository<Contexto.Models.TelemetriaRoa2>(context),
                    new Repository<Contexto.Models.TelemetriaRom>(context),
                    new Repository<Contexto.Models.AlarmesHroTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesHroa1Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesHroa2Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesHromTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoTelemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoa1Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesRoa2Telemetria>(context),
                    new Repository<Contexto.Models.AlarmesRomTelemetria>(context),
                    new Repository<Contexto.Models.OperacoesVinculacoesTabelas>(context),
                    new Repository<Contexto.Models.Operacoes>(context),
                    new Repository<Contexto.Models.Veiculos>(context),
                    new Repository<Contexto.Models.Motoristas>(context),
                    new Repository<Contexto.Models.Agrupamento>(context),
                    new Repository<Contexto.Models.DescricaoAlarmesOperacao>(context),
                    filtro
                );

                // Same lookup as in ExportPdf; a missing field means false and an unparsable one
                // ends in the catch.
                telemetriaPorHoraService.ranking_sintetico = Convert.ToBoolean(filtro.PegarValorCampo("ranking_sintetico"));
                telemetriaPorHoraService.pontos = pontos;

                telemetriaPorHoraService.Requisicao = requisicao;

                return new JsonResult
                {
                    Data = telemetriaPorHoraService.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Here tipo, grupo and macro go into the filter and are also passed directly to
        /// LoadOperacaoGrupoMacro. Grupo and macro use the "selecionar" mode.
        /// </summary>
        public JsonResult LoadOperacaoGrupoMacro(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string grupo = "", string macro = "", string horaInicial = "", string horaFinal = "")
        {
            try
            {
                var filtro = new Filtro();

                // Unlike GetData and the exports, the Load* actions turn encoded quotes back into
                // '"' characters, as Index does.
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("tipo", tipo);
                filtro.AddFiltro("grupo", grupo, null, "selecionar");
                filtro.AddFiltro("macro", macro, null, "selecionar");

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                // A single-repository constructor: only linked-record data is needed to answer
                // this lookup.
                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.VinculacoesRegistros>(context),
                    filtro
                );

                // The service result is returned directly as JSON for the page's dropdown; a
                // failure returns null instead.
                return Json(telemetriaPorHoraService.LoadOperacaoGrupoMacro(tipo, grupo, macro), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Filters linked records by company and type only, with no date range.
        /// </summary>
        public JsonResult LoadVinculacao(string firebird = "", string mysql = "", string Empresas = "", string tipo = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                filtro.AddFiltro("tipo", tipo);

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.VinculacoesRegistros>(context),
                    filtro
                );

                // Uses the same single-repository constructor as LoadOperacaoGrupoMacro but asks
                // for the linked records themselves.
                return Json(telemetriaPorHoraService.LoadVinculacoesRegistros(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Calls the same LoadSubtipo service method as the LoadSubtipo action. Here the service is
        /// built with the linked-records repository instead of vehicles and grouping, and the
        /// filter also carries vinculoPai as a list.
        /// </summary>
        public JsonResult LoadSubtipoVinculacao(string firebird = "", string mysql = "", string Empresas = "", string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "", string vinculoPai = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("operacao", operacao);
                filtro.AddFiltro("tipo", tipo);
                // vinculoPai uses the "lista" mode, so it can hold several parent links at once.
                filtro.AddFiltro("vinculoPai", vinculoPai, null, "lista");

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.TelemetriaHro>(context),
                    new Repository<Contexto.Models.TelemetriaHroa1>(context),
                    new Repository<Contexto.Models.TelemetriaHroa2>(context),
                    new Repository<Contexto.Models.TelemetriaHrom>(context),
                    new Repository<Contexto.Models.VinculacoesRegistros>(context),
                    new Repository<Contexto.Models.Motoristas>(context),
                    filtro
                );
                // An empty vinculoPai is still added to the filter; how it is matched is left to
                // the service.
                return Json(telemetriaPorHoraService.LoadSubtipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Builds the sub-type list from the hourly telemetry tables, plus vehicles, drivers and
        /// grouping, filtered by company, date range, operation and type.
        /// </summary>
        public JsonResult LoadSubtipo(string firebird = "", string mysql = "", string Empresas = "", string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                filtro.AddFiltro("data", horaInicial, horaFinal, "entre");
                filtro.AddFiltro("operacao", operacao);
                filtro.AddFiltro("tipo", tipo);

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.TelemetriaHro>(context),
                    new Repository<Contexto.Models.TelemetriaHroa1>(context),
                    new Repository<Contexto.Models.TelemetriaHroa2>(context),
                    new Repository<Contexto.Models.TelemetriaHrom>(context),
                    new Repository<Contexto.Models.Veiculos>(context),
                    new Repository<Contexto.Models.Motoristas>(context),
                    new Repository<Contexto.Models.Agrupamento>(context),
                    filtro
                );
                // Returns the list as JSON; on an exception the result is null, as in every JSON
                // action here.
                return Json(telemetriaPorHoraService.LoadSubtipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// The type list depends only on company and operation, so no dates are filtered here.
        /// </summary>
        public JsonResult LoadTipo(string firebird = "", string mysql = "", string Empresas = "", string operacao = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                filtro.AddFiltro("operacao", operacao);

                DbContext context;
                var contextConfigService = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", ""))) context = contextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", ""))) context = contextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity();

                // Only the operations repository is needed, the same one Index uses for the
                // parameter screen.
                var telemetriaPorHoraService = new Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService(
                    new Repository<Contexto.Models.Operacoes>(context),
                    filtro
                );
                // A failure is logged and answered with null, which reaches the client as an empty
                // response.
                return Json(telemetriaPorHoraService.LoadTipo(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
    }
}
