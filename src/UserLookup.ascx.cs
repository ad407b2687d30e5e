/*
 * Declares the search fields, the search layout and the UsersList grid of the user lookup control,
 * which UserLookupApplet uses as its search page. The class holds no logic of its own.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Core.AccessControl
{
    /// <summary>
    ///		Summary description for UserLookup.
    /// </summary>
    public abstract class UserLookup : System.Web.UI.UserControl
    {
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        protected Welririx.UI.Web.Controls.Button button1;
        protected Welririx.UI.Web.Controls.Button button2;
        protected Welririx.UI.Web.Controls.Button button3;
        protected Welririx.UI.Web.Controls.Button button4;
        protected Welririx.UI.Web.Controls.Button button5;
        protected Welririx.UI.Web.Controls.EditBox SearchByDepartment;
        protected Welririx.UI.Web.Controls.EditBox SearchBySection;
        protected Welririx.UI.Web.Controls.EditBox SearchByLastName;
        protected Welririx.UI.Web.Controls.EditBox SearchByFirstName;
        protected Welririx.UI.Web.Controls.EditBox SearchBySupervisor;
        protected Welririx.UI.Web.Controls.EditBox SearchByUserId;
        protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
        protected Welririx.UI.Web.Controls.EditBox SearchByEmployeeID;
        /// <summary>
        /// UserLookupApplet finds this grid by a control key ending in "UsersList" to read the
        /// deleted user key.
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid UsersList;
    
        /// <summary>
        /// Both this method and Page_Load are empty.
        /// </summary>
        private void InitializeComponent()
        {    
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
        }
    }
}
