<%@ Application Codebehind="Global.asax.cs" Inherits="jqGridSample.MvcApplication" Language="C#" %>
