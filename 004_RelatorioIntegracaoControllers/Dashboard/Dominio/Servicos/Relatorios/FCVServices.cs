/*
 * Defines five trip reports over FcvViagens that share one base for the filter fields and the line
 * and vehicle pick-lists. Each report is a single grouped SQL query whose output columns match its
 * Colunas headers by position. COUNT(ATRASO) counts the trips made and COUNT(*) the trips planned.
 * Percentages multiply by 1e2 so the division is not between integers. Where a group's divisor can
 * be 0, NULLIF turns it into NULL, so the percentage comes out NULL instead of failing.
 */
using System.Data.Entity;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The base of the reports on the trip control records (FCV) of table FcvViagens: their filter fields and lists.
    // A trip whose ATRASO is NULL was planned and not made; it is on time within 5 minutes either way.
    public abstract class FCVServices : Services
    {
        protected FCVServices() { }
        protected FCVServices(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        /// <summary>
        /// These are the default report parameter names. FCVKMProdutidoImprodutivoService replaces
        /// this list with its own.
        /// </summary>
        protected override string[] Parametros => new[] { "datainicio", "datafim", "veiculos", "linhas" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_VIAGEM", "entre", "Período"),
            new CampoFiltro("operacoes", "OPERACAO", "lista", "Operações"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("linhas", "LINHA", "lista", "Linhas"),
            new CampoFiltro("tabelas", "TABELA", "lista", "Tabelas"),
            new CampoFiltro("jornadas", "JORNADA", "lista", "Jornadas"),
        };

        // The lines with trips in the filter (period, vehicles).
        public object LoadLinhas()
        {
            // Returns one value per distinct line, taken from the first column of each row and
            // sorted by line.
            return Ler("SELECT DISTINCT LINHA FROM FcvViagens {where} ORDER BY LINHA").Select(l => l[0]).ToList();
        }

        // The vehicles with trips in the filter (operations); "todos" for every kind of vehicle (the table records no kind).
        public object LoadVeiculos(string tipo, string busca)
        {
            // Lists the distinct vehicles the same way, from the first column of each row and
            // sorted by vehicle.
            return Ler("SELECT DISTINCT VEICULO FROM FcvViagens {where} ORDER BY VEICULO").Select(l => l[0]).ToList();
        }
    }

    public class FCVEficienciaLinhaService : FCVServices
    {
        public FCVEficienciaLinhaService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "FCV Eficiência de Linha";

        /// <summary>
        /// For each line it gives the trips planned, the trips made and made as a share of planned,
        /// so 40 planned with 30 made gives 75.0. COUNT(*) is at least 1 in every group, so no
        /// NULLIF is needed here.
        /// </summary>
        protected override string Consulta =>
            "SELECT LINHA, COUNT(*), COUNT(ATRASO), 1e2 * COUNT(ATRASO) / COUNT(*), SUM(KM_PRODUTIVO) " +
            "FROM FcvViagens {where} GROUP BY LINHA ORDER BY LINHA";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Linha", 2), new Coluna("Viagens programadas"), new Coluna("Viagens realizadas"),
            new Coluna("% eficiência", 1, "0.0"), new Coluna("Km produtivo", 1, "0.0"),
        };
    }

    public class FCVKMProdutidoImprodutivoService : FCVServices
    {
        public FCVKMProdutidoImprodutivoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "FCV Km Produtivo e Improdutivo";

        /// <summary>
        /// For each vehicle and line it gives the km sums and the productive share of the total, so
        /// 30 productive km out of 40 total gives 75.0. A group whose total is 0 gets NULL through
        /// NULLIF.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, LINHA, SUM(KM_PRODUTIVO), SUM(KM_IMPRODUTIVO), SUM(KM_PRODUTIVO + KM_IMPRODUTIVO), " +
            "1e2 * SUM(KM_PRODUTIVO) / NULLIF(SUM(KM_PRODUTIVO + KM_IMPRODUTIVO), 0) " +
            "FROM FcvViagens {where} GROUP BY VEICULO, LINHA ORDER BY VEICULO, LINHA";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Linha", 2), new Coluna("Km produtivo", 1, "0.0"),
            new Coluna("Km improdutivo", 1, "0.0"), new Coluna("Km total", 1, "0.0"), new Coluna("% produtivo", 1, "0.0"),
        };

        protected override string[] Parametros => new[] { "dataInicio", "dataFim", "veiculos", "linhas", "tabelas", "jornadas" };
    }

    public class FCVMultilinhasService : FCVServices
    {
        public FCVMultilinhasService(Filtro filtro) : base(null, filtro) { }
        public FCVMultilinhasService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "FCV Resumida Multilinhas";

        /// <summary>
        /// COUNT(*) - COUNT(ATRASO) counts the trips whose ATRASO is NULL, which are the planned
        /// trips not made. COUNT(DISTINCT VEICULO) counts each vehicle once per line.
        /// </summary>
        protected override string Consulta =>
            "SELECT LINHA, COUNT(DISTINCT VEICULO), COUNT(ATRASO), COUNT(*) - COUNT(ATRASO), SUM(KM_PRODUTIVO), SUM(KM_IMPRODUTIVO) " +
            "FROM FcvViagens {where} GROUP BY LINHA ORDER BY LINHA";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Linha", 2), new Coluna("Veículos"), new Coluna("Viagens realizadas"), new Coluna("Viagens não realizadas"),
            new Coluna("Km produtivo", 1, "0.0"), new Coluna("Km improdutivo", 1, "0.0"),
        };
    }

    public class FCVPontualidadeLinhaVeiculoService : FCVServices
    {
        public FCVPontualidadeLinhaVeiculoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "FCV Pontualidade por Linha e Veículo";

        /// <summary>
        /// ABS(ATRASO) &lt;= 5 means on time, above 5 means late and below -5 means early: 5 and -5
        /// are on time, 6 is late and -6 is early. A NULL ATRASO matches no CASE and adds 0 to all
        /// three counts. The share is taken over trips made, which is 0 in a group with only missed
        /// trips, hence the NULLIF.
        /// </summary>
        protected override string Consulta =>
            "SELECT LINHA, VEICULO, COUNT(ATRASO), SUM(CASE WHEN ABS(ATRASO) <= 5 THEN 1 ELSE 0 END), " +
            "SUM(CASE WHEN ATRASO > 5 THEN 1 ELSE 0 END), SUM(CASE WHEN ATRASO < -5 THEN 1 ELSE 0 END), " +
            "1e2 * SUM(CASE WHEN ABS(ATRASO) <= 5 THEN 1 ELSE 0 END) / NULLIF(COUNT(ATRASO), 0) " +
            "FROM FcvViagens {where} GROUP BY LINHA, VEICULO ORDER BY LINHA, VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Linha", 2), new Coluna("Veículo", 2), new Coluna("Viagens realizadas"), new Coluna("No horário"),
            new Coluna("Atrasadas"), new Coluna("Adiantadas"), new Coluna("% pontualidade", 1, "0.0"),
        };
    }

    public class FCVPorLinhaVeiculoService : FCVServices
    {
        public FCVPorLinhaVeiculoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "FCV por Linha e Veículo";

        /// <summary>
        /// Gives the same trip counts and km sums as the efficiency and multiline reports, split by
        /// vehicle within each line and without a percentage.
        /// </summary>
        protected override string Consulta =>
            "SELECT LINHA, VEICULO, COUNT(*), COUNT(ATRASO), SUM(KM_PRODUTIVO), SUM(KM_IMPRODUTIVO) " +
            "FROM FcvViagens {where} GROUP BY LINHA, VEICULO ORDER BY LINHA, VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Linha", 2), new Coluna("Veículo", 2), new Coluna("Viagens programadas"), new Coluna("Viagens realizadas"),
            new Coluna("Km produtivo", 1, "0.0"), new Coluna("Km improdutivo", 1, "0.0"),
        };
    }
}
