/*
 * Shows one account's expense grid and current balance, with a drop-down that picks which
 * account's table is used. On the first full request the drop-down is bound and the session is set
 * to the "Public" table. Every Page_Load after that rebuilds the data source's four SQL commands
 * from the table name held in session. When the user changes the drop-down, the choice goes back
 * into that session entry.
 */
using Microsoft.AspNet.FriendlyUrls;
using Microsoft.AspNet.FriendlyUrls.Resolvers;
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using AssetManage.Web.Account;

namespace AssetManage.Manage
{
    public partial class Manage : System.Web.UI.Page
    {
        private static string _expenseDeleteSql = "DELETE FROM [Public] WHERE [ID] = @ID";
        private static string _expenseInsertSql = "INSERT INTO [Public] ([Time], [Expense], [Item]) VALUES (Now(), @Expense, @Item)";
        private static string _expenseSelectSql = "SELECT * FROM [Public] ORDER BY [Time] DESC";
        private static string _expenseUpdateSql = "UPDATE [Public] SET [Expense] = @Expense, [Item] = @Item WHERE [ID] = @ID";
        private const string ExpenseTableKey = "ExpenseTable";

        public new SiteMaster Master
        {
            get
            {
                return (SiteMaster)base.Master;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on a first full page request, not on a postback and not on the grid's own
            // AJAX callbacks.
            if (!Page.IsPostBack && Expense.AjaxCallBackMode == Trirand.Web.UI.WebControls.AjaxCallBackMode.None)
            {
                UserID.DataBind();

                // We must setup the account of this session at the first time.
                Session[ExpenseTableKey] = "Public";
            }

            // We must update sqls every time, because user choose different account select.
            // And our table's name in database is [UserID].
            string table = (Session[ExpenseTableKey] as string ?? "Public").Replace("]", "]]");
            // Doubling each ']' keeps the name inside its square brackets; for example, "a]b"
            // becomes "[a]]b]".
            Expense_SqlDataSource.DeleteCommand = "DELETE FROM [" + table + "] WHERE [ID] = @ID";
            Expense_SqlDataSource.InsertCommand = "INSERT INTO [" + table + "] ([Time], [Expense], [Item]) VALUES (Now(), @Expense, @Item)";
            // The second sort key keeps rows with the same [Time] in a fixed order.
            Expense_SqlDataSource.SelectCommand = "SELECT * FROM [" + table + "] ORDER BY [Time] DESC, [ID] DESC";
            Expense_SqlDataSource.UpdateCommand = "UPDATE [" + table + "] SET [Expense] = @Expense, [Item] = @Item WHERE [ID] = @ID";

            // Calculate this account balance.
            decimal balance = AccountManage.GetBalance(UserID.SelectedValue);
            // A zero or positive balance is shown in green and a negative one in red.
            Balance.ForeColor = Color.FromName(balance >= 0 ? "#3c763d" : "#a94442");
            // Example: a balance of -3.5 is shown as "-3.50".
            Balance.Text = Math.Round(balance, 2).ToString("0.00");
        }

        protected void UserID_DataBound(object sender, EventArgs e)
        {
            // This matches the "Public" default stored in session, so the selection and the table
            // agree on first load.
            UserID.SelectedValue = "Public";
        }

        protected void UserID_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Page_Load reads this entry to build the SQL commands. Control change events fire
            // after Load, so those commands use the new value from the next request on.
            Session[ExpenseTableKey] = UserID.SelectedValue;
        }
    }
}
