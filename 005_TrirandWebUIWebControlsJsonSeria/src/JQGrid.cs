/*
 * On each request OnInit compares the jqGridID query value with ClientID and reads the posted oper
 * field to choose _ajaxCallBackMode, the state the later steps share. OnLoad then answers a
 * callback with JSON and ends the response, so the page never renders. On a normal request
 * RenderContents writes the markup and a start script whose url and editurl point back to this
 * page with jqGridID set, so the plugin's later requests come back to OnInit. Paging is done in
 * memory after a full Select of the data source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Trirand.Web.UI.WebControls {
    /// <summary>
    /// Server side of the client-side jqGrid plugin. A normal request renders the grid's table,
    /// pager and start script; the plugin's own AJAX requests (marked by jqGridID in the query)
    /// are answered from the data source named by DataSourceID: rows as JSON from its Select,
    /// and add, edit and delete through its Insert, Update and Delete.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class JQGrid : DataBoundControl {
        /// <summary>
        /// Filled from markup through the InnerProperty persistence; the order of the columns sets
        /// the order of colNames and colModel, and DataField keys each JSON row.
        /// </summary>
        readonly List<JQGridColumn> _columns = new List<JQGridColumn>();
        AjaxCallBackMode _ajaxCallBackMode = AjaxCallBackMode.None;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<JQGridColumn> Columns {
            get { return _columns; }
        }

        public AjaxCallBackMode AjaxCallBackMode {
            get { return _ajaxCallBackMode; }
        }

        public bool AllowAdd { get; set; }

        public bool AllowEdit { get; set; }

        public bool AllowDelete { get; set; }

        public string Caption { get; set; }

        [DefaultValue(20)]
        public int PageSize { get; set; } = 20;

        string CallbackUrl {
            // ClientID is URL-encoded here, and QueryString gives the value back decoded, so
            // OnInit's comparison with ClientID matches.
            get { return Page.Request.Path + "?jqGridID=" + HttpUtility.UrlEncode(ClientID); }
        }

        protected override HtmlTextWriterTag TagKey {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            HttpRequest request = Page.Request;
            // Only a request whose jqGridID equals this grid's ClientID is a callback, so each
            // grid on a page answers only its own requests.
            if (request.QueryString["jqGridID"] != ClientID)
                return;
            // A request with no oper field, such as a GET with no form, falls to the default case
            // and counts as a data request.
            switch (request.Form["oper"]) {
                case "add": _ajaxCallBackMode = AjaxCallBackMode.AddRow; break;
                case "edit": _ajaxCallBackMode = AjaxCallBackMode.EditRow; break;
                case "del": _ajaxCallBackMode = AjaxCallBackMode.DeleteRow; break;
                default: _ajaxCallBackMode = AjaxCallBackMode.RequestData; break;
            }
        }

        // Runs after the page's Load, so the page may set up the data source first.
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            if (_ajaxCallBackMode == AjaxCallBackMode.None)
                return;
            object answer = _ajaxCallBackMode == AjaxCallBackMode.RequestData ? SelectRows() : EditRow();
            HttpResponse response = Page.Response;
            // Clear drops output that is already buffered, and End aborts the request
            // (ThreadAbortException), so no page markup follows the JSON.
            response.Clear();
            response.ContentType = "application/json";
            response.Write(new JavaScriptSerializer().Serialize(answer));
            response.End();
        }

        // The rows are fetched by the client-side grid through the AJAX answer, not bound here.
        protected override void PerformSelect() {
        }

        object SelectRows() {
            NameValueCollection query = Page.Request.QueryString;
            int rows, page;
            // Missing, non-numeric or non-positive values fall back: rows=abc gives PageSize (20),
            // and page=0 gives 1.
            if (!int.TryParse(query["rows"], out rows) || rows <= 0)
                rows = PageSize;
            if (!int.TryParse(query["page"], out page) || page <= 0)
                page = 1;
            List<object> all = new List<object>();
            // Empty arguments ask for no paging or sorting, so the whole result is collected into
            // all; a null result adds nothing, which gives zero records and zero pages.
            GetData().Select(DataSourceSelectArguments.Empty, data => {
                if (data != null)
                    all.AddRange(data.Cast<object>());
            });
            // For page 3 with 20 rows, 40 items are skipped and 20 are taken; a page past the end
            // gives an empty rows list.
            var list = all.Skip((page - 1) * rows).Take(rows).Select(item => {
                var row = new Dictionary<string, object>();
                foreach (JQGridColumn column in _columns)
                    row[column.DataField] = ToJsonValue(DataBinder.GetPropertyValue(item, column.DataField));
                return row;
            }).ToList();
            return new Dictionary<string, object> {
                { "page", page },
                { "total", (all.Count + rows - 1) / rows },
                { "records", all.Count },
                { "rows", list }
            };
        }

        static object ToJsonValue(object value) {
            // DBNull becomes JSON null, and DateTime becomes a plain text, because
            // JavaScriptSerializer would otherwise write it in its /Date(ticks)/ form.
            if (value == null || value is DBNull)
                return null;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            return value;
        }

        object EditRow() {
            NameValueCollection form = Page.Request.Form;
            // Only the first PrimaryKey column counts as the key, and the posted id is its value;
            // with no key column the keys stay empty, so Update and Delete get no key.
            JQGridColumn key = _columns.FirstOrDefault(c => c.PrimaryKey);
            var keys = new OrderedDictionary();
            if (key != null)
                keys[key.DataField] = form["id"];
            var values = new OrderedDictionary();
            foreach (JQGridColumn column in _columns.Where(c => c.Editable))
                values[column.DataField] = form[column.DataField];
            int affected = 0;
            // Records the affected count. Returning false marks any exception as not handled, so
            // the data source view rethrows it.
            DataSourceViewOperationCallback done = (count, ex) => {
                affected = count;
                return false;
            };
            DataSourceView view = GetData();
            switch (_ajaxCallBackMode) {
                case AjaxCallBackMode.AddRow: view.Insert(values, done); break;
                case AjaxCallBackMode.EditRow: view.Update(keys, values, null, done); break;
                // Delete passes only the keys, with no old values.
                case AjaxCallBackMode.DeleteRow: view.Delete(keys, null, done); break;
            }
            return new Dictionary<string, object> { { "affected", affected } };
        }

        protected override void RenderContents(HtmlTextWriter writer) {
            string id = ClientID;
            writer.Write("<table id=\"" + id + "_grid\"></table><div id=\"" + id + "_pager\"></div>");
            // The same key column names the row id in jsonReader; with no key column the reader
            // looks for a field called id.
            JQGridColumn key = _columns.FirstOrDefault(c => c.PrimaryKey);
            var options = new Dictionary<string, object> {
                { "url", CallbackUrl },
                { "editurl", CallbackUrl },
                { "datatype", "json" },
                { "mtype", "GET" },
                { "colNames", _columns.Select(c => c.HeaderText ?? c.DataField).ToArray() },
                { "colModel", _columns.Select(c => new Dictionary<string, object> {
                    { "name", c.DataField }, { "key", c.PrimaryKey }, { "editable", c.Editable }, { "sortable", false }
                }).ToArray() },
                { "jsonReader", new Dictionary<string, object> { { "repeatitems", false }, { "id", key == null ? "id" : key.DataField } } },
                { "pager", "#" + id + "_pager" },
                { "rowNum", PageSize },
                { "viewrecords", true },
                { "autowidth", true },
                { "height", "auto" },
                { "guiStyle", "bootstrap" },
                { "iconSet", "glyph" },
                { "caption", Caption ?? "" }
            };
            var nav = new Dictionary<string, object> {
                { "add", AllowAdd }, { "edit", AllowEdit }, { "del", AllowDelete }, { "search", false }
            };
            var serializer = new JavaScriptSerializer();
            // The script runs when the DOM is ready, creates the grid, then adds the pager
            // navigator whose add, edit and delete buttons follow AllowAdd, AllowEdit and
            // AllowDelete; the edit and add dialogs close after they are submitted.
            writer.Write("<script type=\"text/javascript\">jQuery(function ($) { $(\"#" + id + "_grid\").jqGrid("
                + serializer.Serialize(options) + ").jqGrid(\"navGrid\", \"#" + id + "_pager\", "
                + serializer.Serialize(nav) + ", { closeAfterEdit: true }, { closeAfterAdd: true }, {}); });</script>");
        }
    }
}
