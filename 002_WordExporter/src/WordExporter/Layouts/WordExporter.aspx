<%@ Page Language="C#" Inherits="SP.ListItem.WordExporter.Layouts.WordExporter" %>
<html>
<body>
    <form runat="server">
        <asp:Label ID="ErrorLbl" runat="server" />
    </form>
</body>
</html>
