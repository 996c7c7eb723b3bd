/*
 * Seeds demands and tasks of one company into both databases through a shared xUnit fixture. The
 * tests drive seven Demandas and Tarefas controllers through their Index and Detalhamento actions,
 * using filter arrays built by Banco.Filtros. Closed rows sit in March and April 2026 and the
 * report tests filter on that span. Open rows are dated relative to the moment the fixture runs,
 * so the real-time reports see them in fixed hour buckets. Two switch helpers map a controller
 * name to its action, and each theory compares the rendered rows with values traced from the
 * seeded data.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    // Demands and tasks of company 1313 (ids 130000-130999), in MariaDB and Firebird: closed ones in March and April 2026,
    // open ones opened minutes and hours ago.
    public class DemandasDados
    {
        public DemandasDados()
        {
            // Taken once, so every open row's age is measured from the same instant; the real-time
            // buckets depend on these offsets.
            var agora = DateTime.Now;
            // Both id ranges are cleared before the inserts so only these rows sit in
            // 130000-130999 of each table.
            foreach (var banco in new[] { "mysql", "firebird" })
                Banco.Executar(Banco.Contexto(banco),
                    new object[] { "DELETE FROM Demandas WHERE ID BETWEEN 130000 AND 130999" },
                    new object[] { "DELETE FROM Tarefas WHERE ID BETWEEN 130000 AND 130999" },
                    Linha("Demandas", 130001, 1, "Manutenção", "Fechada", new DateTime(2026, 3, 2, 8, 0, 0), 4),
                    Linha("Demandas", 130002, 1, "Manutenção", "Fechada", new DateTime(2026, 3, 3, 9, 0, 0), 10),
                    Linha("Demandas", 130003, 2, "Instalação", "Fechada", new DateTime(2026, 3, 9, 10, 0, 0), 24),
                    Linha("Demandas", 130004, 2, "Instalação", "Cancelada", new DateTime(2026, 4, 1, 14, 0, 0), 1),
                    Linha("Demandas", 130005, 2, "Instalação", "Aberta", agora.AddMinutes(-20), null),
                    Linha("Demandas", 130006, 1, "Manutenção", "Aberta", agora.AddHours(-2.2), null),
                    Linha("Demandas", 130007, 1, "Manutenção", "Em atendimento", agora.AddHours(-2.5), null),
                    Linha("Demandas", 130008, 1, "Manutenção", "Fechada", agora.AddHours(-1), 0.5),
                    Linha("Tarefas", 130101, 11, "Azul", "Fechada", new DateTime(2026, 3, 5, 8, 0, 0), 2),
                    Linha("Tarefas", 130102, 11, "Azul", "Fechada", new DateTime(2026, 3, 12, 8, 0, 0), 6),
                    Linha("Tarefas", 130103, 12, "Verde", "Fechada", new DateTime(2026, 4, 2, 8, 0, 0), 24),
                    Linha("Tarefas", 130104, 12, "Verde", "Aberta", agora.AddHours(-5.5), null),
                    Linha("Tarefas", 130105, 11, "Azul", "Em andamento", agora.AddMinutes(-10), null));
        }

        /// <summary>
        /// Demands are grouped by SUB_TIPO_SERVICO and tasks by EQUIPE. The closing time is opening
        /// plus horas, or DBNull when horas is null for an open row. For example, 130002 opens at
        /// 03/03 09:00, adds 10 hours and closes at 19:00, as its detail row expects.
        /// </summary>
        private static object[] Linha(string tabela, int id, int grupo, string nome, string status, DateTime abertura, double? horas)
        {
            var colunas = tabela == "Demandas" ? "CODIGO_SUB_TIPO_SERVICO, SUB_TIPO_SERVICO" : "CODIGO_EQUIPE, EQUIPE";
            return new object[] { "INSERT INTO " + tabela + " (ID, CODIGO_EMPRESA, TITULO, " + colunas + ", NOME_STATUS, DATA_ABERTURA, DATA_FECHAMENTO) VALUES (@p0, 1313, @p1, @p2, @p3, @p4, @p5, @p6)",
                id, tabela + " " + id, grupo, nome, status, abertura, horas.HasValue ? (object)abertura.AddHours(horas.Value) : DBNull.Value };
        }
    }

    [CollectionDefinition("Demandas")]
    public class DemandasColecao : ICollectionFixture<DemandasDados> { }

    [Collection("Demandas")]
    public class DemandasTests
    {
        /// <summary>
        /// A filter array on company 1313, the literal written into every seeded row.
        /// </summary>
        private static readonly string Empresa = Banco.Filtros("empresas", "1313", "lista");
        /// <summary>
        /// Drops Empresa's closing ']' and the date filter's opening '[' and joins them with a
        /// comma into one array of two filters. The date value carries a closing quote and a valor2
        /// key, so the 'entre' filter gets 01/03/2026 and 30/04/2026 as its two bounds.
        /// </summary>
        private static readonly string MarcoAbril = Empresa.TrimEnd(']') + "," + Banco.Filtros("data", "01/03/2026\",\"valor2\":\"30/04/2026", "entre").TrimStart('[');

        private static ActionResult Index(string controlador, string filtros, string banco = "", string id = "")
        {
            // Only the named database gets a connection string; with banco empty, both are passed
            // empty.
            string fb = banco == "firebird" ? Banco.Firebird : "", my = banco == "mysql" ? Banco.MySql : "";
            switch (controlador)
            {
                case "DemandasDiaSemana": return new DemandasDiaSemanaController().Index(id, 900, null, fb, my, filtros);
                case "DemandasMensais": return new DemandasMensaisController().Index(id, 900, null, fb, my, filtros);
                case "DemandasTempoReal": return new DemandasTempoRealController().Index(id, 900, null, fb, my, filtros);
                case "TarefasMensais": return new TarefasMensaisController().Index(id, 900, null, fb, my, filtros);
                case "TarefasTempoReal": return new TarefasTempoRealController().Index(id, 900, null, fb, my, filtros);
                case "TempoMedioFechamentoDemandas": return new TempoMedioFechamentoDemandasController().Index(id, 900, null, fb, my, filtros);
                // Any name not matched above, including TempoMedioFechamentoTarefas, goes to this
                // controller.
                default: return new TempoMedioFechamentoTarefasController().Index(id, 900, null, fb, my, filtros);
            }
        }

        private static ActionResult Detalhamento(string controlador, string filtros, string id = "", string eixoX = "", string legenda = "")
        {
            // DemandasDiaSemana and the two TempoMedio controllers take only id and filtros, so
            // eixoX and legenda reach only the monthly and real-time ones.
            switch (controlador)
            {
                case "DemandasDiaSemana": return new DemandasDiaSemanaController().Detalhamento(id, filtros);
                case "DemandasMensais": return new DemandasMensaisController().Detalhamento(id, filtros, eixoX, "", legenda);
                case "DemandasTempoReal": return new DemandasTempoRealController().Detalhamento(id, filtros, eixoX, "", legenda);
                case "TarefasMensais": return new TarefasMensaisController().Detalhamento(id, filtros, eixoX, "", legenda);
                case "TarefasTempoReal": return new TarefasTempoRealController().Detalhamento(id, filtros, eixoX, "", legenda);
                case "TempoMedioFechamentoDemandas": return new TempoMedioFechamentoDemandasController().Detalhamento(id, filtros);
                default: return new TempoMedioFechamentoTarefasController().Detalhamento(id, filtros);
            }
        }

        [Theory]
        [InlineData("DemandasDiaSemana", "mysql", "Domingo|0;Segunda-feira|2;Terça-feira|1;Quarta-feira|1;Quinta-feira|0;Sexta-feira|0;Sábado|0")]
        [InlineData("DemandasMensais", "firebird", "03/2026|Fechada|3;04/2026|Cancelada|1")]
        [InlineData("TarefasMensais", "", "03/2026|Fechada|2;04/2026|Fechada|1")]
        [InlineData("TempoMedioFechamentoDemandas", "firebird", "Instalação|2|12,5;Manutenção|2|7,0")]
        [InlineData("TempoMedioFechamentoTarefas", "mysql", "Azul|2|4,0;Verde|1|24,0")]
        public void Index_mostra_o_relatorio_de_marco_e_abril(string controlador, string banco, string linhas)
        {
            // DemandasDiaSemana counts the four dated demands: 02/03 and 09/03 are Mondays, 03/03
            // is a Tuesday and 01/04 a Wednesday. TempoMedioFechamentoDemandas averages closing
            // hours, for example Instalação (24+1)/2 = 12,5, which includes the cancelled 130004
            // because it has a closing date.
            Assert.Equal(linhas.Split(';'), Banco.Linhas(Index(controlador, MarcoAbril, banco)));
        }

        [Theory]
        [InlineData("DemandasTempoReal", "firebird", "Agora|Aberta|1;2h|Aberta|1;2h|Em atendimento|1")]
        [InlineData("TarefasTempoReal", "mysql", "Agora|Em andamento|1;5h|Aberta|1")]
        public void TempoReal_conta_as_abertas_pelas_horas_desde_a_abertura(string controlador, string banco, string linhas)
        {
            // Only open rows count, bucketed by whole hours since opening. 130005, opened 20
            // minutes ago, shows as Agora; 130006 at 2.2 hours and 130007 at 2.5 hours both fall
            // in 2h; the closed 130008 is left out.
            Assert.Equal(linhas.Split(';'), Banco.Linhas(Index(controlador, Empresa, banco)));
        }

        [Theory]
        [InlineData("DemandasDiaSemana", "", "", "130004|01/04/2026 15:00", "04/2026")]
        [InlineData("DemandasMensais", "03/2026", "Fechada", "130001|02/03/2026 12:00;130002|03/03/2026 19:00;130003|10/03/2026 10:00")]
        [InlineData("TarefasMensais", "04/2026", "Fechada", "130103|03/04/2026 08:00")]
        [InlineData("DemandasTempoReal", "2h", "Aberta", "130006|")]
        [InlineData("TarefasTempoReal", "Agora", "Em andamento", "130105|")]
        [InlineData("TempoMedioFechamentoDemandas", "1", "", "130001|4,0;130002|10,0", "03/2026")]
        [InlineData("TempoMedioFechamentoTarefas", "12", "", "130103|24,0")]
        public void Detalhamento_lista_as_linhas_do_ponto(string controlador, string eixoX, string legenda, string linhas, string mes = "")
        {
            // Adds a mes filter to the company filter the same way MarcoAbril adds the date
            // filter.
            var filtros = mes == "" ? Empresa : Empresa.TrimEnd(']') + "," + Banco.Filtros("mes", mes, "mes").TrimStart('[');
            // For the TempoMedio controllers the chart point is the group code passed as id: 1 is
            // Manutenção and 12 is the team Verde.
            var r = controlador.StartsWith("TempoMedio") ? Detalhamento(controlador, filtros, id: eixoX) : Detalhamento(controlador, filtros, "", eixoX, legenda);
            // Only the first and last cells of each detail row are compared: the id, and then the
            // closing time or hours. Open rows such as 130006 have an empty last cell.
            Assert.Equal(linhas.Split(';'), Banco.Linhas(r, "Detalhamento").Select(l => l.Split('|').First() + "|" + l.Split('|').Last()));
        }

        [Theory]
        [InlineData("DemandasDiaSemana", "Demandas por Dia da Semana")]
        [InlineData("DemandasMensais", "Demandas Mensais")]
        [InlineData("DemandasTempoReal", "Demandas em Tempo Real")]
        [InlineData("TarefasMensais", "Tarefas Mensais")]
        [InlineData("TarefasTempoReal", "Tarefas em Tempo Real")]
        [InlineData("TempoMedioFechamentoDemandas", "Tempo Médio de Fechamento de Demandas")]
        [InlineData("TempoMedioFechamentoTarefas", "Tempo Médio de Fechamento de Tarefas")]
        public void Index_com_id_descreve_o_filtro(string controlador, string titulo)
        {
            // With an id and empty filters, Index answers with JSON describing the report, which
            // is checked after serializing.
            var json = new JavaScriptSerializer().Serialize(Assert.IsType<JsonResult>(Index(controlador, "", id: "1")).Data);
            Assert.Contains("\"titulo\":\"" + titulo + "\"", json);
            // Tarefas reports filter on codigo_equipe and Demandas reports on
            // codigo_sub_tipo_servico, matching the columns Linha fills.
            // TempoMedioFechamentoTarefas contains "Tarefas" and so takes the first.
            Assert.Contains(controlador.Contains("Tarefas") ? "{\"campo\":\"codigo_equipe\"" : "{\"campo\":\"codigo_sub_tipo_servico\"", json);
        }

        [Theory]
        [InlineData("DemandasDiaSemana")]
        [InlineData("DemandasMensais")]
        [InlineData("DemandasTempoReal")]
        [InlineData("TarefasMensais")]
        [InlineData("TarefasTempoReal")]
        [InlineData("TempoMedioFechamentoDemandas")]
        [InlineData("TempoMedioFechamentoTarefas")]
        public void Filtros_sem_valor_respondem_json_vazio(string controlador)
        {
            var vazio = Banco.Filtros("empresas", "", "lista");
            // A company filter with an empty value makes both Index and Detalhamento return a
            // JsonResult whose Data is null.
            Assert.Null(Assert.IsType<JsonResult>(Index(controlador, vazio)).Data);
            Assert.Null(Assert.IsType<JsonResult>(Detalhamento(controlador, vazio, "1", "Agora", "Aberta")).Data);
        }

        [Theory]
        [InlineData("DemandasDiaSemana", "mysql", "(Segunda-feira)")]
        [InlineData("DemandasMensais", "firebird", "(Cancelada)")]
        [InlineData("DemandasTempoReal", "mysql", "(Em atendimento)")]
        [InlineData("TarefasMensais", "firebird", "(04/2026)")]
        [InlineData("TarefasTempoReal", "firebird", "(Em andamento)")]
        [InlineData("TempoMedioFechamentoDemandas", "mysql", "(Instalação)")]
        [InlineData("TempoMedioFechamentoTarefas", "firebird", "(Verde)")]
        public void Exportar_da_pagina_traz_o_relatorio_em_pdf(string controlador, string banco, string celula)
        {
            // Real-time reports get only the company filter, because their open rows are dated
            // relative to now.
            var filtros = controlador.Contains("TempoReal") ? Empresa : MarcoAbril;
            // The filter text holds quotes, brackets and commas, so it is escaped before going
            // into the query string.
            var pagina = Banco.Pagina(controlador + "?width=900" + Banco.Conexao(banco) + "&filtros=" + Uri.EscapeDataString(filtros));
            Assert.Contains(celula, Banco.Exportacao(pagina, "Exportar", true));
        }

        // The dashboard's Position names the chart's table, as in the other widgets.
        [Fact]
        public void DemandasDiaSemana_nomeia_o_grafico_pela_posicao()
        {
            // The g7 passed as Position must become the id of the chart's table.
            Assert.Contains("<table id=\"g7\"", Banco.Pagina("DemandasDiaSemana?width=900&Position=g7" + Banco.Conexao("mysql") + "&filtros=" + Uri.EscapeDataString(MarcoAbril)));
        }
    }
}
