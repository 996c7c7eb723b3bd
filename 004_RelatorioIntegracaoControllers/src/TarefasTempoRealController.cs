/*
 * Serves a real-time tasks chart, following the same flow as the demands controller but over
 * Repository<Tarefas> and TarefasTempoRealService. Index renders the chart when id is empty and
 * otherwise returns the service's filter definition. Detalhamento lists the tasks behind one
 * clicked chart point, and ExportPdf returns the PDF wrapped in JSON. The database context comes
 * from the mysql argument, then firebird, else the "ConnectionEntity" connection. Failures are
 * logged and answered with the _404 view, or null from ExportPdf.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class TarefasTempoRealController : Controller
    {
        // GET: TarefasTempoReal
        public ActionResult Index( string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Position = "", string requisicaointerna = "" )
        {
            try
            {
                // The flag is stored before the address lookups below, which read their
                // AppSettings key through Util.GetRequisicaoInterna. Only "1", after trimming and
                // lower-casing, sets it.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // Any non-empty id bypasses the chart and the database entirely.
                if ( string.IsNullOrEmpty( id ) )
                {
                    var filtro = new Filtro( filtros );
                    // An empty filter ends the request with an empty JsonResult before any context
                    // is opened.
                    if ( !filtro.ContemValores() )
                        return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    var contextconfigService = new ContextConfigService();
                    System.Data.Entity.DbContext context;

                    // Commas are removed only for the emptiness test, so "," alone selects the
                    // next option. The original string is what gets passed to the config method.
                    if ( !string.IsNullOrEmpty( mysql.Replace( ",", "" ) ) )
                        context = contextconfigService.ConfigMySql( mysql );
                    else if ( !string.IsNullOrEmpty( firebird.Replace( ",", "" ) ) )
                        context = contextconfigService.ConfigFirebird( firebird );
                    else
                        context = new ContextEntity( "ConnectionEntity" );

                    // Declared as the Services base type; the width and graph id must be set
                    // before GetData is called.
                    Services service = new TarefasTempoRealService( new Repository<Tarefas>( context ), filtro );
                    // When no width is given, 0 is passed.
                    service.setTotalWidth( width ?? 0 );
                    service.setGraphID( Position );

                    var retorno = service.GetData( withoutPlugin: false );
                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    // The raw filtros string is echoed, the same form ExportPdf later decodes and
                    // parses.
                    retorno.filtros = filtros;

                    // For example, a configured base of "srv/" gives
                    // "srv/TarefasTempoReal/ExportPdf", because nothing is inserted between the
                    // two parts.
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TarefasTempoReal/ExportPdf";
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                    retorno.DashboardTitle = titulo;
                    retorno.FontColor = fontColor;
                    retorno.BackgroundColor = backgroundColor;

                    return View( "Index", retorno );
                }
                else
                {
                    // Created with no arguments; only GetFilter is called on it, and its result is
                    // the response.
                    var service = new TarefasTempoRealService();
                    return service.GetFilter();
                }
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return View( "../Error/_404" );
            }
        }

        /// <summary>
        /// Works only against the default "ConnectionEntity" connection; there are no mysql or
        /// firebird arguments here.
        /// </summary>
        public ActionResult Detalhamento( string id = "", string filtros = "", string eixoX = "", string eixoY = "", string legenda = "" )
        {
            try
            {
                var filtro = new Filtro( filtros );
                if ( !filtro.ContemValores() )
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                System.Data.Entity.DbContext dbcontext = new ContextEntity( "ConnectionEntity" );
                // Maps the x-axis label to an hour count for an exact match. "3h" gives "3" and
                // "Agora" gives "0".
                filtro.AddFiltro( "quantidadeHoras", eixoX.Replace( "h", "" ).Replace( "Agora", "0" ), string.Empty, "igual" );
                // The clicked legenda entry must equal the status name exactly.
                filtro.AddFiltro( "nomeStatus", legenda, string.Empty, "igual" );

                var service = new TarefasTempoRealService( new Repository<Tarefas>( dbcontext ), filtro );
                var retorno = service.GetDataDetalhamento();

                retorno.id = id;
                retorno.filtros = filtros;
                // Util's flag is not set in this action, so the key used is whatever Util holds at
                // this moment.
                retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                return View( "Detalhamento", retorno );
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return View( "../Error/_404" );
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // Decoding order matters: URL decoding first, then HTML decoding, so "%26quot%3B"
                // yields a double quote. There is no ContemValores check on this path.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                var service = new ContextConfigService();
                System.Data.Entity.DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = service.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = service.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");

                Services servico = new TarefasTempoRealService(new Repository<Tarefas>(contexto), filtro);

                // Generated without width or graph id settings.
                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
