using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core.Data;



namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Abstract user control for searching and picking users. Its search boxes and grid are bound
	/// from the markup.
	/// </summary>
	public abstract class AccSelectUsers : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.EditBox byDepartment;
		protected Welririx.UI.Web.Controls.EditBox BySection;
		protected Welririx.UI.Web.Controls.EditBox byState;
		protected Welririx.UI.Web.Controls.EditBox byCity;
		protected Welririx.UI.Web.Controls.EditBox byUserId;
		protected Welririx.UI.Web.Controls.EditBox bySupervisor;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.Button button4;
		protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
		protected Welririx.UI.Web.Controls.Grid UsersList;

		private void Page_Load(object sender, System.EventArgs e)
		{		
			
			
			}


		/// <summary>
		/// InitializeComponent must run before base.OnInit, so the Load handler is attached before
		/// the control's load phase.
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
