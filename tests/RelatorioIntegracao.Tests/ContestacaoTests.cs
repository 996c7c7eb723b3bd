/*
 * Seeds six contestations of one company into both databases through a shared xUnit fixture. The
 * tests then call each Contestacao controller, either directly or by reflection, and compare the
 * rendered rows with values worked out from those six rows. ContestacaoDados is built once for the
 * whole collection and every test reads the same data, so changing a seeded row changes the
 * expected strings of several tests. Chamar lets one theory reach each controller's Index and
 * export actions by name. Controladores pairs each controller with a text its exports must
 * contain. Numbers are expected with a comma decimal separator, as in "4,0".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using iTextSharp.text.pdf;
using MiniExcelLibs;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    // The contestations of company 8008 (ids 80001-80999), put in MariaDB and Firebird once for all Contestacao tests.
    public class ContestacaoDados
    {
        /// <summary>
        /// Matches the literal 8008 written into the INSERT in Linha, so the controllers' Empresas
        /// filter finds these rows.
        /// </summary>
        public const string Empresa = "8008";

        public ContestacaoDados()
        {
            // Both databases get the same rows. The DELETE runs first so that only the six rows
            // below sit in the 80001-80999 range after each run.
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco),
                    new object[] { "DELETE FROM Contestacoes WHERE ID BETWEEN 80001 AND 80999" },
                    Linha(80001, "02/03/2026", "Setor A", "Rua 1", "Lixo nao coletado", "Procedente", null, 4m, 10m, "No prazo"),
                    Linha(80002, "05/03/2026", "Setor A", "Rua 2", "Lixo nao coletado", "Justificada", "Rua bloqueada", 6m, 30m, "Fora do prazo"),
                    Linha(80003, "10/03/2026", "Setor B", "Rua 3", "Coleta parcial", "Improcedente", null, 2m, 8m, "No prazo"),
                    Linha(80004, "03/04/2026", "Setor A", "Rua 2", "Lixo nao coletado", "Justificada", "Obra na via", 8m, 20m, "No prazo"),
                    Linha(80005, "15/04/2026", "Setor B", "Rua 4", "Coleta parcial", "Pendente", null, null, null, null),
                    Linha(80006, "20/04/2026", "Setor A", "Rua 2", "Lixo nao coletado", "Procedente", null, 3m, 12m, "No prazo"));
        }

        private static object[] Linha(int id, string data, string setor, string ponto, string motivo, string avaliacao, string justificativa, decimal? horasAvaliacao, decimal? horasResposta, string tempoResposta)
        {
            return new object[] { "INSERT INTO Contestacoes (ID, CODIGO_EMPRESA, PROTOCOLO, DATA_CONTESTACAO, SETOR, PONTO, MOTIVO, TIPO_AVALIACAO, JUSTIFICATIVA, HORAS_AVALIACAO, HORAS_RESPOSTA, TEMPO_RESPOSTA) " +
                "VALUES (@p0, 8008, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", id, "P-" + id, DateTime.ParseExact(data, "dd/MM/yyyy", null), setor, ponto, motivo, avaliacao,
                (object)justificativa ?? DBNull.Value, (object)horasAvaliacao ?? DBNull.Value, (object)horasResposta ?? DBNull.Value, (object)tempoResposta ?? DBNull.Value };
        }
    }

    /// <summary>
    /// xUnit builds one ContestacaoDados for every class marked with this collection and runs those
    /// tests one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("Contestacao")]
    public class ContestacaoColecao : ICollectionFixture<ContestacaoDados> { }

    [Collection("Contestacao")]
    public class ContestacaoTests
    {
        private const string E = ContestacaoDados.Empresa;

        /// <summary>
        /// Each pair is a controller name and a text taken from the seeded rows, for example "Obra
        /// na via" is row 80004's justification and "P-80004" its protocol. The Index theory
        /// ignores the second value.
        /// </summary>
        public static IEnumerable<object[]> Controladores => new[]
        {
            new object[] { "ContestacaoAnalitico", "Obra na via" }, new object[] { "ContestacaoAnaliticoPrefeitura", "P-80004" },
            new object[] { "ContestacaoEvolucaoMensal", "2026" }, new object[] { "ContestacaoPontosJustificados", "Rua 2" },
            new object[] { "ContestacaoResumoAvaliacao", "Justificada" }, new object[] { "ContestacaoSintetico", "Setor B" },
            new object[] { "ContestacaoTempoAvaliacaoResposta", "Setor A" },
        };

        // Calls an action as MVC binds a request: the given parameters, the others at their defaults.
        private static object Chamar(string controlador, string acao, params string[] nomeValor)
        {
            // The type is looked up by full name in the controllers' assembly, so the name is
            // given without its Controller suffix, as in Controladores.
            var tipo = typeof(ContestacaoAnaliticoController).Assembly.GetType("RelatorioIntegracao.Controllers." + controlador + "Controller");
            var metodo = tipo.GetMethod(acao);
            var args = metodo.GetParameters().Select(p =>
            {
                // nomeValor alternates parameter names and values, matched by exact,
                // case-sensitive name. Unnamed parameters get their declared default.
                var i = Array.IndexOf(nomeValor, p.Name);
                // An int? parameter gets its value parsed and any other gets the string itself, so
                // only string and int? parameters can be named here.
                return i < 0 ? p.DefaultValue : p.ParameterType == typeof(int?) ? (object)int.Parse(nomeValor[i + 1]) : nomeValor[i + 1];
            }).ToArray();
            // A new controller instance is made for each call, so no controller state carries from
            // one call to the next.
            return metodo.Invoke(Activator.CreateInstance(tipo), args);
        }

        [Theory]
        [MemberData(nameof(Controladores))]
        public void Index_mostra_o_formulario_que_leva_ao_GetData(string controlador, string _)
        {
            // Sets requisicaointerna to "1", which the Requisicao check below expects to turn into
            // EnderecoInterno.
            var view = Assert.IsType<ViewResult>(Chamar(controlador, "Index", "Empresas", E, "requisicaointerna", "1"));
            Assert.Equal("Params", view.ViewName);
            var vm = (IBaseViewModel)view.Model;
            Assert.EndsWith(controlador + "/GetData", (string)vm.dados["ViewAddressData"]);
            Assert.Equal("EnderecoInterno", vm.Requisicao);
            var acao = typeof(ContestacaoAnaliticoController).Assembly.GetType("RelatorioIntegracao.Controllers." + controlador + "Controller").GetMethod("GetData");
            // Every name the form sends must be a parameter of that controller's GetData, and
            // setores must be among them for each controller.
            Assert.All(vm.Parametros, p => Assert.Contains(acao.GetParameters(), a => a.Name == p));
            Assert.Contains("setores", vm.Parametros);
        }

        [Fact]
        public void Analitico_lista_as_contestacoes_do_periodo()
        {
            // Only March is asked for, so the April rows 80004-80006 drop out. The null
            // justification of 80001 and 80003 shows as an empty cell, and the last column is
            // HORAS_AVALIACAO.
            var r = new ContestacaoAnaliticoController().GetData(width: 900, Empresas: E, datainicio: "01/03/2026", datafim: "31/03/2026", requisicao: "EnderecoExterno");
            Assert.Equal(new[]
            {
                "02/03/2026|Setor A|Rua 1|Lixo nao coletado|Procedente||4,0",
                "05/03/2026|Setor A|Rua 2|Lixo nao coletado|Justificada|Rua bloqueada|6,0",
                "10/03/2026|Setor B|Rua 3|Coleta parcial|Improcedente||2,0",
            }, Banco.Parcial(r));
        }

        [Fact]
        public void AnaliticoPrefeitura_no_Firebird_filtra_a_avaliacao()
        {
            // No period is given, so both months count. The filter drops 80003 (Improcedente) and
            // 80005 (Pendente), and the last column is HORAS_RESPOSTA: 10, 30, 20, 12.
            var r = new ContestacaoAnaliticoPrefeituraController().GetData(width: 900, firebird: Banco.Firebird, Empresas: E, tipoAvaliacao: "Procedente,Justificada");
            Assert.Equal(new[]
            {
                "P-80001|02/03/2026|Setor A|Rua 1|Lixo nao coletado|Procedente|10,0",
                "P-80002|05/03/2026|Setor A|Rua 2|Lixo nao coletado|Justificada|30,0",
                "P-80004|03/04/2026|Setor A|Rua 2|Lixo nao coletado|Justificada|20,0",
                "P-80006|20/04/2026|Setor A|Rua 2|Lixo nao coletado|Procedente|12,0",
            }, Banco.Parcial(r));
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void EvolucaoMensal_conta_cada_mes_desde_a_data(string banco)
        {
            // Only the chosen database gets a connection string; the other is passed empty.
            var r = new ContestacaoEvolucaoMensalController().GetData(width: 900, mysql: banco == "mysql" ? Banco.MySql : "", firebird: banco == "firebird" ? Banco.Firebird : "",
                Empresas: E, data: "03/2026");
            // Each month has three rows, so the total is 3, followed by one count per evaluation.
            // March has no Pendente and April no Improcedente, which is where the zeros come from.
            Assert.Equal(new[] { "2026|03|3|1|1|1|0", "2026|04|3|1|0|1|1" }, Banco.Parcial(r));
        }

        [Fact]
        public void PontosJustificados_so_os_pontos_com_justificativa()
        {
            var r = new ContestacaoPontosJustificadosController().GetData(width: 900, Empresas: E, empresasRelatorio: E, setores: "Setor A,Setor B");
            // Rua 2 is the only point with justified rows (80002 and 80004) among its three, so 2
            // of 3 gives 66,7. Its latest row, 80006, gives 20/04/2026. Rua 1, 3 and 4 have no
            // justification and are left out.
            Assert.Equal(new[] { "Setor A|Rua 2|3|2|66,7|20/04/2026" }, Banco.Parcial(r));
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void ResumoAvaliacao_agrupa_por_avaliacao(string banco)
        {
            var r = new ContestacaoResumoAvaliacaoController().GetData(width: 900, mysql: banco == "mysql" ? Banco.MySql : "", firebird: banco == "firebird" ? Banco.Firebird : "", Empresas: E);
            // The last column is the mean HORAS_AVALIACAO: Justificada (6+8)/2 = 7,0 and
            // Procedente (4+3)/2 = 3,5. Pendente is empty because 80005 has no hours. The middle
            // number equals each group's distinct points, for example 2 for Procedente with Rua 1
            // and Rua 2.
            Assert.Equal(new[] { "Improcedente|1|1|2,0", "Justificada|2|1|7,0", "Pendente|1|1|", "Procedente|2|2|3,5" }, Banco.Parcial(r));
        }

        [Fact]
        public void Sintetico_totaliza_por_setor()
        {
            var r = new ContestacaoSinteticoController().GetData(width: 900, mysql: Banco.MySql, Empresas: E);
            // Setor A has 4 rows, 2 Procedente and 2 Justificada, and 50,0 is 2 of 4. Setor B has
            // one Improcedente and one Pendente, so its rate is 0,0.
            Assert.Equal(new[] { "Setor A|4|2|0|2|0|50,0", "Setor B|2|0|1|0|1|0,0" }, Banco.Parcial(r));
            Assert.Equal("Contestação Sintético", ((IBaseViewModel)((PartialViewResult)r).Model).Title);
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void TempoAvaliacaoResposta_filtra_o_tempo_de_resposta(string banco)
        {
            var r = new ContestacaoTempoAvaliacaoRespostaController().GetData(width: 900, mysql: banco == "mysql" ? Banco.MySql : "", firebird: banco == "firebird" ? Banco.Firebird : "",
                Empresas: E, temporesposta: "No prazo");
            // No prazo keeps 80001, 80003, 80004 and 80006. For Setor A, evaluation hours 4, 8, 3
            // give a mean of 5,0 and a max of 8,0, and response hours 10, 20, 12 give 14,0 and
            // 20,0.
            Assert.Equal(new[] { "Setor A|3|5,0|8,0|14,0|20,0", "Setor B|1|2,0|2,0|8,0|8,0" }, Banco.Parcial(r));
        }

        [Theory]
        [MemberData(nameof(Controladores))]
        public void Exportacoes_trazem_as_linhas_em_xlsx_e_pdf(string controlador, string valor)
        {
            var excel = (JsonResult)Chamar(controlador, "ExportExcel", "mysql", Banco.MySql, "Empresas", E);
            // The Excel export returns the workbook as a Base64 string in the JSON data. MiniExcel
            // reads it with the first row as headers, and cells are compared as invariant-culture
            // text.
            var linhas = ((IEnumerable<object>)MiniExcel.Query(new MemoryStream(Convert.FromBase64String((string)excel.Data)), useHeaderRow: true))
                .Cast<IDictionary<string, object>>().ToList();
            Assert.Contains(linhas, l => l.Values.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture) == valor));

            // Set before the PDF exports so they run under pt-BR formatting; the test does not
            // reset it at the end.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            foreach (var banco in new[] { "mysql", "firebird" })
            {
                var pdf = (JsonResult)Chamar(controlador, "ExportPdf", banco, banco == "mysql" ? Banco.MySql : Banco.Firebird, "Empresas", E);
                // The parentheses match the way PDF writes a literal string, so the value must
                // appear as a whole string rather than inside a longer one.
                Assert.Contains("(" + valor + ")", Banco.Texto(pdf, true));
            }
        }

        // GetData without width, on Firebird, with a requisicao that names another setting: the page, and its Exportar link on the configured address.
        [Fact]
        public void Sem_largura_o_GetData_mostra_o_relatorio_e_exporta_pelo_endereco_configurado()
        {
            var pagina = Banco.Pagina("ContestacaoSintetico/GetData?Empresas=" + E + "&requisicao=webpages:Version" + Banco.Conexao("firebird"));
            // Only rows 80003 and 80005 are in Setor B, so this cell shows that the exported PDF
            // holds this company's data.
            Assert.Contains("(Setor B)", Banco.Exportacao(pagina, "Exportar", true));
        }
    }
}
