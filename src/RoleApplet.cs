/*
 * Opens the RoleInfo.aspx modal window either to rename an existing role or to add a child role,
 * and then saves the edit in one provider transaction. InitView records the role node and the
 * mode, and UpdateARole reads them back in a later call, so the state methods carry both values
 * between calls. The AccessRole component registered under "aRole" in SetDefaultValues is the
 * shared object: InitView loads it in update mode, the page edits it, and UpdateARole adds it or
 * updates it.
 */
using System;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Contains the applet logic to enforce the Menu permissioning 
	/// </summary>
	public class RoleApplet : ChildVisualApplet
	{
        /// <summary>
        /// Component id used both to register the AccessRole component and to fetch it from
        /// CompList.
        /// </summary>
        private const string accessRoleList = "aRole";
        private const string ModelUpdate = "Update";

        private string roleNode;
        private string modelType;

        
        public Result InitView(string roleNode1, string model)
        {
            roleNode = roleNode1;
            modelType = model;

            string sTitle = "";
            string loc = this.PagePath + "/RoleInfo.aspx";

            // Equals is case-sensitive, so any mode other than exactly "Update" opens the
            // add-child window.
            if(model.Equals(ModelUpdate))    // Update the Role Name
            {
                IAccessRole AccessRole = (IAccessRole) CompList.GetByID(accessRoleList);

                // roleNode must hold a numeric role key here, because int.Parse throws on anything
                // else. When Load fails, the failed result is returned and no window opens.
                AccessRole.RoleKey = int.Parse(roleNode);
				Result res = AccessRole.Load();

				if(!res.IsSuccess)
					return res;
				
				Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sTitle, this, "UpdateRole");
				OpenModalWindow( loc, 600,256,  sTitle);
            }

            else				// Add a new child role
            {
				Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sTitle, this, "AddNewRole");
				OpenModalWindow( loc, 600,336, sTitle );
            }

                return Result.Success;
        }

		public override Result GetMainBusObjPageCollection(out Welririx.UI.Web.BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			BusObjColl.Add(new BusObjPageItem("RoleInfo.aspx", "Welririx.Core.AccessControl.RoleApplet", accessRoleList));
			return Result.Success;
		}
        protected override String PageUrl { get { return this.PagePath + "/RoleInfo.aspx"; } }
        protected override Result SetDefaultValues()
        {
            Result res = base.SetDefaultValues();
            // This registration is what lets CompList.GetByID("aRole") in InitView and UpdateARole
            // return the role component.
            CompList.Add("Welririx.Core.AccessControl.AccessRole", accessRoleList);
            return res;
        }
        protected override Result RetrieveStateSettings()
        {
            Result res = base.RetrieveStateSettings();

            // Restores the values written by SaveStateSettings. UpdateARole needs roleNode as the
            // parent key when it adds a child role.
            roleNode = (string)this.GetStateValue("roleNode");
            modelType = (string)this.GetStateValue("modelType");

            return res;
        }		
		protected override void SaveStateSettings(bool final) 
		{
			base.SaveStateSettings (final);

            this.SaveStateValue("roleNode", roleNode);
            this.SaveStateValue("modelType", modelType);
		}		
		protected override void CleanUpStateSettings() 
		{
			base.CleanUpStateSettings ();

            this.ClearStateValue("roleNode");
            this.ClearStateValue("modelType");
		}
        public void UpdateARole()
        {
            IAccessRole AccessRole;
            Result res = Result.Success;

            AccessRole = (IAccessRole)CompList.GetByID(accessRoleList);
            res = CurrentUser.GetProvider().BeginTransaction();
            if (res.IsSuccess)
            {
                // A RoleKey of 0 is treated as a new role. The role row is added first, and then a
                // SubRole links the role just added to the parent key parsed from roleNode.
                if (AccessRole.RoleKey == 0)
                { // Add new Role entry
                    res = AccessRole.Add();
                    if(res.IsSuccess)
                    {
                        Welririx.Core.AccessControl.ISubRole subRole = (Welririx.Core.AccessControl.ISubRole) NewComponent("Welririx.Core.AccessControl.SubRole", CurrentUser);
                        subRole.RoleParent.RoleKey = int.Parse(roleNode);
                        subRole.Role = AccessRole;
                        res = subRole.Add();
                    }
                }
                else
                {
                    res = AccessRole.Update();
                }
            }
            // The transaction is committed only when every step succeeded. Otherwise the rollback
            // discards its work, for example a role that was added before a failed SubRole add.
            if (res.IsSuccess)
            {
                res = CurrentUser.GetProvider().Commit();
            }
            else
            {
                CurrentUser.GetProvider().Rollback();
            }
            if (res.IsSuccess)
            {
                // The caller receives the parent node, the mode and the role key.
                CloseModalView(true, roleNode, modelType, AccessRole.RoleKey);
            }
            else
            {
                OpenMessageBox(res.Description);
            }
        }
        public void CloseRoleWin()
		{
			CloseModalView();
		}

	}
}
