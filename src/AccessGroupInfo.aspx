<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.AccessGroupInfo" %>
<w:GroupBox id="GroupBox1" runat="server" Text="Access group">
  <w:EditBox id="groupName" runat="server" Caption="Name" Bind="AccessGroupName" Required="true" />
  <w:EditBox id="ebSource" runat="server" Caption="Source group key" Bind="SourceGroupKey" ValueType="int" />
  <w:EditBox id="ebGroupKey" runat="server" Caption="Group key" Bind="AccessGroupKey" Enabled="false" Visible="false" />
  <w:CheckBox id="CkDisplay" runat="server" Text="Display" Bind="Display" Visible="false" />
  <w:EditBox id="ebLicenses" runat="server" Caption="Licences" HasPopupButton="true" PopupHandler="OnSystemLicensePopup" />
  <w:EditBox id="ebLoVer" runat="server" Caption="Low version" Visible="false" />
  <w:EditBox id="ebHiVer" runat="server" Caption="High version" Visible="false" />
</w:GroupBox>
<w:NavigationBar id="NavigationBar1" runat="server">
  <w:Button id="btnOK" runat="server" Text="OK" Handler="AddAccessGroup" />
  <w:Button id="btnCancel" runat="server" Text="Cancel" Handler="CloseAddWin" />
</w:NavigationBar>
