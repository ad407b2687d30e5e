<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.AccessMain_" %>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="Home" runat="server" TextKey="Home" Handler="BackHome" />
  <w:Button id="button1" runat="server" TextKey="Create" Handler="AddNewRoleOnRoot" />
  <w:Button id="button2" runat="server" TextKey="Delete" Handler="DeleteARole" />
  <w:Button id="button3" runat="server" TextKey="Compare" Handler="Rule_CompareAccessRoles" />
</w:NavigationBar>
<w:Splitter id="Splitter1" runat="server">
  <w:GroupBox id="GroupBox1" runat="server" Text="Roles">
    <w:Tree id="Tree2" runat="server" RootText="Root" ExpandHandler="InitMenu" SelectHandler="GetRoleInfo" />
  </w:GroupBox>
  <w:GroupBox id="GroupBox2" runat="server" Text="Role information" Collapsed="true">
    <p>The sub-roles of the selected role are listed below.</p>
  </w:GroupBox>
  <w:Grid id="RoleList" runat="server" DeleteHandler="DeleteARow" />
</w:Splitter>
