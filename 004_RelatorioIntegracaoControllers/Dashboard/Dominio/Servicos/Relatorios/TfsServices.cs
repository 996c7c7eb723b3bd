/*
 * Defines four TFS reports on a shared abstract base that supplies one set of filter fields; each
 * subclass adds only a title, a grouped SQL query and the column list that describes its result in
 * order. Two reports read TfsSprint for work per sprint and per member, and two read TfsProjetos
 * for delivered points per member and per team across sprints.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The four TFS reports: two on the sprints' work items (TfsSprint), two on the projects' history (TfsProjetos).
    public abstract class TfsService : Services
    {
        protected TfsService() { }

        protected TfsService(Interfaces.Repository.IRepository repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        /// <summary>
        /// All four reports share these fields, so TfsSprint and TfsProjetos are filtered by the
        /// same column names, and the period always tests DATA_INICIO.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("projetos", "PROJETO", "lista", "Projetos"),
            new CampoFiltro("equipes", "EQUIPE", "lista", "Equipes"),
            new CampoFiltro("sprints", "SPRINT", "lista", "Sprints"),
            new CampoFiltro("membros", "MEMBRO", "lista", "Membros"),
            new CampoFiltro("data", "DATA_INICIO", "entre", "Início da sprint"),
        };
    }

    public class ResumoSprintService : TfsService
    {
        public ResumoSprintService() { }

        public ResumoSprintService(Repository<TfsSprint> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Resumo da Sprint";

        /// <summary>
        /// An item counts as done only when ESTADO is exactly 'Done'. The completion rate is
        /// estimated minus remaining over estimated: 40 estimated and 10 remaining give 75.0, and
        /// an estimate of 0 gives NULL through NULLIF. Sprints sort by their earliest start, then
        /// by name.
        /// </summary>
        protected override string Consulta =>
            "SELECT SPRINT, MIN(DATA_INICIO), MAX(DATA_FIM), COUNT(*), SUM(CASE WHEN ESTADO = 'Done' THEN 1 ELSE 0 END), " +
            "SUM(HORAS_ESTIMADAS), SUM(HORAS_REALIZADAS), SUM(HORAS_RESTANTES), " +
            "1e2 * SUM(HORAS_ESTIMADAS - HORAS_RESTANTES) / NULLIF(SUM(HORAS_ESTIMADAS), 0) " +
            "FROM TfsSprint {where} GROUP BY SPRINT ORDER BY MIN(DATA_INICIO), SPRINT";

        /// <summary>
        /// Nine headers in the SELECT's order; a new query column needs its header in the same
        /// position.
        /// </summary>
        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Sprint", 3), new Coluna("Início", 2, "dd/MM/yyyy"), new Coluna("Fim", 2, "dd/MM/yyyy"),
            new Coluna("Itens"), new Coluna("Concluídos"), new Coluna("Horas estimadas", 2, "0.0"),
            new Coluna("Horas realizadas", 2, "0.0"), new Coluna("Horas restantes", 2, "0.0"), new Coluna("% concluído", 2, "0.0"),
        };
    }

    public class DetalhadoMembroEquipeService : TfsService
    {
        public DetalhadoMembroEquipeService() { }

        public DetalhadoMembroEquipeService(Repository<TfsSprint> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Detalhado por Membro da Equipe";

        /// <summary>
        /// Totals one row per team and member across every sprint the filter lets through.
        /// </summary>
        protected override string Consulta =>
            "SELECT EQUIPE, MEMBRO, COUNT(*), SUM(CASE WHEN ESTADO = 'Done' THEN 1 ELSE 0 END), " +
            "SUM(HORAS_ESTIMADAS), SUM(HORAS_REALIZADAS), SUM(HORAS_RESTANTES) " +
            "FROM TfsSprint {where} GROUP BY EQUIPE, MEMBRO ORDER BY EQUIPE, MEMBRO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Equipe", 3), new Coluna("Membro", 3), new Coluna("Itens"), new Coluna("Concluídos"),
            new Coluna("Horas estimadas", 2, "0.0"), new Coluna("Horas realizadas", 2, "0.0"), new Coluna("Horas restantes", 2, "0.0"),
        };
    }

    public class HistoricoPorMembroService : TfsService
    {
        public HistoricoPorMembroService() { }

        public HistoricoPorMembroService(Repository<TfsProjetos> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Histórico por Membro";

        /// <summary>
        /// Delivered over planned points as a percentage: 6 of 8 gives 75.0, and no planned points
        /// gives NULL. Each member's sprints follow in start order.
        /// </summary>
        protected override string Consulta =>
            "SELECT MEMBRO, SPRINT, MIN(DATA_INICIO), SUM(PONTOS_PLANEJADOS), SUM(PONTOS_ENTREGUES), " +
            "1e2 * SUM(PONTOS_ENTREGUES) / NULLIF(SUM(PONTOS_PLANEJADOS), 0), SUM(HORAS_TRABALHADAS) " +
            "FROM TfsProjetos {where} GROUP BY MEMBRO, SPRINT ORDER BY MEMBRO, MIN(DATA_INICIO)";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Membro", 3), new Coluna("Sprint", 3), new Coluna("Início", 2, "dd/MM/yyyy"), new Coluna("Pontos planejados", 2),
            new Coluna("Pontos entregues", 2), new Coluna("% entregue", 2, "0.0"), new Coluna("Horas trabalhadas", 2, "0.0"),
        };
    }

    public class HistoricoPorTimeService : TfsService
    {
        public HistoricoPorTimeService() { }

        public HistoricoPorTimeService(Repository<TfsProjetos> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Histórico por Time";

        /// <summary>
        /// COUNT(DISTINCT MEMBRO) counts each member once per team and sprint, however many rows
        /// they have; the rate is the same delivered-over-planned percentage as in the per-member
        /// report.
        /// </summary>
        protected override string Consulta =>
            "SELECT EQUIPE, SPRINT, MIN(DATA_INICIO), COUNT(DISTINCT MEMBRO), SUM(PONTOS_PLANEJADOS), SUM(PONTOS_ENTREGUES), " +
            "1e2 * SUM(PONTOS_ENTREGUES) / NULLIF(SUM(PONTOS_PLANEJADOS), 0), SUM(HORAS_TRABALHADAS) " +
            "FROM TfsProjetos {where} GROUP BY EQUIPE, SPRINT ORDER BY EQUIPE, MIN(DATA_INICIO)";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Time", 3), new Coluna("Sprint", 3), new Coluna("Início", 2, "dd/MM/yyyy"), new Coluna("Membros"),
            new Coluna("Pontos planejados", 2), new Coluna("Pontos entregues", 2), new Coluna("% entregue", 2, "0.0"), new Coluna("Horas trabalhadas", 2, "0.0"),
        };
    }
}
