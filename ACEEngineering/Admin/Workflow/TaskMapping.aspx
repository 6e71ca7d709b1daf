<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../../src/TaskMapping.aspx.cs" Inherits="Admin_Workflow_TaskMapping" Title="SPM - Task Mapping" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Task Mapping</h2>
    <asp:Panel ID="pnlError" runat="server">No score ranges are defined yet: add them under Score Ranges first.</asp:Panel>
    <asp:Panel ID="pnlGrid" runat="server">
        Score range:
        <asp:DropDownList ID="ddlScoreRange" runat="server" AutoPostBack="true" DataTextField="ScoreName"
            DataValueField="ScoreRangeID" OnSelectedIndexChanged="ddlScoreRange_SelectedIndexChanged" />
        <h3>Mapped tasks</h3>
        <asp:GridView ID="gridTaskMappingEnabled" runat="server" DataSourceID="odsTaskMappingEnabled"
            DataKeyNames="TaskID" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true"
            EmptyDataText="No tasks are mapped to this score range."
            OnRowDeleting="gridTaskMappingEnabled_RowDeleting" OnRowDeleted="gridTaskMappingEnabled_RowDeleted"
            OnRowDataBound="gridTaskMappingEnabled_RowDataBound">
            <Columns>
                <asp:CommandField ShowDeleteButton="true" DeleteText="Remove" />
                <asp:BoundField DataField="LifeCycleName" HeaderText="Lifecycle" SortExpression="LifeCycleName" />
                <asp:BoundField DataField="TaskName" HeaderText="Task" SortExpression="TaskName" />
            </Columns>
        </asp:GridView>
        <h3>Unmapped tasks</h3>
        <asp:GridView ID="gridTaskMappingDisabled" runat="server" DataSourceID="odsTaskMappingDisabled"
            DataKeyNames="TaskID" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true"
            EmptyDataText="No unmapped tasks."
            OnRowDeleting="gridTaskMappingDisabled_RowDeleting" OnRowDeleted="gridTaskMappingDisabled_RowDeleted">
            <Columns>
                <asp:CommandField ShowDeleteButton="true" DeleteText="Map" />
                <asp:BoundField DataField="LifeCycleName" HeaderText="Lifecycle" SortExpression="LifeCycleName" />
                <asp:BoundField DataField="TaskName" HeaderText="Task" SortExpression="TaskName" />
            </Columns>
        </asp:GridView>
    </asp:Panel>
    <asp:ObjectDataSource ID="odsTaskMappingEnabled" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ScoreRangeTaskBL"
        SelectMethod="GetEnabledScoreRangeTask" SortParameterName="dir" DeleteMethod="Delete"
        OnSelecting="gridTaskMappingEnabled_Selecting">
        <SelectParameters><asp:Parameter Name="scoreRangeID" Type="Int32" /></SelectParameters>
        <DeleteParameters><asp:Parameter Name="TaskID" Type="String" /></DeleteParameters>
    </asp:ObjectDataSource>
    <asp:ObjectDataSource ID="odsTaskMappingDisabled" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ScoreRangeTaskBL"
        SelectMethod="GetDisabledScoreRangeTask" SortParameterName="dir" DeleteMethod="Delete"
        OnSelecting="gridTaskMappingDisabled_Selecting">
        <SelectParameters><asp:Parameter Name="scoreRangeID" Type="Int32" /></SelectParameters>
        <DeleteParameters><asp:Parameter Name="TaskID" Type="String" /></DeleteParameters>
    </asp:ObjectDataSource>
</asp:Content>
