using System;

namespace Dashboard.Contexto.Models
{
    // A demand (service request) of a company: its service sub-type, status, opening and closing (table Demandas).
    public class Demandas
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string TITULO { get; set; }
        public int CODIGO_SUB_TIPO_SERVICO { get; set; }
        public string SUB_TIPO_SERVICO { get; set; }
        public string NOME_STATUS { get; set; }
        public DateTime DATA_ABERTURA { get; set; }
        public DateTime? DATA_FECHAMENTO { get; set; }
    }
}
