<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/ManageScoreRanges.aspx.cs" Inherits="Admin_ManageScoreRanges" Title="SPM - Score Ranges" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Score Ranges</h2>
    <asp:Panel ID="pnlError" runat="server" Visible="false">
        The highest score range is below the highest score the questionnaire can give: add a range
        with this threshold first.
    </asp:Panel>
    Name:
    <asp:TextBox ID="txtScoreName" runat="server" MaxLength="50" />
    <asp:RequiredFieldValidator ID="rfvScoreName" runat="server" ControlToValidate="txtScoreName"
        ErrorMessage="Enter a score range name." Display="None" EnableClientScript="false" />
    Threshold:
    <asp:TextBox ID="txtThreshold" runat="server" />
    <asp:RequiredFieldValidator ID="rfvThreshold" runat="server" ControlToValidate="txtThreshold"
        ErrorMessage="Enter a threshold." Display="None" EnableClientScript="false" />
    <asp:CompareValidator ID="cvThreshold" runat="server" ControlToValidate="txtThreshold"
        Operator="DataTypeCheck" Type="Integer" ErrorMessage="The threshold must be a whole number."
        Display="None" EnableClientScript="false" />
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />

    <asp:GridView ID="gridScoreRanges" runat="server" DataSourceID="odsScoreRanges"
        DataKeyNames="ScoreID" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true"
        OnRowUpdated="Grid_RowUpdated" OnRowDeleted="Grid_RowDeleted" OnRowDataBound="Grid_RowDataBound">
        <Columns>
            <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" CausesValidation="false" />
            <asp:BoundField DataField="ScoreName" HeaderText="Name" SortExpression="ScoreName" />
            <asp:BoundField DataField="ScoreRangeValue" HeaderText="Scores" SortExpression="ScoreRangeValue" ReadOnly="true" />
        </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="odsScoreRanges" runat="server"
        TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.ScoreRangeBL"
        SelectMethod="GetAllScoreData" SelectCountMethod="GetCountScoreData" EnablePaging="true"
        SortParameterName="sortexp" StartRowIndexParameterName="startIndex" MaximumRowsParameterName="noOfrows"
        UpdateMethod="SaveScoreRangeChanges" DeleteMethod="DeleteScoreRange">
        <UpdateParameters>
            <asp:SessionParameter Name="createdBy" SessionField="loginname" Type="String" />
        </UpdateParameters>
        <DeleteParameters>
            <asp:Parameter Name="scoreID" Type="String" />
        </DeleteParameters>
    </asp:ObjectDataSource>
</asp:Content>
