<%@ Page Language="C#" AutoEventWireup="false" Inherits="edu.zennelor.Zaldetor.Web.ViewJobs" %>
<html><head><title>Job history</title></head><body>
<h1>Job history</h1>
<p id="lmessage"><%: lmessage %></p>
<form runat="server">
<p>Status: <asp:DropDownList id="statusDdl" runat="server" />
Target: <asp:DropDownList id="targetDdl" runat="server" />
Since: <asp:DropDownList id="sinceDdl" runat="server" />
Name: <asp:TextBox id="nameBox" runat="server" />
<asp:Button id="filterButton" Text="Filter" OnClick="ReLoadGrid" runat="server" /></p>
<asp:DataGrid id="grid" runat="server" />
</form>
<p id="pages">Pages: <% for (int i = 0; i < totalSetLinks; i++) { %>
<% if (i * setSize == position) { %><b><%= i + 1 %></b><% } else { %><a href="ViewJobs.aspx?position=<%= i * setSize %>&amp;setSize=<%= setSize %>"><%= i + 1 %></a><% } %> 
<% } %></p>
<p><a href="groups.aspx">Groups</a> | <a href="QuickQuery.aspx">Quick query</a></p>
</body></html>
