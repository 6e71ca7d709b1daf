<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/ApplicationDataEntry.aspx.cs" Inherits="ApplicationDataEntry" Title="SPM - Application Data Entry" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <ul>
        <li id="viewl" runat="server"><asp:LinkButton ID="lbview" runat="server" Text="View Application" OnClick="lbview_Click" CausesValidation="false" /></li>
        <li id="addl" runat="server"><asp:LinkButton ID="lbnew" runat="server" Text="Add Application" OnClick="lbnew_Click" CausesValidation="false" /></li>
        <li id="editl" runat="server"><asp:LinkButton ID="lbedit" runat="server" Text="Edit Application" OnClick="lbedit_Click" CausesValidation="false" /></li>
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
        <div><asp:Label ID="lblResult" runat="server" Text="Results:" /></div>
        <asp:ListBox ID="lstApplicationNames" runat="server" Rows="8" />
        <asp:RequiredFieldValidator ID="rfvApplicationNames" runat="server" ControlToValidate="lstApplicationNames" ValidationGroup="go"
            ErrorMessage="Required Field: Select an Application" Display="None" EnableClientScript="false" />
        <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" ValidationGroup="go" />
    </asp:Panel>

    <asp:Panel ID="pnlApplication" runat="server">
        <asp:Panel ID="pnlError" runat="server" Visible="false">
            Only the contacts of this application may update it.
        </asp:Panel>
        <asp:Panel ID="pnlCopy" runat="server">
            Copy from Application ID: <asp:TextBox ID="txtApplicationID" runat="server" />
            <asp:RequiredFieldValidator ID="rfvApplicationID" runat="server" ControlToValidate="txtApplicationID" ValidationGroup="copy"
                ErrorMessage="Required Field: Application ID" Display="None" EnableClientScript="false" />
            <asp:CompareValidator ID="cvApplicationID" runat="server" ControlToValidate="txtApplicationID" ValidationGroup="copy"
                Operator="DataTypeCheck" Type="Integer" ErrorMessage="Invalid Input: Application ID" Display="None" EnableClientScript="false" />
            <asp:Button ID="btnCopy" runat="server" Text="Copy" OnClick="btnCopy_Click" ValidationGroup="copy" />
        </asp:Panel>

        <asp:Panel ID="pnlAppMetaData" runat="server">
            <asp:Panel ID="pnlApplicationID" runat="server">
                Application ID: <asp:TextBox ID="txtAppID" runat="server" ReadOnly="true" />
            </asp:Panel>
            <div>Application Name: <asp:TextBox ID="txtApplicationName" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvApplicationName" runat="server" ControlToValidate="txtApplicationName" ValidationGroup="app"
                    ErrorMessage="Required Field: Application Name" Display="None" EnableClientScript="false" /></div>
            <div>Organization: <asp:DropDownList ID="ddlOrgName" runat="server" DataTextField="OrgName" DataValueField="OrgID" AppendDataBoundItems="true">
                    <asp:ListItem Value="">Select Organization</asp:ListItem>
                </asp:DropDownList>
                <asp:RequiredFieldValidator ID="rfvOrgName" runat="server" ControlToValidate="ddlOrgName" ValidationGroup="app"
                    ErrorMessage="Required Field: Organization" Display="None" EnableClientScript="false" /></div>
            <div>Application Owner: <asp:Label ID="lblAppOwnerText" runat="server" /></div>
            <div>Version: <asp:TextBox ID="txtVersion" runat="server" MaxLength="50" /></div>
            <div>Description: <asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" /></div>
            <div>Start Date: <asp:TextBox ID="txtStartDate" runat="server" />
                <asp:RequiredFieldValidator ID="rfvStartDate" runat="server" ControlToValidate="txtStartDate" ValidationGroup="app"
                    ErrorMessage="Required Field: Start Date" Display="None" EnableClientScript="false" />
                <asp:CompareValidator ID="cvStartDate" runat="server" ControlToValidate="txtStartDate" ValidationGroup="app"
                    Operator="DataTypeCheck" Type="Date" ErrorMessage="Invalid Input: Start Date" Display="None" EnableClientScript="false" /></div>
            <div>Estimated Completion Date: <asp:TextBox ID="txtCompletionDate" runat="server" />
                <asp:RequiredFieldValidator ID="rfvCompletionDate" runat="server" ControlToValidate="txtCompletionDate" ValidationGroup="app"
                    ErrorMessage="Required Field: Estimated Completion Date" Display="None" EnableClientScript="false" />
                <asp:CompareValidator ID="cvCompletionDate" runat="server" ControlToValidate="txtCompletionDate" ValidationGroup="app"
                    Operator="DataTypeCheck" Type="Date" ErrorMessage="Invalid Input: Estimated Completion Date" Display="None" EnableClientScript="false" /></div>
            <asp:Panel ID="pnlCompletedDate" runat="server">
                Actual Completed Date: <asp:TextBox ID="txtActualCompletedDate" runat="server" />
                <asp:CompareValidator ID="cvActualCompletedDate" runat="server" ControlToValidate="txtActualCompletedDate" ValidationGroup="edit"
                    Operator="DataTypeCheck" Type="Date" ErrorMessage="Invalid Input: Actual Completed Date" Display="None" EnableClientScript="false" />
            </asp:Panel>
            <asp:Panel ID="pnlAppPropertyAdd" runat="server">
                Application Properties: <asp:ListBox ID="lstAttribute" runat="server" SelectionMode="Multiple" Rows="6" />
            </asp:Panel>
        </asp:Panel>

        <asp:Panel ID="pnlAppContact" runat="server">
            <h3>Application Contacts</h3>
            <asp:Panel ID="pnlAppContactAdd" runat="server">
                Alias: <asp:TextBox ID="txtInsertAlias" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvFindAlias" runat="server" ControlToValidate="txtInsertAlias" ValidationGroup="find"
                    ErrorMessage="Required Field: Contact Alias" Display="None" EnableClientScript="false" />
                <asp:Button ID="btnFindUser" runat="server" Text="Find User" OnClick="btnFindUser_Click" ValidationGroup="find" />
                Contact Type: <asp:DropDownList ID="ddlInsertContactType" runat="server">
                    <asp:ListItem Value="">Select Contact Type</asp:ListItem>
                </asp:DropDownList>
                Name: <asp:TextBox ID="txtInsertName" runat="server" MaxLength="100" />
                E-mail: <asp:TextBox ID="txtInsertEmail" runat="server" MaxLength="200" />
                <asp:RequiredFieldValidator ID="rfvInsertAlias" runat="server" ControlToValidate="txtInsertAlias" ValidationGroup="contact"
                    ErrorMessage="Required Field: Contact Alias" Display="None" EnableClientScript="false" />
                <asp:RequiredFieldValidator ID="rfvInsertContactType" runat="server" ControlToValidate="ddlInsertContactType" ValidationGroup="contact"
                    ErrorMessage="Required Field: Contact Type" Display="None" EnableClientScript="false" />
                <asp:RequiredFieldValidator ID="rfvInsertName" runat="server" ControlToValidate="txtInsertName" ValidationGroup="contact"
                    ErrorMessage="Required Field: Contact Name" Display="None" EnableClientScript="false" />
                <asp:Button ID="btnAdd" runat="server" Text="Add Contact" OnClick="btnAdd_Click" ValidationGroup="contact" />
            </asp:Panel>
            <asp:Panel ID="pnlContactError" runat="server" Visible="false">
                The contacts shown in red have a contact type that is now disabled: edit or remove them.
            </asp:Panel>
            <asp:GridView ID="gridApplicationContact" runat="server" AutoGenerateColumns="false" DataKeyNames="ContactTypeID"
                AllowPaging="true" PageSize="10" EmptyDataText="No contacts."
                OnRowEditing="gridAppContact_RowEditing" OnRowCancelingEdit="gridAppContact_RowCancel"
                OnRowUpdating="gridAppContact_RowUpdating" OnRowDeleting="gridAppContact_RowDeleting"
                OnPageIndexChanging="gridAppContact_PageIndexChanging" OnRowDataBound="gridAppContact_RowDataBound">
                <Columns>
                    <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" CausesValidation="false" />
                    <asp:TemplateField HeaderText="Alias">
                        <ItemTemplate><%# Microsoft.Security.Application.AntiXss.HtmlEncode((string)Eval("Alias")) %></ItemTemplate>
                        <EditItemTemplate><asp:TextBox ID="txtEditAlias" runat="server" MaxLength="50" Text='<%# Eval("Alias") %>' /></EditItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Name">
                        <ItemTemplate><%# Microsoft.Security.Application.AntiXss.HtmlEncode((string)Eval("Name")) %></ItemTemplate>
                        <EditItemTemplate><asp:TextBox ID="txtEditName" runat="server" MaxLength="100" Text='<%# Eval("Name") %>' /></EditItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="E-mail">
                        <ItemTemplate><%# Microsoft.Security.Application.AntiXss.HtmlEncode((string)Eval("Email")) %></ItemTemplate>
                        <EditItemTemplate><asp:TextBox ID="txtEditEmail" runat="server" MaxLength="200" Text='<%# Eval("Email") %>' /></EditItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Contact Type">
                        <ItemTemplate><asp:Label ID="lblContactType" runat="server" Text='<%# Microsoft.Security.Application.AntiXss.HtmlEncode((string)Eval("ContactTypeName")) %>' /></ItemTemplate>
                        <EditItemTemplate><asp:DropDownList ID="ddlEditContactType" runat="server" /></EditItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </asp:Panel>

        <asp:HiddenField ID="appID" runat="server" Value="0" />
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" ValidationGroup="app" />
        <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" CausesValidation="false" />
        <asp:Button ID="btnReset" runat="server" Text="Reset" OnClick="btnReset_Click" CausesValidation="false" />
    </asp:Panel>
</asp:Content>
