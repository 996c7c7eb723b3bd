/*
 * Lists the macros sent from vehicles, with the driver's name, and feeds the Params page with the
 * vehicles, macros and macro filters to choose from. Every query reads MacrosEnviadas under alias
 * m with the same filter object. Each list therefore narrows by what is already chosen, as long as
 * the filter names columns that query has.
 */
using System.Data.Entity;
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The on-board macros the drivers sent (table MacrosEnviadas), and the lists the Params page chooses them from.
    public class MacrosService : Services
    {
        public MacrosService(Repository<TabelasRepositorio> tabelas, Repository<Motoristas> motoristas, Repository<Coletores> coletores,
            Repository<SetoresRealizados> setores, Repository<Configuracoes> configuracoes, Repository<Operacoes> operacoes,
            Repository<GruposControleVeiculos> grupos, Repository<VinculacaoUsuarioMelvovio> usuarios, IFiltro filtro, DbContext contexto)
            : base(contexto, filtro) { }

        protected override string Titulo => "Macros";

        /// <summary>
        /// The LEFT JOIN keeps macros whose driver is missing or unknown; for those the name comes
        /// out NULL.
        /// </summary>
        protected override string Consulta =>
            "SELECT m.DATA_HORA, m.VEICULO, mo.NOME, m.MACRO, m.FILTRO, m.TEXTO FROM MacrosEnviadas m " +
            "LEFT JOIN Motoristas mo ON mo.ID = m.MOTORISTA {where} ORDER BY m.DATA_HORA, m.VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Data", 2, "dd/MM/yyyy HH:mm"), new Coluna("Veículo", 2), new Coluna("Motorista", 3),
            new Coluna("Macro", 2), new Coluna("Filtro", 2), new Coluna("Texto", 4),
        };

        protected override string[] Parametros => new[] { "dataInicio", "dataFim", "macros", "FiltrosMacros" };

        /// <summary>
        /// Each field pairs a filter key with a column and a kind of match. The aliases g, s and u
        /// used by the control-group, macro-sector and user fields are joined only in
        /// LoadVeiculos's query; the report and the other lists join only m and mo.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "m.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "m.DATA_HORA", "entre", "Período"),
            new CampoFiltro("dataSetores", "m.DATA_HORA", "entre", "Período"),
            new CampoFiltro("operacoes", "m.OPERACAO", "lista", "Operações"),
            new CampoFiltro("grupodecontrole", "g.GRUPO", "lista", "Grupos de controle"),
            new CampoFiltro("macrosetor", "s.MACRO_SETOR", "lista", "Macrossetores"),
            new CampoFiltro("usuario", "u.CODIGO_USUARIO", "igual", "Usuário"),
            new CampoFiltro("veiculos", "m.VEICULO", "selecionar", "Veículos"),
            new CampoFiltro("macros", "m.MACRO", "selecionar", "Macros"),
            new CampoFiltro("filtroMacros", "m.FILTRO", "selecionar", "Filtros"),
        };

        // The filters (answers) the chosen macros were sent with.
        public object LoadFiltrosMacros()
        {
            return Ler("SELECT DISTINCT m.FILTRO FROM MacrosEnviadas m {where} ORDER BY m.FILTRO").Select(l => l[0]).ToList();
        }

        // The macros the chosen vehicles sent in the period.
        public object LoadMacros()
        {
            return Ler("SELECT DISTINCT m.MACRO FROM MacrosEnviadas m {where} ORDER BY m.MACRO").Select(l => l[0]).ToList();
        }

        // The vehicles that sent macros, by operation, control group and macro-sector; only the user's own (0: every vehicle).
        public object LoadVeiculos(int codigoUsuarioDashboard)
        {
            // The item is added to this instance's own filter, so any later query on the same
            // service also carries the user restriction.
            if (codigoUsuarioDashboard != 0) filtro.Itens.Add(new ItemFiltro { campo = "usuario", valor = codigoUsuarioDashboard.ToString() });
            // The LEFT JOINs repeat a vehicle once for each group, sector and user link it has,
            // and DISTINCT collapses the repeats. Vehicles with no such link still appear unless a
            // filter on g, s or u excludes them.
            return Ler("SELECT DISTINCT m.VEICULO FROM MacrosEnviadas m LEFT JOIN GruposControleVeiculos g ON g.VEICULO = m.VEICULO " +
                       "LEFT JOIN SetoresRealizados s ON s.VEICULO = m.VEICULO LEFT JOIN VinculacaoUsuarioMelvovio u ON u.VEICULO = m.VEICULO " +
                       "{where} ORDER BY m.VEICULO").Select(l => l[0]).ToList();
        }
    }
}
