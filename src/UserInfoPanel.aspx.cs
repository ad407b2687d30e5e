/*
 * Declares the controls of the user info viewer page, which UserApplet fills and reads. Apart from
 * setting the header title, it has no logic of its own.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	///		Summary description for UserInfoPanel.
	/// </summary>
	public class UserInfoPanel : Welririx.UI.Web.Controls.InfoViewerPage
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox employeeId;
		protected Welririx.UI.Web.Controls.EditBox userName;
		protected Welririx.UI.Web.Controls.EditBox expireDay;
		protected Welririx.UI.Web.Controls.EditBox ntName;
		protected Welririx.UI.Web.Controls.EditBox firstName;
		protected Welririx.UI.Web.Controls.EditBox lastName;
		protected Welririx.UI.Web.Controls.EditBox department;
		/// <summary>
		/// UserApplet reads this grid by the id "roleInfo" to get the deleted role key.
		/// </summary>
		protected Welririx.UI.Web.Controls.Grid roleInfo;
		/// <summary>
		/// UserApplet refreshes this grid by the id "licList" after licenses are assigned.
		/// </summary>
		protected Welririx.UI.Web.Controls.Grid licList;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox2;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox3;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox4;
		protected Welririx.UI.Web.Controls.EditBox supervisor;
		protected Welririx.UI.Web.Controls.EditBox SuperName;
		protected Welririx.UI.Web.Controls.Button editUser;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button print;
		/// <summary>
		/// UserApplet finds this checkbox by the id "admin" and lets only role administrators edit
		/// it.
		/// </summary>
		protected Welririx.UI.Web.Controls.CheckBox admin;
		protected Welririx.UI.Web.Controls.EditBox Editbox1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the header title and the Load
			// handler are set before the base initialization runs.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			base.HeaderTitle = "User InfoViewer";
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
