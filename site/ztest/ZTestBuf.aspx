<%@ Page Language="C#" Inherits="edu.zennelor.ZTestS.ZTestBuf" AutoEventWireup="false" %>
<% if (zt != null) { %><script language="javascript">window.parent.updateTest('<%= zt.ID %>', '<%= zt.Status %>', '<%= zt.Message %>');</script><% } %>
