<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.UserToRoles" %>
<w:Tree id="RoleTree" runat="server" RootText="Roles" ExpandHandler="ListAllRoles" SelectHandler="GetPermission" />
<w:Grid id="PermissionList" runat="server">
  <w:GridColumn id="gridid" runat="server" DisplayName="Access ID" />
  <w:GridColumn id="gridname" runat="server" DisplayName="Permission" />
  <w:GridColumn id="gridgroup" runat="server" DisplayName="Group" />
</w:Grid>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="Prev" runat="server" Text="Previous" Handler="MoveToPrevPage" />
  <w:Button id="button1" runat="server" Text="Next" Handler="SaveUserRoles" />
  <w:Button id="Home" runat="server" Text="Close" Handler="CloseUserWin" />
</w:NavigationBar>
