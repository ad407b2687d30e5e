<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.ChangePassword" %>
<w:EditBox id="ebCurrentUserId" runat="server" Caption="Signed in as" />
<w:EditBox id="ebCurrentUserPassword" runat="server" Caption="Your current password" Password="true" />
<w:EditBox id="ebUserName" runat="server" Caption="User whose password changes" Required="true" />
<w:EditBox id="ebPassword" runat="server" Caption="New password" Password="true" Required="true" />
<w:EditBox id="ebConfirm" runat="server" Caption="Confirm the new password" Password="true" Required="true" />
<w:CheckBox id="cbRequireChange" runat="server" Text="Require a change at the next sign-in" />
<w:CheckBox id="cbClearPassword" runat="server" Text="Clear the password" Handler="ClearPasswordChanged" />
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="btnSave" runat="server" Text="Save" Handler="SaveNewPassword" />
</w:NavigationBar>
