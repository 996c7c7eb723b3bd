/*
 * Builds the tachograph report from one SQL query over RegistrosTacografo that collapses all
 * matching records into one row per vehicle and driver. The {where} placeholder takes the filter
 * conditions built from the four fields in Campos. Colunas describes the seven selected values in
 * the same order, so the two must change together.
 */
using System.Data.Entity;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The digital tachograph: each vehicle's and driver's time driving and stopped, distance and top speed.
    public class TacografoDigitalService : Services
    {
        public TacografoDigitalService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        protected override string Titulo => "Tacógrafo Digital";

        /// <summary>
        /// A record counts as driving only when SITUACAO is exactly 'DIRECAO'; any other situation,
        /// NULL included, goes to stopped time, so durations of 30 driving and 10 stopped give 30
        /// and 10.
        /// </summary>
        protected override string Consulta =>
            "SELECT VEICULO, MOTORISTA, MIN(DATA_INICIO), SUM(CASE WHEN SITUACAO = 'DIRECAO' THEN DURACAO ELSE 0 END), " +
            "SUM(CASE WHEN SITUACAO = 'DIRECAO' THEN 0 ELSE DURACAO END), SUM(DISTANCIA), MAX(VELOCIDADE_MAXIMA) " +
            "FROM RegistrosTacografo {where} GROUP BY VEICULO, MOTORISTA ORDER BY VEICULO, MOTORISTA";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Motorista", 3), new Coluna("Início", 2, "dd/MM/yyyy HH:mm"), new Coluna("Direção (min)"),
            new Coluna("Parado (min)"), new Coluna("Distância (km)", 1, "0.0"), new Coluna("Velocidade máxima"),
        };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_INICIO", "entre", "Período"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("motoristas", "MOTORISTA", "lista", "Motoristas"),
        };
    }
}
