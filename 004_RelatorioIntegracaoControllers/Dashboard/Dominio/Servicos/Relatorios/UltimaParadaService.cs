/*
 * Lists each stored last stop, ordered by vehicle and without grouping, filtered by company,
 * vehicle and stop time.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Where and when each vehicle last stopped (VeiculosUltimaParada).
    public class UltimaParadaService : Services
    {
        /// <summary>
        /// The cast sends the null to the base constructor that takes a DbContext rather than the
        /// one that takes a repository.
        /// </summary>
        public UltimaParadaService(IFiltro filtro) : base((System.Data.Entity.DbContext)null, filtro) { }

        public UltimaParadaService(Repository<VeiculosUltimaParada> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Relatório de Última Parada de Veículos";

        /// <summary>
        /// Gives one output row for each VeiculosUltimaParada row that passes the filter.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, DATA_PARADA, ENDERECO FROM VeiculosUltimaParada {where} ORDER BY VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Última parada", 2, "dd/MM/yyyy HH:mm"), new Coluna("Endereço", 5),
        };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("data", "DATA_PARADA", "entre", "Período"),
        };
    }
}
