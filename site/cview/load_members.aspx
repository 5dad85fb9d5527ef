<%@ Page Language="C#" AutoEventWireup="false" Inherits="ms.aq.cview.load_members" %>
<html><body onload="<%: onload %>"><%= members %></body></html>
