/*
 * Drives the AssetManage pages over HTTP with Browser and checks what a user sees: the account
 * list, the read-only balance box, the jqGrid's JSON answers, adding, editing and deleting through
 * the grid, the anti-XSRF cookie check, and login and logout. The helpers read the grid's data
 * address out of the page's script and fetch all its rows as one page. They then compare the
 * summed Expense of those rows with the balance box. The add, edit and delete test removes the row
 * it adds, so the balance ends where it began.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Xunit;

namespace AssetManage.Tests
{
    // Jobs of the AssetManage pages through the running web host. One class: the tests share the database.
    public class ManageTests
    {
        /// <summary>
        /// Both paths are relative, and Browser resolves them against its Root.
        /// </summary>
        const string Manage = "Manage/Manage.aspx", Login = "Account/Login.aspx";

        // The balance box: two decimals, green at 0 or more, red below.
        static decimal Balance(Browser b)
        {
            // The value must have exactly two decimals with an optional minus sign, and the colour
            // is the first "color:" after a name ending in Balance, so the attributes must come in
            // the order value, readonly, name. For example, value="-12.50" with color:#a94442
            // passes as a negative balance.
            Match m = Regex.Match(b.Html, "value=\"(-?\\d+\\.\\d\\d)\" readonly=\"ReadOnly\" name=\"[^\"]*Balance\"[^>]*color:(#\\w+)");
            Assert.True(m.Success, b.Html);
            decimal balance = decimal.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Zero counts as not negative, so 0.00 must be green.
            Assert.Equal(balance >= 0 ? "#3c763d" : "#a94442", m.Groups[2].Value);
            return balance;
        }

        /// <summary>
        /// This takes the first "url":"..." in the page, which is the grid's data address. Callers
        /// append "&amp;rows=..." to it, so it must already carry a query string.
        /// </summary>
        static string GridUrl(Browser b) => b.Field("\"url\":\"([^\"]+)\"");

        /// <summary>
        /// Send leaves b.Html unchanged, so the page stays available. JavaScriptSerializer gives a
        /// dictionary for each JSON object and object[] for each array.
        /// </summary>
        static Dictionary<string, object> Answer(Browser b, string url)
        {
            string json = b.Send(url, null);
            Assert.Equal(200, b.Status);
            Assert.StartsWith("application/json", b.ContentType);
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);
        }

        /// <summary>
        /// A single page of up to 100 rows stands for the whole table, so an account with more than
        /// 100 rows would make Sum differ from the balance.
        /// </summary>
        static List<Dictionary<string, object>> Rows(Browser b, string url) =>
            ((object[])Answer(b, url + "&rows=100&page=1")["rows"]).Cast<Dictionary<string, object>>().ToList();

        /// <summary>
        /// Convert.ToDecimal accepts both the integers and the decimals that the serializer gives
        /// for numbers.
        /// </summary>
        static decimal Sum(List<Dictionary<string, object>> rows) => rows.Sum(r => Convert.ToDecimal(r["Expense"]));

        [Fact]
        public void ManagePage_OpensOnPublic_WithItsBalance_AndGridRowsNewestFirst()
        {
            var b = new Browser();
            b.Get(Manage);
            Assert.Equal(200, b.Status);
            // The first selected option in the page is expected to belong to the account list.
            Assert.Equal("Public", b.Field("<option selected=\"selected\" value=\"([^\"]*)\""));
            var rows = Rows(b, GridUrl(b));
            Assert.Equal(Sum(rows), Balance(b));
            var times = rows.Select(r => (string)r["Time"]).ToList();
            // The ordinal order of the Time strings stands in for time order, so this holds only
            // for a format whose text sorts like its time.
            Assert.Equal(times.OrderByDescending(t => t, StringComparer.Ordinal), times);
        }

        [Fact]
        public void GridAjaxRequest_AnswersJsonPages_WhileNormalRequestRendersThePage()
        {
            var b = new Browser();
            b.Get(Manage);
            Assert.StartsWith("text/html", b.ContentType);
            Assert.Contains(".jqGrid(", b.Html);
            string url = GridUrl(b);
            var all = Rows(b, url);
            // At least two rows are needed so that a second page of one row exists.
            Assert.True(all.Count >= 2);
            var page = Answer(b, url + "&rows=1&page=2");
            // With one row per page, the page count equals the row count: 5 rows give records 5
            // and total 5, and page 2 holds all[1].
            Assert.Equal(all.Count, page["records"]);
            Assert.Equal(all.Count, page["total"]);
            Assert.Equal(all[1]["ID"], ((Dictionary<string, object>)((object[])page["rows"]).Single())["ID"]);
        }

        [Fact]
        public void AddEditDelete_ThroughTheGrid_ChangeTheTable_AndTheBalanceFollows()
        {
            var b = new Browser();
            b.Get(Manage);
            decimal start = Balance(b);
            // A Guid makes the item name unique, so the new row can be recognised.
            string url = GridUrl(b), item = "test " + Guid.NewGuid().ToString("N");

            // "_empty" is the id jqGrid posts for a new row. The amount's size and its two
            // decimals make any change to the balance plain.
            b.Send(url, "oper=add&id=_empty&Expense=-100000.25&Item=" + item);
            // First() relies on newest-first order to put the new row on top.
            var row = Rows(b, url).First();
            Assert.Equal(item, row["Item"]);
            b.Get(Manage);
            Assert.Equal(start - 100000.25m, Balance(b));

            // The edit replaces -100000.25 with 2.5, so the expected balance is start + 2.5,
            // measured from the start and not from the previous step.
            b.Send(url, "oper=edit&id=" + row["ID"] + "&Expense=2.5&Item=" + item + "x");
            row = Rows(b, url).Single(r => r["ID"].Equals(row["ID"]));
            Assert.Equal(item + "x", row["Item"]);
            b.Get(Manage);
            Assert.Equal(start + 2.5m, Balance(b));

            b.Send(url, "oper=del&id=" + row["ID"]);
            Assert.DoesNotContain(Rows(b, url), r => r["ID"].Equals(row["ID"]));
            b.Get(Manage);
            Assert.Equal(start, Balance(b));
        }

        [Fact]
        public void ChoosingAnotherAccount_ShowsItsTableAndBalance()
        {
            var b = new Browser();
            b.Get(Manage);
            // Name gives the posted name of the list, such as ctl00$MainContent$UserID. Naming the
            // list in __EVENTTARGET imitates the postback that a change of selection sends.
            string url = GridUrl(b), list = b.Name("UserID");
            var publicRows = Rows(b, url).Select(r => r["Time"] + " " + r["Item"]).ToList();

            b.PostBack(Manage, "__EVENTTARGET", list, list, "Family");
            Assert.Equal(200, b.Status);
            Assert.Equal("Family", b.Field("<option selected=\"selected\" value=\"([^\"]*)\""));
            var rows = Rows(b, url);
            Assert.Equal(Sum(rows), Balance(b));
            // Time plus Item identifies the rows, so the two accounts must show different tables.
            Assert.NotEqual(publicRows, rows.Select(r => r["Time"] + " " + r["Item"]).ToList());
        }

        [Fact]
        public void EveryPageSetsTheAntiXsrfCookie_AndAPostBackWithAnotherTokenIsRefused()
        {
            foreach (string page in new[] { Manage, Login })
            {
                // Each page gets a Browser with no cookies, so the token must come from that
                // page's own response.
                var fresh = new Browser();
                fresh.Get(page);
                // Guid.TryParse accepts the 32-digit "N" form as well as the hyphenated form.
                Assert.True(Guid.TryParse(fresh.Cookie("__AntiXsrfToken"), out _), page);
            }
            var b = new Browser();
            b.Get(Manage);
            // The forger posts the real page's hidden fields with a cookie token of its own. The
            // server must refuse with a 500 whose page mentions Anti-XSRF.
            var forger = new Browser { Html = b.Html };
            forger.Cookies.Add(new Uri(Browser.Root), new Cookie("__AntiXsrfToken", Guid.NewGuid().ToString("N"), "/"));
            string list = b.Name("UserID");
            forger.PostBack(Manage, "__EVENTTARGET", list, list, "Family");
            Assert.Equal(500, forger.Status);
            Assert.Contains("Anti-XSRF", forger.Html);
        }

        [Fact]
        public void Login_MarksTheLoginItemActive_ThenLogoutThroughTheLoginStatus()
        {
            var b = new Browser();
            b.Get(Login);
            Assert.Matches("<li id=\"[^\"]*_login\" class=\"active\">", b.Html);
            string user = b.Name("UserName"), password = b.Name("Password"), button = b.Name("LogIn");

            // The fields are name and value pairs. Giving the button its text marks it as the
            // control that was clicked.
            b.PostBack(Login, user, "admin", password, "wrong", button, "Log in");
            Assert.Contains("Invalid user name or password.", b.Html);

            b.PostBack(Login, user, "admin", password, "admin", button, "Log in");
            // The login cookie kept in b.Cookies makes the following pages show the user's name.
            Assert.Contains("<a>admin</a>", b.Html);
            Assert.Contains("Log out", b.Html);

            // The LoginStatus control's target is read from its __doPostBack link, where the
            // quotes are HTML-encoded as &#39;.
            b.PostBack(Manage, "__EVENTTARGET", b.Field("__doPostBack\\(&#39;([^&]*LoginStatus[^&]*)&#39;"));
            Assert.Equal(200, b.Status);
            Assert.DoesNotContain("Log out", b.Html);
            Assert.Contains("Log in</a>", b.Html);
        }
    }
}
