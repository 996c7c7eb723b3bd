using System;

namespace Dashboard.Contexto.Models
{
    // A member's planned and delivered work in a project's sprint (table TfsProjetos).
    public class TfsProjetos
    {
        public int ID { get; set; }
        public string PROJETO { get; set; }
        public string EQUIPE { get; set; }
        public string SPRINT { get; set; }
        public DateTime DATA_INICIO { get; set; }
        public DateTime DATA_FIM { get; set; }
        public string MEMBRO { get; set; }
        public int PONTOS_PLANEJADOS { get; set; }
        public int PONTOS_ENTREGUES { get; set; }
        public decimal HORAS_TRABALHADAS { get; set; }
    }
}
