/*
 * Serves the passenger-per-vehicle report over ApcEventos records. Index turns the filtros string
 * into a Filtro, has PassageirosPorVeiculoService build the view model, then fills that model with
 * the request's sizing, connection and address values. ExportPdf and ExportExcel rebuild the same
 * service from the same connection and filter arguments and return its generated output as JSON.
 * Every action picks its database the same way: mysql first, then firebird, then the ContextEntity
 * named ConnectionEntity. Errors are logged, after which Index shows the error view and the
 * exports return null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class PassageirosPorVeiculoController: Controller
    {
        public ActionResult Index(string id = "", Nullable<System.Int32> width = null, Nullable<System.Int32> height = null, string firebird = "", string mysql = "", string filtros = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is set before anything reads Util.GetRequisicaoInterna, because that
                // value is the AppSettings key for the addresses built below. Only "1", after
                // trimming and lower-casing, turns it on, so " 1 " counts and "true" does not.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                // A non-empty id skips the report and returns the service's GetFilter result, from
                // a service built with no repository or filter.
                if (string.IsNullOrEmpty(id))
                {
                    IBaseViewModel model;
                    Filtro oFiltro = new Filtro(filtros);
                    // A filter with no values yields an empty JSON result instead of a view,
                    // before any database context is created.
                    if (!oFiltro.ContemValores())
                        return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    DbContext context;
                    ContextConfigService oContextConfigService = new ContextConfigService();
                    // Commas are stripped only for this test, so a value like "," or ",," counts
                    // as absent and falls through to firebird. The unstripped string is what gets
                    // passed on, and with neither set the ConnectionEntity context is used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = oContextConfigService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = oContextConfigService.ConfigFirebird(firebird);
                    else context = new ContextEntity("ConnectionEntity");
                    Services oServices = new PassageirosPorVeiculoService(new Repository<Dashboard.Contexto.Models.ApcEventos>(context), oFiltro);
                    // The model comes back from the service and is then stamped with the request
                    // arguments, so the view receives the same id, size, connection and filter
                    // values the action was called with.
                    model = oServices.GetData(false);
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    // The PDF address goes in ViewAddress and the Excel one under the
                    // "ViewAddressExcel" key of dados, both prefixed by the AppSettings entry for
                    // the current internal-request key.
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorVeiculo/ExportPdf";
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorVeiculo/ExportExcel");
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    return View("Index", model);
                }
                else
                    return new PassageirosPorVeiculoService().GetFilter();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // Decoding runs URL first, then HTML, so "%26quot%3B" first becomes "&quot;" and
                // then a double quote.
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                Services oServices = new PassageirosPorVeiculoService(new Repository<Dashboard.Contexto.Models.ApcEventos>(context), filtro);
                return new JsonResult() { Data = oServices.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                Services oServices = new PassageirosPorVeiculoService(new Repository<Dashboard.Contexto.Models.ApcEventos>(context), filtro);
                return new JsonResult() { Data = oServices.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }
    }
}
