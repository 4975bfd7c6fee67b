<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvRelationship.DisplayPage" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" Visible="false" />
<asp:Label ID="lblLicenseError" runat="server" CssClass="Error" Visible="false" />
<div id="wvRelContainer" runat="server" class="wvRelationship">
    <asp:Panel ID="pnlLookup" runat="server" Visible="false" Enabled="false">
        <telerik:RadComboBox ID="ddlSearchTypes" runat="server" AutoPostBack="true" />
        <asp:Panel ID="pnlSearchParameters" runat="server" />
        <asp:Label ID="lblResultsPrompt" runat="server" Text="Results:" AssociatedControlID="lbSearchResults" />
        <asp:ListBox ID="lbSearchResults" runat="server" Rows="8" />
        <asp:Button ID="btnPopOk" runat="server" Text="OK" OnClick="PopOkClick" />
        <asp:Button ID="btnPopCancel" runat="server" Text="Cancel" OnClick="PopCancelClick" CausesValidation="false" />
    </asp:Panel>
    <asp:Panel ID="wvRelForm" runat="server">
        <asp:Table ID="RelationshipTable" runat="server">
            <asp:TableRow ID="rowTargetId" runat="server">
                <asp:TableCell><asp:Label ID="lblID" runat="server" Text="Target ID" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="txtTargetIdName" runat="server" />
                    <asp:ImageButton ID="btnIdLookup" runat="server" AlternateText="Find" OnClick="IdLookupClick" CausesValidation="false" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowContactName" runat="server" Visible="false">
                <asp:TableCell><asp:Label ID="lblContactName" runat="server" Text="Contact Name" AssociatedControlID="txtContactName" /></asp:TableCell>
                <asp:TableCell><asp:TextBox ID="txtContactName" runat="server" MaxLength="60" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowRelationship" runat="server">
                <asp:TableCell><asp:Label ID="lblRelationship" runat="server" Text="Relationship" AssociatedControlID="ddlRelationships" /></asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="ddlRelationships" runat="server" AutoPostBack="true" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowReciprocal" runat="server">
                <asp:TableCell><asp:Label ID="lblReciprocal" runat="server" Text="Reciprocal" AssociatedControlID="ddlReciprocal" /></asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="ddlReciprocal" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowRelTitle" runat="server">
                <asp:TableCell><asp:Label ID="lblRelTitle" runat="server" Text="Title" AssociatedControlID="ddlRelTitle" /></asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="ddlRelTitle" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowFunctionalTitle" runat="server">
                <asp:TableCell><asp:Label ID="lblFunctionalTitle" runat="server" Text="Functional Title" AssociatedControlID="ddlFunctionalTitle" /></asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="ddlFunctionalTitle" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowStatus" runat="server">
                <asp:TableCell><asp:Label ID="lblStatus" runat="server" Text="Status" AssociatedControlID="ddlStatus" /></asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="ddlStatus" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowFromDate" runat="server">
                <asp:TableCell><asp:Label ID="lblFromDate" runat="server" Text="From" /></asp:TableCell>
                <asp:TableCell><telerik:RadDatePicker ID="txtFromDate" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowThruDate" runat="server">
                <asp:TableCell><asp:Label ID="lblThruDate" runat="server" Text="Through" /></asp:TableCell>
                <asp:TableCell><telerik:RadDatePicker ID="txtThruDate" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowGroupCode" runat="server">
                <asp:TableCell><asp:Label ID="lblGroupCode" runat="server" Text="Group" AssociatedControlID="ddlGroupCode" /></asp:TableCell>
                <asp:TableCell><asp:DropDownList ID="ddlGroupCode" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="rowNote" runat="server">
                <asp:TableCell><asp:Label ID="lblNote" runat="server" Text="Note" AssociatedControlID="txtNote" /></asp:TableCell>
                <asp:TableCell><asp:TextBox ID="txtNote" runat="server" TextMode="MultiLine" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <asp:Table ID="RelationDates" runat="server">
            <asp:TableRow>
                <asp:TableCell><asp:Label ID="lblDateAdded" runat="server" Text="Added" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="txtDateAdded" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="lblLastUpdated" runat="server" Text="Last updated" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="txtLastUpdated" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="lblBy" runat="server" Text="By" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="txtBy" runat="server" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <asp:Label ID="lblMessage" runat="server" CssClass="Error" Visible="false" />
        <asp:Table ID="ActionButtons" runat="server">
            <asp:TableRow>
                <asp:TableCell><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="SaveClick" /></asp:TableCell>
                <asp:TableCell><asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="CancelClick" CausesValidation="false" /></asp:TableCell>
                <asp:TableCell><asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="DeleteClick" CausesValidation="false" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
    </asp:Panel>
    <asp:HiddenField ID="txtTargetId" runat="server" />
    <asp:HiddenField ID="hdnHelper" runat="server" />
    <asp:Panel ID="panHelper" runat="server" />
</div>
