<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PadComm.cs" Inherits="Onsite_Server.Pad.ComPadInit" EnableSessionState="False" %>
