/*
 * Serves the visits-by-vehicle report with the same flow as the visits report, but through
 * VisitasVeiculoService: Index renders the view from queried data or returns the service's filter
 * result when an id is given, and the two export actions return the results of GeneratePDF and
 * GenerateExcel as JSON. Each action builds a Filtro from filtros, optionally adds the "empresas"
 * list, picks a context from mysql, firebird or the "ConnectionEntity" default, and wraps it in a
 * Repository<Visitas>.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Entities;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class VisitasVeiculoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                // Unlike the visits controller, the flag is set on every call: an empty value
                // yields false, and "1" with surrounding spaces yields true. It must be set before
                // the address lookups below, which use Util.GetRequisicaoInterna as the
                // app-settings key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                IBaseViewModel model;
                if (string.IsNullOrEmpty(id))
                {
                    var filtro = new Filtro(filtros);
                    if (!filtro.ContemValores()) return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };//Não retorna nenhum registro quando o filtro estiver com valor default            
                    if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");

                    DbContext context;

                    var serviceConfig = new ContextConfigService();

                    // mysql wins over firebird, and a value holding only commas, such as ",", is
                    // treated as absent.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = serviceConfig.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = serviceConfig.ConfigFirebird(firebird);
                    else context = new ContextEntity("ConnectionEntity");

                    // The vehicle service reads the same Visitas repository as the visits report;
                    // GetData(false) produces the model the view renders.
                    var service = new VisitasVeiculoService(new Repository<Visitas>(context), filtro);

                    model = service.GetData(false);

                    model.id = id;
                    model.width = width;
                    model.height = height;

                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;

                    // Export routes point back at this controller's ExportPdf and ExportExcel
                    // actions under the configured base address, which ServerAddress also holds.
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "VisitasVeiculo/ExportPdf";
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "VisitasVeiculo/ExportExcel");
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.Empresas = Empresas;

                    return View("Index", model);
                }

                var filtro2 = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas)) filtro2.AddFiltro("empresas", Empresas, string.Empty, "lista");
                // Here the service gets no repository and no context is opened; its GetFilter
                // result is returned as the action result.
                var service2 = new VisitasVeiculoService(filtro2);

                return service2.GetFilter();
            }
            catch (Exception ex)
            {
                // Errors are logged and replaced by the error 404 view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // Decoding order is URL then HTML, so "%26quot%3B" becomes "&quot;" and then a
                // double quote; Empresas is not URL-decoded, and only its &quot; entities are
                // replaced.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                DbContext context;

                var serviceConfig = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = serviceConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = serviceConfig.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");

                var service = new VisitasVeiculoService(new Repository<Visitas>(context), filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A failed export logs the exception and returns null.
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // Preparation is identical to ExportPdf; the service is asked for GenerateExcel
                // instead.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");

                DbContext context;

                var serviceConfig = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = serviceConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = serviceConfig.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");

                var service = new VisitasVeiculoService(new Repository<Visitas>(context), filtro);
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

    }
}
