<%@ Page Title="Log in" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="AssetManage.Account.Login" %>

<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Log in</h2>
    <p class="text-danger"><asp:Literal ID="FailureText" runat="server" /></p>
    <div class="form-group">
        <label for="<%= UserName.ClientID %>">User name</label>
        <asp:TextBox ID="UserName" runat="server" CssClass="form-control" />
    </div>
    <div class="form-group">
        <label for="<%= Password.ClientID %>">Password</label>
        <asp:TextBox ID="Password" runat="server" CssClass="form-control" TextMode="Password" />
    </div>
    <asp:Button ID="LogIn" runat="server" CssClass="btn btn-default" Text="Log in" OnClick="LogIn_Click" />
</asp:Content>
