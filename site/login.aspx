<%@ Page Language="C#" Inherits="edu.zennelor.Zaldetor.Web.Login" %>
<html><head><title>Sign in</title></head><body>
<h1>Sign in</h1>
<form runat="server">
<p>User id or email: <asp:TextBox id="userBox" runat="server" /></p>
<p>Password: <asp:TextBox id="passwordBox" TextMode="Password" runat="server" /></p>
<p><asp:Button id="signInButton" Text="Sign in" OnClick="SignIn" runat="server" /></p>
</form>
<p id="lmessage"><%: lmessage %></p>
</body></html>
