<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvRelationship.ConfigPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:SmartControl ID="sc_AllowOneSided" runat="server" BoundPropertyName="AllowOneSided" />
<asiweb:SmartControl ID="sc_IQAFolder" runat="server" BoundPropertyName="IQAFolder" />
<asiweb:SmartControl ID="sc_ReturnUrl" runat="server" BoundPropertyName="ReturnURL" />
<asiweb:SmartControl ID="sc_IncludeIdOnUrl" runat="server" BoundPropertyName="IncludeIdOnUrl" />
<asp:Label ID="VersionDisplay" runat="server" />
