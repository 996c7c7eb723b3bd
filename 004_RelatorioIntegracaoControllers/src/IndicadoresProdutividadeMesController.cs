/*
 * Serves a monthly productivity-indicators report that a client calls in order. Index renders the
 * "Params" view with the filter options and the address of GetData. GetData builds a filter from
 * the chosen values and renders the "Index" view with the data and the export addresses. ExportPdf
 * and ExportExcel rebuild the filter from the serialized string that GetData put in the view.
 * Every action opens its own context from a MySQL setting, else a Firebird setting, else the
 * "ConnectionEntity" connection, and logs any exception before returning an error view or no data.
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
    public class IndicadoresProdutividadeMesController : Controller
    {
        /// <summary>
        /// Renders the parameter form. filtros is an already-serialized filter string that is
        /// parsed by the Filtro constructor, and Empresas arrives HTML-encoded.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                var filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Quotes come in as "&quot;" and are turned back into '"' before the list is
                    // added as a "lista" filter. This decoded value is also what param.Empresas
                    // carries to the view.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                // Any non-empty id returns an empty JSON result before a database is opened.
                if (!string.IsNullOrEmpty(id))
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                // Commas are stripped only for this test. A value made only of commas, such as
                // ",,", counts as absent and the next source is tried, but the unstripped value is
                // what gets passed on.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new IndicadoresProdutividadeMesService(new Repository<ResumoMensalIndicadoresColeta>(ctx), new Repository<Setores>(ctx), filtro);
                IBaseViewModel param = service.GetParams();

                // Only "1" turns the flag on, ignoring case and surrounding spaces; any other
                // value, including empty, turns it off. The flag is stored on Util, not per
                // request. It picks the AppSettings key for the base address, and GetData, which
                // does not set it, reads whatever value was stored last.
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
                param.Title = "Indicadores de Produtividade no Mês";
                param.Empresas = Empresas;
                param.Position = Position;
                // The configured base address is joined directly to the controller path, with no
                // separator added between them.
                param.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/GetData");
                return View("Params", param);
            }
            catch (Exception err)
            {
                Infraestrutura.ElmahLog.Logger.Error(err);
                return View("../Error/_404");
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string macros = "", string mesano = "", string mediaHistorica = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "")
        {
            try
            {
                IBaseViewModel param;
                Filtro filtro = new Filtro();
                // Matches "&quot;" after any number of "amp;" repeats, so quotes encoded once or
                // several times all become a single quote. For example, "&amp;quot;A&amp;quot;"
                // becomes "'A'".
                var reg = new System.Text.RegularExpressions.Regex("&(amp;)*quot;");
                macros = reg.Replace(macros, "'");
                // macros is a "selecionar" filter, while mesano and mediaHistorica use "igual".
                // All three are added even when empty.
                filtro.AddFiltro("macros", macros, string.Empty, "selecionar", "");
                filtro.AddFiltro("mesano", reg.Replace(mesano, "'"), string.Empty, "igual", "");
                mediaHistorica = reg.Replace(mediaHistorica, "'");
                filtro.AddFiltro("mediaHistorica", mediaHistorica, string.Empty, "igual", "");

                if (!string.IsNullOrEmpty(Empresas))
                {
                    var _empresas = reg.Replace(Empresas, "'");
                    filtro.AddFiltro("empresas", _empresas, string.Empty, "lista", "");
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

                var service = new IndicadoresProdutividadeMesService(new Repository<ResumoMensalIndicadoresColeta>(ctx), new Repository<Setores>(ctx), filtro);
                param = service.GetData(false);

                param.id = id;
                param.width = width;
                param.height = height;
                param.firebird = firebird;
                param.mysql = mysql;
                // The filter is reserialized here with empresas included. The exports get the
                // company list only through this string and do not read their own Empresas
                // argument.
                param.filtros = filtro.ToString();
                param.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                param.DashboardTitle = titulo;
                param.FontColor = fontColor;
                param.BackgroundColor = backgroundColor;
                param.Title = "Indicadores de Produtividade no Mês";
                param.Empresas = Empresas;
                param.Position = Position;
                param.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/GetData");
                // "mesAno" keeps the raw month value as received, without the quote replacement
                // applied to the filter.
                param.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/ExportPdf";
                param.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/ExportExcel");
                param.dados.Add("mesAno", mesano);
                return View("Index", param);
            }
            catch (Exception err)
            {
                Infraestrutura.ElmahLog.Logger.Error(err);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // The string is URL-decoded first and HTML-decoded second, removing both layers
                // before Filtro parses it.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new IndicadoresProdutividadeMesService(new Repository<ResumoMensalIndicadoresColeta>(ctx), new Repository<Setores>(ctx), filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception err)
            {

                Infraestrutura.ElmahLog.Logger.Error(err);
                // MVC sends a null result as an empty response, so the error is visible only in
                // the log.
                return null;
            }
        }

        /// <summary>
        /// Works the same way as ExportPdf, with the same decoding and failure handling, but
        /// returns GenerateExcel output.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                System.Data.Entity.DbContext ctx;
                var configuracaoServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    ctx = configuracaoServico.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    ctx = configuracaoServico.ConfigFirebird(firebird);
                else
                    ctx = new ContextEntity("ConnectionEntity");

                var service = new IndicadoresProdutividadeMesService(new Repository<ResumoMensalIndicadoresColeta>(ctx), new Repository<Setores>(ctx), filtro);
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };

            }
            catch (Exception err)
            {

                Infraestrutura.ElmahLog.Logger.Error(err);
                return null;
            }

        }
    }
}
