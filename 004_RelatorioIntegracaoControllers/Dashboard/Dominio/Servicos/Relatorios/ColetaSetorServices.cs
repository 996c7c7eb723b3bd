/*
 * Holds the collection-by-sector reports, each a single SQL statement over SetoresRealizados. The
 * subclasses set the title, query and columns. ColetaSetorService shares the macro-sector label, a
 * FROM clause carrying the {where} marker, the filter fields and a per-database choice of date
 * functions.
 */
using System.Data.Entity;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using FirebirdSql.Data.FirebirdClient;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The collection-by-sector widgets: on the collections done (SetoresRealizados S), the macro-sectors named in
    // TabelasRepositorio (T), the drivers (Motoristas M) and the sectors planned (SetoresAtivos).
    public abstract class ColetaSetorService : Services
    {
        /// <summary>
        /// The description from TabelasRepositorio when one matches, else the raw code, so
        /// collections with an unknown code still get a label.
        /// </summary>
        protected const string Macro = "COALESCE(T.DESCRICAO, S.MACRO_SETOR)";

        /// <summary>
        /// The table name and company sit in the ON clause rather than in WHERE, so the LEFT JOIN
        /// keeps collections that have no matching description.
        /// </summary>
        protected const string ComMacro = "FROM SetoresRealizados S LEFT JOIN TabelasRepositorio T " +
            "ON T.TABELA = 'MACRO_SETOR' AND T.CODIGO = S.MACRO_SETOR AND T.CODIGO_EMPRESA = S.CODIGO_EMPRESA {where} ";

        protected ColetaSetorService(IFiltro filtro) : base((DbContext)null, filtro) { }

        protected ColetaSetorService(Interfaces.Repository.IRepository repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        // Date arithmetic has no form common to both databases: the Firebird one, else the MariaDB one.
        protected string Sql(string mariadb, string firebird)
        {
            // Chosen by the connection's type: only an FbConnection gets the Firebird text, and
            // any other provider gets the MariaDB one.
            return contexto.Database.Connection is FbConnection ? firebird : mariadb;
        }

        /// <summary>
        /// Columns are qualified with S, which fits every query that aliases SetoresRealizados as
        /// S. data compares only the start's date part, so the end day of an entre range counts
        /// whole.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "S.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "CAST(S.DATA_INICIO AS DATE)", "entre", "Período"),
            new CampoFiltro("setores", "S.SETOR", "lista", "Setores"),
            new CampoFiltro("macrosetor", "S.MACRO_SETOR", "lista", "Macro-setores"),
            new CampoFiltro("veiculos", "S.VEICULO", "lista", "Veículos"),
            new CampoFiltro("motoristas", "S.CODIGO_MOTORISTA", "lista", "Motoristas"),
        };
    }

    public class TempoProdutivoTotalService : ColetaSetorService
    {
        public TempoProdutivoTotalService(IFiltro filtro) : base(filtro) { }

        public TempoProdutivoTotalService(Repository<SetoresRealizados> setores, Repository<TabelasRepositorio> tabelas, IFiltro filtro) : base(setores, filtro) { }

        protected override string Titulo => "Tempo Produtivo Total";

        /// <summary>
        /// Minutes from start to end are summed per macro-sector and divided by 6e1 to give hours,
        /// so 90 and 30 minutes give 2.0. The floating literal stops integer minute sums from being
        /// truncated.
        /// </summary>
        protected override string Consulta =>
            "SELECT " + Macro + ", COUNT(*), SUM(" + Sql("TIMESTAMPDIFF(MINUTE, S.DATA_INICIO, S.DATA_FIM)", "DATEDIFF(MINUTE, S.DATA_INICIO, S.DATA_FIM)") + ") / 6e1 " +
            ComMacro + "GROUP BY " + Macro + " ORDER BY 1";

        protected override Coluna[] Colunas => new[] { new Coluna("Macro-setor", 3), new Coluna("Coletas"), new Coluna("Tempo produtivo (h)", 2, "0.0") };
    }

    public class PesoMacroSetorService : ColetaSetorService
    {
        public PesoMacroSetorService(IFiltro filtro) : base(filtro) { }

        public PesoMacroSetorService(Repository<SetoresRealizados> setores, Repository<TabelasRepositorio> tabelas, IFiltro filtro) : base(setores, filtro) { }

        protected override string Titulo => "Peso por Macro-setor";

        /// <summary>
        /// COUNT(DISTINCT S.SETOR) counts sectors, not collections, so a sector collected twice
        /// counts once.
        /// </summary>
        protected override string Consulta => "SELECT " + Macro + ", COUNT(DISTINCT S.SETOR), SUM(S.PESO) " + ComMacro + "GROUP BY " + Macro + " ORDER BY 1";

        protected override Coluna[] Colunas => new[] { new Coluna("Macro-setor", 3), new Coluna("Setores"), new Coluna("Peso (kg)", 2, "0.0") };
    }

    public class PesoColetaMacroSetorService : ColetaSetorService
    {
        public PesoColetaMacroSetorService(IFiltro filtro) : base(filtro) { }

        public PesoColetaMacroSetorService(Repository<SetoresRealizados> setores, Repository<TabelasRepositorio> tabelas, IFiltro filtro) : base(setores, filtro) { }

        protected override string Titulo => "Peso por Coleta e Macro-setor";

        /// <summary>
        /// 1e0 forces floating division, so 3 collections weighing 100 kg give 33.3 kg per
        /// collection. NULLIF turns zero km into NULL, so the per-km weight is NULL instead of a
        /// division error.
        /// </summary>
        protected override string Consulta =>
            "SELECT " + Macro + ", COUNT(*), SUM(S.PESO), 1e0 * SUM(S.PESO) / COUNT(*), 1e0 * SUM(S.PESO) / NULLIF(SUM(S.KM), 0) " +
            ComMacro + "GROUP BY " + Macro + " ORDER BY 1";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Macro-setor", 3), new Coluna("Coletas"), new Coluna("Peso (kg)", 2, "0.0"),
            new Coluna("Peso por coleta (kg)", 2, "0.0"), new Coluna("Peso por km (kg)", 2, "0.0"),
        };
    }

    public class KmColetaTotalSetorService : ColetaSetorService
    {
        public KmColetaTotalSetorService(IFiltro filtro) : base(filtro) { }

        public KmColetaTotalSetorService(Repository<SetoresRealizados> setores, Repository<TabelasRepositorio> tabelas, IFiltro filtro) : base(setores, filtro) { }

        protected override string Titulo => "Km de Coleta por Setor";

        /// <summary>
        /// Grouped by sector and label, so a sector found under two macro-sectors gives two rows.
        /// </summary>
        protected override string Consulta => "SELECT S.SETOR, " + Macro + ", COUNT(*), SUM(S.KM) " + ComMacro + "GROUP BY S.SETOR, " + Macro + " ORDER BY 1";

        protected override Coluna[] Colunas => new[] { new Coluna("Setor", 3), new Coluna("Macro-setor", 3), new Coluna("Coletas"), new Coluna("Km", 2, "0.0") };
    }

    public class KmColetaTotalSemanaService : ColetaSetorService
    {
        public KmColetaTotalSemanaService(IFiltro filtro) : base(filtro) { }

        public KmColetaTotalSemanaService(Repository<SetoresRealizados> setores, Repository<TabelasRepositorio> tabelas, IFiltro filtro) : base(setores, filtro) { }

        protected override string Titulo => "Km de Coleta por Semana";

        // The Monday that starts the collection's week.
        private string Semana => Sql("DATE_SUB(CAST(S.DATA_INICIO AS DATE), INTERVAL WEEKDAY(S.DATA_INICIO) DAY)",
            "DATEADD(DAY, -MOD(EXTRACT(WEEKDAY FROM S.DATA_INICIO) + 6, 7), CAST(S.DATA_INICIO AS DATE))");

        /// <summary>
        /// MariaDB's WEEKDAY counts Monday as 0, but Firebird's EXTRACT(WEEKDAY) counts Sunday as
        /// 0, so adding 6 and taking mod 7 gives the days since Monday. A Sunday (0) goes back 6
        /// days and a Wednesday (3) goes back 2.
        /// </summary>
        protected override string Consulta =>
            "SELECT " + Semana + ", COUNT(*), COUNT(DISTINCT S.SETOR), SUM(S.KM) FROM SetoresRealizados S {where} GROUP BY " + Semana + " ORDER BY 1";

        protected override Coluna[] Colunas => new[] { new Coluna("Semana de", 2, "dd/MM/yyyy"), new Coluna("Coletas"), new Coluna("Setores"), new Coluna("Km", 2, "0.0") };
    }

    public class OperacionalSinteticoService : ColetaSetorService
    {
        public OperacionalSinteticoService(IFiltro filtro) : base(filtro) { }

        public OperacionalSinteticoService(Repository<SetoresRealizados> realizados, Repository<SetoresAtivos> ativos, IFiltro filtro) : base(realizados, filtro) { }

        protected override string Titulo => "Operacional Sintético";

        // Each sector planned for a day (A) against the collections done in it that day (S).
        protected override string Consulta =>
            "SELECT A.SETOR, COUNT(DISTINCT A.ID), COUNT(DISTINCT CASE WHEN S.ID IS NOT NULL THEN A.ID END), " +
            "1e2 * COUNT(DISTINCT CASE WHEN S.ID IS NOT NULL THEN A.ID END) / COUNT(DISTINCT A.ID), COALESCE(SUM(S.KM), 0), COALESCE(SUM(S.PESO), 0) " +
            "FROM SetoresAtivos A LEFT JOIN SetoresRealizados S ON S.CODIGO_EMPRESA = A.CODIGO_EMPRESA AND S.SETOR = A.SETOR " +
            "AND CAST(S.DATA_INICIO AS DATE) = A.DATA_PREVISTA {where} GROUP BY A.SETOR ORDER BY 1";

        /// <summary>
        /// Previstos counts planned rows, and Realizados counts those with at least one matching
        /// collection. The percentage is the floating ratio of the two, so 3 of 4 gives 75.0. Km
        /// and weight sum over the joined collections, and COALESCE shows 0 where there were none.
        /// </summary>
        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Setor", 3), new Coluna("Previstos"), new Coluna("Realizados"), new Coluna("% realizado", 2, "0.0"),
            new Coluna("Km", 2, "0.0"), new Coluna("Peso (kg)", 2, "0.0"),
        };

        /// <summary>
        /// These fields replace the shared ones because this query's main table is A: the date
        /// filters the planned day, and vehicle or driver items match no field, so they are
        /// ignored.
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "A.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "A.DATA_PREVISTA", "entre", "Período"),
            new CampoFiltro("setores", "A.SETOR", "lista", "Setores"),
            new CampoFiltro("macrosetor", "A.MACRO_SETOR", "lista", "Macro-setores"),
        };
    }

    public class CumprimentoVerificacaoSetoresService : ColetaSetorService
    {
        public CumprimentoVerificacaoSetoresService(IFiltro filtro) : base(filtro) { }

        public CumprimentoVerificacaoSetoresService(Repository<SetoresRealizados> setores, Repository<Motoristas> motoristas, IFiltro filtro) : base(setores, filtro) { }

        protected override string Titulo => "Cumprimento da Verificação dos Setores";

        /// <summary>
        /// One row per collection, with no grouping; the LEFT JOIN keeps collections with no driver
        /// record, whose name is empty. 8 of 10 points gives 80.0, and zero planned points gives
        /// NULL.
        /// </summary>
        protected override string Consulta =>
            "SELECT S.DATA_INICIO, S.SETOR, M.NOME, S.VEICULO, S.PONTOS_PREVISTOS, S.PONTOS_VERIFICADOS, " +
            "1e2 * S.PONTOS_VERIFICADOS / NULLIF(S.PONTOS_PREVISTOS, 0) " +
            "FROM SetoresRealizados S LEFT JOIN Motoristas M ON M.ID = S.CODIGO_MOTORISTA {where} ORDER BY S.DATA_INICIO, S.SETOR";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Início", 2, "dd/MM/yyyy HH:mm"), new Coluna("Setor", 3), new Coluna("Motorista", 3), new Coluna("Veículo", 2),
            new Coluna("Pontos previstos"), new Coluna("Pontos verificados"), new Coluna("% verificado", 2, "0.0"),
        };
    }
}
