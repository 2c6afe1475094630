<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="acctreport.cs" Inherits="Onsite_Server.Registration.acctreport" %>
