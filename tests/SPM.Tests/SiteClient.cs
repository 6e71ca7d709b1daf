using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace SPM.Tests
{
    /// <summary>
    /// A browser for the started site (http://127.0.0.1:8080/SPM): signs in as localhost\alias, keeps
    /// the session cookie, follows redirects and posts WebForms forms back with their fields.
    /// </summary>
    public class SiteClient
    {
        public const string Root = "http://127.0.0.1:8080/SPM";
        private readonly HttpClient http;

        public string Html { get; private set; }
        public string Url { get; private set; }
        public HttpStatusCode Status { get; private set; }

        public SiteClient(string alias)
        {
            HttpClientHandler handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(3) };
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("localhost\\" + alias + ":x")));
        }

        public SiteClient Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, path.StartsWith("http") ? path : Root + path));
        }

        /// <summary>
        /// Posts the page's form back: every field as the page shows it, then the given values;
        /// a field given as null is left out (an unchecked box), and values joined by "\n" go as
        /// several (a list box's selection). The event target, if any, goes in __EVENTTARGET, its
        /// argument as "__EVENTARGUMENT"; to click a button, give its name with its text.
        /// </summary>
        public SiteClient PostBack(string eventTarget, params string[] nameValues)
        {
            Dictionary<string, string> fields = FormFields();
            fields["__EVENTTARGET"] = eventTarget ?? "";
            fields["__EVENTARGUMENT"] = "";
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] == null) fields.Remove(nameValues[i]);
                else fields[nameValues[i]] = nameValues[i + 1];
            }
            Match action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"");
            Uri target = new Uri(new Uri(Url), WebUtility.HtmlDecode(action.Groups[1].Value));
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, target);
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> field in fields)
                foreach (string value in field.Value.Split('\n'))
                    pairs.Add(new KeyValuePair<string, string>(field.Key, value));
            request.Content = new FormUrlEncodedContent(pairs);
            return Send(request);
        }

        /// <summary>A name no other test run has used.</summary>
        public static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>The text of the page's first alert (CommonProcess.CreateMessageAlert), or "".</summary>
        public string Alert()
        {
            return Regex.Match(Html, "alert\\(\"(.*?)\"\\)").Groups[1].Value;
        }

        /// <summary>The name of the control whose id ends with the given server ID.</summary>
        public string Name(string id)
        {
            Match m = Regex.Match(Html, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"");
            if (!m.Success) m = Regex.Match(Html, "name=\"(" + Regex.Escape(id) + ")\"");
            if (!m.Success) throw new Exception("No field " + id + " on " + Url);
            return m.Groups[1].Value;
        }

        /// <summary>The postback target (UniqueID) of a link button, from its __doPostBack call.</summary>
        public string Target(string id)
        {
            Match m = Regex.Match(Html, "__doPostBack\\(&#39;([^&]*\\$" + Regex.Escape(id) + ")&#39;|__doPostBack\\('([^']*\\$" + Regex.Escape(id) + ")'");
            if (!m.Success) throw new Exception("No link " + id + " on " + Url);
            return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        }

        public Dictionary<string, string> FormFields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                string tag = input.Value;
                string name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLower();
                if (name == null || type == "submit" || type == "button" || type == "image") continue;
                if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(tag, "checked", RegexOptions.IgnoreCase)) continue;
                fields[name] = Attr(tag, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                List<string> selected = new List<string>();
                foreach (Match option in Regex.Matches(select.Groups[2].Value, "<option[^>]*>", RegexOptions.IgnoreCase))
                    if (Regex.IsMatch(option.Value, "selected", RegexOptions.IgnoreCase)) selected.Add(Attr(option.Value, "value"));
                Match first = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                string name = WebUtility.HtmlDecode(select.Groups[1].Value);
                if (selected.Count > 0) fields[name] = string.Join("\n", selected);
                else if (first.Success && !Regex.IsMatch(select.Value, "<select[^>]*multiple", RegexOptions.IgnoreCase)) fields[name] = WebUtility.HtmlDecode(first.Groups[1].Value);
            }
            foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                fields[WebUtility.HtmlDecode(area.Groups[1].Value)] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
            return fields;
        }

        private static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private SiteClient Send(HttpRequestMessage request)
        {
            HttpResponseMessage response = http.SendAsync(request).Result;
            // Redirects are followed here, as a browser does, so the credentials go along.
            for (int hops = 0; (int)response.StatusCode >= 301 && (int)response.StatusCode <= 303 && hops < 10; hops++)
                response = http.GetAsync(new Uri(response.RequestMessage.RequestUri, response.Headers.Location)).Result;
            Status = response.StatusCode;
            Url = response.RequestMessage.RequestUri.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }
    }
}
