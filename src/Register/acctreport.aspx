<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="acctreport.aspx.cs" Inherits="Onsite_Server.Register.acctreport" %>
