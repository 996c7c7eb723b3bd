using System;

namespace Dashboard.Contexto.Models
{
    // Passengers counted on board: boardings and alightings per trip (FCV) at a terminal, position in millionths of a degree (table ApcEventos).
    public class ApcEventos
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public DateTime DATA_EVENTO { get; set; }
        public string VEICULO { get; set; }
        public int FCV { get; set; }
        public int? CODIGO_TERMINAL { get; set; }
        public int ENTRADAS { get; set; }
        public int SAIDAS { get; set; }
        public int LATITUDE { get; set; }
        public int LONGITUDE { get; set; }
    }
}
