/*
 * Defines seven reports over the contestation records, each a subclass that supplies only a title,
 * a SQL text and the headers for its result. The shared base holds the filter fields, the FROM
 * text with its {where} token, and SQL fragments that count rows per evaluation type, so every
 * report filters and counts the same way. Each Colunas array pairs with its SELECT by position:
 * the headers follow the order of the selected columns, including where shared fragments and
 * shared headers are concatenated.
 */
using System.Data.Entity;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The seven contestation reports, all on the table Contestacoes (collection points contested by the city hall).
    public abstract class ContestacaoService : Services
    {
        /// <summary>
        /// Ends in a space so each query can append "ORDER BY" or "GROUP BY" directly, and the
        /// {where} token sits between the table and those clauses in every report.
        /// </summary>
        protected const string Tabela = "FROM Contestacoes {where} ";
        /// <summary>
        /// Counts the rows judged 'Procedente' in the current group: each row adds 1 or 0, so a
        /// group of five with two such rows yields 2. It is kept apart so the synthetic report can
        /// also divide it by the total.
        /// </summary>
        protected const string Procedentes = "SUM(CASE WHEN TIPO_AVALIACAO = 'Procedente' THEN 1 ELSE 0 END)";
        /// <summary>
        /// Four counts in a fixed order: Procedente, Improcedente, Justificada, Pendente.
        /// ColunasPorAvaliacao must keep that same order. A row whose TIPO_AVALIACAO is none of
        /// these four adds to COUNT(*) but to none of these sums.
        /// </summary>
        protected const string PorAvaliacao = Procedentes + ", SUM(CASE WHEN TIPO_AVALIACAO = 'Improcedente' THEN 1 ELSE 0 END), " +
            "SUM(CASE WHEN TIPO_AVALIACAO = 'Justificada' THEN 1 ELSE 0 END), SUM(CASE WHEN TIPO_AVALIACAO = 'Pendente' THEN 1 ELSE 0 END)";

        protected ContestacaoService(DbContext contexto, IFiltro filtro) : base(contexto, filtro) { }

        /// <summary>
        /// Each entry ties a filter field name to the column it restricts, a comparison kind and a
        /// label. Both "empresas" and "empresasRelatorio" point at CODIGO_EMPRESA.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("empresasRelatorio", "CODIGO_EMPRESA", "lista", "Empresas do relatório"),
            new CampoFiltro("data", "DATA_CONTESTACAO", "entre", "Período"),
            new CampoFiltro("tipoAvaliacao", "TIPO_AVALIACAO", "lista", "Avaliação"),
            new CampoFiltro("setores", "SETOR", "lista", "Setores"),
            new CampoFiltro("temporesposta", "TEMPO_RESPOSTA", "igual", "Tempo de resposta"),
        };

        protected override string[] Parametros => new[] { "datainicio", "datafim", "empresasRelatorio", "tipoAvaliacao", "setores" };

        /// <summary>
        /// These are the headers for the four sums of PorAvaliacao, in the same order. Reports
        /// concatenate them at the position where PorAvaliacao appears in their SELECT.
        /// </summary>
        protected static Coluna[] ColunasPorAvaliacao => new[] { new Coluna("Procedentes"), new Coluna("Improcedentes"), new Coluna("Justificadas"), new Coluna("Pendentes") };
    }

    public class ContestacaoAnaliticoService : ContestacaoService
    {
        public ContestacaoAnaliticoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Analítico";

        /// <summary>
        /// Returns one row per contestation. ID breaks ties between contestations on the same date,
        /// so rows with equal dates keep a stable order.
        /// </summary>
        protected override string Consulta =>
            "SELECT DATA_CONTESTACAO, SETOR, PONTO, MOTIVO, TIPO_AVALIACAO, JUSTIFICATIVA, HORAS_AVALIACAO " + Tabela + "ORDER BY DATA_CONTESTACAO, ID";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Data", 2, "dd/MM/yyyy"), new Coluna("Setor", 2), new Coluna("Ponto", 4), new Coluna("Motivo", 3),
            new Coluna("Avaliação", 2), new Coluna("Justificativa", 4), new Coluna("Horas p/ avaliar", 2, "0.0"),
        };
    }

    // As the city hall sees it: its protocol and the time the answer took, no internal justification.
    public class ContestacaoAnaliticoPrefeituraService : ContestacaoService
    {
        public ContestacaoAnaliticoPrefeituraService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Analítico";

        /// <summary>
        /// Returns the same rows as the internal analytic report, but with PROTOCOLO first and
        /// HORAS_RESPOSTA in place of the justification and the evaluation hours.
        /// </summary>
        protected override string Consulta =>
            "SELECT PROTOCOLO, DATA_CONTESTACAO, SETOR, PONTO, MOTIVO, TIPO_AVALIACAO, HORAS_RESPOSTA " + Tabela + "ORDER BY DATA_CONTESTACAO, ID";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Protocolo", 2), new Coluna("Data", 2, "dd/MM/yyyy"), new Coluna("Setor", 2), new Coluna("Ponto", 4),
            new Coluna("Motivo", 3), new Coluna("Situação", 2), new Coluna("Horas p/ responder", 2, "0.0"),
        };
    }

    public class ContestacaoEvolucaoMensalService : ContestacaoService
    {
        /// <summary>
        /// The year and month of the contestation serve both as output columns and as the grouping
        /// key, so a month of one year stays apart from the same month of another.
        /// </summary>
        private const string Ano = "EXTRACT(YEAR FROM DATA_CONTESTACAO)", Mes = "EXTRACT(MONTH FROM DATA_CONTESTACAO)";

        public ContestacaoEvolucaoMensalService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Evolução Mensal";

        /// <summary>
        /// ORDER BY 1, 2 sorts by the first two output columns, year then month.
        /// </summary>
        protected override string Consulta =>
            "SELECT " + Ano + ", " + Mes + ", COUNT(*), " + PorAvaliacao + " " + Tabela + "GROUP BY " + Ano + ", " + Mes + " ORDER BY 1, 2";

        /// <summary>
        /// The "00" format pads the month, so month 3 shows as 03.
        /// </summary>
        protected override Coluna[] Colunas => new[] { new Coluna("Ano"), new Coluna("Mês", 1, "00"), new Coluna("Contestações") }.Concat(ColunasPorAvaliacao).ToArray();

        protected override string[] Parametros => new[] { "data", "empresasRelatorio", "tipoAvaliacao", "setores" };
    }

    // Points with at least one contestation judged justified.
    public class ContestacaoPontosJustificadosService : ContestacaoService
    {
        /// <summary>
        /// Counted per setor and point. The query uses it three times: as a column, inside the
        /// percentage and in HAVING.
        /// </summary>
        private const string Justificadas = "SUM(CASE WHEN TIPO_AVALIACAO = 'Justificada' THEN 1 ELSE 0 END)";

        public ContestacaoPontosJustificadosService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Pontos Justificados";

        /// <summary>
        /// HAVING drops every point whose justified count is 0. The 1e2 factor makes the division
        /// floating point instead of one between integer counts, so 8 contestations with 3
        /// justified give 37.5. COUNT(*) is at least 1 in every group, so the division is never by
        /// zero.
        /// </summary>
        protected override string Consulta =>
            "SELECT SETOR, PONTO, COUNT(*), " + Justificadas + ", 1e2 * " + Justificadas + " / COUNT(*), MAX(DATA_CONTESTACAO) " + Tabela +
            "GROUP BY SETOR, PONTO HAVING " + Justificadas + " > 0 ORDER BY SETOR, PONTO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Setor", 2), new Coluna("Ponto", 4), new Coluna("Contestações"), new Coluna("Justificadas"),
            new Coluna("% justificadas", 1, "0.0"), new Coluna("Última", 2, "dd/MM/yyyy"),
        };

        protected override string[] Parametros => new[] { "datainicio", "datafim", "empresasRelatorio", "setores" };
    }

    public class ContestacaoResumoAvaliacaoService : ContestacaoService
    {
        public ContestacaoResumoAvaliacaoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Resumo Avaliação";

        /// <summary>
        /// Returns one row per evaluation type. COUNT(DISTINCT PONTO) counts a point once even when
        /// it has several contestations of that type, and AVG skips rows whose HORAS_AVALIACAO is
        /// NULL.
        /// </summary>
        protected override string Consulta =>
            "SELECT TIPO_AVALIACAO, COUNT(*), COUNT(DISTINCT PONTO), AVG(HORAS_AVALIACAO) " + Tabela + "GROUP BY TIPO_AVALIACAO ORDER BY TIPO_AVALIACAO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Avaliação", 2), new Coluna("Contestações"), new Coluna("Pontos"), new Coluna("Média de horas p/ avaliar", 2, "0.0"),
        };

        protected override string[] Parametros => new[] { "datainicio", "datafim", "empresasRelatorio", "setores" };
    }

    public class ContestacaoSinteticoService : ContestacaoService
    {
        public ContestacaoSinteticoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Sintético";

        /// <summary>
        /// For each setor it gives the total, the four counts and the share of procedentes, so 10
        /// contestations with 4 procedentes give 40.0.
        /// </summary>
        protected override string Consulta =>
            "SELECT SETOR, COUNT(*), " + PorAvaliacao + ", 1e2 * " + Procedentes + " / COUNT(*) " + Tabela + "GROUP BY SETOR ORDER BY SETOR";

        protected override Coluna[] Colunas => new[] { new Coluna("Setor", 2), new Coluna("Contestações") }.Concat(ColunasPorAvaliacao)
            .Concat(new[] { new Coluna("% procedentes", 1, "0.0") }).ToArray();
    }

    public class ContestacaoTempoAvaliacaoRespostaService : ContestacaoService
    {
        public ContestacaoTempoAvaliacaoRespostaService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Contestação Tempo Avaliação Resposta";

        /// <summary>
        /// Gives the mean and the maximum hours per setor, once for evaluation and once for
        /// response. NULL hours are left out of both AVG and MAX.
        /// </summary>
        protected override string Consulta =>
            "SELECT SETOR, COUNT(*), AVG(HORAS_AVALIACAO), MAX(HORAS_AVALIACAO), AVG(HORAS_RESPOSTA), MAX(HORAS_RESPOSTA) " + Tabela + "GROUP BY SETOR ORDER BY SETOR";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Setor", 2), new Coluna("Contestações"), new Coluna("Média p/ avaliar (h)", 1, "0.0"), new Coluna("Máx. p/ avaliar (h)", 1, "0.0"),
            new Coluna("Média p/ responder (h)", 1, "0.0"), new Coluna("Máx. p/ responder (h)", 1, "0.0"),
        };

        protected override string[] Parametros => new[] { "datainicio", "datafim", "empresasRelatorio", "setores", "temporesposta" };
    }
}
