/*
 * Runs a user search that lists only the access users not yet assigned to a given role. InitView
 * builds a NOT IN filter from the role key and opens the search control. The key is kept in applet
 * state, so each later PerformSearch rebuilds the same filter. SetDefaultValues registers the two
 * components that the page items in GetMainBusObjPageCollection bind to the same control.
 */
using System;
using Welririx.Core.Business;
using Welririx.Core.ServerApplication;
using Welririx.Core;
using Welririx.Core.Data;
namespace Welririx.Core.AccessControl
{
    public class AddUserToRoleApplet : Welririx.Search.SearchApplet
    {
        /// <summary>
        /// Role whose members are left out of the results. It is saved to and restored from state
        /// under "roleKey", so it survives between requests.
        /// </summary>
        private int roleKey = 0;

        #region Main BusObjPageCollection
        public override Result GetMainBusObjPageCollection(out UI.Web.BusObjPageCollection BusObjColl)
        {
            BusObjColl = new UI.Web.BusObjPageCollection();
            // Both entries use the same control, and the third argument must match a component ID
            // added in SetDefaultValues.
            BusObjColl.Add(new UI.Web.BusObjPageItem("AccSelectUsers.ascx", "Welririx.Core.AccessControl.AddUserToRoleApplet", "AccessUser"));
            BusObjColl.Add(new UI.Web.BusObjPageItem("AccSelectUsers.ascx", "Welririx.Core.AccessControl.AddUserToRoleApplet", "RoleUsers"));
            return Result.Success;
        }
        #endregion Main BusObjPageCollection

        #region Public methods
        public Result InitView(int role)
        {
            Result i_Result = Result.Success;
            DBOperativeCollection ops = CreateUsersNotInRoleOps(role);
            i_Result = InitView(true, true, PagePath + "/AccSelectUsers.ascx", ops);
            roleKey = role;
            return i_Result;
        }

        /// <summary>
        /// Builds one filter: AccessUser.UserKey must not appear among the UserKey values of
        /// RoleUser rows whose RoleKey equals role. For role 5, users already linked to role 5 drop
        /// out and every other user remains.
        /// </summary>
        private DBOperativeCollection CreateUsersNotInRoleOps(int role)
        {
            DBOperativeCollection subQueryOps = new DBOperativeCollection();
            DBSubQuery roleUserSubQuery = new DBSubQuery();
            roleUserSubQuery.AddSelect(new IDOperativeByCommonID("Core.AccessControl", "RoleUser.User.UserKey"));
            roleUserSubQuery.AddWhere(new IDOperativeByCommonID("Core.AccessControl", "RoleUser.Role.RoleKey", ComparisonOperator.Equals, role));
            subQueryOps.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessUser.UserKey", ComparisonOperator.NotContainedIn, roleUserSubQuery));
            return subQueryOps;
        }

        protected override Result SetDefaultValues()
        {
            Result iResult = base.SetDefaultValues();

            if (iResult.IsSuccess)
            {
                CompList.Add("Welririx.Core.AccessControl.AccessUser", "AccessUser");
                CompList.Add("Welririx.Core.AccessControl.RoleUserCollection", "RoleUsers");
            }

            return iResult;
        }


        protected override Result RetrieveStateSettings()
        {
            Result iResult = base.RetrieveStateSettings();

            // Unboxes the value written by SaveStateSettings, so it must have been stored as an
            // int.
            roleKey = (int)GetStateValue("roleKey");

            return iResult;
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
            SaveStateValue("roleKey", roleKey);
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue("roleKey");
        }

        public override Result PerformSearch()
        {
            // The filter is rebuilt from the stored key and added to the base search's where
            // clause on each search.
            DBOperativeCollection searchOps = CreateUsersNotInRoleOps(this.roleKey);
            return base.PerformSearchAddingWhereOps(searchOps);
        }
        #endregion Public methods
    }
}
