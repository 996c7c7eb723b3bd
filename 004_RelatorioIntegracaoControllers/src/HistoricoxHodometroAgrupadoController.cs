/*
 * Serves the grouped Historico x Hodometro report in stages. Index renders the Params view
 * carrying the addresses of the other actions. GetVeiculos returns a vehicle list as JSON for the
 * chosen companies, vehicle types and operations. GetData renders the report as a partial view for
 * a date range and a vehicle list, and ExportPdf and ExportExcel rebuild the same kind of filter
 * and return generated file data as JSON. Every action picks the DbContext in the same order
 * (MySQL settings, then Firebird, then the ContextEntity named ConnectionEntity) and hands it,
 * with the Filtro, to HistoricoxHodometroAgrupadoService. Errors are logged; view actions show the
 * error view and JSON actions return null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Repository;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class HistoricoxHodometroAgrupadoController : Controller
    {
        /// <summary>
        /// There is no id branch and no empty-filter check here: every call builds the service and
        /// renders Params from GetParams.
        /// </summary>
        public ActionResult Index(string id = "",
                                 int? width = null,
                                 int? height = null,
                                 string firebird = "", string mysql = "",
                                 string filtros = "", string titulo = "",
                                 string fontColor = "", string backgroundColor = "",
                                 string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro filtro = new Filtro(filtros);

                // Empresas is HTML-decoded before use, so a "&quot;" inside the list becomes a
                // double quote both in the filter and in model.Empresas.
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), "", "lista");

                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                // A value made only of commas, such as ",", counts as empty and falls through.
                // MySQL is preferred over Firebird, and ConnectionEntity is the fallback.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                // This service receives the context itself instead of repositories built on it.
                HistoricoxHodometroAgrupadoService hodometroService = new HistoricoxHodometroAgrupadoService(context, filtro);
               
                IBaseViewModel model = hodometroService.GetParams();

                // The flag is set after GetParams and before the first AppSettings lookup below.
                // Only "1", after trimming and lower-casing, turns it on.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                model.ServerAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                // The same fixed title is assigned again in GetData.
                model.Title = "Historico x Hodometro Agrupado";
                model.Empresas = HttpUtility.HtmlDecode(Empresas);
                model.Position = Position;
                // Requisicao stores the key chosen by the flag, which is also the key used for
                // every address below.
                model.Requisicao = Util.GetRequisicaoInterna;
                model.ViewAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/ExportPdf";
                // These three entries in dados give the Params view the ExportExcel, GetData and
                // GetVeiculos addresses on the same configured base.
                model.dados.Add("ViewAddressExcel", ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/ExportExcel");
                model.dados.Add("ViewAddressData", ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/GetData");
                model.dados.Add("ViewAddressVeiculos", ConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometroAgrupado/GetVeiculos");
                

                return View("Params", model);


            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// The filter text is URL-decoded, then HTML-decoded, so "%26quot%3B" turns into
        /// "&amp;quot;" and then into a double quote. The date range and vehicle list are appended
        /// afterwards.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), "", "lista");

                // The date filter is added even when both dates are empty, as an "entre" filter
                // taking datainicio and datafim as its two values.
                filtro.AddFiltro("data", datainicio, datafim, "entre");

                // The vehicle list is added even when empty, whereas Empresas is skipped when
                // empty.
                filtro.AddFiltro("veiculos", veiculos, "", "lista");

                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Services service = new HistoricoxHodometroAgrupadoService(context, filtro);

                return new JsonResult()
                {
                    Data = service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Same steps as ExportPdf, with GenerateExcel in place of GeneratePDF. The filter-building
        /// lines in the two actions have to stay alike for both exports to use the same filter.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                Filtro filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), "", "lista");

                filtro.AddFiltro("data", datainicio, datafim, "entre");

                filtro.AddFiltro("veiculos", veiculos, "", "lista");

                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Services service = new HistoricoxHodometroAgrupadoService(context, filtro);

                return new JsonResult()
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Starts from an empty Filtro instead of parsing a filtros string, and adds no date
        /// filter.
        /// </summary>
        public JsonResult GetVeiculos(string firebird = "", string mysql = "",
                                     string Empresas = "",
                                     string datainicio = "", string datafim = "",
                                     string tipo_veiculo = "",string operacoes = "")
        {
            try
            {
                Filtro filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), "", "lista");

                // Vehicle type and operations are added with null as the second value, where the
                // other filters use an empty string. The same two strings are also passed straight
                // to LoadVeiculos.
                filtro.AddFiltro("tipo_veiculo", tipo_veiculo, null, "lista");

                filtro.AddFiltro("operacoes", operacoes, null, "lista");
                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                HistoricoxHodometroAgrupadoService history = new HistoricoxHodometroAgrupadoService(context, filtro);

                // The loaded vehicles are serialized with Json and allowed over GET.
                return Json(history.LoadVeiculos(tipo_veiculo,operacoes),
                    JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }

        }

        /// <summary>
        /// Builds the filter from Empresas, the dates and the vehicles instead of receiving a
        /// filtros string. Its text form then becomes the model's filtros, so the rendered partial
        /// carries the filter actually used.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null,
                                  string firebird = "", string mysql = "",
                                  string titulo = "", string fontColor = "", string backgroundColor = "",
                                  string Empresas = "", string Position = "",
                                  string datainicio = "", string datafim = "", string veiculos = "",
                                  string requisicao = "")
        {
            try
            {
                // The requisicao value is passed through Util.Requisicao and then used directly as
                // the AppSettings key, in place of the flag that Index reads.
                requisicao = Util.Requisicao(requisicao);
                IBaseViewModel objViewModel;


                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), "", "lista");
                filtro.AddFiltro("data", datainicio, datafim, "entre");
                filtro.AddFiltro("veiculos", veiculos, "", "lista");



                // Converted to text only after all three filters are added, so the string covers
                // companies, dates and vehicles.
                string filtros = filtro.ToString();


                System.Data.Entity.DbContext context;

                ContextConfigService contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = contextConfig.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = contextConfig.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                HistoricoxHodometroAgrupadoService hodometroService = new HistoricoxHodometroAgrupadoService(context, filtro);
                // A missing width is passed as 0 before GetData runs.
                hodometroService.setTotalWidth(width ?? 0);


                objViewModel = hodometroService.GetData();



                // When GetData yields null, the action returns null and no partial view is
                // rendered.
                if (objViewModel != null)
                {
                    objViewModel.id = id;
                    objViewModel.width = width;
                    objViewModel.height = height;
                    objViewModel.firebird = firebird;
                    objViewModel.mysql = mysql;
                    objViewModel.filtros = filtros;
                    objViewModel.ServerAddress = ConfigurationManager.AppSettings[requisicao];
                    objViewModel.DashboardTitle = titulo;
                    objViewModel.FontColor = fontColor;
                    objViewModel.BackgroundColor = backgroundColor;
                    objViewModel.Title = "Historico x Hodometro Agrupado";
                    objViewModel.Empresas = HttpUtility.HtmlDecode(Empresas);
                    objViewModel.Position = Position;
                    objViewModel.Requisicao = requisicao;
                    objViewModel.ViewAddress = ConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/ExportPdf";
                    objViewModel.ServerAddress = ConfigurationManager.AppSettings[requisicao];
                    objViewModel.dados.Add("ViewAddressExcel", ConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/ExportExcel");
                    objViewModel.dados.Add("ViewAddressData", ConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/GetData");
                    objViewModel.dados.Add("ViewAddressVeiculos", ConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometroAgrupado/GetVeiculos");
              
                    // Renders the Index view as a partial view, so no layout page is applied.
                    return PartialView("Index", objViewModel);
                }
                else
                    return null;
                
            }
            catch (Exception e)
            {
                // Errors are logged and the full error view is returned, even though the success
                // path returns a partial view.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }
    }
}
