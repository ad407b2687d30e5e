using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System.Web.UI;

namespace Welririx.Core.AccessControl
{
	public class PasswordSettings : Welririx.UI.Web.Controls.Page
    {
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
        protected Welririx.UI.Web.Controls.Button button1;
        protected Welririx.UI.Web.Controls.Button button2;
        protected Welririx.UI.Web.Controls.Button button3;
        protected Welririx.UI.Web.Controls.CheckBox cbMixedCase;
        protected Welririx.UI.Web.Controls.CheckBox cbNumeric;
        protected Welririx.UI.Web.Controls.CheckBox cbSpecial;
        protected Welririx.UI.Web.Controls.EditBox ebLength;
        protected Welririx.UI.Web.Controls.EditBox ebHistory;
        protected Welririx.UI.Web.Controls.EditBox ebDays;
        protected Welririx.UI.Web.Controls.EditBox ebLogins;
        protected Welririx.UI.Web.Controls.GroupArea GroupArea1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent must run before base.OnInit so Page_Load is attached before the page
		/// lifecycle raises Load.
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
