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
    // The telemetry rows (company 1010, ids 100000-100999), put in MariaDB and Firebird once for all Telemetria tests.
    public class TelemetriaDados
    {
        public TelemetriaDados()
        {
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco), new[]
                {
                    new object[] { "DELETE FROM RegistrosTacografo WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM TelemetriaMinuto WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM Convocacoes WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM GCEPTPeriodos WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM GCEPTCriterioDesempate WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM DescricaoAlarmesOperacao WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM Motoristas WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM TelemetriaHrom WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM AlarmesHromTelemetria WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM MacrosEnviadas WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM GruposControleVeiculos WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM VinculacaoUsuarioMelvovio WHERE ID BETWEEN 100000 AND 100999" },
                    new object[] { "DELETE FROM SetoresRealizados WHERE ID BETWEEN 100000 AND 100999" },
                    Tacografo(100001, "ABC1010", "Ana", "02/03/2026 08:00", "DIRECAO", 90, 70.5m, 88),
                    Tacografo(100002, "ABC1010", "Ana", "02/03/2026 09:30", "PARADO", 30, 0, 0),
                    Tacografo(100003, "ABC1010", "Ana", "02/03/2026 10:00", "DIRECAO", 60, 40, 95),
                    Tacografo(100004, "XYZ1010", "Bruno", "03/03/2026 07:00", "DIRECAO", 45, 30.4m, 72),
                    Minuto(100011, "ABC1010", "Ana", "Excesso de velocidade", "02/03/2026 08:01", 92, "T"),
                    Minuto(100012, "ABC1010", "Ana", "Excesso de velocidade", "02/03/2026 08:02", 97, "T"),
                    Minuto(100013, "ABC1010", "Ana", "Freada brusca", "02/03/2026 08:05", 12, "T"),
                    Minuto(100014, "XYZ1010", "Bruno", "Excesso de velocidade", "02/03/2026 09:00", 85, "F"),
                    Convocacao(100021, "Coleta", "ABC1010", "Ana", "02/03/2026 10:00", "Excesso de velocidade"),
                    Convocacao(100022, "Coleta", "ABC1010", "Ana", "05/03/2026 11:00", "Freada brusca"),
                    Convocacao(100023, "Varricao", "XYZ1010", "Bruno", "04/03/2026 09:00", "Marcha lenta"),
                    new object[] { "INSERT INTO GCEPTPeriodos (ID, CODIGO_EMPRESA, DESCRICAO, DATA_INICIO, DATA_FIM) VALUES (100001, 1010, 'Março/2026', @p0, @p1)", D("01/03/2026 00:00"), D("01/04/2026 00:00") },
                    new object[] { "INSERT INTO GCEPTPeriodos (ID, CODIGO_EMPRESA, DESCRICAO, DATA_INICIO, DATA_FIM) VALUES (100002, 1010, 'Abril/2026', @p0, @p1)", D("01/04/2026 00:00"), D("01/05/2026 00:00") },
                    new object[] { "INSERT INTO GCEPTCriterioDesempate (ID, PERIODO, ORDEM, CRITERIO) VALUES (100001, 100001, 1, 'ALARMES')" },
                    new object[] { "INSERT INTO DescricaoAlarmesOperacao (ID, DESCRICAO, PONTOS) VALUES (100001, 'Excesso de velocidade', 5)" },
                    new object[] { "INSERT INTO DescricaoAlarmesOperacao (ID, DESCRICAO, PONTOS) VALUES (100002, 'Freada brusca', 2)" },
                    new object[] { "INSERT INTO DescricaoAlarmesOperacao (ID, DESCRICAO, PONTOS) VALUES (100003, 'Curva brusca', 4)" },
                    new object[] { "INSERT INTO Motoristas (ID, CODIGO_EMPRESA, NOME) VALUES (100001, 1010, 'Ana')" },
                    new object[] { "INSERT INTO Motoristas (ID, CODIGO_EMPRESA, NOME) VALUES (100002, 1010, 'Bruno')" },
                    new object[] { "INSERT INTO Motoristas (ID, CODIGO_EMPRESA, NOME) VALUES (100003, 1010, 'Carla')" },
                    Hora("Hrom", 100001, 1, "ABC1010", 100001, "02/03/2026 08:00", 120),
                    Hora("Hrom", 100002, 1, "ABC1010", 100001, "03/03/2026 08:00", 80),
                    Hora("Hrom", 100003, 1, "XYZ1010", 100002, "02/03/2026 09:00", 200),
                    Hora("Hrom", 100004, 1, "XYZ1010", 100003, "04/03/2026 09:00", 50),
                    Hora("Hrom", 100005, 1, "ABC1010", 100001, "02/04/2026 08:00", 100),
                    Alarme("Hrom", 100001, "ABC1010", 100001, "02/03/2026 08:00", 100002, 2),
                    Alarme("Hrom", 100002, "XYZ1010", 100002, "02/03/2026 09:00", 100003, 1),
                    Macro(100001, "ABC1010", 100001, "02/03/2026 08:10", "Inicio de jornada T", "Garagem", "Saida da garagem"),
                    Macro(100002, "ABC1010", 100001, "02/03/2026 12:00", "Abastecimento T", "Posto 1", "50 litros"),
                    Macro(100003, "XYZ1010", 100002, "03/03/2026 07:30", "Inicio de jornada T", "Base Norte", "Saida da base"),
                    new object[] { "INSERT INTO GruposControleVeiculos (ID, CODIGO_EMPRESA, GRUPO, VEICULO) VALUES (100001, 1010, 'Grupo A', 'XYZ1010')" },
                    new object[] { "INSERT INTO VinculacaoUsuarioMelvovio (ID, CODIGO_USUARIO, VEICULO) VALUES (100001, 100077, 'ABC1010')" },
                    new object[] { "INSERT INTO SetoresRealizados (ID, CODIGO_EMPRESA, SETOR, MACRO_SETOR, VEICULO, CODIGO_MOTORISTA, DATA_INICIO, DATA_FIM) VALUES (100001, 1010, 'Setor T', 'MS-T', 'ABC1010', 100001, @p0, @p0)", D("02/03/2026 08:00") },
                    Alarme("Hrom", 100003, "XYZ1010", 100003, "04/03/2026 09:00", 100001, 1),
                });
        }

        private static DateTime D(string data)
        {
            return DateTime.ParseExact(data, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        private static object[] Tacografo(int id, string veiculo, string motorista, string inicio, string situacao, int duracao, decimal distancia, int velocidade)
        {
            return new object[] { "INSERT INTO RegistrosTacografo (ID, CODIGO_EMPRESA, VEICULO, MOTORISTA, DATA_INICIO, SITUACAO, DURACAO, DISTANCIA, VELOCIDADE_MAXIMA) VALUES (@p0, 1010, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                id, veiculo, motorista, D(inicio), situacao, duracao, distancia, velocidade };
        }

        private static object[] Minuto(int id, string veiculo, string motorista, string subtipo, string hora, decimal valor, string status)
        {
            return new object[] { "INSERT INTO TelemetriaMinuto (ID, CODIGO_EMPRESA, OPERACAO, TIPO, SUBTIPO, VEICULO, MOTORISTA, DATA_HORA, VALOR, STATUS) VALUES (@p0, 1010, 'Coleta', @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                id, subtipo == "Freada brusca" ? "Frenagem" : "Velocidade", subtipo, veiculo, motorista, D(hora), valor, status };
        }

        private static object[] Convocacao(int id, string operacao, string veiculo, string motorista, string data, string motivo)
        {
            return new object[] { "INSERT INTO Convocacoes (ID, CODIGO_EMPRESA, OPERACAO, VEICULO, MOTORISTA, DATA_CONVOCACAO, MOTIVO) VALUES (@p0, 1010, @p1, @p2, @p3, @p4, @p5)",
                id, operacao, veiculo, motorista, D(data), motivo };
        }

        private static object[] Macro(int id, string veiculo, int motorista, string hora, string macro, string filtro, string texto)
        {
            return new object[] { "INSERT INTO MacrosEnviadas (ID, CODIGO_EMPRESA, OPERACAO, VEICULO, MOTORISTA, DATA_HORA, MACRO, FILTRO, TEXTO) VALUES (@p0, 1010, 100001, @p1, @p2, @p3, @p4, @p5, @p6)",
                id, veiculo, motorista, D(hora), macro, filtro, texto };
        }

        private static object[] Hora(string familia, int id, int operacao, string veiculo, int motorista, string hora, decimal km)
        {
            return new object[] { "INSERT INTO Telemetria" + familia + " (ID, CODIGO_EMPRESA, OPERACAO, VEICULO, MOTORISTA, DATA_HORA, KM, MINUTOS) VALUES (@p0, 1010, @p1, @p2, @p3, @p4, @p5, 60)",
                id, operacao, veiculo, motorista, D(hora), km };
        }

        private static object[] Alarme(string familia, int id, string veiculo, int motorista, string hora, int alarme, int quantidade)
        {
            return new object[] { "INSERT INTO Alarmes" + familia + "Telemetria (ID, CODIGO_EMPRESA, VEICULO, MOTORISTA, DATA_HORA, ALARME, QUANTIDADE) VALUES (@p0, 1010, @p1, @p2, @p3, @p4, @p5)",
                id, veiculo, motorista, D(hora), alarme, quantidade };
        }

        // The export's text: the PDF's first page, or the workbook's rows as "a|b|c".
        public static string Texto(JsonResult exportacao, bool pdf)
        {
            var bytes = Convert.FromBase64String((string)exportacao.Data);
            if (pdf) return Encoding.GetEncoding("ISO-8859-1").GetString(new PdfReader(bytes).GetPageContent(1));
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            return string.Join("\n", new MemoryStream(bytes).Query(false).Select(l => string.Join("|", ((System.Collections.Generic.IDictionary<string, object>)l).Values)));
        }

        // The rows of the report that GetData answers as a partial view, as the page shows them.
        public static string[] Parcial(ActionResult resultado)
        {
            var view = Assert.IsType<PartialViewResult>(resultado);
            Assert.Equal("Index", view.ViewName);
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(view.Model);
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            return vm.Linhas.Select(l => string.Join("|", Services.Celulas(vm, l))).ToArray();
        }

        public static string Json(object dados)
        {
            return new JavaScriptSerializer().Serialize(dados is JsonResult j ? j.Data : dados);
        }
    }

    [CollectionDefinition("Telemetria")]
    public class TelemetriaColecao : ICollectionFixture<TelemetriaDados> { }

    [Collection("Telemetria")]
    public class TelemetriaTests
    {
        private const string Empresa = "1010";

        [Fact]
        public void TacografoDigital_no_ConfigFirebird()
        {
            var r = new TacografoDigitalController().Index(width: 900, firebird: Banco.Firebird, Empresas: Empresa);
            Assert.Equal(new[] { "ABC1010|Ana|02/03/2026 08:00|150|30|110,5|95", "XYZ1010|Bruno|03/03/2026 07:00|45|0|30,4|72" }, Banco.Linhas(r));
        }

        [Fact]
        public void TacografoDigital_com_id_descreve_o_filtro()
        {
            var r = Assert.IsType<JsonResult>(new TacografoDigitalController().Index(id: "1", mysql: Banco.MySql));
            Assert.Contains("{\"campo\":\"motoristas\",\"tipo\":\"lista\",\"descricao\":\"Motoristas\"}", TelemetriaDados.Json(r));
        }

        // Index with an id answers the empty JSON; without one, the Params page that posts to GetData.
        [Theory]
        [InlineData("TelemetriaPorMinuto")]
        [InlineData("Convocacoes")]
        [InlineData("ResultadoGCEPT")]
        [InlineData("Macros")]
        public void Index_mostra_os_parametros_ou_json_vazio_com_id(string relatorio)
        {
            Func<string, ActionResult> index;
            switch (relatorio)
            {
                case "TelemetriaPorMinuto": index = id => new TelemetriaPorMinutoController().Index(id: id, firebird: Banco.Firebird, Empresas: Empresa); break;
                case "ResultadoGCEPT": index = id => new ResultadoGCEPTController().Index(id: id, mysql: Banco.MySql, Empresas: Empresa); break;
                case "Macros": index = id => new MacrosController().Index(id: id, firebird: Banco.Firebird, Empresas: Empresa); break;
                default: index = id => new ConvocacoesController().Index(id: id, mysql: Banco.MySql, Empresas: Empresa); break;
            }
            Assert.Null(Assert.IsType<JsonResult>(index("1")).Data);
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(Assert.IsType<ViewResult>(index("")).Model);
            Assert.EndsWith(relatorio + "/GetData", (string)vm.dados["ViewAddressData"]);
            Assert.NotEmpty(vm.Parametros);
        }

        [Fact]
        public void TelemetriaPorMinuto_GetData_filtra_tipo_e_situacao()
        {
            var r = new TelemetriaPorMinutoController().GetData(width: 900, Empresas: Empresa, horaInicial: "02/03/2026 00:00", horaFinal: "02/03/2026 23:59", tipo: "Velocidade");
            Assert.Equal(new[] { "ABC1010|Ana|Excesso de velocidade|02/03/2026 08:01|02/03/2026 08:02|2|97,0" }, TelemetriaDados.Parcial(r));
            r = new TelemetriaPorMinutoController().GetData(width: 900, Empresas: Empresa, excessos_penalizados: true);
            Assert.Equal(new[] { "XYZ1010|Bruno|Excesso de velocidade|02/03/2026 09:00|02/03/2026 09:00|1|85,0" }, TelemetriaDados.Parcial(r));
            Assert.Empty(TelemetriaDados.Parcial(new TelemetriaPorMinutoController().GetData(width: 900, Empresas: Empresa, page: 1)));
        }

        [Fact]
        public void TelemetriaPorMinuto_LoadSubTipo_e_ExportPdf()
        {
            Assert.Equal("[\"Excesso de velocidade\"]", TelemetriaDados.Json(new TelemetriaPorMinutoController().LoadSubTipo(Empresas: Empresa, tipo: "Velocidade")));
            var pdf = TelemetriaDados.Texto(new TelemetriaPorMinutoController().ExportPdf(filtros: Banco.Filtros("subTipo", "Freada brusca", "lista"), Empresas: Empresa), true);
            Assert.Contains("(Telemetria Por Minuto)", pdf);
            Assert.Contains("(Freada brusca)", pdf);
            Assert.DoesNotContain("(Excesso de velocidade)", pdf);
        }

        [Fact]
        public void Convocacoes_listas_de_veiculos_e_motoristas()
        {
            var c = new ConvocacoesController();
            Assert.Equal("[\"ABC1010\"]", TelemetriaDados.Json(c.LoadVeiculos(mysql: Banco.MySql, Empresas: Empresa, operacoes: "Coleta", dataInicio: "01/03/2026", dataFim: "31/03/2026")));
            Assert.Equal("[\"Bruno\"]", TelemetriaDados.Json(c.LoadMotoristas(mysql: Banco.MySql, Empresas: Empresa, veiculos: "XYZ1010")));
        }

        [Fact]
        public void Convocacoes_GetData_analitico_e_sintetico()
        {
            var r = new ConvocacoesController().GetData(mysql: Banco.MySql, empresas: Empresa, dataInicio: "01/03/2026", dataFim: "04/03/2026", motoristas: "Ana,Bruno");
            Assert.Equal(new[] { "02/03/2026 10:00|Ana|ABC1010|Coleta|Excesso de velocidade" }, Banco.Linhas(r));
            r = new ConvocacoesController().GetData(mysql: Banco.MySql, empresas: Empresa, tiporelatorio: "sintetico");
            Assert.Equal(new[] { "Ana|2|02/03/2026|05/03/2026", "Bruno|1|04/03/2026|04/03/2026" }, Banco.Linhas(r));
        }

        [Fact]
        public void Convocacoes_exporta_pdf_e_excel()
        {
            var pdf = TelemetriaDados.Texto(new ConvocacoesController().ExportPdf(mysql: Banco.MySql, empresas: Empresa, veiculos: "XYZ1010"), true);
            Assert.Contains("(Marcha lenta)", pdf);
            Assert.DoesNotContain("(Freada brusca)", pdf);
            var filtros = Banco.Filtros("empresas", Empresa, "lista", "tiporelatorio", "sintetico", "igual");
            var xlsx = TelemetriaDados.Texto(new ConvocacoesController().ExportExcel(mysql: Banco.MySql, filtros: filtros), false);
            Assert.StartsWith("Motorista|Convocações|Primeira|Última\nAna|2|", xlsx);
        }

        [Fact]
        public void ResultadoGCEPT_classifica_por_periodo_com_desempate()
        {
            var r = new ResultadoGCEPTController().GetData(mysql: Banco.MySql, Empresas: Empresa);
            Assert.Equal(new[]
            {
                "Março/2026|1|Bruno|200,0|1|4|98,0", "Março/2026|2|Ana|200,0|2|4|98,0", "Março/2026|3|Carla|50,0|1|5|90,0", "Abril/2026|1|Ana|100,0|0|0|100,0",
            }, TelemetriaDados.Parcial(r));
        }

        [Fact]
        public void ResultadoGCEPT_filtros_no_firebird_e_exportacoes()
        {
            var r = new ResultadoGCEPTController().GetData(firebird: Banco.Firebird, Empresas: Empresa, periodos: "100001", kilometragemMinima: "100");
            Assert.Equal(new[] { "Março/2026|1|Bruno|200,0|1|4|98,0", "Março/2026|2|Ana|200,0|2|4|98,0" }, TelemetriaDados.Parcial(r));
            var filtros = Banco.Filtros("empresas", Empresa, "lista", "pontuacaoMinima", "95", "maior");
            Assert.Contains("(Abril/2026)", TelemetriaDados.Texto(new ResultadoGCEPTController().ExportPdf(mysql: Banco.MySql, filtros: filtros), true));
            var xlsx = TelemetriaDados.Texto(new ResultadoGCEPTController().ExportExcel(firebird: Banco.Firebird, filtros: filtros), false).Split('\n');
            Assert.Equal(new[] { "Período|Posição|Motorista|Km|Alarmes|Penalidade|Pontuação", "Março/2026|1|Bruno|200|1|4|98", "Março/2026|2|Ana|200|2|4|98", "Abril/2026|1|Ana|100|0|0|100" }, xlsx);
        }

        [Fact]
        public void Macros_listas_de_veiculos_macros_e_filtros()
        {
            var c = new MacrosController();
            Func<JsonResult, string> json = TelemetriaDados.Json;
            Assert.Equal("[\"ABC1010\",\"XYZ1010\"]", json(c.LoadVeiculos(mysql: Banco.MySql, Empresas: Empresa, operacoes: "100001", dataInicio: "01/03/2026", dataFim: "31/03/2026")));
            Assert.Equal("[\"XYZ1010\"]", json(c.LoadVeiculos(mysql: Banco.MySql, Empresas: Empresa, grupodecontrole: "Grupo A")));
            Assert.Equal("[\"ABC1010\"]", json(c.LoadVeiculos(firebird: Banco.Firebird, Empresas: Empresa, macrosetor: "MS-T")));
            Assert.Equal("[\"ABC1010\"]", json(c.LoadVeiculos(mysql: Banco.MySql, Empresas: Empresa, codigoUsuarioDashboard: 100077)));
            Assert.Equal("[\"Abastecimento T\",\"Inicio de jornada T\"]", json(c.LoadMacros(mysql: Banco.MySql, dataInicio: "02/03/2026", dataFim: "02/03/2026", veiculos: "ABC1010")));
            Assert.Equal("[\"Base Norte\",\"Garagem\"]", json(c.LoadFiltrosMacros(firebird: Banco.Firebird, macros: "Inicio de jornada T")));
        }

        [Fact]
        public void Macros_GetData_e_exportacoes()
        {
            var r = new MacrosController().GetData(mysql: Banco.MySql, dataInicio: "02/03/2026", dataFim: "03/03/2026", macros: "Inicio de jornada T");
            Assert.Equal(new[] { "02/03/2026 08:10|ABC1010|Ana|Inicio de jornada T|Garagem|Saida da garagem", "03/03/2026 07:30|XYZ1010|Bruno|Inicio de jornada T|Base Norte|Saida da base" }, Banco.Linhas(r));
            Assert.Null(Assert.IsType<JsonResult>(new MacrosController().GetData(mysql: Banco.MySql)).Data);
            var filtros = Banco.Filtros("macros", "Abastecimento T", "selecionar");
            Assert.Contains("(50 litros)", TelemetriaDados.Texto(new MacrosController().ExportPdf(firebird: Banco.Firebird, filtros: filtros), true));
            Assert.EndsWith("|ABC1010|Ana|Abastecimento T|Posto 1|50 litros", TelemetriaDados.Texto(new MacrosController().ExportExcel(mysql: Banco.MySql, filtros: filtros), false));
        }
    }
}
