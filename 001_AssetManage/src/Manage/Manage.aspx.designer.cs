namespace AssetManage.Manage
{
    public partial class Manage
    {
        protected global::System.Web.UI.WebControls.DropDownList UserID;

        protected global::System.Web.UI.WebControls.SqlDataSource Account_SqlDataSource;

        protected global::System.Web.UI.WebControls.TextBox Balance;

        protected global::Trirand.Web.UI.WebControls.JQGrid Expense;

        protected global::System.Web.UI.WebControls.SqlDataSource Expense_SqlDataSource;
    }
}
