<%@ Page Language="C#" AutoEventWireup="false" Inherits="edu.zennelor.Zaldetor.Web.CreateGroup" %>
<html><head><title>Create a group</title></head><body>
<h1>Create a group</h1>
<form runat="server">
<p>Name: <asp:TextBox id="nameBox" runat="server" /></p>
<p>Description: <input type="text" name="description" value="<%: description %>" /></p>
<p><asp:Button id="button" Text="Create" OnClick="Go" runat="server" /></p>
</form>
<p id="lmessage"><%: lmessage %></p>
<p><a href="groups.aspx">Groups</a></p>
</body></html>
