/*
 * Runs the UserLookup.ascx user search and deletes users that are removed from the result grid.
 * When the active checkbox is ticked, results are limited to active users. BackFromUserInfo reruns
 * PerformSearch so the list is refreshed when a user view returns. The AccessUser component is
 * registered under "AccessUser" on setup and bound to the page.
 */
using System;
using System.Collections;
using System.Web;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Core.Data;
using Welririx.Search;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
    /// <summary>
    /// Contains the applet logic to enforce the User Lookup permissioning 
    /// </summary>
    public class UserLookupApplet : SearchApplet
    {
        protected const string bo_User = "User";

        private const string AccessUserList = "AccessUser";

        #region Main BusObjPageCollection
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();
            BusObjColl.Add(new BusObjPageItem("UserLookup.ascx", "Welririx.Core.AccessControl.UserLookupApplet", AccessUserList));
            return Result.Success;
        }
        #endregion
        public override Result InitView()
        {
            return base.InitView(false, PagePath + "/UserLookup.ascx");
        }
		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues ();
			if(res.IsSuccess)
			{
				// The component is registered only when the base setup succeeds.
				CompList.Add("Welririx.Core.AccessControl.AccessUser", AccessUserList);
			}
			return res;
		}
		
		public Result DeleteUserRule()  //handling the delete user
		{
			Result res = Result.Success;
			//Get userKey:
			int userKey = 0;
			// The grid is taken from the control that raised the event, and only its first deleted
			// key is used. int.Parse throws if that key is not numeric.
			GridState userGrid = (GridState) GetControlValue(VContext.SourceID);
			userKey = int.Parse((string) userGrid.DeletedKeys[0]);

			IAccessUser userToDelete = (IAccessUser) NewComponent("Welririx.Core.AccessControl.AccessUser", CurrentUser);
			userToDelete.UserKey = userKey;
			// Load and delete run inside the transaction begun on the user's provider. Success
			// commits and shows a confirmation. Failure rolls back and combines the rollback
			// result into res.
			userToDelete.GetProvider().BeginTransaction();

			res = userToDelete.LoadByKey();
			if(res.IsSuccess)
				res = userToDelete.Delete();

			if(res.IsSuccess)
			{
				res = userToDelete.CommitTransaction();
				if(res.IsSuccess)
					OpenMessageBox("User deleted successfully");
			}
			else
			{
				res += userToDelete.RollBackTransaction();
			}

			return res;
		}

		/// <summary>
		/// Scans the posted control values for the first key ending in "UsersList", since the
		/// grid's id may carry a prefix, and returns the first deleted key from that grid. It
		/// returns 0 when there is no such grid or no deleted keys.
		/// </summary>
		private int GetUserKey()
		{
			int userKey = 0;
			//get the key of the deleted user
            string grdComponentName = null;

            //find grid name
            IDictionaryEnumerator enumerator = VContext.ControlValues.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (((string)enumerator.Key).EndsWith("UsersList"))
                {
                    grdComponentName = (string)enumerator.Key;
                    break;
                }
            }

            if (grdComponentName != null)
            {
                GridState grdState = this.GetControlValue(grdComponentName) as GridState;
                if (grdState != null && grdState.DeletedKeys != null)
                {
                    userKey = Int32.Parse((string)grdState.DeletedKeys[0]);
                }
            }

			return userKey;
		}

        public override Result PerformSearch()  //This method overrides the default one so that no terminated users are shown in user lookup
        {
            DBOperativeCollection dbOpColl = new DBOperativeCollection();

            //show active users only if the active checkbox is checked
            System.Collections.IDictionaryEnumerator cbDictionary = VContext.ControlValues.GetEnumerator();
            while(cbDictionary.MoveNext())
            {
                string key = cbDictionary.Key.ToString();
                // IndexOf > 0 matches only keys where "cbActive" follows at least one character,
                // such as a prefixed control id. A key that starts with "cbActive" is skipped.
                if(key.IndexOf("cbActive")>0)
                {
                    // An unchecked box stops the scan with no filter added, so the default search
                    // runs.
                    if(!(bool) cbDictionary.Value) //if it is not checked, dont add any operatives
                        break;

                    //Show Active users only
                    //check if expire not set, or greater than today
                    DBOperativeCollection coll1 = new DBOperativeCollection(); //just for grouping
                    // The two conditions are grouped with OR, so a user is kept when ExpireDate is
                    // null or later than today. A null date or tomorrow passes; yesterday or today
                    // does not.
                    coll1.Add(new IDOperativeByCommonID("Resources", "Employee.ExpireDate", ComparisonOperator.IsNull, "null"));
                    coll1.Add(new IDOperativeByCommonID("Resources", "Employee.ExpireDate", ComparisonOperator.Greater, ServerApplication.GetDateToday()));
                    dbOpColl.Add(new IDOpNestCollection(coll1, Concatinator.OR
                         , Concatinator.None));

                    break;
                }
            }

            // With a filter, the search runs with the collection and true; otherwise the
            // unfiltered base search runs.
            if(dbOpColl.Count>0)
                return base.PerformSearch(dbOpColl, true);

            return base.PerformSearch();//otherwise, dont add anything    
        }

        public Result BackFromUserInfo(params object[] obj)
        {
            Result res = Result.Success;

            res = PerformSearch();

            return res;
        }
    }
}
