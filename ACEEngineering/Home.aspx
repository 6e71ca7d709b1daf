<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="src/Main.aspx.cs" Inherits="Main" Title="SPM - Home" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Welcome to SPM</h2>
    <p>Register applications, answer their risk assessment and track the lifecycle tasks it brings.</p>
</asp:Content>
