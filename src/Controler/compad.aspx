<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="compad.aspx.cs" Inherits="Onsite_Server.Controler.ComPad" %>
