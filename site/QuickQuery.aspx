<%@ Page Language="C#" Inherits="edu.zennelor.Zaldetor.Web.QuickQuery" %>
<html><head><title>Quick query</title></head><body>
<h1>Quick query</h1>
<form runat="server">
<p>Query:<br /><asp:TextBox id="queryBox" TextMode="MultiLine" Rows="6" Columns="80" runat="server" /></p>
<p>Target: <asp:TextBox id="targetBox" Text="MYDB" runat="server" /></p>
<p><asp:Button id="goButton" Text="Run" OnClick="Go" runat="server" /></p>
</form>
<p id="lmessage"><%: lmessage %></p>
<p><a href="groups.aspx">Groups</a> | <a href="ViewJobs.aspx">Job history</a></p>
</body></html>
