using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace AssetManage.Tests
{
    // A user's browser against the running web host (scripts/test.sh starts it): keeps cookies, posts forms back.
    class Browser
    {
        public static readonly string Root = Environment.GetEnvironmentVariable("ASSETMANAGE_URL") ?? "http://127.0.0.1:8080/AssetManage/";
        public readonly CookieContainer Cookies = new CookieContainer();
        public string Html, ContentType;
        public int Status;

        public string Get(string path) => Html = Send(path, null);

        // Posts the last page's form back with its hidden fields, plus the given fields.
        public string PostBack(string path, params string[] fields)
        {
            var form = Regex.Matches(Html, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            return Html = Send(path, string.Join("&", form.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value))));
        }

        // A request of its own (the grid's AJAX calls): leaves Html as it is.
        public string Send(string path, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Root), path));
            request.CookieContainer = Cookies;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Status = (int)response.StatusCode;
                ContentType = response.ContentType;
                return reader.ReadToEnd();
            }
        }

        public string Cookie(string name) => Cookies.GetCookies(new Uri(Root))[name]?.Value;

        public string Field(string pattern) => Regex.Match(Html, pattern).Groups[1].Value;

        // The posted name of a server control, e.g. ctl00$MainContent$UserID for UserID.
        public string Name(string id) => Field("name=\"([^\"]*\\$" + id + ")\"");
    }
}
