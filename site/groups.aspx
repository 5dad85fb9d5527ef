<%@ Page Language="C#" AutoEventWireup="false" Inherits="edu.zennelor.Zaldetor.Web.GroupsIndex" %>
<html><head><title>Groups</title></head><body>
<h1>Your groups</h1>
<p id="lmessage"><%: lmessage %></p>
<% if (!loggedin) { %><p><a href="login.aspx?ReturnUrl=%2fgroups.aspx">Sign in</a> to see your groups.</p><% } %>
<table border="1" id="groups">
<tr><th>Name</th><th>Description</th><th>Owner</th><th>Member</th></tr>
<% foreach (edu.zennelor.Zaldetor.Util.Group g in groups) { %>
<tr><td><%: g.Name %></td><td><%: g.Description %></td><td><%: g.AdminID %></td><td><%= g.UserIsMember ? "yes" : "no" %></td></tr>
<% } %>
</table>
<p><a href="CreateGroup.aspx">Create a group</a> | <a href="QuickQuery.aspx">Quick query</a> | <a href="ViewJobs.aspx">Job history</a></p>
</body></html>
