/*
 * Produces a paged summary of minute telemetry. One SQL query groups TelemetriaMinuto by vehicle,
 * driver and subtype, and LoadSubTipo lists subtypes for the filter's choices through the same
 * filter fields.
 */
using System.Linq;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Telemetry by minute (one TelemetriaMinuto row a vehicle and minute), on the default database, 50 rows a page.
    public class TelemetriaPorMinutoService : Services
    {
        /// <summary>
        /// Creates its own ContextEntity each time the service is constructed, rather than
        /// receiving one.
        /// </summary>
        public TelemetriaPorMinutoService(Filtro filtro) : base(new ContextEntity(), filtro) { }

        public int page { get; set; }

        protected override string Titulo => "Telemetria Por Minuto";

        /// <summary>
        /// COUNT(*) counts the minute rows in each group. The fixed ORDER BY on the full group key
        /// keeps pages from overlapping, and page 1 starts at the 51st group.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, MOTORISTA, SUBTIPO, MIN(DATA_HORA), MAX(DATA_HORA), COUNT(*), MAX(VALOR) FROM TelemetriaMinuto {where} " +
            "GROUP BY VEICULO, MOTORISTA, SUBTIPO ORDER BY VEICULO, MOTORISTA, SUBTIPO OFFSET " + page * 50 + " ROWS FETCH NEXT 50 ROWS ONLY";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Motorista", 3), new Coluna("Subtipo", 2), new Coluna("Início", 2, "dd/MM/yyyy HH:mm"),
            new Coluna("Fim", 2, "dd/MM/yyyy HH:mm"), new Coluna("Minutos"), new Coluna("Valor máximo", 1, "0.0"),
        };

        protected override string[] Parametros => new[] { "horaInicial", "horaFinal", "operacao", "tipo", "subTipo", "operacaoPagina", "tipo_relatorio", "excessos_penalizados", "page" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("operacao", "OPERACAO", "igual", "Operação"),
            new CampoFiltro("tipo", "TIPO", "igual", "Tipo"),
            new CampoFiltro("subTipo", "SUBTIPO", "lista", "Subtipo"),
            new CampoFiltro("status", "STATUS", "lista", "Situação"),
            new CampoFiltro("data", "DATA_HORA", "entre", "Período"),
        };

        // The subtypes recorded for the chosen type.
        public object LoadSubTipo()
        {
            // Reads without OFFSET, so every distinct subtype under the current filters comes back
            // in one list.
            return Ler("SELECT DISTINCT SUBTIPO FROM TelemetriaMinuto {where} ORDER BY SUBTIPO").Select(l => l[0]).ToList();
        }
    }
}
