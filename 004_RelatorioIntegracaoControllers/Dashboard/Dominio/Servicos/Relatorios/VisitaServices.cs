/*
 * Counts vehicle visits to points from the Visitas table in two reports that share an abstract
 * base. The base holds the constructors and the filter fields, and each subclass groups the same
 * rows by a different key: points in one, vehicles in the other.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The vehicles' visits to points (Visitas): in total by point, and by vehicle.
    public abstract class VisitasService : Services
    {
        /// <summary>
        /// The cast sends the null to the base's DbContext constructor rather than its repository
        /// one.
        /// </summary>
        protected VisitasService(IFiltro filtro) : base((System.Data.Entity.DbContext)null, filtro) { }

        protected VisitasService(Repository<Visitas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        /// <summary>
        /// The period filter tests CHEGADA, the arrival time, so a visit counts when its arrival
        /// falls in the period.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "CHEGADA", "entre", "Período"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("pontos", "PONTO", "lista", "Pontos"),
        };
    }

    public class VisitaService : VisitasService
    {
        public VisitaService(IFiltro filtro) : base(filtro) { }

        public VisitaService(Repository<Visitas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Visitas";

        /// <summary>
        /// COUNT(*) counts every visit to the point and COUNT(DISTINCT VEICULO) counts each vehicle
        /// once, so three visits by two vehicles give 3 and 2.
        /// </summary>
        protected override string Consulta =>
            "SELECT PONTO, COUNT(*), COUNT(DISTINCT VEICULO), MIN(CHEGADA), MAX(CHEGADA) FROM Visitas {where} GROUP BY PONTO ORDER BY PONTO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Ponto", 3), new Coluna("Visitas"), new Coluna("Veículos"),
            new Coluna("Primeira visita", 2, "dd/MM/yyyy HH:mm"), new Coluna("Última visita", 2, "dd/MM/yyyy HH:mm"),
        };
    }

    public class VisitasVeiculoService : VisitasService
    {
        public VisitasVeiculoService(IFiltro filtro) : base(filtro) { }

        public VisitasVeiculoService(Repository<Visitas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Visitas por Veículo";

        /// <summary>
        /// Mirrors the per-point query with VEICULO and PONTO swapped.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, COUNT(*), COUNT(DISTINCT PONTO), MIN(CHEGADA), MAX(CHEGADA) FROM Visitas {where} GROUP BY VEICULO ORDER BY VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Visitas"), new Coluna("Pontos visitados"),
            new Coluna("Primeira visita", 2, "dd/MM/yyyy HH:mm"), new Coluna("Última visita", 2, "dd/MM/yyyy HH:mm"),
        };
    }
}
