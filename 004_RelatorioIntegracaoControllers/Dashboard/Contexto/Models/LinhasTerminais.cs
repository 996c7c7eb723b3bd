namespace Dashboard.Contexto.Models
{
    // A terminal of a bus line (table LinhasTerminais).
    public class LinhasTerminais
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string LINHA { get; set; }
        public string TERMINAL { get; set; }
    }
}
