<%@ Control Language="C#" Inherits="Welririx.Core.AccessControl.UserLookup" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Find users">
  <w:EditBox id="SearchByDepartment" runat="server" Caption="Department" Bind="Employee.Department" />
  <w:EditBox id="SearchBySection" runat="server" Caption="Section" Bind="Employee.Section" />
  <w:EditBox id="SearchByLastName" runat="server" Caption="Last name" Bind="Employee.LastName" />
  <w:EditBox id="SearchByFirstName" runat="server" Caption="First name" Bind="Employee.FirstName" />
  <w:EditBox id="SearchBySupervisor" runat="server" Caption="Supervisor" Bind="Employee.SupervisorID" />
  <w:EditBox id="SearchByUserId" runat="server" Caption="User id" Bind="UserName" />
  <w:EditBox id="SearchByEmployeeID" runat="server" Caption="Employee id" Bind="Employee.EmployeeID" />
  <w:CheckBox id="cbActive" runat="server" Text="Active users only" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="button1" runat="server" Text="Search" Handler="PerformSearch" />
  <w:Button id="button2" runat="server" Text="Close" Handler="CloseSearch" />
</w:NavigationBar>
<w:SearchGridLayout id="SearchGridLayout1" runat="server">
  <w:Grid id="UsersList" runat="server" DeleteHandler="DeleteUserRule">
    <w:GridColumn id="UserKey" runat="server" DisplayName="User Key" Bind="UserKey" HideAlways="true" />
    <w:GridColumn id="UserName" runat="server" DisplayName="User Name" Bind="UserName" Zoom="Welririx.Core.AccessControl.UserApplet" ZoomColumn="UserKey" ZoomDelegate="BackFromUserInfo" />
    <w:GridColumn id="FirstName" runat="server" DisplayName="First Name" Bind="Employee.FirstName" />
    <w:GridColumn id="LastName" runat="server" DisplayName="Last Name" Bind="Employee.LastName" />
    <w:GridColumn id="Department" runat="server" DisplayName="Department" Bind="Employee.Department" />
  </w:Grid>
</w:SearchGridLayout>
