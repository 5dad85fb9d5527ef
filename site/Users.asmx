<%@ WebService Language="C#" Class="edu.zennelor.Zaldetor.Services.Users" %>
