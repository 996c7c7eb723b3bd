namespace Dashboard.Contexto.Models
{
    // A justification given for an operation alarm (table AlarmesJustificativas).
    public class AlarmesJustificativas
    {
        public int ID { get; set; }
        public int CODIGO_ALARME { get; set; }
        public string JUSTIFICATIVA { get; set; }
    }
}
