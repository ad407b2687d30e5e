using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	///		Summary description for RightInfo1.
	/// </summary>
	public class RightInfo1 : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox AccessName;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button AddARight;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button CloseAccess;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.CheckBox CheckBox1;
		protected Welririx.UI.Web.Controls.EditBox ebLoVer;
		protected Welririx.UI.Web.Controls.EditBox ebHiVer;
		protected Welririx.UI.Web.Controls.Button button1;
	
		/// <summary>
		/// No load logic; the page content comes from the markup and the bound controls.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is wired before the base
		/// page raises Load.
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
            this.AccessName.TextChanged += new System.EventHandler(this.AccessName_TextChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Wired to the AccessName text box but does nothing, so text changes cause no server-side
		/// action.
		/// </summary>
		private void AccessName_TextChanged(object sender, System.EventArgs e)
		{
		}
	}
}
