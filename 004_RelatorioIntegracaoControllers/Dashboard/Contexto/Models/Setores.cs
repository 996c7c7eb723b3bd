namespace Dashboard.Contexto.Models
{
    // A route of a collection sector, as planned (table Setores).
    public class Setores
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string NOME { get; set; }
        public string ROTA { get; set; }
        public string MACRO_SETOR { get; set; }
        public string VEICULO { get; set; }
        public string DIAS_SEMANA { get; set; }
        public decimal KM_PLANEJADO { get; set; }
    }
}
