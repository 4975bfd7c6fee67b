<%@ Page Language="C#" Inherits="WvHost.HomePage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>wvSuite host</title></head>
<body>
<form id="form1" runat="server">
<p>Sign in as contact ID: <asp:TextBox ID="SignInId" runat="server" /> <asp:Button ID="SignIn" runat="server" Text="Sign in" OnClick="SignInClick" /></p>
<asp:Literal ID="Items" runat="server" />
</form>
</body>
</html>
