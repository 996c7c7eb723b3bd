/*
 * Serves a productivity-indicator summary through actions that turn request values into a Filtro,
 * choose a database context and call ResumoIndicadoresProdutividadeService. Index prepares the
 * "Params" view with the addresses of the other actions. GetGrupos and GetGrupos1 return grouping
 * lists as JSON, and GetData renders the report partial. ExportExcel and ExportPdf go through the
 * private Servico helper, which repeats GetData's filters. Company lists may carry "&quot;"
 * entities: Index and the group actions turn these into quotes, while GetData and Servico remove
 * them.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.ViewModel;
using System;
using System.Web;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class ResumoIndicadoresProdutividadeController : Controller
    {
        /// <summary>
        /// A non-empty id ends the call at once with a JSON response carrying no data. Any
        /// exception ends the same way, without logging, unlike the other actions, which log and
        /// return an error view or null.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null,
                                    string firebird = "", string mysql = "", string filtros = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "",
                                    string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Any non-empty id, even whitespace, takes this path. A JsonResult with no Data
                // writes no body.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                Filtro filter = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only the "&quot;" entity is decoded, so [&quot;1&quot;] becomes ["1"]. The
                    // decoded string goes into both the filter and dados.Empresas.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                // Same precedence as elsewhere: mysql, then firebird, then the "ConnectionEntity"
                // name. Commas matter only to the emptiness test.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService(context, filter);
                var dados = service.GetParams();
                // Runs after GetParams and before the AppSettings lookups that read it back
                // through GetRequisicaoInterna. Only a trimmed, case-insensitive "1" makes it
                // true, and it is set on the Util type rather than on this request.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                dados.id = id;
                dados.width = width;
                dados.height = height;
                dados.firebird = firebird;
                dados.mysql = mysql;
                dados.filtros = filtros;

                // SETA OS VALORES PARA AS PROPRIEDADES
                dados.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna];
                dados.DashboardTitle = titulo;
                dados.FontColor = fontColor;
                dados.BackgroundColor = backgroundColor;
                // The caption here differs from the "Resumo Indicadores" that GetData sets.
                dados.Title = "Resumo Produtividade";
                dados.Empresas = Empresas;
                dados.Position = Position;
                dados.Requisicao = Dashboard.Dominio.Components.Util.GetRequisicaoInterna;
                // A missing AppSettings key yields null, so the address falls back to the bare
                // relative route.
                dados.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/ExportPdf";
                dados.dados.Add("ViewAddressData", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/GetData");
                dados.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/ExportExcel");
                // ViewAddresGrupo points at GetGrupos and ViewAddresGrupo1 at GetGrupos1. Both
                // keys are written with a single "s".
                dados.dados.Add("ViewAddresGrupo", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/GetGrupos");
                dados.dados.Add("ViewAddresGrupo1", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoIndicadoresProdutividade/GetGrupos1");
                return View("Params", dados);
            }
            catch
            {
                // The exception is swallowed with no log entry, and the caller gets an empty JSON
                // response instead of the "Params" view.
                return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        /// <summary>
        /// Of the many bound parameters, only Empresas, dataRelatorio, horaTrabalho, tipoRelatorio,
        /// grupo, grupo1 and grupo2 feed filters. width, id and the display values only shape the
        /// model.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null,
                                    string firebird = "", string mysql = "",
                                    string titulo = "", string grupo = "", string grupo1 = "", string grupo2 = "",
                                    string fontColor = "", string backgroundColor = "",
                                    string Empresas = "", string Position = "",string dataRelatorio = "",
                                    string horaTrabalho = "", string tipoRelatorio = "", string tipo = "", string subTipo = "", 
                                    string operacaoPagina = "", string tipo_relatorio = "",bool ranking_sintetico = false,
                                    bool pontos = false, string km_corte = "", string requisicao = "", bool agrupado = false)
        {
            try
            {
                // Util.Requisicao turns the incoming value into the AppSettings key used for every
                // address below.
                requisicao = Dashboard.Dominio.Components.Util.Requisicao(requisicao);
                Filtro filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here "&quot;" is removed rather than turned into a quote, so [&quot;1&quot;]
                    // becomes [1]. Servico does the same, so exports receive the same company
                    // string as this view.
                    Empresas = Empresas.Replace("&quot;", "");
                    filter.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }
                // These filters pass null as the second value where the company filter passes
                // string.Empty. The three groups use "lista" and the others "igual".
                filter.AddFiltro("datarelatorio", dataRelatorio, null, "igual");
                filter.AddFiltro("horatrabalho", horaTrabalho, null, "igual");
                filter.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");
                filter.AddFiltro("grupo", grupo, null, "lista");
                filter.AddFiltro("grupo1", grupo1, null, "lista");
                filter.AddFiltro("grupo2", grupo2, null, "lista");
      
                // Serialized after every filter is added, so dados.filtros reflects the whole
                // selection.
                string filtros = filter.ToString();

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService(context, filter);
                // A missing width is passed as 0.
                service.setTotalWidth(width ?? 0);

                var dados = service.GetData(false);

                // A null model makes the action return null, which MVC sends as an empty response.
                if (dados != null)
                {
                    dados.id = id;
                    dados.width = width;
                    dados.height = height;
                    dados.firebird = firebird;
                    dados.mysql = mysql;
                    dados.filtros = filtros;

                    dados.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    dados.DashboardTitle = titulo;
                    dados.FontColor = fontColor;
                    dados.BackgroundColor = backgroundColor;
                    dados.Title = "Resumo Indicadores";
                    dados.Empresas = Empresas;
                    dados.Position = Position;
                    dados.Requisicao = requisicao;
                    dados.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ResumoIndicadoresProdutividade/ExportPdf";
                    dados.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    dados.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ResumoIndicadoresProdutividade/ExportExcel");
                    // The raw report type is copied into dados.dados, so the partial receives it
                    // alongside the service's model.
                    dados.dados.Add("tipoRelatorio", tipoRelatorio);

                    return PartialView("Index", dados);
                }
                return null;
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Accepts the same parameter list as GetData but hands Servico only the connection values
        /// and the seven filter inputs. The remaining parameters take no part in the export.
        /// </summary>
        public JsonResult ExportExcel(string id = "", int? width = null, int? height = null,
                                    string firebird = "", string mysql = "",
                                    string titulo = "", string grupo = "", string grupo1 = "", string grupo2 = "",
                                    string fontColor = "", string backgroundColor = "",
                                    string Empresas = "", string Position = "", string dataRelatorio = "",
                                    string horaTrabalho = "", string tipoRelatorio = "", string tipo = "", string subTipo = "",
                                    string operacaoPagina = "", string tipo_relatorio = "", bool ranking_sintetico = false,
                                    bool pontos = false, string km_corte = "", string requisicao = "", bool agrupado = false)
        {
            try
            {
                var service = Servico(firebird, mysql, Empresas, dataRelatorio, horaTrabalho, tipoRelatorio, grupo, grupo1, grupo2);
                // Builds the workbook from the service returned by Servico and sends it as JSON,
                // allowing GET.
                return new JsonResult() { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the group list for the given companies and report type. No group filters are
        /// applied here.
        /// </summary>
        public JsonResult GetGrupos(string firebird = "", string mysql = "", string Empresas = "", string tipoRelatorio = "")
        {
            try
            {
                Filtro filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;","\""), string.Empty, "lista");
                filter.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService(context, filter);

                return Json(service.GetGrupos(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads a dependent group list: grupoCarregar plus grupo and grupo1 as single "igual"
        /// values, whereas GetData and Servico add grupo and grupo1 as "lista".
        /// </summary>
        public JsonResult GetGrupos1(string firebird = "", string mysql = "", string Empresas = "", string tipoRelatorio = "",  string grupoCarregar = "", string grupo = "", string grupo1 = "")
        {
            try
            {
                Filtro filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                filter.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");
                filter.AddFiltro("grupocarregar", grupoCarregar, null, "igual");
                filter.AddFiltro("grupo", grupo, null, "igual");
                filter.AddFiltro("grupo1", grupo1, null, "igual");

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService(context, filter);

                return Json(service.GetGrupos1(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Takes exactly the inputs Servico needs and returns the PDF as JSON, or null after
        /// logging a failure.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string grupo = "", string grupo1 = "", string grupo2 = "",
                                    string Empresas = "", string dataRelatorio = "", string horaTrabalho = "", string tipoRelatorio = "")
        {
            try
            {
                var service = Servico(firebird, mysql, Empresas, dataRelatorio, horaTrabalho, tipoRelatorio, grupo, grupo1, grupo2);
                return new JsonResult() { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        // The report that ExportExcel and ExportPdf export, with their filters.
        private Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService Servico(string firebird, string mysql, string Empresas, string dataRelatorio,
                                    string horaTrabalho, string tipoRelatorio, string grupo, string grupo1, string grupo2)
        {
            // Builds the same filters as GetData, line for line, including the removal of
            // "&quot;". Changing one without the other would make exports filter differently from
            // the rendered report.
            Filtro filter = new Filtro();
            if (!string.IsNullOrEmpty(Empresas))
            {
                Empresas = Empresas.Replace("&quot;", "");
                filter.AddFiltro("empresas", Empresas, string.Empty, "lista");
            }
            filter.AddFiltro("datarelatorio", dataRelatorio, null, "igual");
            filter.AddFiltro("horatrabalho", horaTrabalho, null, "igual");
            filter.AddFiltro("tiporelatorio", tipoRelatorio, null, "igual");
            filter.AddFiltro("grupo", grupo, null, "lista");
            filter.AddFiltro("grupo1", grupo1, null, "lista");
            filter.AddFiltro("grupo2", grupo2, null, "lista");

            System.Data.Entity.DbContext context;
            Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
            // Same context precedence as the actions: mysql, then firebird, then
            // "ConnectionEntity".
            if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                context = configDB.ConfigMySql(mysql);
            else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                context = configDB.ConfigFirebird(firebird);
            else
                context = new ContextEntity("ConnectionEntity");

            // The service is returned without any generation step, so each caller picks
            // GenerateExcel or GeneratePDF. The caller's try block then covers failures in both
            // building and generating.
            return new Dashboard.Dominio.Servicos.Relatorios.ResumoIndicadoresProdutividadeService(context, filter);
        }
    }
}
