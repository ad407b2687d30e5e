<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.CompareAccessRoles" %>
<w:NavigationBar id="navigationBar" runat="server">
  <w:DropDownBox id="role1DropDown" runat="server" Caption="Role 1" />
  <w:DropDownBox id="role2DropDown" runat="server" Caption="Role 2" />
  <w:Button id="compareButton" runat="server" Text="Compare" Handler="compareButton_ClickRule" />
</w:NavigationBar>
<w:Grid id="gdPermissions" runat="server">
  <w:GridColumn id="AccessId" runat="server" DisplayName="Access ID" />
  <w:GridColumn id="ParentGroupPath" runat="server" DisplayName="Group" />
  <w:GridColumn id="Permission" runat="server" DisplayName="Permission" />
  <w:GridColumn id="InRole1" runat="server" DisplayName="Role 1" />
  <w:GridColumn id="InRole2" runat="server" DisplayName="Role 2" />
</w:Grid>
