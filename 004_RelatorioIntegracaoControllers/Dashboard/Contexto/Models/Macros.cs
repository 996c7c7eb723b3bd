namespace Dashboard.Contexto.Models
{
    // A vehicle in one of the company's control groups (table GruposControleVeiculos).
    public class GruposControleVeiculos
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string GRUPO { get; set; }
        public string VEICULO { get; set; }
    }

    // A vehicle a dashboard user may see (table VinculacaoUsuarioMelvovio).
    public class VinculacaoUsuarioMelvovio
    {
        public int ID { get; set; }
        public int CODIGO_USUARIO { get; set; }
        public string VEICULO { get; set; }
    }

    // An operation of the company and the telemetry family (HRO, HROA1, ... ROM) its vehicles report in (table Operacoes).
    public class Operacoes
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string NOME { get; set; }
        public string TIPO { get; set; }
    }

    // The on-board terminals and the company's settings: MacrosService is handed their repositories, but no report
    // reads them, so they have no table.
    public class Coletores
    {
        public int ID { get; set; }
    }

    public class Configuracoes
    {
        public int ID { get; set; }
    }
}
