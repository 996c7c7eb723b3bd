/*
 * Plain entity for one row of TfsSprint: a team member's item in a project sprint, the item's
 * state, and its estimated, done and remaining hours.
 */
using System;

namespace Dashboard.Contexto.Models
{
    // A work item of a sprint (table TfsSprint).
    public class TfsSprint
    {
        public int ID { get; set; }
        public string PROJETO { get; set; }
        public string EQUIPE { get; set; }
        public string SPRINT { get; set; }
        /// <summary>
        /// The sprint's dates, carried on each of its item rows.
        /// </summary>
        public DateTime DATA_INICIO { get; set; }
        public DateTime DATA_FIM { get; set; }
        public string MEMBRO { get; set; }
        public string ITEM { get; set; }
        public string ESTADO { get; set; }
        public decimal HORAS_ESTIMADAS { get; set; }
        public decimal HORAS_REALIZADAS { get; set; }
        public decimal HORAS_RESTANTES { get; set; }
    }
}
