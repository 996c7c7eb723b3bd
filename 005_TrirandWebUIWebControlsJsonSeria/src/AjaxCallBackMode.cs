namespace Trirand.Web.UI.WebControls {
    /// <summary>
    /// The kind of request the grid answers: None on a normal page request,
    /// else one of the client-side grid's own AJAX requests.
    /// </summary>
    public enum AjaxCallBackMode {
        None,
        RequestData,
        AddRow,
        EditRow,
        DeleteRow
    }
}
