<%@ Control Language="C#" ClassName="WidgetHost" %>
<%@ Implements Interface="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget.IWidgetContainer" %>
<%@ Import Namespace="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Entities" %>
<%@ Import Namespace="Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget" %>
<script runat="server">
    // The widget library's host (WidgetControlFactory.CreateControlHost loads it): one widget
    // under its instance's title. Base holds the instance, the widget and the first-load flag.
    public WidgetContainerBase Base = new WidgetContainerBase();

    // Shows a widget control (from WidgetControlFactory.CreateWidget) for its instance and
    // hands the widget this host.
    public void SetWidget(WidgetInstance instance, UserControl widget, bool firstTime)
    {
        Base.WidgetInstanceControl = instance;
        Base.WidgetPath = instance.Widget.Url;
        Base.FirstTime = firstTime;
        Base.ctrlWidgetControl = (IWidget)widget;
        Caption.Text = HttpUtility.HtmlEncode(instance.Caption);
        Body.Controls.Add(widget);
        Body.Visible = instance.IsExpanded;
        Base.ctrlWidgetControl.OnControlInitilize(this);
    }

    public void Save(string currentSetting) { Base.WidgetInstanceControl.State = currentSetting; }
    public string Restore() { return Base.WidgetInstanceControl.State; }
    public int ControlID { get { return Base.GetControlID2(); } }
    public string WidgetPath { get { return Base.WidgetPath; } }
    public bool FirstTime { get { return Base.FirstTime; } }

    public void UpdateSettings() { Base.ctrlWidgetControl.UpdateSettings(); }
    public void DisplaySettings(bool bShow) { Base.ctrlWidgetControl.DisplaySettings(bShow); }
    public void Minimize() { Base.WidgetInstanceControl.IsExpanded = Body.Visible = false; }
    public void Maximize() { Base.WidgetInstanceControl.IsExpanded = Body.Visible = true; }
    public void MaximizeToFullScreen() { Maximize(); }
    public void Close() { Visible = false; }
</script>
<div class="widget">
    <h3><asp:Literal ID="Caption" runat="server" /></h3>
    <asp:PlaceHolder ID="Body" runat="server" />
</div>
