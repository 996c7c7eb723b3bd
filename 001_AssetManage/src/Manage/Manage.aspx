<%@ Page Title="Manage" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="AssetManage.Manage.Manage" %>
<%@ Register Assembly="Trirand.Web" Namespace="Trirand.Web.UI.WebControls" TagPrefix="trirand" %>

<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <div class="form-inline" style="margin-bottom: 15px">
        <div class="form-group">
            <label for="<%= UserID.ClientID %>">Account</label>
            <asp:DropDownList ID="UserID" runat="server" CssClass="form-control" AutoPostBack="true"
                DataSourceID="Account_SqlDataSource" DataTextField="Name" DataValueField="Name"
                OnDataBound="UserID_DataBound" OnSelectedIndexChanged="UserID_SelectedIndexChanged" />
        </div>
        <div class="form-group">
            <label for="<%= Balance.ClientID %>">Balance</label>
            <asp:TextBox ID="Balance" runat="server" CssClass="form-control" ReadOnly="true" />
        </div>
    </div>
    <asp:SqlDataSource ID="Account_SqlDataSource" runat="server"
        ConnectionString="<%$ ConnectionStrings:AssetManage %>" ProviderName="<%$ ConnectionStrings:AssetManage.ProviderName %>"
        SelectCommand="SELECT [Name] FROM [Accounts] ORDER BY [Name]" />

    <trirand:JQGrid ID="Expense" runat="server" DataSourceID="Expense_SqlDataSource" Caption="Expenses"
        AllowAdd="true" AllowEdit="true" AllowDelete="true">
        <Columns>
            <trirand:JQGridColumn DataField="ID" HeaderText="ID" PrimaryKey="true" />
            <trirand:JQGridColumn DataField="Time" HeaderText="Time" />
            <trirand:JQGridColumn DataField="Expense" HeaderText="Expense" Editable="true" />
            <trirand:JQGridColumn DataField="Item" HeaderText="Item" Editable="true" />
        </Columns>
    </trirand:JQGrid>
    <%-- The commands are set by Page_Load for the account of the session. --%>
    <asp:SqlDataSource ID="Expense_SqlDataSource" runat="server"
        ConnectionString="<%$ ConnectionStrings:AssetManage %>" ProviderName="<%$ ConnectionStrings:AssetManage.ProviderName %>">
        <DeleteParameters>
            <asp:Parameter Name="ID" Type="Int32" />
        </DeleteParameters>
        <InsertParameters>
            <asp:Parameter Name="Expense" Type="Decimal" />
            <asp:Parameter Name="Item" Type="String" />
        </InsertParameters>
        <UpdateParameters>
            <asp:Parameter Name="Expense" Type="Decimal" />
            <asp:Parameter Name="Item" Type="String" />
            <asp:Parameter Name="ID" Type="Int32" />
        </UpdateParameters>
    </asp:SqlDataSource>
</asp:Content>
