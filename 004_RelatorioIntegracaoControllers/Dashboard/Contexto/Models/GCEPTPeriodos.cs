using System;

namespace Dashboard.Contexto.Models
{
    // A period the drivers are ranked over, from DATA_INICIO up to (not including) DATA_FIM (table GCEPTPeriodos).
    public class GCEPTPeriodos
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string DESCRICAO { get; set; }
        public DateTime DATA_INICIO { get; set; }
        public DateTime DATA_FIM { get; set; }
    }

    // A period's tie-break criteria, in ORDEM (1 to 3): CRITERIO 'KM' (more first), 'ALARMES' or 'PENALIDADE' (fewer first).
    public class GCEPTCriterioDesempate
    {
        public int ID { get; set; }
        public int PERIODO { get; set; }
        public int ORDEM { get; set; }
        public string CRITERIO { get; set; }
    }
}
