<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/Organization.aspx.cs" Inherits="Admin_Organization" Title="SPM - Organizations" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Organizations</h2>
    <asp:LinkButton ID="lnkAddOrg" runat="server" Text="Add Organization" OnClick="lnkAddOrg_Click" CausesValidation="false" />
    <asp:TreeView ID="tvOrganization" runat="server" OnTreeNodePopulate="TVOrganization_TreeNodePopulate"
        OnSelectedNodeChanged="tvOrganization_SelectedNodeChanged" />

    <asp:Panel ID="pnlManageOrg" runat="server" Visible="false">
        <h3><asp:Label ID="lblActionType" runat="server" /></h3>
        ID: <asp:TextBox ID="txtOrgID" runat="server" ReadOnly="true" /><br />
        Parent:
        <asp:DropDownList ID="ddlOrgParent" runat="server" AppendDataBoundItems="true"
            DataTextField="OrgPath" DataValueField="OrgID">
            <asp:ListItem Text="(top level)" Value="0" />
        </asp:DropDownList><br />
        Name: <asp:TextBox ID="txtOrgName" runat="server" MaxLength="50" />
        <asp:RequiredFieldValidator ID="rfvOrgName" runat="server" ControlToValidate="txtOrgName"
            ErrorMessage="Enter an organization name." Display="None" EnableClientScript="false" /><br />
        <asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="SubmitClick" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" CausesValidation="false" />
        <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="DeleteClick" CausesValidation="false"
            Visible="false" OnClientClick="return confirm('Are you sure you want to delete this Organization?');" />
    </asp:Panel>
</asp:Content>
