// Stand-in for Windows sign-in under IIS, which this machine lacks: an HTTP module that asks the
// browser for credentials (HTTP Basic) and makes the name typed, DOMAIN\alias, the request's
// user, as Windows sign-in would. It checks no password: there is no account store here.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace SignIn
{
    public class BasicSignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += OnAuthenticateRequest;
        }

        public void Dispose()
        {
        }

        private static void OnAuthenticateRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            string name = ReadUserName(context.Request.Headers["Authorization"]);
            if (name == null)
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SPM: sign in as DOMAIN\\alias\"");
                context.Response.Write("Sign in as DOMAIN\\alias.");
                context.ApplicationInstance.CompleteRequest();
                return;
            }
            context.User = new GenericPrincipal(new GenericIdentity(name, "Basic"), new string[0]);
        }

        /// <summary>
        /// The user name of a Basic Authorization header, or null when there is none.
        /// </summary>
        private static string ReadUserName(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = credentials.IndexOf(':');
            string name = colon < 0 ? credentials : credentials.Substring(0, colon);
            return name.Length == 0 ? null : name;
        }
    }
}
