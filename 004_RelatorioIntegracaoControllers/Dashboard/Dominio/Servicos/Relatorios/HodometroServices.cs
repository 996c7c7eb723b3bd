/*
 * Compares the km implied by stored vehicle positions with the odometer. One report works per
 * vehicle and day, another per operation over the whole period, and a third reads a monthly
 * odometer summary table. The two position-history reports share an abstract base that holds their
 * filter fields and a vehicle-list query. That query runs through the same {where} as the report,
 * so the list narrows with the other choices. Each LoadVeiculos returns that list whatever
 * arguments it receives.
 */
using System.Data.Entity;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The vehicles' position history against their odometer (HistoricoPosicoes).
    public abstract class HistoricoPosicoesService : Services
    {
        protected HistoricoPosicoesService(DbContext contexto, IFiltro filtro) : base(contexto, filtro) { }

        protected override string[] Parametros => new[] { "datainicio", "datafim", "veiculos" };

        /// <summary>
        /// Each field pairs a filter key with the HistoricoPosicoes column it is matched against
        /// and a kind of match. The same fields serve both the reports and Veiculos.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_HORA", "entre", "Período"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("tipo_veiculo", "TIPO_VEICULO", "lista", "Tipo de veículo"),
            new CampoFiltro("operacoes", "OPERACAO", "lista", "Operações"),
            new CampoFiltro("grupodecontrole", "GRUPO_CONTROLE", "lista", "Grupo de controle"),
            new CampoFiltro("macrosetor", "MACROSETOR", "lista", "Macrossetor"),
        };

        // The vehicles with positions under the filter (the type and operations come in the filter).
        protected object Veiculos()
        {
            // Ler yields rows indexed by column; only the first column is kept, giving a flat,
            // sorted list of vehicle codes.
            return Ler("SELECT DISTINCT VEICULO FROM HistoricoPosicoes {where} ORDER BY VEICULO").Select(l => l[0]).ToList();
        }
    }

    public class HistoricoxHodometroService : HistoricoPosicoesService
    {
        public HistoricoxHodometroService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Historico x Hodometro";

        // Each vehicle's day: the odometer's first and last reading, the km it gives and the km of the positions.
        protected override string Consulta =>
            "SELECT VEICULO, CAST(DATA_HORA AS DATE), MIN(HODOMETRO), MAX(HODOMETRO), MAX(HODOMETRO) - MIN(HODOMETRO), SUM(DISTANCIA), " +
            "1e2 * (SUM(DISTANCIA) - MAX(HODOMETRO) + MIN(HODOMETRO)) / NULLIF(MAX(HODOMETRO) - MIN(HODOMETRO), 0) " +
            "FROM HistoricoPosicoes {where} GROUP BY VEICULO, CAST(DATA_HORA AS DATE) ORDER BY VEICULO, 2";

        /// <summary>
        /// Diferença % is 100 * (position km - odometer km) / odometer km. Example: an odometer
        /// going from 1,000.0 to 1,120.0 (120 km) with 126 km of positions gives 5.0. NULLIF turns
        /// a day when the odometer never moved into NULL instead of a division by zero. The day
        /// comes from CAST(DATA_HORA AS DATE), and ORDER BY 2 sorts by it.
        /// </summary>
        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Dia", 2, "dd/MM/yyyy"), new Coluna("Hodômetro inicial", 2, "#,##0.0"),
            new Coluna("Hodômetro final", 2, "#,##0.0"), new Coluna("Km hodômetro", 2, "#,##0.0"), new Coluna("Km histórico", 2, "#,##0.0"),
            new Coluna("Diferença %", 2, "0.0"),
        };

        public object LoadVeiculos(string tipo_veiculo)
        {
            return Veiculos();
        }
    }

    public class HistoricoxHodometroAgrupadoService : HistoricoPosicoesService
    {
        public HistoricoxHodometroAgrupadoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Historico x Hodometro Agrupado";

        // The same km summed over each operation's vehicles for the whole period.
        protected override string Consulta =>
            "SELECT OPERACAO, COUNT(*), SUM(KM_HODOMETRO), SUM(KM_HISTORICO), 1e2 * (SUM(KM_HISTORICO) - SUM(KM_HODOMETRO)) / NULLIF(SUM(KM_HODOMETRO), 0) " +
            "FROM (SELECT OPERACAO, VEICULO, MAX(HODOMETRO) - MIN(HODOMETRO) AS KM_HODOMETRO, SUM(DISTANCIA) AS KM_HISTORICO " +
            "FROM HistoricoPosicoes {where} GROUP BY OPERACAO, VEICULO) T GROUP BY OPERACAO ORDER BY OPERACAO";

        /// <summary>
        /// Veículos is COUNT(*) over the inner query's rows, one per operation and vehicle, so a
        /// vehicle seen in two operations counts under both. The percentage comes from the summed
        /// km rather than from an average of vehicles. Example: 100 vs 110 km and 300 vs 294 km
        /// give 100 * (404 - 400) / 400 = 1.0.
        /// </summary>
        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Operação", 3), new Coluna("Veículos"), new Coluna("Km hodômetro", 2, "#,##0.0"),
            new Coluna("Km histórico", 2, "#,##0.0"), new Coluna("Diferença %", 2, "0.0"),
        };

        public object LoadVeiculos(string tipo_veiculo, string operacoes)
        {
            return Veiculos();
        }
    }

    // Each vehicle's odometer month by month (HodometroMensal).
    public class ResumoHodometroService : Services
    {
        public ResumoHodometroService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Resumo Hodometro Mensal";

        /// <summary>
        /// Km per day is the month's km divided by the days in use. Example: 12,000 to 12,900 over
        /// 20 days gives 45.0. The 1e0 factor forces floating-point division, and NULLIF yields
        /// NULL for a month with zero days in use.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, MES, HODOMETRO_INICIAL, HODOMETRO_FINAL, HODOMETRO_FINAL - HODOMETRO_INICIAL, DIAS_USO, " +
            "1e0 * (HODOMETRO_FINAL - HODOMETRO_INICIAL) / NULLIF(DIAS_USO, 0) FROM HodometroMensal {where} ORDER BY VEICULO, MES";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Mês", 1, "MM/yyyy"), new Coluna("Hodômetro inicial", 2, "#,##0.0"),
            new Coluna("Hodômetro final", 2, "#,##0.0"), new Coluna("Km rodados", 2, "#,##0.0"), new Coluna("Dias em uso"),
            new Coluna("Km por dia", 2, "0.0"),
        };

        protected override string[] Parametros => new[] { "data", "veiculos" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "MES", "mes", "Mês"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
        };

        // The vehicles with a summary in the month asked for.
        public object LoadVeiculos()
        {
            return Ler("SELECT DISTINCT VEICULO FROM HodometroMensal {where} ORDER BY VEICULO").Select(l => l[0]).ToList();
        }
    }
}
