<%@ Control Language="C#" AutoEventWireup="true" CodeFile="../src/LifeCycleGraphics.ascx.cs" Inherits="Controls_LifeCycleGraphics" %>
<div>Risk Impact Assessment: <asp:Label ID="lblRIAStatus" runat="server" /></div>
<div>Lifecycle Tasks: <asp:Label ID="lblUTSStatus" runat="server" /></div>
<asp:Repeater ID="rptImages" runat="server">
    <ItemTemplate>
        <asp:HyperLink ID="lnkTasks" runat="server" ToolTip='<%# Eval("LifeCycleName") %>'
            ImageUrl='<%# "~/Controls/temp/LifecycleGraphics.aspx?LC=" + Server.UrlEncode(Eval("LifeCycleName").ToString()) + "&Status=" + Eval("status") %>' />
        <asp:HiddenField ID="hfStatus" runat="server" Value='<%# Eval("status") %>' />
    </ItemTemplate>
</asp:Repeater>
