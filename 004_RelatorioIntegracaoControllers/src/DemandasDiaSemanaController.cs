/*
 * Serves the DemandasDiaSemana report from the Demandas repository. Index renders the chart view
 * or, when an id is passed, returns the service's filter result. Detalhamento renders a detail
 * view, and ExportPdf returns generated PDF data as JSON. Index and ExportPdf choose the DbContext
 * from MySQL settings, then Firebird, then the ContextEntity named ConnectionEntity, while
 * Detalhamento always uses ConnectionEntity. Errors are logged and lead to the error view, or to
 * null from ExportPdf.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Repository;
using Dashboard.Dominio.Servicos;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class DemandasDiaSemanaController : Controller
    {
        /// <summary>
        /// An empty id builds the full view. Any other id returns GetFilter from a service
        /// constructed with no arguments, so filtros plays no part in that path.
        /// </summary>
        public ActionResult Index(string id = "",
                                  int? width = null, int? height = null,
                                  string firebird = "", string mysql = "",
                                  string filtros = "", string titulo = "",
                                  string fontColor = "", string backgroundColor = "",
                                  string requisicaointerna = "", string Position = "")
        {
            try
            {
                // Only "1", after trimming and lower-casing, sets the flag.
                // Util.GetRequisicaoInterna then selects which AppSettings key supplies the base
                // address used on the model.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    /**
                    * Primeiro acesso,
                    * Contém a estrutura básica do filtro
                    */
                    Filtro objFiltro = new Filtro(filtros);

                    // With no filter values the action stops with a JsonResult that carries no
                    // Data, before any context exists. No Empresas filter is taken in this
                    // controller.
                    if (!objFiltro.ContemValores())
                        return new JsonResult()
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet
                        };


                    System.Data.Entity.DbContext context;

                    ContextConfigService contextConfig = new ContextConfigService();
                    // A value made only of commas counts as empty, so "," falls through to
                    // Firebird or to the default connection. MySQL is chosen first when both are
                    // set.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = contextConfig.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = contextConfig.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                    DemandasDiaSemanaService service = new DemandasDiaSemanaService(
                        new Repository<Dashboard.Contexto.Models.Demandas>(context),
                        objFiltro);
                    // A missing width is passed as 0. Width and the Position value, used as the
                    // graph id, are both set on the service before GetData is called.
                    service.setTotalWidth(width ?? 0);
                    service.setGraphID(Position);
                
                    IBaseViewModel model = service.GetData();

                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ViewAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasDiaSemana/ExportPdf";
                    model.ServerAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    // Title and colour strings go to the model unchanged.
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;

                    return View("Index", model);
                }
                else
                {

                    DemandasDiaSemanaService service = new DemandasDiaSemanaService();

                    return service.GetFilter();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }


        /// <summary>
        /// Requires filter values just as Index does, but never reads MySQL or Firebird settings
        /// and always opens ConnectionEntity. It does not set the Util flag itself before
        /// ServerAddress is read.
        /// </summary>
        public ActionResult Detalhamento(string id = "", string filtros = "")
        {
            try
            {
                Filtro objFiltro = new Filtro(filtros);

                if (!objFiltro.ContemValores())
                    return new JsonResult()
                    {
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet
                    };

                System.Data.Entity.DbContext context = new ContextEntity("ConnectionEntity");

                Services service = new DemandasDiaSemanaService(
                    new Repository<Dashboard.Contexto.Models.Demandas>(context),
                    objFiltro);

                IBaseViewModel model = service.GetDataDetalhamento();

                model.id = id;
                model.filtros = filtros;
                model.ServerAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                return View("Detalhamento", model);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // The filter text is URL-decoded and then HTML-decoded, so an encoded quote such
                // as "%26quot%3B" ends as a double quote before Filtro parses it.
                var filtro = new Filtro(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(filtros)));

                var service = new ContextConfigService();
                System.Data.Entity.DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    contexto = service.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    contexto = service.ConfigFirebird(firebird);
                else
                    contexto = new ContextEntity("ConnectionEntity");

                Services servico = new DemandasDiaSemanaService(new Repository<Dashboard.Contexto.Models.Demandas>(contexto), filtro);

                // The PDF data from GeneratePDF is returned as the JSON Data and can be fetched by
                // GET.
                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // After logging, null is returned, so the caller gets no JSON body.
                return null;
            }
        }
    }
}
