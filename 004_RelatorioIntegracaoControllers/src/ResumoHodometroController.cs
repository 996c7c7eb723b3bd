/*
 * Serves a monthly odometer summary report. Every action builds a Filtro from request values,
 * picks a database context and passes both to ResumoHodometroService. Index fills the "Params"
 * view and records the addresses of ExportPdf, ExportExcel, LoadVeiculos and GetData, each formed
 * by appending a route to an AppSettings value. Index sets the Util.SetRequisicaoInterna flag and
 * reads its key back through GetRequisicaoInterna, while GetData gets its key from Util.Requisicao
 * instead. Failures are logged to the Elmah logger, and the caller receives either an error view
 * or null.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.ViewModel;
using System;
using System.Web;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class ResumoHodometroController : Controller
    {
        /// <summary>
        /// Builds the parameter screen rather than the report itself: the service's GetParams
        /// supplies the model, and this action fills in request echoes, captions and the addresses
        /// the screen needs for the other actions.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null,
                                    string firebird = "", string mysql = "", string filtros = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "",
                                    string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Starts from the filters already serialized in filtros and appends to them; an
                // empty Empresas adds no company filter at all rather than an empty list.
                Filtro filter = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                // The date filter is added with no value and the "mes" kind, unlike LoadVeiculos,
                // GetData and the exports, which send the chosen date with "igual".
                filter.AddFiltro("data", string.Empty, string.Empty, "mes");

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                // The context is chosen by precedence: mysql first, then firebird, then the
                // "ConnectionEntity" connection name. Commas are stripped only for this emptiness
                // test, so a value such as ",," counts as absent, while the original string,
                // commas included, is what ConfigMySql or ConfigFirebird receives. Example:
                // mysql="," and firebird="a,b" lead to ConfigFirebird("a,b").
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService(context, filter);
                var dados = service.GetParams();
                // Only "1", after trimming and lowercasing, makes the flag true, so " 1 " counts
                // but "true" or "" do not. The flag is set through the Util type rather than
                // stored on this request, and GetRequisicaoInterna is read right after it, so this
                // line must stay ahead of the address assignments.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // The raw request values are echoed back into the model, so the screen holds the
                // same id, size, connection strings and filter string it was called with.
                dados.id = id;
                dados.width = width;
                dados.height = height;
                dados.firebird = firebird;
                dados.mysql = mysql;
                dados.filtros = filtros;

                // SETA OS VALORES PARA AS PROPRIEDADES
                dados.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna];
                dados.DashboardTitle = titulo;
                dados.FontColor = fontColor;
                dados.BackgroundColor = backgroundColor;
                dados.Title = "Resumo Hodometro Mensal";
                // Empresas is stored decoded, the same form that went into the company filter.
                dados.Empresas = HttpUtility.HtmlDecode(Empresas);
                dados.Position = Position;
                dados.Requisicao = Dashboard.Dominio.Components.Util.GetRequisicaoInterna;
                // Each address is the AppSettings value under the key from GetRequisicaoInterna,
                // followed by a route. If that key is missing the lookup gives null, and
                // concatenating null leaves just the relative route, for example
                // "ResumoHodometro/ExportPdf".
                dados.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoHodometro/ExportPdf";
                dados.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoHodometro/ExportExcel");
                dados.dados.Add("ViewAddresVeiculos", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoHodometro/LoadVeiculos");
                dados.dados.Add("ViewAddressData", System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ResumoHodometro/GetData");
                return View("Params", dados);
            }
            catch (Exception ex)
            {
                // After logging, the caller gets the 404 error view, reached through a path
                // relative to this controller's view folder.
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the vehicles for the given companies and date as JSON. The date here is an
        /// "igual" filter with a null second value.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "", string data = "")
        {
            try
            {
                Filtro filter = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filter.AddFiltro("data", data, null, "igual");

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService(context, filter);
                // AllowGet lets the JSON answer GET requests, which MVC otherwise refuses for a
                // JsonResult.
                return Json(service.LoadVeiculos(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                // A null result makes MVC send an empty response, so the caller sees no data
                // rather than an error page.
                return null;
            }
        }

        /// <summary>
        /// Renders the report partial. requisicao is normalized by Util.Requisicao and then used
        /// directly as the AppSettings key for every address, instead of the flag that Index reads.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null,
                                    string firebird = "", string mysql = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "",
                                    string Empresas = "", string Position = "",  string data = "",
                                    string veiculos = "", string requisicao = "")
        {
            try
            {
                requisicao = Dashboard.Dominio.Components.Util.Requisicao(requisicao);
                Filtro filter = new Filtro();
                if(!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filter.AddFiltro("data", data, string.Empty, "igual");
                filter.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                // Serialized after all three filters are added, so dados.filtros carries data,
                // veiculos and the company list when one was given.
                string filtros = filter.ToString();

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService(context, filter);
                // A missing width is passed as 0.
                service.setTotalWidth(width ?? 0);

                var dados = service.GetData(false);
                // If the service yields no model, the action returns null, which MVC turns into an
                // empty response instead of the error view.
                if (dados != null)
                {
                    dados.id = id;
                    dados.width = width;
                    dados.height = height;
                    dados.firebird = firebird;
                    dados.mysql = mysql;
                    dados.filtros = filtros;

                    dados.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    dados.DashboardTitle = titulo;
                    dados.FontColor = fontColor;
                    dados.BackgroundColor = backgroundColor;
                    dados.Title = "Resumo Hodometro Mensal";
                    dados.Empresas = HttpUtility.HtmlDecode(Empresas);
                    dados.Position = Position;
                    dados.Requisicao = requisicao;
                    dados.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    dados.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ResumoHodometro/ExportPdf";
                    dados.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ResumoHodometro/ExportExcel");
                    dados.dados.Add("ViewAddresVeiculos", System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ResumoHodometro/LoadVeiculos");
                    dados.dados.Add("ViewAddressData", System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ResumoHodometro/GetData");

                    return PartialView("Index", dados);
                }
                return null;

            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Builds a wider filter set than the other actions: type, grouping, weekday, hour range,
        /// three subtypes, variation and average, along with companies, month and vehicles. Each of
        /// these AddFiltro calls passes a fifth text argument that the other actions leave out.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string tipo = "", string horainicio = "", string horafim = "",
                                             string diaSemana = "", string agrupamento = "", string requisicao = "", float? variacao = null,
                                             string tpVariacao = "", float? media = null, string tpMedia = "",
                                             string subtipo1 = "", string subtipo2 = "", string subtipo3 = "", string Empresas = "",
                                             string data = "", string veiculos = "")
        {
            try
            {
                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filtro.AddFiltro("tipo", tipo, string.Empty, "igual", "Tipo");
                filtro.AddFiltro("agrupamento", agrupamento, string.Empty, "igual", "Agrupamento");
                filtro.AddFiltro("data", data, string.Empty, "igual", "Mês");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "Veículos");
                filtro.AddFiltro("diaSemana", diaSemana, string.Empty, "lista", "Dia Semana");
                // horainicio and horafim go in as the two values of a single "entre" filter.
                filtro.AddFiltro("hora", horainicio, horafim, "entre", "Hora");
                filtro.AddFiltro("subtipo1", subtipo1, string.Empty, "lista", "SubTipo1");
                filtro.AddFiltro("subtipo2", subtipo2, string.Empty, "lista", "SubTipo2");
                filtro.AddFiltro("subtipo3", subtipo3, string.Empty, "lista", "SubTipo3");
                // ToString on a null float? gives an empty string, so an absent variacao or media
                // still adds its filter. Example: variacao=null and tpVariacao="" give
                // ("variacao", "", "", "", "Variação").
                filtro.AddFiltro("variacao", variacao.ToString(), string.Empty, tpVariacao, "Variação");
                filtro.AddFiltro("media", media.ToString(), string.Empty, tpMedia, "Média");


                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");


                var service = new Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService(context, filtro);

                // Whatever GenerateExcel returns is serialized as the JSON body.
                return new JsonResult() { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };

            }
            catch (Exception ex)
            {
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the same three filters as GetData from the same inputs, decoding Empresas the
        /// same way, so given equal request values the PDF is generated from the same selection.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "",string data = "",
                                        string Empresas = "", string veiculos = "", string requisicao = "")
        {
            try
            {
                Filtro filter = new Filtro();
                if(!string.IsNullOrEmpty(Empresas))
                    filter.AddFiltro("empresas", System.Web.HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                filter.AddFiltro("data", data, string.Empty, "igual");
                filter.AddFiltro("veiculos", veiculos, string.Empty, "lista");

                System.Data.Entity.DbContext context;
                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService configDB = new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configDB.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configDB.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");
                
                Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService service = new Dashboard.Dominio.Servicos.Relatorios.ResumoHodometroService(context, filter);
                // The PDF result goes back as JSON, and GET is allowed.
                return new JsonResult() { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {

                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
