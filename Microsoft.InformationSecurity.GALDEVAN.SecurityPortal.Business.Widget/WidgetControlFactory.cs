/*
 * Loads user controls relative to the given page or control: the fixed widget host, or a widget by
 * path. CreateWidget first tries the path one folder up, then from the root. It returns the first
 * control that loads, with its ID set, or null if both attempts fail.
 */
using System.Web.UI;

namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget
{
    public static class WidgetControlFactory
    {
        public static UserControl CreateControlHost(TemplateControl host)
        {
            // Let's load the Host Control. We're currently looking for it 
            // in a fixed location.
            return host.LoadControl(@"Widgets\MasterControls\WidgetHost.ascx") as UserControl;
        }

        public static UserControl CreateWidget(TemplateControl host, int nControlId, string relativePath)
        {
            string path = @"..\" + relativePath;
            UserControl theControl;
            try
            {
                // If the loaded control is not a UserControl, the cast yields null and setting the
                // ID throws, so the next attempt runs; for id 7 the ID is "Widget7".
                theControl = host.LoadControl(path) as UserControl;
                theControl.ID = "Widget" + nControlId.ToString();
                return theControl;
            }
            catch
            {
            }
            path = @"\" + relativePath;
            try
            {
                theControl = host.LoadControl(path) as UserControl;
                theControl.ID = "Widget" + nControlId.ToString();
                return theControl;
            }
            catch
            {
            }
            return null;

        }
    }
}
