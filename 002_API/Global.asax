<%@ Application Codebehind="src/Global.asax.cs" Inherits="API.WebApiApplication" Language="C#" %>
