/*
 * Renders the operational summary chart and returns the same report as a PDF.
 * OperacionalSinteticoService works over SetoresRealizados and SetoresAtivos repositories that
 * share one context, chosen from the mysql argument, then firebird, else the "ConnectionEntity"
 * connection. Index with an id returns the service's filter definition instead, built from filtros
 * and Empresas. Empresas is added as a "lista" filter in every path, but only ExportPdf turns
 * &quot; back into double quotes first. Failures are logged and become the _404 view, or null from
 * ExportPdf.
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
    public class OperacionalSinteticoController : Controller
    {
        // GET: OperacionalSintetico
        public ActionResult Index( string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string requisicaointerna = "" )
        {
            try
            {
                // Must run before the addresses in the chart branch are built, because they use
                // Util.GetRequisicaoInterna as their AppSettings key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if ( string.IsNullOrEmpty( id ) )
                {
                    var filtro = new Filtro( filtros );
                    // Checked before Empresas is added, so a request carrying only Empresas and
                    // empty filtros gets the empty JsonResult.
                    if ( !filtro.ContemValores() )
                        return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    // Passed exactly as received, with no &quot; replacement. The same raw value
                    // is echoed in retorno.Empresas.
                    if ( !string.IsNullOrEmpty( Empresas ) )
                        filtro.AddFiltro( "empresas", Empresas, string.Empty, "lista" );

                    var contextconfigService = new ContextConfigService();
                    System.Data.Entity.DbContext context;

                    // A value made only of commas counts as absent, and MySQL wins when both
                    // values are set.
                    if ( !string.IsNullOrEmpty( mysql.Replace( ",", "" ) ) )
                        context = contextconfigService.ConfigMySql( mysql );
                    else if ( !string.IsNullOrEmpty( firebird.Replace( ",", "" ) ) )
                        context = contextconfigService.ConfigFirebird( firebird );
                    else
                        context = new ContextEntity( "ConnectionEntity" );

                    // Both repositories are created over the same context instance.
                    Services service = new OperacionalSinteticoService( new Repository<SetoresRealizados>( context ), new Repository<SetoresAtivos>( context ), filtro );

                    var retorno = service.GetData( withoutPlugin: false );
                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    retorno.filtros = filtros;

                    // The base from AppSettings is concatenated directly, so it must end with "/"
                    // for the path to be well formed.
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "OperacionalSintetico/ExportPdf";
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                    retorno.DashboardTitle = titulo;
                    retorno.FontColor = fontColor;
                    retorno.BackgroundColor = backgroundColor;
                    retorno.Empresas = Empresas;

                    return View( "Index", retorno );
                }
                else
                {
                    // The filter branch builds the same filter, Empresas included, but does not
                    // check ContemValores. The service receives only the filter and no
                    // repositories.
                    var filtro = new Filtro( filtros );

                    if ( !string.IsNullOrEmpty( Empresas ) )
                        filtro.AddFiltro( "empresas", Empresas, string.Empty, "lista" );

                    var service = new OperacionalSinteticoService( filtro );
                    return service.GetFilter();
                }
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return View( "../Error/_404" );
            }
        }

        public JsonResult ExportPdf( string firebird = "", string mysql = "", string filtros = "", string Empresas = "" )
        {
            try
            {
                // Decodes URL escapes before HTML entities, reversing how the filter text travels
                // in a query string.
                var filtro = new Filtro( System.Web.HttpUtility.HtmlDecode( System.Web.HttpUtility.UrlDecode( filtros ) ) );

                if ( !string.IsNullOrEmpty( Empresas ) )
                    filtro.AddFiltro( "empresas", Empresas.Replace( "&quot;", "\"" ), string.Empty, "lista" );

                var contextconfigService = new ContextConfigService();
                System.Data.Entity.DbContext context;

                if ( !string.IsNullOrEmpty( mysql.Replace( ",", "" ) ) )
                    context = contextconfigService.ConfigMySql( mysql );
                else if ( !string.IsNullOrEmpty( firebird.Replace( ",", "" ) ) )
                    context = contextconfigService.ConfigFirebird( firebird );
                else
                    context = new ContextEntity( "ConnectionEntity" );

                Services service = new OperacionalSinteticoService( new Repository<SetoresRealizados>( context ), new Repository<SetoresAtivos>( context ), filtro );

                // The PDF result is wrapped as JSON data. On failure, null is returned after
                // logging.
                return new JsonResult() { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }
    }
}
