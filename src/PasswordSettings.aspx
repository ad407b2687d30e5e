<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.PasswordSettings" %>
<w:GroupArea id="GroupArea1" runat="server" Text="Password policy">
  <w:CheckBox id="cbMixedCase" runat="server" Text="Require upper and lower case letters" />
  <w:CheckBox id="cbNumeric" runat="server" Text="Require a number" />
  <w:CheckBox id="cbSpecial" runat="server" Text="Require a special character" />
  <w:EditBox id="ebLength" runat="server" Caption="Minimum length" />
  <w:EditBox id="ebHistory" runat="server" Caption="Passwords remembered" />
  <w:EditBox id="ebDays" runat="server" Caption="Days until a password expires" />
  <w:EditBox id="ebLogins" runat="server" Caption="Sign-in attempts before lockout" />
</w:GroupArea>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="button1" runat="server" Text="Save" Handler="OnSave" />
</w:NavigationBar>
