<%@ Page Language="C#" AutoEventWireup="false" Inherits="ms.aq.cview.preview" %><?xml version="1.0" encoding="utf-8"?>
<preview><status><%= status %></status><ssid><%: ssid %></ssid><error><%: error %></error><tokens><%: tokens %></tokens></preview>
