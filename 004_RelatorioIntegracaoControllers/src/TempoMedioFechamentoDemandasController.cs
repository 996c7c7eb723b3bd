/*
 * Serves the report that TempoMedioFechamentoDemandasService builds over a Demandas repository,
 * through three actions. Each action parses the filtros string into a Filtro, wraps a DbContext in
 * Repository<Demandas> and hands both to a new service. Index and ExportPdf pick the context from
 * the mysql and firebird arguments; Detalhamento always uses the default connection. Index stores
 * the request flag on Util, and that flag chooses which AppSettings key gives the server address.
 * Detalhamento reads that key but never sets the flag itself. Failures are logged, then become the
 * error view in Index and Detalhamento and null in ExportPdf.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.Servicos.Relatorios.CMMIIntegracao;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.ViewModel.ItemClick;
using Infraestrutura;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class TempoMedioFechamentoDemandasController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is true only for "1" after trimming and lowercasing, so " 1 " counts
                // but "true" does not. A null value would throw here and end in the catch below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // An empty id builds and renders the report. Any other id skips the query and
                // returns the service's GetFilter result instead.
                if (string.IsNullOrEmpty(id))
                {
                    var filter = new Filtro(filtros);

                    // With no filter values the action stops before any database work and answers
                    // with a JsonResult whose Data is never set.
                    if (!filter.ContemValores())
                        return new JsonResult()
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                        };


                    var ctx = new ContextConfigService();

                    DbContext context;
                    // MySQL takes priority over Firebird, and commas are removed only for this
                    // emptiness test. For example, mysql ",," with firebird "a,b" picks Firebird,
                    // and the unstripped "a,b" is what ConfigFirebird receives. With both blank
                    // the named ConnectionEntity connection is used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = ctx.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = ctx.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");
                    Services responseService = new TempoMedioFechamentoDemandasService(new Repository<Demandas>(context), filter);
                    // The service queries through the repository built on the chosen context,
                    // narrowed by the parsed filter. GetData is called with false.
                    var relatorio = responseService.GetData(false);

                    // Copies the request's inputs back onto the model alongside the export
                    // address, which is the configured base address with this controller's
                    // ExportPdf path appended.
                    relatorio.id = id;
                    relatorio.width = width;
                    relatorio.height = height;
                    relatorio.firebird = firebird;
                    relatorio.mysql = mysql;
                    relatorio.filtros = filtros;
                    relatorio.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoDemandas/ExportPdf";
                    relatorio.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    // Only this Index carries a title and colour overrides onto the model. It
                    // passes them through as given.
                    relatorio.DashboardTitle = titulo;
                    relatorio.FontColor = fontColor;
                    relatorio.BackgroundColor = backgroundColor;

                    return View("Index", relatorio);
                }

                return new TempoMedioFechamentoDemandasService().GetFilter();

            }
            catch (Exception e)
            {
                // Any throw, whether from parsing, context setup or the service, is logged and
                // mapped to the shared error view.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }



        /// <summary>
        /// Builds the drill-down view. It ignores any MySQL or Firebird settings and leaves the
        /// Util flag unchanged, so its address lookups follow whatever value Util holds when the
        /// request arrives.
        /// </summary>
        public ActionResult Detalhamento(string id = "", string filtros = "")
        {
            try
            {
                var filter = new Filtro(filtros);

                // The emptiness check runs before the id condition is added, so an id alone cannot
                // make an empty filter pass.
                if (!filter.ContemValores())
                    return new JsonResult()
                    {
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    };

                var context = new ContextEntity("ConnectionEntity");
                // Adds a condition pairing codigo_sub_tipo_servico with id under the "igual"
                // operator. An empty id is still added.
                filter.AddFiltro("codigo_sub_tipo_servico", id, string.Empty, "igual", "");
                Services responseService = new TempoMedioFechamentoDemandasService(new Repository<Demandas>(context), filter);
                var demandasDetalhamento = responseService.GetDataDetalhamento();

                demandasDetalhamento.id = id;
                demandasDetalhamento.filtros = filtros;
                demandasDetalhamento.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoDemandas/ExportPdf";
                demandasDetalhamento.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                return View("Detalhamento", demandasDetalhamento);

            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns GeneratePDF's result as JSON, allowed over GET, built on the same context choice
        /// as Index.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // filtros is URL-decoded first and HTML-decoded second. For example, "a%26amp%3Bb"
                // becomes "a&amp;b" and then "a&b". Unlike Index, there is no check that the
                // filter holds values.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                var service = new ContextConfigService();
                System.Data.Entity.DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = service.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = service.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");

                Services servico = new TempoMedioFechamentoDemandasService(new Repository<Demandas>(contexto), filtro);

                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A failure is logged and null is returned, not an error view.
                return null;
            }
        }
    }
}
