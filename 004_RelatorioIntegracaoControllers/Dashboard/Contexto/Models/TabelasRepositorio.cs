namespace Dashboard.Contexto.Models
{
    // A code of one of the company's code tables and its description, e.g. TABELA 'MACRO_SETOR' (table TabelasRepositorio).
    public class TabelasRepositorio
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string TABELA { get; set; }
        public string CODIGO { get; set; }
        public string DESCRICAO { get; set; }
    }
}
