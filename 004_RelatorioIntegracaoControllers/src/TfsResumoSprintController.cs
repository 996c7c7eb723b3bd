/*
 * Serves the report that ResumoSprintService builds over a TfsSprint repository. Index records the
 * request flag on Util and refuses empty filters. It then picks MySQL, Firebird or the default
 * connection, gives the service the width, calls GetData and renders the resulting model. A
 * non-empty id returns the service's GetFilter result instead. ExportPdf decodes the filters,
 * makes the same connection choice and returns GeneratePDF's output as JSON, or null after logging
 * a failure.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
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
    public class TfsResumoSprintController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is true only for "1" after trimming and lowercasing; it selects the
                // AppSettings key for the addresses built below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    IBaseViewModel resumoSprint;
                    var filter = new Filtro(filtros);
                    // Empty filters get a Data-less JsonResult, and no context is created.
                    if (!filter.ContemValores())
                        return new JsonResult()
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                        };


                    var ctx = new ContextConfigService();

                    DbContext context;
                    // MySQL first, then Firebird, each counted only if something other than commas
                    // remains. Otherwise the ConnectionEntity default is used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = ctx.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = ctx.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");
                    Services responseService = new ResumoSprintService(new Repository<TfsSprint>(context), filter);
                    
                    // Sent before GetData; a missing width becomes 0 for the service, while the
                    // model's width stays null.
                    responseService.setTotalWidth(width ?? 0);
                    resumoSprint = responseService.GetData(false);

                    resumoSprint.id = id;
                    resumoSprint.width = width;
                    resumoSprint.height = height;
                    resumoSprint.firebird = firebird;
                    resumoSprint.mysql = mysql;
                    resumoSprint.filtros = filtros;
                    // The export address is the configured base address plus this controller's
                    // ExportPdf path.
                    resumoSprint.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TfsResumoSprint/ExportPdf";
                    resumoSprint.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];


                    return View("Index", resumoSprint);
                }

                // A non-empty id returns the service's filter result without querying the report.
                return new ResumoSprintService().GetFilter();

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
                // Decodes URL escapes before HTML entities, and passes the filter on without an
                // emptiness check.
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                var ctx = new ContextConfigService();

                DbContext context;
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = ctx.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = ctx.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                Services responseService = new ResumoSprintService(new Repository<TfsSprint>(context), filter);
                return new JsonResult()
                {
                    Data = responseService.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };

            }
            catch (Exception e)
            {
                Logger.Error(e);
                // A logged failure returns null instead of JSON.
                return null;
            }
        }
    }
}
