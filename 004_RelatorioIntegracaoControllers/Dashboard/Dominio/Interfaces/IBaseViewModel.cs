/*
 * The shape that Services fills and returns from GetData, GetDataDetalhamento and GetParams: where
 * and how a widget is drawn on the dashboard, the sources and filters it was asked with, and the
 * report's result.
 */
using System.Collections.Generic;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Interfaces
{
    public interface IBaseViewModel
    {
        string id { get; set; }
        int? width { get; set; }
        int? height { get; set; }
        string firebird { get; set; }
        string mysql { get; set; }
        string filtros { get; set; }
        string ViewAddress { get; set; }
        string ServerAddress { get; set; }
        string DashboardTitle { get; set; }
        string FontColor { get; set; }
        string BackgroundColor { get; set; }
        string Empresas { get; set; }
        string Title { get; set; }
        string Position { get; set; }
        string Requisicao { get; set; }
        Dictionary<string, object> dados { get; set; }

        // The report itself: its columns and rows, and the parameters its Params form asks for.
        List<Coluna> Colunas { get; set; }
        List<object[]> Linhas { get; set; }
        /// <summary>
        /// When true, each row in Linhas has one leading key value beyond Colunas.
        /// </summary>
        bool Detalhavel { get; set; }
        string GraphID { get; set; }
        List<string> Parametros { get; set; }
    }
}
