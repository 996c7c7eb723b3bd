/*
 * Holds one vehicle stop read from PontosParada: arrival, optional departure, integer coordinates
 * and address.
 */
using System;

namespace Dashboard.Contexto.Models
{
    // A vehicle's stop (table PontosParada); coordinates in millionths of a degree.
    public class PontosParada
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string VEICULO { get; set; }
        public string TIPO_VEICULO { get; set; }
        public string OPERACAO { get; set; }
        public string REFERENCIA { get; set; }
        public DateTime CHEGADA { get; set; }
        /// <summary>
        /// Nullable, unlike CHEGADA, so a stop may lack a departure.
        /// </summary>
        public DateTime? SAIDA { get; set; }
        /// <summary>
        /// Divide by 1,000,000 for degrees: -23550000 is -23.55.
        /// </summary>
        public int LATITUDE { get; set; }
        public int LONGITUDE { get; set; }
        public string ENDERECO { get; set; }
    }
}
