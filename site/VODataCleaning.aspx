<%@ Page Language="C#" AutoEventWireup="false" Inherits="edu.zennelor.Zaldetor.Output.VODataClean" %><% if (isHTML || noresults) { %>
<html><head><title>Query results</title></head><body>
<% if (noresults) { %><p>No query results. Run a <a href="QuickQuery.aspx">quick query</a> first.</p><% } else { %>
<p>As <a href="VODataCleaning.aspx?type=HTML">HTML</a> | <a href="VODataCleaning.aspx?type=CSV">CSV</a> |
<a href="VODataCleaning.aspx?type=DATASET">DataSet</a> | <a href="VODataCleaning.aspx?type=VOTABLE">VOTable</a></p>
<p>Save as <a href="VODataCleaning.aspx?type=HTML&amp;save=true">HTML</a> | <a href="VODataCleaning.aspx?type=CSV&amp;save=true">CSV</a> |
<a href="VODataCleaning.aspx?type=DATASET&amp;save=true">DataSet</a> | <a href="VODataCleaning.aspx?type=VOTABLE&amp;save=true">VOTable</a></p>
<%= html %>
<% } %>
</body></html>
<% } %>
