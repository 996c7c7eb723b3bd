/*
 * Seeds telemetry, GCEPT, macro, vehicle and operation rows into both MariaDB and Firebird once
 * for the "Telemetria" collection, then calls each telemetry report controller directly and checks
 * the rows, JSON, PDF and Excel it returns. TelemetriaDados builds one list of parameterized
 * statements, with the deletes of the test id range placed ahead of the inserts made by I, and
 * runs that list against each database. Tests choose a database by passing the My or Fb connection
 * string, or a context name to Banco. Expected rows join columns with '|' and use comma decimals.
 * Some tests run the same query on both databases so their results must agree.
 */
using System;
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
    // The telemetry rows (company 1010, ids 100000-100999) in MariaDB and Firebird.
    public class TelemetriaDados
    {
        /// <summary>
        /// Each spec is "Table:COL,..." for I. Hora and Alarme start with ':' so a caller prepends
        /// the table: "TelemetriaHro" + Hora gives "TelemetriaHro:ID,CODIGO_EMPRESA,...". One
        /// column list therefore serves TelemetriaHrom, TelemetriaHro, TelemetriaRo and
        /// TelemetriaRoa1, and another serves both alarm tables.
        /// </summary>
        private const string Tac = "RegistrosTacografo:ID,CODIGO_EMPRESA,VEICULO,MOTORISTA,DATA_INICIO,SITUACAO,DURACAO,DISTANCIA,VELOCIDADE_MAXIMA",
            Min = "TelemetriaMinuto:ID,CODIGO_EMPRESA,OPERACAO,TIPO,SUBTIPO,VEICULO,MOTORISTA,DATA_HORA,VALOR,STATUS",
            Conv = "Convocacoes:ID,CODIGO_EMPRESA,OPERACAO,VEICULO,MOTORISTA,DATA_CONVOCACAO,MOTIVO",
            Hora = ":ID,CODIGO_EMPRESA,OPERACAO,VEICULO,MOTORISTA,DATA_HORA,KM,MINUTOS", Alarme = ":ID,CODIGO_EMPRESA,VEICULO,MOTORISTA,DATA_HORA,ALARME,QUANTIDADE",
            Mac = "MacrosEnviadas:ID,CODIGO_EMPRESA,OPERACAO,VEICULO,MOTORISTA,DATA_HORA,MACRO,FILTRO,TEXTO", Mot = "Motoristas:ID,CODIGO_EMPRESA,NOME",
            Desc = "DescricaoAlarmesOperacao:ID,DESCRICAO,PONTOS", Per = "GCEPTPeriodos:ID,CODIGO_EMPRESA,DESCRICAO,DATA_INICIO,DATA_FIM",
            Vinc = "VinculacoesRegistros:ID,CODIGO_EMPRESA,TIPO,GRUPO,MACRO,OPERACAO,VINCULO_PAI,DESCRICAO";

        public TelemetriaDados()
        {
            // Every listed table is cleared of ids 100000-100999, so rerunning the fixture starts
            // from the same rows instead of failing on duplicate ids. Veiculos has no ID column in
            // these inserts, so its rows are cleared by plate instead.
            var tabelas = "RegistrosTacografo TelemetriaMinuto Convocacoes GCEPTPeriodos GCEPTCriterioDesempate DescricaoAlarmesOperacao Motoristas TelemetriaHrom " +
                "AlarmesHromTelemetria TelemetriaHro AlarmesHroTelemetria TelemetriaRo TelemetriaRoa1 MacrosEnviadas GruposControleVeiculos VinculacaoUsuarioMelvovio SetoresRealizados " +
                "Operacoes Agrupamento VinculacoesRegistros";
            // Each element is an object[] whose first item is the SQL and whose remaining items
            // are its parameter values. The deletes are concatenated ahead of the inserts.
            var linhas = tabelas.Split(' ').Select(t => new object[] { "DELETE FROM " + t + " WHERE ID BETWEEN 100000 AND 100999" }).Concat(new[]
            {
                new object[] { "DELETE FROM Veiculos WHERE VEICULO IN ('ABC1010', 'XYZ1010')" },
                I(Tac, 100001, 1010, "ABC1010", "Ana", "02/03/2026 08:00", "DIRECAO", 90, 70.5m, 88), I(Tac, 100002, 1010, "ABC1010", "Ana", "02/03/2026 09:30", "PARADO", 30, 0, 0),
                I(Tac, 100003, 1010, "ABC1010", "Ana", "02/03/2026 10:00", "DIRECAO", 60, 40, 95), I(Tac, 100004, 1010, "XYZ1010", "Bruno", "03/03/2026 07:00", "DIRECAO", 45, 30.4m, 72),
                I(Min, 100011, 1010, "Coleta", "Velocidade", "Excesso", "ABC1010", "Ana", "02/03/2026 08:01", 92, "T"),
                I(Min, 100012, 1010, "Coleta", "Velocidade", "Excesso", "ABC1010", "Ana", "02/03/2026 08:02", 97, "T"),
                I(Min, 100013, 1010, "Coleta", "Frenagem", "Freada brusca", "ABC1010", "Ana", "02/03/2026 08:05", 12, "T"),
                I(Min, 100014, 1010, "Coleta", "Velocidade", "Excesso", "XYZ1010", "Bruno", "02/03/2026 09:00", 85, "F"),
                I(Conv, 100021, 1010, "Coleta", "ABC1010", "Ana", "02/03/2026 10:00", "Excesso"), I(Conv, 100022, 1010, "Coleta", "ABC1010", "Ana", "05/03/2026 11:00", "Freada brusca"),
                I(Conv, 100023, 1010, "Varricao", "XYZ1010", "Bruno", "04/03/2026 09:00", "Marcha lenta"),
                I(Per, 100001, 1010, "Março/2026", "01/03/2026 00:00", "01/04/2026 00:00"), I(Per, 100002, 1010, "Abril/2026", "01/04/2026 00:00", "01/05/2026 00:00"),
                I("GCEPTCriterioDesempate:ID,PERIODO,ORDEM,CRITERIO", 100001, 100001, 1, "ALARMES"),
                I(Desc, 100001, "Excesso", 5), I(Desc, 100002, "Freada brusca", 2), I(Desc, 100003, "Curva brusca", 4),
                I(Mot, 100001, 1010, "Ana"), I(Mot, 100002, 1010, "Bruno"), I(Mot, 100003, 1010, "Carla"),
                I("TelemetriaHrom" + Hora, 100001, 1010, 1, "ABC1010", 100001, "02/03/2026 08:00", 120, 60), I("TelemetriaHrom" + Hora, 100002, 1010, 1, "ABC1010", 100001, "03/03/2026 08:00", 80, 60),
                I("TelemetriaHrom" + Hora, 100003, 1010, 1, "XYZ1010", 100002, "02/03/2026 09:00", 200, 60), I("TelemetriaHrom" + Hora, 100004, 1010, 1, "XYZ1010", 100003, "04/03/2026 09:00", 50, 60),
                I("TelemetriaHrom" + Hora, 100005, 1010, 1, "ABC1010", 100001, "02/04/2026 08:00", 100, 60),
                I("AlarmesHromTelemetria" + Alarme, 100001, 1010, "ABC1010", 100001, "02/03/2026 08:00", 100002, 2),
                I("AlarmesHromTelemetria" + Alarme, 100002, 1010, "XYZ1010", 100002, "02/03/2026 09:00", 100003, 1),
                I("AlarmesHromTelemetria" + Alarme, 100003, 1010, "XYZ1010", 100003, "04/03/2026 09:00", 100001, 1),
                I(Mac, 100001, 1010, 100001, "ABC1010", 100001, "02/03/2026 08:10", "Jornada T", "Garagem", "Saida"),
                I(Mac, 100002, 1010, 100001, "ABC1010", 100001, "02/03/2026 12:00", "Abastecimento T", "Posto 1", "50 litros"),
                I(Mac, 100003, 1010, 100001, "XYZ1010", 100002, "03/03/2026 07:30", "Jornada T", "Base Norte", "Base"),
                I("GruposControleVeiculos:ID,CODIGO_EMPRESA,GRUPO,VEICULO", 100001, 1010, "Grupo A", "XYZ1010"),
                I("VinculacaoUsuarioMelvovio:ID,CODIGO_USUARIO,VEICULO", 100001, 100077, "ABC1010"),
                I("SetoresRealizados:ID,CODIGO_EMPRESA,SETOR,MACRO_SETOR,VEICULO,CODIGO_MOTORISTA,DATA_INICIO,DATA_FIM", 100001, 1010, "Setor T", "MS-T", "ABC1010", 100001, "02/03/2026 08:00", "02/03/2026 09:00"),
                I("Operacoes:ID,CODIGO_EMPRESA,NOME,TIPO", 100001, 1010, "Coleta T", "HRO"),
                I("Veiculos:VEICULO,CODIGO_EMPRESA,DESCRICAO", "ABC1010", 1010, "Caminhão 1"), I("Veiculos:VEICULO,CODIGO_EMPRESA,DESCRICAO", "XYZ1010", 1010, "Caminhão 2"),
                I("Agrupamento:ID,VEICULO,GRUPO", 100001, "ABC1010", "Norte"), I("Agrupamento:ID,VEICULO,GRUPO", 100002, "XYZ1010", "Norte"),
                I("TelemetriaHro" + Hora, 100001, 1010, 100001, "ABC1010", 100001, "02/03/2026 08:00", 40, 60), I("TelemetriaHro" + Hora, 100002, 1010, 100001, "ABC1010", 100001, "02/03/2026 09:00", 10, 30),
                I("TelemetriaHro" + Hora, 100003, 1010, 100001, "XYZ1010", 100002, "02/03/2026 08:00", 50, 60), I("TelemetriaRo" + Hora, 100001, 1010, 100001, "ABC1010", 100003, "02/03/2026 10:00", 0, 20),
                I("TelemetriaRo" + Hora, 100002, 1010, 100001, "XYZ1010", 100002, "02/03/2026 10:00", 10, 20), I("TelemetriaRoa1" + Hora, 100001, 1010, 100001, "XYZ1010", 100002, "02/03/2026 10:00", 7, 20),
                I("AlarmesHroTelemetria" + Alarme, 100001, 1010, "ABC1010", 100001, "02/03/2026 08:00", 100001, 1),
                I("AlarmesHroTelemetria" + Alarme, 100002, 1010, "XYZ1010", 100002, "02/03/2026 08:00", 100002, 2),
                I(Vinc, 100001, 1010, "GRUPO", "Grupo A", "Inicio T", 100001, 0, "Coleta Norte"), I(Vinc, 100002, 1010, "GRUPO", "Grupo A", "Fim T", 100001, 100001, "Setor 2"),
                I(Vinc, 100003, 1010, "GRUPO", "Grupo A", "Fim T", 100001, 100001, "Setor 1"),
            }).ToArray();
            // The identical statement list goes to both databases, which lets tests compare mysql
            // and firebird results against the same expected rows.
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco), linhas);
        }

        // An INSERT of the values into "Table:COL,COL" (dd/MM/yyyy HH:mm text is a date).
        private static object[] I(string tabela, params object[] valores)
        {
            // partes[0] is the table and partes[1] the column list. A spec without ':' throws at
            // partes[1]. The spec must also name as many columns as there are values, because one
            // placeholder is made per value.
            var partes = tabela.Split(':');
            // Only strings matching exactly "dd/MM/yyyy HH:mm" become DateTime, so "02/03/2026
            // 08:00" is 2 March 2026 08:00. "Março/2026", "ABC1010" and numbers pass through
            // unchanged. The query is lazy and is evaluated by the Concat/ToArray below.
            var datas = valores.Select(v => v is string t && DateTime.TryParseExact(t, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : v);
            // Placeholders run @p0..@pN-1 in value order. For example, I(Mot, 100001, 1010, "Ana")
            // gives "INSERT INTO Motoristas (ID,CODIGO_EMPRESA,NOME) VALUES (@p0, @p1, @p2)",
            // followed by 100001, 1010, "Ana".
            return new object[] { "INSERT INTO " + partes[0] + " (" + partes[1] + ") VALUES (" + string.Join(", ", valores.Select((v, i) => "@p" + i)) + ")" }.Concat(datas).ToArray();
        }
    }

    /// <summary>
    /// xUnit creates one TelemetriaDados for this collection before its first test and shares it.
    /// Tests in the same collection do not run in parallel, so they never see a half-seeded
    /// database.
    /// </summary>
    [CollectionDefinition("Telemetria")]
    public class TelemetriaColecao : ICollectionFixture<TelemetriaDados> { }

    [Collection("Telemetria")]
    public class TelemetriaTests
    {
        /// <summary>
        /// Kept as a string because the controllers take Empresas as text.
        /// </summary>
        private const string Empresa = "1010";
        /// <summary>
        /// Passing My or Fb as the mysql or firebird argument selects which database a controller
        /// queries.
        /// </summary>
        private static readonly string My = Banco.MySql, Fb = Banco.Firebird;

        /// <summary>
        /// A JsonResult is unwrapped to its Data, so the assertions compare only the serialized
        /// payload. Any other object is serialized as it is.
        /// </summary>
        private static string Json(object dados)
        {
            return new JavaScriptSerializer().Serialize(dados is JsonResult j ? j.Data : dados);
        }

        [Fact]
        public void TacografoDigital_le_a_conexao_pedida()
        {
            // The ABC1010 rows 100001-100003 add up to 90+60 = 150 DIRECAO minutes, 30 PARADO
            // minutes and 70.5+0+40 = 110,5 km. The highest speed is 95, and the first start is
            // 08:00. XYZ1010 has a single driving row.
            var r = new TacografoDigitalController().Index(width: 900, firebird: Fb, Empresas: Empresa);
            Assert.Equal(new[] { "ABC1010|Ana|02/03/2026 08:00|150|30|110,5|95", "XYZ1010|Bruno|03/03/2026 07:00|45|0|30,4|72" }, Banco.Linhas(r));
            // A mysql connection that cannot be opened makes Index return the "../Error/_404" view
            // rather than throw.
            r = new TacografoDigitalController().Index(width: 900, mysql: "127.0.0.1,naoexiste,root,", Empresas: Empresa);
            Assert.Equal("../Error/_404", Assert.IsType<ViewResult>(r).ViewName);
        }

        [Fact]
        public void TacografoDigital_com_id_descreve_o_filtro()
        {
            // With an id, Index answers JSON that describes its filters, here the motoristas list
            // filter.
            var r = Assert.IsType<JsonResult>(new TacografoDigitalController().Index(id: "1", mysql: My));
            Assert.Contains("{\"campo\":\"motoristas\",\"tipo\":\"lista\",\"descricao\":\"Motoristas\"}", Json(r));
        }

        // Index: with an id the empty JSON, else the Params page.
        [Theory]
        [InlineData("TelemetriaPorMinuto")]
        [InlineData("Convocacoes")]
        [InlineData("ResultadoGCEPT")]
        [InlineData("Macros")]
        [InlineData("TelemetriaPorHora")]
        public void Index_mostra_parametros_ou_json_vazio(string relatorio)
        {
            // Each lambda fixes the report's connection and company, so the same call can be made
            // with and without an id. TelemetriaPorHora gets no connection argument, and
            // Convocacoes is the default branch.
            Func<string, ActionResult> index;
            switch (relatorio)
            {
                case "TelemetriaPorMinuto": index = id => new TelemetriaPorMinutoController().Index(id: id, firebird: Fb, Empresas: Empresa); break;
                case "ResultadoGCEPT": index = id => new ResultadoGCEPTController().Index(id: id, mysql: My, Empresas: Empresa); break;
                case "Macros": index = id => new MacrosController().Index(id: id, firebird: Fb, Empresas: Empresa); break;
                case "TelemetriaPorHora": index = id => new TelemetriaPorHoraController().Index(id: id, Empresas: Empresa); break;
                default: index = id => new ConvocacoesController().Index(id: id, mysql: My, Empresas: Empresa); break;
            }
            // id "1" returns a JsonResult whose Data is null.
            Assert.Null(Assert.IsType<JsonResult>(index("1")).Data);
            // An empty id returns the Params page. Its view model must point ViewAddressData at
            // "<report>/GetData" and carry at least one parameter.
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(Assert.IsType<ViewResult>(index("")).Model);
            Assert.EndsWith(relatorio + "/GetData", (string)vm.dados["ViewAddressData"]);
            Assert.NotEmpty(vm.Parametros);
        }

        [Fact]
        public void TelemetriaPorMinuto_GetData_filtra_tipo_e_situacao()
        {
            // Of the three Velocidade rows on 02/03, Bruno's 85 (STATUS "F") is left out. Ana's 92
            // and 97 rows collapse into one run: 08:01 to 08:02, 2 minutes, maximum 97.
            var r = new TelemetriaPorMinutoController().GetData(width: 900, Empresas: Empresa, horaInicial: "02/03/2026 00:00", horaFinal: "03/03/2026 00:00", tipo: "Velocidade");
            Assert.Equal(new[] { "ABC1010|Ana|Excesso|02/03/2026 08:01|02/03/2026 08:02|2|97,0" }, Banco.Parcial(r));
            // With excessos_penalizados and no tipo or date, only Bruno's "F" row comes back. The
            // flag therefore switches which STATUS rows are listed.
            r = new TelemetriaPorMinutoController().GetData(width: 900, Empresas: Empresa, excessos_penalizados: true);
            Assert.Equal(new[] { "XYZ1010|Bruno|Excesso|02/03/2026 09:00|02/03/2026 09:00|1|85,0" }, Banco.Parcial(r));
            // All matching rows fit on the first page, so page 1 is empty.
            Assert.Empty(Banco.Parcial(new TelemetriaPorMinutoController().GetData(width: 900, Empresas: Empresa, page: 1)));
        }

        [Fact]
        public void TelemetriaPorMinuto_LoadSubTipo_e_ExportPdf()
        {
            // Three Velocidade rows all have subtype "Excesso", yet it is listed once.
            Assert.Equal("[\"Excesso\"]", Json(new TelemetriaPorMinutoController().LoadSubTipo(Empresas: Empresa, tipo: "Velocidade")));
            // The PDF text holds strings as parenthesized literals, so the assertions look for
            // "(...)" rather than the bare text.
            var pdf = Banco.Texto(new TelemetriaPorMinutoController().ExportPdf(filtros: Banco.Filtros("subTipo", "Freada brusca", "lista"), Empresas: Empresa), true);
            Assert.Contains("(Telemetria Por Minuto)", pdf);
            Assert.Contains("(Freada brusca)", pdf);
            Assert.DoesNotContain("(Excesso)", pdf);
        }

        [Fact]
        public void Convocacoes_listas_de_veiculos_e_motoristas()
        {
            var c = new ConvocacoesController();
            // Only ABC1010 has Coleta convocations in March; XYZ1010's is Varricao.
            Assert.Equal("[\"ABC1010\"]", Json(c.LoadVeiculos(mysql: My, Empresas: Empresa, operacoes: "Coleta", dataInicio: "01/03/2026", dataFim: "31/03/2026")));
            Assert.Equal("[\"Bruno\"]", Json(c.LoadMotoristas(mysql: My, Empresas: Empresa, veiculos: "XYZ1010")));
        }

        [Fact]
        public void Convocacoes_GetData_analitico_e_sintetico()
        {
            // Ana's 05/03 convocation falls after dataFim and is dropped. Bruno's 04/03 09:00 is
            // kept, so the end day counts in full.
            var r = new ConvocacoesController().GetData(mysql: My, empresas: Empresa, dataInicio: "01/03/2026", dataFim: "04/03/2026", motoristas: "Ana,Bruno");
            Assert.Equal(new[] { "02/03/2026 10:00|Ana|ABC1010|Coleta|Excesso", "04/03/2026 09:00|Bruno|XYZ1010|Varricao|Marcha lenta" }, Banco.Linhas(r));
            // The sintetico mode gives one row per driver with the count and the first and last
            // dates. For Ana that is 2, 02/03 and 05/03.
            r = new ConvocacoesController().GetData(mysql: My, empresas: Empresa, tiporelatorio: "sintetico");
            Assert.Equal(new[] { "Ana|2|02/03/2026|05/03/2026", "Bruno|1|04/03/2026|04/03/2026" }, Banco.Linhas(r));
        }

        [Fact]
        public void Convocacoes_exporta_pdf_e_excel()
        {
            var pdf = Banco.Texto(new ConvocacoesController().ExportPdf(mysql: My, empresas: Empresa, veiculos: "XYZ1010"), true);
            Assert.Contains("(Marcha lenta)", pdf);
            Assert.DoesNotContain("(Freada brusca)", pdf);
            // Filtros takes triples of field, value and filter type. The Excel export reads
            // company and report mode only from them.
            var filtros = Banco.Filtros("empresas", Empresa, "lista", "tiporelatorio", "sintetico", "igual");
            // The Excel header uses the sintetico column names, and Ana's count of 2 comes first.
            var xlsx = Banco.Texto(new ConvocacoesController().ExportExcel(mysql: My, filtros: filtros), false);
            Assert.StartsWith("Motorista|Convocações|Primeira|Última\nAna|2|", xlsx);
        }

        [Fact]
        public void ResultadoGCEPT_classifica_por_periodo_com_desempate()
        {
            // In March, Ana and Bruno each reach 200 km (120+80 and 200) and Carla 50. Penalty is
            // QUANTIDADE × PONTOS: Ana 2×2 = 4, Bruno 1×4 = 4, Carla 1×5 = 5. The scores fit 100 −
            // penalty×100/km, for example Carla 100 − 500/50 = 90. Ana and Bruno tie at 98. The
            // ALARMES tie-break for period 100001 puts Bruno, with 1 alarm, ahead of Ana, with 2.
            // Ana's April row has no alarms and scores 100.
            var r = new ResultadoGCEPTController().GetData(mysql: My, Empresas: Empresa);
            Assert.Equal(new[]
            {
                "Março/2026|1|Bruno|200,0|1|4|98,0", "Março/2026|2|Ana|200,0|2|4|98,0", "Março/2026|3|Carla|50,0|1|5|90,0", "Abril/2026|1|Ana|100,0|0|0|100,0",
            }, Banco.Parcial(r));
        }

        [Fact]
        public void ResultadoGCEPT_filtros_no_firebird_e_exportacoes()
        {
            // Period 100001 keeps only March, and the 100 km minimum drops Carla's 50 km.
            var r = new ResultadoGCEPTController().GetData(firebird: Fb, Empresas: Empresa, periodos: "100001", kilometragemMinima: "100");
            Assert.Equal(new[] { "Março/2026|1|Bruno|200,0|1|4|98,0", "Março/2026|2|Ana|200,0|2|4|98,0" }, Banco.Parcial(r));
            // A minimum score of 95 with "maior" drops only Carla's 90, so both March leaders and
            // Ana's April row remain.
            var filtros = Banco.Filtros("empresas", Empresa, "lista", "pontuacaoMinima", "95", "maior");
            Assert.Contains("(Abril/2026)", Banco.Texto(new ResultadoGCEPTController().ExportPdf(mysql: My, filtros: filtros), true));
            // The Excel cells carry plain numbers, so 200,0 and 98,0 appear as 200 and 98.
            var xlsx = Banco.Texto(new ResultadoGCEPTController().ExportExcel(firebird: Fb, filtros: filtros), false).Split('\n');
            Assert.Equal(new[] { "Período|Posição|Motorista|Km|Alarmes|Penalidade|Pontuação", "Março/2026|1|Bruno|200|1|4|98", "Março/2026|2|Ana|200|2|4|98", "Abril/2026|1|Ana|100|0|0|100" }, xlsx);
        }

        [Fact]
        public void Macros_listas_de_veiculos_macros_e_filtros()
        {
            var c = new MacrosController();
            // Operation 100001 is on macros of both plates in March.
            Assert.Equal("[\"ABC1010\",\"XYZ1010\"]", Json(c.LoadVeiculos(mysql: My, Empresas: Empresa, operacoes: "100001", dataInicio: "01/03/2026", dataFim: "31/03/2026")));
            // The control group "Grupo A" holds only XYZ1010.
            Assert.Equal("[\"XYZ1010\"]", Json(c.LoadVeiculos(mysql: My, Empresas: Empresa, grupodecontrole: "Grupo A")));
            // Macro sector MS-T was realized only by ABC1010.
            Assert.Equal("[\"ABC1010\"]", Json(c.LoadVeiculos(firebird: Fb, Empresas: Empresa, macrosetor: "MS-T")));
            // User 100077 is linked only to ABC1010.
            Assert.Equal("[\"ABC1010\"]", Json(c.LoadVeiculos(mysql: My, Empresas: Empresa, codigoUsuarioDashboard: 100077)));
            // The names come back sorted, not in send order: Jornada T at 08:10 comes before
            // Abastecimento T at 12:00, yet is listed second.
            Assert.Equal("[\"Abastecimento T\",\"Jornada T\"]", Json(c.LoadMacros(mysql: My, dataInicio: "02/03/2026", dataFim: "02/03/2026", veiculos: "ABC1010")));
            // The filters of "Jornada T" are gathered from both vehicles and sorted.
            Assert.Equal("[\"Base Norte\",\"Garagem\"]", Json(c.LoadFiltrosMacros(firebird: Fb, macros: "Jornada T")));
        }

        [Fact]
        public void Macros_GetData_e_exportacoes()
        {
            // Both "Jornada T" macros in 02/03-03/03 are listed, and Abastecimento T is excluded.
            var r = new MacrosController().GetData(mysql: My, dataInicio: "02/03/2026", dataFim: "03/03/2026", macros: "Jornada T");
            Assert.Equal(new[] { "02/03/2026 08:10|ABC1010|Ana|Jornada T|Garagem|Saida", "03/03/2026 07:30|XYZ1010|Bruno|Jornada T|Base Norte|Base" }, Banco.Linhas(r));
            // Without a macro selected, GetData returns JSON with null Data instead of rows.
            Assert.Null(Assert.IsType<JsonResult>(new MacrosController().GetData(mysql: My)).Data);
            var filtros = Banco.Filtros("macros", "Abastecimento T", "selecionar");
            Assert.Contains("(50 litros)", Banco.Texto(new MacrosController().ExportPdf(firebird: Fb, filtros: filtros), true));
            Assert.EndsWith("|ABC1010|Ana|Abastecimento T|Posto 1|50 litros", Banco.Texto(new MacrosController().ExportExcel(mysql: My, filtros: filtros), false));
        }

        [Fact]
        public void TelemetriaPorHora_GetData_por_veiculo_ranking_e_agrupamento()
        {
            // Every call uses the 02/03 window, so only the dated Hro, Ro and Roa1 rows at
            // 08:00-10:00 on 02/03 can count. The arguments toggle ranking, points, grouping, type
            // and the km cut.
            Func<bool, bool, bool, string, string, string[]> dados = (ranking, pontos, agrupado, tipo, km) => Banco.Parcial(new TelemetriaPorHoraController().GetData(width: 900,
                Empresas: Empresa, horaInicial: "02/03/2026 00:00", horaFinal: "03/03/2026 00:00", tipo: tipo, km_corte: km, ranking_sintetico: ranking, pontos: pontos, agrupado: agrupado));
            // With an empty tipo only the TelemetriaHro rows count. Ana has 40+10 = 50 km and
            // 60+30 = 90 min = 1,5 h, with 1 alarm, giving 1×100/50 = 2,00 per 100 km. Bruno has
            // 50 km, 1,0 h and 2 alarms, giving 4,00.
            Assert.Equal(new[] { "ABC1010|Caminhão 1|Ana|50,0|1,5|1|2,00", "XYZ1010|Caminhão 2|Bruno|50,0|1,0|2|4,00" }, dados(false, false, false, "", ""));
            // With pontos, alarms become points. Bruno's 2 alarms of id 100002 (2 points each)
            // give 4, which is 8,00 per 100 km. Ana's 1 alarm of id 100001 (5 points) gives 5,
            // which is 10,00. The lower value ranks first.
            Assert.Equal(new[] { "1|Bruno|50,0|1,0|4|8,00", "2|Ana|50,0|1,5|5|10,00" }, dados(true, true, false, "", ""));
            // Both plates are in group "Norte", so the sums are 100 km, 2,5 h and 3 alarms, or
            // 3,00 per 100 km.
            Assert.Equal(new[] { "Norte|100,0|2,5|3|3,00" }, dados(false, false, true, "", ""));
            // A cut of 20 km drops Ana's 10 km / 30 min row, leaving 40 km, 1,0 h and 1 alarm, or
            // 2,50.
            Assert.Equal(new[] { "ABC1010|Caminhão 1|Ana|40,0|1,0|1|2,50", "XYZ1010|Caminhão 2|Bruno|50,0|1,0|2|4,00" }, dados(false, false, false, "", "20"));
            // Roa1 has one 7 km, 20 min row, shown as 0,3 h with no alarms.
            Assert.Equal(new[] { "XYZ1010|Caminhão 2|Bruno|7,0|0,3|0|0,00" }, dados(false, false, false, "Roa1", ""));
        }

        [Fact]
        public void TelemetriaPorHora_listas_e_exportacoes()
        {
            var c = new TelemetriaPorHoraController();
            // The type comes from Operacoes.TIPO for operation 100001.
            Assert.Equal("[\"HRO\"]", Json(c.LoadTipo(mysql: My, Empresas: Empresa, operacao: "100001")));
            Assert.Equal("[\"XYZ1010\"]", Json(c.LoadSubtipo(firebird: Fb, Empresas: Empresa, operacao: "100001", tipo: "Roa1")));
            // Only the link with VINCULO_PAI 0 is listed as a top-level link.
            Assert.Equal("[{\"id\":100001,\"descricao\":\"Coleta Norte\"}]", Json(c.LoadVinculacao(mysql: My, Empresas: Empresa, tipo: "GRUPO")));
            // The children of 100001 come back sorted, although "Setor 2" was inserted first.
            Assert.Equal("[\"Setor 1\",\"Setor 2\"]", Json(c.LoadSubtipoVinculacao(firebird: Fb, Empresas: Empresa, vinculoPai: "100001")));
            Assert.Equal("[{\"id\":100001,\"nome\":\"Coleta T\"}]", Json(c.LoadOperacaoGrupoMacro(mysql: My, Empresas: Empresa, tipo: "GRUPO", grupo: "Grupo A", macro: "Inicio T")));
            // With this orderBy and orderType the PDF ranking lists Ana before Bruno, the reverse
            // of GetData's default ranking order.
            var pdf = Banco.Texto(c.ExportPdf(firebird: Fb, filtros: Banco.Filtros("ranking_sintetico", "True", ""), Empresas: Empresa, pontos: true, orderBy: 5, orderType: false), true);
            Assert.True(pdf.IndexOf("(Ana)") > 0 && pdf.IndexOf("(Ana)") < pdf.IndexOf("(Bruno)"));
            // Filtering by subtype XYZ1010 leaves Bruno's single Hro row, and the Excel cells drop
            // the decimals.
            var xlsx = Banco.Texto(c.ExportExcel(mysql: My, filtros: Banco.Filtros("subTipo", "XYZ1010", "lista"), Empresas: Empresa), false);
            Assert.Equal("Veículo|Descrição|Motorista|Km|Horas|Alarmes|Alarmes por 100 km\nXYZ1010|Caminhão 2|Bruno|50|1|2|4", xlsx);
        }

        // The pages' links: TacografoDigital's Exportar, and the Excel link of TelemetriaPorMinuto's GetData page.
        [Fact]
        public void Exportacoes_seguem_os_links_das_paginas()
        {
            var pagina = Banco.Pagina("TacografoDigital?width=900&Empresas=" + Empresa + Banco.Conexao("firebird"));
            Assert.Contains("(XYZ1010)", Banco.Exportacao(pagina, "Exportar", true));
            // horaInicial and horaFinal carry only a date yet still cover the 08:01-08:02 rows.
            // The Excel export writes times with seconds.
            pagina = Banco.Pagina("TelemetriaPorMinuto/GetData?width=900&Empresas=" + Empresa + "&tipo=Velocidade&horaInicial=02/03/2026&horaFinal=02/03/2026");
            Assert.Equal("Veículo|Motorista|Subtipo|Início|Fim|Minutos|Valor máximo\nABC1010|Ana|Excesso|02/03/2026 08:01:00|02/03/2026 08:02:00|2|97",
                Banco.Exportacao(pagina, "ViewAddressExcel", false));
        }

        // Index builds the context it is given, or none: TelemetriaPorMinuto without firebird; ResultadoGCEPT's form names the request's base address.
        [Fact]
        public void Params_abre_sem_a_conexao_e_com_a_requisicao()
        {
            // Index without id and without a firebird connection still opens the Params view.
            Assert.Equal("Params", Assert.IsType<ViewResult>(new TelemetriaPorMinutoController().Index(Empresas: Empresa)).ViewName);
            Assert.Contains("name=\"requisicao\" value=\"EnderecoExterno\"", Banco.Pagina("ResultadoGCEPT?Empresas=" + Empresa + Banco.Conexao("mysql")));
        }

        // A driver with no km ranks first on both databases.
        [Theory]
        [InlineData("mysql")]
        [InlineData("firebird")]
        public void TelemetriaPorHora_ranking_com_motorista_sem_km(string banco)
        {
            // Only the database under test gets a connection string, and the other is passed as
            // "". Carla, driver 100003 on ABC1010's Ro row, has 0 km, so her per-100 km cell is
            // empty and she ranks first. Bruno has 10 km and 0 alarms, giving 0,00. Each Ro row
            // has 20 minutes, shown as 0,3 h.
            var r = new TelemetriaPorHoraController().GetData(width: 900, mysql: banco == "mysql" ? My : "", firebird: banco == "firebird" ? Fb : "", Empresas: Empresa, tipo: "Ro", ranking_sintetico: true);
            Assert.Equal(new[] { "1|Carla|0,0|0,3|0|", "2|Bruno|10,0|0,3|0|0,00" }, Banco.Parcial(r));
        }
    }
}
