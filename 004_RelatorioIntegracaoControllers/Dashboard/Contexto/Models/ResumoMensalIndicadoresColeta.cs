using System;

namespace Dashboard.Contexto.Models
{
    // A productivity indicator (MACRO) of a sector's route in a month (table ResumoMensalIndicadoresColeta).
    public class ResumoMensalIndicadoresColeta
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public int SETOR_ID { get; set; }
        public DateTime MES_ANO { get; set; }
        public string MACRO { get; set; }
        public decimal VALOR { get; set; }
    }
}
