/*
 * Declares the server controls of an access control page, sets its header title to "Access
 * Control" during init and attaches an empty Load handler, so all behaviour comes from the base
 * Page.
 */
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
	public class AccessMain_ : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// ASP.NET fills these protected fields from markup controls with matching IDs, so renaming
		/// a field without its markup ID leaves it null.
		/// </summary>
		protected Welririx.UI.Web.Controls.Grid RoleList;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button Home;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.Button button4;
		protected Welririx.UI.Web.Controls.Button button5;
		protected Welririx.UI.Web.Controls.Button button6;
		protected Welririx.UI.Web.Controls.MenuCommand menuCommand1;
		protected Welririx.UI.Web.Controls.Button button7;
		protected Welririx.UI.Web.Controls.Splitter Splitter1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox2;
		protected Welririx.UI.Web.Controls.Tree Tree2;

		/// <summary>
		/// Attached in InitializeComponent; does nothing on first load or on postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			}


		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so the title and the Load handler are set before base
			// init work and before Load fires.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HeaderTitle = "Access Control";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Only forwards to the base Page.
			base.OnPreRender (e);
		}

	}
}
