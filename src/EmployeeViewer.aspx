<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Employee">
  <w:EditBox id="EmployeeID" runat="server" Caption="Employee id" Bind="EmployeeID" Enabled="false" />
  <w:EditBox id="FirstName" runat="server" Caption="First name" Bind="FirstName" Enabled="false" />
  <w:EditBox id="LastName" runat="server" Caption="Last name" Bind="LastName" Enabled="false" />
  <w:EditBox id="Department" runat="server" Caption="Department" Bind="Department" Enabled="false" />
  <w:EditBox id="Section" runat="server" Caption="Section" Bind="Section" Enabled="false" />
  <w:EditBox id="City" runat="server" Caption="City" Bind="City" Enabled="false" />
  <w:EditBox id="SupervisorID" runat="server" Caption="Supervisor" Bind="SupervisorID" Enabled="false" />
</w:GroupBox>
<w:Button id="btnClose" runat="server" Text="Close" Handler="OnClose" />
