// Stand-in for the AntiXSS library's Microsoft.Security.Application.AntiXss, which no registry
// serves: the encoders the project calls, handing on to System.Web's own.
using System.Web;

namespace Microsoft.Security.Application
{
    public static class AntiXss
    {
        public static string HtmlEncode(string input)
        {
            return HttpUtility.HtmlEncode(input);
        }

        public static string JavaScriptEncode(string input)
        {
            // Quoted, as the library returns it, so the result stands as a script literal.
            return HttpUtility.JavaScriptStringEncode(input, true);
        }
    }
}
