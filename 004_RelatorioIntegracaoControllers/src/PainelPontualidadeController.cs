/*
 * Serves the Painel de Pontualidade view. On first access Index builds a PainelPontualidadeService
 * over seven repositories that share one DbContext and renders the Index view; a request with an
 * id returns only the service's filter result. The context comes from MySQL settings if any are
 * given, else Firebird, else the ContextEntity named ConnectionEntity. The internal-request flag
 * is stored in Util first, and the base address it selects is put on the model. Errors are logged
 * and the error view is returned.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Repository;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using System.Configuration;
using System.Web.Mvc;
using System;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class PainelPontualidadeController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null,
                                  string firebird = "", string mysql = "", string filtros = "",
                                  string titulo = "", string fontColor = "", string backgroundColor = "",
                                  string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Only "1", after trimming and lower-casing, sets the flag. It must be set before
                // ServerAddress is read from AppSettings further down.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                if (string.IsNullOrEmpty(id))
                {
                    /**
                    * Primeiro acesso,
                    * Contém a estrutura básica do filtro
                    */
                    Filtro objFiltro = new Filtro(filtros);

                    // With no filter values, a JsonResult without Data is returned before any
                    // context is opened.
                    if (!objFiltro.ContemValores())
                        return new JsonResult()
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet
                        };

                    // Empresas is passed as received, with no decoding, as a "lista" filter with
                    // an empty second value.
                    if (!string.IsNullOrEmpty(Empresas))
                        objFiltro.AddFiltro("empresas", Empresas, "", "lista");

                    System.Data.Entity.DbContext context;
                    
                    ContextConfigService contextConfig = new ContextConfigService();
                    // A value made only of commas counts as empty and falls through. MySQL is
                    // chosen first when both are set.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = contextConfig.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = contextConfig.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");


                    // All seven repositories are built on the same context. Width and height reach
                    // the service as the nullable request values, without defaulting to 0.
                    PainelPontualidadeService service = new PainelPontualidadeService(
                        objFiltro,
                        new Repository<Dashboard.Contexto.Models.LinhasTerminais>(context),
                        new Repository<Dashboard.Contexto.Models.LinhasEnlaces>(context),
                        new Repository<Dashboard.Contexto.Models.Empresas>(context),
                        new Repository<Dashboard.Contexto.Models.AlarmesOperacao>(context),
                        new Repository<Dashboard.Contexto.Models.AlarmesJustificativas>(context),
                        new Repository<Dashboard.Contexto.Models.DescricaoAlarmesOperacao>(context),
                        new Repository<Dashboard.Contexto.Models.TratamentoAlarmeOperacao>(context),
                        width, height);


                    IBaseViewModel modelview = service.GetData();

                    modelview.id = id;
                    modelview.width = width;
                    modelview.height = height;
                    modelview.firebird = firebird;
                    modelview.mysql = mysql;
                    modelview.filtros = filtros;
                    modelview.ServerAddress = ConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    modelview.DashboardTitle = titulo;
                    modelview.FontColor = fontColor;
                    modelview.BackgroundColor = backgroundColor;
                    // The title is fixed for this panel. ServerAddress is the bare configured
                    // base, with no export path appended.
                    modelview.Title = "Painel de Pontualidade";
                    modelview.Empresas = Empresas;

                    return View("Index", modelview);
                }
                else
                {
                    /**
                    * Requisição apenas para buscar o JsonResult
                    */
                    Filtro objFiltro = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                        objFiltro.AddFiltro("empresas", Empresas, "", "lista");

                    // Built with the filter only, so no database context is opened for this
                    // request.
                    Services service = new PainelPontualidadeService(objFiltro);
                    return service.GetFilter();

                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }
    }
}
