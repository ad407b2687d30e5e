/*
 * Declares the controls of the role comparison page: two role drop-downs, a compare button and a
 * permissions grid. The applet retitles and hides the grid's InRole1 and InRole2 columns by these
 * IDs.
 */
namespace Welririx.Core.AccessControl
{
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	public class CompareAccessRoles : Welririx.UI.Web.Controls.Page {
		protected System.Web.UI.HtmlControls.HtmlForm AccessMain;
		protected Welririx.UI.Web.Controls.NavigationBar navigationBar;
		protected Welririx.UI.Web.Controls.DropDownBox role1DropDown;
		protected Welririx.UI.Web.Controls.DropDownBox role2DropDown;
		protected Welririx.UI.Web.Controls.Button compareButton;
		/// <summary>
		/// Its control ID, gdPermissions, is the one the applet reads grid state from.
		/// </summary>
		protected Welririx.UI.Web.Controls.Grid gdPermissions;

		protected Welririx.UI.Web.Controls.GridColumn AccessId;
		protected Welririx.UI.Web.Controls.GridColumn ParentGroupPath;
		protected Welririx.UI.Web.Controls.GridColumn Permission;
		protected Welririx.UI.Web.Controls.GridColumn InRole1;
		protected Welririx.UI.Web.Controls.GridColumn InRole2;
	}
}
