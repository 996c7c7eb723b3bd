using System;

namespace Dashboard.Contexto.Models
{
    // The addresses asked of the reverse geocoding, one row per day and coordinates (millionths of a degree),
    // with how many times they were asked that day (table RequisicoesGeocodeDiarias).
    public class RequisicoesGeocodeDiarias
    {
        public DateTime DIA { get; set; }
        public int LATITUDE { get; set; }
        public int LONGITUDE { get; set; }
        public string ENDERECO { get; set; }
        public int QUANTIDADE { get; set; }
    }
}
