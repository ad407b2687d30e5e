<%@ Page Language="C#" Inherits="Welririx.UI.Web.HomePage" %>
<p>Signed in as <strong><%= HttpUtility.HtmlEncode(CurrentUserName) %></strong>.
<label>Switch to user <input name="UserName" value="<%= HttpUtility.HtmlEncode(CurrentUserName) %>" /></label>
<button type="submit">Switch</button></p>
<ul class="applets">
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.AccessApplet">Access Control</a></li>
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.RightApplet">Permissions</a></li>
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.UserLookupApplet">User Lookup</a></li>
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.UserWizardApplet">New User</a></li>
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.ChangePasswordApplet">Change Password</a></li>
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.PasswordSettingsApplet">Password Settings</a></li>
  <li><a href="Default.aspx?open=Welririx.Core.AccessControl.CompareAccessRolesApplet">Compare Roles</a></li>
</ul>
