/*
 * Integration tests for the fuel reports on MariaDB and Firebird. CombustivelDados puts
 * consumption and refuelling rows for company 1212 in both databases, once for the Combustivel
 * collection. Consumo, RankingConsumo and ControleEnvioConsumo are Params reports: their Index
 * shows the parameter form and their GetData answers a partial view of rows. ControleAbastecimento
 * is a widget filtered by filtros text. Each test compares pt-BR row text, JSON lists or export
 * contents through Banco and CombustivelDados.Json.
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
    // The fuel rows (company 1212, ids 120000-120999), put in MariaDB and Firebird once for all Combustivel tests.
    public class CombustivelDados
    {
        public CombustivelDados()
        {
            // Rows 120001 to 120004 are trucks in March, while 120005 is a bus in April. March
            // truck queries therefore leave 120005 out, and the April and Onibus tests find it.
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco),
                    new object[] { "DELETE FROM ConsumoVeiculos WHERE ID BETWEEN 120000 AND 120999" },
                    new object[] { "DELETE FROM Abastecimentos WHERE ID BETWEEN 120000 AND 120999" },
                    Consumo(120001, "Caminhao", "Coleta", "Compactador", "ABC1212", "Ana", "02/03/2026 08:00", 2, 120, 1500, 40, 20, 2, -5),
                    Consumo(120002, "Caminhao", "Coleta", "Compactador", "ABC1212", "Ana", "03/03/2026 14:00", 3, 60, 1800, 30, 10, 3, 10),
                    Consumo(120003, "Caminhao", "Coleta", "Compactador", "DEF1212", "Bruno", "02/03/2026 09:00", 2, 90, 1200, 50, 20, 2.5m, 0),
                    Consumo(120004, "Caminhao", "Varricao", "Basculante", "XYZ1212", "Carla", "04/03/2026 07:00", 4, 60, 1000, 25, 5, 5, 20),
                    Consumo(120005, "Onibus", "Transporte", "Urbano", "BUS1212", "Davi", "06/04/2026 10:00", 2, 60, 1400, 60, 30, 2, -10),
                    Abastecimento(120101, "ABC1212", "Ana", "01/03/2026 07:00", "Diesel", 100, 10000),
                    Abastecimento(120102, "ABC1212", "Ana", "05/03/2026 07:30", "Diesel", 50, 10150),
                    Abastecimento(120103, "XYZ1212", "Carla", "02/03/2026 18:00", "Diesel S10", 40, 5000),
                    Abastecimento(120104, "XYZ1212", "Carla", "06/03/2026 18:00", "Diesel S10", 20, 5100));
        }

        /// <summary>
        /// ParseExact with the invariant culture accepts only the dd/MM/yyyy HH:mm form and throws
        /// FormatException on any other.
        /// </summary>
        private static DateTime D(string data)
        {
            return DateTime.ParseExact(data, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// HORA is the time part of the same text, "08:00" from "02/03/2026 08:00". DIA_SEMANA,
        /// MEDIA and VARIACAO are stored as given, not derived from the other values.
        /// </summary>
        private static object[] Consumo(int id, string tipo, string agrupamento, string subtipo, string veiculo, string motorista, string data, int dia,
            int minutos, int rpm, decimal km, decimal litros, decimal media, decimal variacao)
        {
            return new object[] { "INSERT INTO ConsumoVeiculos (ID, CODIGO_EMPRESA, TIPO, AGRUPAMENTO, SUBTIPO, VEICULO, MOTORISTA, DATA_HORA, HORA, DIA_SEMANA, MINUTOS, RPM_MEDIO, KM, LITROS, MEDIA, VARIACAO) " +
                "VALUES (@p0, 1212, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                id, tipo, agrupamento, subtipo, veiculo, motorista, D(data), data.Substring(11), dia, minutos, rpm, km, litros, media, variacao };
        }

        private static object[] Abastecimento(int id, string veiculo, string motorista, string data, string combustivel, decimal litros, decimal hodometro)
        {
            return new object[] { "INSERT INTO Abastecimentos (ID, CODIGO_EMPRESA, VEICULO, MOTORISTA, DATA_ABASTECIMENTO, COMBUSTIVEL, LITROS, HODOMETRO) VALUES (@p0, 1212, @p1, @p2, @p3, @p4, @p5, @p6)",
                id, veiculo, motorista, D(data), combustivel, litros, hodometro };
        }

        /// <summary>
        /// Serializes an action's Data so JSON answers can be compared as strings.
        /// </summary>
        public static string Json(JsonResult r)
        {
            return new JavaScriptSerializer().Serialize(r.Data);
        }
    }

    [CollectionDefinition("Combustivel")]
    public class CombustivelColecao : ICollectionFixture<CombustivelDados> { }

    [Collection("Combustivel")]
    public class CombustivelTests
    {
        private const string Empresa = "1212";

        // Each Params report's Index: the Params page, under the report's own title, that posts to its GetData.
        [Theory]
        [InlineData("Consumo", "RPM x Tempo")]
        [InlineData("RankingConsumo", "Ranking de Consumo")]
        [InlineData("ControleEnvioConsumo", "Controle de Envio de Consumo")]
        public void Index_mostra_os_parametros(string relatorio, string titulo)
        {
            var r = relatorio == "Consumo" ? new ConsumoController().Index(mysql: Banco.MySql, Empresas: Empresa)
                : relatorio == "RankingConsumo" ? new RankingConsumoController().Index(firebird: Banco.Firebird, Empresas: Empresa)
                : new ControleEnvioConsumoController().Index(mysql: Banco.MySql, Empresas: Empresa);
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(Assert.IsType<ViewResult>(r).Model);
            Assert.Equal("Params", ((ViewResult)r).ViewName);
            // ViewAddressData is where the Params form posts, which is the report's own GetData.
            Assert.EndsWith(relatorio + "/GetData", (string)vm.dados["ViewAddressData"]);
            Assert.Contains("datainicio", vm.Parametros);
            Assert.Equal(titulo, vm.Title);
        }

        [Fact]
        public void Consumo_GetData_por_veiculo()
        {
            var r = new ConsumoController().GetData(width: 900, mysql: Banco.MySql, Empresas: Empresa, tipo: "Caminhao", datainicio: "01/03/2026", datafim: "31/03/2026");
            // ABC1212's rows 120001 and 120002 merge into one. 120 plus 60 minutes gives 180. RPM
            // weighted by minutes is (1500 x 120 + 1800 x 60) / 180 = 1600. 70 km over 30 litres
            // gives 2,33. Variation is the plain mean of -5 and 10, which is 2,5.
            Assert.Equal(new[]
            {
                "Coleta|Compactador|ABC1212|180|1600|70,0|30,00|2,33|2,5", "Coleta|Compactador|DEF1212|90|1200|50,0|20,00|2,50|0,0",
                "Varricao|Basculante|XYZ1212|60|1000|25,0|5,00|5,00|20,0",
            }, Banco.Parcial(r));
        }

        // Month, hours, weekday, vehicles and the mean and variation thresholds (written pt-BR, as on the server) restrict the rows.
        [Fact]
        public void Consumo_GetData_filtros_no_Firebird()
        {
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            // Both rows 120001 and 120003 fall on weekday 2 in March between 08:00 and 12:00.
            // ABC1212's 120001 has mean 2, which is not above 2.4, so only DEF1212's 120003
            // remains.
            var r = new ConsumoController().GetData(width: 900, firebird: Banco.Firebird, Empresas: Empresa, datainicio: "03/2026", tipodata: "mes",
                horainicio: "08:00", horafim: "12:00", diaSemana: "2", subtipo2: "ABC1212,DEF1212", media: 2.4f, tpMedia: "maior", variacao: -1);
            Assert.Equal(new[] { "Coleta|Compactador|DEF1212|90|1200|50,0|20,00|2,50|0,0" }, Banco.Parcial(r));
        }

        [Fact]
        public void Consumo_listas_de_agrupamentos_subtipos_e_veiculos()
        {
            var c = new ConsumoController();
            Assert.Equal("[\"Coleta\",\"Varricao\"]", CombustivelDados.Json(c.LoadAgrupamento(mysql: Banco.MySql, Empresas: Empresa, tipo: "Caminhao")));
            Assert.Equal("[\"Compactador\"]", CombustivelDados.Json(c.LoadSubTipo(firebird: Banco.Firebird, Empresas: Empresa, agrupamento: "Coleta")));
            // Vehicle lists take several subtypes joined by commas: Basculante and Urbano give
            // XYZ1212 and BUS1212.
            Assert.Equal("[\"BUS1212\",\"XYZ1212\"]", CombustivelDados.Json(c.LoadSubTipoVeiculos(mysql: Banco.MySql, Empresas: Empresa, subtipo: "Basculante,Urbano")));
        }

        [Fact]
        public void Consumo_exporta_pdf_e_excel()
        {
            var pdf = Banco.Texto(new ConsumoController().ExportPdf(mysql: Banco.MySql, Empresas: Empresa, subtipo1: "Basculante"), true);
            Assert.Contains("(XYZ1212)", pdf);
            Assert.DoesNotContain("(ABC1212)", pdf);
            var xlsx = Banco.Texto(new ConsumoController().ExportExcel(mysql: Banco.MySql, Empresas: Empresa, agrupamento: "Transporte"), false);
            // The workbook keeps raw numbers such as 60 and -10, without the pt-BR decimal
            // formatting used on the page.
            Assert.Equal("Agrupamento|Subtipo|Veículo|Tempo (min)|RPM médio|Km|Litros|Média (km/l)|Variação (%)\nTransporte|Urbano|BUS1212|60|1400|60|30|2|-10", xlsx);
        }

        [Fact]
        public void RankingConsumo_GetData_listas_e_pdf()
        {
            var c = new RankingConsumoController();
            var r = c.GetData(width: 900, mysql: Banco.MySql, Empresas: Empresa, datainicio: "01/03/2026", datafim: "31/03/2026");
            // The ranking orders vehicles by mean, descending (5,00, then 2,50, then 2,33), and
            // numbers them from 1.
            Assert.Equal(new[] { "1|XYZ1212|Basculante|25,0|5,00|5,00", "2|DEF1212|Compactador|50,0|20,00|2,50", "3|ABC1212|Compactador|70,0|30,00|2,33" }, Banco.Parcial(r));
            Assert.Equal("[\"Basculante\",\"Compactador\"]", CombustivelDados.Json(c.LoadSubTipo1(firebird: Banco.Firebird, Empresas: Empresa, tipo: "Caminhao")));
            Assert.Equal("[\"ABC1212\",\"DEF1212\"]", CombustivelDados.Json(c.LoadSubTipo2(mysql: Banco.MySql, Empresas: Empresa, subtipo: "Compactador")));
            var pdf = Banco.Texto(c.ExportPdf(mysql: Banco.MySql, Empresas: Empresa, tipo: "Onibus"), true);
            Assert.Contains("(Ranking de Consumo)", pdf);
            Assert.Contains("(BUS1212)", pdf);
        }

        [Fact]
        public void ControleAbastecimento_km_por_litro_desde_o_anterior()
        {
            var r = new ControleAbastecimentoController().Index(width: 900, mysql: Banco.MySql, Empresas: Empresa, filtros: Banco.Filtros("veiculos", "ABC1212", "lista"));
            // Km and km per litre are worked out from the vehicle's previous fill. The first fill
            // has none, so both are empty. The second drove 10150 - 10000 = 150 km on its 50
            // litres, which gives 3,00.
            Assert.Equal(new[] { "01/03/2026 07:00|ABC1212|Ana|Diesel|100,00|10000,0||", "05/03/2026 07:30|ABC1212|Ana|Diesel|50,00|10150,0|150,0|3,00" }, Banco.Linhas(r));
            // Filtering from 03/03 drops the first fill, but the second is still measured against
            // it and shows 150,0.
            r = new ControleAbastecimentoController().Index(width: 900, firebird: Banco.Firebird, Empresas: Empresa, filtros: Banco.Filtros("data", "03/03/2026", "entre", "veiculos", "ABC1212", "lista"));
            Assert.Equal(new[] { "05/03/2026 07:30|ABC1212|Ana|Diesel|50,00|10150,0|150,0|3,00" }, Banco.Linhas(r));
        }

        // Without a filter value the widget answers the empty JSON; with an id, the description of its filter.
        [Fact]
        public void ControleAbastecimento_sem_filtro_e_com_id()
        {
            Assert.Null(Assert.IsType<JsonResult>(new ControleAbastecimentoController().Index(firebird: Banco.Firebird, Empresas: Empresa)).Data);
            var r = Assert.IsType<JsonResult>(new ControleAbastecimentoController().Index(id: "1", Empresas: Empresa));
            Assert.Contains("{\"campo\":\"combustivel\",\"tipo\":\"lista\",\"descricao\":\"Combustível\"}", CombustivelDados.Json(r));
        }

        [Fact]
        public void ControleAbastecimento_exporta_pdf_e_excel()
        {
            var pdf = Banco.Texto(new ControleAbastecimentoController().ExportPdf(firebird: Banco.Firebird, Empresas: Empresa, filtros: Banco.Filtros("combustivel", "Diesel S10", "lista")), true);
            Assert.Contains("(XYZ1212)", pdf);
            Assert.DoesNotContain("(ABC1212)", pdf);
            var xlsx = Banco.Texto(new ControleAbastecimentoController().ExportExcel(mysql: Banco.MySql, Empresas: Empresa, filtros: Banco.Filtros("motoristas", "Carla", "lista")), false);
            // Carla's second fill drove 5100 - 5000 = 100 km on 20 litres, which gives 5.
            Assert.EndsWith("|XYZ1212|Carla|Diesel S10|20|5100|100|5", xlsx);
        }

        [Fact]
        public void ControleEnvioConsumo_GetData_por_dia_e_veiculo()
        {
            var r = new ControleEnvioConsumoController().GetData(width: 900, firebird: Banco.Firebird, Empresas: Empresa, datainicio: "02/03/2026", datafim: "03/03/2026");
            // Rows are grouped by day and vehicle between 02/03 and 03/03: 120001, 120003 and
            // 120002, with 120004 on 04/03 left out.
            Assert.Equal(new[] { "02/03/2026|ABC1212|1|40,0|20,00|2,00", "02/03/2026|DEF1212|1|50,0|20,00|2,50", "03/03/2026|ABC1212|1|30,0|10,00|3,00" }, Banco.Parcial(r));
        }

        // ExportJSon answers only for the key ControleConsumo.
        [Fact]
        public void ControleEnvioConsumo_ExportJSon_e_pdf()
        {
            var c = new ControleEnvioConsumoController();
            // From 05/04 only 120005 remains; it is dated 06/04 and written as an ISO date.
            var json = CombustivelDados.Json(c.ExportJSon(mysql: Banco.MySql, Empresas: Empresa, datainicio: "05/04/2026", chave: "ControleConsumo"));
            Assert.StartsWith("[{\"data\":\"2026-04-06\",\"veiculo\":\"BUS1212\",\"registros\":1,", json);
            Assert.Null(c.ExportJSon(mysql: Banco.MySql, Empresas: Empresa, chave: "outra"));
            Assert.Contains("(BUS1212)", Banco.Texto(c.ExportPdf(mysql: Banco.MySql, Empresas: Empresa, datainicio: "06/04/2026"), true));
        }

        // The Params page's Excel button sends the form: its connection, company and the period filled in.
        [Fact]
        public void Params_Excel_envia_o_formulario()
        {
            var pagina = Banco.Pagina("Consumo?width=900&Empresas=" + Empresa + Banco.Conexao("mysql"));
            // Link finds the button whose text is ViewAddressExcel, then appends the form's hidden
            // fields followed by the given type and period. Exportacao decodes the workbook that
            // the server answers.
            var xlsx = Banco.Exportacao(pagina, "ViewAddressExcel", false, "&tipo=Caminhao&datainicio=01/03/2026&datafim=31/03/2026");
            Assert.Contains("|ABC1212|", xlsx);
        }
    }
}
