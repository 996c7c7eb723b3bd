using System;

namespace Dashboard.Contexto.Models
{
    // An operation alarm raised at a line terminal (table AlarmesOperacao).
    public class AlarmesOperacao
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public int CODIGO_LINHA_TERMINAL { get; set; }
        public int CODIGO_DESCRICAO { get; set; }
        public DateTime DATA_ALARME { get; set; }
        public string VEICULO { get; set; }
    }
}
