<%@ Page Language="C#" Inherits="WvHost.PartPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Part</title>
<script src="<%= ResolveUrl("~/scripts/jquery.js") %>"></script>
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<p><a href="Default.aspx">Home</a></p>
<asp:Literal ID="PanelTitle" runat="server" />
<asp:PlaceHolder ID="Holder" runat="server" />
</form>
</body>
</html>
