namespace Dashboard.Contexto.Models
{
    // A company (table Empresas).
    public class Empresas
    {
        public int ID { get; set; }
        public string NOME { get; set; }
    }
}
