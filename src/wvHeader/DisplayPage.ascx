<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvHeader.DisplayPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" Visible="false" />
<asp:Label ID="lblLicenseError" runat="server" CssClass="Error" Visible="false" />
<asp:Panel ID="JumpLinkPanel" runat="server" CssClass="wvHeaderJumpLinks" Visible="false" />
<div id="TheHeader" runat="server" class="wvHeader">
    <h2><asp:Label ID="lblName" runat="server" /></h2>
    <asp:Button ID="btnCustom" runat="server" Visible="false" OnClick="CustomClick" />
    <asp:Label ID="lblResultSP" runat="server" CssClass="Error" />
    <asp:Button ID="btnReturn" runat="server" Text="Return" OnClick="ReturnClick" CausesValidation="false" />
    <asp:Label ID="lblMissingRequirements" runat="server" CssClass="Error" Visible="false" Text="Requirement missing" />
</div>
