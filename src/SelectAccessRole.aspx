<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.SelectAccessRole" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Roles">
  <w:Tree id="Tree2" runat="server" RootText="Root" ExpandHandler="InitMenu" SelectHandler="OnClick" />
</w:GroupBox>
<w:Grid id="RoleList" runat="server" Visible="false" />
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="btnSelect" runat="server" Text="Select" Handler="DefaultSelectRule" Enabled="false" />
  <w:Button id="Home" runat="server" Text="Close" Handler="OnClose" />
</w:NavigationBar>
