<%@ Page Language="C#" Inherits="WvHost.EditPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Settings</title>
<script src="<%= ResolveUrl("~/scripts/jquery.js") %>"></script>
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<p><a href="Default.aspx">Home</a></p>
<asp:PlaceHolder ID="Holder" runat="server" />
<asp:Button ID="Save" runat="server" Text="Save" OnClick="SaveClick" />
<asp:Label ID="Message" runat="server" />
</form>
</body>
</html>
