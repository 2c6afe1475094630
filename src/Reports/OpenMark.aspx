<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="OpenMark.aspx.cs" Inherits="Onsite_Server.Reports.OpenMark" %>
