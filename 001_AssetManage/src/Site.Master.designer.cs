namespace AssetManage
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm SubmitForm;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl home;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl detail;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl email;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contact;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl about;

        protected global::System.Web.UI.WebControls.LoginView LoginControl;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
