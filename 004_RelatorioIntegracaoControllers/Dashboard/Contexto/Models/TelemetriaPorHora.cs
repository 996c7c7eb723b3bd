namespace Dashboard.Contexto.Models
{
    // A vehicle of the fleet (table Veiculos).
    public class Veiculos
    {
        public string VEICULO { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string DESCRICAO { get; set; }
    }

    // The group a vehicle is reported under when the telemetry is grouped (table Agrupamento).
    public class Agrupamento
    {
        public int ID { get; set; }
        public string VEICULO { get; set; }
        public string GRUPO { get; set; }
    }

    // A link record of a kind (TIPO): a group and macro tied to an operation, or (VINCULO_PAI not 0) a sub-item of
    // another link (table VinculacoesRegistros).
    public class VinculacoesRegistros
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string TIPO { get; set; }
        public string GRUPO { get; set; }
        public string MACRO { get; set; }
        public int OPERACAO { get; set; }
        public int VINCULO_PAI { get; set; }
        public string DESCRICAO { get; set; }
    }

    // The operations' links to tables and the telemetry settings: TelemetriaPorHoraService is handed their
    // repositories, but no report reads them, so they have no table.
    public class OperacoesVinculacoesTabelas
    {
        public int ID { get; set; }
    }

    public class ConfiguracoesTelemetria
    {
        public int ID { get; set; }
    }
}
