using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using iTextSharp.text.pdf;
using MiniExcelLibs;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    // The databases that scripts/db.sh starts: how to reach them, and how to put rows in.
    public static class Banco
    {
        public const string Endereco = "http://127.0.0.1:8080/RelatorioIntegracao/";
        public const string MySql = "127.0.0.1,relatorio,root,";

        public static string Firebird
        {
            get
            {
                var pasta = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(pasta, "Program.sln"))) pasta = Path.GetDirectoryName(pasta.TrimEnd('/'));
                return "127.0.0.1," + Path.Combine(pasta, "run", "firebird", "relatorio.fdb") + ",RELATORIO,relatorio";
            }
        }

        // A context on "entity" (the default ContextEntity), "mysql" or "firebird".
        public static DbContext Contexto(string banco)
        {
            if (banco == "mysql") return new ContextConfigService().ConfigMySql(MySql);
            if (banco == "firebird") return new ContextConfigService().ConfigFirebird(Firebird);
            return new ContextEntity("ConnectionEntity");
        }

        // Runs each statement with its values as @p0, @p1, ...
        public static void Executar(DbContext contexto, params object[][] comandos)
        {
            var conexao = contexto.Database.Connection;
            conexao.Open();
            try
            {
                foreach (var comando in comandos)
                    using (var cmd = conexao.CreateCommand())
                    {
                        cmd.CommandText = (string)comando[0];
                        for (var i = 1; i < comando.Length; i++)
                        {
                            var p = cmd.CreateParameter();
                            p.ParameterName = "@p" + (i - 1);
                            p.Value = comando[i];
                            cmd.Parameters.Add(p);
                        }
                        cmd.ExecuteNonQuery();
                    }
            }
            finally
            {
                conexao.Close();
            }
        }

        // The filtros text a dashboard sends: (campo, valor, tipo) triples.
        public static string Filtros(params string[] campoValorTipo)
        {
            var itens = new List<string>();
            for (var i = 0; i < campoValorTipo.Length; i += 3)
                itens.Add("{\"campo\":\"" + campoValorTipo[i] + "\",\"valor\":\"" + campoValorTipo[i + 1] + "\",\"tipo\":\"" + campoValorTipo[i + 2] + "\"}");
            return "[" + string.Join(",", itens) + "]";
        }

        // The rows of a report view as the page shows them (pt-BR), one "a|b|c" string a row.
        public static string[] Linhas(ActionResult resultado, string vista = "Index")
        {
            var view = Assert.IsType<ViewResult>(resultado);
            Assert.Equal(vista, view.ViewName);
            return Celulas(view.Model);
        }

        // The rows of the partial view that a Params report's GetData answers, as the page shows them.
        public static string[] Parcial(ActionResult resultado)
        {
            var view = Assert.IsType<PartialViewResult>(resultado);
            Assert.Equal("Index", view.ViewName);
            return Celulas(view.Model);
        }

        private static string[] Celulas(object modelo)
        {
            var vm = Assert.IsAssignableFrom<IBaseViewModel>(modelo);
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            return vm.Linhas.Select(l => string.Join("|", Services.Celulas(vm, l))).ToArray();
        }

        // The connection a page is asked on, as a query's "&mysql=..." or "&firebird=...".
        public static string Conexao(string banco)
        {
            return banco == "mysql" ? "&mysql=" + MySql : "&firebird=" + Uri.EscapeDataString(Firebird);
        }

        // A page of the running web server (an address under Endereco, or a whole one).
        public static string Pagina(string endereco)
        {
            return new WebClient { Encoding = Encoding.UTF8 }.DownloadString(endereco.StartsWith("http") ? endereco : Endereco + endereco);
        }

        // Where the page's link of that text goes; on a Params page, its form's button of that text with the form's hidden fields and these.
        public static string Link(string pagina, string texto, string campos = "")
        {
            var a = Regex.Match(pagina, "<a href=\"([^\"]*)\">" + texto + "</a>");
            if (a.Success) return HttpUtility.HtmlDecode(a.Groups[1].Value);
            var botao = Regex.Match(pagina, "formaction=\"([^\"]*)\">" + texto + "</button>");
            Assert.True(botao.Success, pagina);
            var ocultos = Regex.Matches(pagina, "<input type=\"hidden\" name=\"([^\"]*)\"(?: value=\"([^\"]*)\")?").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(HttpUtility.HtmlDecode(m.Groups[2].Value)));
            return HttpUtility.HtmlDecode(botao.Groups[1].Value) + "?" + string.Join("&", ocultos) + campos;
        }

        // The text of the export that the page's link of that text answers (base64 in JSON).
        public static string Exportacao(string pagina, string texto, bool pdf, string campos = "")
        {
            return Texto(new JsonResult { Data = new JavaScriptSerializer().Deserialize<string>(Pagina(Link(pagina, texto, campos))) }, pdf);
        }

        // The export's text: the PDF's first page, or the workbook's rows as "a|b|c".
        public static string Texto(JsonResult exportacao, bool pdf)
        {
            var bytes = Convert.FromBase64String((string)exportacao.Data);
            if (pdf) return Encoding.GetEncoding("ISO-8859-1").GetString(new PdfReader(bytes).GetPageContent(1));
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            return string.Join("\n", new MemoryStream(bytes).Query(false).Select(l => string.Join("|", ((IDictionary<string, object>)l).Values)));
        }
    }
}
