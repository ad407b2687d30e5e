/*
 * Tests the permission tree on AccessRight.aspx, reached both from a role in the access control
 * applet and directly as RightApplet: ticking rights for a role, and creating, renaming and
 * deleting groups and permissions. Catalogue seeds a small group and item hierarchy on top of
 * RoleTreeTests.Roles, and Rights reads a role's stored AccessIds back as a sorted comma list so
 * whole sets can be compared. Tree nodes are addressed by group key, or by item id with the _accid
 * suffix for permissions.
 */
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
	public class PermissionTests
	{
		/// <summary>
		/// The tree's control name as used in field names and __ev values, e.g.
		/// uccTree_RightsTree$chk.
		/// </summary>
		const string Tree = "uccTree_RightsTree";

		/// <summary>Groups Sales (own item 20) holding Reports (13) and Orders (own item 21) with View (10) and Edit orders (11);
		/// a hidden group Secret with item 15. A1 holds View orders.</summary>
		static Site Catalogue()
		{
			var site = RoleTreeTests.Roles();
			// Groups with ParentKey 999 appear under the tree's Root; items with GroupPermission Y
			// stand for their group and show beside its name, as in Sales (20).
			site.Sql(@"INSERT INTO AccessGroup (AccessGroupKey, AccessGroupName, ParentKey, Display) VALUES (11,'Sales',999,'Y'),(12,'Orders',11,'Y'),(14,'Secret',999,'N');
				INSERT INTO AccessItem (AccessId, AccessName, AccessGroupKey, GroupPermission) VALUES (20,'Sales',11,'Y'),(21,'Orders',12,'Y'),(10,'View orders',12,'N'),(11,'Edit orders',12,'N'),(13,'Reports',11,'N'),(15,'Hidden',14,'N');
				INSERT INTO RoleRight (RoleKey, AccessId) VALUES (1002,10);");
			return site;
		}

		static string Rights(Site site, int role)
		{
			// Ordering inside the subquery gives lists such as "1,2,3,11,1503"; a role without
			// rights reads as an empty string through Scalar.
			return site.Scalar("SELECT group_concat(AccessId) FROM (SELECT AccessId FROM RoleRight WHERE RoleKey = " + role + " ORDER BY AccessId)");
		}

		static Browser RolePermissions(Site site)
		{
			// Opens the access control applet, expands the role nodes 1001 and 1002 and picks the
			// role's Specify Permissions menu entry.
			return RoleTreeTests.AccessControl(site).Node("Tree2", "1001", "expand").Node("Tree2", "1002", "expand")
				.Menu("Tree2", "Rights_1002", "Specify Permissions");
		}

		[Fact]
		public void SpecifyARolesPermissions()
		{
			var site = Catalogue();
			var b = RolePermissions(site);
			Assert.EndsWith("AccessRight.aspx", b.Url.Split('?')[0]);
			Assert.Contains("value=\"A1\"", b.Html);
			// Hidden Secret is left out here; groups show their own item id in brackets.
			Assert.Equal(new[] { "Sales (20)", "System (1)" }, b.Children("Root"));
			Assert.Contains("name=\"" + Tree + "$tri$11\"", b.Html);
			// Sales starts mixed, as A1 holds View orders but not the rest under it.
			Assert.Contains("<option value=\"mixed\" selected>", b.Html);
			b.Node(Tree, "11", "expand").Node(Tree, "12", "expand");
			// Child groups show as name (id) and items as name(id) without a space, listed by
			// name.
			Assert.Equal(new[] { "Orders (21)", "Reports(13)", "Sales(20)" }, b.Children("11"));
			Assert.Equal(new[] { "Edit orders(11)", "Orders(21)", "View orders(10)" }, b.Children("12"));
			Assert.Contains("value=\"10_accid\" checked", b.Html);

			b.Node(Tree, "1", "expand").Node(Tree, "2", "expand");
			// Ticks 11 and unticks 10 in the one chk list and sets System's tri-state selects by
			// hand; Update saves and returns to AccessRole.aspx.
			b.Tick(Tree + "$chk", true, "11_accid").Tick(Tree + "$chk", false, "10_accid").Set(Tree + "$tri$2", "on").Set(Tree + "$tri$1", "mixed")
				.Click("Update");
			Assert.EndsWith("AccessRole.aspx", b.Url.Split('?')[0]);
			// 10 is gone and 11 is stored.
			Assert.Equal("1,2,3,11,1503", Rights(site, 1002));

			b.Menu("Tree2", "Rights_1002", "Specify Permissions").Node(Tree, "11", "expand").Node(Tree, "12", "expand");
			Assert.Contains("value=\"11_accid\" checked", b.Html);
			Assert.DoesNotContain("value=\"10_accid\" checked", b.Html);
			// Close leaves without saving, so the tick of 10 is not stored.
			b.Tick(Tree + "$chk", true, "10_accid").Click("Close");
			Assert.Equal("1,2,3,11,1503", Rights(site, 1002));

			// The same page opens from the role's rights node too.
			b.Node("Tree2", "Rights_1002").Click("Specify permissions for this role");
			Assert.EndsWith("AccessRight.aspx", b.Url.Split('?')[0]);
			Assert.Contains("value=\"A1\"", b.Html);
			// After a rename round trip, setting Sales to on grants every item under it: 10, 11,
			// 13, 20 and 21.
			b.Node(Tree, "11", "expand").Menu(Tree, "12", "Rename Group").Set("groupName", "Orders2").Click("OK").Set(Tree + "$tri$11", "on").Click("Update");
			Assert.Equal("1,2,3,10,11,13,20,21,1503", Rights(site, 1002));
		}

		[Fact]
		public void CatalogueShowsHiddenGroupsAndSavesNothing()
		{
			var site = Catalogue();
			var b = site.Open("RightApplet");
			// The catalogue shows the hidden group Secret and no loading controls.
			Assert.Equal(new[] { "Sales (20)", "Secret", "System (1)" }, b.Children("Root"));
			Assert.DoesNotContain("btnLoad", b.Html);
			Assert.DoesNotContain("ebLoVer", b.Html);
			b.Node(Tree, "14", "expand").Tick(Tree + "$chk", true, "15_accid").Click("Update");
			// Update from the catalogue stores no role rights.
			Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM RoleRight WHERE AccessId = 15"));
		}

		[Fact]
		public void AddRenameAndDeleteAGroup()
		{
			var site = Catalogue();
			var b = site.Open("RightApplet").Menu(Tree, "Root", "Create Access Group");
			Assert.EndsWith("AccessGroupInfo.aspx", b.Url.Split('?')[0]);
			b.Click("OK");
			// An empty name is refused.
			Assert.Equal("A value is required.", b.Validation("groupName"));
			b.Set("groupName", "Billing").Click("OK");
			Assert.Contains("Billing (100000)", b.Children("Root"));
			// In a fresh database the new group gets key 100000 under Root, with its own item of
			// the same id.
			Assert.Equal("Billing|999|Y", site.Scalar("SELECT g.AccessGroupName || '|' || g.ParentKey || '|' || i.GroupPermission FROM AccessGroup g JOIN AccessItem i ON i.AccessGroupKey = g.AccessGroupKey WHERE g.AccessGroupKey = 100000"));

			b.Menu(Tree, "Root", "Create Access Group").Set("groupName", "Billing").Click("OK");
			// Names are unique per parent; an unknown source key is refused with a message.
			Assert.Equal("This parent already has a group with that name.", b.Validation("groupName"));
			b.Set("groupName", "Copy").Set("ebSource", "77777").Click("OK");
			Assert.Equal(new[] { "Invalid Source Group Key." }, b.Messages);
			b.Set("ebSource", "12").Click("OK");
			// A valid source gives a virtual group holding copies of the source's plain items.
			Assert.Equal("Copy|Y|12|Edit orders,View orders", site.Scalar("SELECT g.AccessGroupName || '|' || g.IsVirtual || '|' || g.SourceGroupKey || '|' || (SELECT group_concat(AccessName) FROM (SELECT AccessName FROM AccessItem WHERE AccessGroupKey = g.AccessGroupKey AND GroupPermission = 'N' ORDER BY AccessName)) FROM AccessGroup g WHERE AccessGroupName = 'Copy'"));

			b.Menu(Tree, "100000", "Rename Group");
			// A second session opening the create page in between must not disturb this browser's
			// rename form.
			site.Open("RightApplet").Menu(Tree, "Root", "Create Access Group");
			b.Set("groupName", "Invoices").Click("OK");
			Assert.Contains("Invoices (100000)", b.Children("Root"));
			Assert.Equal("Invoices", site.Scalar("SELECT AccessName FROM AccessItem WHERE AccessId = 100000"));
			b.Menu(Tree, "100000", "Rename Group").Set("groupName", "Copy").Click("OK");
			Assert.Equal("This parent already has a group with that name.", b.Validation("groupName"));
			b.Click("Cancel").Menu(Tree, "1", "Rename Group");
			// The System group's name box is disabled and OK just returns to the tree.
			Assert.Contains("name=\"groupName\" id=\"groupName\" value=\"System\" disabled", b.Html);
			b.Click("OK");
			Assert.EndsWith("AccessRight.aspx", b.Url.Split('?')[0]);

			Assert.DoesNotContain(Tree + "|menu|11|3", b.Html);
			b.Menu(Tree, "100000", "Create Access Group").Set("groupName", "Sub").Click("OK").Node(Tree, "100000", "expand");
			b.Menu(Tree, "100000", "Delete Group");
			// A group with child groups is refused; once its child is gone, the group and its own
			// item are both removed.
			Assert.Equal(new[] { "This group has child groups; delete them first." }, b.Messages);
			b.Menu(Tree, "100002", "Delete Group").Menu(Tree, "100000", "Delete Group");
			Assert.DoesNotContain("Invoices (100000)", b.Children("Root"));
			Assert.Equal("00", site.Scalar("SELECT COUNT(*) FROM AccessGroup WHERE AccessGroupKey = 100000") + site.Scalar("SELECT COUNT(*) FROM AccessItem WHERE AccessGroupKey = 100000"));
		}

		[Fact]
		public void AddRenameAndDeleteAPermission()
		{
			var site = Catalogue();
			var b = site.Open("RightApplet").Menu(Tree, "11", "Create Permission");
			Assert.EndsWith("RightInfo.aspx", b.Url.Split('?')[0]);
			b.Set("AccessName", "Forecasts").Click("OK").Node(Tree, "11", "expand");
			// The new permission takes the next free id and sits among its group's children by
			// name.
			Assert.Equal(new[] { "Forecasts(100000)", "Orders (21)", "Reports(13)", "Sales(20)" }, b.Children("11"));
			b.Menu(Tree, "11", "Create Permission").Set("AccessName", "Reports").Click("OK");
			// Permission names are unique within a group, on create and on rename.
			Assert.Equal("This group already has a permission with that name.", b.Validation("AccessName"));
			b.Click("Cancel");

			b.Menu(Tree, "100000_accid", "Rename Permission").Set("AccessName", "Plans").Click("OK");
			Assert.Contains("Plans(100000)", b.Children("11"));
			Assert.DoesNotContain("Forecasts(100000)", b.Children("11"));
			b.Menu(Tree, "100000_accid", "Rename Permission").Set("AccessName", "Reports").Click("OK");
			Assert.Equal("This group already has a permission with that name.", b.Validation("AccessName"));
			b.Click("Cancel").Menu(Tree, "13_accid", "Rename Permission");
			// Reports (13) shows a disabled name box, and OK only returns to the tree.
			Assert.Contains("value=\"Reports\" disabled", b.Html);
			b.Click("OK");
			Assert.EndsWith("AccessRight.aspx", b.Url.Split('?')[0]);

			Assert.DoesNotContain(Tree + "|menu|13_accid|1", b.Html);
			b.Menu(Tree, "100000_accid", "Delete Permission");
			Assert.DoesNotContain("Plans(100000)", b.Children("11"));
			// Deleting removes the item row.
			Assert.Equal("0", site.Scalar("SELECT COUNT(*) FROM AccessItem WHERE AccessId = 100000"));
		}

		[Fact]
		public void LicencePopupOffersNoLicenceAndKeepsTheField()
		{
			var b = Catalogue().Open("RightApplet").Menu(Tree, "Root", "Create Access Group");
			// The typed value is posted with the popup event, so it survives the trip to
			// LicensePopup.aspx.
			b.Set("ebLicenses", "HR").Press("__ev", "ebLicenses|popup");
			Assert.EndsWith("LicensePopup.aspx", b.Url.Split('?')[0]);
			// The grid lists no licences.
			Assert.Empty(b.Rows("lics"));
			b.Click("OK");
			Assert.EndsWith("AccessGroupInfo.aspx", b.Url.Split('?')[0]);
			// OK returns with the field still holding HR.
			Assert.Contains("name=\"ebLicenses\" id=\"ebLicenses\" value=\"HR\"", b.Html);
		}
	}
}
