/*
 * Seeds sprint and project rows for project "Teste TFS" into both MariaDB and Firebird once for
 * the "TFS" collection. It then calls each TFS report controller and checks the rows, the
 * describing JSON, the PDF, the error view with its log entry, and pages fetched over HTTP. Sprint
 * and Projetos build parameterized inserts whose dates come from Inicio. Each test builds its
 * filter JSON with Filtros, which appends extra filter triples to TfsDados.Projeto so every query
 * stays inside the test project.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using iTextSharp.text.pdf;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    // The TFS rows (project "Teste TFS", ids 9001-9199), put in MariaDB and Firebird once for all TFS tests.
    public class TfsDados
    {
        /// <summary>
        /// The project filter that every test's filter JSON starts from.
        /// </summary>
        public static readonly string Projeto = Banco.Filtros("projetos", "Teste TFS", "lista");

        public TfsDados()
        {
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco),
                    new object[] { "DELETE FROM TfsSprint WHERE ID BETWEEN 9001 AND 9199" },
                    new object[] { "DELETE FROM TfsProjetos WHERE ID BETWEEN 9001 AND 9199" },
                    Sprint(9001, "T Sprint 1", "Alfa", "Ana", "Done", 8, 8, 0),
                    Sprint(9002, "T Sprint 1", "Alfa", "Bruno", "Active", 10, 4, 6),
                    Sprint(9003, "T Sprint 1", "Beta", "Carla", "Done", 6, 7, 0),
                    Sprint(9004, "T Sprint 2", "Alfa", "Ana", "Done", 5, 5, 0),
                    Sprint(9005, "T Sprint 2", "Alfa", "Bruno", "New", 4, 0, 4),
                    Sprint(9006, "T Sprint 3", "Beta", "Carla", "Done", 3, 3, 0),
                    Projetos(9101, "T Sprint 1", "Alfa", "Ana", 8, 8, 30),
                    Projetos(9102, "T Sprint 1", "Alfa", "Bruno", 10, 5, 32),
                    Projetos(9103, "T Sprint 2", "Alfa", "Ana", 6, 3, 20),
                    Projetos(9104, "T Sprint 1", "Beta", "Carla", 5, 5, 25));
        }

        private static DateTime Inicio(string sprint)
        {
            // "T Sprint 1" starts 02/03/2026, "T Sprint 2" starts 16/03/2026, and any other name
            // starts 06/04/2026. Inserts end a sprint 11 days after it starts, for example 02/03
            // to 13/03.
            return sprint == "T Sprint 1" ? new DateTime(2026, 3, 2) : sprint == "T Sprint 2" ? new DateTime(2026, 3, 16) : new DateTime(2026, 4, 6);
        }

        private static object[] Sprint(int id, string sprint, string equipe, string membro, string estado, decimal estimadas, decimal realizadas, decimal restantes)
        {
            // The project name is inlined, so the values fill @p0..@p10 in order from id to
            // remaining hours.
            return new object[] { "INSERT INTO TfsSprint (ID, PROJETO, EQUIPE, SPRINT, DATA_INICIO, DATA_FIM, MEMBRO, ITEM, ESTADO, HORAS_ESTIMADAS, HORAS_REALIZADAS, HORAS_RESTANTES) VALUES (@p0, 'Teste TFS', @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                id, equipe, sprint, Inicio(sprint), Inicio(sprint).AddDays(11), membro, "Item " + id, estado, estimadas, realizadas, restantes };
        }

        private static object[] Projetos(int id, string sprint, string equipe, string membro, int planejados, int entregues, decimal horas)
        {
            return new object[] { "INSERT INTO TfsProjetos (ID, PROJETO, EQUIPE, SPRINT, DATA_INICIO, DATA_FIM, MEMBRO, PONTOS_PLANEJADOS, PONTOS_ENTREGUES, HORAS_TRABALHADAS) VALUES (@p0, 'Teste TFS', @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                id, equipe, sprint, Inicio(sprint), Inicio(sprint).AddDays(11), membro, planejados, entregues, horas };
        }
    }

    [CollectionDefinition("TFS")]
    public class TfsColecao : ICollectionFixture<TfsDados> { }

    [Collection("TFS")]
    public class TfsTests
    {
        private static string Filtros(params string[] mais)
        {
            // Joins two JSON arrays by cutting the ']' off Projeto and the '[' off the extra
            // filters. Filtros("sprints", "T Sprint 2", "lista") therefore yields one array
            // holding the project entry, then the sprint entry. With no extras, Projeto is
            // returned as it is.
            return TfsDados.Projeto.TrimEnd(']') + (mais.Length > 0 ? "," + Banco.Filtros(mais).TrimStart('[') : "]");
        }

        [Fact]
        public void ResumoSprint_no_ContextEntity_padrao()
        {
            // Sprint 1 has 3 items, 2 of them done, with 8+10+6 = 24 h estimated, 8+4+7 = 19 h
            // done and 6 h remaining. The last column fits (estimated − remaining)/estimated:
            // (24−6)/24 = 75,0, and for sprint 2 (9−4)/9 = 55,6.
            var r = new TfsResumoSprintController().Index(width: 900, filtros: Filtros("sprints", "T Sprint 1,T Sprint 2", "lista"));
            Assert.Equal(new[]
            {
                "T Sprint 1|02/03/2026|13/03/2026|3|2|24,0|19,0|6,0|75,0",
                "T Sprint 2|16/03/2026|27/03/2026|2|1|9,0|5,0|4,0|55,6",
            }, Banco.Linhas(r));
        }

        [Theory]
        [InlineData("sprints", "T Sprint 1,T Sprint 3", "lista", "T Sprint 1,T Sprint 3")]
        [InlineData("sprints", "T Sprint 2", "igual", "T Sprint 2")]
        [InlineData("data", "01/03/2026\",\"valor2\":\"20/03/2026", "entre", "T Sprint 1,T Sprint 2")]
        [InlineData("data", "04/2026", "mes", "T Sprint 3")]
        [InlineData("data", "16/03/2026", "maior", "T Sprint 3")]
        public void Cada_tipo_de_filtro_restringe_as_linhas(string campo, string valor, string tipo, string sprints)
        {
            // The "entre" value closes its own quote to add a valor2 key, giving the range
            // 01/03-20/03. The "maior" case with 16/03 drops sprint 2, which starts on 16/03, so
            // the comparison is strict.
            var linhas = Banco.Linhas(new TfsResumoSprintController().Index(width: 900, filtros: Filtros(campo, valor, tipo)));
            Assert.Equal(sprints, string.Join(",", Array.ConvertAll(linhas, l => l.Split('|')[0])));
        }

        [Fact]
        public void DetalhadoMembroEquipe_no_ConfigMySql()
        {
            var r = new TfsDetalhadoMembroEquipeController().Index(width: 900, mysql: Banco.MySql, filtros: Filtros("equipes", "Alfa", "lista"));
            // Ana's Alfa items are 8/8 and 5/5, both done, giving 13 estimated, 13 done and 0
            // remaining. Bruno's are 10 and 4 estimated, 4 done and 6+4 = 10 remaining, with none
            // done.
            Assert.Equal(new[] { "Alfa|Ana|2|2|13,0|13,0|0,0", "Alfa|Bruno|2|0|14,0|4,0|10,0" }, Banco.Linhas(r));
        }

        [Fact]
        public void HistoricoPorMembro_no_ConfigFirebird()
        {
            // The percentage is delivered over planned points, for example Ana's sprint 2 at 3/6 =
            // 50,0. The last column is the hours worked.
            var r = new TfsHistoricoPorMembroController().Index(width: 900, firebird: Banco.Firebird, filtros: Filtros());
            Assert.Equal(new[]
            {
                "Ana|T Sprint 1|02/03/2026|8|8|100,0|30,0",
                "Ana|T Sprint 2|16/03/2026|6|3|50,0|20,0",
                "Bruno|T Sprint 1|02/03/2026|10|5|50,0|32,0",
                "Carla|T Sprint 1|02/03/2026|5|5|100,0|25,0",
            }, Banco.Linhas(r));
        }

        [Fact]
        public void HistoricoPorTime_soma_os_membros_de_cada_time()
        {
            // Alfa's sprint 1 adds Ana and Bruno: 8+10 = 18 planned, 8+5 = 13 delivered, 13/18 =
            // 72,2 % and 30+32 = 62 hours.
            var r = new TfsHistoricoPorTimeController().Index(width: 900, filtros: Filtros());
            Assert.Equal(new[] { "Alfa|T Sprint 1|02/03/2026|2|18|13|72,2|62,0", "Alfa|T Sprint 2|16/03/2026|1|6|3|50,0|20,0", "Beta|T Sprint 1|02/03/2026|1|5|5|100,0|25,0" }, Banco.Linhas(r));
        }

        [Fact]
        public void Index_com_id_descreve_o_filtro()
        {
            var r = Assert.IsType<JsonResult>(new TfsResumoSprintController().Index(id: "1"));
            var json = new JavaScriptSerializer().Serialize(r.Data);
            Assert.Contains("\"titulo\":\"Resumo da Sprint\"", json);
            Assert.Contains("{\"campo\":\"sprints\",\"tipo\":\"lista\",\"descricao\":\"Sprints\"}", json);
        }

        [Fact]
        public void Index_com_filtros_sem_valor_responde_json_vazio()
        {
            // A filter with an empty value gets JSON with null Data instead of a report.
            var r = Assert.IsType<JsonResult>(new TfsHistoricoPorTimeController().Index(width: 900, filtros: Banco.Filtros("sprints", "", "lista")));
            Assert.Null(r.Data);
        }

        [Fact]
        public void ExportPdf_responde_o_relatorio_em_pdf()
        {
            // The culture is set to pt-BR so the percentage prints as "55,6". It stays set on this
            // thread after the test.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            var r = new TfsResumoSprintController().ExportPdf(filtros: Filtros("sprints", "T Sprint 2", "lista"));
            var pagina = Banco.Texto(r, true);
            Assert.Contains("(Resumo da Sprint)", pagina);
            Assert.Contains("(T Sprint 2)", pagina);
            Assert.Contains("(55,6)", pagina);
        }

        [Fact]
        public void Acao_que_falha_registra_o_erro_e_mostra_404()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "errors.log");
            // The log is removed first, so the assertion below can only match an entry written by
            // this failing call.
            if (File.Exists(log)) File.Delete(log);
            var r = Assert.IsType<ViewResult>(new TfsResumoSprintController().Index(width: 900, mysql: "127.0.0.1,naoexiste,root,", filtros: Filtros()));
            Assert.Equal("../Error/_404", r.ViewName);
            Assert.Contains("naoexiste", File.ReadAllText(log));
        }

        [Fact]
        public void Paginas_servidas_pelo_servidor_web()
        {
            // These requests need the site to be served at Banco.Endereco. The page text is
            // decoded as UTF-8 so the accented texts match.
            var web = new WebClient { Encoding = Encoding.UTF8 };
            Assert.Contains("Ocorreu um erro", web.DownloadString(Banco.Endereco + "Error"));
            Assert.Contains("Relatório indisponível", web.DownloadString(Banco.Endereco + "Error/_404"));
            var pagina = web.DownloadString(Banco.Endereco + "TfsResumoSprint?width=900&filtros=" + Uri.EscapeDataString(Filtros("sprints", "T Sprint 1", "lista")));
            Assert.Contains("<td>T Sprint 1</td>", pagina);
            Assert.Contains("<td>75,0</td>", pagina);
        }
    }
}
