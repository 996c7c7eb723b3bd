/*
 * Drives the macros report in stages. Index renders a parameter page carrying addresses of the
 * helper actions. LoadVeiculos, LoadMacros and LoadFiltrosMacros return JSON lists for that page,
 * GetData renders the report itself, and ExportPdf and ExportExcel return generated files wrapped
 * in JSON. Each action builds its own Filtro from request values and passes it to GetMacros.
 * GetMacros picks the database context and builds a MacrosService whose repositories all share
 * that one context. In this file, the requisicaointerna flag in Util is set only by Index.
 * Failures are logged: view actions fall back to the _404 view, and JSON actions return null.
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
    public class MacrosController : Controller
    {
        /// <summary>
        /// Picks the context in this order: MySQL if mysql has any character other than a comma,
        /// then Firebird by the same test, else the "ConnectionEntity" connection. On any exception
        /// it logs the error and returns null instead of a service.
        /// </summary>
        public MacrosService GetMacros( string mysql, string firebird, IFiltro filtro )
        {
            MacrosService service = null;
            System.Data.Entity.DbContext context;

            try
            {
                var contextconfigService = new ContextConfigService();

                // For example, mysql "," gives usarMySql false, so a non-empty firebird value
                // decides instead. The full, unstripped strings are what get passed to the config
                // methods.
                var usarMySql = !string.IsNullOrEmpty( mysql.Replace( ",", "" ) );
                var usarFireBird = !string.IsNullOrEmpty( firebird.Replace( ",", "" ) );

                if ( usarMySql )
                    context = contextconfigService.ConfigMySql( mysql );
                else if ( usarFireBird )
                    context = contextconfigService.ConfigFirebird( firebird );
                else
                    context = new ContextEntity( "ConnectionEntity" );

                // All eight repositories and the service itself receive the same context instance,
                // so every query made through this service runs on one DbContext.
                service = new MacrosService(
                    new Repository<TabelasRepositorio>( context ),
                    new Repository<Motoristas>( context ),
                    new Repository<Coletores>( context ),
                    new Repository<SetoresRealizados>( context ),
                    new Repository<Configuracoes>( context ),
                    new Repository<Operacoes>( context ),
                    new Repository<GruposControleVeiculos>( context ),
                    new Repository<VinculacaoUsuarioMelvovio>( context ),
                    filtro,
                    context );
                return service;
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }

        // GET: Macros
        public ActionResult Index( string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "" )
        {
            try
            {
                // The filter starts from the filtros string; further entries are appended to it
                // below.
                var filtro = new Filtro( filtros );

                if ( !string.IsNullOrEmpty( Empresas ) )
                {
                    // Empresas arrives with &quot; entities, which are turned back into double
                    // quotes before the value is used as a "lista" filter. The converted value is
                    // also what gets echoed in retorno.Empresas.
                    Empresas = Empresas.Replace( "&quot;", "\"" );
                    filtro.AddFiltro( "empresas", Empresas, string.Empty, "lista" );
                }

                // A non-empty id returns an empty JsonResult, and no parameter page is built.
                if ( !string.IsNullOrEmpty( id ) )
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                // Adds a "data" filter with the "hoje" operator and empty bounds before the
                // service is built, so GetParams sees it.
                filtro.AddFiltro( "data", "", "", "hoje" );

                var macros = GetMacros( mysql, firebird, filtro );
                var retorno = macros.GetParams();
                // Set after GetParams but before the addresses below, so every AppSettings lookup
                // in this action uses the key chosen by this request.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                retorno.id = id;
                retorno.width = width;
                retorno.height = height;
                retorno.firebird = firebird;
                retorno.mysql = mysql;
                retorno.Empresas = Empresas;
                retorno.filtros = filtros;

                retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportPdf";
                retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                // The page receives one address per helper action, each made as the configured
                // base plus "Macros/<action>". For example, a base of "srv/" gives
                // "srv/Macros/LoadVeiculos".
                var dados = retorno.dados;
                dados.Add( "ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/LoadVeiculos" );
                dados.Add( "ViewAddressMacro", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/LoadMacros" );
                dados.Add( "ViewAddressFiltrosMacro", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/LoadFiltrosMacros" );
                dados.Add( "ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/GetData" );
                dados.Add( "ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportExcel" );
                return View( "Params", retorno );
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return View( "../Error/_404" );
            }
        }

        public JsonResult LoadFiltrosMacros( string firebird = "", string mysql = "", string macros = "" )
        {
            try
            {
                // Starts from an empty filter whose only entry is the selected macros.
                Filtro filtro = new Filtro();
                filtro.AddFiltro( "macros", macros, string.Empty, "selecionar" );

                var service = GetMacros( mysql, firebird, filtro );
                return Json( (service.LoadFiltrosMacros()), JsonRequestBehavior.AllowGet );
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }

        public JsonResult LoadMacros( string firebird = "", string mysql = "", string dataInicio = "", string dataFim = "", string veiculos = "" )
        {
            try
            {
                Filtro filtro = new Filtro();
                // Widens the dates to whole days: "D1" becomes "D1 00:00:00" and "D2" becomes "D2
                // 23:59:59". The entry is added even when both dates are empty, leaving only the
                // time parts as bounds.
                filtro.AddFiltro( "dataSetores", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre" );
                filtro.AddFiltro( "veiculos", veiculos, string.Empty, "selecionar" );

                var service = GetMacros( mysql, firebird, filtro );
                return Json( ( service.LoadMacros()), JsonRequestBehavior.AllowGet );
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }

        public JsonResult LoadVeiculos( string firebird = "", string mysql = "", string Empresas = "", string operacoes = "", string dataInicio = "", string dataFim = "", string grupodecontrole = "", string macrosetor = "", int codigoUsuarioDashboard = 0 )
        {
            try
            {
                // Starts empty; each list argument below is added only when non-empty, after its
                // &quot; entities are turned back into quotes.
                Filtro filtro = new Filtro();

                if ( !string.IsNullOrEmpty( Empresas ) )
                {
                    Empresas = Empresas.Replace( "&quot;", "\"" );
                    filtro.AddFiltro( "empresas", Empresas, string.Empty, "lista" );
                }

                // Always added, and the dates pass through unchanged, without the time parts
                // LoadMacros appends.
                filtro.AddFiltro( "data", dataInicio, dataFim, "entre" );

                if ( !string.IsNullOrEmpty( operacoes ) )
                {
                    operacoes = operacoes.Replace( "&quot;", "\"" );
                    filtro.AddFiltro( "operacoes", operacoes, string.Empty, "lista" );
                }

                if ( !string.IsNullOrEmpty( grupodecontrole ) )
                {
                    grupodecontrole = grupodecontrole.Replace( "&quot;", "\"" );
                    filtro.AddFiltro( "grupodecontrole", grupodecontrole, string.Empty, "lista" );
                }

                if ( !string.IsNullOrEmpty( macrosetor ) )
                {
                    macrosetor = macrosetor.Replace( "&quot;", "\"" );
                    filtro.AddFiltro( "macrosetor", macrosetor, string.Empty, "lista" );
                }

                var service = GetMacros( mysql, firebird, filtro );
                // The user code goes to the service as given; it defaults to 0 when absent.
                return Json( ( service.LoadVeiculos( codigoUsuarioDashboard ) ), JsonRequestBehavior.AllowGet );

            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }

        public ActionResult GetData( string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string dataInicio = "", string dataFim = "", string macros = "", string FiltrosMacros = "" )
        {
            try
            {
                Filtro filtro = new Filtro();
                // The range is added when either date is present. With only dataInicio "D1", the
                // bounds are "D1 00:00:00" and " 23:59:59".
                if ( dataInicio + dataFim != "" ) filtro.AddFiltro( "dataSetores", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre" );
                filtro.AddFiltro( "macros", macros, string.Empty, "selecionar" );
                filtro.AddFiltro( "filtroMacros", FiltrosMacros, string.Empty, "selecionar" );
                // Tested after the macro entries are added. When the filter still reports no
                // values, an empty JsonResult is returned and GetMacros is never called.
                if ( !filtro.ContemValores() )
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                var service = GetMacros( mysql, firebird, filtro );
                var retorno = service.GetData( withoutPlugin: false );

                retorno.id = id;
                retorno.width = width;
                retorno.height = height;
                retorno.firebird = firebird;
                retorno.mysql = mysql;
                // This action receives no filtros string, so the built filter's text form is
                // stored instead. ExportPdf and ExportExcel parse that text back after URL- and
                // HTML-decoding it.
                retorno.filtros = filtro.ToString();

                retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportPdf";
                retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                // The Excel address sits in dados, next to the PDF address held in ViewAddress.
                retorno.dados.Add( "ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Macros/ExportExcel" );

                return View( "Index", retorno );
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return View( "../Error/_404" );
            }
        }

        public JsonResult ExportPdf( string firebird = "", string mysql = "", string filtros = "" )
        {
            try
            {
                // URL decoding runs before HTML decoding, so "%26quot%3B" ends up as a double
                // quote.
                Filtro filtro = new Filtro( System.Web.HttpUtility.HtmlDecode( System.Web.HttpUtility.UrlDecode( filtros ) ) );

                var service = GetMacros( mysql, firebird, filtro );
                return new JsonResult() { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }

        public JsonResult ExportExcel( string firebird = "", string mysql = "", string filtros = "" )
        {
            try
            {
                // Decoded the same way as ExportPdf, so both exports parse the same filtros text
                // identically.
                Filtro filtro = new Filtro( System.Web.HttpUtility.HtmlDecode( System.Web.HttpUtility.UrlDecode( filtros ) ) );

                var service = GetMacros( mysql, firebird, filtro );
                return new JsonResult() { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
                return null;
            }
        }
    }
}
