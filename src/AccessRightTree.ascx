<%@ Control Language="C#" Inherits="Welririx.Core.AccessControl.AccessRightTree" %>
<w:Tree id="RightsTree" runat="server" RootText="Permissions" ExpandHandler="InitRights" RootMenu="Create Access Group=AddAccessGroup" />
