<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="recalc.aspx.cs" Inherits="Onsite_Server.Schedule.Recalc" %>
