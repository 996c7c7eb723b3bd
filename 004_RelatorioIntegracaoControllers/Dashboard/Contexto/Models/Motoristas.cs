namespace Dashboard.Contexto.Models
{
    // A driver; ID is the driver's code (table Motoristas).
    public class Motoristas
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string NOME { get; set; }
    }
}
