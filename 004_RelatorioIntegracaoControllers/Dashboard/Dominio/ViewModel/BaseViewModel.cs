/*
 * Describes a report's columns and carries one dashboard item between layers: its id, size,
 * display settings, filter text, request and the columns and rows of its result. Coluna pairs a
 * title with a width weight, an optional format string and an optional pixel width, and Formatar
 * turns one cell value into text. The collections of BaseViewModel start empty rather than null,
 * so callers can add to them straight away.
 */
using System.Collections.Generic;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.ViewModel
{
    // A column of a report: its title, its share of the width (Peso), its format, and its width in pixels.
    public class Coluna
    {
        public Coluna(string titulo, int peso = 1, string formato = null)
        {
            Titulo = titulo;
            Peso = peso;
            Formato = formato;
        }

        public string Titulo { get; set; }
        public int Peso { get; set; }
        public string Formato { get; set; }
        public int? Largura { get; set; }

        public string Formatar(object valor)
        {
            // The format is used only for IFormattable values, with the current culture (null
            // provider); for example, Formato "N2" and 1234.5 give "1,234.50" under an English
            // culture. Any other value, or a column with no format, goes through Convert.ToString,
            // which gives an empty string for null.
            return Formato != null && valor is System.IFormattable f ? f.ToString(Formato, null) : System.Convert.ToString(valor);
        }
    }

    public class BaseViewModel : IBaseViewModel
    {
        public string id { get; set; }
        public int? width { get; set; }
        public int? height { get; set; }
        public string firebird { get; set; }
        public string mysql { get; set; }
        public string filtros { get; set; }
        public string ViewAddress { get; set; }
        public string ServerAddress { get; set; }
        public string DashboardTitle { get; set; }
        public string FontColor { get; set; }
        public string BackgroundColor { get; set; }
        public string Empresas { get; set; }
        public string Title { get; set; }
        public string Position { get; set; }
        public string Requisicao { get; set; }
        public Dictionary<string, object> dados { get; set; } = new Dictionary<string, object>();
        public List<Coluna> Colunas { get; set; } = new List<Coluna>();
        public List<object[]> Linhas { get; set; } = new List<object[]>();
        public bool Detalhavel { get; set; }
        public string GraphID { get; set; }
        public List<string> Parametros { get; set; } = new List<string>();
    }
}
