<%@ Page Language="C#" AutoEventWireup="true" CodeFile="../../src/LifecycleGraphics.aspx.cs" Inherits="Controls_temp_LifecycleGraphics" %>
