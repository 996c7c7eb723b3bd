/*
 * Plain entity: a company's vehicle, when its stop happened and the address where it stopped.
 */
using System;

namespace Dashboard.Contexto.Models
{
    // Each vehicle's last stop (table VeiculosUltimaParada).
    public class VeiculosUltimaParada
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string VEICULO { get; set; }
        public DateTime DATA_PARADA { get; set; }
        public string ENDERECO { get; set; }
    }
}
