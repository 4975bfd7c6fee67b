<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvMultiInstance_Grid.ConfigPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:SmartControl ID="sc_PagePart" runat="server" BoundPropertyName="PagePart" />
<asiweb:SmartControl ID="sc_SectionTitle" runat="server" BoundPropertyName="SectionTitle" />
<asiweb:SmartControl ID="sc_SimpleMode" runat="server" BoundPropertyName="SimpleMode" />
<asp:Label ID="VersionDisplay" runat="server" CssClass="wvVersion" />
