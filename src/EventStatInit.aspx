<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EventStatInit.aspx.cs" Inherits="Onsite_Server.EventStatInit" EnableSessionState="False" %>
