/*
 * Defines the fuel reports: ConsumoService and its two subclasses read ConsumoVeiculos, and
 * ControleAbastecimentoService reads Abastecimentos. Each declares SQL with a {where} marker, its
 * columns, its filter fields and its form inputs, and the Services base applies the conditions.
 * ConsumoService also lists the distinct values of a column under the current filter, and it
 * normalises its threshold items before any query runs.
 */
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Fuel consumption per vehicle (ConsumoVeiculos): time, mean RPM, distance, litres, km/l and the variation from
    // the vehicle's reference mean, by grouping, subtype and vehicle. Sub-types: 1 the vehicle's subtype, 2 the
    // vehicle, 3 the driver.
    public class ConsumoService : Services
    {
        public ConsumoService(DbContext contexto, Filtro filtro) : base(contexto, filtro)
        {
            // The controllers write the thresholds in the request's culture (pt-BR "2,5"); the SQL reads them invariant.
            decimal limite;
            // Items are rewritten in place, so later readers of the filter, GeneratePDF's header
            // included, see the invariant form; text that does not parse is left as it is.
            foreach (var item in this.filtro.Itens.Where(i => i.campo == "variacao" || i.campo == "media"))
                if (decimal.TryParse(item.valor, NumberStyles.Number, CultureInfo.CurrentCulture, out limite))
                    item.valor = limite.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Floating division of km by litres, so 450 km on 30 l gives 15.0; NULLIF gives NULL
        /// instead of an error when the litres add up to 0.
        /// </summary>
        protected const string Media = "1e0 * SUM(KM) / NULLIF(SUM(LITROS), 0)";

        protected override string Titulo => "RPM x Tempo";

        /// <summary>
        /// RPM is weighted by minutes: 1000 rpm for 10 min and 2000 rpm for 30 min give 1750, not
        /// the plain mean of 1500. The mean is recomputed from the summed km and litres.
        /// </summary>
        protected override string Consulta =>
            "SELECT AGRUPAMENTO, SUBTIPO, VEICULO, SUM(MINUTOS), 1e0 * SUM(RPM_MEDIO * MINUTOS) / NULLIF(SUM(MINUTOS), 0), SUM(KM), SUM(LITROS), " +
            Media + ", AVG(VARIACAO) FROM ConsumoVeiculos {where} GROUP BY AGRUPAMENTO, SUBTIPO, VEICULO ORDER BY AGRUPAMENTO, SUBTIPO, VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Agrupamento", 2), new Coluna("Subtipo", 2), new Coluna("Veículo", 2), new Coluna("Tempo (min)"), new Coluna("RPM médio", 1, "0"),
            new Coluna("Km", 1, "0.0"), new Coluna("Litros", 1, "0.00"), new Coluna("Média (km/l)", 1, "0.00"), new Coluna("Variação (%)", 1, "0.0"),
        };

        /// <summary>
        /// datainicio, datafim, tipodata, horainicio, horafim, tpVariacao and tpMedia match no
        /// field below, so Ler ignores any filter item that carries one of those names.
        /// </summary>
        protected override string[] Parametros => new[]
        {
            "tipo", "agrupamento", "datainicio", "datafim", "tipodata", "horainicio", "horafim", "diaSemana",
            "subtipo1", "subtipo2", "subtipo3", "variacao", "tpVariacao", "media", "tpMedia",
        };

        /// <summary>
        /// variacao and media use maior, which keeps only rows strictly above the threshold; hora
        /// applies an entre range to the HORA column.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("tipo", "TIPO", "igual", "Tipo"),
            new CampoFiltro("agrupamento", "AGRUPAMENTO", "igual", "Agrupamento"),
            new CampoFiltro("data", "CAST(DATA_HORA AS DATE)", "entre", "Período"),
            new CampoFiltro("hora", "HORA", "entre", "Hora"),
            new CampoFiltro("diaSemana", "DIA_SEMANA", "lista", "Dia da semana"),
            new CampoFiltro("subtipo", "SUBTIPO", "lista", "Subtipo"),
            new CampoFiltro("subtipo1", "SUBTIPO", "lista", "Subtipo"),
            new CampoFiltro("subtipo2", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("subtipo3", "MOTORISTA", "lista", "Motoristas"),
            new CampoFiltro("variacao", "VARIACAO", "maior", "Variação (%)"),
            new CampoFiltro("media", "MEDIA", "maior", "Média (km/l)"),
        };

        // The groupings, the subtypes, and the vehicles (of the chosen subtypes) with consumption under the filter.
        public object LoadAgrupamento()
        {
            return Distintos("AGRUPAMENTO");
        }

        public object LoadSubTipo()
        {
            return Distintos("SUBTIPO");
        }

        public object LoadSubTipoVeiculos()
        {
            return Distintos("VEICULO");
        }

        /// <summary>
        /// The current filter applies, so each list shows only the values present under the current
        /// selection; each row gives its single column's value.
        /// </summary>
        protected object Distintos(string coluna)
        {
            return Ler("SELECT DISTINCT " + coluna + " FROM ConsumoVeiculos {where} ORDER BY " + coluna).Select(l => l[0]).ToList();
        }
    }

    // The vehicles ranked by km/l, best first.
    public class RankingConsumoService : ConsumoService
    {
        public RankingConsumoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Ranking de Consumo";

        /// <summary>
        /// RANK gives tied vehicles the same position and skips the next one, so two vehicles at 15
        /// km/l both rank 1 and the next ranks 3. A vehicle under two subtypes is ranked once for
        /// each.
        /// </summary>
        protected override string Consulta =>
            "SELECT RANK() OVER (ORDER BY " + Media + " DESC), VEICULO, SUBTIPO, SUM(KM), SUM(LITROS), " + Media +
            " FROM ConsumoVeiculos {where} GROUP BY VEICULO, SUBTIPO ORDER BY 1, VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Posição"), new Coluna("Veículo", 2), new Coluna("Subtipo", 2), new Coluna("Km", 1, "0.0"),
            new Coluna("Litros", 1, "0.00"), new Coluna("Média (km/l)", 1, "0.00"),
        };

        protected override string[] Parametros => new[] { "tipo", "agrupamento", "datainicio", "datafim", "tipodata", "diaSemana", "subtipo1", "subtipo2" };

        /// <summary>
        /// The same lists as LoadSubTipo and LoadSubTipoVeiculos, under the names of the subtipo1
        /// and subtipo2 inputs.
        /// </summary>
        public object LoadSubTipo1()
        {
            return LoadSubTipo();
        }

        public object LoadSubTipo2()
        {
            return LoadSubTipoVeiculos();
        }
    }

    // Each day's consumption per vehicle, as it is sent on (ExportJSon gives the same rows to the receiving system).
    public class ControleEnvioConsumoService : ConsumoService
    {
        public ControleEnvioConsumoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Controle de Envio de Consumo";

        /// <summary>
        /// One row per calendar day and vehicle; Registros is the number of ConsumoVeiculos rows
        /// that day.
        /// </summary>
        protected override string Consulta =>
            "SELECT CAST(DATA_HORA AS DATE), VEICULO, COUNT(*), SUM(KM), SUM(LITROS), " + Media +
            " FROM ConsumoVeiculos {where} GROUP BY CAST(DATA_HORA AS DATE), VEICULO ORDER BY 1, VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Data", 2, "dd/MM/yyyy"), new Coluna("Veículo", 2), new Coluna("Registros"), new Coluna("Km", 1, "0.0"),
            new Coluna("Litros", 1, "0.00"), new Coluna("Média (km/l)", 1, "0.00"),
        };

        protected override string[] Parametros => new[] { "datainicio", "datafim", "tipodata" };

        /// <summary>
        /// Runs the grid's query with the same filter and writes the day as yyyy-MM-dd text; the
        /// cast requires the provider to read the day as a DateTime.
        /// </summary>
        public object ExportJSon()
        {
            return Ler(Consulta).Select(l => new
            {
                data = ((System.DateTime)l[0]).ToString("yyyy-MM-dd"), veiculo = l[1], registros = l[2], km = l[3], litros = l[4], media = l[5],
            }).ToList();
        }
    }

    // The refuellings: the km since the vehicle's previous refuelling and the km/l they give (full-tank method).
    public class ControleAbastecimentoService : Services
    {
        /// <summary>
        /// Each refuelling's odometer minus the vehicle's previous one, in date order; 10000 then
        /// 10600 gives 600 km, and with 40 l that gives 15 km/l. A vehicle's first refuelling has
        /// no previous row, so its km and mean are NULL.
        /// </summary>
        private const string Rodados = "HODOMETRO - LAG(HODOMETRO) OVER (PARTITION BY VEICULO ORDER BY DATA_ABASTECIMENTO)";

        public ControleAbastecimentoService(Filtro filtro) : base((DbContext)null, filtro) { }

        public ControleAbastecimentoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Controle de Abastecimento";

        /// <summary>
        /// The window runs in the inner query, before {where}, so filtering by date or vehicle
        /// still measures each row from its previous refuelling, even one outside the period.
        /// </summary>
        protected override string Consulta =>
            "SELECT DATA_ABASTECIMENTO, VEICULO, MOTORISTA, COMBUSTIVEL, LITROS, HODOMETRO, RODADOS, 1e0 * RODADOS / NULLIF(LITROS, 0) " +
            "FROM (SELECT Abastecimentos.*, " + Rodados + " AS RODADOS FROM Abastecimentos) a {where} ORDER BY VEICULO, DATA_ABASTECIMENTO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Data", 2, "dd/MM/yyyy HH:mm"), new Coluna("Veículo", 2), new Coluna("Motorista", 3), new Coluna("Combustível", 2),
            new Coluna("Litros", 1, "0.00"), new Coluna("Hodômetro", 1, "0.0"), new Coluna("Km rodados", 1, "0.0"), new Coluna("Média (km/l)", 1, "0.00"),
        };

        /// <summary>
        /// Unqualified names refer to the derived table a, which keeps every column of
        /// Abastecimentos.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "CAST(DATA_ABASTECIMENTO AS DATE)", "entre", "Período"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("motoristas", "MOTORISTA", "lista", "Motoristas"),
            new CampoFiltro("combustivel", "COMBUSTIVEL", "lista", "Combustível"),
        };
    }
}
