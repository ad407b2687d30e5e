/*
 * Provides the shared role fixture and the AccessApplet opener that every role test class uses.
 * Its own tests check browsing the role tree, the Filters pseudo-node, and the read-only view for
 * non-administrators. Roles writes its rows through Site.Sql, and AccessControl opens the applet
 * as the given user.
 */
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
	public class RoleTreeTests
	{
		/// <summary>Roles A (sub-roles A1, A2) and B under Root; A1 holds ann and bob; B has an enabled and a disabled filter.</summary>
		internal static Site Roles(bool filtersEnabled = false)
		{
			// filtersEnabled goes into the Site constructor, and a role shows the Filters node
			// only when it is set.
			var site = new Site(filtersEnabled);
			// Key 999 is the parent of the top roles A and B. ann (2) and bob (3) have
			// RoleAdministrator 'N', and of B's two filters only "Own region" is 'Y'.
			site.Sql(@"INSERT INTO AccessRole (RoleKey, RoleName, RoleDescription) VALUES (1001,'A','Role A'),(1002,'A1','Role A1'),(1003,'A2','Role A2'),(1004,'B','Role B');
				INSERT INTO SubRole (RoleKey, ParentRoleKey) VALUES (1001,999),(1002,1001),(1003,1001),(1004,999);
				INSERT INTO Employee (EmployeeID, FirstName, LastName, Department) VALUES ('E1','Ann','Archer','Sales'),('E2','Bob','Baker','Sales');
				INSERT INTO AccessUser (UserKey, UserName, EmployeeID, RoleAdministrator) VALUES (2,'ann','E1','N'),(3,'bob','E2','N');
				INSERT INTO RoleUser (RoleKey, UserKey) VALUES (1002,2),(1002,3);
				INSERT INTO RoleBasedTableFilter (RoleBasedTableFilterKey, Name, Description, Enabled, TableName) VALUES (1,'Own region','Rows of the region','Y','Resources.Employee'),(2,'Old filter','Retired','N','Resources.Employee');
				INSERT INTO RoleBasedTableFilterRole (AccessRole, RoleBasedTableFilterKey) VALUES (1004,1),(1004,2);");
			return site;
		}

		/// <summary>
		/// With no user name the tests expect administrator menus and delete links; with "ann" they
		/// expect none.
		/// </summary>
		internal static Browser AccessControl(Site site, string user = null) { return site.Open("AccessApplet", user); }

		[Fact]
		public void BrowseTheRoleTree()
		{
			var b = AccessControl(Roles());
			Assert.Equal(new[] { "A", "B" }, b.Children("Root"));
			Assert.Equal(new[] { "Role Name", "Description" }, b.Headers("RoleList").Take(2));
			Assert.Equal(new[] { "A", "B" }, b.Rows("RoleList").Select(r => r[0]));

			// Expanding lists the children, and the plain Node call then selects A, which loads
			// its sub-roles into RoleList and renders GroupBox2; GroupBox2 is absent again on
			// Root.
			b.Node("Tree2", "1001", "expand");
			Assert.Equal(new[] { "A1", "A2" }, b.Children("1001"));
			b.Node("Tree2", "1001");
			Assert.Equal(new[] { "A1", "A2" }, b.Rows("RoleList").Select(r => r[0]));
			Assert.Contains("id=\"GroupBox2\"", b.Html);
			b.Node("Tree2", "Root");
			Assert.DoesNotContain("id=\"GroupBox2\"", b.Html);

			// A1 has no sub-roles, so it expands to pseudo-nodes keyed "Users_" and "Rights_" plus
			// the role key.
			b.Node("Tree2", "1002", "expand");
			Assert.Equal(new[] { "Users", "Permissions" }, b.Children("1002"));
			b.Node("Tree2", "Users_1002");
			Assert.Equal(new[] { "User Name", "First Name", "Last Name" }, b.Headers("RoleList").Take(3));
			Assert.Equal(new[] { "ann Ann Archer", "bob Bob Baker" }, b.Rows("RoleList").Select(r => string.Join(" ", r.Take(3))));
			b.Node("Tree2", "Rights_1002");
			// A1 has no rights, so the Permissions node yields one prompt row.
			Assert.Equal("Specify permissions for this role", b.Rows("RoleList").Single()[1]);

			b.Click("Home");
			Assert.EndsWith("/Default.aspx", b.Url);
		}

		[Fact]
		public void FiltersNodeListsEnabledFiltersOnlyWhenFiltersAreOn()
		{
			// Built with filters on, B gains a Filters node listing only the enabled filter with
			// its table and description; built without them, the node is absent.
			var b = AccessControl(Roles(filtersEnabled: true));
			b.Node("Tree2", "1004", "expand");
			Assert.Equal(new[] { "Users", "Permissions", "Filters" }, b.Children("1004"));
			b.Node("Tree2", "Filters_1004");
			Assert.Equal(new[] { "Own region", "Resources.Employee", "Rows of the region" }, b.Rows("RoleList").Single());

			b = AccessControl(Roles());
			b.Node("Tree2", "1004", "expand");
			Assert.Equal(new[] { "Users", "Permissions" }, b.Children("1004"));
		}

		[Fact]
		public void NonAdministratorGetsNoMenusAndAReadOnlyGrid()
		{
			// ann is not a role administrator, so neither the top view nor A's view renders
			// context menus or grid delete links.
			var b = AccessControl(Roles(), "ann");
			Assert.DoesNotContain("|menu|", b.Html);
			Assert.DoesNotContain("RoleList|delete", b.Html);
			b.Node("Tree2", "1001", "expand").Node("Tree2", "1001");
			Assert.DoesNotContain("|menu|1002", b.Html);
			Assert.DoesNotContain("RoleList|delete", b.Html);
		}
	}
}
