/*
 * Turns a subclass's declared query, columns and fields into results. GetData and
 * GetDataDetalhamento go through Relatorio, which sizes the columns and reads the rows with Ler;
 * GeneratePDF and GenerateExcel render GetData's result. Ler matches each filter item to a
 * declared field and asks Condicao for a parameterised condition. It then puts the joined
 * conditions where {where} stands. setTotalWidth and setGraphID take effect only if they are
 * called before GetData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces.Repository;
using Dashboard.Dominio.ViewModel;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MiniExcelLibs;

namespace Dashboard.Dominio.Interfaces
{
    // The base of every report service. A report declares its title, its query, its columns and the
    // fields it can be filtered by; the base applies the filter, reads the rows and renders them.
    public abstract class Services
    {
        /// <summary>
        /// Valor tries these in the pt-BR culture; text that matches none of them stays a string
        /// parameter.
        /// </summary>
        private static readonly string[] formatosData = { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "MM/yyyy", "yyyy-MM" };
        protected readonly DbContext contexto;
        protected readonly IFiltro filtro;
        /// <summary>
        /// Zero until setTotalWidth is called; while it is zero, Relatorio leaves each column's
        /// Largura untouched.
        /// </summary>
        private int totalWidth;
        private string graphID;

        protected Services() : this((DbContext)null, null) { }

        protected Services(DbContext contexto, IFiltro filtro)
        {
            this.contexto = contexto;
            // A null filter is replaced by a new Filtro, so filtro is never null for Ler,
            // GeneratePDF and Rotulo.
            this.filtro = filtro ?? new Filtro();
        }

        protected Services(IRepository repositorio, IFiltro filtro) : this(repositorio.Contexto, filtro) { }

        protected abstract string Titulo { get; }

        // The report's SQL; "{where}" marks where the filter's conditions go.
        protected abstract string Consulta { get; }

        protected abstract Coluna[] Colunas { get; }

        /// <summary>
        /// No fields by default, so every filter item is ignored and the query runs with {where}
        /// removed.
        /// </summary>
        protected virtual CampoFiltro[] Campos => new CampoFiltro[0];

        protected virtual string ConsultaDetalhamento => Consulta;

        protected virtual Coluna[] ColunasDetalhamento => Colunas;

        // The inputs of the report's Params form (the names its GetData action takes).
        protected virtual string[] Parametros => new string[0];

        // When true the query's first column is the key its rows link to Detalhamento with (not shown).
        protected virtual bool Detalhavel => false;

        /// <summary>
        /// Rows keep their leading key column when Detalhavel is true; Celulas and GenerateExcel
        /// skip it.
        /// </summary>
        public virtual IBaseViewModel GetData(bool withoutPlugin = false)
        {
            return Relatorio(Consulta, Colunas, Detalhavel);
        }

        public virtual IBaseViewModel GetDataDetalhamento()
        {
            return Relatorio(ConsultaDetalhamento, ColunasDetalhamento, false);
        }

        public virtual IBaseViewModel GetParams()
        {
            var vm = new BaseViewModel { Title = Titulo };
            vm.Parametros.AddRange(Parametros);
            return vm;
        }

        /// <summary>
        /// Sends each field's name, type and label as JSON and allows GET; the SQL column a field
        /// maps to is not sent.
        /// </summary>
        public virtual JsonResult GetFilter()
        {
            return new JsonResult
            {
                Data = new { titulo = Titulo, campos = Campos.Select(c => new { c.campo, c.tipo, c.descricao }).ToArray() },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        public void setTotalWidth(int width)
        {
            totalWidth = width;
        }

        public void setGraphID(string id)
        {
            graphID = id;
        }

        // The report as a PDF document, in base64.
        public virtual string GeneratePDF()
        {
            // Under the title comes one line for each filter item that has a value, with the two
            // bounds joined by 'a', e.g. 'Período: X a Y'.
            var vm = GetData();
            using (var ms = new MemoryStream())
            {
                var doc = new Document(PageSize.A4.Rotate(), 20, 20, 20, 20);
                PdfWriter.GetInstance(doc, ms);
                doc.Open();
                doc.Add(new Paragraph(vm.Title, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 14)));
                var fonte = FontFactory.GetFont(FontFactory.HELVETICA, 9);
                foreach (var item in filtro.Itens.Where(i => !string.IsNullOrWhiteSpace(i.valor) || !string.IsNullOrWhiteSpace(i.valor2)))
                    doc.Add(new Paragraph(Rotulo(item) + ": " + item.valor + (string.IsNullOrWhiteSpace(item.valor2) ? "" : " a " + item.valor2), fonte));
                var tabela = new PdfPTable(vm.Colunas.Count) { WidthPercentage = 100, SpacingBefore = 8 };
                // Relative widths come from each column's Peso: weights 3, 1 and 2 give half, a
                // sixth and a third of the page width.
                tabela.SetWidths(vm.Colunas.Select(c => (float)c.Peso).ToArray());
                foreach (var c in vm.Colunas)
                    tabela.AddCell(new PdfPCell(new Phrase(c.Titulo, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 9))) { GrayFill = 0.9f });
                // Celulas drops the key column, so each row's cells line up under the headers.
                foreach (var linha in vm.Linhas)
                    foreach (var celula in Celulas(vm, linha))
                        tabela.AddCell(new Phrase(celula, fonte));
                doc.Add(tabela);
                doc.Close();
                // Read only after doc.Close, which writes the end of the document;
                // MemoryStream.ToArray still works once the stream is closed.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        // The report as an xlsx workbook, in base64.
        public virtual string GenerateExcel()
        {
            var vm = GetData();
            var linhas = vm.Linhas.Select(l =>
            {
                // Skipping the key keeps value i under column i. Each row becomes a dictionary
                // keyed by column title, which MiniExcel writes as the header, so two columns with
                // the same title share a key and the later value wins.
                var valores = vm.Detalhavel ? l.Skip(1).ToArray() : l;
                var d = new Dictionary<string, object>();
                for (var i = 0; i < vm.Colunas.Count; i++) d[vm.Colunas[i].Titulo] = valores[i];
                return d;
            }).ToList();
            using (var ms = new MemoryStream())
            {
                ms.SaveAs(linhas);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        // The row's cells as text, in the columns' formats.
        public static IEnumerable<string> Celulas(IBaseViewModel vm, object[] linha)
        {
            return linha.Skip(vm.Detalhavel ? 1 : 0).Select((v, i) => vm.Colunas[i].Formatar(v));
        }

        protected BaseViewModel Relatorio(string consulta, Coluna[] colunas, bool detalhavel)
        {
            var vm = new BaseViewModel { Title = Titulo, GraphID = graphID, Detalhavel = detalhavel };
            // Widths are in proportion to weight: with totalWidth 900 and weights 3, 1 and 2, the
            // sum is 6 and the widths are 450, 150 and 300.
            var peso = colunas.Sum(c => c.Peso);
            foreach (var c in colunas)
            {
                if (totalWidth > 0) c.Largura = totalWidth * c.Peso / peso;
                vm.Colunas.Add(c);
            }
            vm.Linhas.AddRange(Ler(consulta));
            return vm;
        }

        // Runs the query with the filter's conditions as parameters; one object[] a row.
        protected List<object[]> Ler(string consulta)
        {
            // The context's connection is used directly, so the SQL is sent as written.
            var conexao = contexto.Database.Connection;
            using (var cmd = conexao.CreateCommand())
            {
                var condicoes = new List<string>();
                foreach (var item in filtro.Itens)
                {
                    var campo = Campos.FirstOrDefault(c => c.campo == item.campo);
                    // The item's own tipo, when set, overrides the field's declared one; an item
                    // whose campo matches no field adds nothing.
                    var condicao = campo == null ? null : Condicao(cmd, campo.coluna, string.IsNullOrEmpty(item.tipo) ? campo.tipo : item.tipo, item.valor, item.valor2);
                    if (condicao != null) condicoes.Add(condicao);
                }
                // Every {where} gets the same text: nothing when there are no conditions, or with
                // two conditions e.g. 'WHERE S.SETOR IN (@p0, @p1) AND S.VEICULO IN (@p2)'.
                cmd.CommandText = consulta.Replace("{where}", condicoes.Count == 0 ? "" : "WHERE " + string.Join(" AND ", condicoes));
                // A connection that is already open is left open; one opened here is closed in
                // finally, even when reading throws.
                var abrir = conexao.State != ConnectionState.Open;
                if (abrir) conexao.Open();
                try
                {
                    var linhas = new List<object[]>();
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            var linha = new object[r.FieldCount];
                            r.GetValues(linha);
                            linhas.Add(linha.Select(v => v == DBNull.Value ? null : v).ToArray());
                        }
                    return linhas;
                }
                finally
                {
                    if (abrir) conexao.Close();
                }
            }
        }

        /// <summary>
        /// Returns one condition for a field and adds its values to cmd as parameters, or returns
        /// null for no condition; an unknown tipo also gives null.
        /// </summary>
        private static string Condicao(DbCommand cmd, string coluna, string tipo, string valor, string valor2)
        {
            bool vazio = string.IsNullOrWhiteSpace(valor), vazio2 = string.IsNullOrWhiteSpace(valor2);
            switch (tipo)
            {
                case "lista":
                case "selecionar":
                    // The dashboard sends lists HTML-encoded (["1"] as [&quot;1&quot;]).
                    var valores = System.Net.WebUtility.HtmlDecode(valor ?? "").Trim('[', ']').Split(',').Select(v => v.Trim().Trim('"', '\'')).Where(v => v != "").ToList();
                    // E.g. ["1","2"] gives 'coluna IN (@p0, @p1)'. Blank entries are dropped, an
                    // empty list adds nothing, and an entry that reads as a date is sent as a
                    // DateTime.
                    return valores.Count == 0 ? null : coluna + " IN (" + string.Join(", ", valores.Select(v => Parametro(cmd, v))) + ")";
                case "igual":
                    // maior is strict: a value equal to the threshold is excluded.
                    return vazio ? null : coluna + " = " + Parametro(cmd, valor);
                case "maior":
                    return vazio ? null : coluna + " > " + Parametro(cmd, valor);
                case "entre":
                    // A bound that holds only the time a controller appended to an empty date counts as empty.
                    vazio = vazio || SoHora(valor);
                    vazio2 = vazio2 || SoHora(valor2);
                    // With both bounds empty there is no condition; with only one, the range is
                    // open on the other side.
                    if (vazio && vazio2) return null;
                    // An end day written without a time counts whole.
                    DateTime dia;
                    var fim = vazio2 ? null : DateTime.TryParseExact(valor2.Trim(), new[] { "dd/MM/yyyy", "yyyy-MM-dd" }, CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out dia)
                        ? coluna + " < " + Parametro(cmd, dia.AddDays(1)) : coluna + " <= " + Parametro(cmd, valor2);
                    // An end D given as a day only becomes 'coluna < D+1', which keeps any time on
                    // D; an end with a time stays 'coluna <= that instant'.
                    if (vazio) return fim;
                    return coluna + " >= " + Parametro(cmd, valor) + (fim == null ? "" : " AND " + fim);
                case "mes":
                    if (vazio) return null;
                    // The value must match one of formatosData. Any date in a month gives day 1 of
                    // that month up to, but not including, day 1 of the next, and December rolls
                    // into January of the next year.
                    var d = (DateTime)Valor(valor);
                    var inicio = new DateTime(d.Year, d.Month, 1);
                    return coluna + " >= " + Parametro(cmd, inicio) + " AND " + coluna + " < " + Parametro(cmd, inicio.AddMonths(1));
                case "hoje":
                    // The value is not read: the range is the server's today, from midnight up to
                    // the next midnight.
                    return coluna + " >= " + Parametro(cmd, DateTime.Today) + " AND " + coluna + " < " + Parametro(cmd, DateTime.Today.AddDays(1));
                default:
                    return null;
            }
        }

        private static bool SoHora(string valor)
        {
            TimeSpan hora;
            // The leading space is required, so a bare '08:00' is not taken as empty.
            return valor != null && valor.StartsWith(" ") && TimeSpan.TryParse(valor.Trim(), out hora);
        }

        private static string Parametro(DbCommand cmd, object valor)
        {
            var p = cmd.CreateParameter();
            // Named by the command's current count (@p0, @p1 and so on), so names stay unique
            // within one command.
            p.ParameterName = "@p" + cmd.Parameters.Count;
            // Text goes through Valor, so dates become DateTime; the bounds built by entre, mes
            // and hoje are used as given.
            p.Value = valor is string s ? Valor(s) : valor;
            cmd.Parameters.Add(p);
            return p.ParameterName;
        }

        // A date written as the dashboard writes them becomes a DateTime; anything else stays text.
        private static object Valor(string valor)
        {
            DateTime d;
            // Matches the trimmed text exactly in pt-BR; otherwise it returns the original,
            // untrimmed string, numbers included.
            return DateTime.TryParseExact(valor.Trim(), formatosData, CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out d) ? (object)d : valor;
        }

        private string Rotulo(ItemFiltro item)
        {
            // The item's own description first, then its field's, then the raw campo name.
            if (!string.IsNullOrEmpty(item.descricao)) return item.descricao;
            return Campos.FirstOrDefault(c => c.campo == item.campo)?.descricao ?? item.campo;
        }
    }
}
