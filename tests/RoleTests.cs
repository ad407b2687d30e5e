/*
 * Exercises role management in the AccessApplet tree ("Tree2") and its RoleList grid: creating,
 * opening, renaming, deleting, cloning permissions and comparing roles. Each test builds a fresh
 * Site from RoleTreeTests.Roles and drives the pages through chained Browser calls. It then checks
 * both the rendered page and the stored rows through site.Scalar. Tests that pass no user name
 * expect administrator behaviour, while "ann" gets the refusals.
 */
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
	public class RoleTests
	{
		/// <summary>
		/// Adds a permission tree to the role fixture: group Sales (11) sits under 999 and has a
		/// child Orders (12), items 10 and 11 sit in Orders, and item 12 sits in Sales. A1 (1002)
		/// holds rights 10 and 11 and A2 (1003) holds 12; the delete, clone and compare tests rely
		/// on this split.
		/// </summary>
		static Site RolesWithRights()
		{
			var site = RoleTreeTests.Roles();
			site.Sql(@"INSERT INTO AccessGroup (AccessGroupKey, AccessGroupName, ParentKey) VALUES (11,'Sales',999),(12,'Orders',11);
				INSERT INTO AccessItem (AccessId, AccessName, AccessGroupKey, GroupPermission) VALUES (10,'View orders',12,'N'),(11,'Edit orders',12,'N'),(12,'Reports',11,'N');
				INSERT INTO RoleRight (RoleKey, AccessId) VALUES (1002,10),(1002,11),(1003,12);");
			return site;
		}

		[Fact]
		public void CreateARoleAtTheTop()
		{
			var site = RoleTreeTests.Roles();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1004").Node("Tree2", "Root", "expand").Click("Create");
			// Only the page path is compared; anything after '?' is dropped before the suffix
			// check.
			Assert.EndsWith("RoleInfo.aspx", b.Url.Split('?')[0]);
			b.Set("RoleName", "C").Set("RoleDesc", "Role C").Click("Update");
			Assert.Contains(new[] { "C", "Role C" }, b.Rows("RoleList").Select(r => r.Take(2).ToArray()));
			// A ParentRoleKey of 999 is what places a role at the top, as the fixture's A and B
			// show.
			Assert.Equal("999", site.Scalar("SELECT ParentRoleKey FROM SubRole s JOIN AccessRole r ON r.RoleKey = s.RoleKey WHERE RoleName = 'C'"));

			// D is cancelled, so it must never reach the table; both the later Root children and
			// the count of 5 depend on that.
			b.Click("Create").Set("RoleName", "D").Click("Cancel");
			// Grid deletes are addressed as "RoleList|delete|" plus the role key, read back here
			// because C's key is assigned on insert.
			b.Click("Delete", "RoleList|delete|" + site.Scalar("SELECT RoleKey FROM AccessRole WHERE RoleName = 'C'"));
			Assert.Equal(new[] { "A", "B" }, b.Node("Tree2", "Root", "expand").Children("Root"));

			// ann has RoleAdministrator 'N', so top-level creation is refused; a count of 5 equals
			// the starting count, which proves C was deleted and nothing was added.
			b = RoleTreeTests.AccessControl(site, "ann").Click("Create");
			Assert.Equal(new[] { "Only a role administrator can create a role at the top of the tree." }, b.Messages);
			Assert.Equal("5", site.Scalar("SELECT COUNT(*) FROM AccessRole"));
		}

		[Fact]
		public void CreateARoleUnderARole()
		{
			var site = RoleTreeTests.Roles();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1004").Menu("Tree2", "1001", "Create Role");
			b.Set("RoleName", "A3").Click("Update");
			Assert.Equal(new[] { "A1", "A2", "A3" }, b.Rows("RoleList").Select(r => r[0]));
			// The SQL || operator returns "parent|key" in one scalar, so one query checks the
			// parent and also yields the key for the delete.
			string a3 = site.Scalar("SELECT s.ParentRoleKey || '|' || r.RoleKey FROM SubRole s JOIN AccessRole r ON r.RoleKey = s.RoleKey WHERE RoleName = 'A3'");
			Assert.StartsWith("1001|", a3);
			b.Click("Delete", "RoleList|delete|" + a3.Split('|')[1]);
			Assert.Equal(new[] { "A1", "A2" }, b.Node("Tree2", "1001", "expand").Children("1001"));

			// A1 already has users ann and bob, so it may not get sub-roles.
			b.Node("Tree2", "1002").Click("Create");
			Assert.Equal(new[] { "A sub-role can't be created under this role because it has users." }, b.Messages);
		}

		[Fact]
		public void OpenAndRenameARole()
		{
			var site = RoleTreeTests.Roles();
			var b = RoleTreeTests.AccessControl(site).Menu("Tree2", "1001", "Open Role");
			Assert.Contains("value=\"A\"", b.Html);
			Assert.Contains("value=\"Role A\"", b.Html);
			b.Set("RoleName", "Alpha").Click("Update");
			Assert.Equal(new[] { "Alpha", "B" }, b.Children("Root"));
			Assert.Equal("Alpha", site.Scalar("SELECT RoleName FROM AccessRole WHERE RoleKey = 1001"));
		}

		[Fact]
		public void DeleteARoleFromTheGridAndFromTheTree()
		{
			var site = RolesWithRights();
			// The node clicks end on A (1001), so the grid lists A's sub-roles and the row for A2
			// (1003) can be deleted from it.
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand").Node("Tree2", "Users_1002").Node("Tree2", "1001");
			b.Click("Delete", "RoleList|delete|1003");
			Assert.Equal(new[] { "A1" }, b.Children("1001"));
			Assert.Equal(new[] { "A1" }, b.Rows("RoleList").Select(r => r[0]));
			// Each count is "0", so "00" asserts that the role row and its right 12 are both gone.
			Assert.Equal("00", site.Scalar("SELECT COUNT(*) FROM AccessRole WHERE RoleKey = 1003") + site.Scalar("SELECT COUNT(*) FROM RoleRight WHERE RoleKey = 1003"));

			// "button2" deletes the selected tree node. Once A1 is gone, A has no sub-roles left
			// and shows its Users and Permissions pseudo-nodes instead.
			b.Node("Tree2", "1002").Click("Delete", "button2");
			Assert.Equal(new[] { "Users", "Permissions" }, b.Children("1001"));
			// Four zero counts cover the role row, its SubRole link, its user links and its
			// rights.
			Assert.Equal("0000", site.Scalar("SELECT COUNT(*) FROM AccessRole WHERE RoleKey = 1002") + site.Scalar("SELECT COUNT(*) FROM SubRole WHERE RoleKey = 1002")
				+ site.Scalar("SELECT COUNT(*) FROM RoleUser WHERE RoleKey = 1002") + site.Scalar("SELECT COUNT(*) FROM RoleRight WHERE RoleKey = 1002"));
			// Deleting a role unlinks ann and bob but keeps their AccessUser rows.
			Assert.Equal("2", site.Scalar("SELECT COUNT(*) FROM AccessUser WHERE UserKey IN (2, 3)"));
		}

		/// <summary>
		/// A role with sub-roles is refused both from the tree button and from its parent's grid,
		/// and Root and pseudo-nodes are refused too; the unchanged count of 5 shows none of these
		/// deleted anything.
		/// </summary>
		[Fact]
		public void DeletingARoleWithSubRolesOrAPseudoNodeIsRefused()
		{
			var site = RoleTreeTests.Roles();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001").Click("Delete", "button2");
			Assert.Equal(new[] { "This role has sub-roles; delete them first." }, b.Messages);
			b.Node("Tree2", "Root").Click("Delete", "RoleList|delete|1001");
			Assert.Equal(new[] { "This role has sub-roles; delete them first." }, b.Messages);
			b.Node("Tree2", "1004", "expand").Node("Tree2", "Users_1004").Click("Delete", "button2");
			Assert.Equal(new[] { "Root, Users, Permissions and Filters can't be deleted; select a role." }, b.Messages);
			b.Node("Tree2", "Root").Click("Delete", "button2");
			Assert.Equal(new[] { "Root, Users, Permissions and Filters can't be deleted; select a role." }, b.Messages);
			Assert.Equal("5", site.Scalar("SELECT COUNT(*) FROM AccessRole"));
		}

		[Fact]
		public void ClonePermissionsToAnExistingRole()
		{
			var site = RolesWithRights();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand")
				.Menu("Tree2", "Rights_1002", "Clone Permissions to Existing Role");
			// The Select button renders disabled until a target node is chosen, and the picker
			// tree offers the top-level roles.
			Assert.Contains("btnSelect|click\" disabled", b.Html);
			Assert.Equal(new[] { "A", "B" }, b.Children("Root"));
			b.Node("Tree2", "1004").Click("Select");
			Assert.EndsWith("AccessRole.aspx", b.Url.Split('?')[0]);
			// The ordered subquery makes group_concat's order fixed, so B must hold exactly rights
			// 10 and 11.
			Assert.Equal("10,11", site.Scalar("SELECT group_concat(AccessId) FROM (SELECT AccessId FROM RoleRight WHERE RoleKey = 1004 ORDER BY AccessId)"));

			// Closing the picker without selecting changes nothing, so B keeps its two rights.
			b.Menu("Tree2", "Rights_1002", "Clone Permissions to Existing Role").Click("Close");
			Assert.Equal("2", site.Scalar("SELECT COUNT(*) FROM RoleRight WHERE RoleKey = 1004"));
		}

		[Fact]
		public void ClonePermissionsToANewRole()
		{
			var site = RolesWithRights();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand")
				.Menu("Tree2", "Rights_1002", "Clone Permissions to New Role");
			// The new role is created at the top of the tree with A1's rights.
			b.Set("RoleName", "Copy").Click("Update");
			Assert.Contains("Copy", b.Children("Root"));
			Assert.Equal("10,11", site.Scalar("SELECT group_concat(AccessId) FROM (SELECT AccessId FROM RoleRight rr JOIN AccessRole r ON r.RoleKey = rr.RoleKey WHERE RoleName = 'Copy' ORDER BY AccessId)"));
		}

		[Fact]
		public void CompareTwoRoles()
		{
			var site = RolesWithRights();
			var b = RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002").Click("Compare");
			Assert.EndsWith("CompareAccessRoles.aspx", b.Url.Split('?')[0]);
			// The first list preselects the role Compare was started from, and 999 is not offered.
			Assert.Contains("<option value=\"1002\" selected>A1</option>", b.Html);
			Assert.DoesNotContain("value=\"999\"", b.Html);
			b.Set("role2DropDown", "1003").Click("Compare");
			Assert.Equal(new[] { "Access ID", "Group", "Permission", "A1", "A2" }, b.Headers("gdPermissions"));
			// Rows are the union of both roles' rights. The Group column joins the group chain
			// with "->", so item 10 in Orders (12) under Sales (11) shows "Sales->Orders", while
			// item 12 directly in Sales shows "Sales".
			Assert.Equal(new[] { "10|Sales->Orders|View orders|Yes|No", "11|Sales->Orders|Edit orders|Yes|No", "12|Sales|Reports|No|Yes" },
				b.Rows("gdPermissions").Select(r => string.Join("|", r)));

			// With the second role cleared, only A1's column and only its rights 10 and 11 remain.
			b.Set("role2DropDown", "").Click("Compare");
			Assert.Equal(new[] { "Access ID", "Group", "Permission", "A1" }, b.Headers("gdPermissions"));
			Assert.Equal(new[] { "10", "11" }, b.Rows("gdPermissions").Select(r => r[0]));
		}
	}
}
