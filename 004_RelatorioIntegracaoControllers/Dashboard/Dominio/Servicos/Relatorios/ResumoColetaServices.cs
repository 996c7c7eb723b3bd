/*
 * Collection reports over Coletas joined to their sector: totals per sector and route, per month,
 * per route, sector and vehicle, and productivity per macro-sector, sector and vehicle. These four
 * build on the abstract base's shared FROM clause and filter fields. There are also the planned
 * routes, read from Setores on a Firebird connection and paged in memory, and each route's monthly
 * indicators set against a historical mean. Hours are minutes / 60, and ratios use NULLIF so that
 * a zero divisor yields NULL.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using FirebirdSql.Data.FirebirdClient;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The reports on the collections done (Coletas, each on a route of a sector: Setores).
    public abstract class ColetasService : Services
    {
        /// <summary>
        /// Ends with {where} and a space, so each query appends its GROUP BY or ORDER BY straight
        /// after it. The filter fields refer to the aliases C and S declared here.
        /// </summary>
        protected const string Origem = "FROM Coletas C JOIN Setores S ON S.ID = C.SETOR_ID {where} ";

        protected ColetasService() { }

        protected ColetasService(DbContext contexto, IFiltro filtro) : base(contexto, filtro) { }

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "C.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "C.DATA_COLETA", "entre", "Período"),
            new CampoFiltro("setores", "S.NOME", "lista", "Setores"),
            new CampoFiltro("veiculos", "C.VEICULO", "lista", "Veículos"),
            new CampoFiltro("operacoes", "C.OPERACAO", "lista", "Operações"),
        };
    }

    public class ResumoColetaService : ColetasService
    {
        public ResumoColetaService() { }

        public ResumoColetaService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Resumo de Coleta";

        /// <summary>
        /// Example: 3 collections totalling 40 km, 8,000 kg and 450 minutes give 7.5 hours and
        /// 200.0 kg/km. The 1e0 factor keeps the division in floating point.
        /// </summary>
        protected override string Consulta =>
            "SELECT S.NOME, S.ROTA, COUNT(*), SUM(C.KM), SUM(C.PESO), SUM(C.MINUTOS) / 6e1, 1e0 * SUM(C.PESO) / NULLIF(SUM(C.KM), 0) " +
            Origem + "GROUP BY S.NOME, S.ROTA ORDER BY S.NOME, S.ROTA";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Setor", 3), new Coluna("Rota", 2), new Coluna("Coletas"), new Coluna("Km", 2, "0.0"),
            new Coluna("Peso (kg)", 2, "0.0"), new Coluna("Horas", 2, "0.0"), new Coluna("kg/km", 2, "0.0"),
        };
    }

    public class ResumoColetaMensalService : ColetasService
    {
        // What "lista" holds, by "tipofiltro".
        private static readonly Dictionary<string, string> listas = new Dictionary<string, string>
        {
            { "setor", "S.NOME" }, { "rota", "S.ROTA" }, { "veiculo", "C.VEICULO" }, { "operacao", "C.OPERACAO" },
        };

        public ResumoColetaMensalService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Resumo de Coleta Mensal";

        /// <summary>
        /// Grouping by year and month keeps the same month of different years apart.
        /// MIN(DATA_COLETA), the month's first collection, stands for the month, is shown as
        /// MM/yyyy and orders the rows.
        /// </summary>
        protected override string Consulta =>
            "SELECT MIN(C.DATA_COLETA), COUNT(*), COUNT(DISTINCT C.VEICULO), SUM(C.KM), SUM(C.PESO), SUM(C.MINUTOS) / 6e1 " +
            Origem + "GROUP BY EXTRACT(YEAR FROM C.DATA_COLETA), EXTRACT(MONTH FROM C.DATA_COLETA) ORDER BY MIN(C.DATA_COLETA)";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Mês", 2, "MM/yyyy"), new Coluna("Coletas"), new Coluna("Veículos"), new Coluna("Km", 2, "0.0"),
            new Coluna("Peso (kg)", 2, "0.0"), new Coluna("Horas", 2, "0.0"),
        };

        protected override CampoFiltro[] Campos
        {
            get
            {
                string coluna;
                // The type is matched in lower case, so "Rota" works as well as "rota". A missing
                // or unknown type falls back to the sector name, and the chosen column is appended
                // as the listafiltro field after the base fields.
                if (!listas.TryGetValue((filtro.PegarValorCampo("tipofiltro") ?? "").ToLower(), out coluna)) coluna = "S.NOME";
                return base.Campos.Concat(new[] { new CampoFiltro("listafiltro", coluna, "lista", "Lista") }).ToArray();
            }
        }

        protected override string[] Parametros => new[] { "datainicio", "datafim", "tipofiltro", "lista" };
    }

    public class SetorAnaliticoPorRotaVeiculoService : ColetasService
    {
        public SetorAnaliticoPorRotaVeiculoService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Rotas Analítico por Veículo";

        /// <summary>
        /// Same totals and kg/km as the sector summary, led by the route and split further by
        /// vehicle.
        /// </summary>
        protected override string Consulta =>
            "SELECT S.ROTA, S.NOME, C.VEICULO, COUNT(*), SUM(C.KM), SUM(C.PESO), SUM(C.MINUTOS) / 6e1, 1e0 * SUM(C.PESO) / NULLIF(SUM(C.KM), 0) " +
            Origem + "GROUP BY S.ROTA, S.NOME, C.VEICULO ORDER BY S.ROTA, S.NOME, C.VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Rota", 2), new Coluna("Setor", 3), new Coluna("Veículo", 2), new Coluna("Coletas"), new Coluna("Km", 2, "0.0"),
            new Coluna("Peso (kg)", 2, "0.0"), new Coluna("Horas", 2, "0.0"), new Coluna("kg/km", 2, "0.0"),
        };

        protected override string[] Parametros => new[] { "tipodata", "datainicio", "datafim", "operacoes", "setores", "veiculos" };
    }

    public class ResumoIndicadoresProdutividadeService : ColetasService
    {
        public ResumoIndicadoresProdutividadeService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Resumo Indicadores";

        /// <summary>
        /// kg per hour is 60 * kg / minutes: 8,000 kg over 480 minutes gives 1,000.0.
        /// </summary>
        protected override string Consulta =>
            "SELECT S.MACRO_SETOR, S.NOME, C.VEICULO, COUNT(*), SUM(C.KM), SUM(C.PESO), SUM(C.MINUTOS) / 6e1, " +
            "1e0 * SUM(C.PESO) / NULLIF(SUM(C.KM), 0), 6e1 * SUM(C.PESO) / NULLIF(SUM(C.MINUTOS), 0) " +
            Origem + "GROUP BY S.MACRO_SETOR, S.NOME, C.VEICULO ORDER BY S.MACRO_SETOR, S.NOME, C.VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Macro-setor", 3), new Coluna("Setor", 3), new Coluna("Veículo", 2), new Coluna("Coletas"), new Coluna("Km", 2, "0.0"),
            new Coluna("Peso (kg)", 2, "0.0"), new Coluna("Horas", 2, "0.0"), new Coluna("kg/km", 2, "0.0"), new Coluna("kg/hora", 2, "0.0"),
        };

        // The groups: grupo = macro-sector, grupo1 = sector, grupo2 = vehicle; tiporelatorio = the operation.
        protected override CampoFiltro[] Campos => base.Campos.Concat(new[]
        {
            new CampoFiltro("datarelatorio", "C.DATA_COLETA", "igual", "Data"),
            new CampoFiltro("horatrabalho", "C.TURNO", "igual", "Turno"),
            new CampoFiltro("tiporelatorio", "C.OPERACAO", "igual", "Operação"),
            new CampoFiltro("grupo", "S.MACRO_SETOR", "lista", "Macro-setor"),
            new CampoFiltro("grupo1", "S.NOME", "lista", "Setor"),
            new CampoFiltro("grupo2", "C.VEICULO", "lista", "Veículo"),
        }).ToArray();

        protected override string[] Parametros => new[] { "dataRelatorio", "horaTrabalho", "tipoRelatorio", "grupo", "grupo1", "grupo2" };

        // The macro-sectors that hold collections.
        public object GetGrupos()
        {
            return Grupos("S.MACRO_SETOR");
        }

        // The sectors of a macro-sector (grupocarregar "grupo1"), or the vehicles of a sector ("grupo2").
        public object GetGrupos1()
        {
            // Any other value of grupocarregar, or none, lists sectors.
            return Grupos(filtro.PegarValorCampo("grupocarregar") == "grupo2" ? "C.VEICULO" : "S.NOME");
        }

        private List<object> Grupos(string coluna)
        {
            // The column is only one of the fixed strings passed above. Reusing Origem applies the
            // filter, so the chosen macro-sector, date and other fields narrow the list.
            return Ler("SELECT DISTINCT " + coluna + " " + Origem + "ORDER BY " + coluna).Select(l => l[0]).ToList();
        }
    }

    // The routes of the sectors as planned; always on the Firebird database its controller hands over.
    public class RotasPlanejadasService : Services
    {
        /// <summary>
        /// Null until Page is set; while null, GetData returns every row.
        /// </summary>
        private int? pagina;

        public RotasPlanejadasService(IFiltro filtro) : base((DbContext)null, filtro) { }

        /// <summary>
        /// Opens a context on a Firebird connection built from the given string.
        /// </summary>
        public RotasPlanejadasService(IFiltro filtro, string connectionString) : base(new ContextEntity(new FbConnection(connectionString)), filtro) { }

        public const int TamanhoPagina = 50;

        // The page (from 0) GetData shows; the exports hold every row.
        public int Page { set { pagina = value; } }

        protected override string Titulo => "Rotas Planejadas";

        protected override string Consulta =>
            "SELECT S.ROTA, S.NOME, S.MACRO_SETOR, S.VEICULO, S.DIAS_SEMANA, S.KM_PLANEJADO FROM Setores S {where} ORDER BY S.ROTA, S.NOME";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Rota", 2), new Coluna("Setor", 3), new Coluna("Macro-setor", 3), new Coluna("Veículo", 2),
            new Coluna("Dias", 2), new Coluna("Km planejado", 2, "0.0"),
        };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "S.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("setores", "S.NOME", "lista", "Setores"),
            new CampoFiltro("setoresrotas", "S.ID", "lista", "Rotas"),
        };

        protected override string[] Parametros => new[] { "setoresrotas", "page" };

        public override IBaseViewModel GetData(bool withoutPlugin = false)
        {
            var vm = (BaseViewModel)base.GetData(withoutPlugin);
            // Paging happens in memory after the whole result has been read. Page 2 skips 100 rows
            // and keeps the next 50, and a page past the end gives an empty list. The cast to
            // BaseViewModel is what allows Linhas to be replaced.
            if (pagina.HasValue) vm.Linhas = vm.Linhas.Skip(pagina.Value * TamanhoPagina).Take(TamanhoPagina).ToList();
            return vm;
        }

        // The Params page, with the companies' routes to choose from in dados["SetoresRotas"].
        public IBaseViewModel GetParams(string connectionString, string empresas)
        {
            // The routes come from a second instance on the given connection whose filter holds
            // only the companies, not this instance's filter.
            var vm = GetParams();
            var filtroEmpresas = new Filtro();
            filtroEmpresas.AddFiltro("empresas", empresas, "", "lista");
            vm.dados.Add("SetoresRotas", new RotasPlanejadasService(filtroEmpresas, connectionString).SetoresRotas());
            return vm;
        }

        // The routes of the given sectors (all when none is given): id, sector and route.
        public object LoadSetoresRotas(string connectionString, string setores)
        {
            var filtroSetores = new Filtro();
            filtroSetores.AddFiltro("setores", setores, "", "lista");
            // A new instance on the Firebird connection runs the query with only the sectors in
            // its filter.
            return new RotasPlanejadasService(filtroSetores, connectionString).SetoresRotas();
        }

        private List<object> SetoresRotas()
        {
            // The cast to object makes a List<object> of anonymous items holding id, sector and
            // route.
            return Ler("SELECT S.ID, S.NOME, S.ROTA FROM Setores S {where} ORDER BY S.NOME, S.ROTA")
                .Select(l => (object)new { id = l[0], setor = l[1], rota = l[2] }).ToList();
        }
    }

    // Each route's indicators in a month against their mean over the months before it.
    public class IndicadoresProdutividadeMesService : Services
    {
        public IndicadoresProdutividadeMesService(Repository<ResumoMensalIndicadoresColeta> indicadores, Repository<Setores> setores, IFiltro filtro)
            : base(indicadores, filtro)
        {
            // mediaHistorica = how many months before mesano the mean takes (every month before it when blank).
            int meses;
            var mes = filtro.PegarValorCampo("mesano");
            DateTime inicio;
            // Example: mesano month 05 with mediaHistorica 3 gives the first day of month 02 of
            // the same year, which replaces any historico item already in the filter. Without a
            // valid number and month the filter is left as it came.
            if (int.TryParse(filtro.PegarValorCampo("mediaHistorica"), out meses) && DateTime.TryParseExact(mes, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out inicio))
            {
                filtro.Itens.RemoveAll(i => i.campo == "historico");
                filtro.Itens.Add(new ItemFiltro { campo = "historico", valor = inicio.AddMonths(-meses).ToString("dd/MM/yyyy"), tipo = "entre" });
            }
        }

        protected override string Titulo => "Indicadores de Produtividade no Mês";

        /// <summary>
        /// The self-join pairs each month's row with the same route and indicator in earlier months
        /// only, so the mean never includes the month itself. R.VALOR is in the GROUP BY so it can
        /// be shown beside the aggregate. Example: 110 against a mean of 100 gives a variation of
        /// 10.0; with no earlier month, the mean and variation are NULL.
        /// </summary>
        protected override string Consulta =>
            "SELECT S.NOME, S.ROTA, R.MACRO, R.VALOR, AVG(1e0 * H.VALOR), 1e2 * (R.VALOR - AVG(1e0 * H.VALOR)) / NULLIF(AVG(1e0 * H.VALOR), 0) " +
            "FROM ResumoMensalIndicadoresColeta R JOIN Setores S ON S.ID = R.SETOR_ID " +
            "LEFT JOIN ResumoMensalIndicadoresColeta H ON H.SETOR_ID = R.SETOR_ID AND H.MACRO = R.MACRO AND H.MES_ANO < R.MES_ANO " +
            "{where} GROUP BY S.NOME, S.ROTA, R.MACRO, R.VALOR ORDER BY S.NOME, S.ROTA, R.MACRO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Setor", 3), new Coluna("Rota", 2), new Coluna("Indicador", 3), new Coluna("No mês", 2, "0.00"),
            new Coluna("Média histórica", 2, "0.00"), new Coluna("Variação %", 2, "0.0"),
        };

        // A route with no month in the window keeps its row (mean blank); one whose months all fall before it drops out.
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "R.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("macros", "R.MACRO", "selecionar", "Indicadores"),
            new CampoFiltro("mesano", "R.MES_ANO", "igual", "Mês"),
            new CampoFiltro("historico", "COALESCE(H.MES_ANO, R.MES_ANO)", "entre", "Média desde"),
        };

        protected override string[] Parametros => new[] { "macros", "mesano", "mediaHistorica" };
    }
}
