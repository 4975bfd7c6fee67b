<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvFileUpload.DisplayPage" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asp:Label ID="lblLicenseError" runat="server" Visible="false" />
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" />
<asp:Panel ID="wvFileUploadForm" runat="server">
    <table>
        <tr>
            <td><asp:Label ID="lbl_transactionDate" runat="server" Text="Date" /></td>
            <td><telerik:RadDatePicker ID="dtp_transactionDate" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Label ID="lblCategory" runat="server" /></td>
            <td><asp:DropDownList ID="ddlCategory" runat="server" AutoPostBack="true" /></td>
        </tr>
        <tr>
            <td><asp:Label ID="lblAttachmentType" runat="server" /></td>
            <td><asp:DropDownList ID="ddlAttachmentType" runat="server" /></td>
        </tr>
        <tr id="row_UF_1_PROMPT" runat="server">
            <td><asp:Label ID="lblEffectiveYear" runat="server" /></td>
            <td><asp:DropDownList ID="ddlEffectiveYear" runat="server" /></td>
        </tr>
        <tr id="row_UF_6_PROMPT" runat="server">
            <td><asp:Label ID="lblEffectiveDate" runat="server" /></td>
            <td><telerik:RadDatePicker ID="dtp_EffectiveDate" runat="server" /></td>
        </tr>
        <tr id="row_UF_7_PROMPT" runat="server">
            <td><asp:Label ID="lblThroughDate" runat="server" /></td>
            <td><telerik:RadDatePicker ID="dtp_ThroughDate" runat="server" /></td>
        </tr>
        <tr id="row_DESCRIPTION_PROMPT" runat="server">
            <td><asp:Label ID="lblDescription" runat="server" /></td>
            <td><asp:TextBox ID="txtDescription" runat="server" /></td>
        </tr>
        <tr id="AttachmentReq" runat="server">
            <td><asp:Label ID="lblAttachment" runat="server" /></td>
            <td><asp:FileUpload ID="uplUpload" runat="server" /></td>
        </tr>
        <tr id="lblViewAttachment" runat="server" visible="false">
            <td></td>
            <td><asp:HyperLink ID="lnkAttachment" runat="server" /></td>
        </tr>
    </table>
</asp:Panel>
<asp:Label ID="lblMessage" runat="server" Visible="false" />
<table>
    <tr id="Buttons" runat="server">
        <td>
            <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="UploadClick" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" />
            <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="DeleteClick" Visible="false" />
        </td>
    </tr>
</table>
