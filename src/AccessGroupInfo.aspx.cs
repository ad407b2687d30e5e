using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.HITS;
using Welririx.Core;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Code-behind for the access group edit page. Its fields are filled from the markup by the
	/// designer, and AddAccessGroupApplet shows, hides and binds them by control ID.
	/// </summary>
	public class AccessGroupInfo : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox groupName;
		protected Welririx.UI.Web.Controls.CheckBox CkDisplay;
		protected Welririx.UI.Web.Controls.EditBox ebSource;
		protected Welririx.UI.Web.Controls.EditBox ebGroupKey;
		protected Welririx.UI.Web.Controls.EditBox ebLoVer;
		protected Welririx.UI.Web.Controls.EditBox ebHiVer;
		protected Welririx.UI.Web.Controls.EditBox ebLicenses;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;		

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so that Page_Load is already hooked when the
		/// base page starts its load cycle.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
