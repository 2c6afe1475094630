<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="heatlist.aspx.cs" Inherits="Onsite_Server.Registrar.heatlist" %>
