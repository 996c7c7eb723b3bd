/*
 * Builds the demand and task reports on top of Services. A generic base chooses the table, the
 * grouping columns and the filter fields from T, and three abstract layers give the monthly,
 * open-now and closing-time variants. GetData runs the report's SQL through Relatorio and then
 * passes the rows through Agrupar, which the open-now, closing-time and weekday reports override
 * to count in C#. GetDataDetalhamento does the same with Detalhar for the drill-down rows. The
 * concrete classes only bind T and a title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Interfaces.Repository;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The demand and task reports, on table T (Demandas or Tarefas): by weekday, by month, open now by hours,
    // mean closing time. Weekdays and hours between two moments have no SQL that runs on both MariaDB and
    // Firebird, so those reports read the rows and Agrupar counts them.
    public abstract class DemandasTarefasService<T> : Services where T : class
    {
        /// <summary>
        /// This constructor skips the rewrite of "mes" filter items that the other constructor
        /// does.
        /// </summary>
        protected DemandasTarefasService() { }

        /// <summary>
        /// The base constructor runs first, so this.filtro is already set when the loop below
        /// changes the items.
        /// </summary>
        protected DemandasTarefasService(IRepository repositorio, IFiltro filtro) : base(repositorio, filtro)
        {
            // A chart's month point comes as "mes" "igual" "MM/yyyy": the whole month.
            foreach (var item in this.filtro.Itens.Where(i => i.campo == "mes")) item.tipo = "mes";
        }

        /// <summary>
        /// The class name of T doubles as the SQL table name and as a column header, so renaming
        /// Demandas or Tarefas changes the queries.
        /// </summary>
        protected string Tabela => typeof(T).Name;

        // Demands are grouped by their service sub-type, tasks by their team: the code column, its name column, its label.
        protected string Chave => typeof(T) == typeof(Demandas) ? "CODIGO_SUB_TIPO_SERVICO" : "CODIGO_EQUIPE";

        protected string Grupo => typeof(T) == typeof(Demandas) ? "SUB_TIPO_SERVICO" : "EQUIPE";

        protected string DescricaoGrupo => typeof(T) == typeof(Demandas) ? "Sub-tipo de serviço" : "Equipe";

        // The rows a report reads: the table, or the open or the closed ones.
        protected virtual string Origem => Tabela;

        /// <summary>
        /// The last field's name is the key column in lower case, either "codigo_sub_tipo_servico"
        /// or "codigo_equipe".
        /// </summary>
        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_ABERTURA", "entre", "Abertura"),
            new CampoFiltro("mes", "DATA_ABERTURA", "mes", "Mês"),
            new CampoFiltro("nomeStatus", "NOME_STATUS", "lista", "Status"),
            new CampoFiltro(Chave.ToLower(), Chave, "lista", DescricaoGrupo),
        };

        /// <summary>
        /// Reads from Origem, so drill-downs of the open-now report see only open rows and those of
        /// the closing report see only closed ones. The column order matters, because the Detalhar
        /// overrides read the opening at index 4 and the closing at index 5.
        /// </summary>
        protected override string ConsultaDetalhamento =>
            "SELECT ID, TITULO, " + Grupo + ", NOME_STATUS, DATA_ABERTURA, DATA_FECHAMENTO FROM " + Origem + " {where} ORDER BY DATA_ABERTURA, ID";

        protected override Coluna[] ColunasDetalhamento => new[]
        {
            new Coluna("Número"), new Coluna("Título", 4), new Coluna(DescricaoGrupo, 2), new Coluna("Status", 2),
            new Coluna("Abertura", 2, "dd/MM/yyyy HH:mm"), new Coluna("Fechamento", 2, "dd/MM/yyyy HH:mm"),
        };

        /// <summary>
        /// Relatorio builds the view model from the SQL and the columns, and Agrupar's output then
        /// replaces its rows. A report whose Consulta returns raw rows must therefore override
        /// Agrupar to produce rows shaped like Colunas.
        /// </summary>
        public override IBaseViewModel GetData(bool withoutPlugin = false)
        {
            var vm = Relatorio(Consulta, Colunas, Detalhavel);
            vm.Linhas = Agrupar(vm.Linhas);
            return vm;
        }

        public override IBaseViewModel GetDataDetalhamento()
        {
            var vm = Relatorio(ConsultaDetalhamento, ColunasDetalhamento, false);
            vm.Linhas = Detalhar(vm.Linhas);
            return vm;
        }

        protected virtual List<object[]> Agrupar(List<object[]> linhas) => linhas;

        protected virtual List<object[]> Detalhar(List<object[]> linhas) => linhas;

        /// <summary>
        /// Returns the hours between two moments as a double, so an item opened at 8:00 and closed
        /// at 17:30 gives 9.5. Both arguments must be DateTime values for the casts to succeed.
        /// </summary>
        protected static double Horas(object de, object ate) => ((DateTime)ate - (DateTime)de).TotalHours;
    }

    // Opened per month and status.
    public abstract class MensaisService<T> : DemandasTarefasService<T> where T : class
    {
        protected MensaisService() { }

        protected MensaisService(IRepository repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        /// <summary>
        /// MIN(DATA_ABERTURA) stands for the whole month group, because any date in it displays the
        /// same under the "MM/yyyy" format. Openings on the 5th and the 12th of one month therefore
        /// show as a single row for that month. Grouping by both year and month keeps equal months
        /// of different years apart.
        /// </summary>
        protected override string Consulta =>
            "SELECT MIN(DATA_ABERTURA), NOME_STATUS, COUNT(*) FROM " + Tabela + " {where} " +
            "GROUP BY EXTRACT(YEAR FROM DATA_ABERTURA), EXTRACT(MONTH FROM DATA_ABERTURA), NOME_STATUS " +
            "ORDER BY EXTRACT(YEAR FROM DATA_ABERTURA), EXTRACT(MONTH FROM DATA_ABERTURA), NOME_STATUS";

        protected override Coluna[] Colunas => new[] { new Coluna("Mês", 2, "MM/yyyy"), new Coluna("Status", 2), new Coluna(Tabela) };
    }

    // The open ones, by whole hours since opened ("Agora" under one hour) and status.
    public abstract class TempoRealService<T> : DemandasTarefasService<T> where T : class
    {
        protected TempoRealService() { }

        protected TempoRealService(IRepository repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        /// <summary>
        /// A derived table that keeps only the rows not yet closed; the filter's {where} then
        /// applies to it under the alias t.
        /// </summary>
        protected override string Origem => "(SELECT * FROM " + Tabela + " WHERE DATA_FECHAMENTO IS NULL) t";

        /// <summary>
        /// Fetches one row per open item, and Agrupar works out the hours in C#.
        /// </summary>
        protected override string Consulta => "SELECT DATA_ABERTURA, NOME_STATUS FROM " + Origem + " {where}";

        protected override Coluna[] Colunas => new[] { new Coluna("Aberta há"), new Coluna("Status", 2), new Coluna(Tabela) };

        /// <summary>
        /// Groups on whole hours open and on status, then sorts by hours and by status, turning
        /// hour 0 into "Agora". Three items with the same status, open 0.4 h, 2.1 h and 2.9 h, give
        /// "Agora" with 1 and "2h" with 2.
        /// </summary>
        protected override List<object[]> Agrupar(List<object[]> linhas) =>
            linhas.GroupBy(l => new { horas = Aberta(l[0]), status = (string)l[1] }).OrderBy(g => g.Key.horas).ThenBy(g => g.Key.status)
                .Select(g => new object[] { g.Key.horas == 0 ? "Agora" : g.Key.horas + "h", g.Key.status, g.Count() }).ToList();

        // The chart's point: quantidadeHoras (0 for "Agora").
        protected override List<object[]> Detalhar(List<object[]> linhas)
        {
            // An empty or blank value shows every open row. Otherwise a row is kept when its whole
            // hours since DATA_ABERTURA (index 4), written as text, equal the trimmed value, so
            // "0" selects the "Agora" rows.
            var horas = filtro.PegarValorCampo("quantidadeHoras");
            return string.IsNullOrWhiteSpace(horas) ? linhas : linhas.Where(l => Aberta(l[4]).ToString() == horas.Trim()).ToList();
        }

        /// <summary>
        /// The cast to int truncates, so 1.99 hours counts as 1. DateTime.Now is read on each call,
        /// so the result depends on the moment of the request.
        /// </summary>
        private static int Aberta(object abertura) => (int)Horas(abertura, DateTime.Now);
    }

    // The closed ones: how many and their mean hours from opening to closing, per group (the hidden key links to Detalhamento).
    public abstract class TempoMedioFechamentoService<T> : DemandasTarefasService<T> where T : class
    {
        protected TempoMedioFechamentoService() { }

        protected TempoMedioFechamentoService(IRepository repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        /// <summary>
        /// Keeps only closed rows, so DATA_FECHAMENTO is a date in every row that Agrupar and
        /// Detalhar pass to Horas.
        /// </summary>
        protected override string Origem => "(SELECT * FROM " + Tabela + " WHERE DATA_FECHAMENTO IS NOT NULL) t";

        protected override bool Detalhavel => true;

        /// <summary>
        /// Fetches the key, the name and both dates of each closed item, ordered by group name.
        /// LINQ GroupBy keeps that first-seen order in Agrupar's output.
        /// </summary>
        protected override string Consulta => "SELECT " + Chave + ", " + Grupo + ", DATA_ABERTURA, DATA_FECHAMENTO FROM " + Origem + " {where} ORDER BY " + Grupo;

        protected override Coluna[] Colunas => new[] { new Coluna(DescricaoGrupo, 3), new Coluna(Tabela + " fechadas", 2), new Coluna("Tempo médio (h)", 2, "0.0") };

        /// <summary>
        /// Adds a header for the hours column that Detalhar appends to each row.
        /// </summary>
        protected override Coluna[] ColunasDetalhamento => base.ColunasDetalhamento.Concat(new[] { new Coluna("Horas", 1, "0.0") }).ToArray();

        /// <summary>
        /// Produces one row per key: the key, the name taken from the group's first row, the count
        /// and the mean hours. Two closed items of 10 and 20 hours give a count of 2 and a mean of
        /// 15.0.
        /// </summary>
        protected override List<object[]> Agrupar(List<object[]> linhas) =>
            linhas.GroupBy(l => Convert.ToInt32(l[0])).Select(g => new object[] { g.Key, g.First()[1], g.Count(), g.Average(l => Horas(l[2], l[3])) }).ToList();

        /// <summary>
        /// Appends to each detail row the hours from DATA_ABERTURA (index 4) to DATA_FECHAMENTO
        /// (index 5).
        /// </summary>
        protected override List<object[]> Detalhar(List<object[]> linhas) =>
            linhas.Select(l => l.Concat(new object[] { Horas(l[4], l[5]) }).ToArray()).ToList();
    }

    public class DemandasDiaSemanaService : DemandasTarefasService<Demandas>
    {
        /// <summary>
        /// Index i matches the numeric value of DayOfWeek, where Sunday is 0 and Saturday is 6.
        /// </summary>
        private static readonly string[] Dias = { "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira", "Quinta-feira", "Sexta-feira", "Sábado" };

        public DemandasDiaSemanaService() { }

        public DemandasDiaSemanaService(Repository<Demandas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Demandas por Dia da Semana";

        /// <summary>
        /// Fetches only the opening moment, and the weekday is found in C#.
        /// </summary>
        protected override string Consulta => "SELECT DATA_ABERTURA FROM Demandas {where}";

        /// <summary>
        /// Each of the seven days yields a row, with a count of 0 when no demand opened on that
        /// day.
        /// </summary>
        protected override Coluna[] Colunas => new[] { new Coluna("Dia da semana", 2), new Coluna("Demandas") };

        // Opened on each weekday, Sunday first.
        protected override List<object[]> Agrupar(List<object[]> linhas) =>
            Dias.Select((dia, i) => new object[] { dia, linhas.Count(l => (int)((DateTime)l[0]).DayOfWeek == i) }).ToList();
    }

    /// <summary>
    /// Only the repository constructor of these concrete classes rewrites the "mes" filter items;
    /// the parameterless one does not.
    /// </summary>
    public class DemandasMensaisService : MensaisService<Demandas>
    {
        public DemandasMensaisService() { }

        public DemandasMensaisService(Repository<Demandas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Demandas Mensais";
    }

    public class TarefasMensaisService : MensaisService<Tarefas>
    {
        public TarefasMensaisService() { }

        public TarefasMensaisService(Repository<Tarefas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Tarefas Mensais";
    }

    public class DemandasTempoRealService : TempoRealService<Demandas>
    {
        public DemandasTempoRealService() { }

        public DemandasTempoRealService(Repository<Demandas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Demandas em Tempo Real";
    }

    public class TarefasTempoRealService : TempoRealService<Tarefas>
    {
        public TarefasTempoRealService() { }

        public TarefasTempoRealService(Repository<Tarefas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Tarefas em Tempo Real";
    }

    public class TempoMedioFechamentoDemandasService : TempoMedioFechamentoService<Demandas>
    {
        public TempoMedioFechamentoDemandasService() { }

        public TempoMedioFechamentoDemandasService(Repository<Demandas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Tempo Médio de Fechamento de Demandas";
    }

    /// <summary>
    /// As with its siblings, this class only binds T to Tarefas and sets the title; the query,
    /// grouping and hours come from TempoMedioFechamentoService.
    /// </summary>
    public class TempoMedioFechamentoTarefasService : TempoMedioFechamentoService<Tarefas>
    {
        public TempoMedioFechamentoTarefasService() { }

        public TempoMedioFechamentoTarefasService(Repository<Tarefas> repositorio, IFiltro filtro) : base(repositorio, filtro) { }

        protected override string Titulo => "Tempo Médio de Fechamento de Tarefas";
    }
}
