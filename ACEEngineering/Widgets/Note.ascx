<%@ Control Language="C#" %>
<%@ Implements Interface="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget.IWidget" %>
<%@ Import Namespace="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget" %>
<script runat="server">
    // A widget that shows its saved state, a line of text; it has no settings.
    public void OnControlInitilize(IWidgetContainer widgetContainer) { Text.Text = HttpUtility.HtmlEncode(widgetContainer.Restore()); }
    public void UpdateSettings() { }
    public void DisplaySettings(bool bShow) { }
    public void Minimize() { }
    public void Maximize() { }
    public void MaximizeToFullScreen() { }
    public void Close() { }
</script>
<asp:Label ID="Text" runat="server" />
