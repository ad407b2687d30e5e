<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.UserInfoPanel" %>
<w:GroupBox id="GroupBox1" runat="server" Text="User">
  <w:EditBox id="userName" runat="server" Caption="User name" Bind="UserName" Required="true" />
  <w:EditBox id="ntName" runat="server" Caption="Windows name" Bind="WindowsName" />
  <w:EditBox id="expireDay" runat="server" Caption="Password expires" Bind="PasswordExpireDate" Enabled="false" />
  <w:CheckBox id="admin" runat="server" Text="Role administrator" Bind="RoleAdministrator" />
</w:GroupBox>
<w:GroupBox id="GroupBox2" runat="server" Text="Employee">
  <w:EditBox id="employeeId" runat="server" Caption="Employee id" Bind="Employee.EmployeeID" />
  <w:Button id="button2" runat="server" Text="View employee" Handler="ViewEmp" />
  <w:EditBox id="firstName" runat="server" Caption="First name" Bind="Employee.FirstName" Enabled="false" />
  <w:EditBox id="lastName" runat="server" Caption="Last name" Bind="Employee.LastName" Enabled="false" />
  <w:EditBox id="department" runat="server" Caption="Department" Bind="Employee.Department" Enabled="false" />
  <w:EditBox id="supervisor" runat="server" Caption="Supervisor" Bind="Employee.SupervisorID" Enabled="false" />
  <w:Button id="button3" runat="server" Text="View supervisor" Handler="ViewSupervisor" />
</w:GroupBox>
<w:GroupBox id="GroupBox3" runat="server" Text="Roles">
  <w:Grid id="roleInfo" runat="server" Bind="RoleUsers" DeleteHandler="DeleteRoleUser">
    <w:GridColumn id="roleKey" runat="server" DisplayName="Role Key" Bind="Role.RoleKey" HideAlways="true" />
    <w:GridColumn id="roleName" runat="server" DisplayName="Role" Bind="Role.RoleName" />
    <w:GridColumn id="roleDescription" runat="server" DisplayName="Description" Bind="Role.RoleDescription" />
  </w:Grid>
</w:GroupBox>
<w:GroupBox id="GroupBox4" runat="server" Text="Licences">
  <w:Grid id="licList" runat="server" Bind="UserLic">
    <w:GridColumn id="licenseKey" runat="server" DisplayName="Licence" Bind="LicenseKey" />
  </w:Grid>
  <w:Button id="button1" runat="server" Text="Add licences" Handler="AddLicenses" />
  <w:Button id="print" runat="server" Text="Licence module" Handler="BackToLic" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="editUser" runat="server" Text="Save" Handler="UpdateAUser" />
  <w:Button id="close" runat="server" Text="Close" Handler="CloseUserWin" />
</w:NavigationBar>
