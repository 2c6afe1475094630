<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PrintCheck.aspx.cs" Inherits="Onsite_Server.CheckReg.PrintCheck" %>
