/*
 * Integration tests for the public transport report controllers, run against both a MySQL/MariaDB
 * and a Firebird database. TransporteDados seeds one fixed set of trips, passenger-counter events,
 * terminals and alarms in both databases, and xUnit builds it once for the whole "Transporte"
 * collection. Each test calls controller actions directly, handing a connection string for the
 * database it means to read. It then flattens the answer to text and compares it with expected
 * strings: view rows joined by "|" and ";", serialized JSON, or text pulled from a PDF or Excel
 * export. The expected text assumes pt-BR formatting, with a comma as the decimal mark and dd/MM
 * dates.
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
    // The public transport rows (company 9009, ids 90000-90999), put in MariaDB and Firebird once for all Transporte tests.
    public class TransporteDados
    {
        /// <summary>
        /// Runs the same command list on both databases, so every pass of a test over "mysql" and
        /// "firebird" sees identical rows.
        /// </summary>
        public TransporteDados()
        {
            // Each element is an object array: the SQL first, then its parameter values. The
            // deletes come first and clear the whole 90000-90999 id range, company 9009 and the
            // two geocode latitudes, so a rerun starts clean and never hits duplicate keys.
            // Clearing RequisicoesGeocodeDiarias also restarts the request count that the
            // GetAddress test reads. The trips give L100 three runs (90003 with a null delay and 0
            // km), L200 one run with a delay of -8, and L300 one run with a delay of 0.
            var comandos = "FcvViagens LinhasTerminais ApcEventos LinhasEnlaces DescricaoAlarmesOperacao AlarmesOperacao AlarmesJustificativas TratamentoAlarmeOperacao".Split(' ').Select(t => new object[] { "DELETE FROM " + t + " WHERE ID BETWEEN 90000 AND 90999" }).Concat(new[]
            {
                new object[] { "DELETE FROM Empresas WHERE ID = 9009" },
                new object[] { "DELETE FROM RequisicoesGeocodeDiarias WHERE LATITUDE IN (-30027709, -25428409)" },
                Viagem(90001, "02/03/2026 06:00", "L100", "V901", "Urbana", 2, 20.5m, 2),
                Viagem(90002, "02/03/2026 07:00", "L100", "V901", "Urbana", 12, 20.5m, 1),
                Viagem(90003, "02/03/2026 06:30", "L100", "V902", "Urbana", null, 0, 0),
                Viagem(90004, "03/03/2026 08:00", "L200", "V902", "Urbana", -8, 15, 3),
                Viagem(90005, "03/03/2026 09:00", "L300", "V903", "Rodoviaria", 0, 40, 5),
                Sql("INSERT INTO LinhasTerminais (ID, CODIGO_EMPRESA, LINHA, TERMINAL) VALUES (90001, 9009, 'L100', 'Terminal Centro')"),
                Sql("INSERT INTO LinhasTerminais (ID, CODIGO_EMPRESA, LINHA, TERMINAL) VALUES (90002, 9009, 'L100', 'Terminal Norte')"),
                Sql("INSERT INTO LinhasTerminais (ID, CODIGO_EMPRESA, LINHA, TERMINAL) VALUES (90003, 9009, 'L200', 'Terminal Sul')"),
                Apc(90001, "02/03/2026 06:05", "V901", 5001, 90001, 10, 0, -30027700, -51228700),
                Apc(90002, "02/03/2026 06:40", "V901", 5001, 90002, 3, 8, -30020000, -51200000),
                Apc(90003, "02/03/2026 07:10", "V902", 5002, 90003, 5, 0, -25428400, -49271300),
                Apc(90004, "03/03/2026 08:00", "V902", 5003, null, 4, 4, 0, 0),
                Sql("INSERT INTO Empresas (ID, NOME) VALUES (9009, 'Viação 9009')"),
                Sql("INSERT INTO DescricaoAlarmesOperacao (ID, DESCRICAO) VALUES (90001, 'Atraso na partida')"),
                Sql("INSERT INTO DescricaoAlarmesOperacao (ID, DESCRICAO) VALUES (90002, 'Adiantamento')"),
                Alarme(90001, 90001, 90001, "02/03/2026 06:10"),
                Alarme(90002, 90001, 90001, "02/03/2026 07:15"),
                Alarme(90003, 90003, 90002, "03/03/2026 08:00"),
                Sql("INSERT INTO AlarmesJustificativas (ID, CODIGO_ALARME, JUSTIFICATIVA) VALUES (90001, 90001, 'Trânsito')"),
                Sql("INSERT INTO TratamentoAlarmeOperacao (ID, CODIGO_ALARME, DATA_TRATAMENTO, TRATAMENTO) VALUES (@p0, @p1, @p2, 'Orientado')", 90001, 90001, D("02/03/2026 09:00")),
                Sql("INSERT INTO TratamentoAlarmeOperacao (ID, CODIGO_ALARME, DATA_TRATAMENTO, TRATAMENTO) VALUES (@p0, @p1, @p2, 'Orientado')", 90002, 90003, D("03/03/2026 10:00")),
                Sql("INSERT INTO LinhasEnlaces (ID, CODIGO_LINHA_TERMINAL, CODIGO_LINHA_ENLACE) VALUES (90001, 90001, 90003)"),
                Sql("INSERT INTO LinhasEnlaces (ID, CODIGO_LINHA_TERMINAL, CODIGO_LINHA_ENLACE) VALUES (90002, 90001, 90002)"),
            }).ToArray();
            // Both databases get the same rows in the same order; the inserts that follow the
            // deletes rely on that order.
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco), comandos);
        }

        /// <summary>
        /// Parses only the exact "dd/MM/yyyy HH:mm" shape under the invariant culture, so the seed
        /// data does not depend on the pt-BR culture the tests set; any other shape throws
        /// FormatException.
        /// </summary>
        public static DateTime D(string data) => DateTime.ParseExact(data, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

        private static object[] Sql(string sql, params object[] valores) => new object[] { sql }.Concat(valores).ToArray();

        /// <summary>
        /// DATA_VIAGEM is the date part of the departure. TABELA and JORNADA are "T" and "J" plus
        /// the vehicle, which is what the tabelas/jornadas filter test queries for. A null delay is
        /// boxed to null and sent as DBNull.Value.
        /// </summary>
        private static object[] Viagem(int id, string partida, string linha, string veiculo, string operacao, int? atraso, decimal km, decimal improdutivo)
        {
            return Sql("INSERT INTO FcvViagens (ID, CODIGO_EMPRESA, DATA_VIAGEM, OPERACAO, LINHA, VEICULO, TABELA, JORNADA, PARTIDA_PREVISTA, ATRASO, KM_PRODUTIVO, KM_IMPRODUTIVO) " +
                "VALUES (@p0, 9009, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                id, D(partida).Date, operacao, linha, veiculo, "T" + veiculo, "J" + veiculo, D(partida), (object)atraso ?? DBNull.Value, km, improdutivo);
        }

        /// <summary>
        /// Coordinates are stored as integers that the views show divided by one million, e.g.
        /// -30027700 appears as -30,027700. A missing terminal becomes DBNull, giving event 90004
        /// empty line and terminal cells.
        /// </summary>
        private static object[] Apc(int id, string data, string veiculo, int fcv, int? terminal, int entradas, int saidas, int latitude, int longitude)
        {
            return Sql("INSERT INTO ApcEventos (ID, CODIGO_EMPRESA, DATA_EVENTO, VEICULO, FCV, CODIGO_TERMINAL, ENTRADAS, SAIDAS, LATITUDE, LONGITUDE) VALUES (@p0, 9009, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                id, D(data), veiculo, fcv, (object)terminal ?? DBNull.Value, entradas, saidas, latitude, longitude);
        }

        /// <summary>
        /// Every alarm belongs to company 9009 and vehicle V901; only the terminal, the description
        /// and the time vary.
        /// </summary>
        private static object[] Alarme(int id, int terminal, int descricao, string data)
        {
            return Sql("INSERT INTO AlarmesOperacao (ID, CODIGO_EMPRESA, CODIGO_LINHA_TERMINAL, CODIGO_DESCRICAO, DATA_ALARME, VEICULO) VALUES (@p0, 9009, @p1, @p2, @p3, 'V901')", id, terminal, descricao, D(data));
        }
    }

    /// <summary>
    /// Binds TransporteDados to the "Transporte" collection: xUnit creates it once before the first
    /// test of the collection and runs that collection's tests one after another.
    /// </summary>
    [CollectionDefinition("Transporte")]
    public class TransporteColecao : ICollectionFixture<TransporteDados> { }

    [Collection("Transporte")]
    public class TransporteTests
    {
        /// <summary>
        /// Kept as a string because the controllers take company lists as text.
        /// </summary>
        private const string Empresa = "9009";

        public TransporteTests()
        {
            // Runs before every test, so the expected strings can use "66,7" and "02/03/2026"
            // exactly as the pt-BR formatting produces them.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
        }

        /// <summary>
        /// The cast throws InvalidCastException if the action answered anything other than a
        /// JsonResult, which fails the test.
        /// </summary>
        private static string Json(object resultado) => new JavaScriptSerializer().Serialize(((JsonResult)resultado).Data);

        // The rows of a report view (partial or not) as the page shows them.
        private static string[] Linhas(ActionResult resultado)
        {
            // Accepts ViewResult and PartialViewResult alike; the model must implement
            // IBaseViewModel.
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(Assert.IsAssignableFrom<ViewResultBase>(resultado).Model);
            // Services.Celulas formats one row's cells as the page would show them, and the cells
            // are joined with "|".
            return vm.Linhas.Select(l => string.Join("|", Services.Celulas(vm, l))).ToArray();
        }

        /// <summary>
        /// Yields the MySQL connection string only for "mysql" and an empty string otherwise; Fb
        /// below is the mirror image, so a controller receives exactly one database.
        /// </summary>
        private static string My(string banco) => banco == "mysql" ? Banco.MySql : "";
        private static string Fb(string banco) => banco == "firebird" ? Banco.Firebird : "";

        /// <summary>
        /// Worked example for FCVKMProdutidoImprodutivo, V901 on L100: productive km 20,5 + 20,5 =
        /// 41,0, unproductive km 2 + 1 = 3,0, total 44,0, and 41/44 = 93,2. V902 on L100 has a
        /// total of 0 and an empty last cell. In Pontualidade, V901's delays of 2 and 12 land in
        /// different columns, giving 50,0; the -8 and 0 trips give 0,0 and 100,0.
        /// </summary>
        [Theory]
        [InlineData("FCVEficienciaLinha", "L100|3|2|66,7|41,0;L200|1|1|100,0|15,0;L300|1|1|100,0|40,0")]
        [InlineData("FCVKMProdutidoImprodutivo", "V901|L100|41,0|3,0|44,0|93,2;V902|L100|0,0|0,0|0,0|;V902|L200|15,0|3,0|18,0|83,3;V903|L300|40,0|5,0|45,0|88,9")]
        [InlineData("FCVPontualidadeLinhaVeiculo", "L100|V901|2|1|1|0|50,0;L100|V902|0|0|0|0|;L200|V902|1|0|0|1|0,0;L300|V903|1|1|0|0|100,0")]
        [InlineData("FCVPorLinhaVeiculo", "L100|V901|2|2|41,0|3,0;L100|V902|1|0|0,0|0,0;L200|V902|1|1|15,0|3,0;L300|V903|1|1|40,0|5,0")]
        public void FCV_GetData_mostra_o_relatorio(string relatorio, string esperado)
        {
            // Runs the same expectation once per database.
            foreach (var banco in new[] { "mysql", "firebird" })
            {
                string my = My(banco), fb = Fb(banco), ini = "01/03/2026", fim = "03/03/2026";
                ActionResult r;
                switch (relatorio)
                {
                    case "FCVEficienciaLinha": r = new FCVEficienciaLinhaController().GetData(width: 900, mysql: my, firebird: fb, Empresas: Empresa, datainicio: ini, datafim: fim); break;
                    // This controller takes only a mysql parameter here, so both passes query
                    // MySQL.
                    case "FCVKMProdutidoImprodutivo": r = new FCVKMProdutidoImprodutivoController().GetData(width: 900, mysql: Banco.MySql, empresas: Empresa, dataInicio: ini, dataFim: fim); break;
                    case "FCVPontualidadeLinhaVeiculo": r = new FCVPontualidadeLinhaVeiculoController().GetData(width: 900, mysql: my, firebird: fb, Empresas: Empresa, datainicio: ini, datafim: fim); break;
                    default: r = new FCVPorLinhaVeiculoController().GetData(width: 900, mysql: my, firebird: fb, Empresas: Empresa, datainicio: ini, datafim: fim); break;
                }
                Assert.Equal(esperado, string.Join(";", Linhas(r)));
            }
        }

        [Fact]
        public void FCV_GetData_filtra_periodo_veiculos_linhas_tabelas_e_jornadas()
        {
            // On 02/03 only trip 90003 belongs to V902: one L100 run with 0 km, hence
            // "1|0|0,0|0,0".
            Assert.Equal(new[] { "L100|1|0|0,0|0,0" }, Linhas(new FCVEficienciaLinhaController().GetData(width: 900, Empresas: Empresa, datainicio: "02/03/2026", datafim: "02/03/2026", veiculos: "V902")));
            // "TV902" and "JV902" match the TABELA and JORNADA values Viagem derives from V902,
            // and the L200 filter leaves only trip 90004 (15 + 3 = 18 km, 15/18 = 83,3).
            Assert.Equal(new[] { "V902|L200|15,0|3,0|18,0|83,3" }, Linhas(new FCVKMProdutidoImprodutivoController().GetData(mysql: Banco.MySql, empresas: Empresa, tabelas: "TV902", jornadas: "JV902", linhas: "L200")));
        }

        // Index with an id answers the empty JSON where the controller does; without one, the Params page that posts to GetData.
        [Theory]
        [InlineData("FCVEficienciaLinha")]
        [InlineData("FCVKMProdutidoImprodutivo")]
        [InlineData("FCVPontualidadeLinhaVeiculo")]
        [InlineData("FCVPorLinhaVeiculo")]
        [InlineData("PassageirosPorFCV")]
        public void Index_mostra_os_parametros(string relatorio)
        {
            // Each case fixes the report's controller and its required arguments, so the rest of
            // the test can call Index with nothing but the id.
            Func<string, ActionResult> index;
            switch (relatorio)
            {
                case "FCVEficienciaLinha": index = id => new FCVEficienciaLinhaController().Index(id: id, Empresas: Empresa); break;
                case "FCVKMProdutidoImprodutivo": index = id => new FCVKMProdutidoImprodutivoController().Index(id: id, mysql: Banco.MySql, Empresas: Empresa); break;
                case "FCVPontualidadeLinhaVeiculo": index = id => new FCVPontualidadeLinhaVeiculoController().Index(id: id, Empresas: Empresa); break;
                case "FCVPorLinhaVeiculo": index = id => new FCVPorLinhaVeiculoController().Index(id: id, Empresas: Empresa); break;
                default: index = id => new PassageirosPorFCVController().Index(id: id, firebird: Banco.Firebird, Empresas: Empresa); break;
            }
            // The empty id takes the branch that renders the parameter form.
            var view = Assert.IsType<ViewResult>(index(""));
            Assert.Equal("Params", view.ViewName);
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(view.Model);
            Assert.EndsWith(relatorio + "/GetData", (string)vm.dados["ViewAddressData"]);
            Assert.Contains("veiculos", vm.Parametros);
            // Only these two controllers are checked for the null-Data JSON answer to a non-empty
            // id.
            if (relatorio == "FCVKMProdutidoImprodutivo" || relatorio == "PassageirosPorFCV")
                Assert.Null(Assert.IsType<JsonResult>(index("1")).Data);
        }

        [Fact]
        public void FCV_listas_de_linhas_e_veiculos()
        {
            // V902 ran L100 (trip 90003) and L200 (trip 90004), so both lines come back in that
            // order.
            Assert.Equal("[\"L100\",\"L200\"]", Json(new FCVEficienciaLinhaController().GetLinhas(Empresas: Empresa, veiculos: "V902")));
            // Restricted to 02/03, only L100 trips exist.
            Assert.Equal("[\"L100\"]", Json(new FCVPontualidadeLinhaVeiculoController().GetLinhas(firebird: Banco.Firebird, Empresas: Empresa, datainicio: "02/03/2026", datafim: "02/03/2026")));
            Assert.Equal("[\"L200\"]", Json(new FCVPorLinhaVeiculoController().GetLinhas(Empresas: Empresa, linhas: "L200")));
            var km = new FCVKMProdutidoImprodutivoController();
            // V903 is the only vehicle whose trip has the "Rodoviaria" operation.
            Assert.Equal("[\"V903\"]", Json(km.LoadVeiculos(mysql: Banco.MySql, Empresas: Empresa, operacoes: "Rodoviaria")));
            Assert.Equal("[\"L100\",\"L200\"]", Json(km.LoadLinhas(mysql: Banco.MySql, Empresas: Empresa, veiculos: "V902", dataInicio: "01/03/2026", dataFim: "31/03/2026")));
            // AllowGet lets the line list be fetched by a GET request; the call passes no filter
            // besides the connection.
            Assert.Equal(JsonRequestBehavior.AllowGet, km.LoadLinhas(mysql: Banco.MySql).JsonRequestBehavior);
        }

        [Fact]
        public void FCV_exporta_pdf_e_excel()
        {
            string my = Banco.MySql, fb = Banco.Firebird, e = Empresa;
            // Banco.Texto with true reads a PDF; assertions look for parenthesized strings such as
            // "(L200)".
            var pdf = Banco.Texto(new FCVEficienciaLinhaController().ExportPdf(mysql: my, Empresas: e, linhas: "L200"), true);
            Assert.Contains("(FCV Eficiência de Linha)", pdf);
            Assert.Contains("(L200)", pdf);
            Assert.DoesNotContain("(L100)", pdf);
            // With false it reads the Excel sheet as "|"-joined lines. The leading "\n" makes the
            // match start a data line below the header, and only a prefix is compared.
            Assert.Contains("\nL100|3|2|66", Banco.Texto(new FCVEficienciaLinhaController().ExportExcel(firebird: fb, Empresas: e), false));
            Assert.Contains("(L300)", Banco.Texto(new FCVMultilinhasController().ExportPdf(mysql: my, filtros: "[]", Empresas: e), true));
            Assert.Contains("\nL100|2|2|1|41", Banco.Texto(new FCVMultilinhasController().ExportExcel(firebird: fb, filtros: Banco.Filtros("linhas", "L100", "lista"), Empresas: e), false));
            Assert.Contains("(V903)", Banco.Texto(new FCVPontualidadeLinhaVeiculoController().ExportPdf(mysql: my, Empresas: e, veiculos: "V903"), true));
            Assert.Contains("\nL300|V903|1|1|0|0|100", Banco.Texto(new FCVPontualidadeLinhaVeiculoController().ExportExcel(firebird: fb, Empresas: e), false));
            Assert.Contains("(L100)", Banco.Texto(new FCVPorLinhaVeiculoController().ExportPdf(mysql: my, Empresas: e), true));
            Assert.Contains("\nL200|V902|1|1|15", Banco.Texto(new FCVPorLinhaVeiculoController().ExportExcel(Empresas: e, linhas: "L200"), false));
        }

        // The dashboard widgets: the report from the dashboard's filter, the empty answer for a filter with no value, the filter's description for an id.
        [Theory]
        [InlineData("FCVMultilinhas", "L100|2|2|1|41,0|3,0;L200|1|1|0|15,0|3,0")]
        [InlineData("PassageirosPorVeiculo", "V901|1|13|8|13,0;V902|2|9|4|4,5")]
        [InlineData("PainelPontualidade", "Viação 9009|L100|Terminal Centro|Atraso na partida|2|1|1|2;Viação 9009|L200|Terminal Sul|Adiantamento|1|0|1|0")]
        public void Widget_mostra_o_relatorio_do_filtro(string relatorio, string esperado)
        {
            // Each widget's Index takes the dashboard filter JSON as its second argument.
            Func<string, string, ActionResult> index;
            switch (relatorio)
            {
                case "FCVMultilinhas": index = (id, f) => new FCVMultilinhasController().Index(id: id, width: 900, firebird: Banco.Firebird, filtros: f, Empresas: Empresa); break;
                case "PassageirosPorVeiculo": index = (id, f) => new PassageirosPorVeiculoController().Index(id: id, width: 900, mysql: Banco.MySql, filtros: f); break;
                default: index = (id, f) => new PainelPontualidadeController().Index(id: id, width: 900, firebird: Banco.Firebird, filtros: f, Empresas: Empresa); break;
            }
            // Banco.Filtros takes (campo, valor, tipo) triples; here company 9009 and lines L100
            // and L200. PassageirosPorVeiculo's V902 row is 9 entries from events 90003 and 90004
            // over two FCVs (5002, 5003), so 9/2 = 4,5. In PainelPontualidade, terminal 90001 has
            // two alarms, one justification, one treatment and two LinhasEnlaces rows.
            var filtros = Banco.Filtros("empresas", Empresa, "lista", "linhas", "L100,L200", "lista");
            Assert.Equal(esperado, string.Join(";", Linhas(index("", filtros))));
            // A filter whose value is empty yields a JsonResult with null Data instead of a view.
            Assert.Null(Assert.IsType<JsonResult>(index("", Banco.Filtros("linhas", "", "lista"))).Data);
            // An id requests the widget's filter description, and the company field is part of it.
            Assert.Contains("{\"campo\":\"empresas\",\"tipo\":\"lista\",\"descricao\":\"Empresas\"}", Json(index("1", "[]")));
        }

        [Fact]
        public void Widgets_filtram_o_periodo()
        {
            // The value carries a closing quote and a valor2 key, so in the filter JSON it holds
            // both ends of the "entre" range, all of 03/03/2026.
            var periodo = Banco.Filtros("empresas", Empresa, "lista", "data", "03/03/2026 00:00\",\"valor2\":\"03/03/2026 23:59", "entre");
            // On 03/03 only event 90004 exists: V902, FCV 5003, 4 in and 4 out, so one trip and
            // 4/1 = 4,0.
            Assert.Equal(new[] { "V902|1|4|4|4,0" }, Linhas(new PassageirosPorVeiculoController().Index(width: 900, filtros: periodo)));
            Assert.Equal(new[] { "Viação 9009|L200|Terminal Sul|Adiantamento|1|0|1|0" }, Linhas(new PainelPontualidadeController().Index(width: 900, filtros: periodo)));
            // The "igual" date filter keeps trips 90004 and 90005, both on 03/03.
            Assert.Equal(new[] { "L200|1|1|0|15,0|3,0", "L300|1|1|0|40,0|5,0" },
                Linhas(new FCVMultilinhasController().Index(width: 900, mysql: Banco.MySql, filtros: Banco.Filtros("empresas", Empresa, "lista", "data", "03/03/2026", "igual"))));
        }

        [Fact]
        public void PassageirosPorVeiculo_exporta_pdf_e_excel()
        {
            var filtros = Banco.Filtros("empresas", Empresa, "lista", "veiculos", "V902", "lista");
            Assert.Contains("(4,5)", Banco.Texto(new PassageirosPorVeiculoController().ExportPdf(firebird: Banco.Firebird, filtros: filtros), true));
            // The Excel text is the header line plus one row; the average matches the widget's 4,5
            // for V902.
            Assert.Equal("Veículo|Viagens|Entradas|Saídas|Entradas por viagem\nV902|2|9|4|4,5", Banco.Texto(new PassageirosPorVeiculoController().ExportExcel(mysql: Banco.MySql, filtros: filtros), false));
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void PassageirosPorFCV_GetData_e_listas(string banco)
        {
            var c = new PassageirosPorFCVController();
            string my = My(banco), fb = Fb(banco);
            // GetData answers the full "Index" view rather than a partial one.
            var r = Assert.IsType<ViewResult>(c.GetData(width: 900, mysql: my, firebird: fb, Empresas: Empresa, dataInicio: "02/03/2026", dataFim: "02/03/2026", veiculos: "V901"));
            Assert.Equal("Index", r.ViewName);
            // Both events are V901's FCV 5001 on 02/03; terminals 90001 and 90002 are both L100,
            // so only the terminal name differs.
            Assert.Equal(new[] { "02/03/2026 06:05|V901|5001|L100|Terminal Centro|10|0|-30,027700|-51,228700", "02/03/2026 06:40|V901|5001|L100|Terminal Norte|3|8|-30,020000|-51,200000" }, Linhas(r));
            // Event 90004 has no terminal and zero coordinates, giving two empty cells and
            // "0,000000".
            Assert.Equal(new[] { "03/03/2026 08:00|V902|5003|||4|4|0,000000|0,000000" }, Linhas(c.GetData(width: 900, mysql: my, firebird: fb, Empresas: Empresa, dataInicio: "03/03/2026", dataFim: "03/03/2026", fcv: "5003")));
            Assert.Equal("[5002]", Json(c.LoadFCV(mysql: my, firebird: fb, Empresas: Empresa, dataInicio: "02/03/2026", dataFim: "02/03/2026", veiculos: "V902")));
            // LoadTerminal returns objects with id and name for the terminals that FCV 5001's
            // events touched.
            Assert.Equal("[{\"id\":90001,\"terminal\":\"Terminal Centro\"},{\"id\":90002,\"terminal\":\"Terminal Norte\"}]",
                Json(c.LoadTerminal(mysql: my, firebird: fb, Empresas: Empresa, dataInicio: "01/03/2026", dataFim: "31/03/2026", fcvs: "5001")));
            Assert.Equal("[\"V902\"]", Json(c.LoadVeiculo(mysql: my, firebird: fb, Empresas: Empresa, dataInicio: "03/03/2026", dataFim: "03/03/2026")));
        }

        [Fact]
        public void PassageirosPorFCV_exporta_pdf_e_excel()
        {
            // The "selecionar" filter on terminal 90003 keeps only event 90003.
            var filtros = Banco.Filtros("terminais", "90003", "selecionar");
            Assert.Contains("(Terminal Sul)", Banco.Texto(new PassageirosPorFCVController().ExportPdf(firebird: Banco.Firebird, filtros: filtros, Empresas: Empresa), true));
            // The Excel export writes seconds and four decimal places where the view shows six,
            // and this row must be the last line.
            Assert.EndsWith("\n02/03/2026 07:10:00|V902|5002|L200|Terminal Sul|5|0|-25,4284|-49,2713",
                Banco.Texto(new PassageirosPorFCVController().ExportExcel(mysql: Banco.MySql, filtros: filtros, Empresas: Empresa), false));
        }

        // The address of the nearest known place, asked once a day per coordinates and counted in RequisicoesGeocodeDiarias.
        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void PassageirosPorFCV_GetAddress_conta_as_requisicoes_do_dia(string banco)
        {
            // GetAddress takes the Firebird connection before the MySQL one.
            var c = new PassageirosPorFCVController();
            string my = My(banco), fb = Fb(banco);
            // The asked coordinates are 9 millionths of a degree away from event 90001's.
            Assert.Equal("\"Mercado Público - Centro Histórico, Porto Alegre - RS\"", Json(c.GetAddress("90001", fb, my, "-30027709", "-51228709")));
            Assert.Equal("\"Praça Tiradentes - Centro, Curitiba - PR\"", Json(c.GetAddress("90003", fb, my, "-25428409", "-49271309")));
            // Repeats the first request on the same day, so that latitude's counter must reach 2.
            Assert.Equal("\"Mercado Público - Centro Histórico, Porto Alegre - RS\"", Json(c.GetAddress("90001", fb, my, "-30027709", "-51228709")));
            var contexto = Banco.Contexto(banco);
            // The connection is opened by hand for the raw command and closed at the end.
            contexto.Database.Connection.Open();
            using (var cmd = contexto.Database.Connection.CreateCommand())
            {
                // The fixture deleted this latitude's row, so QUANTIDADE counts only this test's
                // requests.
                cmd.CommandText = "SELECT QUANTIDADE FROM RequisicoesGeocodeDiarias WHERE LATITUDE = -30027709";
                Assert.Equal(2, Convert.ToInt32(cmd.ExecuteScalar()));
            }
            contexto.Database.Connection.Close();
        }

        // FCVKMProdutidoImprodutivo's GetData page exports what it shows; its Params page's Excel button exports the period filled in.
        [Fact]
        public void FCVKMProdutidoImprodutivo_exporta_o_que_as_paginas_pedem()
        {
            // Banco.Conexao("mysql") appends the connection to the query string; the V903 filter
            // must survive into the PDF reached through the page's "Exportar" control.
            var pagina = Banco.Pagina("FCVKMProdutidoImprodutivo/GetData?width=900&empresas=" + Empresa + "&dataInicio=01/03/2026&dataFim=03/03/2026&veiculos=V903" + Banco.Conexao("mysql"));
            var pdf = Banco.Exportacao(pagina, "Exportar", true);
            Assert.Contains("(V903)", pdf);
            Assert.DoesNotContain("(V901)", pdf);
            pagina = Banco.Pagina("FCVKMProdutidoImprodutivo?Empresas=" + Empresa + Banco.Conexao("mysql"));
            // The Params page has no period of its own, so the dates are appended to the
            // "ViewAddressExcel" address before exporting.
            Assert.Contains("\nV901|L100|41", Banco.Exportacao(pagina, "ViewAddressExcel", false, "&dataInicio=01/03/2026&dataFim=03/03/2026"));
        }
    }
}
