<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="Admin_Risk_Categories" Title="SPM - Assessment Categories" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Assessment Categories</h2>
    <asp:ValidationSummary ID="valiAllValidations" runat="server" ValidationGroup="Add" />
    New category:
    <asp:TextBox ID="txtCatName" runat="server" MaxLength="50" />
    <asp:RequiredFieldValidator ID="reqName" runat="server" ControlToValidate="txtCatName" ValidationGroup="Add"
        ErrorMessage="Category Name is required." Text="*" />
    <asp:RegularExpressionValidator ID="regexName" runat="server" ControlToValidate="txtCatName" ValidationGroup="Add"
        ValidationExpression="^[^<>]{1,50}$" ErrorMessage="Category Name must be 1 to 50 characters, without &lt; or &gt;." Text="*" />
    <asp:Button ID="btnSave" runat="server" Text="Add" OnClick="Category_Add" ValidationGroup="Add" />

    <asp:ValidationSummary ID="vsCategory" runat="server" ValidationGroup="Edit" />
    <asp:GridView ID="gridCategory" runat="server" DataSourceID="obdsCategory" DataKeyNames="QuestionCategoryID"
        AutoGenerateColumns="false" AllowSorting="true"
        OnRowDataBound="gridCategory_RowDataBound" OnRowUpdated="gridCategory_RowUpdated" OnRowDeleted="gridCategory_RowDeleted">
        <Columns>
            <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" ValidationGroup="Edit" />
            <asp:TemplateField HeaderText="Category" SortExpression="CategoryName">
                <ItemTemplate>
                    <asp:HyperLink ID="lnkQuestions" runat="server" Text='<%# Eval("CategoryName") %>'
                        NavigateUrl='<%# "Questions.aspx?ID=" + Eval("QuestionCategoryID") %>' />
                </ItemTemplate>
                <EditItemTemplate>
                    <asp:TextBox ID="txtEditName" runat="server" MaxLength="50" Text='<%# Bind("CategoryName") %>' />
                    <asp:RequiredFieldValidator ID="reqEditName" runat="server" ControlToValidate="txtEditName" ValidationGroup="Edit"
                        ErrorMessage="Category Name is required." Text="*" />
                </EditItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="obdsCategory" runat="server" TypeName="Microsoft.AceEngineering.SPM.SPMBusinessLayer.CategoryBL"
        SelectMethod="GetCategory" SortParameterName="dir" UpdateMethod="UpdateCategory" DeleteMethod="DeleteCategory">
        <UpdateParameters>
            <asp:Parameter Name="questionCategoryID" Type="String" />
            <asp:Parameter Name="categoryName" Type="String" />
            <asp:SessionParameter Name="createdBy" SessionField="loginname" Type="String" />
        </UpdateParameters>
        <DeleteParameters>
            <asp:Parameter Name="questionCategoryID" Type="String" />
        </DeleteParameters>
    </asp:ObjectDataSource>

    <p>Status: <asp:Label ID="lblMsg3" runat="server" /></p>
    <asp:Panel ID="pnlError" runat="server">
        <asp:Label ID="lblMsg" runat="server" />
    </asp:Panel>
    <asp:Button ID="Button1" runat="server" Text="Create Staging" OnClick="CreateStagingDB" CausesValidation="false" />
    <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="PreviewStaging" CausesValidation="false" />
    <asp:Button ID="btnPublish" runat="server" Text="Publish" OnClick="PublishStaging" CausesValidation="false" />
</asp:Content>
