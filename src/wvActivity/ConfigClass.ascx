<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvActivity.ConfigClass" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:SmartControl ID="sc_ReturnUrl" runat="server" BoundPropertyName="ReturnURL" />
<asiweb:SmartControl ID="sc_IncludeIdOnUrl" runat="server" BoundPropertyName="IncludeIdOnUrl" />
<asp:Label ID="VersionDisplay" runat="server" />
