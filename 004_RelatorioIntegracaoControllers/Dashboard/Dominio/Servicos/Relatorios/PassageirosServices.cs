/*
 * Reports passenger counts from on-board counters in two ways: each counting event with its trip,
 * terminal and position, and a per-vehicle summary. The detail report's Load methods reuse the
 * report's filter, so the trip, terminal and vehicle lists narrow one another. Its getAddress
 * hands coordinates to GeocodeDiario. Coordinates are stored as integer millionths of a degree and
 * divided by 1e6 for display.
 */
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The passengers counted on board (ApcEventos), each count with its trip (FCV), terminal and position.
    public class PassageirosPorFCVService : Services
    {
        public PassageirosPorFCVService(Repository<ApcEventos> eventos, Repository<LinhasTerminais> terminais, Filtro filtro) : base(eventos, filtro) { }
        public PassageirosPorFCVService(Repository<LinhasTerminais> terminais, Filtro filtro) : base(terminais, filtro) { }
        /// <summary>
        /// Gives the base a null filter; getAddress, which this form serves, does not read the
        /// filter.
        /// </summary>
        public PassageirosPorFCVService(Repository<ApcEventos> eventos, Repository<RequisicoesGeocodeDiarias> requisicoes) : base(requisicoes, null) { }

        protected override string Titulo => "Passageiros por FCV";

        /// <summary>
        /// The LEFT JOIN keeps counts with no terminal or an unknown one, leaving line and terminal
        /// NULL.
        /// </summary>
        protected override string Consulta =>
            "SELECT a.DATA_EVENTO, a.VEICULO, a.FCV, t.LINHA, t.TERMINAL, a.ENTRADAS, a.SAIDAS, a.LATITUDE / 1e6, a.LONGITUDE / 1e6 " +
            "FROM ApcEventos a LEFT JOIN LinhasTerminais t ON t.ID = a.CODIGO_TERMINAL {where} ORDER BY a.DATA_EVENTO, a.VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Data", 2, "dd/MM/yyyy HH:mm"), new Coluna("Veículo"), new Coluna("FCV"), new Coluna("Linha"), new Coluna("Terminal", 2),
            new Coluna("Entradas"), new Coluna("Saídas"), new Coluna("Latitude", 1, "0.000000"), new Coluna("Longitude", 1, "0.000000"),
        };

        protected override string[] Parametros => new[] { "dataInicio", "dataFim", "fcv", "terminais", "veiculos" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "a.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "a.DATA_EVENTO", "entre", "Período"),
            new CampoFiltro("veiculos", "a.VEICULO", "selecionar", "Veículos"),
            new CampoFiltro("fcvs", "a.FCV", "selecionar", "FCV"),
            new CampoFiltro("terminais", "a.CODIGO_TERMINAL", "selecionar", "Terminais"),
        };

        // The trips (FCV) with counts in the filter (period, vehicles).
        public object LoadFCV()
        {
            return Ler("SELECT DISTINCT a.FCV FROM ApcEventos a {where} ORDER BY a.FCV").Select(l => l[0]).ToList();
        }

        // The terminals where the chosen trips and vehicles counted passengers: code and name.
        public object LoadTerminais()
        {
            // Each item pairs the code that the terminais field matches against CODIGO_TERMINAL
            // with the terminal's name.
            return Ler("SELECT DISTINCT t.ID, t.TERMINAL FROM ApcEventos a JOIN LinhasTerminais t ON t.ID = a.CODIGO_TERMINAL {where} ORDER BY t.TERMINAL")
                .Select(l => new { id = l[0], terminal = l[1] }).ToList();
        }

        // The vehicles with counts in the period.
        public object LoadVeiculos()
        {
            return Ler("SELECT DISTINCT a.VEICULO FROM ApcEventos a {where} ORDER BY a.VEICULO").Select(l => l[0]).ToList();
        }

        // The address of a count's position (id: the count, latitude/longitude in millionths of a degree).
        public object getAddress(int id, int latitude, int longitude)
        {
            // The address comes only from the daily geocode table or the geocoder; nothing is
            // written back to ApcEventos.
            return GeocodeDiario.Endereco(contexto, latitude, longitude);
        }
    }

    // Passengers counted on board per vehicle: trips, boardings, alightings.
    public class PassageirosPorVeiculoService : Services
    {
        public PassageirosPorVeiculoService() { }
        public PassageirosPorVeiculoService(Repository<ApcEventos> eventos, Filtro filtro) : base(eventos, filtro) { }

        protected override string Titulo => "Passageiros por Veículo";

        /// <summary>
        /// Entries per trip is entries divided by distinct trips: 3 trips with 120 entries give
        /// 40.0. The 1e0 factor keeps the division in floating point, and counts with a NULL FCV
        /// are left out of the trip count.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, COUNT(DISTINCT FCV), SUM(ENTRADAS), SUM(SAIDAS), 1e0 * SUM(ENTRADAS) / COUNT(DISTINCT FCV) " +
            "FROM ApcEventos {where} GROUP BY VEICULO ORDER BY VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Viagens"), new Coluna("Entradas"), new Coluna("Saídas"), new Coluna("Entradas por viagem", 1, "0.0"),
        };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_EVENTO", "entre", "Período"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
        };
    }
}
