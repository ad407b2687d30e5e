using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.Core.ServerApplication;
namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Code-behind for the password page; the applet enables, fills and validates the fields
	/// declared here.
	/// </summary>
	public class ChangePassword : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Label Label2;
		protected Welririx.UI.Web.Controls.EditBox ebUserName;
		protected Welririx.UI.Web.Controls.EditBox ebCurrentUserId;
		protected Welririx.UI.Web.Controls.EditBox ebPassword;
		protected Welririx.UI.Web.Controls.EditBox ebConfirm;
		protected Welririx.UI.Web.Controls.EditBox ebCurrentUserPassword;
		protected Welririx.UI.Web.Controls.CheckBox cbClearPassword;
        protected Welririx.UI.Web.Controls.CheckBox cbRequireChange;
		protected Welririx.UI.Web.Controls.Label Label1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent must run before base.OnInit so that Page_Load is wired up before the
		/// base class raises the page's later events.
		/// </summary>
		protected override void OnInit(EventArgs e)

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
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
