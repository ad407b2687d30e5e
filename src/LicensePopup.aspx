<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<w:Grid id="lics" runat="server" Selectable="true" />
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="btnOK" runat="server" Text="OK" Handler="OnOK" />
  <w:Button id="btnCancel" runat="server" Text="Cancel" Handler="OnCancel" />
</w:NavigationBar>
