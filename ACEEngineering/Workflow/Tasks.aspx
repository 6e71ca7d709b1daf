<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="Workflow_Tasks" Title="SPM - Update Task Status" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Update Task Status</h2>
    <asp:Panel ID="pnlSearch" runat="server">
        <asp:RadioButtonList ID="rdsearchType" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="0" Selected="True">Application Name</asp:ListItem>
            <asp:ListItem Value="1">Application ID</asp:ListItem>
        </asp:RadioButtonList>
        <asp:TextBox ID="txtSearch" runat="server" MaxLength="50" />
        <asp:RequiredFieldValidator ID="reqAppName" runat="server" ControlToValidate="txtSearch" ValidationGroup="search"
            ErrorMessage="Required Field: Application Name/ID" Display="None" EnableClientScript="false" />
        <asp:RegularExpressionValidator ID="reguAppName" runat="server" ControlToValidate="txtSearch" ValidationGroup="search"
            ValidationExpression="^[^<>]{1,50}$" ErrorMessage="Invalid Input: Application Name/ID" Display="None" EnableClientScript="false" />
        <asp:ValidationSummary ID="commonValidation" runat="server" ValidationGroup="search" ShowSummary="false" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" ValidationGroup="search" />
        <div><asp:Label ID="lblResult" runat="server" Text="Results:" Visible="false" /></div>
        <asp:ListBox ID="lstApplicationNames" runat="server" Rows="8" Visible="false" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="lstApplicationNames" ValidationGroup="go"
            ErrorMessage="Required Field: Select an Application" Display="None" EnableClientScript="false" />
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" ValidationGroup="go" ShowSummary="false" />
        <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" ValidationGroup="go" Visible="false" />
    </asp:Panel>

    <asp:Panel ID="pnlAppTask" runat="server" Visible="false">
        <asp:HiddenField ID="hfAppID" runat="server" />
        <table>
            <tr><td><asp:Label ID="lblAppIDText" runat="server" Text="Application ID:" /></td><td><asp:Label ID="lblAppID" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblAppInfoText" runat="server" Text="Application Name:" /></td><td><asp:Label ID="lblAppName" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblVersionText" runat="server" Text="Version:" /></td><td><asp:Label ID="lblVersion" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblStatusText" runat="server" Text="Status:" /></td><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
        </table>
        <asp:Panel ID="pnlError" runat="server" Visible="false">
            <asp:Label ID="lblErrorText" runat="server" Text="Error:" /> <asp:Label ID="lblError" runat="server" />
        </asp:Panel>

        <asp:Panel ID="pnlLifeCycle" runat="server">
            <asp:Repeater ID="rptLifeCycle" runat="server" OnItemDataBound="rptLifeCycle_ItemDataBound">
                <ItemTemplate>
                    <h3><%# Eval("LifeCycleName") %></h3>
                    <asp:TextBox ID="txtLifeCycleID" runat="server" Visible="false" Text='<%# Eval("LifeCycleID") %>' />
                    <asp:Label ID="lblNoTasks" runat="server" />
                    <asp:Repeater ID="rptTasks" runat="server">
                        <ItemTemplate>
                            <p>
                                <span style='color:<%# ReturnColorStatus(Eval("CompletedDate").ToString()) %>'><%# Eval("TaskName") %></span>
                                <asp:TextBox ID="txtTaskID" runat="server" Visible="false" Text='<%# Eval("ApplicationTaskID") %>' />
                                Completed Date:
                                <asp:TextBox ID="txtCompletedDate" runat="server" MaxLength="25" Text='<%# Eval("CompletedDate") %>' />
                                <asp:PlaceHolder ID="phCompletedDate" runat="server" />
                            </p>
                        </ItemTemplate>
                    </asp:Repeater>
                </ItemTemplate>
                <%-- The handler binds the tasks of the items bound so far; the footer's bind comes after the last item. --%>
                <FooterTemplate></FooterTemplate>
            </asp:Repeater>
        </asp:Panel>

        <asp:Panel ID="pnlButtons" runat="server">
            <asp:ValidationSummary ID="vsOrganization" runat="server" ShowSummary="false" />
            <asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="SubmitClick" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" CausesValidation="false" />
        </asp:Panel>
        <asp:Panel ID="Panel1" runat="server" />
    </asp:Panel>
</asp:Content>
