/*
 * Integration tests for the collection-by-sector widgets on MariaDB and Firebird. xUnit builds
 * ColetaSetorDados once for the ColetaSetor collection, and it rewrites the test id range in both
 * databases. Each test then calls a controller action directly or, for page tests, asks the
 * running server through Banco, and compares rows as pt-BR text. Relatorios pairs each widget with
 * a delegate that calls its Index and with the rows expected for March; the Casos and Nomes
 * properties turn it into theory data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using iTextSharp.text.pdf;
using MiniExcelLibs;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    // The collection-by-sector rows (company 6006, ids 60001-60999), put in MariaDB and Firebird once for all ColetaSetor tests.
    public class ColetaSetorDados
    {
        /// <summary>
        /// Each database first loses the whole id range so reruns start from the same rows. Row
        /// 60005 is inserted for 6006 like the others and then moved to company 6007, so it must
        /// stay out of every result. Only MS6N gets a TabelasRepositorio description, which is why
        /// rows show Norte Seis for it but the bare code MS6S.
        /// </summary>
        public ColetaSetorDados()
        {
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco),
                    new object[] { "DELETE FROM SetoresRealizados WHERE ID BETWEEN 60000 AND 60999" },
                    new object[] { "DELETE FROM SetoresAtivos WHERE ID BETWEEN 60000 AND 60999" },
                    new object[] { "DELETE FROM TabelasRepositorio WHERE ID BETWEEN 60000 AND 60999" },
                    new object[] { "DELETE FROM Motoristas WHERE ID BETWEEN 60000 AND 60999" },
                    new object[] { "INSERT INTO Motoristas (ID, CODIGO_EMPRESA, NOME) VALUES (60001, 6006, 'Motorista Seis A')" },
                    new object[] { "INSERT INTO Motoristas (ID, CODIGO_EMPRESA, NOME) VALUES (60002, 6006, 'Motorista Seis B')" },
                    new object[] { "INSERT INTO TabelasRepositorio (ID, CODIGO_EMPRESA, TABELA, CODIGO, DESCRICAO) VALUES (60001, 6006, 'MACRO_SETOR', 'MS6N', 'Norte Seis')" },
                    Realizado(60005, "S7-01", "MS7", "V7A", 60001, new DateTime(2026, 3, 3, 7, 0, 0), 60, 5, 100, 1, 1),
                    Realizado(60001, "S6-01", "MS6N", "V6A", 60001, new DateTime(2026, 3, 2, 7, 0, 0), 150, 20.5m, 1000, 10, 8),
                    Realizado(60002, "S6-02", "MS6N", "V6B", 60002, new DateTime(2026, 3, 4, 8, 0, 0), 60, 10, 500, 5, 5),
                    Realizado(60003, "S6-03", "MS6S", "V6A", 60001, new DateTime(2026, 3, 9, 22, 0, 0), 150, 15, 700, 4, 1),
                    Realizado(60004, "S6-01", "MS6N", "V6A", 60002, new DateTime(2026, 3, 15, 6, 0, 0), 90, 18, 800, 10, 10),
                    new object[] { "UPDATE SetoresRealizados SET CODIGO_EMPRESA = 6007 WHERE ID = 60005" },
                    Ativo(60001, "S6-01", "MS6N", 2), Ativo(60002, "S6-02", "MS6N", 4), Ativo(60003, "S6-03", "MS6S", 9),
                    Ativo(60004, "S6-01", "MS6N", 16), Ativo(60005, "S6-02", "MS6N", 5));
        }

        private static object[] Realizado(int id, string setor, string macro, string veiculo, int motorista, DateTime inicio, int minutos, decimal km, decimal peso, int previstos, int verificados)
        {
            return new object[] { "INSERT INTO SetoresRealizados (ID, CODIGO_EMPRESA, SETOR, MACRO_SETOR, VEICULO, CODIGO_MOTORISTA, DATA_INICIO, DATA_FIM, KM, PESO, PONTOS_PREVISTOS, PONTOS_VERIFICADOS) " +
                "VALUES (@p0, 6006, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", id, setor, macro, veiculo, motorista, inicio, inicio.AddMinutes(minutos), km, peso, previstos, verificados };
        }

        /// <summary>
        /// DATA_PREVISTA is day dia of March 2026, at midnight.
        /// </summary>
        private static object[] Ativo(int id, string setor, string macro, int dia)
        {
            return new object[] { "INSERT INTO SetoresAtivos (ID, CODIGO_EMPRESA, SETOR, MACRO_SETOR, DATA_PREVISTA) VALUES (@p0, 6006, @p1, @p2, @p3)", id, setor, macro, new DateTime(2026, 3, dia) };
        }
    }

    /// <summary>
    /// The definition ties the fixture to classes marked Collection("ColetaSetor"), so the inserts
    /// run once for them rather than once per test.
    /// </summary>
    [CollectionDefinition("ColetaSetor")]
    public class ColetaSetorColecao : ICollectionFixture<ColetaSetorDados> { }

    [Collection("ColetaSetor")]
    public class ColetaSetorTests
    {
        /// <summary>
        /// The valor text carries its own quote, comma and valor2 key, so Filtros' plain
        /// concatenation yields
        /// {"campo":"data","valor":"01/03/2026","valor2":"31/03/2026","tipo":"entre"}, a range over
        /// March.
        /// </summary>
        private static readonly string Marco = Banco.Filtros("data", "01/03/2026\",\"valor2\":\"31/03/2026", "entre");

        // Each widget's Index (mysql, firebird, filtros) and the rows it shows for March.
        private static readonly Dictionary<string, Tuple<Func<string, string, string, ActionResult>, string[]>> Relatorios = new Dictionary<string, Tuple<Func<string, string, string, ActionResult>, string[]>>
        {
            ["TempoProdutivoTotal"] = Caso((m, f, fs) => new TempoProdutivoTotalController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "MS6S|1|2,5", "Norte Seis|3|5,0"),
            ["PesoMacroSetor"] = Caso((m, f, fs) => new PesoMacroSetorController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "MS6S|1|700,0", "Norte Seis|2|2300,0"),
            ["PesoColetaMacroSetor"] = Caso((m, f, fs) => new PesoColetaMacroSetorController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "MS6S|1|700,0|700,0|46,7", "Norte Seis|3|2300,0|766,7|47,4"),
            ["KmColetaTotalSetor"] = Caso((m, f, fs) => new KmColetaTotalSetorController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "S6-01|Norte Seis|2|38,5", "S6-02|Norte Seis|1|10,0", "S6-03|MS6S|1|15,0"),
            ["KmColetaTotalSemana"] = Caso((m, f, fs) => new KmColetaTotalSemanaController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "02/03/2026|2|2|30,5", "09/03/2026|2|2|33,0"),
            ["OperacionalSintetico"] = Caso((m, f, fs) => new OperacionalSinteticoController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "S6-01|2|1|50,0|20,5|1000,0", "S6-02|2|1|50,0|10,0|500,0", "S6-03|1|1|100,0|15,0|700,0"),
            ["CumprimentoVerificacaoSetores"] = Caso((m, f, fs) => new CumprimentoVerificacaoSetoresController().Index(width: 900, mysql: m, firebird: f, filtros: fs, Empresas: "6006"),
                "02/03/2026 07:00|S6-01|Motorista Seis A|V6A|10|8|80,0", "04/03/2026 08:00|S6-02|Motorista Seis B|V6B|5|5|100,0",
                "09/03/2026 22:00|S6-03|Motorista Seis A|V6A|4|1|25,0", "15/03/2026 06:00|S6-01|Motorista Seis B|V6A|10|10|100,0"),
        };

        /// <summary>
        /// Worked from the fixture: Norte Seis has 60001, 60002 and 60004 with 150, 60 and 90
        /// minutes, 300 in all, shown as 5,0. Its 2300 kg over 3 collections is 766,7, and over
        /// 48,5 km it is 47,4. MS6S's single 150-minute run shows 2,5, and its 700 kg over 15 km is
        /// 46,7.
        /// </summary>
        private static Tuple<Func<string, string, string, ActionResult>, string[]> Caso(Func<string, string, string, ActionResult> index, params string[] linhas)
        {
            return Tuple.Create(index, linhas);
        }

        /// <summary>
        /// Pairs every report with each database, so 7 reports give 14 cases.
        /// </summary>
        public static IEnumerable<object[]> Casos => from r in Relatorios.Keys from b in new[] { "mysql", "firebird" } select new object[] { r, b };

        /// <summary>
        /// One case per report, for the tests that run on MariaDB only.
        /// </summary>
        public static IEnumerable<object[]> Nomes => Relatorios.Keys.Select(r => new object[] { r });

        /// <summary>
        /// Only the chosen database gets its connection text; the other argument is an empty
        /// string.
        /// </summary>
        private static ActionResult Index(string relatorio, string banco, string filtros)
        {
            return Relatorios[relatorio].Item1(banco == "mysql" ? Banco.MySql : "", banco == "firebird" ? Banco.Firebird : "", filtros);
        }

        [Theory]
        [MemberData(nameof(Casos))]
        public void Index_mostra_o_relatorio_em_cada_banco(string relatorio, string banco)
        {
            // In KmColetaTotalSemana, for example, the rows fall in the weeks shown as 02/03 and
            // 09/03: 20,5 plus 10,0 km gives 30,5, and 15,0 plus 18,0 gives 33,0.
            Assert.Equal(Relatorios[relatorio].Item2, Banco.Linhas(Index(relatorio, banco, Marco)));
        }

        // The day-only period must take in the collections of its last day; macro-sectors filter by code.
        [Theory]
        [InlineData("CumprimentoVerificacaoSetores", "data", "09/03/2026\",\"valor2\":\"15/03/2026", "entre", 2)]
        [InlineData("OperacionalSintetico", "data", "05/03/2026\",\"valor2\":\"16/03/2026", "entre", 3)]
        [InlineData("KmColetaTotalSetor", "macrosetor", "MS6S", "lista", 1)]
        public void Filtro_restringe_as_linhas(string relatorio, string campo, string valor, string tipo, int linhas)
        {
            // A period ending 15/03 still keeps 60004, which starts at 06:00 that day, beside
            // 60003. The macrosetor list matches the code MS6S, which leaves only S6-03.
            Assert.Equal(linhas, Banco.Linhas(Index(relatorio, "mysql", Banco.Filtros(campo, valor, tipo))).Length);
        }

        [Fact]
        public void Index_com_id_descreve_o_filtro()
        {
            // With an id and no connection, Index answers JSON describing the widget's title and
            // filters instead of rows.
            var r = Assert.IsType<JsonResult>(new KmColetaTotalSemanaController().Index(id: "g1", Empresas: "6006"));
            var json = new JavaScriptSerializer().Serialize(r.Data);
            Assert.Contains("\"titulo\":\"Km de Coleta por Semana\"", json);
            Assert.Contains("{\"campo\":\"macrosetor\",\"tipo\":\"lista\",\"descricao\":\"Macro-setores\"}", json);
        }

        [Theory]
        [MemberData(nameof(Nomes))]
        public void Filtros_sem_valor_respondem_json_vazio(string relatorio)
        {
            // A filter with an empty value makes Index answer a JsonResult whose Data is null.
            Assert.Null(Assert.IsType<JsonResult>(Index(relatorio, "mysql", Banco.Filtros("setores", "", "lista"))).Data);
        }

        [Fact]
        public void ExportPdf_responde_o_relatorio_em_pdf()
        {
            // pt-BR decimals make the PDF show 100,0; PDF literal strings sit in parentheses,
            // hence the (S6-03) form.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");
            foreach (var r in new[] { new OperacionalSinteticoController().ExportPdf(firebird: Banco.Firebird, filtros: Marco, Empresas: "6006"),
                                      new CumprimentoVerificacaoSetoresController().ExportPdf(firebird: Banco.Firebird, filtros: Marco, Empresas: "6006") })
            {
                var pagina = Banco.Texto(r, true);
                Assert.Contains("(S6-03)", pagina);
                Assert.Contains("(100,0)", pagina);
            }
        }

        [Fact]
        public void ExportExcel_responde_a_planilha()
        {
            var r = new CumprimentoVerificacaoSetoresController().ExportExcel(mysql: Banco.MySql, filtros: Marco, Empresas: "6006");
            // useHeaderRow keys each row by its header, so columns are read as Setor and %
            // verificado. The third row, S6-03, verified 1 of 4 points, which gives 25.
            var linhas = new MemoryStream(Convert.FromBase64String((string)r.Data)).Query(useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
            Assert.Equal(new[] { "S6-01", "S6-02", "S6-03", "S6-01" }, linhas.Select(l => (string)l["Setor"]));
            Assert.Equal(25.0, Convert.ToDouble(linhas[2]["% verificado"]));
        }

        // A widget's page, asked with the company list as the dashboard sends it, shows that company's rows; its Exportar link exports them.
        [Theory]
        [InlineData("TempoProdutivoTotal", "mysql")]
        [InlineData("PesoMacroSetor", "firebird")]
        [InlineData("PesoColetaMacroSetor", "mysql")]
        [InlineData("KmColetaTotalSetor", "firebird")]
        [InlineData("KmColetaTotalSemana", "mysql")]
        public void Exportar_da_pagina_traz_o_pdf_da_empresa(string relatorio, string banco)
        {
            // Empresas goes as the JSON array with &quot; entities, as the dashboard sends it,
            // escaped for the query. The connection and the March filter follow it.
            var pagina = Banco.Pagina(relatorio + "?width=900&Empresas=" + Uri.EscapeDataString("[&quot;6006&quot;]") + Banco.Conexao(banco) + "&filtros=" + Uri.EscapeDataString(Marco));
            var celula = Relatorios[relatorio].Item2[0].Split('|')[0];
            Assert.Contains("<td>" + celula + "</td>", pagina);
            var pdf = Banco.Exportacao(pagina, "Exportar", true);
            Assert.Contains("(" + celula + ")", pdf);
            // MS7 belongs only to row 60005, which the fixture moved to company 6007.
            Assert.DoesNotContain("(MS7)", pdf);
        }
    }
}
