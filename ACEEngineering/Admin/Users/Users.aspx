<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../../src/Users.aspx.cs" Inherits="Admin_Users_Users" Title="SPM - Users" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Users</h2>
    <ul>
        <li id="addl" runat="server" class="active"><asp:LinkButton ID="lbnew" runat="server" Text="Add User" OnClick="lbnew_Click" CausesValidation="false" /></li>
        <li id="editl" runat="server"><asp:LinkButton ID="lbedit" runat="server" Text="Edit User" OnClick="lbedit_Click" CausesValidation="false" /></li>
    </ul>
    <asp:Panel ID="pnlSearch" runat="server" Visible="false">
        <asp:RadioButtonList ID="rdsearchType" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="1" Text="Name" Selected="True" />
            <asp:ListItem Value="2" Text="Alias" />
        </asp:RadioButtonList>
        <asp:TextBox ID="txtSearch" runat="server" MaxLength="50" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
        <div><asp:Label ID="lblResult" runat="server" Text="Users found:" Visible="false" /></div>
        <asp:ListBox ID="lstUserNames" runat="server" DataTextField="UserName" DataValueField="UserGuid" Rows="8" Visible="false" />
        <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="GoClick" Visible="false" />
    </asp:Panel>
    <asp:Panel ID="pnlUser" runat="server">
        <asp:TextBox ID="txtUserID" runat="server" Visible="false" />
        <table>
            <tr><td>Alias</td><td><asp:TextBox ID="txtUserAlias" runat="server" MaxLength="50" />
                <asp:Button ID="btnFindUser" runat="server" Text="Find in Directory" OnClick="FindUserClick" /></td></tr>
            <tr><td>Name</td><td><asp:TextBox ID="txtUserName" runat="server" MaxLength="100" /></td></tr>
            <tr><td>Email</td><td><asp:TextBox ID="txtUserEmail" runat="server" MaxLength="200" /></td></tr>
            <tr><td>Admin</td><td><asp:CheckBox ID="chkIsAdmin" runat="server" /></td></tr>
            <tr><td>Active</td><td><asp:CheckBox ID="chkActive" runat="server" /></td></tr>
        </table>
        <asp:GridView ID="gridUserSearchEdit" runat="server" Visible="false" AutoGenerateColumns="false"
            DataKeyNames="Alias" AllowPaging="true" PageSize="10"
            OnRowCommand="gridUserSearchEdit_RowCommand" OnPageIndexChanging="gridUserSearchEdit_PageIndexChanging">
            <Columns>
                <asp:ButtonField CommandName="select" Text="Select" />
                <asp:BoundField DataField="Name" HeaderText="Name" />
                <asp:BoundField DataField="Email" HeaderText="Email" />
                <asp:BoundField DataField="Alias" HeaderText="Alias" />
            </Columns>
        </asp:GridView>
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="SubmitClick" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" Visible="false" CausesValidation="false" />
    </asp:Panel>
</asp:Content>
