/*
 * Shows the permissions in which two chosen access roles differ. InitView stores an optional
 * preselected role key in state and opens the page in a window. InitialLoad fills both drop-downs
 * from the role list and preselects the first one. The compare button retitles and shows or hides
 * the two role columns, loads both roles, asks the first for its differences to the second and
 * adds the resulting pager to the grid state.
 */
using System;
using System.Data;
using System.Linq;

namespace Welririx.Core.AccessControl
{
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data.Paging;
	using Welririx.Core.ServerApplication;
	using Welririx.UI.Web.Controls;

	public class CompareAccessRolesApplet : UI.Web.VisualApplet
	{
		#region Constants
		private const string DifferencesGridId = "gdPermissions";
		private const string RelativePageUrl = "CompareAccessRoles.aspx";
		private const string Role1DropDownId = "role1DropDown";
		private const string Role2DropDownId = "role2DropDown";
		private const string SelectedRoleStateKey = "SelectedRole";
		#endregion

		#region Properties
		protected override string PageUrl
		{
			get
			{
				// Joins PagePath and the relative page name into one URL.
				return Core.Web.HttpUtility.UrlCombine(PagePath, CompareAccessRolesApplet.RelativePageUrl);
			}
		}
		#endregion

		#region Public methods

		public override Result InitView()
		{
			// Zero means no preselection, because InitialLoad applies only keys above zero.
			return this.InitView(0);
		}

		public Result InitView(int selectedRoleKey)
		{

			// Saved before the window opens, so InitialLoad on the new page can read it.
			this.SaveStateValue(SelectedRoleStateKey, selectedRoleKey);
			Result iResult = Result.Success;
			iResult = base.OpenWindow(this.PageUrl,1024,804);

			return iResult;
		}

		#endregion

		#region InitialLoad

		protected override Result InitialLoad()
		{
			Result r = Result.Success;

			IAccessRoleCollection roles = NewComponent<IAccessRoleCollection>();

			// Loads every role except the one with key 999, ordered by role name.
			r = roles.Load<IAccessRole>(role => role.RoleKey != 999, role => role.RoleName);

			if (r.IsSuccess)
			{
				DropDownBox role1DropDown = FindControl<DropDownBox>(Role1DropDownId);
				DropDownBox role2DropDown = FindControl<DropDownBox>(Role2DropDownId);

				PopulateRoleDropDown(role1DropDown, roles);
				PopulateRoleDropDown(role2DropDown, roles);

				int selectedRoleKey = this.GetStateValue<int>(SelectedRoleStateKey);
				if (selectedRoleKey > 0)
				{
					// Only the first drop-down is preselected; the second starts on the blank
					// entry.
					role1DropDown.SelectedValue = selectedRoleKey.ToString();
				}
			}

			return r;
		}

		#endregion

		#region Control events

		public Result compareButton_ClickRule()
		{
			Result r = Result.Success;

			GridState gridState = GetControlValContaining<GridState>(CompareAccessRolesApplet.DifferencesGridId);

			int role1Key = Core.Converter.CastToInt(this.GetControlValContaining<string>(CompareAccessRolesApplet.Role1DropDownId));
			int role2Key = Core.Converter.CastToInt(this.GetControlValContaining<string>(CompareAccessRolesApplet.Role2DropDownId));

			// GetRoleName asserts on the load result; an empty selection (key 0) finds no role,
			// which is no failure.
			this.RenameAndDisplayColumns(role1Key, role2Key);

			// GetRole ignores the load result, so a key with no role still yields a role object
			// carrying that key.
			IAccessRole role1 = GetRole(role1Key);
			IAccessRole role2 = GetRole(role2Key);

			DataTablePager dataPager;

			// Differences are asked of role1 against role2. On failure, no data is added to the
			// grid.
			r = role1.GetRoleDifferences(role2, out dataPager);
			if (r.IsSuccess)
			{
				r = gridState.AddData(dataPager);
			}

			return r;
		}

		#endregion

		#region Helper methods

		private IAccessRole GetRole(int roleKey)
		{
			IAccessRole role = NewComponent<IAccessRole>();
			role.RoleKey = roleKey;
			role.LoadByKey();
			return role;
		}

		private void PopulateRoleDropDown(DropDownBox roleDropDown, IAccessRoleCollection roles)
		{
			roleDropDown.Items.Clear();
			// A blank first item lets the drop-down start with no role selected.
			roleDropDown.Items.Add(new DropDownItem("", "", ""));
			foreach (IAccessRole role in roles)
			{
				// The item value is the role key as text, which compareButton_ClickRule converts
				// back to an int.
				roleDropDown.Items.Add(new DropDownItem(role.RoleName, role.RoleKey.ToString(), ""));
			}
		}

		private string GetRoleName(int roleKey)
		{
			IAccessRole role = NewComponent<IAccessRole>();
			role.RoleKey = roleKey;
			Result r = role.LoadByKey();
			r.Assert();
			return role.RoleName;
		}

		private void RenameAndDisplayColumns(int role1Key, int role2Key)
		{
			string role1Name = GetRoleName(role1Key);
			string role2Name = GetRoleName(role2Key);

			bool showInRole1 = false,
				 showInRole2 = false;

			// A role with a key above 1 shows its column under its name; keys 1 and below get a
			// generic title and a hidden column.
			if (role1Key > 1 && role2Key > 1)
			{
				RenameColumn("InRole1", role1Name);
				RenameColumn("InRole2", role2Name);
				showInRole1 = true;
				showInRole2 = true;
			}
			else if (role1Key > 1 && role2Key <= 1)
			{
				RenameColumn("InRole1", role1Name);
				RenameColumn("InRole2", "Role 2");
				showInRole1 = true;
			}
			else if (role1Key <= 1 && role2Key > 1)
			{
				RenameColumn("InRole1", "Role 1");
				RenameColumn("InRole2", role2Name);
				showInRole2 = true;
			}
			else if (role1Key <= 1 && role2Key <= 1)
			{
				RenameColumn("InRole1", "Role 1");
				RenameColumn("InRole2", "Role 2");
				showInRole1 = false;
				showInRole2 = false;
			}

			// Both calls pass the negation, because the helper's flag means hide. For example,
			// role1Key 4 and role2Key 0 hides only InRole2.
			ChangeColumnVisibility("InRole1", !showInRole1);
			ChangeColumnVisibility("InRole2", !showInRole2);
		}

		private void RenameColumn(string columnId, string newName)
		{
			 GridState gridState = GetControlValContaining<GridState>(CompareAccessRolesApplet.DifferencesGridId);
			 // SingleOrDefault expects at most one column with this ID. The title is set on the
			 // server-side column and also sent to the page as a command, and a failing AddCommand
			 // is asserted on.
			 GridColumn column = gridState.Columns.Cast<GridColumn>().Where(c => c.ID == columnId).SingleOrDefault();
			 column.DisplayName = newName;
			 Result r = this.Page.AddCommand(new CmdSetGridColumnTitle(CompareAccessRolesApplet.DifferencesGridId, columnId, newName));
			 r.Assert();
		}

		/// <summary>
		/// Sets the column's HideAlways to hide.
		/// </summary>
		private void ChangeColumnVisibility(string columnId, bool hide)
		{
			// Follows the same pattern as RenameColumn, setting HideAlways on the server-side
			// column and sending a visibility command to the page.
			GridState gridState = GetControlValContaining<GridState>(CompareAccessRolesApplet.DifferencesGridId);
			GridColumn column = gridState.Columns.Cast<GridColumn>().Where(c => c.ID == columnId).SingleOrDefault();
			column.HideAlways = hide;
			Result r = this.Page.AddCommand(new CmdChangeGridColumnVisibility(CompareAccessRolesApplet.DifferencesGridId, columnId, hide));
			r.Assert();
		}

		#endregion
	}
}
