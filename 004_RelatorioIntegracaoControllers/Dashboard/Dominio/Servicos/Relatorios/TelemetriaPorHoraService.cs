/*
 * Builds a paged, grouped telemetry report whose pair of tables is picked at run time from the
 * filter's "tipo", plus lookup methods that feed the filter's choices. Consulta wraps the Horas
 * derived table, groups it by a key chosen from the ranking_sintetico and agrupado switches, and
 * pages it with page. Colunas follows the same switches so that headers line up with the selected
 * values. The lookup methods (LoadSubtipo only when given vinculoPai) overwrite the campos field,
 * and from then on Campos returns those fields for every later query on the same instance.
 */
using System;
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Telemetry by hour: kilometres, hours and alarms of each vehicle and driver (or group, or a drivers' ranking) in the
    // telemetry family that "tipo" names (HRO, HROA1, HROA2, HROM, RO, ROA1, ROA2, ROM; HRO when none), 50 rows a page.
    public class TelemetriaPorHoraService : Services
    {
        /// <summary>
        /// Only these family names ever reach the SQL text: any other "tipo" falls back to the
        /// first entry, and the matched entry's casing is what forms the table names.
        /// </summary>
        private static readonly string[] familias = { "Hro", "Hroa1", "Hroa2", "Hrom", "Ro", "Roa1", "Roa2", "Rom" };
        /// <summary>
        /// Null until a lookup method assigns it; once it is set, Campos returns it in place of the
        /// report's default fields.
        /// </summary>
        private CampoFiltro[] campos;

        /// <summary>
        /// Every overload passes one repository and the filter to the base; the tables each query
        /// reads are named in its SQL text, not chosen by which overload runs.
        /// </summary>
        public TelemetriaPorHoraService(Repository<Operacoes> operacoes, Repository<TelemetriaHro> telemetria, Repository<ConfiguracoesTelemetria> configuracoes, IFiltro filtro)
            : base(operacoes, filtro) { }

        public TelemetriaPorHoraService(Repository<TelemetriaHro> hro, Repository<TelemetriaHroa1> hroa1, Repository<TelemetriaHroa2> hroa2, Repository<TelemetriaHrom> hrom,
            Repository<TelemetriaRo> ro, Repository<TelemetriaRoa1> roa1, Repository<TelemetriaRoa2> roa2, Repository<TelemetriaRom> rom,
            Repository<AlarmesHroTelemetria> ahro, Repository<AlarmesHroa1Telemetria> ahroa1, Repository<AlarmesHroa2Telemetria> ahroa2, Repository<AlarmesHromTelemetria> ahrom,
            Repository<AlarmesRoTelemetria> aro, Repository<AlarmesRoa1Telemetria> aroa1, Repository<AlarmesRoa2Telemetria> aroa2, Repository<AlarmesRomTelemetria> arom,
            Repository<OperacoesVinculacoesTabelas> tabelas, Repository<Operacoes> operacoes, Repository<Veiculos> veiculos, Repository<Motoristas> motoristas,
            Repository<Agrupamento> agrupamento, Repository<DescricaoAlarmesOperacao> descricoes, IFiltro filtro)
            : base(hro, filtro) { }

        public TelemetriaPorHoraService(Repository<VinculacoesRegistros> vinculacoes, IFiltro filtro) : base(vinculacoes, filtro) { }

        public TelemetriaPorHoraService(Repository<TelemetriaHro> hro, Repository<TelemetriaHroa1> hroa1, Repository<TelemetriaHroa2> hroa2, Repository<TelemetriaHrom> hrom,
            Repository<VinculacoesRegistros> vinculacoes, Repository<Motoristas> motoristas, IFiltro filtro)
            : base(hro, filtro) { }

        public TelemetriaPorHoraService(Repository<TelemetriaHro> hro, Repository<TelemetriaHroa1> hroa1, Repository<TelemetriaHroa2> hroa2, Repository<TelemetriaHrom> hrom,
            Repository<Veiculos> veiculos, Repository<Motoristas> motoristas, Repository<Agrupamento> agrupamento, IFiltro filtro)
            : base(hro, filtro) { }

        public TelemetriaPorHoraService(Repository<Operacoes> operacoes, IFiltro filtro) : base(operacoes, filtro) { }

        /// <summary>
        /// Zero-based page of 50 groups: page 2 skips the first 100.
        /// </summary>
        public int page { get; set; }
        public bool ranking_sintetico { get; set; }
        public bool pontos { get; set; }
        public bool agrupado { get; set; }
        public string Requisicao { get; set; }
        /// <summary>
        /// 1-based position of the SELECT column to sort by; null or any value not above 0 sorts by
        /// column 1, and orderType false appends DESC.
        /// </summary>
        public int? orderBy { get; set; }
        public bool orderType { get; set; } = true;

        private string Familia
        {
            get
            {
                // A missing value becomes an empty string, which matches no family and so yields
                // "Hro"; "roa1" yields "Roa1", which reads TelemetriaRoa1 and
                // AlarmesRoa1Telemetria.
                var tipo = filtro.PegarValorCampo("tipo") ?? "";
                return familias.FirstOrDefault(f => f.Equals(tipo, StringComparison.OrdinalIgnoreCase)) ?? "Hro";
            }
        }

        protected override string Titulo => "Telemetria Por Hora";

        // Each hour of the family with its vehicle, driver, group and the count and penalty points of its alarms.
        private string Horas =>
            "(SELECT t.*, v.DESCRICAO, mo.NOME, COALESCE(ag.GRUPO, '') AS GRUPO, " +
            "COALESCE((SELECT SUM(a.QUANTIDADE) FROM Alarmes" + Familia + "Telemetria a WHERE a.VEICULO = t.VEICULO AND a.MOTORISTA = t.MOTORISTA AND a.DATA_HORA = t.DATA_HORA), 0) AS ALARMES, " +
            "COALESCE((SELECT SUM(a.QUANTIDADE * d.PONTOS) FROM Alarmes" + Familia + "Telemetria a JOIN DescricaoAlarmesOperacao d ON d.ID = a.ALARME " +
            "WHERE a.VEICULO = t.VEICULO AND a.MOTORISTA = t.MOTORISTA AND a.DATA_HORA = t.DATA_HORA), 0) AS PONTOS " +
            "FROM Telemetria" + Familia + " t LEFT JOIN Veiculos v ON v.VEICULO = t.VEICULO LEFT JOIN Motoristas mo ON mo.ID = t.MOTORISTA " +
            "LEFT JOIN Agrupamento ag ON ag.VEICULO = t.VEICULO) r";

        /// <summary>
        /// Grouping key and leading SELECT columns: ranking_sintetico wins over agrupado, and in
        /// the grouped view the hours of vehicles with no group fall under ''.
        /// </summary>
        private string Chave => ranking_sintetico ? "NOME" : agrupado ? "GRUPO" : "VEICULO, DESCRICAO, NOME";

        private string Ocorrencias => pontos ? "PONTOS" : "ALARMES";

        /// <summary>
        /// Filters go in {where} on the derived table r, so they test single hours before grouping;
        /// km_corte therefore filters hourly KM, not a vehicle's total. The rate is per 100 km, and
        /// 1e2 and 1e0 force floating-point division: 6 points over 200 km gives 3, and 90 minutes
        /// gives 1.5 hours. NULLIF turns a zero-km rate into NULL. In ranking mode ROW_NUMBER ranks
        /// the lowest rate first, with more km breaking ties, over all groups before OFFSET, so
        /// positions continue across pages; column 1 is then the rank.
        /// </summary>
        protected override string Consulta =>
            "SELECT " + (ranking_sintetico ? "ROW_NUMBER() OVER (ORDER BY 1e2 * SUM(PONTOS) / NULLIF(SUM(KM), 0), SUM(KM) DESC), " : "") + Chave +
            ", SUM(KM), 1e0 * SUM(MINUTOS) / 60, SUM(" + Ocorrencias + "), 1e2 * SUM(" + Ocorrencias + ") / NULLIF(SUM(KM), 0) FROM " + Horas +
            " {where} GROUP BY " + Chave + " ORDER BY " + (orderBy > 0 ? orderBy + (orderType ? "" : " DESC") : "1") +
            " OFFSET " + page * 50 + " ROWS FETCH NEXT 50 ROWS ONLY";

        protected override Coluna[] Colunas
        {
            get
            {
                // These three header lists mirror Chave's three cases, so a change to one needs
                // the same change to the other or values land under the wrong headings.
                var chave = ranking_sintetico ? new[] { new Coluna("Posição"), new Coluna("Motorista", 3) }
                    : agrupado ? new[] { new Coluna("Agrupamento", 3) }
                    : new[] { new Coluna("Veículo", 2), new Coluna("Descrição", 3), new Coluna("Motorista", 3) };
                var ocorrencias = pontos ? "Pontos" : "Alarmes";
                return chave.Concat(new[] { new Coluna("Km", 1, "0.0"), new Coluna("Horas", 1, "0.0"), new Coluna(ocorrencias), new Coluna(ocorrencias + " por 100 km", 2, "0.00") }).ToArray();
            }
        }

        protected override string[] Parametros => new[]
        {
            "horaInicial", "horaFinal", "operacao", "tipo", "subTipo", "operacaoPagina", "tipo_relatorio", "ranking_sintetico", "pontos", "km_corte", "agrupado", "page",
        };

        protected override CampoFiltro[] Campos => campos ?? new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_HORA", "entre", "Período"),
            new CampoFiltro("operacao", "OPERACAO", "igual", "Operação"),
            new CampoFiltro("subTipo", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("km_corte", "KM", "maior", "Km por hora acima de"),
        };

        // The telemetry families of the operation.
        public object LoadTipo()
        {
            // Keeps only the company filter and the operation filter, matched on Operacoes.ID, so
            // the list holds that operation's family names; the first column of each row is
            // returned as a plain list.
            campos = new[] { new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", ""), new CampoFiltro("operacao", "ID", "igual", "") };
            return Ler("SELECT DISTINCT TIPO FROM Operacoes {where} ORDER BY TIPO").Select(l => l[0]).ToList();
        }

        // The vehicles with telemetry of the family in the period; with "vinculoPai", the sub-items of those links.
        public object LoadSubtipo()
        {
            // Without vinculoPai, lists vehicles from the family table picked by "tipo", through
            // whatever Campos currently returns; with it, the method swaps in company and
            // parent-link filters and lists the child records' descriptions.
            if (string.IsNullOrEmpty(filtro.PegarValorCampo("vinculoPai")))
                return Ler("SELECT DISTINCT VEICULO FROM Telemetria" + Familia + " {where} ORDER BY VEICULO").Select(l => l[0]).ToList();
            campos = new[] { new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", ""), new CampoFiltro("vinculoPai", "VINCULO_PAI", "lista", "") };
            return Ler("SELECT DESCRICAO FROM VinculacoesRegistros {where} ORDER BY DESCRICAO").Select(l => l[0]).ToList();
        }

        // The top link records (VINCULO_PAI 0) of the kind.
        public object LoadVinculacoesRegistros()
        {
            campos = new[] { new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", ""), new CampoFiltro("tipo", "TIPO", "igual", "") };
            // VINCULO_PAI = 0 sits inside the subquery so that the outer {where} can stand as its
            // own clause; each row becomes an id/descricao pair.
            return Ler("SELECT ID, DESCRICAO FROM (SELECT * FROM VinculacoesRegistros WHERE VINCULO_PAI = 0) r {where} ORDER BY DESCRICAO")
                .Select(l => new { id = l[0], descricao = l[1] }).ToList();
        }

        // The operations linked to the kind, groups and macros chosen (the arguments are the filter's own values).
        public object LoadOperacaoGrupoMacro(string tipo, string grupo, string macro)
        {
            // The columns carry the r. prefix so that the filters test the link rows, not the
            // joined Operacoes.
            campos = new[]
            {
                new CampoFiltro("empresas", "r.CODIGO_EMPRESA", "lista", ""), new CampoFiltro("tipo", "r.TIPO", "igual", ""),
                new CampoFiltro("grupo", "r.GRUPO", "selecionar", ""), new CampoFiltro("macro", "r.MACRO", "selecionar", ""),
            };
            // DISTINCT keeps one entry per operation when several link rows point to it.
            return Ler("SELECT DISTINCT o.ID, o.NOME FROM VinculacoesRegistros r JOIN Operacoes o ON o.ID = r.OPERACAO {where} ORDER BY o.NOME")
                .Select(l => new { id = l[0], nome = l[1] }).ToList();
        }
    }
}
