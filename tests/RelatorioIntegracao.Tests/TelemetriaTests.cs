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
        public void Index_mostra_os_parametros_ou_json_vazio_com_id(string relatorio)
        {
            Func<string, ActionResult> index;
            switch (relatorio)
            {
                case "TelemetriaPorMinuto": index = id => new TelemetriaPorMinutoController().Index(id: id, firebird: Banco.Firebird, Empresas: Empresa); break;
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
    }
}
