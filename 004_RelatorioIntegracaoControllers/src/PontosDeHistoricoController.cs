/*
 * Serves the history-points report in stages: Index builds the parameter screen from
 * PontosDeHistoricoService.GetParams, GetData rebuilds a Filtro from the submitted fields and
 * renders the report partial, and GetAddress, ExportPdf and ExportExcel answer the Ajax calls
 * whose URLs the first two stages put in model.dados or model.ViewAddress. Every URL is the
 * AppSettings entry whose key is Util.GetRequisicaoInterna, followed by a controller/action path.
 * Index sets that key from requisicaointerna, and GetData reads it without setting it. Failures
 * are logged; view actions then return the _404 view and JSON actions return null.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Servicos.Relatorios;
using System.Web.Configuration;
using Dashboard.Dominio.Components;

namespace RelatorioIntegracao.Controllers
{
    public class PontosDeHistoricoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                //Verificando se a requisição é feita por Ajax, sendo assim o Id é obrigatório pelo gerenciador do Grid
                if (!string.IsNullOrEmpty(id))
                {
                    // A non-empty id returns at once with a JsonResult that carries no Data, so no
                    // filter, database or view work runs; only a request without id builds the
                    // parameter page.
                    return new JsonResult()
                    {
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet
                    };
                }
                
                Filtro filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // &quot; is turned back into a double quote before the list filter is added,
                    // so [&quot;1&quot;] becomes ["1"]; model.Empresas later receives this decoded
                    // text.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                ContextConfigService cServ = new ContextConfigService();
                // Only the mysql argument chooses the context here; firebird is copied onto the
                // model but plays no part in connecting.
                var context = cServ.ConfigMySql(mysql);

                var sPontosHist = new PontosDeHistoricoService(filtro, new Repository<ConfiguracaoMineracao>(context));

                //Buscando os dados para montar os parametros do relatorio
                IBaseViewModel model = sPontosHist.GetParams();
                // This must run before any AppSettings lookup below, because
                // Util.GetRequisicaoInterna is the key for every address; only "1" after trimming
                // and lowercasing counts, so " 1 " gives true and "yes" gives false.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.filtros = filtros;
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Relatório de Histórico";
                model.Empresas = Empresas;
                model.Position = Position;

                //Definindo os endereços das chamadas Ajax
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/GetData");
                // The configured base is concatenated directly with the action path, so it must
                // end with a separator for the resulting URL to be well formed.
                model.dados.Add("ViewAddresSubtipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/LoadSubtipo");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/ExportExcel");

                return View("Params", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", int page = 0, string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "", string veiculo = "", string operacaoPagina = "", string tipo_relatorio = "", bool georeferenciar = false)
        {
            try
            {
                IBaseViewModel model;
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here &quot; is removed instead of decoded, so [&quot;1&quot;] becomes [1] in
                    // both the filter and model.Empresas.
                    Empresas = Empresas.Replace("&quot;", "");
                    filtrosIn.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                // The vehicle and date filters are added even when empty; horaInicial and
                // horaFinal are the two ends of an "entre" range.
                filtrosIn.AddFiltro("veiculo", veiculo, null, "lista", "");
                filtrosIn.AddFiltro("data", horaInicial, horaFinal, "entre", "");

                //Populando o Filtro interno
                string filtros = filtrosIn.ToString();

                // The service is built from the filter alone, and Georeferenciar is set on the
                // instance before GetData(false) runs.
                var serv = new PontosDeHistoricoService(filtrosIn) { Georeferenciar = georeferenciar };
                // A missing width is passed as 0.
                serv.setTotalWidth(width ?? 0);

                model = serv.GetData(false);

                // If the service returns null, the action returns null, which MVC sends as an
                // empty response instead of the partial.
                if (model != null)
                {
                    //Populando os dados para o relatorio
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    // The model gets the serialized Filtro, not a request argument; ExportPdf and
                    // ExportExcel accept such a string in filtros and rebuild a Filtro from it.
                    model.filtros = filtros;
                    // Util.GetRequisicaoInterna is read here without being set in this action.
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Relatório de Histórico";
                    model.Empresas = Empresas;
                    model.Position = Position;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/ExportPdf";
                    
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                    model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/ExportExcel");
                    model.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/GetAddress");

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

        public JsonResult GetAddress(string id = "", string firebird = "", string mysql = "", string latitude = "", string longitude = "")
        {
            try
            {
                Filtro filtrosIn = new Filtro();

                PontosDeHistoricoService serv = new PontosDeHistoricoService(filtrosIn);
                // id must parse as a DateTime and latitude and longitude as Int32; a value such as
                // "-23.5" makes Convert.ToInt32 throw, the exception is logged and the action
                // returns null.
                return new JsonResult() { Data = serv.GetAddress(Convert.ToDateTime(id), Convert.ToInt32(latitude), Convert.ToInt32(longitude)), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            // filtros is URL-decoded first and HTML-decoded second, so %26quot%3B becomes &quot;
            // and then a double quote before Filtro parses it; the companies list is added on top.
            try
            {
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");

                PontosDeHistoricoService serv = new PontosDeHistoricoService(filtrosIn);
                return new JsonResult() { Data = serv.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            // Decoding and filtering match ExportPdf; only the generator call differs.
            try
            {
                //Populando o Filtro do sistema
                Filtro filtrosIn = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                    filtrosIn.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");

                // The service is held through the Services type, on which GenerateExcel is called.
                Services serv = new PontosDeHistoricoService(filtrosIn);
                return new JsonResult() { Data = serv.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
