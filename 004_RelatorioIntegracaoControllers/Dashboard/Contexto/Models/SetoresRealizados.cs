using System;

namespace Dashboard.Contexto.Models
{
    // A collection done in a sector: vehicle, driver, start and end, km, weight and points verified (table SetoresRealizados).
    public class SetoresRealizados
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string SETOR { get; set; }
        public string MACRO_SETOR { get; set; }
        public string VEICULO { get; set; }
        public int CODIGO_MOTORISTA { get; set; }
        public DateTime DATA_INICIO { get; set; }
        public DateTime DATA_FIM { get; set; }
        public decimal KM { get; set; }
        public decimal PESO { get; set; }
        public int PONTOS_PREVISTOS { get; set; }
        public int PONTOS_VERIFICADOS { get; set; }
    }
}
