<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Reference Control="~/Widgets/MasterControls/WidgetHost.ascx" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Entities" %>
<%@ Import Namespace="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget" %>
<%@ Import Namespace="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Data" %>
<script runat="server">
    // The widget library's example: registers a new user with the default widgets, then shows
    // each of his widget instances in a host.
    protected void Page_Load(object sender, EventArgs e)
    {
        string name = User.Identity.Name; // DOMAIN\alias
        string alias = name.Substring(name.IndexOf('\\') + 1);
        WidgetDataAccess data = new WidgetDataAccess();
        if (!data.IsUserRegistered(alias))
        {
            data.CreateDefaultWidgets(alias);
        }
        foreach (Dictionary<string, string> row in data.GetUserWidgetInstances(alias))
        {
            WidgetInstance instance = new WidgetInstance();
            instance.WidgetInstanceId = int.Parse(row["WidgetInstanceId"]);
            instance.WidgetId = int.Parse(row["WidgetId"]);
            instance.SetExpanded(int.Parse(row["Expanded"]));
            instance.Caption = row["Title"];
            instance.State = row["State"];
            instance.Widget.Url = row["Url"];

            UserControl widget = WidgetControlFactory.CreateWidget(this, instance.WidgetInstanceId, instance.Widget.Url);
            if (widget == null)
            {
                continue; // no widget control at that path
            }
            WidgetHost host = (WidgetHost)WidgetControlFactory.CreateControlHost(this);
            Widgets.Controls.Add(host);
            host.SetWidget(instance, widget, !IsPostBack);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Widgets</title></head>
<body>
    <h2>Widgets</h2>
    <asp:PlaceHolder ID="Widgets" runat="server" />
</body>
</html>
