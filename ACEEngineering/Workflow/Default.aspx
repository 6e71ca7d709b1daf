<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../src/Default.aspx.cs" Inherits="Risk_Default" Title="SPM - Task Risk Impact Assessment" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Task Risk Impact Assessment</h2>
    <asp:Panel ID="pnlSearch" runat="server">
        <asp:RadioButtonList ID="rdsearchType" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="0" Selected="True">Application Name</asp:ListItem>
            <asp:ListItem Value="1">Application ID</asp:ListItem>
        </asp:RadioButtonList>
        <asp:TextBox ID="txtSearch" runat="server" MaxLength="50" />
        <asp:RequiredFieldValidator ID="reqAppName" runat="server" ControlToValidate="txtSearch" ValidationGroup="search"
            ErrorMessage="Required Field: Application Name/ID" Display="None" EnableClientScript="false" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" ValidationGroup="search" />
        <div><asp:Label ID="lblResult" runat="server" Text="Results:" Visible="false" /></div>
        <asp:ListBox ID="lstApplicationNames" runat="server" Rows="8" Visible="false" />
        <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" CausesValidation="false" Visible="false" />
    </asp:Panel>

    <asp:Panel ID="pnlAppAssessment" runat="server" Visible="false">
        <asp:HiddenField ID="hfAppID" runat="server" />
        <table>
            <tr><td>Application ID:</td><td><asp:Label ID="lblAppID" runat="server" /></td></tr>
            <tr><td>Application Name:</td><td><asp:Label ID="lblAppName" runat="server" /></td></tr>
            <tr><td>Version:</td><td><asp:Label ID="lblVersion" runat="server" /></td></tr>
            <tr><td>Status:</td><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
        </table>
        <asp:Panel ID="pnlError" runat="server" Visible="false">
            Error: <asp:Label ID="lblError" runat="server" />
        </asp:Panel>

        <asp:Panel ID="pnlAssessmentNotCompleted" runat="server" Visible="false">
            <asp:Repeater ID="rptCategory" runat="server" OnItemDataBound="rptCategory_ItemDataBound">
                <ItemTemplate>
                    <h3><%# Eval("CategoryName") %></h3>
                    <asp:TextBox ID="txtCatID" runat="server" Visible="false" Text='<%# Eval("QuestionCategoryID") %>' />
                    <asp:TextBox ID="txtCatName" runat="server" Visible="false" Text='<%# Eval("CategoryName") %>' />
                    <asp:Repeater ID="rptQuestions" runat="server">
                        <ItemTemplate>
                            <p>
                                <asp:Label ID="lblSeqOrder" runat="server" />. <%# Eval("QuestionText") %>
                                <asp:TextBox ID="txtQuestID" runat="server" Visible="false" Text='<%# Eval("QuestionID") %>' />
                                <asp:TextBox ID="txtQuestionTxt" runat="server" Visible="false" Text='<%# Eval("QuestionText") %>' />
                                <br />
                                <asp:DropDownList ID="ddlAnswers" runat="server" DataTextField="AnswerText" DataValueField="AnswerID" />
                            </p>
                        </ItemTemplate>
                    </asp:Repeater>
                </ItemTemplate>
                <%-- The handler binds the questions of the items bound so far; the footer's bind comes after the last item. --%>
                <FooterTemplate></FooterTemplate>
            </asp:Repeater>
        </asp:Panel>

        <asp:Panel ID="pnlAssessmentCompleted" runat="server" Visible="false">
            <asp:Repeater ID="rtpCategory1" runat="server" OnItemDataBound="rptCategory1_ItemDataBound">
                <ItemTemplate>
                    <h3><asp:Label ID="lblCatName" runat="server" Text='<%# Eval("Category") %>' /></h3>
                    <asp:Repeater ID="rptQuestions1" runat="server">
                        <ItemTemplate>
                            <p>
                                <asp:Label ID="lblSeqOrder1" runat="server" />.
                                <asp:Label ID="lblQuestText1" runat="server" Text='<%# Eval("Question") %>' />
                                <br />
                                <asp:Label ID="lblAnswer1" runat="server" Text='<%# Eval("Answer") %>' />
                            </p>
                        </ItemTemplate>
                    </asp:Repeater>
                </ItemTemplate>
                <FooterTemplate></FooterTemplate>
            </asp:Repeater>
        </asp:Panel>

        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="SaveClick" CausesValidation="false" />
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="SubmitClick" CausesValidation="false" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" CausesValidation="false" />
    </asp:Panel>
</asp:Content>
