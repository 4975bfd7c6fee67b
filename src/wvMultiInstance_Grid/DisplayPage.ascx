<%@ Control Language="C#" AutoEventWireup="false" Inherits="IXREMEX.wvMultiInstance_Grid.DisplayPage" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Assembly="Asi" Namespace="Asi.Web.UI.WebControls" TagPrefix="asiweb" %>
<asp:Label ID="lblLicenseError" runat="server" CssClass="Error" Visible="false" />
<asiweb:StyledLabel ID="ConfigDisplay" runat="server" Visible="false" />
<asp:HyperLink ID="bookmark" runat="server" />
<asp:Panel ID="panContent" runat="server">
    <telerik:RadGrid ID="RADGrid" runat="server" DataSourceID="GridDS" AutoGenerateColumns="false"
        AllowAutomaticInserts="true" AllowAutomaticUpdates="true" AllowAutomaticDeletes="true">
        <MasterTableView DataKeyNames="SEQN">
            <Columns>
                <telerik:GridEditCommandColumn UniqueName="EditCommandColumn" />
                <telerik:GridButtonColumn UniqueName="DeleteCommandColumn" CommandName="Delete" Text="Delete" ConfirmText="Delete this row?" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:SqlDataSource ID="GridDS" runat="server" />
    <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
</asp:Panel>
