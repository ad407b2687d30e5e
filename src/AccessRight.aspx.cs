using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.HITS;
using Welririx.Core;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Code-behind for AccessRight.aspx, the permission page RightApplet shows. Its control
	/// IDs are the ones that applet looks up.
	/// </summary>
	public class AccessRight1 : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.Button UpdateRight;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button CloseRight;		
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.EditBox roleName;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.EditBox ebLoVer;
		protected Welririx.UI.Web.Controls.UserControlContainer uccTree;
		protected Welririx.UI.Web.Controls.Button btnLoad;
		protected Welririx.UI.Web.Controls.NavigationBar nbAccess;
		protected Welririx.UI.Web.Controls.EditBox ebHiVer;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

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
			this.HeaderTitle = "Add Access Right";
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
