<%@ Application Codebehind="Global.asax.cs" Inherits="MobileAPITms.WebApiApplication" Language="C#" %>
