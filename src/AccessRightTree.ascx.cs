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
	/// Abstract user control that hosts the rights tree. ASP.NET builds a concrete subclass from
	/// the ascx markup.
	/// </summary>
	public abstract class AccessRightTree : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.Tree RightsTree;
		private void Page_Load(object sender, System.EventArgs e)
		{
			}


		/// <summary>
		/// Handlers are wired before base.OnInit so the Load event reaches Page_Load.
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
