namespace Dashboard.Contexto.Models
{
    // A line terminal whose vehicles go on to another line terminal (table LinhasEnlaces).
    public class LinhasEnlaces
    {
        public int ID { get; set; }
        public int CODIGO_LINHA_TERMINAL { get; set; }
        public int CODIGO_LINHA_ENLACE { get; set; }
    }
}
