<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvActivity.DisplayClass" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" Visible="false" />
<asp:Label ID="lblLicenseError" runat="server" CssClass="Error" Visible="false" />
<asp:Panel ID="wvActivityForm" runat="server">
    <asp:Table ID="ActivityTable" runat="server">
        <asp:TableRow ID="tr_ActivityType" runat="server">
            <asp:TableCell ID="tc_lbl_activityType" runat="server"><asp:Label ID="lbl_activityType" runat="server" Text="Activity Type" /></asp:TableCell>
            <asp:TableCell ID="tc_ddlActivityTypes" runat="server"><asp:DropDownList ID="ddlActivityTypes" runat="server" AutoPostBack="true" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_TransactionDate" runat="server">
            <asp:TableCell ID="tc_lbl_transactionDate" runat="server"><asp:Label ID="lbl_transactionDate" runat="server" Text="Date" /></asp:TableCell>
            <asp:TableCell ID="tc_dtp_transactionDate" runat="server"><telerik:RadDatePicker ID="dtp_transactionDate" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_EffDate" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_effDate" runat="server"><asp:Label ID="lbl_effDate" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dtp_effDate" runat="server"><telerik:RadDatePicker ID="dtp_effDate" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_ThruDate" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_thruDate" runat="server"><asp:Label ID="lbl_thruDate" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dtp_thruDate" runat="server"><telerik:RadDatePicker ID="dtp_thruDate" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_SubType" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_subType" runat="server"><asp:Label ID="lbl_subType" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_subType" runat="server"><asp:DropDownList ID="dd_subType" runat="server" /><asp:TextBox ID="txt_subType" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Description" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_description" runat="server"><asp:Label ID="lbl_description" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_txt_description" runat="server"><asp:TextBox ID="txt_description" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Note" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_note" runat="server"><asp:Label ID="lbl_note" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_txt_note" runat="server"><asp:TextBox ID="txt_note" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_FollowUp" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_followUp" runat="server"><asp:Label ID="lbl_followUp" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_txt_followUp" runat="server"><asp:TextBox ID="txt_followUp" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Source" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_source" runat="server"><asp:Label ID="lbl_source" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_source" runat="server"><asp:DropDownList ID="dd_source" runat="server" /><asp:TextBox ID="txt_source" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Tickler" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_tickler" runat="server"><asp:Label ID="lbl_tickler" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dtp_tickler" runat="server"><telerik:RadDatePicker ID="dtp_tickler" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_CEUType" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_ceuType" runat="server"><asp:Label ID="lbl_ceuType" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_ceuType" runat="server"><asp:DropDownList ID="dd_ceuType" runat="server" /><asp:TextBox ID="txt_ceuType" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Amount" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_amount" runat="server"><asp:Label ID="lbl_amount" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_num_amount" runat="server"><telerik:RadNumericTextBox ID="num_amount" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Action" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_action" runat="server"><asp:Label ID="lbl_action" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_action" runat="server"><asp:DropDownList ID="dd_action" runat="server" /><asp:TextBox ID="txt_action" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_Units" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_units" runat="server"><asp:Label ID="lbl_units" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_num_units" runat="server"><telerik:RadNumericTextBox ID="num_units" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF1" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf1" runat="server"><asp:Label ID="lbl_uf1" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_uf1" runat="server"><asp:DropDownList ID="dd_uf1" runat="server" /><asp:TextBox ID="txt_uf1" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF2" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf2" runat="server"><asp:Label ID="lbl_uf2" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_uf2" runat="server"><asp:DropDownList ID="dd_uf2" runat="server" /><asp:TextBox ID="txt_uf2" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF3" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf3" runat="server"><asp:Label ID="lbl_uf3" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_uf3" runat="server"><asp:DropDownList ID="dd_uf3" runat="server" /><asp:TextBox ID="txt_uf3" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF4" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf4" runat="server"><asp:Label ID="lbl_uf4" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_num_uf4" runat="server"><telerik:RadNumericTextBox ID="num_uf4" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF5" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf5" runat="server"><asp:Label ID="lbl_uf5" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_num_uf5" runat="server"><telerik:RadNumericTextBox ID="num_uf5" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF6" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf6" runat="server"><asp:Label ID="lbl_uf6" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dtp_uf6" runat="server"><telerik:RadDatePicker ID="dtp_uf6" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_UF7" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_uf7" runat="server"><asp:Label ID="lbl_uf7" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dtp_uf7" runat="server"><telerik:RadDatePicker ID="dtp_uf7" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_OtherCode" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_otherCode" runat="server"><asp:Label ID="lbl_otherCode" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_dd_otherCode" runat="server"><asp:DropDownList ID="dd_otherCode" runat="server" /><asp:TextBox ID="txt_otherCode" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="tr_COID" runat="server" Visible="false">
            <asp:TableCell ID="tc_lbl_coId" runat="server"><asp:Label ID="lbl_coId" runat="server" /></asp:TableCell>
            <asp:TableCell ID="tc_txt_coId" runat="server"><asp:TextBox ID="txt_coId" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow runat="server">
            <asp:TableCell ID="tc_lblMessage" runat="server" ColumnSpan="2"><asp:Label ID="lblMessage" runat="server" CssClass="Error" Visible="false" /></asp:TableCell>
        </asp:TableRow>
    </asp:Table>
</asp:Panel>
<asp:Table runat="server">
    <asp:TableRow ID="Buttons" runat="server">
        <asp:TableCell runat="server">
            <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="SaveClick" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" CausesValidation="false" />
            <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="DeleteClick" CausesValidation="false" />
        </asp:TableCell>
    </asp:TableRow>
</asp:Table>
