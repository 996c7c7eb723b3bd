using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.ViewModel
{
    // One condition of a report's filter: a field, its value(s) and its kind
    // (lista, selecionar, entre, igual, maior, mes, hoje).
    public class ItemFiltro
    {
        public string campo { get; set; }
        public string valor { get; set; }
        public string valor2 { get; set; }
        public string tipo { get; set; }
        public string descricao { get; set; }
    }

    // The filter a report is asked with; travels as the JSON text that ToString() gives.
    public class Filtro : IFiltro
    {
        public List<ItemFiltro> Itens { get; } = new List<ItemFiltro>();

        public Filtro() { }

        public Filtro(string filtros)
        {
            if (!string.IsNullOrWhiteSpace(filtros))
                Itens.AddRange(new JavaScriptSerializer().Deserialize<List<ItemFiltro>>(filtros));
        }

        public void AddFiltro(string campo, string valor, string valor2 = "", string tipo = "", string descricao = "")
        {
            Itens.RemoveAll(i => i.campo == campo);
            Itens.Add(new ItemFiltro { campo = campo, valor = valor, valor2 = valor2, tipo = tipo, descricao = descricao });
        }

        public bool ContemValores()
        {
            return Itens.Any(i => !string.IsNullOrWhiteSpace(i.valor) || !string.IsNullOrWhiteSpace(i.valor2) || i.tipo == "hoje");
        }

        public string PegarValorCampo(string campo)
        {
            return Itens.LastOrDefault(i => i.campo == campo)?.valor;
        }

        public override string ToString()
        {
            return new JavaScriptSerializer().Serialize(Itens);
        }
    }
}

namespace Dashboard.Dominio.ViewModel
{
    // A field a report can be filtered by: the name the dashboard sends, the column it restricts,
    // its usual kind and its label.
    public class CampoFiltro
    {
        public CampoFiltro(string campo, string coluna, string tipo, string descricao)
        {
            this.campo = campo;
            this.coluna = coluna;
            this.tipo = tipo;
            this.descricao = descricao;
        }

        public string campo { get; }
        public string coluna { get; }
        public string tipo { get; }
        public string descricao { get; }
    }
}
