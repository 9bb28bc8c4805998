<%@ Application Codebehind="MvcApplication.cs" Inherits="Portal.MvcApplication" Language="C#" %>
