using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;


namespace Welririx.Core.AccessControl
{
	/// <summary>
	///		Summary description for RoleInfo1.
	/// </summary>
	public class RoleInfo1 : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox RoleName;
		protected Welririx.UI.Web.Controls.EditBox RoleDesc;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button UpdateRole;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button CloseRoleWin;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the header settings and the Load handler
		/// are in place first.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            base.HasMenu = false;
            base.HeaderTitle = "Role Information";
            this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

	}
}
