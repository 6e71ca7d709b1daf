<%@ Page Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" CodeFile="../../src/Questions.aspx.cs" Inherits="Admin_Risk_Questions" Title="SPM - Assessment Questions" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Assessment Questions</h2>
    <asp:Repeater ID="rptCategory" runat="server" OnItemDataBound="rptCategory_ItemDataBound">
        <ItemTemplate>
            <asp:TextBox ID="txtCatID" runat="server" Visible="false" Text='<%# Eval("QuestionCategoryID") %>' />
            <h3>Category: <asp:TextBox ID="txtCatName" runat="server" ReadOnly="true" Text='<%# Eval("CategoryName") %>' /></h3>
            <asp:Repeater ID="rptQuestions" runat="server" OnItemDataBound="rptQuestions_ItemDataBound" OnItemCommand="rptQuestions_ItemCommand">
                <HeaderTemplate><table border="1"><tr><th>Order</th><th>Question</th><th>Delete</th><th>Answers (order, text, weight, delete)</th></tr></HeaderTemplate>
                <ItemTemplate>
                    <tr>
                        <td><asp:TextBox ID="txtQuestID" runat="server" Visible="false" Text='<%# Eval("QuestionID") %>' />
                            <asp:TextBox ID="txtSeqOrder" runat="server" Columns="3" Text='<%# Eval("SequenceOrder") %>' /></td>
                        <td><asp:TextBox ID="txtQuestionTxt" runat="server" TextMode="MultiLine" Columns="50" MaxLength="1000" Text='<%# Eval("QuestionText") %>' /></td>
                        <td><asp:CheckBox ID="chkDeleteQuest" runat="server" /></td>
                        <td>
                            <asp:Repeater ID="rptAnswers" runat="server" OnItemDataBound="rptAnswers_ItemDataBound">
                                <ItemTemplate>
                                    <div>
                                        <asp:TextBox ID="txtQuestAnsID" runat="server" Visible="false" Text='<%# Eval("QuestionID") %>' />
                                        <asp:TextBox ID="txtAnswerID" runat="server" Visible="false" Text='<%# Eval("AnswerID") %>' />
                                        <asp:TextBox ID="txtOrder" runat="server" Columns="3" Text='<%# Eval("AnswerOrder") %>' />
                                        <asp:TextBox ID="txtAnswerText" runat="server" Columns="40" MaxLength="500" Text='<%# Eval("AnswerText") %>' />
                                        <asp:TextBox ID="txtAnswerWt" runat="server" Columns="3" Text='<%# Eval("AnswerWt") %>' />
                                        <asp:CheckBox ID="chkDelete" runat="server" />
                                    </div>
                                </ItemTemplate>
                                <FooterTemplate>
                                    <asp:Button ID="btnAnsAdd" runat="server" Text="Add Answer" CommandName="AddAns" OnCommand="rptAnswers_ItemCommand" />
                                </FooterTemplate>
                            </asp:Repeater>
                        </td>
                    </tr>
                </ItemTemplate>
                <FooterTemplate>
                    </table>
                    <asp:Button ID="btnAddQuest" runat="server" Text="Add Question" CommandName="AddQuest" />
                    <asp:Button ID="btnSaveQuest" runat="server" Text="Save" CommandName="Save" />
                </FooterTemplate>
            </asp:Repeater>
        </ItemTemplate>
        <FooterTemplate>
            <asp:Button ID="btnSubmit" runat="server" Text="Submit" CommandName="submit" />
        </FooterTemplate>
    </asp:Repeater>
    <asp:Button ID="btnDelete" runat="server" Text="Delete Checked" CommandArgument="Delete" OnCommand="DeleteBtn_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnCommand="CancelBtn_Click" />
</asp:Content>
