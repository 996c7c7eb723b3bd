namespace Trirand.Web.UI.WebControls {
    /// <summary>
    /// A grid column declared in markup.
    /// </summary>
    public class JQGridColumn {
        public string DataField { get; set; }

        public string HeaderText { get; set; }

        public bool PrimaryKey { get; set; }

        public bool Editable { get; set; }
    }
}
