namespace Dashboard.Contexto.Models
{
    // The repository PontosDeHistorico's Index names. The report reads no column of it: the history points
    // come from HistoricoPosicoes through the repository's context.
    public class ConfiguracaoMineracao
    {
    }
}
