/*
 * Signs a user in against the credentials FormsAuthentication checks. On load, an anonymous
 * visitor gets the master's login item marked. A successful LogIn_Click sets a cookie and sends
 * the browser to the default URL, while a failure shows a message.
 */
using System;
using System.Web.Security;

namespace AssetManage.Account
{
    public partial class Login : System.Web.UI.Page
    {
        /// <summary>
        /// Typed view of the page's master, so Page_Load can reach OnClickLink without casting.
        /// </summary>
        public new SiteMaster Master
        {
            get
            {
                return (SiteMaster)base.Master;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The login item only exists in the master's anonymous template.
            if (!Request.IsAuthenticated)
            {
                Master.OnClickLink("login");
            }
        }

        protected void LogIn_Click(object sender, EventArgs e)
        {
            if (FormsAuthentication.Authenticate(UserName.Text, Password.Text))
            {
                // Mono's RedirectFromLoginPage ignores defaultUrl: go there ourselves.
                FormsAuthentication.SetAuthCookie(UserName.Text, false);
                Response.Redirect(FormsAuthentication.DefaultUrl);
            }
            else
            {
                FailureText.Text = "Invalid user name or password.";
            }
        }
    }
}
