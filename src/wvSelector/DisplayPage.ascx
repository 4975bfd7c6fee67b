<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvSelector.DisplayPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" Visible="false" />
<asp:Label ID="lblLicenseError" runat="server" CssClass="Error" Visible="false" />
<asp:Label ID="lblMissingRequirements" runat="server" CssClass="Error" Visible="false" Text="Requirement missing" />
<asp:Panel ID="panContent" runat="server" CssClass="wvSelector">
    <asp:Label ID="lblSelect" runat="server" CssClass="wvInstructions" />
    <asp:Panel ID="panParams" runat="server" CssClass="wvSelectorParams" Visible="false" />
    <asp:Panel ID="panAddNew" runat="server" CssClass="wvSelectorAddNew">
        <asp:Label ID="lblNewSelector" runat="server" AssociatedControlID="txtNewSelector" />
        <asp:TextBox ID="txtNewSelector" runat="server" />
        <asp:ImageButton ID="btnAdd" runat="server" CausesValidation="false" OnClick="AddClick" />
    </asp:Panel>
    <asp:Label ID="lblCreateNewMsg" runat="server" CssClass="Info" Visible="false" />
    <asp:Panel ID="panError" runat="server" CssClass="Error" Visible="false">
        <asp:Label ID="lblErrTitle" runat="server" Text="Error: " />
        <asp:Label ID="lblError" runat="server" />
    </asp:Panel>
    <telerik:RadGrid ID="radDataTable" runat="server" />
</asp:Panel>
