<%@ Page Language="C#" AutoEventWireup="true" CodeFile="StockCountAdjustmentData.aspx.cs" Inherits="Inventory_DataXML_StockCountAdjustmentData" %>
