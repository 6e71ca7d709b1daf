<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/ManageAttributes.aspx.cs" Inherits="Admin_ManageAttributes" Title="SPM - Attributes" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Application Attributes</h2>

    <h3>Enabled</h3>
    <asp:GridView ID="gridPropertyEnabled" runat="server" DataSourceID="odsPropertyEnabled"
        DataKeyNames="AttributeID" AutoGenerateColumns="false" AllowSorting="true"
        OnRowDeleted="gridPropertyEnabled_RowDeleted" OnRowDataBound="gridPropertyEnabled_RowDataBound">
        <Columns>
            <asp:CommandField ShowDeleteButton="true" DeleteText="Disable" />
            <asp:BoundField DataField="AttributeName" HeaderText="Attribute" SortExpression="AttributeName" />
        </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="odsPropertyEnabled" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.AttributesBL"
        SelectMethod="GetEnableAttributes" SortParameterName="dir" DeleteMethod="DisableAttribute">
        <DeleteParameters>
            <asp:SessionParameter Name="modifiedBy" SessionField="loginname" Type="String" />
        </DeleteParameters>
    </asp:ObjectDataSource>

    <h3>Disabled</h3>
    <asp:GridView ID="gridPropertyDisabled" runat="server" DataSourceID="odsPropertyDisabled"
        DataKeyNames="AttributeID" AutoGenerateColumns="false" AllowSorting="true"
        OnRowDeleted="gridPropertyDisabled_RowDeleted">
        <Columns>
            <asp:CommandField ShowDeleteButton="true" DeleteText="Enable" />
            <asp:BoundField DataField="AttributeName" HeaderText="Attribute" SortExpression="AttributeName" />
        </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="odsPropertyDisabled" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.AttributesBL"
        SelectMethod="GetDisableAttributes" SortParameterName="dir" DeleteMethod="EnableAttribute">
        <DeleteParameters>
            <asp:SessionParameter Name="modifiedBy" SessionField="loginname" Type="String" />
        </DeleteParameters>
    </asp:ObjectDataSource>
</asp:Content>
