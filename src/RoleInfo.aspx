<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.RoleInfo1" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Role">
  <w:EditBox id="RoleName" runat="server" Caption="Role name" Bind="RoleName" Required="true" />
  <w:EditBox id="RoleDesc" runat="server" Caption="Description" Bind="RoleDescription" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="UpdateRole" runat="server" Text="Update" Handler="UpdateARole" />
  <w:Button id="CloseRoleWin" runat="server" Text="Cancel" Handler="CloseRoleWin" />
</w:NavigationBar>
