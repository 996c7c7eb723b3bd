/*
 * Builds the punctuality panel as one grouped query over operation alarms. Each alarm is joined to
 * its line terminal, company and alarm description, and optionally to justification and treatment
 * rows. The filter narrows by company, alarm date and line before grouping. The constructor that
 * takes sizes passes the width to setTotalWidth, treating a missing width as 0. The constructor
 * that takes only a filter gives the base a null context.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The punctuality panel: per company, line terminal and kind of alarm, the operation alarms of the period with
    // how many were justified and treated, and how many line terminals the terminal's vehicles go on to.
    public class PainelPontualidadeService : Services
    {
        public PainelPontualidadeService(Filtro filtro) : base((System.Data.Entity.DbContext)null, filtro) { }

        public PainelPontualidadeService(Filtro filtro, Repository<LinhasTerminais> terminais, Repository<LinhasEnlaces> enlaces,
            Repository<Empresas> empresas, Repository<AlarmesOperacao> alarmes, Repository<AlarmesJustificativas> justificativas,
            Repository<DescricaoAlarmesOperacao> descricoes, Repository<TratamentoAlarmeOperacao> tratamentos, int? width, int? height)
            : base(alarmes, filtro)
        {
            setTotalWidth(width ?? 0);
        }

        protected override string Titulo => "Painel de Pontualidade";

        /// <summary>
        /// The LEFT JOINs repeat an alarm once for each justification-treatment pair, so every
        /// count is DISTINCT on the alarm. Example: one alarm with 2 justifications and 3
        /// treatments makes 6 rows but still counts 1 occurrence, 1 justified and 1 treated; a
        /// missing match is NULL and is not counted. Grouping by t.ID keeps the correlated enlace
        /// count to one value per terminal.
        /// </summary>
        protected override string Consulta =>
            "SELECT e.NOME, t.LINHA, t.TERMINAL, d.DESCRICAO, COUNT(DISTINCT a.ID), COUNT(DISTINCT j.CODIGO_ALARME), COUNT(DISTINCT r.CODIGO_ALARME), " +
            "(SELECT COUNT(*) FROM LinhasEnlaces l WHERE l.CODIGO_LINHA_TERMINAL = t.ID) " +
            "FROM AlarmesOperacao a JOIN LinhasTerminais t ON t.ID = a.CODIGO_LINHA_TERMINAL JOIN Empresas e ON e.ID = a.CODIGO_EMPRESA " +
            "JOIN DescricaoAlarmesOperacao d ON d.ID = a.CODIGO_DESCRICAO LEFT JOIN AlarmesJustificativas j ON j.CODIGO_ALARME = a.ID " +
            "LEFT JOIN TratamentoAlarmeOperacao r ON r.CODIGO_ALARME = a.ID {where} " +
            "GROUP BY e.NOME, t.ID, t.LINHA, t.TERMINAL, d.DESCRICAO ORDER BY e.NOME, t.LINHA, t.TERMINAL, d.DESCRICAO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Empresa", 2), new Coluna("Linha"), new Coluna("Terminal", 2), new Coluna("Alarme", 2),
            new Coluna("Ocorrências"), new Coluna("Justificadas"), new Coluna("Tratadas"), new Coluna("Enlaces"),
        };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "a.CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "a.DATA_ALARME", "entre", "Período"),
            new CampoFiltro("linhas", "t.LINHA", "lista", "Linhas"),
        };
    }
}
