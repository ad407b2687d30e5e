<%@ Control Language="C#" Inherits="Welririx.Core.AccessControl.AccSelectUsers" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Find users who are not in the role">
  <w:EditBox id="byDepartment" runat="server" Caption="Department" Bind="Employee.Department" />
  <w:EditBox id="BySection" runat="server" Caption="Section" Bind="Employee.Section" />
  <w:EditBox id="byState" runat="server" Caption="State" Bind="Employee.State" />
  <w:EditBox id="byCity" runat="server" Caption="City" Bind="Employee.City" />
  <w:EditBox id="byUserId" runat="server" Caption="User id" Bind="UserName" />
  <w:EditBox id="bySupervisor" runat="server" Caption="Supervisor" Bind="Employee.SupervisorID" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="button1" runat="server" Text="Search" Handler="PerformSearch" />
  <w:Button id="button2" runat="server" Text="Select" Handler="DefaultSelectRule" />
  <w:Button id="button3" runat="server" Text="Close" Handler="CloseSearch" />
</w:NavigationBar>
<w:SearchGridLayout id="SearchGridLayout1" runat="server">
  <w:Grid id="UsersList" runat="server" Selectable="true">
    <w:GridColumn id="UserKey" runat="server" DisplayName="User Key" Bind="UserKey" HideAlways="true" />
    <w:GridColumn id="UserName" runat="server" DisplayName="User Name" Bind="UserName" />
    <w:GridColumn id="FirstName" runat="server" DisplayName="First Name" Bind="Employee.FirstName" />
    <w:GridColumn id="LastName" runat="server" DisplayName="Last Name" Bind="Employee.LastName" />
    <w:GridColumn id="Department" runat="server" DisplayName="Department" Bind="Employee.Department" />
  </w:Grid>
</w:SearchGridLayout>
