<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/Search.aspx.cs" Inherits="Search_Search" Title="SPM - Advanced Search" %>
<%@ Register Src="~/Controls/SPMSearch.ascx" TagPrefix="uc" TagName="SPMSearch" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Advanced Search</h2>
    <uc:SPMSearch ID="SPMSearch1" runat="server" />
</asp:Content>
