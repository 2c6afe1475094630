<%@ Application Codebehind="Global.asax.cs" Inherits="Onsite_Server.Global" Language="C#" %>
