using System;
using System.Collections.Generic;
using System.Globalization;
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
    // The odometer, stop, position and visit rows (company 1111, ids 110000-110999), in MariaDB and Firebird.
    public class HodometroDados
    {
        public const string Empresa = "1111";

        public HodometroDados()
        {
            var comandos = new List<object[]>();
            foreach (var tabela in new[] { "Visitas", "VeiculosUltimaParada" })
                comandos.Add(new object[] { "DELETE FROM " + tabela + " WHERE ID BETWEEN 110000 AND 110999" });
            comandos.Add(Visita(110001, "HOD-1A11", "Garagem Norte", "02/03/2026 08:00"));
            comandos.Add(Visita(110002, "HOD-1A11", "Cliente Sul", "02/03/2026 10:30"));
            comandos.Add(Visita(110003, "HOD-2B22", "Garagem Norte", "03/03/2026 09:15"));
            comandos.Add(Visita(110004, "HOD-1A11", "Garagem Norte", "05/03/2026 17:45"));
            comandos.Add(Visita(110005, "HOD-2B22", "Cliente Sul", "02/04/2026 09:00"));
            comandos.Add(new object[] { "INSERT INTO VeiculosUltimaParada (ID, CODIGO_EMPRESA, VEICULO, DATA_PARADA, ENDERECO) VALUES (110101, 1111, 'HOD-1A11', @p0, 'Praça da Sé - Sé, São Paulo - SP')", Data("05/03/2026 18:10") });
            comandos.Add(new object[] { "INSERT INTO VeiculosUltimaParada (ID, CODIGO_EMPRESA, VEICULO, DATA_PARADA, ENDERECO) VALUES (110102, 1111, 'HOD-2B22', @p0, 'Avenida Paulista, 1578 - Bela Vista, São Paulo - SP')", Data("04/03/2026 12:00") });
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco), comandos.ToArray());
        }

        public static DateTime Data(string texto)
        {
            return DateTime.ParseExact(texto, new[] { "dd/MM/yyyy HH:mm", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        private static object[] Visita(int id, string veiculo, string ponto, string chegada)
        {
            return new object[] { "INSERT INTO Visitas (ID, CODIGO_EMPRESA, VEICULO, PONTO, CHEGADA) VALUES (@p0, 1111, @p1, @p2, @p3)", id, veiculo, ponto, Data(chegada) };
        }
    }

    [CollectionDefinition("Hodometro")]
    public class HodometroColecao : ICollectionFixture<HodometroDados> { }

    [Collection("Hodometro")]
    public class HodometroTests
    {
        private static readonly string Marco = Banco.Filtros("data", "01/03/2026\",\"valor2\":\"31/03/2026", "entre");

        private static string Conexao(string banco, string qual)
        {
            return banco != qual ? "" : qual == "mysql" ? Banco.MySql : Banco.Firebird;
        }

        // The index of a widget report (Visitas, VisitasVeiculo, UltimaParada) as a dashboard asks for it.
        private static ActionResult Widget(string relatorio, string banco, string filtros, string id = "")
        {
            string fb = Conexao(banco, "firebird"), my = Conexao(banco, "mysql");
            if (relatorio == "Visitas") return new VisitasController().Index(id, 900, 400, fb, my, filtros, HodometroDados.Empresa);
            if (relatorio == "VisitasVeiculo") return new VisitasVeiculoController().Index(id, 900, 400, fb, my, filtros, HodometroDados.Empresa);
            return new UltimaParadaController().Index(id, 900, 400, fb, my, filtros, Empresas: HodometroDados.Empresa);
        }

        private static JsonResult Exportar(string relatorio, bool pdf, string filtros)
        {
            string e = HodometroDados.Empresa;
            switch (relatorio)
            {
                case "Visitas": return pdf ? new VisitasController().ExportPdf("", Banco.MySql, filtros, e) : new VisitasController().ExportExcel("", Banco.MySql, filtros, e);
                case "VisitasVeiculo": return pdf ? new VisitasVeiculoController().ExportPdf(Banco.Firebird, "", filtros, e) : new VisitasVeiculoController().ExportExcel(Banco.Firebird, "", filtros, e);
                default: return pdf ? new UltimaParadaController().ExportPdf("", "", filtros, e) : new UltimaParadaController().ExportExcel("", "", filtros, e);
            }
        }

        private static string TextoPdf(JsonResult r)
        {
            var pdf = new PdfReader(Convert.FromBase64String((string)r.Data));
            return Encoding.GetEncoding("ISO-8859-1").GetString(pdf.GetPageContent(1));
        }

        // The workbook's rows, the first being the column titles; each row's first two cells.
        private static string[] LinhasExcel(JsonResult r)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String((string)r.Data)))
                return MiniExcel.Query(ms).Cast<IDictionary<string, object>>().Select(l => string.Join("|", l.Values.Take(2))).ToArray();
        }

        [Theory]
        [InlineData("Visitas", "mysql", "Cliente Sul|1|1|02/03/2026 10:30|02/03/2026 10:30", "Garagem Norte|3|2|02/03/2026 08:00|05/03/2026 17:45")]
        [InlineData("VisitasVeiculo", "firebird", "HOD-1A11|3|2|02/03/2026 08:00|05/03/2026 17:45", "HOD-2B22|1|1|03/03/2026 09:15|03/03/2026 09:15")]
        [InlineData("UltimaParada", "entity", "HOD-1A11|05/03/2026 18:10|Praça da Sé - Sé, São Paulo - SP", "HOD-2B22|04/03/2026 12:00|Avenida Paulista, 1578 - Bela Vista, São Paulo - SP")]
        public void Widget_mostra_o_relatorio_do_periodo(string relatorio, string banco, string linha1, string linha2)
        {
            Assert.Equal(new[] { linha1, linha2 }, Banco.Linhas(Widget(relatorio, banco, Marco)));
        }

        [Theory]
        [InlineData("Visitas", "pontos")]
        [InlineData("VisitasVeiculo", "veiculos")]
        [InlineData("UltimaParada", "veiculos")]
        public void Widget_com_id_descreve_o_filtro_e_sem_valores_responde_vazio(string relatorio, string campo)
        {
            var json = new JavaScriptSerializer().Serialize(Assert.IsType<JsonResult>(Widget(relatorio, "mysql", "", "1")).Data);
            Assert.Contains("\"campo\":\"" + campo + "\"", json);
            Assert.Null(Assert.IsType<JsonResult>(Widget(relatorio, "mysql", Banco.Filtros("data", "", "entre"))).Data);
        }

        [Theory]
        [InlineData("Visitas", "Ponto|Visitas", "Garagem Norte|3")]
        [InlineData("VisitasVeiculo", "Veículo|Visitas", "HOD-2B22|1")]
        [InlineData("UltimaParada", "Veículo|Última parada", "HOD-2B22|")]
        public void Widget_exporta_pdf_e_excel(string relatorio, string titulos, string linha)
        {
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            Assert.Contains("(" + linha.Split('|')[0] + ")", TextoPdf(Exportar(relatorio, true, Marco)));
            var excel = LinhasExcel(Exportar(relatorio, false, Marco));
            Assert.Equal(titulos, excel[0]);
            Assert.Contains(excel, l => l.StartsWith(linha));
        }
    }
}
