/*
 * Checks the collection summary, route and productivity reports against rows of company 7007
 * seeded in MariaDB and Firebird. ResumoColetaDados writes sectors, collections and monthly
 * indicators once for the ResumoColeta collection. The tests call each controller's Index,
 * GetData, list loaders and exports, and compare the rendered rows, JSON, PDF text and Excel cells
 * with sums worked out from those rows. The delegate tables Formularios, Vazios, Pdfs and
 * Planilhas each feed one theory, so a further report is covered by adding a row to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Dashboard.Dominio.Interfaces;
using iTextSharp.text.pdf;
using MiniExcelLibs;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    // The collection rows of company 7007 (ids 70000-70999), put in MariaDB and Firebird once for the group.
    public class ResumoColetaDados
    {
        public ResumoColetaDados()
        {
            // The same deletes and inserts run on both databases; the deletes clear the id range
            // first, so a rerun starts from the same rows.
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco),
                    new object[] { "DELETE FROM Setores WHERE ID BETWEEN 70000 AND 70999" },
                    new object[] { "DELETE FROM Coletas WHERE ID BETWEEN 70000 AND 70999" },
                    new object[] { "DELETE FROM ResumoMensalIndicadoresColeta WHERE ID BETWEEN 70000 AND 70999" },
                    Setor(70001, "Centro", "R1", "Macro Norte", "ABC1234", "Seg/Qua/Sex", 12.5m),
                    Setor(70002, "Centro", "R2", "Macro Norte", "ABC1234", "Ter/Qui", 8m),
                    Setor(70003, "Vila Nova", "R3", "Macro Sul", "XYZ9876", "Seg a Sab", 20m),
                    Coleta(70101, 70001, new DateTime(2026, 3, 2), "ABC1234", "Domiciliar", "Diurno", 240, 30, 4000),
                    Coleta(70102, 70001, new DateTime(2026, 3, 4), "ABC1234", "Domiciliar", "Diurno", 180, 20, 3000),
                    Coleta(70103, 70002, new DateTime(2026, 3, 3), "DEF5678", "Seletiva", "Noturno", 120, 10, 500),
                    Coleta(70104, 70003, new DateTime(2026, 4, 6), "XYZ9876", "Domiciliar", "Diurno", 300, 40, 6000),
                    Indicador(70201, 70001, 1, "Peso por km", 100), Indicador(70202, 70001, 2, "Peso por km", 120),
                    Indicador(70203, 70001, 3, "Peso por km", 132), Indicador(70204, 70002, 3, "Peso por km", 50),
                    Indicador(70205, 70001, 2, "Km por hora", 10), Indicador(70206, 70001, 3, "Km por hora", 8));
        }

        private static object[] Setor(int id, string nome, string rota, string macro, string veiculo, string dias, decimal km)
        {
            return new object[] { "INSERT INTO Setores (ID, CODIGO_EMPRESA, NOME, ROTA, MACRO_SETOR, VEICULO, DIAS_SEMANA, KM_PLANEJADO) VALUES (@p0, 7007, @p1, @p2, @p3, @p4, @p5, @p6)", id, nome, rota, macro, veiculo, dias, km };
        }

        private static object[] Coleta(int id, int setor, DateTime data, string veiculo, string operacao, string turno, int minutos, decimal km, decimal peso)
        {
            return new object[] { "INSERT INTO Coletas (ID, CODIGO_EMPRESA, SETOR_ID, DATA_COLETA, VEICULO, OPERACAO, TURNO, MINUTOS, KM, PESO) VALUES (@p0, 7007, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", id, setor, data, veiculo, operacao, turno, minutos, km, peso };
        }

        private static object[] Indicador(int id, int setor, int mes, string macro, decimal valor)
        {
            // MES_ANO is the first day of the given month of the same year.
            return new object[] { "INSERT INTO ResumoMensalIndicadoresColeta (ID, CODIGO_EMPRESA, SETOR_ID, MES_ANO, MACRO, VALOR) VALUES (@p0, 7007, @p1, @p2, @p3, @p4)", id, setor, new DateTime(2026, mes, 1), macro, valor };
        }
    }

    /// <summary>
    /// xUnit creates ResumoColetaDados once for every class in this collection and doesn't run the
    /// collection's tests in parallel with each other.
    /// </summary>
    [CollectionDefinition("ResumoColeta")]
    public class ResumoColetaColecao : ICollectionFixture<ResumoColetaDados> { }

    [Collection("ResumoColeta")]
    public class ResumoColetaTests
    {
        /// <summary>
        /// Combines three filters: the company list, a month equal to the indicator month, and the
        /// macro Km por hora selected. Both the PDF and the Excel indicator exports use it.
        /// </summary>
        private static readonly string Indicador = Banco.Filtros("empresas", "7007", "lista", "mesano", "03/2026", "igual", "macros", "Km por hora", "selecionar");

        /// <summary>
        /// The start day closes its quoted text and adds a "valor2" part, so a single "entre" value
        /// carries both ends of the month.
        /// </summary>
        private const string Marco = "01/03/2026\",\"valor2\":\"31/03/2026";

        /// <summary>
        /// With "firebird" this gives ""; together with Fb, exactly one database receives a
        /// connection string.
        /// </summary>
        private static string My(string banco) => banco == "mysql" ? Banco.MySql : "";

        private static string Fb(string banco) => banco == "firebird" ? Banco.Firebird : "";

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void ResumoColeta_resume_o_periodo_por_setor_e_rota(string banco)
        {
            var r = new ResumoColetaController().Index(width: 900, mysql: My(banco), firebird: Fb(banco), Empresas: "7007", filtros: Banco.Filtros("data", Marco, "entre"));
            // Only March collections count, so Vila Nova's collection is left out. R2's 500 over
            // 10 km gives 50,0 per km, and its 120 minutes give 2,0 hours.
            Assert.Equal(new[] { "Centro|R1|2|50,0|7000,0|7,0|140,0", "Centro|R2|1|10,0|500,0|2,0|50,0" }, Banco.Linhas(r));
        }

        [Theory]
        [InlineData("mysql", "", "", "03/2026|3|2|60,0|7500,0|9,0", "04/2026|1|1|40,0|6000,0|5,0")]
        [InlineData("firebird", "veiculo", "ABC1234,XYZ9876", "03/2026|2|1|50,0|7000,0|7,0", "04/2026|1|1|40,0|6000,0|5,0")]
        [InlineData("mysql", "rota", "R2", "03/2026|1|1|10,0|500,0|2,0")]
        public void ResumoColetaMensal_soma_cada_mes_do_que_a_lista_escolhe(string banco, string tipofiltro, string lista, params string[] linhas)
        {
            // Over four months, March holds 3 collections, 60 km, 7500 of weight and 540 minutes,
            // shown as 9,0. The vehicle list drops DEF5678's March collection, and route R2 keeps
            // only that one.
            var r = new ResumoColetaMensalController().GetData(width: 900, mysql: My(banco), firebird: Fb(banco), Empresas: "7007", datainicio: "01/01/2026", datafim: "30/04/2026", tipofiltro: tipofiltro, lista: lista);
            Assert.Equal(linhas, Banco.Parcial(r));
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void SetorAnaliticoPorRotaVeiculo_por_rota_setor_e_veiculo(string banco)
        {
            var r = new SetorAnaliticoPorRotaVeiculoController().GetData(width: 900, mysql: My(banco), firebird: Fb(banco), Empresas: "7007",
                tipodata: "entre", datainicio: "01/03/2026", datafim: "30/04/2026", operacoes: "Domiciliar");
            // The Domiciliar operation drops the Seletiva collection on R2; the period reaches
            // into April, so R3 is kept.
            Assert.Equal(new[] { "R1|Centro|ABC1234|2|50,0|7000,0|7,0|140,0", "R3|Vila Nova|XYZ9876|1|40,0|6000,0|5,0|150,0" }, Banco.Parcial(r));
        }

        [Theory]
        [InlineData("mysql", "", "Centro|R1|Peso por km|132,00|110,00|20,0")]
        [InlineData("firebird", "1", "Centro|R1|Peso por km|132,00|120,00|10,0")]
        public void IndicadoresProdutividadeMes_compara_o_mes_com_a_media_historica(string banco, string meses, string r1)
        {
            var r = new IndicadoresProdutividadeMesController().GetData(width: 900, mysql: My(banco), firebird: Fb(banco), Empresas: "7007", macros: "Peso por km", mesano: "03/2026", mediaHistorica: meses);
            // R2 has no earlier months, so its mean and difference cells are empty. The R1 row is
            // worked out in the seed comments.
            Assert.Equal(new[] { r1, "Centro|R2|Peso por km|50,00||" }, Banco.Linhas(r));
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void ResumoIndicadoresProdutividade_por_grupos(string banco)
        {
            // An empty dataRelatorio sets no date limit, so the April row counts. The last column
            // is weight per hour: 7000 / 7 = 1000,0 and 6000 / 5 = 1200,0.
            var r = new ResumoIndicadoresProdutividadeController().GetData(width: 900, mysql: My(banco), firebird: Fb(banco), Empresas: "7007",
                tipoRelatorio: "Domiciliar", horaTrabalho: "Diurno", grupo: "Macro Norte,Macro Sul", dataRelatorio: "");
            Assert.Equal(new[] { "Macro Norte|Centro|ABC1234|2|50,0|7000,0|7,0|140,0|1000,0", "Macro Sul|Vila Nova|XYZ9876|1|40,0|6000,0|5,0|150,0|1200,0" }, Banco.Parcial(r));
        }

        [Theory]
        [InlineData("Domiciliar", "", "", "", "[\"Macro Norte\",\"Macro Sul\"]")]
        [InlineData("Seletiva", "", "", "", "[\"Macro Norte\"]")]
        [InlineData("", "grupo1", "Macro Norte", "", "[\"Centro\"]")]
        [InlineData("", "grupo2", "Macro Norte", "Centro", "[\"ABC1234\",\"DEF5678\"]")]
        public void ResumoIndicadoresProdutividade_lista_os_grupos(string tipo, string carregar, string grupo, string grupo1, string json)
        {
            var c = new ResumoIndicadoresProdutividadeController();
            // GetGrupos reads macro sectors for one operation from MySQL. GetGrupos1 reads the
            // next level from Firebird: sector names under a macro, or vehicles under a macro and
            // sector.
            var r = carregar == "" ? c.GetGrupos(mysql: Banco.MySql, Empresas: "7007", tipoRelatorio: tipo)
                : c.GetGrupos1(firebird: Banco.Firebird, Empresas: "7007", grupoCarregar: carregar, grupo: grupo, grupo1: grupo1);
            // Centro appears once though two sectors carry that name. DEF5678 is listed though no
            // sector holds it, so the vehicle level comes from collection rows.
            Assert.Equal(json, new JavaScriptSerializer().Serialize(r.Data));
        }

        [Fact]
        public void RotasPlanejadas_lista_as_rotas_e_mostra_a_pagina_pedida()
        {
            var c = new RotasPlanejadasController();
            var rotas = (JsonResult)c.LoadSetoresRotas(firebird: Banco.Firebird, setores: "Centro");
            // Only the two Centro sectors are returned, each with its id, name and route.
            Assert.Equal("[{\"id\":70001,\"setor\":\"Centro\",\"rota\":\"R1\"},{\"id\":70002,\"setor\":\"Centro\",\"rota\":\"R2\"}]", new JavaScriptSerializer().Serialize(rotas.Data));
            Assert.Equal(new[] { "R1|Centro|Macro Norte|ABC1234|Seg/Qua/Sex|12,5", "R3|Vila Nova|Macro Sul|XYZ9876|Seg a Sab|20,0" },
                Banco.Parcial(c.GetData(firebird: Banco.Firebird, setoresrotas: "70001,70003")));
            // Page 1 comes back empty, so both rows sit on the first page, the one the call
            // without a page value shows.
            Assert.Empty(Banco.Parcial(c.GetData(firebird: Banco.Firebird, setoresrotas: "70001,70003", page: 1)));
        }

        /// <summary>
        /// Each row pairs an Index call with the title and parameter names its Params form must
        /// show.
        /// </summary>
        public static IEnumerable<object[]> Formularios => new[]
        {
            new object[] { (Func<ActionResult>)(() => new ResumoColetaMensalController().Index()), "Resumo de Coleta Mensal", "datainicio,datafim,tipofiltro,lista" },
            new object[] { (Func<ActionResult>)(() => new SetorAnaliticoPorRotaVeiculoController().Index()), "Rotas Analítico por Veículo", "tipodata,datainicio,datafim,operacoes,setores,veiculos" },
            new object[] { (Func<ActionResult>)(() => new RotasPlanejadasController().Index(firebird: Banco.Firebird, Empresas: "7007")), "Rotas Planejadas", "setoresrotas,page" },
            new object[] { (Func<ActionResult>)(() => new IndicadoresProdutividadeMesController().Index(mysql: Banco.MySql)), "Indicadores de Produtividade no Mês", "macros,mesano,mediaHistorica" },
            new object[] { (Func<ActionResult>)(() => new ResumoIndicadoresProdutividadeController().Index(firebird: Banco.Firebird)), "Resumo Produtividade", "dataRelatorio,horaTrabalho,tipoRelatorio,grupo,grupo1,grupo2" },
        };

        [Theory]
        [MemberData(nameof(Formularios))]
        public void Index_mostra_o_formulario_que_pede_o_GetData(Func<ActionResult> index, string titulo, string parametros)
        {
            var view = Assert.IsType<ViewResult>(index());
            Assert.Equal("Params", view.ViewName);
            var vm = (IBaseViewModel)view.Model;
            Assert.Equal(titulo, vm.Title);
            Assert.Equal(parametros, string.Join(",", vm.Parametros));
            // Only the suffix is checked, because the address starts with the controller's own
            // path.
            Assert.EndsWith("/GetData", (string)vm.dados["ViewAddressData"]);
        }

        [Fact]
        public void RotasPlanejadas_formulario_traz_as_rotas_das_empresas()
        {
            var vm = (IBaseViewModel)((ViewResult)new RotasPlanejadasController().Index(firebird: Banco.Firebird, Empresas: "7007")).Model;
            // The form lists all three sectors of company 7007.
            Assert.Equal(3, ((List<object>)vm.dados["SetoresRotas"]).Count);
        }

        /// <summary>
        /// Each call either has a filter with no values or receives an id, and each must answer a
        /// JsonResult with null Data.
        /// </summary>
        public static IEnumerable<object[]> Vazios => new[]
        {
            new object[] { (Func<ActionResult>)(() => new ResumoColetaController().Index(filtros: Banco.Filtros("data", "", "entre"))) },
            new object[] { (Func<ActionResult>)(() => new IndicadoresProdutividadeMesController().GetData(mysql: Banco.MySql)) },
            new object[] { (Func<ActionResult>)(() => new IndicadoresProdutividadeMesController().Index(id: "1")) },
            new object[] { (Func<ActionResult>)(() => new RotasPlanejadasController().Index(id: "1")) },
            new object[] { (Func<ActionResult>)(() => new ResumoIndicadoresProdutividadeController().Index(id: "1")) },
        };

        [Theory]
        [MemberData(nameof(Vazios))]
        public void Sem_valores_ou_com_id_responde_json_vazio(Func<ActionResult> acao)
        {
            Assert.Null(Assert.IsType<JsonResult>(acao()).Data);
        }

        [Fact]
        public void ResumoColeta_com_id_descreve_o_filtro()
        {
            var json = new JavaScriptSerializer().Serialize(((JsonResult)new ResumoColetaController().Index(id: "1")).Data);
            Assert.Contains("\"titulo\":\"Resumo de Coleta\"", json);
            Assert.Contains("{\"campo\":\"setores\",\"tipo\":\"lista\",\"descricao\":\"Setores\"}", json);
        }

        /// <summary>
        /// Each row pairs an export with two cells expected in the PDF. The Km por hora row checks
        /// the negative difference worked out in the seed comments.
        /// </summary>
        public static IEnumerable<object[]> Pdfs => new[]
        {
            new object[] { (Func<JsonResult>)(() => new ResumoColetaController().ExportPdf(firebird: Banco.Firebird, Empresas: "7007", filtros: Banco.Filtros("data", Marco, "entre"))), "(Centro)", "(140,0)" },
            new object[] { (Func<JsonResult>)(() => new ResumoColetaMensalController().ExportPdf(mysql: Banco.MySql, Empresas: "7007", datainicio: "01/04/2026", datafim: "30/04/2026")), "(04/2026)", "(6000,0)" },
            new object[] { (Func<JsonResult>)(() => new RotasPlanejadasController().ExportPdf(firebird: Banco.Firebird, filtros: Banco.Filtros("setoresrotas", "70003", "lista"))), "(Vila Nova)", "(20,0)" },
            new object[] { (Func<JsonResult>)(() => new IndicadoresProdutividadeMesController().ExportPdf(mysql: Banco.MySql, filtros: Indicador)), "(Km por hora)", "(-20,0)" },
        };

        [Theory]
        [MemberData(nameof(Pdfs))]
        public void ExportPdf_traz_o_relatorio(Func<JsonResult> exportar, string celula, string valor)
        {
            // The PDF cells use the thread culture, so 140,0 and -20,0 need pt-BR.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            var pagina = Banco.Texto(exportar(), true);
            Assert.Contains(celula, pagina);
            Assert.Contains(valor, pagina);
        }

        /// <summary>
        /// Excel cells keep raw numbers, so values read back without trailing zeros: 10, 500 and 50
        /// rather than 10,0. In the Seletiva row, 500 of weight over 2 hours gives 250.
        /// </summary>
        public static IEnumerable<object[]> Planilhas => new[]
        {
            new object[] { (Func<JsonResult>)(() => new ResumoColetaController().ExportExcel(mysql: Banco.MySql, Empresas: "7007", filtros: Banco.Filtros("data", Marco, "entre"))), "Centro|R2|1|10|500|2|50" },
            new object[] { (Func<JsonResult>)(() => new ResumoColetaMensalController().ExportExcel(firebird: Banco.Firebird, Empresas: "7007", datainicio: "01/04/2026", datafim: "30/04/2026")), "2026-04-06|1|1|40|6000|5" },
            new object[] { (Func<JsonResult>)(() => new SetorAnaliticoPorRotaVeiculoController().ExportExcel(mysql: Banco.MySql, Empresas: "7007", setores: "Vila Nova")), "R3|Vila Nova|XYZ9876|1|40|6000|5|150" },
            new object[] { (Func<JsonResult>)(() => new RotasPlanejadasController().ExportExcel(firebird: Banco.Firebird, filtros: Banco.Filtros("setoresrotas", "70002", "lista"))), "R2|Centro|Macro Norte|ABC1234|Ter/Qui|8" },
            new object[] { (Func<JsonResult>)(() => new IndicadoresProdutividadeMesController().ExportExcel(firebird: Banco.Firebird, filtros: Indicador)), "Centro|R1|Km por hora|8|10|-20" },
            new object[] { (Func<JsonResult>)(() => new ResumoIndicadoresProdutividadeController().ExportExcel(mysql: Banco.MySql, Empresas: "7007", tipoRelatorio: "Seletiva")), "Macro Norte|Centro|DEF5678|1|10|500|2|50|250" },
        };

        [Theory]
        [MemberData(nameof(Planilhas))]
        public void ExportExcel_traz_o_relatorio(Func<JsonResult> exportar, string linha)
        {
            // useHeaderRow makes the title row the keys, so only data rows are compared. Dates are
            // written as yyyy-MM-dd and other values in the invariant culture, so the result
            // doesn't depend on the culture another test left set.
            var linhas = new MemoryStream(Convert.FromBase64String((string)exportar().Data)).Query(useHeaderRow: true).Cast<IDictionary<string, object>>()
                .Select(l => string.Join("|", l.Values.Select(v => v is DateTime d ? d.ToString("yyyy-MM-dd") : Convert.ToString(v, CultureInfo.InvariantCulture))));
            Assert.Contains(linha, linhas);
        }

        // The Exportar link of ResumoIndicadoresProdutividade's GetData page, asked as its Params form asks.
        [Fact]
        public void ResumoIndicadoresProdutividade_Exportar_traz_o_pdf()
        {
            // The page asks for the Macro Sul group only, the way the Params form sends it, so the
            // Exportar link must pass that group on to the PDF.
            var pagina = Banco.Pagina("ResumoIndicadoresProdutividade/GetData?width=900&Empresas=7007&tipoRelatorio=Domiciliar&grupo=Macro Sul&requisicao=EnderecoExterno" + Banco.Conexao("firebird"));
            var pdf = Banco.Exportacao(pagina, "Exportar", true);
            Assert.Contains("(XYZ9876)", pdf);
            // ABC1234 belongs to Macro Norte; its absence shows the group filter reached the
            // export.
            Assert.DoesNotContain("(ABC1234)", pdf);
        }
    }
}
