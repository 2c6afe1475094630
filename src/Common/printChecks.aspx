<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="printChecks.aspx.cs" Inherits="Onsite_Server.Common.printChecks" %>
