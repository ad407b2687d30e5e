/*
 * Covers adding users to a role through the Search page and removing them from a role's Users
 * grid. It also checks the rules that block selection on a role with sub-roles and, for
 * non-administrators, on a role they don't belong to. WithMoreUsers adds two candidates who are in
 * no role yet.
 */
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
	public class RoleUserTests
	{
		static Site WithMoreUsers()
		{
			var site = RoleTreeTests.Roles();
			// cid (4) is in Sales and dee (5) is in Support.
			site.Sql(@"INSERT INTO Employee (EmployeeID, FirstName, LastName, Department, City) VALUES ('E3','Cid','Cole','Sales','Oslo'),('E4','Dee','Dunn','Support','Rome');
				INSERT INTO AccessUser (UserKey, UserName, EmployeeID) VALUES (4,'cid','E3'),(5,'dee','E4');");
			return site;
		}

		[Fact]
		public void AddUsersToARoleThroughTheSearch()
		{
			var site = WithMoreUsers();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand")
				.Menu("Tree2", "Users_1002", "Select Users");
			Assert.EndsWith("Search.aspx", b.Url.Split('?')[0]);
			b.Click("Search");
			// ann and bob already belong to A1 and are left out of the candidates.
			Assert.Equal(new[] { "admin", "cid", "dee" }, b.Rows("UsersList").Select(r => r[1]));
			b.Set("view_byDepartment", "Sales").Click("Search");
			// Only cid matches Sales here; admin is not listed.
			Assert.Equal(new[] { "cid" }, b.Rows("UsersList").Select(r => r[1]));
			b.Set("view_byDepartment", "").Click("Search");
			// Ticks are addressed by UserKey, so 4 and 5 pick cid and dee.
			b.Tick("view_UsersList$sel", true, "4").Tick("view_UsersList$sel", true, "5").Click("Select");
			Assert.EndsWith("AccessRole.aspx", b.Url.Split('?')[0]);
			Assert.Equal(new[] { "ann", "bob", "cid", "dee" }, b.Rows("RoleList").Select(r => r[0]));
			Assert.Equal("4", site.Scalar("SELECT COUNT(*) FROM RoleUser WHERE RoleKey = 1002"));
		}

		[Fact]
		public void SelectUsersIsRefusedOnARoleThatHasSubRoles()
		{
			var site = RoleTreeTests.Roles();
			var b = RoleTreeTests.AccessControl(site);
			// B1 is inserted under B after the applet has opened, and Select Users on B is still
			// refused.
			site.Sql("INSERT INTO AccessRole (RoleKey, RoleName) VALUES (1005, 'B1'); INSERT INTO SubRole (RoleKey, ParentRoleKey) VALUES (1005, 1004);");
			b.Menu("Tree2", "1004", "Select Users");
			Assert.Equal(new[] { "Users can't be added to this role because it has sub-roles." }, b.Messages);
			Assert.EndsWith("AccessRole.aspx", b.Url.Split('?')[0]);
		}

		[Fact]
		public void RemoveAUserFromARole()
		{
			var site = RoleTreeTests.Roles();
			// ann is also put in B so the test can show that removal touches only her A1 link.
			site.Sql("INSERT INTO RoleUser (RoleKey, UserKey) VALUES (1004, 2)");
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand").Node("Tree2", "Users_1002");
			b.Click("Delete", "RoleList|delete|2");
			Assert.Equal(new[] { "bob" }, b.Rows("RoleList").Select(r => r[0]));
			Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM RoleUser WHERE RoleKey = 1002 AND UserKey = 2"));
			// "11" means B keeps its one user and ann's account remains.
			Assert.Equal("11", site.Scalar("SELECT COUNT(*) FROM RoleUser WHERE RoleKey = 1004") + site.Scalar("SELECT COUNT(*) FROM AccessUser WHERE UserKey = 2"));
		}

		[Fact]
		public void NonAdministratorSelectsUsersOnlyInARoleTheyBelongTo()
		{
			var b = RoleTreeTests.AccessControl(RoleTreeTests.Roles(), "ann").Node("Tree2", "1001", "expand")
				.Node("Tree2", "1002", "expand").Node("Tree2", "1003", "expand");
			// ann belongs to A1 only, so she gets the Users menu on A1 but not on A2.
			Assert.Contains("Tree2|menu|Users_1002|0", b.Html);
			Assert.DoesNotContain("Tree2|menu|Users_1003", b.Html);
		}
	}
}
