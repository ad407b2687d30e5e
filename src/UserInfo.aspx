<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.UserInfo" %>
<w:GroupBox id="GroupBox1" runat="server" Text="New user">
  <w:EditBox id="Employee" runat="server" Caption="Employee id" Bind="Employee.EmployeeID" Handler="VerifyEmployeeId" />
  <w:EditBox id="UserName" runat="server" Caption="User name" Bind="UserName" Required="true" />
  <w:EditBox id="WindowsName" runat="server" Caption="Windows name" Bind="WindowsName" />
  <w:EditBox id="AuthCode" runat="server" Caption="Password" Password="true" Required="true" />
  <w:EditBox id="ebConfirm" runat="server" Caption="Confirm password" Password="true" />
  <w:CheckBox id="admin" runat="server" Text="Role administrator" Bind="RoleAdministrator" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="UpdateUser" runat="server" Text="Next" Handler="UpdateAUser" />
  <w:Button id="CancelUser" runat="server" Text="Close" Handler="CloseUserWin" />
</w:NavigationBar>
