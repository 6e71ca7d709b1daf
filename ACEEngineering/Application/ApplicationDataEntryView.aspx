<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/ApplicationDataEntryView.aspx.cs" Inherits="ApplicationDataEntryView" Title="SPM - View Application Data" %>
<%@ Register Src="~/Controls/LifeCycleGraphics.ascx" TagPrefix="spm" TagName="LifeCycleGraphics" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <ul>
        <li><asp:LinkButton ID="lbview" runat="server" Text="View Application" OnClick="lbview_Click" CausesValidation="false" /></li>
        <li><asp:LinkButton ID="lbnew" runat="server" Text="Add Application" OnClick="lbnew_Click" CausesValidation="false" /></li>
        <li><asp:LinkButton ID="lbedit" runat="server" Text="Edit Application" OnClick="lbedit_Click" CausesValidation="false" /></li>
    </ul>

    <asp:Panel ID="pnlSearch" runat="server">
        <asp:RadioButtonList ID="rdsearchType" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="0" Selected="True">Application Name</asp:ListItem>
            <asp:ListItem Value="1">Application ID</asp:ListItem>
        </asp:RadioButtonList>
        <asp:TextBox ID="txtSearch" runat="server" MaxLength="50" />
        <asp:RequiredFieldValidator ID="rfvSearch" runat="server" ControlToValidate="txtSearch" ValidationGroup="search"
            ErrorMessage="Required Field: Application Name/ID" Display="None" EnableClientScript="false" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" ValidationGroup="search" />
        <div><asp:Label ID="lblResult" runat="server" Text="Results:" Visible="false" /></div>
        <asp:ListBox ID="lstApplicationNames" runat="server" Rows="8" Visible="false" />
        <asp:RequiredFieldValidator ID="rfvApplicationNames" runat="server" ControlToValidate="lstApplicationNames" ValidationGroup="go"
            ErrorMessage="Required Field: Select an Application" Display="None" EnableClientScript="false" />
        <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" ValidationGroup="go" Visible="false" />
    </asp:Panel>

    <asp:Panel ID="pnlApplication" runat="server" Visible="false">
        <div>
            <asp:LinkButton ID="lnkedit" runat="server" Text="Edit" OnClick="lnkedit_Click" CausesValidation="false" />
            <asp:LinkButton ID="lnkCopy" runat="server" Text="Copy" OnClick="lnkCopy_Click" CausesValidation="false" />
        </div>
        <table>
            <tr><td>Application ID:</td><td><asp:Label ID="lblVAppID" runat="server" /></td></tr>
            <tr><td>Application Name:</td><td><asp:Label ID="lblVAppName" runat="server" /></td></tr>
            <tr><td>Application Owner:</td><td><asp:Label ID="lblVAppOwner" runat="server" /></td></tr>
            <tr><td>Organization:</td><td><asp:Label ID="lblVOrgName" runat="server" /></td></tr>
            <tr><td>Version:</td><td><asp:Label ID="lblVVersionNumber" runat="server" /></td></tr>
            <tr><td>Description:</td><td><asp:Label ID="lblVDescription" runat="server" /></td></tr>
            <tr><td>Start Date:</td><td><asp:Label ID="lblVStartDate" runat="server" /></td></tr>
            <tr><td>Estimated Completion Date:</td><td><asp:Label ID="lblVEstimatedCompDate" runat="server" /></td></tr>
            <tr><td>Actual Completed Date:</td><td><asp:Label ID="lblVActualCompletedDate" runat="server" /></td></tr>
        </table>

        <h3>Lifecycle Status</h3>
        <spm:LifeCycleGraphics ID="LCGraphics" runat="server" />

        <h3>Application Properties</h3>
        <asp:GridView ID="gvProperty" runat="server" DataSourceID="obdsProperty" AutoGenerateColumns="false" EmptyDataText="No properties.">
            <Columns>
                <asp:BoundField DataField="AttributeName" HeaderText="Property" />
            </Columns>
        </asp:GridView>
        <asp:ObjectDataSource ID="obdsProperty" runat="server" TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ApplicationsBL"
            SelectMethod="GetSelectedAttributesforApplication" OnSelecting="obdsProperty_Selecting">
            <SelectParameters><asp:Parameter Name="appID" Type="Int32" /></SelectParameters>
        </asp:ObjectDataSource>

        <h3>Application Contacts</h3>
        <asp:GridView ID="gridApplicationContact" runat="server" DataSourceID="obdsContact" AutoGenerateColumns="false" EmptyDataText="No contacts.">
            <Columns>
                <asp:BoundField DataField="Alias" HeaderText="Alias" />
                <asp:BoundField DataField="Name" HeaderText="Name" />
                <asp:BoundField DataField="Email" HeaderText="E-mail" />
                <asp:BoundField DataField="ContactTypeName" HeaderText="Contact Type" />
            </Columns>
        </asp:GridView>
        <asp:ObjectDataSource ID="obdsContact" runat="server" TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ApplicationsBL"
            SelectMethod="GetContactsByAppID" OnSelecting="obdsContact_Selecting">
            <SelectParameters><asp:Parameter Name="appID" Type="Int32" /></SelectParameters>
        </asp:ObjectDataSource>

        <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" CausesValidation="false" />
    </asp:Panel>
</asp:Content>
