<%@ Application Inherits="edu.zennelor.Zaldetor.Global" %>
