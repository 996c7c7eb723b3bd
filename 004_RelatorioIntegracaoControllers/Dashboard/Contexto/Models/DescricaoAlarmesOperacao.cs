namespace Dashboard.Contexto.Models
{
    // An alarm the vehicles raise, with the penalty points each one costs the driver (table DescricaoAlarmesOperacao).
    public class DescricaoAlarmesOperacao
    {
        public int ID { get; set; }
        public string DESCRICAO { get; set; }
        public int PONTOS { get; set; }
    }
}
