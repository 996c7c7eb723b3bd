/*
 * Marks the current navigation item, handles logging out, and guards postbacks with a per-browser
 * token. Page_Init reads a GUID token from a cookie, or creates one and sets the cookie, and ties
 * it to the page's ViewStateUserKey. It then subscribes the PreLoad handler. On the first request
 * that handler writes the token and user name into view state, and on each postback it compares
 * them with the current values.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;

namespace AssetManage
{
    public partial class SiteMaster : System.Web.UI.MasterPage
    {
        private const string AntiXsrfTokenKey = "__AntiXsrfToken";
        private const string AntiXsrfUserNameKey = "__AntiXsrfUserName";
        /// <summary>
        /// Set in Page_Init and read in master_Page_PreLoad on the same request.
        /// </summary>
        private string _antiXsrfTokenValue;

        // Easier for sub page calling
        public void OnClickLink(string pageId)
        {
            // Ids with no matching case are ignored.
            switch (pageId)
            {
                case "home":
                case "about":
                case "contact":
                case "detail":
                case "email":
                    var item = (HtmlGenericControl)FindControl(pageId);
                    item.Attributes.Add("class", "active");
                    break;

                case "login":
                case "register":
                case "changepassword":
                    // These items sit inside the LoginView's template, so they are looked up
                    // through it rather than on the master page itself.
                    var loginItem = (HtmlGenericControl)LoginControl.FindControl(pageId);
                    loginItem.Attributes.Add("class", "active");
                    break;
            }
        }

        protected void LoginControl_LoggingOut(object sender, LoginCancelEventArgs e)
        {
            FormsAuthentication.SignOut();

            HttpContext.Current.Session.Abandon();

            // This clears only the incoming request's cookie collection; nothing is written to the
            // response.
            HttpContext.Current.Request.Cookies.Clear();
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // The code below helps to protect against XSRF attacks
            var requestCookie = Request.Cookies[AntiXsrfTokenKey];
            Guid requestCookieGuidValue;
            // A missing cookie, or one whose value is not a valid GUID, leads to a new token.
            if (requestCookie != null && Guid.TryParse(requestCookie.Value, out requestCookieGuidValue))
            {
                // Use the Anti-XSRF token from the cookie
                _antiXsrfTokenValue = requestCookie.Value;
                Page.ViewStateUserKey = _antiXsrfTokenValue;
            }
            else
            {
                // Generate a new Anti-XSRF token and save to the cookie
                _antiXsrfTokenValue = Guid.NewGuid().ToString("N");
                Page.ViewStateUserKey = _antiXsrfTokenValue;

                var responseCookie = new HttpCookie(AntiXsrfTokenKey)
                {
                    HttpOnly = true,
                    Value = _antiXsrfTokenValue
                };
                // The cookie is marked Secure only when forms authentication requires SSL and this
                // request actually uses it.
                if (FormsAuthentication.RequireSSL && Request.IsSecureConnection)
                {
                    responseCookie.Secure = true;
                }
                Response.Cookies.Set(responseCookie);
            }

            // PreLoad fires after view state has been loaded, so the handler can read the values
            // stored on the earlier request.
            Page.PreLoad += master_Page_PreLoad;
        }

        protected void master_Page_PreLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Set Anti-XSRF token
                ViewState[AntiXsrfTokenKey] = Page.ViewStateUserKey;
                // An empty name is stored when there is no name, so later comparisons use the same
                // value.
                ViewState[AntiXsrfUserNameKey] = Context.User.Identity.Name ?? String.Empty;
            }
            else
            {
                // Validate the Anti-XSRF token
                if ((string)ViewState[AntiXsrfTokenKey] != _antiXsrfTokenValue
                    || (string)ViewState[AntiXsrfUserNameKey] != (Context.User.Identity.Name ?? String.Empty))
                {
                    // Either mismatch stops the postback. For example, if the user logs in or out
                    // after the page was rendered, the stored name no longer matches.
                    throw new InvalidOperationException("Anti-XSRF 令牌验证失败。");
                }
            }
        }
    }
}
