<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.AccessRight1" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Permissions">
  <w:EditBox id="roleName" runat="server" Caption="Role" Enabled="false" />
  <w:EditBox id="ebLoVer" runat="server" Caption="Low version" Visible="false" Handler="OnValidateVersion" />
  <w:EditBox id="ebHiVer" runat="server" Caption="High version" Visible="false" Handler="OnValidateVersion" />
  <w:NavigationBar id="nbAccess" runat="server">
    <w:Button id="btnLoad" runat="server" Text="Load" Handler="OnReload" />
  </w:NavigationBar>
  <w:UserControlContainer id="uccTree" runat="server" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="UpdateRight" runat="server" Text="Update" Handler="UpdateRight" />
  <w:Button id="CloseRight" runat="server" Text="Close" Handler="CloseRightWin" />
</w:NavigationBar>
