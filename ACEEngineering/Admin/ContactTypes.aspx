<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/ContactTypes.aspx.cs" Inherits="Admin_ContactTypes" Title="SPM - Contact Types" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Contact Types</h2>
    New contact type:
    <asp:TextBox ID="txtContactType" runat="server" MaxLength="50" />
    <asp:RequiredFieldValidator ID="rfvContactType" runat="server" ControlToValidate="txtContactType"
        ErrorMessage="Enter a contact type." Display="None" EnableClientScript="false" />
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />

    <h3>Enabled</h3>
    <asp:GridView ID="gridContactTypeEnabled" runat="server" DataSourceID="odsContactTypeEnabled"
        DataKeyNames="ContactTypeID" AutoGenerateColumns="false" AllowSorting="true"
        OnRowDeleted="gridContactTypeEnabled_RowDeleted" OnRowUpdated="gridContactTypeEnabled_RowUpdated"
        OnRowDataBound="gridContactTypeEnabled_RowDataBound">
        <Columns>
            <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" DeleteText="Disable" CausesValidation="false" />
            <asp:BoundField DataField="ContactType" HeaderText="Contact Type" SortExpression="ContactType" />
        </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="odsContactTypeEnabled" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ContactTypesBL"
        SelectMethod="GetEnabledContactTypes" SortParameterName="dir"
        UpdateMethod="UpdateContactType" DeleteMethod="DisableContactType">
        <UpdateParameters>
            <asp:SessionParameter Name="createdBy" SessionField="loginname" Type="String" />
        </UpdateParameters>
    </asp:ObjectDataSource>

    <h3>Disabled</h3>
    <asp:GridView ID="gridContactTypeDisabled" runat="server" DataSourceID="odsContactTypeDisabled"
        DataKeyNames="ContactTypeID" AutoGenerateColumns="false" AllowSorting="true"
        OnRowDeleted="gridContactTypeDisabled_RowDeleted">
        <Columns>
            <asp:CommandField ShowDeleteButton="true" DeleteText="Enable" CausesValidation="false" />
            <asp:BoundField DataField="ContactType" HeaderText="Contact Type" SortExpression="ContactType" />
        </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="odsContactTypeDisabled" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ContactTypesBL"
        SelectMethod="GetDisabledContactTypes" SortParameterName="dir"
        DeleteMethod="EnableContactType" />
</asp:Content>
