<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.RightInfo1" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Permission">
  <w:EditBox id="AccessName" runat="server" Caption="Name" Bind="AccessName" Required="true" />
  <w:CheckBox id="CheckBox1" runat="server" Text="Group permission" Bind="GroupPermission" Visible="false" />
  <w:EditBox id="ebLoVer" runat="server" Caption="Low version" Visible="false" />
  <w:EditBox id="ebHiVer" runat="server" Caption="High version" Visible="false" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="AddARight" runat="server" Text="OK" Handler="AddARight" />
  <w:Button id="CloseAccess" runat="server" Text="Cancel" Handler="CloseAddWin" />
</w:NavigationBar>
