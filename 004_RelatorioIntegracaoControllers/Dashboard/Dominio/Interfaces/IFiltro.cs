/*
 * The filter a report reads: its items, and one field's value by name.
 */
using System.Collections.Generic;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Interfaces
{
    public interface IFiltro
    {
        List<ItemFiltro> Itens { get; }
        string PegarValorCampo(string campo);
    }
}
