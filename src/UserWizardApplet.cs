using System;
using System.Collections;
using Welririx.Core.ServerApplication;
using Welririx.Core.License;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Runs a three-page wizard for creating a user. UserInfo.aspx collects the user's details and
	/// password, UserToRoles.aspx picks roles in a tree, and UserToLicenses.aspx assigns licenses
	/// and writes everything in one transaction. The current step and the user key travel in
	/// m_Info, which is saved to state under PARENT_KEY and read back on each request. The password
	/// waits in state under PASSWORD until the final save.
	/// </summary>
	public class UserWizardApplet : VisualApplet
	{
		/// <summary>
		/// Starts at the user-info page in AddUser mode with user key "0". ListAllRoles treats a
		/// key that is not positive as a new user and loads no existing role assignments.
		/// </summary>
		public override Result InitView()
		{
			m_Info[0] = "AddUser";
			m_Info[1] = "0";
			return SetViewPage(PagePath + "/UserInfo.aspx");
		}

		protected override string PageUrl
		{
			get {return PagePath + "/UserInfo.aspx";}
		}

		/// <summary>
		/// Registers the components the pages bind to: "AccessUser" is the user being built, and
		/// "RoleUsers" holds the roles that SaveUserRoles collects and SaveUserLics writes.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			CompList.Add("Welririx.Core.AccessControl.AccessUser", "AccessUser");
			CompList.Add("Welririx.Core.AccessControl.RoleUserCollection", "RoleUsers");
			return result;
		}

		protected override Result RetrieveStateSettings()
		{
			Result result = base.RetrieveStateSettings();
			// Replaces the initial two-element array with the saved one, so InitialLoad's reads of
			// m_Info[0] depend on SaveStateSettings having stored it on an earlier request.
			m_Info = (string[])GetStateValue("PARENT_KEY");
			return result;
		}

		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
			SaveStateValue("PARENT_KEY", m_Info);
		}

		protected override void CleanUpStateSettings()
		{
			// Drops the wizard's own keys, including the pending password saved by UpdateAUser,
			// before the base cleanup runs.
			ClearStateValue("PARENT_KEY");
			ClearStateValue("PASSWORD");
			base.CleanUpStateSettings();
		}

		public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl) 
		{
			BusObjColl = new BusObjPageCollection();
			// The same "AccessUser" business object backs all three wizard pages.
			BusObjColl.Add(new BusObjPageItem("UserInfo.aspx", "Welririx.Core.AccessControl.UserWizardApplet", "AccessUser"));
			BusObjColl.Add(new BusObjPageItem("UserToRoles.aspx", "Welririx.Core.AccessControl.UserWizardApplet", "AccessUser"));
			BusObjColl.Add(new BusObjPageItem("UserToLicenses.aspx", "Welririx.Core.AccessControl.UserWizardApplet", "AccessUser"));
			return Result.Success;
		}

		/// <summary>
		/// Prepares the page for the step named in m_Info[0]. The SignRoles step has no branch here
		/// because ListAllRoles fills the tree. If state cannot be restored, the localized
		/// "LostStatus" message is shown and the failed result is returned.
		/// </summary>
		protected override Result InitialLoad()
		{
			IAccessUser AccessUser = (IAccessUser)CompList.GetByID("AccessUser");
			Result result = RetrieveStateSettings();

			if (result.IsSuccess)
			{
				if (m_Info[0].Equals("AddUser"))
				{
					if (CurrentUser.RoleAdministrator == false) 
					{
						EnableControl("admin", false);
					}

					// An employee ID of "1" is cleared so that the field shows empty.
					if (AccessUser.Employee.EmployeeID == "1")
					{
						AccessUser.Employee.EmployeeID = "";
					}
				}
				else if (m_Info[0].Equals("SignLic"))
				{
					// Builds one row per license the current user can assign, with free = total
					// minus used. For example, NumberLicense 10 with 3 in use gives 7 free. The
					// int key in column 4 and the free count in column 3 are read back by
					// SaveUserLics. A license whose usage count fails to load gets no row.
					Welririx.UI.Web.Controls.Grid LicList = (Welririx.UI.Web.Controls.Grid) FindControl("LicensesList");
					System.Data.DataTable dt = new System.Data.DataTable();
					dt.Columns.Add("licName");
					dt.Columns.Add("licNumber");
					dt.Columns.Add("licUsed");
					dt.Columns.Add("licFree");
					dt.Columns.Add("licKey", typeof(int));
					Hashtable myHash = CurrentUser.GetUserLicList();
					
					foreach (DictionaryEntry myEntry in myHash)
					{
						int licKey = (int)myEntry.Key;
						ILicenseStructure license = (ILicenseStructure)myEntry.Value;
						int licNumber = license.NumberLicense;
						string licName = license.LicenseName;
						IUserLicenseCollection UserLicColl = (IUserLicenseCollection)NewComponent("Welririx.Core.License.UserLicenseCollection", CurrentUser);
						int number = 0;
						int free = 0;
						Result numberResult = UserLicColl.NumberOfaUserLicense(UserLicColl.GetProvider(), licKey, ref number);
						if (numberResult.IsSuccess)
						{
							free = licNumber - number;
							dt.Rows.Add(new  object[] {licName, licNumber.ToString(), number.ToString(), free.ToString(), licKey});
							LicList.AddData(dt);
						}
					}
				}	
			}
			else
			{
				string strMsg = "";
				Strings.LoadLocalString(ref strMsg, this, "LostStatus");
				OpenMessageBox(strMsg);
			}
			return result;
		}

		public Result VerifyEmployeeId()
		{
			Result result = Result.Success;
			string strMsg = "";
			IAccessUser AccessUser = (IAccessUser)CompList.GetByID("AccessUser");
			// Only a successful load with the NoDataFound code shows the localized "EmployeeID"
			// message on "Employee". In that case the result of setting the message is what gets
			// returned.
			result = AccessUser.Employee.Load();

			if (result.IsSuccess && result.Code == Result.NoDataFound.Code)
			{
				Strings.LoadLocalString(ref strMsg, this, "EmployeeID");
				result = SetValidationMessage("Employee", strMsg);
			}
            return result;
		}

		/// <summary>
		/// Handles the user-info submit. The password must match its confirmation and then pass the
		/// complexity check. After that the password is parked in state, the user key goes to
		/// m_Info[1], and the roles page opens only if no user with the same name exists yet.
		/// </summary>
		public Result UpdateAUser()
		{
			Result result = Result.Success;
			if (ValidatePageControls())
			{
				string strMsg = "";
				IAccessUser AccessUser = (IAccessUser)CompList.GetByID("AccessUser");
				string strAuthCode = (string)GetControlValue("AuthCode");
				string strAuthCodeConfirm = (string)GetControlValue("ebConfirm");// get the confirm password.
				
				if (strAuthCode != strAuthCodeConfirm)
				{
					Strings.LoadLocalString(ref strMsg, this, "ConfirmPassword");
					// On a mismatch the result stays Success, so the page stays open with a
					// message on the confirmation field.
					Page.AddCommand(new CmdSetValidationMsg("ebConfirm", strMsg));
				}
				else 
				{				
					result = AccessUser.ValidatePasswordComplexity(strAuthCode);
					if (result.IsSuccess)
					{							
						// The password is held in state instead of being set now because the user
						// record is written only by SaveUserLics.
						SaveStateValue("PASSWORD", strAuthCode);
						strMsg = "";				
						m_Info[0] = "AddUser";
						m_Info[1] = AccessUser.UserKey.ToString();							
						// A separate component does the name lookup, so the user being edited is
						// not overwritten by the loaded record.
						IAccessUser prevUser = (IAccessUser)NewComponent("Welririx.Core.AccessControl.AccessUser", CurrentUser);
						prevUser.UserName = AccessUser.UserName;//this is a key with ID property
						result = prevUser.LoadByID();
						if (result.IsSuccess)
						{
							if (result.IsNoDataFound)
							{
								//When result is no data found, it says this is a new account
								//and is ready to be added
								SignToRoles();//no error, that folow up with adding new user to roles
							}
							else
							{
								Strings.LoadLocalString(ref strMsg, this, "DuplicateUserName");
								OpenMessageBox(strMsg);	
							}
						}
					}
					else
					{
						// Each known complexity code maps to a localized message on the password
						// field. The result is then reset to Success, so the failure shows up as
						// validation. A code with no mapping is returned unchanged.
						string localeStringId = null;
						switch(result.Code)
						{
							case 1177006:
								localeStringId = "PasswordTooShort";
								break;
							case 1177008:
								localeStringId = "PasswordNoNumeric";
								break;
							case 1177007:
								localeStringId = "PasswordNoSpecialCharacter";
								break;
							case 1177005:
								localeStringId = "PasswordNotMixedCase";
								break;
							case 1177009:
								localeStringId = "PasswordNotUnique";
								break;
						}
						if (localeStringId != null)
						{
							string strMessage = "";
							if (localeStringId == "PasswordTooShort")
							{
								// The too-short message receives the configured minimum length as
								// its argument.
								strMessage = Strings.LoadLocalString(localeStringId, this, new string[] {SysConfig.PasswordMinimumLength.ToString()});
							}
							else
							{
								Strings.LoadLocalString(ref strMessage, this, localeStringId);
							}
							SetValidationMessage("AuthCode", strMessage);
							result = Result.Success;
						}
					}
				}
			}
			return result;
		}

		public void CloseUserWin()
		{
			ReturnToHomePage();
			return;
		}

		public void SignToRoles()
		{
			// Marks the roles step before showing the roles page.
			m_Info[0] = "SignRoles";
			SetViewPage(PagePath + "/UserToRoles.aspx");
		}

		/// <summary>
		/// Expands the role tree under the node the user acted on. "Root" maps to key 999, the same
		/// key SaveUserRoles uses for the whole tree; any other node ID is parsed as a role key.
		/// Any exception, such as a non-numeric ID, shows "CheckDBUser" with the exception text.
		/// </summary>
		public Result ListAllRoles()
		{
			Result result = Result.Success;
			string strMsg = "";
			try
			{
				TreeSelectionState myCheckedNodes = (TreeSelectionState)GetControlValue("RoleTree");
				string node = myCheckedNodes.ActionNodeId; // gets the node selected
				int myRoleKey = 999; //this is the default role on the database side // if selected Root in tree form, root is not a valid number so we set it to data base default
				if(node != "Root")
				{
					myRoleKey = int.Parse(node);
				}
				
				Hashtable myRoleChildren = FindAllRoles(myRoleKey);
				LoadTree( myRoleChildren, node); //hash table of AccessRole 
				// m_Info[1] holds "0" until UpdateAUser stores the user's key; a positive key
				// pre-checks that user's existing roles.
				if(int.Parse(m_Info[1]) > 0) // for modify
				{
					IRoleUserCollection roleUserColl = (IRoleUserCollection)NewComponent("Welririx.Core.AccessControl.RoleUserCollection", CurrentUser);
					roleUserColl.User = int.Parse(m_Info[1]);
					result = roleUserColl.Load();
					if(result.IsSuccess)
					{
						int number = roleUserColl.Count;
						if(number>0)
						{
							foreach (IRoleUser role in roleUserColl)
							{
								myCheckedNodes.CheckedNodeIds.Add(role.Role.RoleKey.ToString()); 
							}		
							SetControlValue("RoleTree", myCheckedNodes);
						}
					}
				}
			}
			catch(Exception err)
			{
				string[] myIntStr= {err.Message};
				Strings.LoadLocalString(ref strMsg, this, "CheckDBUser", myIntStr);
				OpenMessageBox(strMsg);
				return result;
			}
			return result;		
		}

		/// <summary>
		/// Adds a node for each key of the table under the given parent. A non-null value is a
		/// child table, so the node is added as expandable and the method recurses with the role
		/// key as the new parent. A null value marks a leaf, which gets a checkbox and a
		/// no-children marker, so only leaf roles can be checked.
		/// </summary>
		public void LoadTree(Hashtable myRoleChildren, string node)
		{
			IDictionaryEnumerator myEnum = myRoleChildren.GetEnumerator();
			while (myEnum.MoveNext())
			{// each has to be a role;
				IAccessRole newRole = (IAccessRole)myEnum.Key;
			
				int myroleKey = newRole.RoleKey;
				TreeNodeWeb newNode = new TreeNodeWeb(myroleKey.ToString(), newRole.RoleName);
				if ( myEnum.Value  != null) // expandable 
				{					
					Page.AddCommand(new CmdAddTreeNode("RoleTree", node, newNode));
					LoadTree((Hashtable) myEnum.Value, newRole.RoleKey.ToString());				
				}
				else // last level nodes are not expandable
				{
					newNode.HasCheckBox = true;
					Page.AddCommand(new CmdAddTreeNode("RoleTree", node, newNode, true));
					Page.AddCommand(new CmdNoMoreTreeNodes("RoleTree", newRole.RoleKey.ToString()));
				}
			} 						
		}

		/// <summary>
		/// Returns a table keyed by IAccessRole whose values are child tables, or null for a leaf.
		/// A role without sub-roles is a leaf for administrators; for other users it is a leaf only
		/// if they hold that role, and otherwise an empty table comes back. If the sub-role list
		/// fails to load, "DatabaseLoadingFailed" is shown and an empty table is returned.
		/// </summary>
		public Hashtable  FindAllRoles(int myRoleKey)
		{
			Hashtable myRoleArray = new Hashtable();
				
			ISubRoleCollection mySubRoleColl =(ISubRoleCollection) NewComponent("Welririx.Core.AccessControl.SubRoleCollection", CurrentUser);
			mySubRoleColl.RoleParent = myRoleKey;
			Result result = mySubRoleColl.Load();
			if(result.IsSuccess)
			{
				int myCount = mySubRoleColl.Count; 
				if (myCount!=0 )
				{
					foreach(ISubRole mySubRole in mySubRoleColl)
					{
						IAccessRole Kid = mySubRole.Role;	
						if(Kid.Load().IsSuccess)
						{
							Hashtable eachChild = FindAllRoles(Kid.RoleKey);
							// A null subtree is a grantable leaf and a non-empty one has grantable
							// descendants, so only empty subtrees are dropped. For example, a
							// non-administrator holding leaf 6 but not leaf 7 under role 5 gets
							// {5: {6: null}}.
							if (eachChild == null || eachChild.Count != 0)
							{
								myRoleArray.Add(Kid, eachChild);
							}
						}		
					}				
				}
				else
				{	
					if(!CurrentUser.RoleAdministrator)// this user is not a super user
					{
						IRoleUser myRoleUser =(IRoleUser) NewComponent("Welririx.Core.AccessControl.RoleUser", CurrentUser);
						myRoleUser.Role.RoleKey = myRoleKey;
						result = myRoleUser.Role.LoadByKey();
						if(result.IsSuccess)
						{
							myRoleUser.User.UserKey = CurrentUser.UserKey;
							result = myRoleUser.User.LoadByKey();
							if(result.IsSuccess)
							{
								result = myRoleUser.Load();
							}							
						}
						
						// If the load failed or found no assignment row, the current user cannot
						// grant this role.
						if(result.HasFailed || result.Code == Result.NoDataFound.Code)// this user has no access right at all 							
						{						
							return myRoleArray;// this will be an empty arrayList 
						}	
					}
					myRoleArray = null;
				}
			}
			else
			{
				string strMsg = "";
				Strings.LoadLocalString(ref strMsg, this, "DatabaseLoadingFailed");
				OpenMessageBox(strMsg);
				return myRoleArray;
			}			
			return myRoleArray;
		}

		/// <summary>
		/// Fills the "PermissionList" grid with the access rights of the role at the acted-on node.
		/// A node ID containing "ROOT" in any case gives key 0. Each row holds the access ID, the
		/// access name and the group path. Items that fail to load are skipped, and nothing happens
		/// if the grid state is null.
		/// </summary>
		public void GetPermission()
		{
			TreeSelectionState myCheckedNodes = (TreeSelectionState)GetControlValue("RoleTree");
			string node = myCheckedNodes.ActionNodeId; // gets the node selected
			int myRoleKey = 0; //this is the default role on the database side // if selected Root in tree form, it is not a valid number so we set it to 0 which force on getting all
			if(!node.ToUpper().Contains("ROOT"))
			{
				myRoleKey = int.Parse(node);	
			}
			
			Welririx.UI.Web.Controls.GridState  permissGrid= (Welririx.UI.Web.Controls.GridState) GetControlValue("PermissionList");
			if (permissGrid != null) 
			{
				permissGrid.ClearData();
				System.Data.DataTable dt = new System.Data.DataTable();
				dt.Columns.Add("gridid");
				dt.Columns.Add("gridname");
				dt.Columns.Add("gridgroup");
				
				IRoleRightCollection myRoleRightColl = (IRoleRightCollection) NewComponent("Welririx.Core.AccessControl.RoleRightCollection", CurrentUser);	
				myRoleRightColl.Role = myRoleKey;
				Result result = myRoleRightColl.Load();
				if (result.IsSuccess)
				{
					string grpName;
					foreach (IRoleRight myRoleRight in myRoleRightColl)
					{
						IAccessItem myItem = myRoleRight.AccessId;
						if(myItem.Load().IsSuccess)
						{
							string myName = myItem.AccessName;
							grpName = null;
							GetAccessGroupName(myItem.AccessGroup, out grpName);
							// Removes the final "->"; if the item's group is itself the root,
							// grpName stays null and the group is left blank.
							if (grpName != null)
								grpName = grpName.Remove(grpName.Length-2,2);
							dt.Rows.Add(new object[]{myItem.AccessId.ToString(),myName,grpName});
				
						}
					}
					permissGrid.AddData(dt);
				}	
			}
		}
		
		/// <summary>
		/// Recurses to the parent before appending, so the path is built from the top down, with
		/// each name followed by "-&gt;". The group with key 999 stops the recursion and adds
		/// nothing. For example, group B under A under 999 yields "A-&gt;B-&gt;", which
		/// GetPermission trims to "A-&gt;B".
		/// </summary>
		private void GetAccessGroupName(IAccessGroup myGrp, out string grpName)
		{
			grpName = null;
			if(myGrp.AccessGroupKey != 999 ) // reach the root
			{
				GetAccessGroupName(myGrp.AccessGroupParent, out grpName);
				grpName += myGrp.AccessGroupName + "->";
			}
			return;
		}

		/// <summary>
		/// Rebuilds "RoleUsers" from the checked nodes. A checked key is kept only if it is among
		/// the leaf keys that FindAllRoles(999) yields for the current user, so the selection is
		/// checked again against what the user may grant. Each entry gets only its role key here;
		/// the user is attached in SaveUserLics.
		/// </summary>
		public Result SaveUserRoles()
		{
			Result result = Result.Success;
			//after collecting, goto next page for confirm		
			TreeSelectionState myCheckedNodes = GetControlValue("RoleTree") as TreeSelectionState;
			IRoleUserCollection allCollectedRoles = (IRoleUserCollection) CompList.GetByID("RoleUsers");
			allCollectedRoles.Clear();
			ArrayList grantableRoles = new ArrayList();
			CollectRoleKeys(FindAllRoles(999), grantableRoles);
			foreach(string myNodeIndex in myCheckedNodes.CheckedNodeIds)
			{
				int roleKey = int.Parse(myNodeIndex);
				if (!grantableRoles.Contains(roleKey))
				{
					continue;
				}
				IRoleUser singleRoleUser = (IRoleUser)NewComponent("Welririx.Core.AccessControl.RoleUser", CurrentUser); 
				singleRoleUser.Role.RoleKey = roleKey;
				allCollectedRoles.Add(singleRoleUser);
				
			}
			
			if (result.IsSuccess)
			{
				result = MoveToNextPage();
			}
			return result;
		}

		/// <summary>
		/// Flattens a FindAllRoles tree into its leaf role keys, the same roles that LoadTree gives
		/// checkboxes. Keys are added as boxed ints, which is what SaveUserRoles compares against.
		/// A null input adds nothing.
		/// </summary>
		private void CollectRoleKeys(Hashtable roles, ArrayList keys)
		{
			if (roles == null)
			{
				return;
			}
			foreach (DictionaryEntry entry in roles)
			{
				IAccessRole role = (IAccessRole)entry.Key;
				if (entry.Value == null)
				{
					keys.Add(role.RoleKey);
				}
				else
				{
					CollectRoleKeys((Hashtable)entry.Value, keys);
				}
			}
		}

		public Result MoveToPrevPage()
		{
			Result result = Result.Success;
			m_Info[0] = "AddUser";
			SetViewPage(PagePath + "/UserInfo.aspx");
			return result ;
		}

		public Result MoveToNextPage()
		{
			Result result = Result.Success;
			// Sets the SignLic step so that InitialLoad builds the license table for the next
			// page.
			m_Info[0] = "SignLic";
			SetViewPage(PagePath + "/UserToLicenses.aspx");
			return result;
		}

		/// <summary>
		/// Inside the "SaveUserLics" transaction, adds the user when the key is 0 and otherwise
		/// updates it. It then sets the stored password, adds each collected role linked to this
		/// user, and adds a license for each selected row that still has a free seat. The first
		/// failure stops further adds.
		/// </summary>
		public Result SaveUserLics()
		{
			Result result = Result.Success;
			
			Welririx.UI.Web.Controls.GridState licGrid = (Welririx.UI.Web.Controls.GridState) GetControlValue("LicensesList");
			IAccessUser AccessUser = (IAccessUser)CompList.GetByID("AccessUser");
			string passWord = GetStateValue("PASSWORD").ToString();
			result = AccessUser.BeginTransaction("SaveUserLics");
			if (result.IsSuccess)
			{
				if(AccessUser.UserKey == 0)
				{
					result = AccessUser.Add();
				}
				else
				{
					result = AccessUser.Update();
				}
				if (result.IsSuccess)
				{
					if (passWord != null)
					{					
						AccessUser.SetPassword(passWord);
					}
					
					IRoleUserCollection roleUserColl = (IRoleUserCollection) CompList.GetByID("RoleUsers");
					for (int i = 0; i < roleUserColl.Count; i++)
					{
						IRoleUser roleUser = (IRoleUser)roleUserColl[i];
						roleUser.User = AccessUser;
						result = roleUser.Add();
						if(result.HasFailed)
						{
							break;
						}
					}
					if (result.IsSuccess)
					{
						string selLicName = null;
						int selLicKey = 0;
						foreach (Welririx.UI.Web.Controls.GridState.GridRow selRow in licGrid.SelectedRows)
						{
							selLicName = (string)selRow.Cells[0].Value;
							selLicKey = (int) selRow.Cells[4].Value;
							// Column 3 holds the free count as a string. "0" gives -1 and the row
							// is skipped, while "2" passes.
							if (int.Parse((string)selRow.Cells[3].Value) - 1 >= 0)
							{
								IUserLicense UserLic = (IUserLicense)NewComponent("Welririx.Core.License.UserLicense", CurrentUser);
								int UserKey = AccessUser.UserKey; //when add keep the key
								UserLic.AccessUser = AccessUser;
								UserLic.License.LicenseKey = (int) selRow.Cells[4].Value;
								// The encrypted content combines the user key, the license name
								// from column 0 and the agency key.
								UserLic.EncryptedContent = UserLic.getEncryptStr(UserKey ,selLicName, CurrentUser.GetAgencyKey());
								result = UserLic.Add();
								if(result.HasFailed)
								{
									break;
								}
							}	
						}
					}					
				}
			}
			if (result.IsSuccess)
			{
				result = AccessUser.CommitTransaction("SaveUserLics");
				if (result.IsSuccess)
					CloseUserWin();
			}
			// This branch also runs when the commit itself fails. The rollback result is combined
			// with the failure.
			if (result.HasFailed)
			{
				result = result + AccessUser.RollBackTransaction("SaveUserLics");
			}

			return result;
		}

		public void CloseUserLics()
		{
			// Returns to the info page in AddUser mode without saving anything.
			m_Info[0]= "AddUser";
			SetViewPage(PagePath + "/UserInfo.aspx");
		}

		/// <summary>
		/// Element 0 holds the step name that InitialLoad branches on, and element 1 holds the user
		/// key as a string.
		/// </summary>
		private string[] m_Info = new String[2];
	}

	/// <summary>
	/// Pairs with AccessGroupAppletErrorMsg, where each code constant shares its name with its
	/// message constant.
	/// </summary>
	public struct AccessGroupAppletError
	{
		public const int INVALIDSOURCEGROUP = 1;
	}


	public struct AccessGroupAppletErrorMsg
	{
		public const string INVALIDSOURCEGROUP = "Invalid Source Group Key.";
	}
}
