<%@ Page Language="C#" Inherits="edu.zennelor.ZTestS.SampleTestLoader" AutoEventWireup="false" %>
<% WriteBoundary(); %>
<html><head><title>ZTest</title>
<script language="javascript" src="ztest.js"></script>
<style>
.tonsoftext { display:none; position:absolute; background:#ffffe0; border:1px solid #888; padding:4px; }
.Ready { background:#eee; } .Running { background:#ff8; } .Passed { background:#8e8; } .Failed { background:#f88; }
</style></head><body>
<h1>ZTest</h1>
<% if (Request["run"] == null) { %>
<p><input type="button" value="Run all groups" onclick="frames['zrun'].location = 'Default.aspx?run=all';"></input></p>
<p id="zerror" class="Failed"></p>
<%= GetGroups(groups) %>
<iframe style="display:none" name="zrun"></iframe>
<% } %>
</body></html>
<% if (Request["run"] == "all") RunGroups(); %>
