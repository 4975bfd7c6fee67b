<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvFileUpload.ConfigPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:SmartControl ID="sc_ActivityType" runat="server" BoundPropertyName="ActivityType" />
<asiweb:SmartControl ID="sc_ReturnUrl" runat="server" BoundPropertyName="ReturnURL" />
<asiweb:SmartControl ID="sc_IncludeIdOnUrl" runat="server" BoundPropertyName="IncludeIdOnUrl" />
<asiweb:SmartControl ID="sc_ReturnPageCode" runat="server" BoundPropertyName="ReturnPageCode" />
<asiweb:SmartControl ID="sc_EnableLogging" runat="server" BoundPropertyName="EnableLogging" />
<asiweb:SmartControl ID="sc_AllowedUploadRoles" runat="server" BoundPropertyName="AllowedUploadRoles" />
<asiweb:SmartControl ID="sc_AllowedDeleteRoles" runat="server" BoundPropertyName="AllowedDeleteRoles" />
<asp:Label ID="VersionDisplay" runat="server" />
