using System;

namespace Dashboard.Contexto.Models
{
    // A sector planned for collection on a day (table SetoresAtivos).
    public class SetoresAtivos
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string SETOR { get; set; }
        public string MACRO_SETOR { get; set; }
        public DateTime DATA_PREVISTA { get; set; }
    }
}
