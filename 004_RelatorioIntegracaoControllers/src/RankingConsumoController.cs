/*
 * Serves the consumption-ranking report: Index builds the parameter screen and places in the model
 * the URLs of LoadSubTipo1, LoadSubTipo2, GetData and ExportPdf, which the page then calls for
 * JSON data, the rendered ranking and the PDF result. Each action builds its own Filtro from its
 * arguments and then picks a database context by one rule: a non-empty mysql string first, then
 * firebird, otherwise the ConnectionEntity connection. RankingConsumoService receives that context
 * and filter and produces the params, the JSON data, the report model or the PDF. Failures are
 * logged; view actions return the _404 view and JSON actions return null.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using System.Data;
using System.Data.Entity;
using Dashboard.Dominio.Servicos.Relatorios;
using System.Web.Configuration;
using Dashboard.Dominio.Components;

namespace RelatorioIntegracao.Controllers
{
    public class RankingConsumoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                //Populando o Filtro
                Filtro filtrosIn = new Filtro(filtros);
                // Empresas is HTML-decoded, so &quot; becomes a double quote, before it joins the
                // filter; model.Empresas later receives the same decoded text.
                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // A "data" filter with empty bounds and the "mes" operator is always added, after
                // any companies filter and on top of whatever filtros already held.
                filtrosIn.AddFiltro("data", string.Empty, string.Empty, "mes", "");

                // context is assigned on every branch below, so it is always set before the
                // service is built.
                DbContext context;
                ContextConfigService dbServ = new ContextConfigService();

                // Commas are stripped before the emptiness test, so a value made only of commas
                // counts as absent: mysql=",," with firebird="a,b" selects Firebird, MySQL wins
                // whenever both are filled, and with both blank the ConnectionEntity named
                // connection is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = dbServ.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))//Verificando se é Firebird
                {
                    context = dbServ.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // GetParams on this service supplies the model that the assignments below
                // complete.
                RankingConsumoService rankService = new RankingConsumoService(context, filtrosIn);

                //Buscando os dados para montar os parametros do relatorio
                IBaseViewModel model = rankService.GetParams();
                // The selector is stored before the first AppSettings read; only a trimmed,
                // lowercased "1" switches it on.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Ranking de Consumo";
                model.Empresas = HttpUtility.HtmlDecode(Empresas);
                model.Position = Position;
                // The chosen key is also written to model.Requisicao, while GetData receives its
                // key through its own requisicao argument.
                model.Requisicao = Util.GetRequisicaoInterna;

                //Populando o endereço da view para carregar os dados e exportar PDF
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/ExportPdf";

                //Definindo os endereços das chamadas Ajax
                model.dados.Add("ViewAddresSubTipo1", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/LoadSubTipo1");
                // The two subtype loaders and GetData are registered by key in dados, while the
                // PDF address goes in ViewAddress.
                model.dados.Add("ViewAddresSubTipo2", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/LoadSubTipo2");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/GetData");

                return View("Params", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult LoadSubTipo1(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string diaSemana = "", string agrupamento = "")
        {
            try
            {
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // tipo and agrupamento are equality filters whose second value is null here; the
                // date filter's operator comes from tipodata, so the caller decides how datainicio
                // and datafim are compared.
                filtrosIn.AddFiltro("tipo", tipo, null, "igual", "");
                filtrosIn.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                filtrosIn.AddFiltro("data", datainicio, datafim, tipodata, "");
                // diaSemana is added as a list filter even when it is empty.
                filtrosIn.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");

                DbContext context;
                ContextConfigService dbServ = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = dbServ.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))//Verificando se é Firebird
                {
                    context = dbServ.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                RankingConsumoService rankService = new RankingConsumoService(context, filtrosIn);
                // The service's result is serialized with Json and GET is allowed, so the page can
                // fetch it by URL.
                return Json(rankService.LoadSubTipo1(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string diaSemana = "", string agrupamento = "", string requisicao = "", string subtipo1 = "", string subtipo2 = "")
        {
            try
            {
                // The value returned by Util.Requisicao replaces requisicao and serves as the
                // AppSettings key for every address in this action, in place of
                // Util.GetRequisicaoInterna used by Index.
                requisicao = Util.Requisicao(requisicao);
                //Populando regras da pesquisa
                IBaseViewModel model;
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                // Here the second values are string.Empty; subtipo1 and subtipo2 are list filters
                // added on top of the fields that the subtype loaders also receive.
                filtrosIn.AddFiltro("tipo", tipo, string.Empty, "igual", "");
                filtrosIn.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "");
                filtrosIn.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtrosIn.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                filtrosIn.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "");
                filtrosIn.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "");

                //Populando o Filtro interno
                string filtros = filtrosIn.ToString();

                DbContext context;
                ContextConfigService dbServ = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = dbServ.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))//Verificando se é Firebird
                {
                    context = dbServ.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var rankService = new RankingConsumoService(context, filtrosIn);
                // width falls back to 0 when the caller omits it.
                rankService.setTotalWidth(width ?? 0);

                model = rankService.GetData(false);

                // When the service returns null the action returns null, which MVC sends as an
                // empty response rather than the partial.
                if (model != null)
                {
                    //Populando os dados para o relatorio
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    // This action has no filtros parameter, so model.filtros receives the
                    // serialized Filtro built above.
                    model.filtros = filtros;
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Ranking de Consumo";
                    model.Empresas = HttpUtility.HtmlDecode(Empresas);
                    model.Position = Position;
                    model.Requisicao = requisicao;
                    // ViewAddress is built from the same key as ServerAddress, so the PDF export
                    // points at the same configured server as the rest of this report.
                    model.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "RankingConsumo/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    
                    //Redenrizando o relatorio
                    return PartialView("Index", model);
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult LoadSubTipo2(string firebird = "", string mysql = "", string Empresas = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string diaSemana = "", string agrupamento = "", string subtipo = "")
        {
            try
            {
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                filtrosIn.AddFiltro("tipo", tipo, null, "igual", "");
                filtrosIn.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                filtrosIn.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtrosIn.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                // LoadSubTipo2 differs from LoadSubTipo1 only by this "subtipo" list filter and
                // the service method it calls.
                filtrosIn.AddFiltro("subtipo", subtipo, string.Empty, "lista", "");

                DbContext context;
                ContextConfigService dbServ = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = dbServ.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))//Verificando se é Firebird
                {
                    context = dbServ.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var rankService = new RankingConsumoService(context, filtrosIn);
                return Json(rankService.LoadSubTipo2(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string diaSemana = "", string agrupamento = "", string requisicao = "", string subtipo1 = "", string subtipo2 = "", string Empresas = "")
        {
            try
            {
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro();

                // The filter is rebuilt from the same fields as GetData, not from a serialized
                // filtros string, so the caller must resend every search field for the PDF to
                // match what is on screen.
                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                filtrosIn.AddFiltro("tipo", tipo, string.Empty, "igual", "");
                filtrosIn.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "");
                filtrosIn.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtrosIn.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "");
                filtrosIn.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "");
                filtrosIn.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "");

                DbContext context;
                ContextConfigService dbServ = new ContextConfigService();

                // Context precedence is the same as in the other actions: MySQL, then Firebird,
                // then the default connection.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = dbServ.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = dbServ.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                var rankService = new RankingConsumoService(context, filtrosIn);
                return new JsonResult() { Data = rankService.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // A failure returns null, which the caller receives as an empty response.
                Logger.Error(ex);
                return null;
            }
        }
    }
}
