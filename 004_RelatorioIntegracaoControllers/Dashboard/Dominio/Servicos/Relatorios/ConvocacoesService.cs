using System.Data.Entity;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The summons of drivers: each summons (tiporelatorio "analitico", the default) or their count per driver ("sintetico").
    public class ConvocacoesService : Services
    {
        public ConvocacoesService(DbContext contexto, Filtro filtro) : base(contexto, filtro) { }

        private bool Sintetico => filtro.PegarValorCampo("tiporelatorio") == "sintetico";

        protected override string Titulo => "Convocações";

        protected override string Consulta => Sintetico
            ? "SELECT MOTORISTA, COUNT(*), MIN(DATA_CONVOCACAO), MAX(DATA_CONVOCACAO) FROM Convocacoes {where} GROUP BY MOTORISTA ORDER BY COUNT(*) DESC, MOTORISTA"
            : "SELECT DATA_CONVOCACAO, MOTORISTA, VEICULO, OPERACAO, MOTIVO FROM Convocacoes {where} ORDER BY DATA_CONVOCACAO, MOTORISTA";

        protected override Coluna[] Colunas => Sintetico
            ? new[] { new Coluna("Motorista", 3), new Coluna("Convocações"), new Coluna("Primeira", 2, "dd/MM/yyyy"), new Coluna("Última", 2, "dd/MM/yyyy") }
            : new[] { new Coluna("Data", 2, "dd/MM/yyyy HH:mm"), new Coluna("Motorista", 3), new Coluna("Veículo", 2), new Coluna("Operação", 2), new Coluna("Motivo", 4) };

        protected override string[] Parametros => new[] { "dataInicio", "dataFim", "veiculos", "motoristas", "tiporelatorio" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("data", "DATA_CONVOCACAO", "entre", "Período"),
            new CampoFiltro("operacoes", "OPERACAO", "lista", "Operações"),
            new CampoFiltro("veiculos", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("motoristas", "MOTORISTA", "lista", "Motoristas"),
        };

        // The vehicles with summons in the period; "todos" for every kind of vehicle (the table records no kind).
        public object LoadVeiculos(string tipo, string busca)
        {
            return Ler("SELECT DISTINCT VEICULO FROM Convocacoes {where} ORDER BY VEICULO").Select(l => l[0]).ToList();
        }

        // The drivers summoned in the period (in the chosen vehicles); the dashboard user sees them all.
        public object LoadMotoristas(int codigoUsuarioDashboard)
        {
            return Ler("SELECT DISTINCT MOTORISTA FROM Convocacoes {where} ORDER BY MOTORISTA").Select(l => l[0]).ToList();
        }
    }
}
