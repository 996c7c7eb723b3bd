using System.Linq;

namespace Dashboard.Dominio.Components
{
    public static class Util
    {
        private static bool requisicaoInterna;

        // Whether the request came from inside the network; each Index sets it.
        public static bool SetRequisicaoInterna { set { requisicaoInterna = value; } }

        // The appSettings key of the base address to answer with.
        public static string GetRequisicaoInterna
        {
            get { return requisicaoInterna ? "EnderecoInterno" : "EnderecoExterno"; }
        }

        // The appSettings key that a request's requisicao names: one of the two base addresses, else the one Index set.
        public static string Requisicao(string requisicao)
        {
            return requisicao == "EnderecoInterno" || requisicao == "EnderecoExterno" ? requisicao : GetRequisicaoInterna;
        }

        // Whether the controller that an address ("...Controller/Action") names has that action.
        public static bool TemAcao(object endereco)
        {
            var partes = System.Convert.ToString(endereco).Split('?')[0].Split('/');
            var controlador = typeof(Util).Assembly.GetType("RelatorioIntegracao.Controllers." + partes[partes.Length - 2] + "Controller", false, true);
            return controlador != null && controlador.GetMethods().Any(m => m.Name.Equals(partes[partes.Length - 1], System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
