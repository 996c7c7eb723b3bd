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
    }
}
