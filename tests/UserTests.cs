/*
 * Covers the user lookup (UserLookupApplet), the user info panel reached from it or from the role
 * tree, and the new-user wizard (UserWizardApplet) with its role and licence steps. Users extends
 * the role fixture, and Lookup opens the lookup with the search already run. Names reads the first
 * grid column, so most tests compare user names in list order.
 */
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
	public class UserTests
	{
		/// <summary>The role tree's users plus cid (Support, supervised by E1) and eve, whose employment ended.</summary>
		static Site Users()
		{
			var site = RoleTreeTests.Roles();
			// cid is in Support with ann (E1) as supervisor and holds role B. eve's employee has
			// an ExpireDate. admin (UserKey 1) is linked to E1, which places it in Sales.
			site.Sql(@"INSERT INTO Employee (EmployeeID, FirstName, LastName, Department, SupervisorID, ExpireDate) VALUES ('E3','Cid','Cole','Support','E1',NULL),('E5','Eve','Evans','Sales',NULL,'2020-01-01');
				INSERT INTO AccessUser (UserKey, UserName, EmployeeID) VALUES (4,'cid','E3'),(5,'eve','E5');
				UPDATE AccessUser SET EmployeeID = 'E1' WHERE UserKey = 1;
				INSERT INTO RoleUser (RoleKey, UserKey) VALUES (1004, 4);");
			return site;
		}

		static Browser Lookup(Site site, string user = null) { return site.Open("UserLookupApplet", user).Click("Search"); }

		static string[] Names(Browser b) { return b.Rows("UsersList").Select(r => r[0]).ToArray(); }

		[Fact]
		public void FindUsers()
		{
			// Filters combine: Sales alone keeps four users, and Sales together with Evans leaves
			// only eve.
			var b = Lookup(Users());
			Assert.Equal(new[] { "admin", "ann", "bob", "cid", "eve" }, Names(b));
			b.Set("view_SearchByDepartment", "Sales").Click("Search");
			Assert.Equal(new[] { "admin", "ann", "bob", "eve" }, Names(b));
			b.Set("view_SearchByLastName", "Evans").Click("Search");
			Assert.Equal(new[] { "eve" }, Names(b));
			b.Set("view_SearchByDepartment", "").Set("view_SearchByLastName", "").Set("view_SearchByEmployeeID", "E3").Click("Search");
			Assert.Equal(new[] { "cid" }, Names(b));
			// The active box drops eve, the only user whose employee has an ExpireDate.
			b.Set("view_SearchByEmployeeID", "").Tick("view_cbActive", true).Click("Search");
			Assert.Equal(new[] { "admin", "ann", "bob", "cid" }, Names(b));
		}

		[Fact]
		public void DeleteAUserFromTheList()
		{
			var site = Users();
			// The grid delete addresses cid by UserKey 4.
			var b = Lookup(site).Click("Delete", "view_UsersList|delete|4");
			Assert.Equal(new[] { "User deleted successfully" }, b.Messages);
			Assert.DoesNotContain("cid", Names(b));
			// Both the account and its RoleUser link to B are gone.
			Assert.Equal("00", site.Scalar("SELECT COUNT(*) FROM AccessUser WHERE UserKey = 4") + site.Scalar("SELECT COUNT(*) FROM RoleUser WHERE UserKey = 4"));
		}

		[Fact]
		public void OpenAUserAndMoveBetweenUsers()
		{
			var site = Users();
			// A user opens by clicking the name; the panel lists that user's roles in roleInfo and
			// licences in licList.
			var b = Lookup(site).Click("cid");
			Assert.EndsWith("UserInfoPanel.aspx", b.Url.Split('?')[0]);
			Assert.Contains("name=\"userName\" id=\"userName\" value=\"cid\"", b.Html);
			Assert.Contains("value=\"Cole\"", b.Html);
			Assert.Equal(new[] { "B" }, b.Rows("roleInfo").Select(r => r[0]));
			Assert.Empty(b.Rows("licList"));
			// Next and Previous follow the list order admin, ann, bob, cid, eve: Next from cid
			// reaches eve, and Previous twice from eve reaches bob.
			b.Click("Next");
			Assert.Contains("value=\"eve\"", b.Html);
			Assert.Empty(b.Rows("roleInfo"));
			b.Click("Previous").Click("Previous");
			Assert.Contains("value=\"bob\"", b.Html);
			Assert.Equal(new[] { "A1" }, b.Rows("roleInfo").Select(r => r[0]));
			// The surname is changed directly in the database before Close, so seeing "Cooper"
			// shows the search list is reloaded on return.
			site.Sql("UPDATE Employee SET LastName = 'Cooper' WHERE EmployeeID = 'E3'");
			b.Click("Close");
			Assert.EndsWith("Search.aspx", b.Url.Split('?')[0]);
			Assert.Contains("Cooper", b.Rows("UsersList").Select(r => r[2]));

			// Opened from the role tree, Close returns to AccessRole.aspx and A1's Users grid.
			b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand").Node("Tree2", "Users_1002").Click("ann");
			Assert.Contains("value=\"ann\"", b.Html);
			b.Set("ntName", "ANN-PC").Click("Save").Click("Close");
			Assert.EndsWith("AccessRole.aspx", b.Url.Split('?')[0]);
			Assert.Equal(new[] { "ann", "bob" }, b.Rows("RoleList").Select(r => r[0]));
		}

		[Fact]
		public void EditAUser()
		{
			var site = Users();
			var b = Lookup(site).Click("cid").Set("ntName", "CID-PC").Click("Save");
			Assert.Equal(new[] { "The record was saved." }, b.Messages);
			Assert.Equal("CID-PC", site.Scalar("SELECT WindowsName FROM AccessUser WHERE UserKey = 4"));
			// A duplicate user name is refused, and the stored name stays "cid".
			b.Set("userName", "ann").Click("Save");
			Assert.Equal(new[] { "Another user already has this user name." }, b.Messages);
			Assert.Equal("cid", site.Scalar("SELECT UserName FROM AccessUser WHERE UserKey = 4"));
			// Changing the employee id reloads the employee fields, so Baker (E2) appears.
			b.Set("userName", "cid").Set("employeeId", "E2").Click("Save");
			Assert.Contains("value=\"Baker\"", b.Html);

			// The admin box is editable for the administrator. When ann opens admin, the box is
			// checked but disabled, and saving keeps RoleAdministrator 'Y' while storing the new
			// Windows name.
			Assert.DoesNotContain("id=\"admin\" disabled", b.Html);
			b = Lookup(site, "ann").Click("admin");
			Assert.Contains("id=\"admin\" checked disabled", b.Html);
			b.Set("ntName", "ADMIN-PC").Click("Save");
			Assert.Equal("Y|ADMIN-PC", site.Scalar("SELECT RoleAdministrator || '|' || WindowsName FROM AccessUser WHERE UserKey = 1"));
		}

		[Fact]
		public void RemoveARoleFromTheUser()
		{
			var site = Users();
			// cid also gets A2, so deleting B from the roleInfo grid must leave exactly 1003.
			site.Sql("INSERT INTO RoleUser (RoleKey, UserKey) VALUES (1003, 4)");
			var b = Lookup(site).Click("cid").Click("Delete", "roleInfo|delete|1004");
			Assert.Equal("1003", site.Scalar("SELECT group_concat(RoleKey) FROM RoleUser WHERE UserKey = 4"));
			// Previous reaches bob, and removing A1 from him leaves only ann (2) in it.
			b.Click("Previous").Click("Delete", "roleInfo|delete|1002");
			Assert.Equal("2", site.Scalar("SELECT group_concat(UserKey) FROM RoleUser WHERE RoleKey = 1002"));
		}

		[Fact]
		public void ViewTheEmployeeAndTheSupervisor()
		{
			var b = Lookup(Users()).Click("cid").Click("View employee");
			Assert.EndsWith("EmployeeViewer.aspx", b.Url.Split('?')[0]);
			Assert.Contains("value=\"Cole\"", b.Html);
			b.Click("Close").Click("View supervisor");
			Assert.Contains("value=\"Archer\"", b.Html);
			// eve's employee has no SupervisorID, so View supervisor stays on the panel.
			b.Click("Close").Click("Next").Click("View supervisor");
			Assert.EndsWith("UserInfoPanel.aspx", b.Url.Split('?')[0]);
		}

		[Fact]
		public void LicencesAreRefusedByTheLicenceServer()
		{
			var site = Users();
			// No licences are listed here; Save stores no UserLicense row and returns to the
			// panel.
			var b = Lookup(site).Click("cid").Click("Add licences");
			Assert.EndsWith("UserToLicenses.aspx", b.Url.Split('?')[0]);
			Assert.Empty(b.Rows("LicensesList"));
			Assert.DoesNotContain("BackRoleUser", b.Html);
			b.Click("Save");
			Assert.EndsWith("UserInfoPanel.aspx", b.Url.Split('?')[0]);
			Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM UserLicense"));

			// The Licence module link stays on the panel until the acting administrator (UserKey
			// 1) is put in B and B is given right 1503.
			b.Click("Licence module");
			Assert.EndsWith("UserInfoPanel.aspx", b.Url.Split('?')[0]);
			site.Sql("INSERT INTO RoleUser (RoleKey, UserKey) VALUES (1004, 1); INSERT INTO RoleRight (RoleKey, AccessId) VALUES (1004, 1503);");
			b.Click("Licence module");
			Assert.EndsWith("LicenseModule.aspx", b.Url.Split('?')[0]);
		}

		static Browser Wizard(Site site, string user = null) { return site.Open("UserWizardApplet", user); }

		[Fact]
		public void NewUserChecksItsDetails()
		{
			var site = Users();
			// Each step is blocked in turn: an unknown employee, a missing name, a mismatched
			// confirmation, a 3-character password against a minimum of 6, and a user name already
			// taken.
			var b = Wizard(site).Set("Employee", "E9").Click("Apply");
			Assert.Equal("There is no employee with this id.", b.Validation("Employee"));
			b.Click("Next");
			Assert.Equal("A value is required.", b.Validation("UserName"));
			b.Set("UserName", "dan").Set("AuthCode", "secret1").Set("ebConfirm", "secret2").Click("Next");
			Assert.Equal("The confirmation differs from the password.", b.Validation("ebConfirm"));
			b.Set("AuthCode", "abc").Set("ebConfirm", "abc").Click("Next");
			Assert.Equal("The password must have at least 6 characters.", b.Validation("AuthCode"));
			b.Set("UserName", "ann").Set("AuthCode", "secret1").Set("ebConfirm", "secret1").Click("Next");
			Assert.Equal(new[] { "Another user already has this user name." }, b.Messages);
			Assert.EndsWith("UserInfo.aspx", b.Url.Split('?')[0]);
		}

		[Fact]
		public void CreateANewUser()
		{
			var site = Users();
			// Item 10 sits in Sales and item 12 directly under 999, so item 12's Group column is
			// blank; A2 holds both.
			site.Sql("INSERT INTO AccessGroup (AccessGroupKey, AccessGroupName, ParentKey) VALUES (11,'Sales',999); INSERT INTO AccessItem (AccessId, AccessName, AccessGroupKey) VALUES (10,'View orders',11),(12,'Sign in',999); INSERT INTO RoleRight (RoleKey, AccessId) VALUES (1003,10),(1003,12);");
			var b = Wizard(site).Set("Employee", "E3").Set("UserName", "dan").Set("AuthCode", "secret1").Set("ebConfirm", "secret1").Click("Next");
			Assert.EndsWith("UserToRoles.aspx", b.Url.Split('?')[0]);
			b.Node("RoleTree", "Root", "expand");
			// Child order is not asserted, hence the OrderBy.
			Assert.Equal(new[] { "A", "B" }, b.Children("Root").OrderBy(n => n));
			Assert.Equal(new[] { "A1", "A2" }, b.Children("1001").OrderBy(n => n));
			b.Node("RoleTree", "1003");
			Assert.Equal(new[] { "10|View orders|Sales", "12|Sign in|" }, b.Rows("PermissionList").Select(r => string.Join("|", r)));
			// Going back keeps the user name, and the test enters the password and confirmation
			// again before each Next.
			b.Click("Previous");
			Assert.EndsWith("UserInfo.aspx", b.Url.Split('?')[0]);
			Assert.Contains("value=\"dan\"", b.Html);
			b.Set("AuthCode", "secret1").Set("ebConfirm", "secret1").Click("Next").Node("RoleTree", "Root", "expand")
				.Tick("RoleTree$chk", true, "1002").Tick("RoleTree$chk", true, "1004").Click("Next");
			Assert.EndsWith("UserToLicenses.aspx", b.Url.Split('?')[0]);
			b.Click("Previous");
			Assert.EndsWith("UserInfo.aspx", b.Url.Split('?')[0]);
			// Roles are ticked again after each return, and the final "1002,1004" shows each is
			// stored once.
			b.Set("AuthCode", "secret1").Set("ebConfirm", "secret1").Click("Next").Node("RoleTree", "Root", "expand")
				.Tick("RoleTree$chk", true, "1002").Tick("RoleTree$chk", true, "1004").Click("Next").Click("Save");
			Assert.EndsWith("Default.aspx", b.Url);
			Assert.Equal("E3|1002,1004", site.Scalar("SELECT EmployeeID || '|' || (SELECT group_concat(RoleKey) FROM (SELECT RoleKey FROM RoleUser WHERE UserKey = u.UserKey ORDER BY RoleKey)) FROM AccessUser u WHERE UserName = 'dan'"));
			// The stored AuthorizationCode must be non-empty and must not contain the typed
			// password.
			string stored = site.Scalar("SELECT AuthorizationCode FROM AccessUser WHERE UserName = 'dan'");
			Assert.False(string.IsNullOrEmpty(stored));
			Assert.DoesNotContain("secret1", stored);

			// Closing a fresh wizard must not store a user with a blank name.
			Wizard(site).Click("Close");
			Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM AccessUser WHERE UserName = ''"));
		}

		[Fact]
		public void NonAdministratorSeesOnlyTheLeafRolesTheyBelongTo()
		{
			// ann is in A1 only, so the wizard's role tree shows A and A1 and hides B and A2, and
			// her admin box is disabled.
			var b = Wizard(Users(), "ann");
			Assert.Contains("id=\"admin\" disabled", b.Html);
			b.Set("UserName", "dan").Set("AuthCode", "secret1").Set("ebConfirm", "secret1").Click("Next").Node("RoleTree", "Root", "expand");
			Assert.Equal(new[] { "A" }, b.Children("Root"));
			Assert.Equal(new[] { "A1" }, b.Children("1001"));
		}
	}
}
