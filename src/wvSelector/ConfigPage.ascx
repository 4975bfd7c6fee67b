<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvSelector.ConfigPage" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<script type="text/javascript">
    // wvSelector settings: show the value input that suits a parameter's type or a column's format;
    // "select" asks for a document (path or key) for a column's URL and posts it back.
    function cancelEvent() { return false; }
    function show(id, on, display) { var e = document.getElementById(id); if (e) e.style.display = on ? display : 'none'; }
    // Under Mono a list keeps the id it had before joining the page, so it is also found by its name.
    function list(id, suffix) { return document.getElementById(id) || document.querySelector('select[name$="$' + suffix + '"]'); }
    function TypeChanged(id, index) {
        var type = list(id, index + '_Type').value;
        var prefix = id.substring(0, id.length - '_Type'.length);
        show(prefix + '_ValueBox', type != '2', 'block');
        show(prefix + '_ValueList', type == '2', 'block');
    }
    function FormatChanged(id, index) {
        var prefix = id.substring(0, id.length - '_FormatType'.length);
        show(prefix + '_CustomFormat', list(id, index + '_FormatType').value == '99', 'inline');
    }
    function SelectDocumentObject(options, index) {
        var doc = window.prompt('Document path or key');
        if (!doc) return;
        document.querySelector('input[id$="SelectedDocumentKey"]').value = index + '|' + doc;
        document.forms[0].submit();
    }
</script>
<asp:UpdatePanel ID="update1" runat="server">
    <ContentTemplate>
        <asiweb:SmartControl ID="sc_SectionTitle" runat="server" BoundPropertyName="SectionTitle" />
        <asiweb:SmartControl ID="sc_Instructions" runat="server" BoundPropertyName="Instructions" />
        <asiweb:SmartControl ID="sc_CurrentPageCode" runat="server" BoundPropertyName="CurrentPageCode" />
        <asiweb:SmartControl ID="sc_LockWithParent" runat="server" BoundPropertyName="LockWithParent" />
        <asiweb:SmartControl ID="sc_TargetPage" runat="server" BoundPropertyName="TargetPage" />
        <asiweb:SmartControl ID="sc_ChildPageType" runat="server" BoundPropertyName="ChildPageType" />
        <asiweb:SmartControl ID="sc_IncludeIdOnUrl" runat="server" BoundPropertyName="IncludeIdOnUrl" />
        <asiweb:SmartControl ID="sc_AllowAdd" runat="server" BoundPropertyName="AllowAdd" />
        <asiweb:SmartControl ID="sc_UserAssignSelector" runat="server" BoundPropertyName="UserAssignSelector" />
        <asiweb:SmartControl ID="sc_AddTooltip" runat="server" BoundPropertyName="AddTooltip" />
        <asiweb:SmartControl ID="sc_EnableLogging" runat="server" BoundPropertyName="EnableLogging" />
        <asiweb:SmartControl ID="sc_MaxPrivilege" runat="server" BoundPropertyName="MaxPrivilege" />
        <asiweb:SmartControl ID="sc_MaxUnprivilege" runat="server" BoundPropertyName="MaxUnprivilege" />
        <asiweb:SmartControl ID="sc_MaxItemsText" runat="server" BoundPropertyName="MaxItemsText" />
        <asiweb:SmartControl ID="sc_IQAQuery" runat="server" BoundPropertyName="IQAQuery" AutoPostBack="true" OnDataChange="QueryChanged" />
        <asp:Button ID="btnGo" runat="server" Text="Go" CausesValidation="false" OnClick="GoClick" />
        <table>
            <tr id="panIQAErr" runat="server" visible="false"><td><asp:Label ID="lblIQAError" runat="server" CssClass="Error" /></td></tr>
        </table>
        <asp:Panel ID="panSettings" runat="server" Visible="false">
            <asiweb:PanelTemplateControl ID="lblSettings" runat="server">
                <asp:Table ID="tblSettings" runat="server" Width="100%" />
                <asp:HiddenField ID="hdnParamsCount" runat="server" Value="0" />
            </asiweb:PanelTemplateControl>
            <asiweb:PanelTemplateControl ID="lblFiltering" runat="server" TemplateTitle="Columns that can be filtered">
                <asp:CheckBoxList ID="chkColumns" runat="server" RepeatDirection="Horizontal" />
            </asiweb:PanelTemplateControl>
            <asiweb:PanelTemplateControl ID="lblNavigation" runat="server">
                <asp:Table ID="tblNavigation" runat="server" Width="100%" />
            </asiweb:PanelTemplateControl>
            <asiweb:PanelTemplateControl ID="lblFormats" runat="server">
                <asp:Table ID="tblFormats" runat="server" Width="100%" />
            </asiweb:PanelTemplateControl>
        </asp:Panel>
        <asp:HiddenField ID="SelectedDocumentKey" runat="server" />
    </ContentTemplate>
</asp:UpdatePanel>
<asp:Label ID="VersionDisplay" runat="server" CssClass="wvVersion" />
