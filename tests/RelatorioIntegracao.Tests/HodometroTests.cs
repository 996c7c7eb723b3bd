/*
 * Checks the odometer, stop, visit and last-stop reports against rows seeded in MariaDB and
 * Firebird. HodometroDados writes those rows once for the Hodometro collection. Each test then
 * calls a controller action directly, or fetches a page through Banco, and compares the rendered
 * rows, JSON payloads, PDF text or Excel cells with values worked out from the seed. The private
 * helpers map a report name to its controller and its database, and Dados also checks that a
 * GetData page keeps the title of the Params page leading to it. Expected numbers use Brazilian
 * formatting: a dot for thousands, a comma for decimals.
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
    // The odometer, stop, position and visit rows (company 1111, ids 110000-110999), in MariaDB and Firebird.
    public class HodometroDados
    {
        /// <summary>
        /// Every insert writes this code as CODIGO_EMPRESA, and the helpers pass it as Empresas, so
        /// the reports see only these rows.
        /// </summary>
        public const string Empresa = "1111";

        public HodometroDados()
        {
            var comandos = new List<object[]>();
            // The deletes come first and cover the whole id range, so a rerun starts from the same
            // rows instead of adding a second copy of them.
            foreach (var tabela in new[] { "Visitas", "VeiculosUltimaParada", "HistoricoPosicoes", "HodometroMensal", "PontosParada" })
                comandos.Add(new object[] { "DELETE FROM " + tabela + " WHERE ID BETWEEN 110000 AND 110999" });
            // Within the Marco period, Garagem Norte gets three visits from two vehicles. Cliente
            // Sul gets one, because HOD-2B22's visit there falls in the following month. HOD-1A11
            // visits two distinct points three times; these are the counts the Visitas and
            // VisitasVeiculo widgets expect.
            comandos.Add(Visita(110001, "HOD-1A11", "Garagem Norte", "02/03/2026 08:00"));
            comandos.Add(Visita(110002, "HOD-1A11", "Cliente Sul", "02/03/2026 10:30"));
            comandos.Add(Visita(110003, "HOD-2B22", "Garagem Norte", "03/03/2026 09:15"));
            comandos.Add(Visita(110004, "HOD-1A11", "Garagem Norte", "05/03/2026 17:45"));
            comandos.Add(Visita(110005, "HOD-2B22", "Cliente Sul", "02/04/2026 09:00"));
            comandos.Add(new object[] { "INSERT INTO VeiculosUltimaParada (ID, CODIGO_EMPRESA, VEICULO, DATA_PARADA, ENDERECO) VALUES (110101, 1111, 'HOD-1A11', @p0, 'Praça da Sé - Sé, São Paulo - SP')", Data("05/03/2026 18:10") });
            comandos.Add(new object[] { "INSERT INTO VeiculosUltimaParada (ID, CODIGO_EMPRESA, VEICULO, DATA_PARADA, ENDERECO) VALUES (110102, 1111, 'HOD-2B22', @p0, 'Avenida Paulista, 1578 - Bela Vista, São Paulo - SP')", Data("04/03/2026 12:00") });
            // On HOD-1A11's first day the odometer runs from 1000 to 1020 (20 km), while DISTANCIA
            // adds up to 0 + 11.5 + 8.3 = 19.8. Coordinates are integers in millionths of a
            // degree, so -23550300 is shown as -23,550300.
            comandos.Add(Posicao(110201, "HOD-1A11", "02/03/2026 08:00", -23550300, -46633900, 0, 1000, 0));
            comandos.Add(Posicao(110202, "HOD-1A11", "02/03/2026 09:00", -23561400, -46655900, 40, 1012, 11.5m));
            comandos.Add(Posicao(110203, "HOD-1A11", "02/03/2026 10:00", -23548000, -46629600, 30, 1020, 8.3m));
            comandos.Add(Posicao(110204, "HOD-1A11", "03/03/2026 08:00", -23550300, -46633900, 0, 1020, 0));
            comandos.Add(Posicao(110205, "HOD-1A11", "03/03/2026 09:00", -23534700, -46635000, 35, 1030, 10));
            comandos.Add(Posicao(110206, "HOD-2B22", "02/03/2026 08:30", -23534700, -46635000, 0, 500, 0));
            comandos.Add(Posicao(110207, "HOD-2B22", "02/03/2026 11:00", -23516300, -46625000, 50, 525, 25));
            // HOD-3C33 has positions but no visits, stops or monthly rows. As a Coleta truck whose
            // macrosetor comes out as Sul, it is the only match for the Caminhão, G1, Sul vehicle
            // list, and it adds 10 km of odometer and 10.6 km of distance to Coleta's grouped
            // totals.
            comandos.Add(Posicao(110208, "HOD-3C33", "02/03/2026 09:00", -23626700, -46655400, 0, 300, 0));
            comandos.Add(Posicao(110209, "HOD-3C33", "02/03/2026 12:00", -23550300, -46633900, 20, 310, 10.6m));
            // A month's km is final minus initial, and km per day divides that by DIAS_USO: 1450 -
            // 1000 = 450 over 20 days gives 22.5. The earlier-month row is the only one
            // LoadVeiculos finds for that month, and the month filter keeps it out of
            // ResumoHodometro's rows.
            comandos.Add(Mensal(110301, "HOD-1A11", "01/03/2026", 1000, 1450, 20));
            comandos.Add(Mensal(110302, "HOD-2B22", "01/03/2026", 500, 800, 12));
            comandos.Add(Mensal(110303, "HOD-1A11", "01/02/2026", 700, 1000, 15));
            // The third stop lies after the window the tests usually ask for. It shows up only
            // when the end date is left empty or that day alone is asked, and its coordinates are
            // the ones GetAddress resolves for it.
            comandos.Add(Parada(110401, "HOD-1A11", "Garagem Norte", "02/03/2026 08:00", -23550300, -46633900));
            comandos.Add(Parada(110402, "HOD-2B22", "Cliente Sul", "02/03/2026 11:00", -23561400, -46655900));
            comandos.Add(Parada(110403, "HOD-1A11", "Cliente Sul", "06/03/2026 14:00", -22903000, -43174000));
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco), comandos.ToArray());
        }

        public static DateTime Data(string texto)
        {
            // Takes a day with a time or a day alone, day first, parsed with the invariant culture
            // so that a thread culture set by a test doesn't change it. Any other shape throws
            // FormatException.
            return DateTime.ParseExact(texto, new[] { "dd/MM/yyyy HH:mm", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        // HOD-1A11 and HOD-3C33 are trucks of the Coleta operation, HOD-2B22 a van of Entrega.
        private static object[] Posicao(int id, string veiculo, string dataHora, int latitude, int longitude, int velocidade, decimal hodometro, decimal distancia)
        {
            bool van = veiculo == "HOD-2B22";
            // Type and operation follow the vehicle: only HOD-2B22 is Van/Entrega, and only
            // HOD-1A11 gets macrosetor Norte. Every position has control group G1, the group the
            // vehicle-list test filters on.
            return new object[] { "INSERT INTO HistoricoPosicoes (ID, CODIGO_EMPRESA, VEICULO, TIPO_VEICULO, OPERACAO, GRUPO_CONTROLE, MACROSETOR, DATA_HORA, LATITUDE, LONGITUDE, VELOCIDADE, HODOMETRO, DISTANCIA) VALUES (@p0, 1111, @p1, @p2, @p3, 'G1', @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                id, veiculo, van ? "Van" : "Caminhão", van ? "Entrega" : "Coleta", veiculo == "HOD-1A11" ? "Norte" : "Sul", Data(dataHora), latitude, longitude, velocidade, hodometro, distancia };
        }

        private static object[] Parada(int id, string veiculo, string referencia, string chegada, int latitude, int longitude)
        {
            bool van = veiculo == "HOD-2B22";
            // SAIDA is always thirty minutes after CHEGADA, which is why the expected stop rows
            // leave at half past the hour they arrive.
            return new object[] { "INSERT INTO PontosParada (ID, CODIGO_EMPRESA, VEICULO, TIPO_VEICULO, OPERACAO, REFERENCIA, CHEGADA, SAIDA, LATITUDE, LONGITUDE) VALUES (@p0, 1111, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                id, veiculo, van ? "Van" : "Caminhão", van ? "Entrega" : "Coleta", referencia, Data(chegada), Data(chegada).AddMinutes(30), latitude, longitude };
        }

        private static object[] Mensal(int id, string veiculo, string mes, decimal inicial, decimal final, int dias)
        {
            // MES gets the first day of the month at midnight, as parsed from the day-only text.
            return new object[] { "INSERT INTO HodometroMensal (ID, CODIGO_EMPRESA, VEICULO, MES, HODOMETRO_INICIAL, HODOMETRO_FINAL, DIAS_USO) VALUES (@p0, 1111, @p1, @p2, @p3, @p4, @p5)", id, veiculo, Data(mes), inicial, final, dias };
        }

        private static object[] Visita(int id, string veiculo, string ponto, string chegada)
        {
            return new object[] { "INSERT INTO Visitas (ID, CODIGO_EMPRESA, VEICULO, PONTO, CHEGADA) VALUES (@p0, 1111, @p1, @p2, @p3)", id, veiculo, ponto, Data(chegada) };
        }
    }

    /// <summary>
    /// xUnit creates HodometroDados once, before the first test in this collection, and doesn't run
    /// the collection's tests in parallel with each other, so all of them read the same seeded
    /// rows.
    /// </summary>
    [CollectionDefinition("Hodometro")]
    public class HodometroColecao : ICollectionFixture<HodometroDados> { }

    [Collection("Hodometro")]
    public class HodometroTests
    {
        /// <summary>
        /// An "entre" data filter for the month. The value closes its quoted text and adds a
        /// "valor2" part, so this one string carries both the start day and the end day of the
        /// period.
        /// </summary>
        private static readonly string Marco = Banco.Filtros("data", "01/03/2026\",\"valor2\":\"31/03/2026", "entre");

        private static string Conexao(string banco, string qual)
        {
            // Returns the connection string only when the database under test is the one asked
            // for, otherwise "". A name such as "entity" matches neither, so the controller gets
            // no connection string at all.
            return banco != qual ? "" : qual == "mysql" ? Banco.MySql : Banco.Firebird;
        }

        // The index of a widget report (Visitas, VisitasVeiculo, UltimaParada) as a dashboard asks for it.
        private static ActionResult Widget(string relatorio, string banco, string filtros, string id = "")
        {
            // Both connection strings are passed, and at most one of them is non-empty.
            string fb = Conexao(banco, "firebird"), my = Conexao(banco, "mysql");
            if (relatorio == "Visitas") return new VisitasController().Index(id, 900, 400, fb, my, filtros, HodometroDados.Empresa);
            if (relatorio == "VisitasVeiculo") return new VisitasVeiculoController().Index(id, 900, 400, fb, my, filtros, HodometroDados.Empresa);
            return new UltimaParadaController().Index(id, 900, 400, fb, my, filtros, Empresas: HodometroDados.Empresa);
        }

        /// <summary>
        /// The PDF and the Excel file of a report are often taken from different databases
        /// (HistoricoxHodometro's PDF from MySQL, its Excel from Firebird), so one case covers
        /// both. Only Visitas, VisitasVeiculo and the default UltimaParada use filtros; the others
        /// get fixed days, a month, or a vehicle list.
        /// </summary>
        private static JsonResult Exportar(string relatorio, bool pdf, string filtros)
        {
            string e = HodometroDados.Empresa;
            switch (relatorio)
            {
                case "Visitas": return pdf ? new VisitasController().ExportPdf("", Banco.MySql, filtros, e) : new VisitasController().ExportExcel("", Banco.MySql, filtros, e);
                case "VisitasVeiculo": return pdf ? new VisitasVeiculoController().ExportPdf(Banco.Firebird, "", filtros, e) : new VisitasVeiculoController().ExportExcel(Banco.Firebird, "", filtros, e);
                case "HistoricoxHodometro": return pdf ? new HistoricoxHodometroController().ExportPdf("", Banco.MySql, "", e, "02/03/2026", "04/03/2026") : new HistoricoxHodometroController().ExportExcel(Banco.Firebird, "", "", e, "02/03/2026", "04/03/2026");
                case "HistoricoxHodometroAgrupado": return pdf ? new HistoricoxHodometroAgrupadoController().ExportPdf(Banco.Firebird, "", "", e) : new HistoricoxHodometroAgrupadoController().ExportExcel("", Banco.MySql, "", e);
                case "ResumoHodometro": return pdf ? new ResumoHodometroController().ExportPdf("", Banco.MySql, "03/2026", e) : new ResumoHodometroController().ExportExcel("", Banco.MySql, Empresas: e, data: "03/2026");
                case "PontosDeParada": return pdf ? new PontosDeParadaController().ExportPdf("", Banco.MySql, "", e, "", "02/03/2026", "04/03/2026") : new PontosDeParadaController().ExportExcel(Banco.Firebird, "", "", e, "", "02/03/2026", "04/03/2026");
                // No connection string is given, and the vehicle list holds HOD-2B22 alone, which
                // is why its rows start with that vehicle.
                case "PontosDeHistorico": return pdf ? new PontosDeHistoricoController().ExportPdf("", "", Banco.Filtros("veiculo", "HOD-2B22", "lista"), e) : new PontosDeHistoricoController().ExportExcel("", "", Banco.Filtros("veiculo", "HOD-2B22", "lista"), e);
                default: return pdf ? new UltimaParadaController().ExportPdf("", "", filtros, e) : new UltimaParadaController().ExportExcel("", "", filtros, e);
            }
        }

        // The Params page of a report that asks for its parameters first.
        private static ActionResult Parametros(string relatorio)
        {
            // Any name not listed, including ResumoHodometro, falls to ResumoHodometroController,
            // whose Index needs no connection string.
            switch (relatorio)
            {
                case "HistoricoxHodometro": return new HistoricoxHodometroController().Index(mysql: Banco.MySql);
                case "HistoricoxHodometroAgrupado": return new HistoricoxHodometroAgrupadoController().Index(firebird: Banco.Firebird);
                case "PontosDeParada": return new PontosDeParadaController().Index(mysql: Banco.MySql);
                case "PontosDeHistorico": return new PontosDeHistoricoController().Index(mysql: Banco.MySql);
                default: return new ResumoHodometroController().Index();
            }
        }

        // Its report, from the Params page's GetData, under the Params page's title.
        private static string[] Dados(string relatorio, string banco, string de = "02/03/2026", string ate = "04/03/2026")
        {
            // Every call uses the company 1111 and, except for PontosDeHistorico, the two-day
            // window from the arguments; the empty end day of one test flows into datafim
            // unchanged.
            string fb = Conexao(banco, "firebird"), my = Conexao(banco, "mysql"), e = HodometroDados.Empresa;
            ActionResult r;
            switch (relatorio)
            {
                case "HistoricoxHodometro": r = new HistoricoxHodometroController().GetData("", 900, 400, fb, my, Empresas: e, datainicio: de, datafim: ate, veiculos: "HOD-1A11,HOD-2B22"); break;
                case "PontosDeParada": r = new PontosDeParadaController().GetData("", 900, 400, fb, my, Empresas: e, datainicio: de, datafim: ate, veiculos: "HOD-1A11,HOD-2B22"); break;
                // The window from 08:00 to 09:30 holds only HOD-1A11's first two positions. With
                // georeferenciar set, each row ends with the address found for its coordinates.
                case "PontosDeHistorico": r = new PontosDeHistoricoController().GetData("", 900, 400, Empresas: e, horaInicial: "02/03/2026 08:00", horaFinal: "02/03/2026 09:30", veiculo: "HOD-1A11", georeferenciar: true); break;
                case "HistoricoxHodometroAgrupado": r = new HistoricoxHodometroAgrupadoController().GetData("", 900, 400, fb, my, Empresas: e, datainicio: de, datafim: ate); break;
                default: r = new ResumoHodometroController().GetData("", 900, 400, fb, my, Empresas: e, data: "03/2026"); break;
            }
            // The casts throw InvalidCastException if Index stops returning a ViewResult or
            // GetData a PartialViewResult, so a changed result type fails here before any row is
            // compared.
            Assert.Equal(((IBaseViewModel)((ViewResult)Parametros(relatorio)).Model).Title, ((IBaseViewModel)((PartialViewResult)r).Model).Title);
            return Banco.Parcial(r);
        }

        private static string Lista(JsonResult r)
        {
            // Data must be a sequence of objects; an empty list gives "".
            return string.Join(",", (IEnumerable<object>)r.Data);
        }

        // The workbook's rows, the first being the column titles; each row's first two cells.
        private static string[] LinhasExcel(JsonResult r)
        {
            // With no header row, MiniExcel returns the title row first. Only the first two values
            // of each row are joined with "|".
            using (var ms = new MemoryStream(Convert.FromBase64String((string)r.Data)))
                return MiniExcel.Query(ms).Cast<IDictionary<string, object>>().Select(l => string.Join("|", l.Values.Take(2))).ToArray();
        }

        /// <summary>
        /// Visitas rows hold point, visits, distinct vehicles, first arrival and last arrival.
        /// VisitasVeiculo puts the vehicle first and counts distinct points instead.
        /// </summary>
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
            // With an id, the widget describes its filter as JSON instead of rendering rows;
            // "campo" names the list it filters on.
            var json = new JavaScriptSerializer().Serialize(Assert.IsType<JsonResult>(Widget(relatorio, "mysql", "", "1")).Data);
            Assert.Contains("\"campo\":\"" + campo + "\"", json);
            // An "entre" filter with an empty value makes the widget answer a JsonResult whose
            // Data is null.
            Assert.Null(Assert.IsType<JsonResult>(Widget(relatorio, "mysql", Banco.Filtros("data", "", "entre"))).Data);
        }

        [Theory]
        [InlineData("Visitas", "Ponto|Visitas", "Garagem Norte|3")]
        [InlineData("VisitasVeiculo", "Veículo|Visitas", "HOD-2B22|1")]
        [InlineData("UltimaParada", "Veículo|Última parada", "HOD-2B22|")]
        [InlineData("HistoricoxHodometro", "Veículo|Dia", "HOD-1A11|")]
        [InlineData("HistoricoxHodometroAgrupado", "Operação|Veículos", "Coleta|2")]
        [InlineData("ResumoHodometro", "Veículo|Mês", "HOD-2B22|")]
        [InlineData("PontosDeParada", "Parada|Veículo", "110402|HOD-2B22")]
        [InlineData("PontosDeHistorico", "Veículo|Data/hora", "HOD-2B22|")]
        public void Widget_exporta_pdf_e_excel(string relatorio, string titulos, string linha)
        {
            // Sets the thread culture so that numbers format as 1.000,0. It stays set for later
            // tests on the same thread.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            // The first cell's text is sought in parentheses, the way a PDF content stream writes
            // a literal string, so this only checks that the vehicle, point, operation or stop id
            // is drawn on the page.
            Assert.Contains("(" + linha.Split('|')[0] + ")", Banco.Texto(Exportar(relatorio, true, Marco), true));
            var excel = LinhasExcel(Exportar(relatorio, false, Marco));
            Assert.Equal(titulos, excel[0]);
            // StartsWith means a pattern ending in "|" with nothing after it pins only the first
            // cell, for reports whose second cell is a date or blank.
            Assert.Contains(excel, l => l.StartsWith(linha));
        }
    
        [Theory]
        [InlineData("HistoricoxHodometro", "datainicio,datafim,veiculos")]
        [InlineData("HistoricoxHodometroAgrupado", "datainicio,datafim,veiculos")]
        [InlineData("ResumoHodometro", "data,veiculos")]
        [InlineData("PontosDeParada", "datainicio,datafim,veiculos,referencias")]
        [InlineData("PontosDeHistorico", "horaInicial,horaFinal,veiculo,georeferenciar")]
        public void Index_mostra_os_parametros_que_GetData_recebe(string relatorio, string parametros)
        {
            var view = Assert.IsType<ViewResult>(Parametros(relatorio));
            var vm = (IBaseViewModel)view.Model;
            Assert.Equal("Params", view.ViewName);
            // The names must match GetData's parameters in order, because the Params form posts
            // them to that action.
            Assert.Equal(parametros, string.Join(",", vm.Parametros));
            Assert.EndsWith(relatorio + "/GetData", (string)vm.dados["ViewAddressData"]);
        }

        [Theory]
        [InlineData("HistoricoxHodometro", "firebird", "HOD-1A11|02/03/2026|1.000,0|1.020,0|20,0|19,8|-1,0", "HOD-1A11|03/03/2026|1.020,0|1.030,0|10,0|10,0|0,0", "HOD-2B22|02/03/2026|500,0|525,0|25,0|25,0|0,0")]
        [InlineData("HistoricoxHodometroAgrupado", "firebird", "Coleta|2|40,0|40,4|1,0", "Entrega|1|25,0|25,0|0,0")]
        [InlineData("ResumoHodometro", "mysql", "HOD-1A11|03/2026|1.000,0|1.450,0|450,0|20|22,5", "HOD-2B22|03/2026|500,0|800,0|300,0|12|25,0")]
        [InlineData("PontosDeParada", "firebird", "110401|HOD-1A11|Garagem Norte|02/03/2026 08:00|02/03/2026 08:30|-23,550300|-46,633900|", "110402|HOD-2B22|Cliente Sul|02/03/2026 11:00|02/03/2026 11:30|-23,561400|-46,655900|")]
        [InlineData("PontosDeHistorico", "entity", "HOD-1A11|02/03/2026 08:00:00|-23,550300|-46,633900|0|1.000,0|Praça da Sé - Sé, São Paulo - SP", "HOD-1A11|02/03/2026 09:00:00|-23,561400|-46,655900|40|1.012,0|Avenida Paulista, 1578 - Bela Vista, São Paulo - SP")]
        public void GetData_mostra_o_relatorio_dos_parametros(string relatorio, string banco, params string[] linhas)
        {
            // The last column is the gap between summed distance and odometer km, as a percentage
            // of the odometer km: (19.8 - 20) / 20 = -1.0. Grouped, Coleta has 30 + 10 = 40 km
            // against 29.8 + 10.6 = 40.4, so +1.0.
            Assert.Equal(linhas, Dados(relatorio, banco));
        }

        [Fact]
        public void Listas_de_veiculos_seguem_o_filtro()
        {
            // Truck type, group G1 and macrosetor Sul leave only HOD-3C33.
            Assert.Equal("HOD-3C33", Lista(new HistoricoxHodometroController().GetVeiculos("", Banco.MySql, "1111", "02/03/2026", "04/03/2026", "Caminhão", "[]", "G1", "Sul")));
            Assert.Equal("HOD-2B22", Lista(new HistoricoxHodometroAgrupadoController().GetVeiculos(Banco.Firebird, "", "1111", operacoes: "[\"Entrega\"]")));
            Assert.Equal("HOD-1A11", Lista(new ResumoHodometroController().LoadVeiculos("", Banco.MySql, "1111", "02/2026")));
            // A connection string naming a database that doesn't exist makes LoadVeiculos return
            // null instead of throwing.
            Assert.Null(new ResumoHodometroController().LoadVeiculos("", "127.0.0.1,naoexiste,root,", "1111", "02/2026"));
            Assert.Equal("HOD-2B22", Lista(new PontosDeParadaController().GetVeiculos("", Banco.MySql, "1111", tipo_veiculo: "Van")));
        }

        // ResumoHodometro's GetData page on Firebird: its Excel and Exportar links export the month and vehicles asked.
        [Fact]
        public void ResumoHodometro_exporta_o_que_a_pagina_mostra()
        {
            // The request asks for HOD-1A11 alone, so the exports must carry the vehicle as well
            // as the month. The Excel cells hold unformatted values, 1000 and not 1.000,0, and the
            // month comes back as a full date and time.
            var pagina = Banco.Pagina("ResumoHodometro/GetData?width=900&Empresas=1111&data=03/2026&veiculos=HOD-1A11&requisicao=EnderecoExterno" + Banco.Conexao("firebird"));
            Assert.Equal("Veículo|Mês|Hodômetro inicial|Hodômetro final|Km rodados|Dias em uso|Km por dia\nHOD-1A11|01/03/2026 00:00:00|1000|1450|450|20|22,5",
                Banco.Exportacao(pagina, "ViewAddressExcel", false));
            Assert.Contains("(HOD-1A11)", Banco.Exportacao(pagina, "Exportar", true));
        }

        [Fact]
        public void GetAddress_responde_o_lugar_mais_proximo_e_a_parada_o_guarda()
        {
            const string rio = "Praça XV de Novembro - Centro, Rio de Janeiro - RJ";
            // The coordinates are 100 millionths off the first seeded position in each axis, and
            // the nearest known place is still returned.
            Assert.Equal("Praça da Sé - Sé, São Paulo - SP", new PontosDeHistoricoController().GetAddress("02/03/2026 08:00", "", "", "-23550400", "-46633800").Data);
            // Given a stop id, GetAddress also stores the address on that stop; the next line
            // reads it back as the last cell of the stop's row.
            Assert.Equal(rio, new PontosDeParadaController().GetAddress("110403", "", Banco.MySql, "-22903000", "-43174000").Data);
            Assert.EndsWith("|" + rio, Dados("PontosDeParada", "mysql", "06/03/2026", "06/03/2026").Single());
        }

        [Fact]
        public void PontosDeHistorico_Index_com_id_responde_vazio()
        {
            Assert.Null(Assert.IsType<JsonResult>(new PontosDeHistoricoController().Index("1")).Data);
        }

        // An end day written without a time counts whole; an end left empty (only the time the controller appends) leaves the period open.
        [Fact]
        public void Periodo_conta_o_ultimo_dia_e_fim_vazio_nao_corta()
        {
            // The end day has no time, yet the day's 09:00 position is counted, so the whole end
            // day is included.
            Assert.Contains("HOD-1A11|03/03/2026|1.020,0|1.030,0|10,0|10,0|0,0", Dados("HistoricoxHodometro", "mysql", "02/03/2026", "03/03/2026"));
            // With an empty end, all three stops are returned, including the one after the usual
            // window.
            Assert.Equal(3, Dados("PontosDeParada", "mysql", "02/03/2026", "").Length);
        }

        // On a Firebird request PontosDeHistorico's Params page opens, with no address its controller lacks.
        [Fact]
        public void PontosDeHistorico_Params_no_Firebird_so_com_acoes_que_existem()
        {
            var pagina = Banco.Pagina("PontosDeHistorico?Empresas=1111" + Banco.Conexao("firebird"));
            Assert.Contains("PontosDeHistorico/GetData", pagina);
            // The page must not link to LoadSubtipo, an action the Params page would otherwise
            // call on a controller that doesn't have it.
            Assert.DoesNotContain("LoadSubtipo", pagina);
        }
    }
}
