<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvHeader.ConfigPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:SmartControl ID="sc_SectionTitle" runat="server" BoundPropertyName="SectionTitle" />
<asiweb:SmartControl ID="Ex_PageCode" runat="server" BoundPropertyName="PageCode" />
<asiweb:SmartControl ID="Ex_JumpLinks" runat="server" BoundPropertyName="JumpLinks" />
<asiweb:SmartControl ID="sc_ReturnURL" runat="server" BoundPropertyName="ReturnURL" />
<asiweb:SmartControl ID="sc_IncludeIdOnUrl" runat="server" BoundPropertyName="IncludeIdOnUrl" />
<asiweb:SmartControl ID="sc_ReturnPageCode" runat="server" BoundPropertyName="ReturnPageCode" />
<asiweb:SmartControl ID="sc_ActionButtonLabel" runat="server" BoundPropertyName="ActionButtonLabel" />
<asiweb:SmartControl ID="sc_ActionButtonRequiredRole" runat="server" BoundPropertyName="ActionButtonRequiredRole" />
<asiweb:SmartControl ID="sc_ActionButtonProcedure" runat="server" BoundPropertyName="ActionButtonProcedure" />
<asp:Label ID="VersionDisplay" runat="server" />
