<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BreakAct.aspx.cs" Inherits="Onsite_Server.Common.BreakAct" %>
