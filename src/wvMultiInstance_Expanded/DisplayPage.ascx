<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvMultiInstance_Expanded.DisplayPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asp:Label ID="lblLicenseError" runat="server" CssClass="Error" Visible="false" />
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" Visible="false" />
<fieldset class="wvMultiInstanceExpanded">
    <legend id="fieldsetLegend" runat="server"></legend>
    <asp:PlaceHolder ID="holder" runat="server" />
    <asp:Label ID="lblErrorForUser" runat="server" CssClass="Error" Visible="false" />
    <asp:Panel ID="valmsg" runat="server" />
    <asp:Panel ID="wvFormWrapper" runat="server" CssClass="wvFormWrapper" />
</fieldset>
