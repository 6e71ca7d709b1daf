<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../../src/Workflow.aspx.cs" Inherits="Admin_Workflow_Workflow" Title="SPM - Workflow" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Workflow</h2>
    <p>Type a new lifecycle or task into the empty row, clear a name to remove it, then Save; Submit stores the workflow.</p>
    <asp:TextBox ID="txtWkfwID" runat="server" Visible="false" />
    <div>
        Name: <asp:TextBox ID="txtWkfwName" runat="server" />
        <asp:RequiredFieldValidator ID="rfvWkfwName" runat="server" ControlToValidate="txtWkfwName"
            ErrorMessage="Workflow Name is required." Display="None" EnableClientScript="false" />
    </div>
    <div>Description: <asp:TextBox ID="txtWorkFlowDesc" runat="server" TextMode="MultiLine" /></div>
    <asp:Repeater ID="rptLifeCycles" runat="server">
        <ItemTemplate>
            <fieldset>
                <asp:TextBox ID="txtLCID" runat="server" Visible="false" Text='<%# Eval("LifeCycleID") %>' />
                <div>Lifecycle: <asp:TextBox ID="txtLifeCycleName" runat="server" Text='<%# Eval("LifeCycleName") %>' />
                    Description: <asp:TextBox ID="txtLifecycleDesc" runat="server" Text='<%# Eval("Description") %>' /></div>
                <asp:Repeater ID="rptTaskItems" runat="server">
                    <ItemTemplate>
                        <div>Task: <asp:TextBox ID="txtTSName" runat="server" Text='<%# Eval("TaskName") %>' />
                            Description: <asp:TextBox ID="txtTSDesc" runat="server" Text='<%# Eval("Description") %>' /></div>
                    </ItemTemplate>
                </asp:Repeater>
            </fieldset>
        </ItemTemplate>
    </asp:Repeater>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="WorkFlow_Save" />
    <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="WorkFlow_Submit" />
</asp:Content>
