<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvMultiInstance_Expanded.ConfigPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:SmartControl ID="sc_PagePart" runat="server" BoundPropertyName="PagePart" />
<asiweb:SmartControl ID="sc_SectionTitle" runat="server" BoundPropertyName="SectionTitle" />
<asiweb:SmartControl ID="sc_EnableLogging" runat="server" BoundPropertyName="EnableLogging" />
<asiweb:SmartControl ID="sc_SaveButtonText" runat="server" BoundPropertyName="SaveButtonText" />
<asiweb:SmartControl ID="sc_SavingButtonText" runat="server" BoundPropertyName="SavingButtonText" />
<asiweb:SmartControl ID="sc_SaveButtonPosition" runat="server" BoundPropertyName="SaveButtonPosition" />
<asiweb:SmartControl ID="sc_PositionAfterSave" runat="server" BoundPropertyName="PositionAfterSave" />
<fieldset>
    <legend>Messages shown for empty values</legend>
    <asiweb:SmartControl ID="sc_EmptyMsgFreeform" runat="server" BoundPropertyName="EmptyMsgFreeform" />
    <asiweb:SmartControl ID="sc_EmptyMsgLookupSingle" runat="server" BoundPropertyName="EmptyMsgLookupSingle" />
    <asiweb:SmartControl ID="sc_EmptyMsgLookupMulti" runat="server" BoundPropertyName="EmptyMsgLookupMulti" />
    <asiweb:SmartControl ID="sc_EmptyMsgLookupId" runat="server" BoundPropertyName="EmptyMsgLookupId" />
    <asiweb:SmartControl ID="sc_EmptyMsgDate" runat="server" BoundPropertyName="EmptyMsgDate" />
    <asiweb:SmartControl ID="sc_EmptyMsgUpload" runat="server" BoundPropertyName="EmptyMsgUpload" />
</fieldset>
<asp:Label ID="VersionDisplay" runat="server" CssClass="wvVersion" />
