/*
 * Serves a passengers-per-FCV report with cascading option lists. Index renders the "Params" view
 * and gives it the addresses of the three Load actions, GetData and ExportExcel. Each Load action
 * filters by companies and a day range. LoadFCV also narrows by vehicles, and LoadTerminal by FCVs
 * and vehicles. GetData renders the "Index" view with the report and the addresses of the exports
 * and of GetAddress. Every action opens its own context from a MySQL setting, a Firebird setting
 * or the "ConnectionEntity" connection, in that order, and logs any exception before returning an
 * error view or no data.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class PassageirosPorFCVController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // A non-empty id returns an empty JSON result before the filter is parsed or a
                // database is opened.
                if (!string.IsNullOrEmpty(id))
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                var filtro = new Filtro(filtros);

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                // Commas are stripped only for the test, so a setting made only of commas counts
                // as absent and the next source is tried.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<LinhasTerminais>(ctx), filtro);
                // GetParams loads the form options through the event and line/terminal
                // repositories, limited by the filter parsed from filtros.
                IBaseViewModel param = service.GetParams();

                // Only "1" sets the flag, after trimming and ignoring case; any other value clears
                // it. The flag is kept on Util and picks the AppSettings key for the base address
                // used here. GetData reads that key without setting the flag, so it inherits the
                // last stored value.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                param.id = id;
                param.width = width;
                param.height = height;
                param.firebird = firebird;
                param.mysql = mysql;
                param.filtros = filtros;
                param.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                param.DashboardTitle = titulo;
                param.FontColor = fontColor;
                param.BackgroundColor = backgroundColor;
                param.Title = "Passageiros por FCV";
                param.Empresas = Empresas;
                param.Position = Position;
                // Each endpoint address is the configured base address joined directly to the
                // controller path. These entries give the form the three option-list endpoints and
                // the Excel export.
                param.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/GetData");
                param.dados.Add("ViewAddresFCV", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/LoadFCV");
                param.dados.Add("ViewAddresTerminal", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/LoadTerminal");
                param.dados.Add("ViewAddresVeiculo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/LoadVeiculo");
                param.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/ExportExcel");
                return View("Params", param);
            }
            catch (Exception err)
            {
                Infraestrutura.ElmahLog.Logger.Error(err);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns FCV options as JSON for the chosen companies, days and vehicles.
        /// </summary>
        public JsonResult LoadFCV(string firebird = "", string mysql = "", string Empresas = "", string dataInicio = "", string dataFim = "", string veiculos = "")
        {
            try
            {

                var filtro = new Filtro();
                // Quotes arrive HTML-encoded as "&quot;" and are restored to '"' before the list
                // becomes a "lista" filter. An empty Empresas adds no company filter at all.
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                // The days get fixed times so the "entre" range covers both whole days: a start
                // value D becomes "D 00:00:00" and an end value E becomes "E 23:59:59". Empty
                // dates still add the filter, holding only the time part.
                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "selecionar", "");



                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                // This service gets only the LinhasTerminais repository and no event repository,
                // unlike the other actions.
                var service = new PassageirosPorFCVService(new Repository<LinhasTerminais>(ctx), filtro);
                return Json(service.LoadFCV(), JsonRequestBehavior.AllowGet);

            }
            catch (Exception err)
            {
                Infraestrutura.ElmahLog.Logger.Error(err);
                // The error is logged and null is returned, which MVC sends to the client as an
                // empty response.
                return null;
            }

        }

        /// <summary>
        /// Returns terminal options as JSON, narrowed by companies, days, chosen FCVs and vehicles.
        /// fcvs and veiculos are passed through as received, as "selecionar" filters.
        /// </summary>
        public JsonResult LoadTerminal(string firebird = "", string mysql = "", string Empresas = "", string dataInicio = "", string dataFim = "", string fcvs = "", string veiculos = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre", "");
                filtro.AddFiltro("fcvs", fcvs, string.Empty, "selecionar", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "selecionar", "");


                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<LinhasTerminais>(ctx), filtro);
                return Json(service.LoadTerminais(), JsonRequestBehavior.AllowGet);

            }
            catch (Exception err)
            {
                Infraestrutura.ElmahLog.Logger.Error(err);
                return null;
            }

        }

        /// <summary>
        /// Returns vehicle options as JSON for the chosen companies and days only. It depends on no
        /// other selection, so this list can be filled first.
        /// </summary>
        public JsonResult LoadVeiculo(string firebird = "", string mysql = "", string Empresas = "", string dataInicio = "", string dataFim = "")
        {
            try
            {
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre", "");


                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<LinhasTerminais>(ctx), filtro);
                return Json(service.LoadVeiculos(), JsonRequestBehavior.AllowGet);

            }
            catch (Exception err)
            {

                Infraestrutura.ElmahLog.Logger.Error(err);
                return null;
            }
        }

        /// <summary>
        /// Builds the report from the form selections. The fcv argument is stored under the filter
        /// key "fcvs".
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string dataInicio = "", string dataFim = "", string fcv = "", string terminais = "", string veiculos = "")
        {
            try
            {
                IBaseViewModel param;
                Filtro filtro = new Filtro();
                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre", "");
                filtro.AddFiltro("fcvs", fcv, string.Empty, "selecionar", "");
                filtro.AddFiltro("terminais", terminais, string.Empty, "selecionar", "");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "selecionar", "");
                // The filter string is captured before the company filter is added, so
                // param.filtros, and the export requests built from it, carry no empresas entry.
                // ExportPdf and ExportExcel add the companies back from their own Empresas
                // argument.
                string filtros = filtro.ToString();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                // When the filter reports no values, an empty JSON result is returned instead of
                // the view.
                if (!filtro.ContemValores())
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",","")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<LinhasTerminais>(ctx), filtro);
                param = service.GetData(false);

                param.id = id;
                param.width = width;
                param.height = height;
                param.firebird = firebird;
                param.mysql = mysql;
                param.filtros = filtros;
                param.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                param.DashboardTitle = titulo;
                param.FontColor = fontColor;
                param.BackgroundColor = backgroundColor;
                param.Title = "Passageiros Por FCV";
                // Holds the decoded company list, with '"' restored, which the view can pass back
                // to the exports.
                param.Empresas = Empresas;
                param.Position = Position;
                // The PDF, Excel and GetAddress endpoints are each built by joining the configured
                // base address to the controller path.
                param.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/ExportPdf";
                param.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                param.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/ExportExcel");
                param.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/GetAddress");
                return View("Index", param);
            }
            catch (Exception err)
            {
                Infraestrutura.ElmahLog.Logger.Error(err);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the filter from the string GetData put in the view, adds the companies
        /// separately, and returns the service's PDF output as JSON.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // URL decoding runs first and HTML decoding second, so both layers are removed
                // before Filtro parses the string.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                Services service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<LinhasTerminais>(ctx), filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception err)
            {

                Infraestrutura.ElmahLog.Logger.Error(err);
                return null;
            }
        }

        /// <summary>
        /// Works the same way as ExportPdf, with the same filter rebuilding and company handling,
        /// but returns GenerateExcel output.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas)) filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                Services service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<LinhasTerminais>(ctx), filtro);
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };

            }
            catch (Exception err)
            {

                Infraestrutura.ElmahLog.Logger.Error(err);
                return null;
            }

        }

        /// <summary>
        /// Looks up an address for an event position. Convert.ToInt32 needs integer text: for
        /// example "-235" parses, while "" or "-23.5" throws. That exception is logged and null is
        /// returned, so the client gets an empty response.
        /// </summary>
        public JsonResult GetAddress(string id = "", string firebird = "", string mysql = "", string latitude = "", string longitude = "")
        {
            try
            {
                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");


                // This service gets the event repository and the daily geocode-request repository,
                // and no filter.
                var service = new PassageirosPorFCVService(new Repository<ApcEventos>(ctx), new Repository<RequisicoesGeocodeDiarias>(ctx));

                return new JsonResult { Data = service.getAddress(Convert.ToInt32(id), Convert.ToInt32(latitude), Convert.ToInt32(longitude)), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception err)
            {

                Infraestrutura.ElmahLog.Logger.Error(err);
                return null;
            }
        }
    }
}
