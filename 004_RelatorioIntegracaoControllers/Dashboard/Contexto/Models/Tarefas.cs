using System;

namespace Dashboard.Contexto.Models
{
    // A task of a team: its status, opening and closing (table Tarefas).
    public class Tarefas
    {
        public int ID { get; set; }
        public int CODIGO_EMPRESA { get; set; }
        public string TITULO { get; set; }
        public int CODIGO_EQUIPE { get; set; }
        public string EQUIPE { get; set; }
        public string NOME_STATUS { get; set; }
        public DateTime DATA_ABERTURA { get; set; }
        public DateTime? DATA_FECHAMENTO { get; set; }
    }
}
