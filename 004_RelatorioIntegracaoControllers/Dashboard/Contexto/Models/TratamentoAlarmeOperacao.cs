using System;

namespace Dashboard.Contexto.Models
{
    // The treatment of an operation alarm (table TratamentoAlarmeOperacao).
    public class TratamentoAlarmeOperacao
    {
        public int ID { get; set; }
        public int CODIGO_ALARME { get; set; }
        public DateTime DATA_TRATAMENTO { get; set; }
        public string TRATAMENTO { get; set; }
    }
}
