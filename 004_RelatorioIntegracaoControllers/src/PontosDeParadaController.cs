/*
 * Drives the stop-points report over PontosParada records in two stages. Index builds a parameter
 * model from GetParams and stores the addresses of this controller's other actions in it.
 * GetVeiculos returns a vehicle list as JSON, and GetData turns companies, a date range, vehicles
 * and references into a Filtro and renders the report as a partial view. ExportPdf and ExportExcel
 * build the same filter from the same arguments, and GetAddress returns an address lookup for one
 * record. Each action chooses its database the same way: mysql first, then firebird, then the
 * ContextEntity named ConnectionEntity. Errors are logged, after which view actions show the error
 * view and JSON actions return null.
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
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class PontosDeParadaController: Controller
    {
        /// <summary>
        /// Index asks the service only for GetParams, so report rows are loaded through GetData,
        /// whose address the model carries under ViewAddressData.
        /// </summary>
        public ActionResult Index(string id = "", Nullable<System.Int32> width = null, Nullable<System.Int32> height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Position = "")
        {
            try
            {
                Filtro filtro = new Filtro(filtros);
                // Empresas is HTML-decoded before it is added as a "lista" filter, so
                // "&quot;a&quot;" arrives as "\"a\"". An empty value adds no company filter at
                // all.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                // A mysql or firebird value made only of commas counts as empty here, so ",,"
                // falls through to the next choice.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                // The service receives the context itself as well as a repository built on it, so
                // both work through the same DbContext instance.
                PontosDeParadaService oServices = new PontosDeParadaService(new Repository<PontosParada>(context), filtro, context);
                IBaseViewModel mview = oServices.GetParams();
                // The flag is set after GetParams but before the first Util.GetRequisicaoInterna
                // read below, and the key it yields is also copied into mview.Requisicao.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                mview.id = id;
                mview.width = width;
                mview.height = height;
                mview.firebird = firebird;
                mview.mysql = mysql;
                // filtros is stored exactly as received, without the Empresas filter that was
                // added to the Filtro object.
                mview.filtros = filtros;
                mview.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                mview.DashboardTitle = titulo;
                mview.FontColor = fontColor;
                mview.BackgroundColor = backgroundColor;
                mview.Title = "Pontos de Parada";
                mview.Empresas = HttpUtility.HtmlDecode(Empresas);
                mview.Position = Position;
                mview.Requisicao = Util.GetRequisicaoInterna;
                // Each address is the AppSettings value for the current key plus a path on this
                // controller. PDF goes in ViewAddress, while Excel, GetData, GetVeiculos and
                // GetAddress go under their dados keys.
                mview.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/ExportPdf";
                mview.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/ExportExcel");
                mview.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetData");
                mview.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetVeiculos");
                mview.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeParada/GetAddress");
                // The parameter screen is the "Params" view, and the report body itself comes from
                // GetData as the "Index" partial.
                return View("Params", mview);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Builds a filter from the company, vehicle-type and operation lists and returns the
        /// service's vehicle list as JSON, allowed over GET.
        /// </summary>
        public JsonResult GetVeiculos(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "", string datafim = "", string tipo_veiculo = "", string operacoes = "")
        {
            try
            {
                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // Unlike empresas, tipo_veiculo and operacoes are added even when empty, with null
                // as their second value. The same raw strings are also passed straight to
                // LoadVeiculos.
                filtro.AddFiltro("tipo_veiculo", tipo_veiculo, null, "lista", "");
                filtro.AddFiltro("operacoes", operacoes, null, "lista", "");
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                PontosDeParadaService oServices = new PontosDeParadaService(new Repository<PontosParada>(context), filtro, context);
                return Json(oServices.LoadVeiculos(tipo_veiculo, operacoes), JsonRequestBehavior.AllowGet);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Renders the report body from individual form values rather than a filtros string, at the
        /// address Index places under ViewAddressData.
        /// </summary>
        public ActionResult GetData(string id = "", Nullable<System.Int32> width = null, Nullable<System.Int32> height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "", string referencias = "")
        {
            try
            {
                // requisicao goes through Util.Requisicao, and the result, not the raw argument,
                // keys every AppSettings lookup below. This action never sets the internal-request
                // flag.
                requisicao = Util.Requisicao(requisicao);
                IBaseViewModel model;
                Filtro modelFiltro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    modelFiltro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // The end date gets " 23:59:59" appended so the "entre" range covers the whole
                // last day: a datafim of D becomes "D 23:59:59", and an empty datafim still yields
                // " 23:59:59".
                modelFiltro.AddFiltro("chegada", datainicio, datafim + " 23:59:59", "entre", "");
                modelFiltro.AddFiltro("veiculo", veiculos, string.Empty, "selecionar", "");
                modelFiltro.AddFiltro("referencia", referencias, string.Empty, "selecionar", "");
                // The combined filter is serialized here and later stored in model.filtros, so the
                // model carries the filter actually applied, companies and dates included.
                string filtro = modelFiltro.ToString();
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                PontosDeParadaService oServices = new PontosDeParadaService(new Repository<PontosParada>(context), modelFiltro, context);
                // A missing width is passed to the service as 0.
                oServices.setTotalWidth(width ?? 0);
                model = oServices.GetData(false);
                // When the service returns no model, the action returns null instead of a view.
                if (model != null)
                {
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtro;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Pontos de Parada";
                    model.Empresas = HttpUtility.HtmlDecode(Empresas);
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/ExportExcel");
                    model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/GetData");
                    model.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/GetVeiculos");
                    model.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[requisicao] + "PontosDeParada/GetAddress");
                    // PartialView renders "Index" without the layout page.
                    return PartialView("Index", model);
                }
                else
                    return null;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "", string referencias = "")
        {
            try
            {
                // Decoding runs URL first, then HTML, so "%26amp%3B" becomes "&amp;" and then "&".
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // Here Empresas is unescaped only for &quot;, unlike the full HtmlDecode in Index
                // and GetData, so other entities such as &amp; stay as they are.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                // Same end-of-day suffix as in GetData, so a datafim of D becomes "D 23:59:59".
                filtro.AddFiltro("chegada", datainicio, datafim + " 23:59:59", "entre", "");
                filtro.AddFiltro("veiculo", veiculos, string.Empty, "selecionar", "");
                filtro.AddFiltro("referencia", referencias, string.Empty, "selecionar", "");
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                Services oServices = new PontosDeParadaService(new Repository<PontosParada>(context), filtro, context);
                // The service's PDF output is returned as JSON data. AllowGet is required because
                // MVC refuses JSON responses to GET requests by default.
                return new JsonResult() { Data = oServices.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "", string referencias = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // Same date, vehicle and reference filters as ExportPdf, with the company list
                // added last instead of first.
                filtro.AddFiltro("chegada", datainicio, datafim + " 23:59:59", "entre", "");
                filtro.AddFiltro("veiculo", veiculos, string.Empty, "selecionar", "");
                filtro.AddFiltro("referencia", referencias, string.Empty, "selecionar", "");
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                Services oServices = new PontosDeParadaService(new Repository<PontosParada>(context), filtro, context);
                return new JsonResult() { Data = oServices.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Looks up an address for one record using a service built from the PontosParada
        /// repository and a RequisicoesGeocodeDiarias repository on the same context, with no
        /// filter.
        /// </summary>
        public JsonResult GetAddress(string id = "", string firebird = "", string mysql = "", string latitude = "", string longitude = "")
        {
            try
            {
                DbContext context;
                ContextConfigService oContextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = oContextConfigService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = oContextConfigService.ConfigFirebird(firebird);
                else context = new ContextEntity("ConnectionEntity");
                PontosDeParadaService oServices = new PontosDeParadaService(new Repository<PontosParada>(context), new Repository<RequisicoesGeocodeDiarias>(context));
                // id, latitude and longitude go through Convert.ToInt32. The empty defaults, or
                // decimal text like "-23.5", therefore throw FormatException, which the catch logs
                // before returning null.
                return new JsonResult() { Data = oServices.getAddress(Convert.ToInt32(id), Convert.ToInt32(latitude), Convert.ToInt32(longitude)), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return null;
            }
        }
    }
}
