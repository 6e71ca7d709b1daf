<%@ Control Language="C#" AutoEventWireup="true" CodeFile="../src/SPMSearch.ascx.cs" Inherits="Controls_SPMSearch" %>
<table>
    <tr><td>Application Name:</td><td><asp:TextBox ID="txtAppName" runat="server" MaxLength="50" /></td></tr>
    <tr><td>Organization:</td><td><asp:DropDownList ID="drpOrganization" runat="server" /></td></tr>
    <tr><td>Score Threshold:</td><td><asp:DropDownList ID="drpThreshold" runat="server" /></td></tr>
    <tr><td>Attributes:</td><td><asp:ListBox ID="lstAttributes" runat="server" SelectionMode="Multiple" Rows="5" /></td></tr>
    <tr><td></td><td><asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" /></td></tr>
</table>
<asp:GridView ID="gridAppList" runat="server" DataSourceID="obdsAppList" AutoGenerateColumns="false"
    AllowPaging="true" AllowSorting="true" EmptyDataText="No applications found."
    OnRowDataBound="gridAppList_RowDataBound" OnSorting="gridAppList_Sorting" OnRowCommand="gridAppList_RowCommand">
    <Columns>
        <asp:BoundField DataField="AppID" HeaderText="ID" SortExpression="AppID" />
        <asp:TemplateField HeaderText="Application" SortExpression="AppName">
            <ItemTemplate>
                <asp:LinkButton ID="lnkApp" runat="server" CommandName="select" CommandArgument='<%# Eval("AppID") %>'
                    Text='<%# Server.HtmlEncode((string)Eval("AppName")) %>' />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="AppVersion" HeaderText="Version" SortExpression="AppVersion" />
        <asp:BoundField DataField="OrgName" HeaderText="Organization" SortExpression="OrgName" />
        <asp:BoundField DataField="StartDate" HeaderText="Start Date" SortExpression="StartDate" />
        <asp:BoundField DataField="Score" HeaderText="Score" SortExpression="Score" />
        <asp:BoundField DataField="AppRisk" HeaderText="Risk" SortExpression="AppRisk" />
    </Columns>
</asp:GridView>
<asp:ObjectDataSource ID="obdsAppList" runat="server" TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.SearchBL"
    SelectMethod="GetAppList" SelectCountMethod="GetAppListCount" EnablePaging="true"
    StartRowIndexParameterName="startIndex" MaximumRowsParameterName="noOfrows" SortParameterName="sort"
    OnSelecting="obdsAppList_Selecting" OnSelected="obdsASearch_Selected">
    <SelectParameters>
        <asp:Parameter Name="attributes" Type="String" />
        <asp:Parameter Name="appName" Type="String" />
        <asp:Parameter Name="threshold" Type="Int32" />
        <asp:Parameter Name="orgid" Type="Int32" />
        <asp:Parameter Name="sortExp" Type="String" />
    </SelectParameters>
</asp:ObjectDataSource>
