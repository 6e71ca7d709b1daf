using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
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
        /// <summary>When set, requests go straight to fastcgi-mono-server4 as from this address (not local).</summary>
        public string RemoteAddress { get; set; }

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
            if (RemoteAddress != null) return SendFastCgi(request);
            HttpResponseMessage response = http.SendAsync(request).Result;
            // Redirects are followed here, as a browser does, so the credentials go along.
            for (int hops = 0; (int)response.StatusCode >= 301 && (int)response.StatusCode <= 303 && hops < 10; hops++)
                response = http.GetAsync(new Uri(response.RequestMessage.RequestUri, response.Headers.Location)).Result;
            Status = response.StatusCode;
            Url = response.RequestMessage.RequestUri.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>
        /// Sends the request to fastcgi-mono-server4 (127.0.0.1:9000) in FastCGI records, with the
        /// parameters nginx passes and REMOTE_ADDR set to RemoteAddress; keeps the answer's body.
        /// </summary>
        private SiteClient SendFastCgi(HttpRequestMessage request)
        {
            byte[] body = request.Content == null ? new byte[0] : request.Content.ReadAsByteArrayAsync().Result;
            Uri uri = request.RequestUri;
            MemoryStream pairs = new MemoryStream(), records = new MemoryStream();
            foreach (string[] p in new[] {
                new[] { "REQUEST_METHOD", request.Method.Method }, new[] { "SCRIPT_NAME", uri.AbsolutePath }, new[] { "PATH_INFO", "" },
                new[] { "SCRIPT_FILENAME", Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../../../ACEEngineering" + uri.AbsolutePath.Substring(4)) },
                new[] { "REQUEST_URI", uri.PathAndQuery }, new[] { "QUERY_STRING", uri.Query.TrimStart('?') },
                new[] { "SERVER_PROTOCOL", "HTTP/1.1" }, new[] { "SERVER_NAME", "127.0.0.1" }, new[] { "SERVER_ADDR", "127.0.0.1" }, new[] { "SERVER_PORT", "8080" },
                new[] { "REMOTE_ADDR", RemoteAddress }, new[] { "REMOTE_PORT", "40000" }, new[] { "HTTP_HOST", uri.Authority },
                new[] { "CONTENT_TYPE", "application/x-www-form-urlencoded" }, new[] { "CONTENT_LENGTH", body.Length.ToString() },
                new[] { "HTTP_AUTHORIZATION", http.DefaultRequestHeaders.Authorization.ToString() } })
            {
                byte[] name = Encoding.UTF8.GetBytes(p[0]), value = Encoding.UTF8.GetBytes(p[1]);
                foreach (byte[] b in new[] { name, value }) // each length in one byte, or in four with the high bit set
                {
                    byte[] length = b.Length < 128 ? new[] { (byte)b.Length } : new[] { (byte)(b.Length >> 24 | 128), (byte)(b.Length >> 16), (byte)(b.Length >> 8), (byte)b.Length };
                    pairs.Write(length, 0, length.Length);
                }
                pairs.Write(name, 0, name.Length);
                pairs.Write(value, 0, value.Length);
            }
            Record(records, 1, new byte[] { 0, 1, 0, 0, 0, 0, 0, 0 }); // BEGIN_REQUEST, role responder
            Record(records, 4, pairs.ToArray()); // PARAMS, then the empty record that ends them
            Record(records, 4, new byte[0]);
            Record(records, 5, body); // STDIN, likewise
            Record(records, 5, new byte[0]);
            MemoryStream stdout = new MemoryStream();
            using (TcpClient tcp = new TcpClient("127.0.0.1", 9000))
            {
                NetworkStream stream = tcp.GetStream();
                records.WriteTo(stream);
                for (byte[] head = Read(stream, 8); head[1] != 3; head = Read(stream, 8)) // until END_REQUEST
                {
                    byte[] content = Read(stream, (head[4] << 8 | head[5]) + head[6]);
                    if (head[1] == 6) stdout.Write(content, 0, content.Length - head[6]); // STDOUT
                }
            }
            string answer = Encoding.UTF8.GetString(stdout.ToArray());
            Match status = Regex.Match(answer, "^Status: (\\d+)", RegexOptions.Multiline);
            Status = status.Success ? (HttpStatusCode)int.Parse(status.Groups[1].Value) : HttpStatusCode.OK;
            Url = uri.ToString();
            Html = answer.Substring(answer.IndexOf("\r\n\r\n") + 4);
            return this;
        }

        /// <summary>Writes one record of the given type; its content stays under 64 KB.</summary>
        private static void Record(Stream records, byte type, byte[] content)
        {
            records.Write(new byte[] { 1, type, 0, 1, (byte)(content.Length >> 8), (byte)content.Length, 0, 0 }, 0, 8);
            records.Write(content, 0, content.Length);
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }
    }
}
