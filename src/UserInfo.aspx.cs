using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	///		Summary description for UserInfo.
	/// </summary>
	public class UserInfo : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox Employee;
		protected Welririx.UI.Web.Controls.EditBox UserName;
		protected Welririx.UI.Web.Controls.EditBox AuthCode;
		protected Welririx.UI.Web.Controls.EditBox WindowsName;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button UpdateUser;
		protected Welririx.UI.Web.Controls.Button CancelUser;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.CheckBox admin;
		protected Welririx.UI.Web.Controls.EditBox ebConfirm;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the header title and the Load handler are
		/// set first.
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
            base.HeaderTitle = "User Information";
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
