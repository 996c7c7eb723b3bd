/*
 * Reports vehicle stops and position history together with their addresses. For a stop, getAddress
 * asks GeocodeDiario and then stores the address on the stop, so later runs of the stop report
 * read it from the table. The history report instead looks up an address for every row in GetData
 * when Georeferenciar is set. To do that it turns the degrees the query returns back into integer
 * millionths.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The vehicles' stops (PontosParada), each with the address GetAddress found for it.
    public class PontosDeParadaService : Services
    {
        public PontosDeParadaService(Repository<PontosParada> repositorio, IFiltro filtro, DbContext contexto) : base(contexto, filtro) { }

        /// <summary>
        /// Gives the base a null filter; this form serves getAddress.
        /// </summary>
        public PontosDeParadaService(Repository<PontosParada> repositorio, Repository<RequisicoesGeocodeDiarias> requisicoes) : base(repositorio, null) { }

        protected override string Titulo => "Pontos de Parada";

        protected override string Consulta =>
            "SELECT ID, VEICULO, REFERENCIA, CHEGADA, SAIDA, LATITUDE / 1e6, LONGITUDE / 1e6, ENDERECO FROM PontosParada {where} ORDER BY CHEGADA, VEICULO";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Parada"), new Coluna("Veículo", 2), new Coluna("Referência", 2), new Coluna("Chegada", 2, "dd/MM/yyyy HH:mm"),
            new Coluna("Saída", 2, "dd/MM/yyyy HH:mm"), new Coluna("Latitude", 2, "0.000000"), new Coluna("Longitude", 2, "0.000000"), new Coluna("Endereço", 4),
        };

        protected override string[] Parametros => new[] { "datainicio", "datafim", "veiculos", "referencias" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("chegada", "CHEGADA", "entre", "Chegada"),
            new CampoFiltro("veiculo", "VEICULO", "selecionar", "Veículos"),
            new CampoFiltro("referencia", "REFERENCIA", "selecionar", "Referências"),
            new CampoFiltro("tipo_veiculo", "TIPO_VEICULO", "lista", "Tipo de veículo"),
            new CampoFiltro("operacoes", "OPERACAO", "lista", "Operações"),
        };

        // The vehicles with stops of the type and operations in the filter.
        public object LoadVeiculos(string tipo_veiculo, string operacoes)
        {
            return Ler("SELECT DISTINCT VEICULO FROM PontosParada {where} ORDER BY VEICULO").Select(l => l[0]).ToList();
        }

        // The address of stop id (coordinates in millionths of a degree), kept on the stop for the report.
        public object getAddress(int id, int latitude, int longitude)
        {
            // Endereco leaves the connection as it found it. Here the connection is opened for the
            // UPDATE and closed in the finally block whether or not the UPDATE succeeds.
            var endereco = GeocodeDiario.Endereco(contexto, latitude, longitude);
            var conexao = contexto.Database.Connection;
            conexao.Open();
            try
            {
                using (var cmd = conexao.CreateCommand())
                {
                    cmd.CommandText = "UPDATE PontosParada SET ENDERECO = @p0 WHERE ID = @p1";
                    foreach (var valor in new object[] { endereco, id })
                    {
                        var p = cmd.CreateParameter();
                        // Names come from the running parameter count, so the address becomes @p0
                        // and the id @p1, matching the UPDATE.
                        p.ParameterName = "@p" + cmd.Parameters.Count;
                        p.Value = valor;
                        cmd.Parameters.Add(p);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                conexao.Close();
            }
            return endereco;
        }
    }

    // The vehicles' positions (HistoricoPosicoes), with each one's address when Georeferenciar is set.
    public class PontosDeHistoricoService : Services
    {
        /// <summary>
        /// Builds its own context from the ConnectionEntity connection name instead of receiving
        /// one.
        /// </summary>
        public PontosDeHistoricoService(Filtro filtro) : base(new ContextEntity("ConnectionEntity"), filtro) { }

        public PontosDeHistoricoService(Filtro filtro, Repository<ConfiguracaoMineracao> repositorio) : base(repositorio, filtro) { }

        public bool Georeferenciar { get; set; }

        protected override string Titulo => "Relatório de Histórico";

        protected override string Consulta =>
            "SELECT VEICULO, DATA_HORA, LATITUDE / 1e6, LONGITUDE / 1e6, VELOCIDADE, HODOMETRO FROM HistoricoPosicoes {where} ORDER BY VEICULO, DATA_HORA";

        protected override Coluna[] Colunas => new[]
        {
            new Coluna("Veículo", 2), new Coluna("Data/hora", 2, "dd/MM/yyyy HH:mm:ss"), new Coluna("Latitude", 2, "0.000000"),
            new Coluna("Longitude", 2, "0.000000"), new Coluna("Velocidade"), new Coluna("Hodômetro", 2, "#,##0.0"),
        };

        protected override string[] Parametros => new[] { "horaInicial", "horaFinal", "veiculo", "georeferenciar" };

        protected override CampoFiltro[] Campos => new[]
        {
            new CampoFiltro("empresas", "CODIGO_EMPRESA", "lista", "Empresas"),
            new CampoFiltro("veiculo", "VEICULO", "lista", "Veículos"),
            new CampoFiltro("data", "DATA_HORA", "entre", "Período"),
        };

        public override IBaseViewModel GetData(bool withoutPlugin = false)
        {
            var vm = base.GetData(withoutPlugin);
            if (!Georeferenciar) return vm;
            // The column goes after the base columns, matching the cell appended at the end of
            // each row.
            vm.Colunas.Add(new Coluna("Endereço", 4));
            // Cells 1, 2 and 3 are Consulta's DATA_HORA, latitude and longitude. Each row is
            // rebuilt as a longer array, and every row makes one Endereco call, which is either a
            // table lookup or a geocoder request.
            for (var i = 0; i < vm.Linhas.Count; i++)
                vm.Linhas[i] = vm.Linhas[i].Concat(new object[] { GetAddress(Convert.ToDateTime(vm.Linhas[i][1]), Micrograus(vm.Linhas[i][2]), Micrograus(vm.Linhas[i][3])) }).ToArray();
            return vm;
        }

        // The address of the position of time id (coordinates in millionths of a degree).
        public object GetAddress(DateTime id, int latitude, int longitude)
        {
            // The time id plays no part; the address depends only on the coordinates.
            return GeocodeDiario.Endereco(contexto, latitude, longitude);
        }

        /// <summary>
        /// Undoes the query's division by 1e6. Rounding rather than truncating matters because the
        /// floating product can land just below the integer: -23.55052 must give -23550520, not
        /// -23550519.
        /// </summary>
        private static int Micrograus(object graus)
        {
            return (int)Math.Round(Convert.ToDouble(graus) * 1e6);
        }
    }
}
