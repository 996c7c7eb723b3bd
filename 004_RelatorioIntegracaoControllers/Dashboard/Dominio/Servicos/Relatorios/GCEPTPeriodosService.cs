/*
 * Ranks the drivers of each company within each of its periods, entirely in SQL. The innermost
 * query pairs every period with every driver of the same company and totals the driver's km, alarm
 * count and alarm points inside the period. The middle query computes the score and turns the
 * period's tiebreak criteria into the sort keys D1 to D3. The outer query numbers the rows per
 * period. The final ORDER BY 2 sorts each period by that position.
 */
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The drivers' ranking in each period: 100 less the penalty points of their alarms (AlarmesHromTelemetria) per 100 km
    // driven (TelemetriaHrom); ties broken by the period's criteria (GCEPTCriterioDesempate), then by name.
    public class GCEPTPeriodosService : Services
    {
        public GCEPTPeriodosService(Repository<GCEPTPeriodos> periodos, Repository<TelemetriaHrom> telemetria, Repository<AlarmesHromTelemetria> alarmes,
            Repository<Motoristas> motoristas, Repository<DescricaoAlarmesOperacao> descricoes, Repository<GCEPTCriterioDesempate> criterios, IFiltro filtro)
            : base(periodos, filtro) { }

        public string Requisicao { get; set; }

        protected override string Titulo => "Resultado GCEPT";

        /// <summary>
        /// Closes each per-driver subquery, and string.Format puts the alias (t or a) at {0}. The
        /// window is half-open, so an event exactly at DATA_FIM falls into the next period.
        /// </summary>
        private const string Intervalo = " WHERE {0}.MOTORISTA = m.ID AND {0}.DATA_HORA >= p.DATA_INICIO AND {0}.DATA_HORA < p.DATA_FIM)";

        // Criterion n of the row's period as a value that sorts best first.
        private static string Desempate(int n)
        {
            // Ascending order must mean better. KM is negated so that more km ranks first, while
            // fewer alarms or fewer points rank first. A missing row at that ORDEM, or an unknown
            // criterion, gives 0 and leaves the tie to the next key.
            return "CASE (SELECT c.CRITERIO FROM GCEPTCriterioDesempate c WHERE c.PERIODO = x.ID_PERIODO AND c.ORDEM = " + n + ") " +
                   "WHEN 'KM' THEN -KM WHEN 'ALARMES' THEN ALARMES WHEN 'PENALIDADE' THEN PENALIDADE ELSE 0 END AS D" + n;
        }

        /// <summary>
        /// {where} sits on the outermost query, whose WHERE is evaluated before ROW_NUMBER. The
        /// company, period, km and score filters therefore act on the columns of r, and positions
        /// are counted only among the rows that pass. Example: 600 km and 30 points give 100 - 100
        /// * 30 / 600 = 95. KM &gt; 0 drops drivers with no telemetry in the period (their SUM is
        /// NULL), which also keeps the division off zero.
        /// </summary>
        protected override string Consulta =>
            "SELECT PERIODO, ROW_NUMBER() OVER (PARTITION BY ID_PERIODO ORDER BY PONTUACAO DESC, D1, D2, D3, MOTORISTA), MOTORISTA, KM, ALARMES, PENALIDADE, PONTUACAO FROM (" +
            "SELECT x.*, 1e2 - 1e2 * PENALIDADE / KM AS PONTUACAO, " + string.Join(", ", Enumerable.Range(1, 3).Select(Desempate)) + " FROM (" +
            "SELECT p.ID AS ID_PERIODO, p.DESCRICAO AS PERIODO, p.CODIGO_EMPRESA, m.NOME AS MOTORISTA, " +
            "(SELECT SUM(t.KM) FROM TelemetriaHrom t" + string.Format(Intervalo, "t") + " AS KM, " +
            "COALESCE((SELECT SUM(a.QUANTIDADE) FROM AlarmesHromTelemetria a" + string.Format(Intervalo, "a") + ", 0) AS ALARMES, " +
            "COALESCE((SELECT SUM(a.QUANTIDADE * d.PONTOS) FROM AlarmesHromTelemetria a JOIN DescricaoAlarmesOperacao d ON d.ID = a.ALARME" + string.Format(Intervalo, "a") + ", 0) AS PENALIDADE " +
            "FROM GCEPTPeriodos p JOIN Motoristas m ON m.CODIGO_EMPRESA = p.CODIGO_EMPRESA) x WHERE KM > 0) r {where} ORDER BY ID_PERIODO, 2";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Período", 2), new Coluna("Posição"), new Coluna("Motorista", 3), new Coluna("Km", 1, "0.0"),
            new Coluna("Alarmes"), new Coluna("Penalidade"), new Coluna("Pontuação", 1, "0.0"),
        };

        protected override string[] Parametros => new[] { "tipoRelatorio", "periodos", "kilometragemMinima", "pontuacaoMinima" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("periodos", "ID_PERIODO", "lista", "Períodos"),
            new CampoFiltro("kilometragemMinima", "KM", "maior", "Quilometragem mínima"),
            new CampoFiltro("pontuacaoMinima", "PONTUACAO", "maior", "Pontuação mínima"),
        };
    }
}
