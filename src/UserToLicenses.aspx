<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.UserToLicenses" %>
<w:Grid id="LicensesList" runat="server" Selectable="true">
  <w:GridColumn id="licName" runat="server" DisplayName="Licence" />
  <w:GridColumn id="licNumber" runat="server" DisplayName="Bought" />
  <w:GridColumn id="licUsed" runat="server" DisplayName="Used" />
  <w:GridColumn id="licFree" runat="server" DisplayName="Free" />
  <w:GridColumn id="licKey" runat="server" DisplayName="Key" HideAlways="true" />
</w:Grid>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="BackRoleUser" runat="server" Text="Previous" Handler="CloseUserLics" />
  <w:Button id="button1" runat="server" Text="Save" Handler="SaveUserLics" />
  <w:Button id="close" runat="server" Text="Close" Handler="CloseUserWin" />
</w:NavigationBar>
