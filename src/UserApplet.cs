/*
 * Shows one user's record in the UserInfoPanel.aspx info viewer, along with the roles and licenses
 * assigned to that user, and handles edits, role removal and license assignment. m_ParentKey holds
 * the key of the user on screen. InitView sets it from the tree node, and LoadRolesAndLicences
 * replaces it whenever next or previous moves to another user. The state methods carry it between
 * calls so that later actions work on that user. The user, role-user and license components
 * registered in SetDefaultValues are fetched by id throughout.
 */
using System;
using System.Web;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Core.Data;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using Welririx.Core.Business;
using Welririx.Core.License;
using Welririx.Resources;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Contains the applet logic to enforce the User permissioning 
	/// </summary>
	public class UserApplet : InfoViewerApplet
	{
		private const string AccessUserList = "AccessUser";
		private const string RoleUsersList = "RoleUsers";
		private const string UserLicList = "UserLic";

		private string m_ParentKey;

		public Result InitView(string userNode)
		{
            Result res = Result.Success;

            string[] tokens;
            // Only the text before the first '_' is kept. For "42_X" the key is "42", which
            // InitialLoad later parses as an int.
            tokens = userNode.Split('_');

            m_ParentKey = tokens[0]; //Auth Code part of the node info is split by "_"
            string loc = this.PagePath + "/UserInfoPanel.aspx";
			res = InitInfoViewer(m_ParentKey, AccessUserList);
			if(res.IsSuccess)   //dont want to open window if it fails!
				res = OpenWindow(loc, 810, 636);

            return res;
		}

		protected override Result InitialLoad()
		{
			Result res = Result.Success;

			res = base.InitialLoad ();

			if(res.IsSuccess)
			{
				// The null check covers a page that has no "admin" checkbox. Where the checkbox
				// exists, whether it can be edited follows CurrentUser.RoleAdministrator.
				CheckBox adm = (CheckBox) this.FindControl("admin");
				if(adm != null)
					adm.DisabledCanEdit = CurrentUser.RoleAdministrator;

				IAccessUser user = (IAccessUser) CompList.GetByID(AccessUserList);
				int key = int.Parse(m_ParentKey);
				user.UserKey = key;
				res = user.LoadByKey();
				
				// Roles and licenses are loaded only after the user record loads, and their result
				// is combined into res with Result's + operator.
				if(res.IsSuccess)
					res+=LoadRolesAndLicences(key);
			}

			return res;
		}

		public override Result InfoNextButtonClicked(object val, bool windowClosed)
		{
			Result res = base.InfoNextButtonClicked (val, windowClosed);

			int UserKey = 0;
			// The navigation value is parsed as the user key. If it is not an integer, the lists
			// and m_ParentKey keep the previous user's data.
			if(int.TryParse(val.ToString() , out UserKey))
				res+=LoadRolesAndLicences(UserKey);

			return res;
			
		}

		public override Result InfoPreviousButtonClicked(object val, bool windowClosed)
		{
			Result res = base.InfoPreviousButtonClicked (val, windowClosed);

			int UserKey = 0;
			if(int.TryParse(val.ToString() , out UserKey))
				res+=LoadRolesAndLicences(UserKey);

			return res;
		}

		private Result LoadRolesAndLicences(int userKey)
		{
			Result res = Result.Success;

			// Keys below 1 return success without loading anything and without changing
			// m_ParentKey.
			if( userKey < 1 )
				return res;
			// Updating m_ParentKey here keeps AddLicenses, BackFromLicense and DeleteRoleUser
			// pointed at the user now on screen after next or previous.
			m_ParentKey = userKey.ToString();

			IRoleUserCollection roleUserColl = (IRoleUserCollection) CompList.GetByID(RoleUsersList);
			roleUserColl.User = userKey;
			res = roleUserColl.Load();

			IUserLicenseCollection licColl = (IUserLicenseCollection) CompList.GetByID(UserLicList);
			licColl.AccessUser = userKey;
			res+=licColl.Load();

			return res;
		}

        protected override String PageUrl { get { return this.PagePath + "/UserInfoPanel.aspx"; } }
        protected override Result SetDefaultValues()
        {
            Result res = base.SetDefaultValues();
            CompList.Add("Welririx.Core.AccessControl.AccessUser", AccessUserList);
            CompList.Add("Welririx.Core.AccessControl.RoleUserCollection", RoleUsersList);
            CompList.Add("Welririx.Core.License.UserLicenseCollection", UserLicList);

            return res;
        }
        protected override Result RetrieveStateSettings()
        {
            Result res = base.RetrieveStateSettings();

            m_ParentKey = (string)this.GetStateValue("PARENT_KEY");

            return res;
        }		
		protected override void SaveStateSettings(bool final) 
		{
			base.SaveStateSettings (final);

		    this.SaveStateValue("PARENT_KEY", m_ParentKey);

		}		
		protected override void CleanUpStateSettings() 
		{
			base.CleanUpStateSettings ();

		    this.ClearStateValue("PARENT_KEY");
		}

        public void UpdateAUser()
        {
            Result res = Result.Success;

            IAccessUser AccessUser = CompList.GetById<IAccessUser>(AccessUserList);

            IAccessUser user2 = NewComponent<IAccessUser>();
            user2.UserName = AccessUser.UserName;
            res = user2.LoadByID();
            // Another user is looked up by the edited name. If one is found with a different
            // UserKey, the name is taken, so a message is shown and nothing is saved. A
            // NoDataFound result, or a match on the same key, lets the update go ahead.
            if(!res.IsNoDataFound && user2.UserKey != AccessUser.UserKey)
            {
                // The message text comes from UserWizardApplet's localized strings.
                string lStr = LoadLocalString("DuplicateUserName", typeof(UserWizardApplet));
                OpenMessageBox(lStr);
                return;
            }

            res = AccessUser.Update();
            if(res.HasFailed)
            {
                OpenErrorBox(res);
                return;
            }

            // After a successful update, a CmdUpdateRecordSuccess command is queued on the page.
            res = Page.AddCommand(new CmdUpdateRecordSuccess());
        }


		public void ViewEmp()
		{
			IAccessUser AccessUser = (IAccessUser) CompList.GetByID(AccessUserList);
			// The employee viewer opens only when the employee id is longer than one character.
			if(AccessUser != null && AccessUser.Employee.EmployeeID.Length >1 )
				 CallChildApplet("Welririx.Resources.EmployeeViewerApplet", null, AccessUser.Employee.EmployeeID);
		}

		public void ViewSupervisor()
		{
            IAccessUser AccessUser = (IAccessUser)CompList.GetByID(AccessUserList);
			// The supervisor is read through an IEmployee cast, and its viewer opens only when the
			// supervisor's id passes both checks.
			if(AccessUser != null && ((IEmployee) AccessUser.Employee.Supervisor).EmployeeID.Length >1 &&
				((IEmployee) AccessUser.Employee.Supervisor).EmployeeID.CompareTo(" ") != 0 )
				CallChildApplet("Welririx.Resources.EmployeeViewerApplet", null, AccessUser.Employee.Supervisor.EmployeeID);
		}

		public Result AddLicenses()
		{
			Result res = Result.Success;
			
			// The license child applet receives the current user key and calls BackFromLicense
			// when it returns.
			res = CallChildApplet("Welririx.Core.AccessControl.LicensesToUserApplet", new EventDelegate(BackFromLicense), m_ParentKey);

			return res;
		}

		public Result BackFromLicense(params object[] obj)
		{
			Result res = Result.Success;

			IUserLicenseCollection licColl = (IUserLicenseCollection) CompList.GetByID(UserLicList);
			// The collection is cleared and then reloaded for the key in m_ParentKey. The licList
			// grid is refreshed only when that load succeeds.
			res = licColl.Clear();
			licColl.AccessUser = int.Parse(m_ParentKey);
			res = licColl.Load();

			//if got back into the applet, refresh the grid:
			if(res.IsSuccess)
			{
				GridState licGrid = (GridState) GetControlValue("licList");
				res = licGrid.Refresh(true);
			}

			return res;
		}
		public void BackToLic()
		{
            // The license applet opens only when the current user has that access right; otherwise
            // nothing happens.
            if (CurrentUser.HasAccess(1503))
                CallChildApplet("Welririx.Core.License.UserLicenseApplet");
		}

		public void DeleteRoleUser()
		{

			GridState roleGrid = (GridState) GetControlValue("roleInfo");
			// Only the first key in the grid's DeletedKeys is handled.
			string roleKey = (string) roleGrid.DeletedKeys[0];

            if (roleKey != null)
            {
                IAccessUser aUser = CurrentUser;
                
                // Get the Info role user object
                IRoleUser roleUser = (IRoleUser) NewComponent( "Welririx.Core.AccessControl.RoleUser", aUser);

                // Set the Access User property of roleuser
                Welririx.Core.AccessControl.IAccessUser user = (Welririx.Core.AccessControl.IAccessUser) NewComponent( "Welririx.Core.AccessControl.AccessUser", CurrentUser);
                // The RoleUser is identified by the pair of shown user (m_ParentKey) and deleted
                // role key, and it must load before it can be deleted.
                user.UserKey = Int32.Parse(m_ParentKey);
                roleUser.User = user;


                // Set the Access Role property of roleuser
                Welririx.Core.AccessControl.IAccessRole aRole = (Welririx.Core.AccessControl.IAccessRole) NewComponent( "Welririx.Core.AccessControl.AccessRole", CurrentUser);
                aRole.RoleKey = Int32.Parse(roleKey);
                roleUser.Role = aRole;

                Result res = roleUser.Load();
                // Deletion runs only when the row loaded and was found. The delete is committed on
                // success and rolled back on failure, and any failure is shown in a message box.
                if (res.IsSuccess && res != Result.NoDataFound)
                {
                    res = aUser.GetProvider().BeginTransaction();
                    if (res.IsSuccess)
                    {
                        res = roleUser.Delete();
                        if (res.IsSuccess)
                        {
                            res = CurrentUser.GetProvider().Commit();
                        }
                        else
                        {
                            CurrentUser.GetProvider().Rollback();
                        }
                        if (res.HasFailed)
                            OpenMessageBox(res.Description);
                    }
                    else
                    {
                        OpenMessageBox(res.Description);
                    }
                }
            }
		}

		public void CloseUserWin()
		{
			// Closes a regular view rather than a modal one, matching the OpenWindow call in
			// InitView.
			CloseView();
		}
	
	}
}
