using System;

namespace Dashboard.Contexto.Models
{
    // A vehicle's visit to a point (table Visitas).
    public class Visitas
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string VEICULO { get; set; }
        public string PONTO { get; set; }
        public DateTime CHEGADA { get; set; }
    }
}
