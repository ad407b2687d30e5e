/*
 * Shows access groups and access items as a checkable tree and saves which items a role holds.
 * InitView opens the page either standalone, with the root key standing in as the role, or as a
 * modal window for one role. InitialLoad builds in-memory group, item and permission tables.
 * BuildPemissionTree then sends tree nodes for one parent at a time: the top level first, and
 * later, through InitRights, the node the tree reports as its action node. The tables live in
 * fields that SaveStateSettings and RetrieveStateSettings carry between requests, so every
 * callback works on the same data. Child applets add or rename groups and items and reply through
 * BackFromAccessGroup and BackFromRight, and UpdateRight turns checked and unchecked nodes into
 * deleted and added role rights in one transaction.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

using Welririx.HITS;

namespace Welririx.Core.AccessControl
{
	public class RightApplet : ChildVisualApplet
    {
        /// <summary>
        /// Parent key that marks a top-level node. Tree commands translate it to the node id
        /// "Root", and in standalone mode it also serves as roleNode.
        /// </summary>
        private static readonly int root = 999;
        /// <summary>
        /// Id of the top-level tree node. Node ids from the tree are compared with it before
        /// int.Parse, because it is not numeric.
        /// </summary>
        private static readonly String rootSt = "Root";

        /// <summary>
        /// Name of the assembly that holds the Component type, read once per type. Its version
        /// string is what the Is...Expired and Is...Effective checks compare item and group version
        /// fields with.
        /// </summary>
        private static System.Reflection.AssemblyName coreAssembly = System.Reflection.Assembly.GetAssembly(typeof(Welririx.Core.Business.Component)).GetName();
        private static String sCurrentCoreVersion = coreAssembly.Version.ToString();

        /// <summary>
        /// State key for whether the version range is valid. The standalone InitView sets it true
        /// and the modal InitView sets it false. OnValidateVersion sets it from its checks, and
        /// InitialLoad and OnReload read it.
        /// </summary>
        private const string VALIDVERSION = "ValidVersion";

        // Because this Applet will be used as modal window and standalone window,
        // we have to differentiate them. 0 is standalone window and 1 is modal window.
        private int isModalWindow = 1;
        /// <summary>
        /// Access ids the role holds, stored as both key and value. GetRoleRights loads it, and
        /// UpdateRight keeps it in step with what it writes to the database.
        /// </summary>
        private Hashtable permissionList;
        /// <summary>
        /// Key of the role being edited, as text. It equals the root key's text in standalone mode,
        /// and then UpdateRight saves nothing.
        /// </summary>
        private string roleNode;
        /// <summary>
        /// Access group key mapped to its PermissionInfo, for every group the server returns.
        /// </summary>
        private Hashtable groupTree;
        /// <summary>
        /// Parent key mapped to an ArrayList of the child groups' PermissionInfo entries.
        /// FindAllGroups walks it downward, and the add, rename and delete handlers keep it in step
        /// with groupTree.
        /// </summary>
        private Hashtable parentGroupList;
        /// <summary>
        /// Access id mapped to its PermissionInfo for every access item. ParentLink holds the key
        /// of the owning group, or the root key for top-level items.
        /// </summary>
        private Hashtable itemTree;

		private Hashtable nodeList = new Hashtable();

        /// <summary>
        /// Standalone entry: marks the version range valid, resets the product version in
        /// SysConfig, uses the root key as the role and shows the page in the current view instead
        /// of a modal window.
        /// </summary>
        public override Result InitView()
        {
            SaveStateValue(VALIDVERSION, true);
            ServerApplication.SysConfig.ResetProductVersion();

            roleNode = root.ToString();
            isModalWindow = 0;
            SetViewPage(PagePath + "/AccessRight.aspx");

            return Result.Success;
        }
        
		/// <summary>
		/// To be called to pass role info, open as modal view.
		/// </summary>
        public Result InitView(string roleNode1)
        {
            // Modal mode keeps the version boxes hidden, because InitialLoad shows them only while
            // this value is true.
            SaveStateValue(VALIDVERSION, false);

            this.roleNode = roleNode1;
            this.isModalWindow = 1;

            // The window title comes from the localized AssignPermissions string, and the modal
            // window is 800 by 636.
            string sURL = PagePath + "/AccessRight.aspx";
            string sTitle = "";
            ServerApplication.Strings.LoadLocalString(ref sTitle,this,"AssignPermissions");
            OpenModalWindow(sURL,800,636,sTitle);
     
            return Result.Success;
        }

		/// <summary>
		/// Load all the AccessItems on server.
		/// </summary>
		private Result LoadAccessItems(out ArrayList itemList)
		{
			Result _result = Result.Success;

			IAccessItemCollection iAccessItemCollection = (IAccessItemCollection)NewComponent("Welririx.Core.AccessControl.AccessItemCollection", CurrentUser);
			_result = iAccessItemCollection.GetallAccessItems(CurrentUser.GetProvider(), out itemList);
			// On failure the output list is emptied, or created when the call left it null, so
			// callers always get a usable list along with the failed result.
			if(_result.HasFailed)
			{
				if (itemList != null)
					itemList.Clear();
				else
					itemList = new ArrayList();
			}
			return _result;
		}

		/// <summary>
		/// Load all the AccessGroups on server.
		/// </summary>
		private Result LoadAccessGroups(out ArrayList groupList)
		{
			Result _result = Result.Success;

            IAccessGroupCollection iAccessGroupCollection = (IAccessGroupCollection)NewComponent("Welririx.Core.AccessControl.AccessGroupCollection", CurrentUser);
            _result = iAccessGroupCollection.GetallAccessGroups(iAccessGroupCollection.GetProvider(), out groupList);

			// Same fallback as for items: a failed load still hands back an empty, non-null group
			// list.
			if(_result.HasFailed)
			{
				if (groupList != null)
					groupList.Clear();
				else
					groupList = new ArrayList();
			}
			return _result;
		}

        /// <summary>
        /// Fetch initial data to be displayed.
        /// </summary>
        protected override Result InitialLoad(string id)
        {
            // The role key comes from roleNode as set by InitView; in standalone mode that is the
            // root key 999.
            Result result = Result.Success;

            IAccessRole iAccessRole = (IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole", CurrentUser);
            iAccessRole.RoleKey = int.Parse(roleNode);

            // A failed role load only leaves the name blank, because the tree build below replaces
            // this result.
            result = iAccessRole.LoadByKey();
            if (result.IsSuccess)
                SetControlValue("roleName", iAccessRole.RoleName);

            // groupTree and itemTree must exist before BuildPemissionTree reads them, and only the
            // top level is sent here.
            result = BuildServerPermissionTree();
            if (result.IsSuccess)
                result = BuildPemissionTree(root);

            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // The tree control is swapped in on every initial load, whatever the license or the
            // mode.
            result = SwapView(GetDecoratedName("uccTree"),PagePath + "/AccessRightTree.ascx");

            // The version range boxes appear only with a HITS license while VALIDVERSION is true,
            // which the standalone InitView sets. In every other case the Load button on the
            // navigation bar is hidden instead.
            if (CurrentUser.HasLicense("HITS") && (bool)GetStateValue(VALIDVERSION))
            {
                EditBox eb1 = (EditBox)FindControl("ebLoVer");
                EditBox eb2 = (EditBox)FindControl("ebHiVer");

                if (eb1 != null && eb2 != null)
                {
                    eb1.Visible = true;
                    eb2.Visible = true;

                    // Both boxes bind to the Code of the components that are added to CompList
                    // below under the ids LowVersion and HighVersion.
                    eb1.Bind = "LowVersion.Code";
                    eb2.Bind = "HighVersion.Code";

                    eb1.Moniker = "Welririx.HITS.HITSProjectCode";
                    eb2.Moniker = "Welririx.HITS.HITSProjectCode";

                    eb1.HasPopupButton = true;
                    eb2.HasPopupButton = true;

                    IHITSProjectCode oLowProjCode = (IHITSProjectCode)NewComponent("Welririx.HITS.HITSProjectCode");
                    IHITSProjectCode oHighProjCode = (IHITSProjectCode)NewComponent("Welririx.HITS.HITSProjectCode");

                    if (oLowProjCode != null && oHighProjCode != null)
                    {
                        // Each component starts from the range stored in SysConfig. The high code
                        // is loaded only if the low one loaded, but both are added to CompList
                        // either way, and OnValidateVersion later looks them up by id.
                        oLowProjCode.Code = ServerApplication.SysConfig.LowAccessVersion;
                        result = oLowProjCode.Load();
                        if (result.IsSuccess)
                        {
                            oHighProjCode.Code = ServerApplication.SysConfig.HighAccessVersion;
                            result = oHighProjCode.Load();
                        }

                        CompList.Add(oLowProjCode,"LowVersion");
                        CompList.Add(oHighProjCode,"HighVersion");
                    }
                }
            }
            else
            {
                NavigationBar nb = (NavigationBar)FindControl("nbAccess");
                if (nb != null)
                {
                    Button btnLoad = (Button)nb.FindControl("btnLoad");
                    if (btnLoad != null)
                        btnLoad.Visible = false;
                }
            }

            return result;
        }

        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();
            // Registers AccessRight.aspx with this applet under the id Right.
            BusObjColl.Add(new BusObjPageItem("AccessRight.aspx","Welririx.Core.AccessControl.RightApplet","Right"));
            return Result.Success;
        }

        protected override string PageUrl
        {
            get 
            {
                return PagePath + "/AccessRight.aspx";
            }
        }

        protected override Result SetDefaultValues()
        {
            Result result = base.SetDefaultValues();
            // The role-right collection is registered under the id Right.
            // BuildServerPermissionTree and UpdateRight both fetch it by that id, so it has to be
            // in place before the tree is built.
            CompList.Add("Welririx.Core.AccessControl.RoleRightCollection","Right");

            return result;
        }

        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();

            // Restores the tables that SaveStateSettings stored, so a callback on a later request
            // works on the same groups, items and permissions that were used to draw the tree.
            roleNode = (string)GetStateValue("roleNode");
            isModalWindow = (int)GetStateValue("isModalWindow");
            groupTree = (Hashtable)GetStateValue("groupTree");
            parentGroupList = (Hashtable)GetStateValue("parentGroupList");
            itemTree = (Hashtable)GetStateValue("itemTree");
            permissionList = (Hashtable)GetStateValue("permissionList");

            return result;
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);

            // These keys must match the ones read in RetrieveStateSettings and cleared in
            // CleanUpStateSettings.
            SaveStateValue("roleNode",roleNode);
            SaveStateValue("isModalWindow",isModalWindow);
            SaveStateValue("groupTree",groupTree);
            SaveStateValue("parentGroupList",parentGroupList);
            SaveStateValue("itemTree",itemTree);
            SaveStateValue("permissionList",permissionList);
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue("roleNode");
            ClearStateValue("isModalWindow");
            ClearStateValue("groupTree");
            ClearStateValue("parentGroupList");
            ClearStateValue("itemTree");
            ClearStateValue("permissionList");

            // VALIDVERSION is written by InitView and OnValidateVersion rather than by
            // SaveStateSettings, so it is cleared here on its own.
            ClearStateValue(VALIDVERSION);
        }

        public void InitRights()
        {
            // The tree reports the node whose children it needs as ActionNodeId. "Root" maps to
            // the root key and any other id is parsed, so "17" sends the children of group 17.
            TreeSelectionState o = GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

            string nodeId = o.ActionNodeId;

            int myParentKey = root;
			if (nodeId != rootSt)
				myParentKey = int.Parse(nodeId);

            BuildPemissionTree(myParentKey);
        }

        public void AddAccessGroup()
        {
            TreeSelectionState o =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

            string nodeId = o.ActionNodeId;

            // The child applet gets the action node as parent together with "Add", and its reply
            // comes back through BackFromAccessGroup.
            CallChildApplet("Welririx.Core.AccessControl.AddAccessGroupApplet",new EventDelegate(BackFromAccessGroup),new object[] {nodeId,"Add"});
        }

        /// <summary>
        /// Create AccessGroup and TreeNode. Note should reset the parameter arrary to non-empty string,
        /// otherwise it might be recognized as filterCrit which crashed the program.
        /// </summary>
        public Result BackFromAccessGroup(params object [] obj)
        {
            Result result = Result.Success;

			string sNewGroup = "";
			string sNewPermission = "";
			string sRenameGroup = "";
			string sDeleteGroup = "";
			// An empty array changes nothing. Otherwise obj[0] is the parent node id, obj[1] the
			// group key as text, and obj[2] an access id that is used only for a newly added
			// group.
			if (obj.Length>0)
			{
				string parentNode = (string)obj[0];
				int key = int.Parse((string)obj[1]);
				IAccessGroup oAccessGroup = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup", CurrentUser);
                oAccessGroup.AccessGroupKey = key;
				result = oAccessGroup.Load();
				// A load that succeeds without finding a row leaves the tables and the tree
				// unchanged.
				if(result.IsSuccess && (result.Code!= Result.NoDataFound.Code))
				{
					PermissionInfo myGroupNode = new PermissionInfo();
					myGroupNode.PermissionName = oAccessGroup.AccessGroupName;
					myGroupNode.Key = oAccessGroup.AccessGroupKey;
					// The parent id "Root" maps to the root key; any other parent id is parsed as
					// a group key.
					if (parentNode.Equals(rootSt))
						myGroupNode.ParentLink = root;
					else
						myGroupNode.ParentLink = int.Parse(parentNode);
					myGroupNode.DisplayItem = oAccessGroup.Display;
					myGroupNode.Status = TreeCheckedState.Full;

					int keyNum = oAccessGroup.AccessGroupKey;

					// A key already in groupTree means an update. The entry is replaced, the old
					// tree node is deleted so the rebuilt one can be added below, and the old
					// PermissionInfo in the parent's child list is swapped for the new one.
					if (groupTree.ContainsKey(keyNum))
					{
						groupTree[keyNum] = myGroupNode;
						Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName("RightsTree"),key.ToString()));

						if (parentGroupList.Contains(myGroupNode.ParentLink))
						{
							ArrayList mList = (ArrayList)parentGroupList[myGroupNode.ParentLink];
							object myObj = null;
							foreach (PermissionInfo item in mList)
							{
								if (item.Key==keyNum)
								{
									myObj = item;
									break;
								}
							}
							if (myObj!=null)
								mList.Remove(myObj);

							mList.Add(myGroupNode);
						}
						else 
						{
							// The parent had no child list yet, so one is started with this group.
							ArrayList tempList = new ArrayList();
							tempList.Add(myGroupNode);
							parentGroupList.Add(myGroupNode.ParentLink,tempList);
						}
					}
					else
					{
						// New group: it enters groupTree, and the access item named by obj[2] is
						// loaded and put in itemTree under the new group's key.
						groupTree.Add(keyNum,myGroupNode);

						IAccessItem myAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem", CurrentUser);
						myAccessItem.AccessId = (int)obj[2];
						result = myAccessItem.Load();
						if (result.IsSuccess && (result.Code != Result.NoDataFound.Code))
						{
							PermissionInfo myItem = new PermissionInfo();
							myItem.PermissionName = myAccessItem.AccessName;
							// Linking the item to the new group lets FindAccessItemForGrp below
							// find it when GroupPermission is set.
							myItem.ParentLink = key;
							myItem.DisplayItem = myAccessItem.GroupPermission;
							myItem.Status = TreeCheckedState.Full;
							int keyNum1 = myAccessItem.AccessId;

							itemTree.Add(keyNum1,myItem);
						}

						// The group is appended to its parent's child list, and the list is
						// created for a first child.
						if (parentGroupList.Contains(myGroupNode.ParentLink))
						{
							((ArrayList)parentGroupList[myGroupNode.ParentLink]).Add(myGroupNode);
						}
						else
						{
							ArrayList tempList = new ArrayList();
							tempList.Add(myGroupNode);
							parentGroupList.Add(myGroupNode.ParentLink,tempList);
						}
					}

                    int keyNum2 = oAccessGroup.AccessGroupKey;
                    string displayName = oAccessGroup.AccessGroupName;
					// A group with a displayed item is labelled with that item's id and gets a
					// three-state checkbox. For example, group Sales with displayed item 42 is
					// shown as "Sales (42)".
					int itemId = FindAccessItemForGrp(keyNum2);
					if (itemId!=0)
						displayName = displayName + " (" + itemId + ")";

					TreeNodeWeb node = new TreeNodeWeb(keyNum2.ToString(),displayName);

					if (itemId!=0)
						node.IsThreeStateParent = true;

					// Add popup menu
					ServerApplication.Strings.LoadLocalString(ref sNewGroup,this,"CreateAccessGroup");
					ServerApplication.Strings.LoadLocalString(ref sNewPermission,this,"CreatePermission");
					ServerApplication.Strings.LoadLocalString(ref sRenameGroup,this,"RenameGroup");

					node.ContextMenu.Add(new MenuCommand(sNewGroup,"AddAccessGroup"));
					node.ContextMenu.Add(new MenuCommand(sNewPermission,"AddRight"));
					node.ContextMenu.Add(new MenuCommand(sRenameGroup,"RenameGroup"));

                    // Delete is offered only when IsAgencyEnancement accepts the group key.
                    if (ServerApplication.IsAgencyEnancement(keyNum2))
                    {
                        ServerApplication.Strings.LoadLocalString(ref sDeleteGroup,this,"DeleteGroup");
                        node.ContextMenu.Add(new MenuCommand(sDeleteGroup,"DeleteAccessGroup"));
                    }

					node.IconUrl = "accessgroup";
					node.HasCheckBox = true;
					node.IsSortedByText = true;
					// New and updated groups start fully checked.
					node.CheckedState = TreeCheckedState.Full;

                    // The parent id is compared with the root key's text. A match adds the node
                    // under "Root"; anything else adds it under the parent id as given.
                    if (parentNode == root.ToString())
					    Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),rootSt,node));
                    else
                        Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),parentNode,node));
				}
			}

            return result;
        }

        /// <summary>
        /// With a valid version range, the cached tables are dropped and the tree control is
        /// swapped in again. Otherwise nothing changes and success is returned.
        /// </summary>
        public Result OnReload() 
        {
            Result result = Result.Success;

            if ((bool)GetStateValue(VALIDVERSION))
            {
                groupTree = null;
                parentGroupList = null;
                itemTree = null;
                nodeList = null;

                result = SwapView(@"uccTree", PagePath + "/AccessRightTree.ascx");
            }

            return result;
        }

        /// <summary>
        /// Checks the low and high version codes typed into the two boxes against the database and
        /// records the outcome in VALIDVERSION.
        /// </summary>
        public Result OnValidateVersion()
        {
            Result result = Result.Success;

            string sMsg = "";

            bool bValid = true;

            string sLow = (string)GetControlValue("ebLoVer");
            string sHigh = (string)GetControlValue("ebHiVer");

            // Both boxes must return a value. If either returns null, nothing is checked and the
            // range counts as valid.
            if ( sLow != null && sHigh != null )
            {
                IHITSProjectCode oLowProjCode,oHighProjCode;

                oLowProjCode = (IHITSProjectCode)CompList.GetByID("LowVersion");
                oHighProjCode = (IHITSProjectCode)CompList.GetByID("HighVersion");

                if (oLowProjCode != null && oHighProjCode != null)
                {
                    // An empty box clears the matching bound in SysConfig, and GetAccessIdList
                    // then adds no condition for that bound.
                    if (sLow.Length == 0)
                        ServerApplication.SysConfig.LowAccessVersion = "";

                    if (sHigh.Length == 0)
                        ServerApplication.SysConfig.HighAccessVersion = "";

                    if(sLow.Length > 0)
                    {
                        // The typed value is written to SysConfig before the check, so it stays
                        // there even when the check fails.
                        ServerApplication.SysConfig.LowAccessVersion = sLow;

                        result = oLowProjCode.CheckInDatabase();
                        // Code 2005 from CheckInDatabase marks the code as invalid. Any other
                        // failure only flows back through result.
                        if(result.Code == 2005)
                        {
                            sMsg = String.Format("Invalid value for {0}.",oLowProjCode.PrettyName);
                            // The English text is the fallback message. When loading the localized
                            // text fails, the load error is shown in a box instead of the field
                            // message.
                            if (ServerApplication.Strings != null)
                                result = ServerApplication.Strings.LoadLocalString(ref sMsg,null,"InvalidValue",oLowProjCode.PrettyName,sLow);

                            if (result.IsSuccess)
                                SetValidationMessage("ebLoVer",sMsg);
                            else
                                OpenErrorBox(result);

                            bValid = false;
                        }
                    }

                    // The high code is checked only if the low one passed and nothing has failed
                    // so far.
                    if(sHigh.Length > 0 && result.IsSuccess)
                    {
                        if(bValid)
                        { 
                            ServerApplication.SysConfig.HighAccessVersion = sHigh;

                            result = oHighProjCode.CheckInDatabase();
                            if(result.Code == 2005)
                            {
                                sMsg = String.Format("Invalid value for {0}.",oHighProjCode.PrettyName);
                                if (ServerApplication.Strings != null)
                                    result = ServerApplication.Strings.LoadLocalString(ref sMsg,null,"InvalidValue",oHighProjCode.PrettyName,sHigh);

                                if (result.IsSuccess)
                                    SetValidationMessage("ebHiVer",sMsg);
                                else
                                    OpenErrorBox(result);

                                bValid = false;
                            }
                        }
                    }
                }
            }

            // OnReload reads this flag to decide whether to drop the tables and reload the tree.
            if (bValid)
                SaveStateValue(VALIDVERSION,true);
            else
                SaveStateValue(VALIDVERSION,false);

            return result;
        }

        /// <summary>
        /// The child applet adds an item under the action node, and BackFromRight handles its
        /// reply.
        /// </summary>
        public void AddRight()
        {
            TreeSelectionState o =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

            string nodeId = o.ActionNodeId;

            CallChildApplet("Welririx.Core.AccessControl.AddRightApplet",new EventDelegate(BackFromRight),new object[] {nodeId,"Add"});
        }

        public Result BackFromRight(params object [] obj)
        {
            Result result = Result.Success;
			string sRenamePermission="";
			string sDeletePermission="";
			// obj[0] is the parent node id and obj[1] the access id as text. An empty array
			// changes nothing.
			if (obj.Length>0)
			{
				string parentNode = (string)obj[0];
				int key = int.Parse((string)obj[1]);

				IAccessItem oAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem", CurrentUser);
				oAccessItem.AccessId = key;
				result = oAccessItem.Load();

				if(result.IsSuccess && (result.Code != Result.NoDataFound.Code))
				{
					PermissionInfo myItem = new PermissionInfo();
					myItem.PermissionName = oAccessItem.AccessName;
					// "Root" maps to the root key; any other parent id is parsed as a group key.
					if (parentNode=="Root")
						myItem.ParentLink = root;
					else
						myItem.ParentLink = int.Parse(parentNode);

					myItem.DisplayItem = oAccessItem.GroupPermission;
					myItem.Status = TreeCheckedState.Full;

					int keyNum = oAccessItem.AccessId;
					// An id already in itemTree means an update. The entry is replaced, and the
					// old node, whose id carries the _accid suffix, is deleted before the new one
					// is added.
					if (itemTree.ContainsKey(keyNum))
					{
						itemTree[keyNum] = myItem;
						Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName("RightsTree"),oAccessItem.AccessId.ToString()+"_accid"));
					}
					else
					    itemTree.Add(keyNum,myItem);

                    IPermissionName myPermissionName;
                    result = oAccessItem.GetPermissionNode(out myPermissionName);

					string nextKey = oAccessItem.AccessId.ToString();

					// Item node ids take the form id_accid and labels the form name(id). Access id
					// 42 named Read gives node 42_accid labelled Read(42), and UpdateRight and the
					// rename and delete handlers split on the underscore to get 42 back.
					TreeNodeWeb node = new TreeNodeWeb(nextKey+"_accid",oAccessItem.AccessName + "(" + nextKey + ")");

                    node.MightHaveChildren = false;
					node.HasCheckBox = true;
                    
                    // A displayed item becomes the special child of its group's three-state box
                    // and gets no menu or icon. Other items get Rename, Delete when
                    // IsAgencyEnancement allows it, the item icon and text sorting.
                    if (myItem.DisplayItem)
                        node.IsThreeStateSpecialChild = true;
                    else
                    {
                        ServerApplication.Strings.LoadLocalString(ref sRenamePermission,this,"RenamePermission");
                        ServerApplication.Strings.LoadLocalString(ref sDeletePermission,this,"DeletePermission");

                        node.ContextMenu.Add(new MenuCommand(sRenamePermission,"RenameRight"));
                        if (ServerApplication.IsAgencyEnancement(keyNum))
                            node.ContextMenu.Add(new MenuCommand(sDeletePermission,"DeleteAccessItem"));

                        node.IconUrl = "accessitem";
                        node.IsSortedByText = true;
                    }

					node.CheckedState = TreeCheckedState.Full;


                    if (parentNode == root.ToString())
					    Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),rootSt,node));
                    else
                        Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),parentNode,node));
				}
			}

            return result;
        }

		/// <summary>
		/// Appends the keys of all groups below node to myNodeList, depth first. In modal mode a
		/// hidden group is skipped together with its whole subtree, while in standalone mode every
		/// group is included. The walk stops at the first failed recursive result.
		/// </summary>
		private Result FindAllGroups(int node, ref ArrayList myNodeList)
		{
			Result result = Result.Success;
			int myGroupKey;

            if (parentGroupList.Contains(node))
            {
                ArrayList groupList = (ArrayList)parentGroupList[node];
            
                foreach (PermissionInfo grp in groupList)
                {
                    if (grp.DisplayItem || isModalWindow==0)
                    {
                        myGroupKey = grp.Key;
                        myNodeList.Add(myGroupKey);
                        // Search all the group and (sub)sub group recursively.    
                        result = FindAllGroups(myGroupKey,ref myNodeList);
                        if (result.HasFailed)
                            break;
                    }
                }
            }

			return result;
		}

        /// <summary>
        /// Saves the tree's check state as the role's rights. It first deletes the rights for
        /// unchecked items and for the items of unchecked groups and their subgroups. It then adds
        /// rights for checked items, for the items of checked groups, and for the items of groups
        /// in the user third state. Both passes run in one transaction on the Right collection.
        /// </summary>
        public Result UpdateRight()
        {
            Result result = Result.Success;

            // Nothing is saved in standalone mode, where roleNode holds the root key.
            if (roleNode != root.ToString())
            {
                TreeSelectionState o =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

                ArrayList myItemList, myGroupList;
                myGroupList = new ArrayList();

                IRoleRightCollection oRoleRightCollection = (IRoleRightCollection)CompList.GetByID("Right");

                myItemList = new ArrayList();

                // Delete it first.
                foreach (string sNodeState in o.UncheckedNodeIds)
                {
                    // Ids with an underscore are item nodes, so "42_accid" yields 42. Any other id
                    // except Root is a group, which is added together with its subgroups unless it
                    // was already collected.
                    if (sNodeState.IndexOf("_")>0)
                    {
                        string[] s = sNodeState.Split('_');
                        myItemList.Add(int.Parse(s[0]));
                    }
                    else 
                    {
                        if (sNodeState!="Root")
                        {
                            int nodeKey = int.Parse(sNodeState);
                            if (!myGroupList.Contains(nodeKey))
                            {
                                myGroupList.Add(nodeKey);
                                result = FindAllGroups(nodeKey,ref myGroupList);
                            }
                        }
                    }
                }

                // Find the access item for all the unchecked groups
                if (result.IsSuccess && myGroupList.Count>0)
                {
                    // Unchecked groups are turned into their access items, so the delete also
                    // removes every item beneath them.
                    result = GetAccessIdList(myGroupList,ref myItemList);
                }

                // The transaction begins only after all the lookups above.
                if (result.IsSuccess)
                    result = oRoleRightCollection.BeginTransaction();

                if (result.IsSuccess && myItemList.Count > 0)
                {
                    // Ids are deleted in chunks of at most 500 so the IN list stays bounded. For
                    // example, 1234 ids give chunks of 500, 500 and 234. A failed chunk does not
                    // stop the loop, and its failure stays in result.
                    for (int i = 0; i < myItemList.Count; )
                    {
                        ArrayList arList = new ArrayList();
                        int myBeginIndex = i;
                        int myCount = myItemList.Count - i;
                        if (myCount > 500)
                            myCount = 500;

                        i += myCount;

                        for (int j = myBeginIndex; j < i; j++)
                            arList.Add(myItemList[j]);

                        DBOperativeCollection myCriterias = new DBOperativeCollection();
                        // Each chunk deletes the rows for this role whose access id is in the
                        // chunk.
                        myCriterias.Add(new IDOperativeByCommonID("Core.AccessControl", "RoleRight.Role.RoleKey", int.Parse(roleNode)));
                        myCriterias.Add(new IDOperativeByCommonID("Core.AccessControl", "RoleRight.AccessId.AccessId", ComparisonOperator.EIN, arList));

                        IRoleRightCollection myRoleRightColl = (IRoleRightCollection)NewComponent("Welririx.Core.AccessControl.RoleRightCollection", CurrentUser);
                        result += myRoleRightColl.DeleteRoleRights(myRoleRightColl.GetProvider(), myCriterias);
                    }

                    // permissionList drops the deleted ids only if every chunk succeeded.
                    if (result.IsSuccess)
                    {
                        for (int i = 0; i < myItemList.Count; i++)
                        {
                            int val = (int)myItemList[i];
                            if (permissionList[val] != null)
                                permissionList.Remove(val);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    // Both lists are reset so the add pass starts from the checked nodes alone.
                    myGroupList.Clear();
                    myItemList =new ArrayList();

                    // Add it second
                    foreach (string sNodeState in o.CheckedNodeIds)
                    {
                        if (sNodeState.IndexOf('_')>0)
                        {
                            string[] s = sNodeState.Split('_');
                            myItemList.Add(int.Parse(s[0]));
                        }
                        else 
                        {
                            if (sNodeState!="Root")
                            {
                                int nodeKey = int.Parse(sNodeState);
                                if (!myGroupList.Contains(nodeKey))
                                {
                                    myGroupList.Add(nodeKey);
                                    result = FindAllGroups(nodeKey,ref myGroupList);
                                }
                            }
                        }
                    }

                    // A group in the user third state contributes only its displayed item, found
                    // through FindAccessItemForGrp, and none of its subgroups.
                    foreach(string sNodeState in o.UserThirdStateNodeIds)
                    {
                        if (sNodeState!="Root")
                        {
                            if (sNodeState.IndexOf('_')<=0)
                            {
                                int accessId = FindAccessItemForGrp(int.Parse(sNodeState));
                                if (!myItemList.Contains(accessId))
                                    myItemList.Add(accessId);
                            }
                        }
                    }

                    // Find the access item for all the checked groups
                    if (result.IsSuccess && myGroupList.Count>0)
                    {
                        result = GetAccessIdList(myGroupList,ref myItemList);
                    }

                    if (result.IsSuccess && myItemList.Count > 0)
                    {
                        // Only ids not yet in permissionList are inserted. Each is added to
                        // permissionList as it is chosen, so an id reached through several checked
                        // nodes is written once.
                        int myItemCount = myItemList.Count;
                        ArrayList arListForDB = new ArrayList();
                        for (int i = 0; i < myItemCount; i++)
                        {
                            int accessItem = (int)myItemList[i];
                            if (permissionList[accessItem] == null)
                            {
                                arListForDB.Add(accessItem);
                                permissionList.Add(accessItem,accessItem);
                            }
                        }

                        if (result.IsSuccess && arListForDB.Count>0)
                        {
                            IRoleRight oRoleRight = (IRoleRight)NewComponent("Welririx.Core.AccessControl.RoleRight", CurrentUser);
                            result = oRoleRight.AddRoleRights(CurrentUser.GetProvider(), int.Parse(roleNode) ,arListForDB);
                        }
                    }
                }

                // Commit follows only full success. After it the product version is reset and the
                // modal view closes with roleNode as its result.
                if (result.IsSuccess)
                    result = oRoleRightCollection.CommitTransaction();

                if (result.IsSuccess)
                {
                    ServerApplication.SysConfig.ResetProductVersion();

                    CloseModalView(true,roleNode);
                }
                else 
                {
                    // A rollback failure is added to the result returned to the caller.
                    result = result + oRoleRightCollection.RollBackTransaction();
                    // permissionList was changed above; it mirrors the stored rights again
                    result += oRoleRightCollection.GetRoleRights(oRoleRightCollection.GetProvider(), int.Parse(roleNode), ref permissionList);
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches the access items of the given groups, narrowed by the version range in
        /// SysConfig, and appends them to myItemList.
        /// </summary>
        private Result GetAccessIdList(ArrayList myGroupList, ref ArrayList myItemList)
        {
            Result result = Result.Success;

            ArrayList myColl = null;
            IAccessItemCollection myAccessItemColl = (IAccessItemCollection)NewComponent("Welririx.Core.AccessControl.AccessItemCollection", CurrentUser);

            int myGroupCount = myGroupList.Count;
            // More than 500 groups are queried in chunks of at most 500, so 1200 groups give
            // chunks of 500, 500 and 200. The loop stops at the first failed chunk, and items from
            // earlier chunks stay in myItemList.
            if (myGroupCount > 500)
            {
                for (int i = 0; i < myGroupCount; )
                {
                    ArrayList arList = new ArrayList();
                    int myBeginIndex = i;
                    int myCount = myGroupCount - i;
                    if (myCount > 500)
                        myCount = 500;

                    i += myCount;

                    for (int j = myBeginIndex; j < i; j++)
                        arList.Add(myGroupList[j]);

                    DBOperativeCollection myCriterias = new DBOperativeCollection();
                    myCriterias.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessItem.AccessGroup.AccessGroupKey", ComparisonOperator.EIN, arList));

                    // When a low bound is set, a nested condition on AccessItem.LowVersion is
                    // added. It is built from an NCN test against "null" and a test of less than
                    // or equal to the bound, passed with the OR and AND concatenators. An empty
                    // bound adds nothing.
                    if((myCriterias != null) && (ServerApplication.SysConfig.LowAccessVersion != ""))
                    {
                        DBOperativeCollection myLowVerCritColl = new DBOperativeCollection();
                        myLowVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.LowVersion", ComparisonOperator.NCN, "null")));
                        myLowVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.LowVersion", ComparisonOperator.LE, ServerApplication.SysConfig.LowAccessVersion)));

                        myCriterias.Add(new IDOpNestCollection(myLowVerCritColl, Concatinator.OR, Concatinator.AND));
                    }

                    // The high bound works the same way on AccessItem.HighVersion, with greater
                    // than or equal to the bound.
                    if((myCriterias != null) && (ServerApplication.SysConfig.HighAccessVersion != ""))
                    {
                        DBOperativeCollection myHighVerCritColl = new DBOperativeCollection();
                        myHighVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.HighVersion", ComparisonOperator.NCN, "null")));
                        myHighVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.HighVersion", ComparisonOperator.GE, ServerApplication.SysConfig.HighAccessVersion)));

                        myCriterias.Add(new IDOpNestCollection(myHighVerCritColl, Concatinator.OR, Concatinator.AND));
                    }

                    result = myAccessItemColl.GetAccessItemsByParentKey(CurrentUser.GetProvider(), myCriterias,ref myColl);
                    if (result.IsSuccess && myColl != null)
                    {
                        foreach (object obj in myColl)
                        {
                            myItemList.Add(obj);
                        }
                    }

                    if (result.HasFailed)
                        break;
                }
            }

            else 
            {
                // Up to 500 groups go into a single query with the same version conditions.
                DBOperativeCollection myCriterias = new DBOperativeCollection();
                myCriterias.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessItem.AccessGroup.AccessGroupKey", ComparisonOperator.EIN, myGroupList));

                if((myCriterias != null) && (ServerApplication.SysConfig.LowAccessVersion != ""))
                {
                    DBOperativeCollection myLowVerCritColl = new DBOperativeCollection();
                    myLowVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.LowVersion", ComparisonOperator.NCN, "null")));
                    myLowVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.LowVersion", ComparisonOperator.LE, ServerApplication.SysConfig.LowAccessVersion)));

                    myCriterias.Add(new IDOpNestCollection(myLowVerCritColl, Concatinator.OR, Concatinator.AND));
                }

                if((myCriterias != null) && (ServerApplication.SysConfig.HighAccessVersion != ""))
                {
                    DBOperativeCollection myHighVerCritColl = new DBOperativeCollection();
                    myHighVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.HighVersion", ComparisonOperator.NCN, "null")));
                    myHighVerCritColl.Add((new IDOperativeByCommonID("Core.AccessControl", "AccessItem.HighVersion", ComparisonOperator.GE, ServerApplication.SysConfig.HighAccessVersion)));

                    myCriterias.Add(new IDOpNestCollection(myHighVerCritColl, Concatinator.OR, Concatinator.AND));
                }

                result = myAccessItemColl.GetAccessItemsByParentKey(CurrentUser.GetProvider(), myCriterias,ref myColl);

                if (result.IsSuccess && myColl != null)
                {
                    foreach (object obj in myColl)
                    {
                        myItemList.Add(obj);
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Resets the product version, then closes the view the way it was opened: CloseView when
		/// standalone, CloseModalView when modal.
		/// </summary>
		public void CloseRightWin()
		{
			ServerApplication.SysConfig.ResetProductVersion();

			if (isModalWindow==0)
				CloseView();
			else
				CloseModalView();
		}

		/// <summary>
		/// Rebuilds groupTree, parentGroupList and itemTree from the server, marks the items the
		/// role holds, and then passes each item's state up through its parent groups.
		/// </summary>
		private Result BuildServerPermissionTree()
		{
			Result result = Result.Success;

			groupTree = new Hashtable();
			parentGroupList = new Hashtable();
			itemTree = new Hashtable();

			ArrayList itemList = null;
			ArrayList groupList = null;

			// Groups are loaded only if the items loaded. A failed load returns early with empty
			// tables.
			result = LoadAccessItems(out itemList);
			if (result.IsSuccess)
			{
				result = LoadAccessGroups(out groupList);
			}

			if (result.IsSuccess)
			{
				if (groupList.Count>0)
				{
					for(int i = 0; i < groupList.Count; i++)
					{
						PermissionInfo myNode = new PermissionInfo();
						IPermissionName obj = (IPermissionName)groupList[i];
						myNode.Key = obj.GroupKey;
						myNode.PermissionName = obj.GroupName;
						myNode.ParentLink = obj.GroupParent;
						myNode.DisplayItem = obj.Display;
						// Groups start with no state, and CheckParentNode fills it from their
						// items.
						myNode.Status = TreeCheckedState.None;

						groupTree.Add(obj.GroupKey,myNode);

						if (parentGroupList.Contains(myNode.ParentLink))
						{
							((ArrayList)parentGroupList[myNode.ParentLink]).Add(myNode);
						}
						else
						{
							ArrayList tempList = new ArrayList();
							tempList.Add(myNode);
							parentGroupList.Add(myNode.ParentLink,tempList);
						}
					}
				}


				if (itemList.Count>0)
				{
					for(int i = 0; i < itemList.Count; i++)
					{
						PermissionInfo myNode = new PermissionInfo();
						IPermissionName obj = (IPermissionName)itemList[i];
						myNode.Key = obj.GroupKey;
						myNode.PermissionName = obj.GroupName;
						myNode.ParentLink = obj.GroupParent;
						myNode.DisplayItem = obj.Display;
						// Items start as Full; the ones the role holds are changed to Part below.
						myNode.Status = TreeCheckedState.Full;

						itemTree.Add(obj.GroupKey,myNode);
					}
				}

                IRoleRightCollection oRoleRightColl = (IRoleRightCollection)CompList.GetByID("Right");
				// permissionList is filled for roleNode. Each value is an access id, and a
				// matching item in itemTree is marked Part.
				result = oRoleRightColl.GetRoleRights(oRoleRightColl.GetProvider(), int.Parse(roleNode), ref permissionList);
				if (result.IsSuccess )
				{
					IDictionaryEnumerator enumer = permissionList.GetEnumerator();
					while (enumer.MoveNext())
					{
						int accessItem = (int)enumer.Value;
						if (itemTree.ContainsKey(accessItem))
						{
							PermissionInfo tempItem =(PermissionInfo)itemTree[accessItem];
							tempItem.Status = TreeCheckedState.Part;
						}
					}
				}

				// Each item that is not directly under root passes its state up its parent chain.
				foreach (DictionaryEntry de in itemTree)
				{
					PermissionInfo node = (PermissionInfo)de.Value;

					if (node.ParentLink != root)
						CheckParentNode(node.ParentLink, node.Status);
				}
			}

			return result;
		}

		/// <summary>
		/// Walks from node up toward root, combining the carried child state into each group's
		/// Status with a bitwise OR and carrying the combined value to the next parent.
		/// </summary>
		private Result CheckParentNode(int node, TreeCheckedState childS)
		{
			Result result = Result.Success;

			int next = node;
			TreeCheckedState temp = childS;

			while (next!=root)
			{
				// The walk stops at a key missing from groupTree, at a hidden group, or at a group
				// whose Status already equals the carried state.
				if (!groupTree.ContainsKey(next))
					break;

				PermissionInfo parentRef = (PermissionInfo) groupTree[next];

                if (!parentRef.DisplayItem || parentRef.Status == temp)
                    break;

				parentRef.Status |= temp;
				temp = parentRef.Status;
				next = parentRef.ParentLink;
			}

			return result;
		}

		/// <summary>
		/// Sends add commands for the direct children of parentNode only, groups first and then
		/// items, each with its menu and checked state.
		/// </summary>
		private Result BuildPemissionTree(int parentNode)
		{
			Result result = Result.Success;
			string sNewGroup="";
			string sNewPermission="";
			string sRenameGroup="";
			string sDeleteGroup="";
			string sRenamePermission="";
			string sDeletePermission="";
			TreeNodeWeb node = null;
			// With both tables empty, the tree is only told that parentNode has no children.
			if (groupTree.Count != 0 || itemTree.Count != 0)
			{
				ServerApplication.Strings.LoadLocalString(ref sNewGroup,this,"CreateAccessGroup");
				ServerApplication.Strings.LoadLocalString(ref sNewPermission,this,"CreatePermission");
				ServerApplication.Strings.LoadLocalString(ref sRenameGroup,this,"RenameGroup");
				ServerApplication.Strings.LoadLocalString(ref sDeleteGroup,this,"DeleteGroup");

				IDictionaryEnumerator enumer = groupTree.GetEnumerator();
				while (enumer.MoveNext())
				{
					PermissionInfo myNode = (PermissionInfo) enumer.Value;

					// Hidden groups are shown only in standalone mode, while items have no such
					// filter.
					if (myNode.DisplayItem || isModalWindow==0)
					{
						if (myNode.ParentLink == parentNode)
						{
							int keyNum = (int) enumer.Key;
							string displayName = myNode.PermissionName;
							int itemId = FindAccessItemForGrp(keyNum);
							if (itemId!=0)
								displayName = displayName + " (" + itemId + ")";

							node = new TreeNodeWeb(keyNum.ToString(),displayName);

							if (itemId!=0)
								node.IsThreeStateParent = true;

							// Add popup menu
							node.ContextMenu.Add(new MenuCommand(sNewGroup,"AddAccessGroup"));
							node.ContextMenu.Add(new MenuCommand(sNewPermission,"AddRight"));
							node.ContextMenu.Add(new MenuCommand(sRenameGroup,"RenameGroup"));
                            if (ServerApplication.IsAgencyEnancement(keyNum))
                                node.ContextMenu.Add(new MenuCommand(sDeleteGroup,"DeleteAccessGroup"));

							node.IconUrl = "accessgroup";
							node.HasCheckBox = true;
							node.IsSortedByText = true;
							// A group with no state is shown Full; otherwise its combined Status
							// is shown.
							if (myNode.Status == TreeCheckedState.None)
								node.CheckedState = TreeCheckedState.Full;
							else
								node.CheckedState = myNode.Status;
							
							if (parentNode==root)
Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),"Root",node,false));
							else
							Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),parentNode.ToString(),node,false));
						}
					}
				}

				ServerApplication.Strings.LoadLocalString(ref sRenamePermission,this,"RenamePermission");
                ServerApplication.Strings.LoadLocalString(ref sDeletePermission,this,"DeletePermission");

				IDictionaryEnumerator enumer1 = itemTree.GetEnumerator();
				while (enumer1.MoveNext())
				{
					PermissionInfo myNode = (PermissionInfo) enumer1.Value;
					if (myNode.ParentLink == parentNode)
					{
						string keyNum = enumer1.Key.ToString();

						// Same id_accid and name(id) format that BackFromRight uses, so the two
						// paths produce matching nodes.
						node = new TreeNodeWeb(keyNum+"_accid",myNode.PermissionName + "(" + keyNum + ")");

                        node.MightHaveChildren = false;

                        node.HasCheckBox = true;
                        if (myNode.DisplayItem)
                            node.IsThreeStateSpecialChild = true;
                        else
							{
                            node.ContextMenu.Add(new MenuCommand(sRenamePermission,"RenameRight"));
                            if (ServerApplication.IsAgencyEnancement((int)enumer1.Key))
                                node.ContextMenu.Add(new MenuCommand(sDeletePermission,"DeleteAccessItem"));

                            node.IconUrl = "accessitem";
                            node.IsSortedByText = true;
							}

						// Item boxes show the Status set in BuildServerPermissionTree.
						node.CheckedState = myNode.Status;

						if (parentNode==root)
							Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),"Root",node,false));
						else
							Page.AddCommand(new CmdAddTreeNode(GetDecoratedName("RightsTree"),parentNode.ToString(),node,false));
					}
				}

				// node stays null only if no group or item was sent, and then the tree is told
				// this parent has no children.
				if (node == null)
				{
					if (parentNode==root)
						Page.AddCommand(new CmdNoMoreTreeNodes(GetDecoratedName("RightsTree"),"Root"));
					else
						Page.AddCommand(new CmdNoMoreTreeNodes(GetDecoratedName("RightsTree"),parentNode.ToString()));
				}
			}
			else
			{
				if (parentNode==root)
					Page.AddCommand(new CmdNoMoreTreeNodes(GetDecoratedName("RightsTree"),"Root"));
				else
					Page.AddCommand(new CmdNoMoreTreeNodes(GetDecoratedName("RightsTree"),parentNode.ToString()));

			}
			// For the top level only, the tree's state change list is reset, and the result of
			// that command is added to result.
			if (parentNode == root)
				result = result + Page.AddCommand(new CmdTreeResetStateChangeList(GetDecoratedName("RightsTree")));

			return result;
		}

		/// <summary>
		/// Returns the id of an item under parentKey that has DisplayItem set, or 0 when there is
		/// none. When several items match, Hashtable enumeration order decides which one is
		/// returned.
		/// </summary>
		private int FindAccessItemForGrp(int parentKey)
		{
			int val = 0;

			IDictionaryEnumerator enumer = itemTree.GetEnumerator();
			while (enumer.MoveNext())
			{
				PermissionInfo myNode = (PermissionInfo) enumer.Value;
				if (myNode.DisplayItem && myNode.ParentLink == parentKey)
				{
					val = (int) enumer.Key;
					break;
				}
			}
			return val;
		}

		/// <summary>
		/// Only item nodes, whose ids contain an underscore, open the child applet, which gets the
		/// numeric part and "Update".
		/// </summary>
		public void RenameRight()
		{
			TreeSelectionState treeState =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

			string nodeID = treeState.ActionNodeId;

			if (nodeID.IndexOf("_")>0)
			{
				string[] s = nodeID.Split('_');
			
				CallChildApplet("Welririx.Core.AccessControl.AddRightApplet",new EventDelegate(BackFromRight),new object[] {s[0],"Update"});
			}
		}

        /// <summary>
        /// Deletes the item on the action node. The itemTree entry and the tree node are removed
        /// only after a successful commit.
        /// </summary>
        public Result DeleteAccessItem()
        {
            Result result = Result.Success;
            TreeSelectionState treeState =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

            string nodeID = treeState.ActionNodeId;

            if (nodeID.IndexOf("_")>0)
            {
                string[] s = nodeID.Split('_');

                IAccessItem iAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem", CurrentUser);
                iAccessItem.AccessId = int.Parse(s[0]);
                result = iAccessItem.Load();

                if (result.IsSuccess && result != Result.NoDataFound)
                {
                    int nAccGrpKey = iAccessItem.AccessGroup.AccessGroupKey ;

                    // The delete runs inside the user's provider transaction, and a failed delete
                    // is rolled back with its failure returned.
                    result = CurrentUser.GetProvider().BeginTransaction();
                    if (result.IsSuccess)
                    {
                        result = iAccessItem.Delete();
                        if (result.IsSuccess)
                            result =  CurrentUser.GetProvider().Commit();
                        else
                            CurrentUser.GetProvider().Rollback();

                        if (result.IsSuccess)
                        {
                            itemTree.Remove(int.Parse(s[0]));
                            Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName("RightsTree"),nodeID));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The group's node id and "Update" go to the child applet, and BackFromAccessGroup takes
        /// the reply.
        /// </summary>
        public void RenameGroup()
        {
            TreeSelectionState treeState =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

            string nodeID = treeState.ActionNodeId;

            CallChildApplet("Welririx.Core.AccessControl.AddAccessGroupApplet",new EventDelegate(BackFromAccessGroup),new object[] {nodeID,"Update"});
        }

        /// <summary>
        /// Deletes the group on the action node. Item nodes and Root are ignored.
        /// </summary>
        public Result DeleteAccessGroup()
        {
            Result result = Result.Success;
            string msg = "";
            TreeSelectionState treeState =  GetControlValue(GetDecoratedName("RightsTree")) as TreeSelectionState;

            string nodeID = treeState.ActionNodeId;

            if (nodeID.IndexOf("_")<=0 && !nodeID.Equals("Root"))
            {
                IAccessUser ouser = this.CurrentUser;
                IAccessGroupCollection iAccessGroupColl = (IAccessGroupCollection)NewComponent("Welririx.Core.AccessControl.AccessGroupCollection", ouser);

                // Loading with AccessGroupParent set to this key looks for child groups.
                // NoDataFound means there are none and the delete goes ahead; otherwise the
                // localized DeleteAccessGroup message is shown.
                iAccessGroupColl.AccessGroupParent = int.Parse(nodeID);
                result = iAccessGroupColl.Load();
                if (result.IsSuccess)
                {
                    if(result == Result.NoDataFound)
                    {
                        IAccessGroup iAccessGroup = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup", ouser);
                        iAccessGroup.AccessGroupKey = int.Parse(nodeID);
                        result = iAccessGroup.Load();

                        if (result.IsSuccess && result != Result.NoDataFound)
                        {
                            // The parent key and the group's own key are read before the delete,
                            // so the parent's child list can be updated afterwards.
                            int parentGroupKey = iAccessGroup.AccessGroupParent.AccessGroupKey;
                            int myKey = iAccessGroup.AccessGroupKey;

                            result = CurrentUser.GetProvider().BeginTransaction();
                            if (result.IsSuccess)
                            {
                                result = iAccessGroup.Delete();
                                if (result.IsSuccess)
                                    result =  CurrentUser.GetProvider().Commit();
                                else
                                    CurrentUser.GetProvider().Rollback();

                                if (result.IsSuccess)
                                {
                                    // After the commit the group leaves groupTree, its parent's
                                    // child list and the tree.
                                    groupTree.Remove(int.Parse(nodeID));
                                    if (parentGroupList.Contains(parentGroupKey))
                                    {
                                        ArrayList mList = (ArrayList)parentGroupList[parentGroupKey];
                                        object myObj = null;
                                        foreach (PermissionInfo item in mList)
                                        {
                                            if (item.Key==myKey)
                                            {
                                                myObj = item;
                                                break;
                                            }
                                        }
                                        if (myObj!=null)
                                            mList.Remove(myObj);
                                    }

                                    Page.AddCommand(new CmdTreeDeleteNode(GetDecoratedName("RightsTree"),nodeID));
                                }
                            }
                        }
                    }
                    else
                    {
                        ServerApplication.Strings.LoadLocalString(ref msg,this,"DeleteAccessGroup");
                        OpenMessageBox(msg);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Removes the first IPermissionName whose GroupKey equals nodeKey and returns success
        /// whether or not one was found.
        /// </summary>
        private Result DeleteItemFromArrayList(int nodeKey, ArrayList myList)
        {
            Result result = Result.Success;

            for (int i = 0 ; i < myList.Count; i++)
            {
                IPermissionName item = (IPermissionName)myList[i];
                if (item.GroupKey == nodeKey)
                {
                    myList.Remove(myList[i]);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// True only when the item has a non-blank HighVersion, no high bound is set in SysConfig,
        /// and the item's HighVersion sorts before the core assembly version in a string
        /// comparison.
        /// </summary>
        private bool IsAccessItemExpired(IAccessItem oAccessItem) 
        {
            bool bExpired = false;
            if((oAccessItem.HighVersion.Trim().CompareTo(String.Empty) != 0) && (ServerApplication.SysConfig.HighAccessVersion.Trim().CompareTo(String.Empty) == 0) && (oAccessItem.HighVersion.CompareTo(sCurrentCoreVersion) < 0))
            {
                bExpired = true;
            }
            return bExpired;
        }

        /// <summary>
        /// False only when the item has a non-blank LowVersion, no low bound is set in SysConfig,
        /// and the item's LowVersion sorts after the core assembly version in a string comparison.
        /// </summary>
        private bool IsAccessItemEffective(IAccessItem oAccessItem)
        {
            bool bEffective = true;
            if((oAccessItem.LowVersion.Trim().CompareTo(String.Empty) != 0) && (ServerApplication.SysConfig.LowAccessVersion.Trim().CompareTo(String.Empty) == 0) && (oAccessItem.LowVersion.CompareTo(sCurrentCoreVersion) > 0))
            {
                bEffective = false;
            }
            return bEffective;
        }

        /// <summary>
        /// Same test as IsAccessItemExpired, applied to a group's HighVersion.
        /// </summary>
        private bool IsAccessGroupExpired(IAccessGroup oAccessGrp) 
        {
            bool bExpired = false;
            if((oAccessGrp.HighVersion.Trim().CompareTo(String.Empty) != 0) && (ServerApplication.SysConfig.HighAccessVersion.Trim().CompareTo(String.Empty) == 0) && (oAccessGrp.HighVersion.CompareTo(sCurrentCoreVersion) < 0))
            {
                bExpired = true;
            }
            return bExpired;
        }

        /// <summary>
        /// Same test as IsAccessItemEffective, applied to a group's LowVersion.
        /// </summary>
        private bool IsAccessGroupEffective(IAccessGroup oAccessGrp)
        {
            bool bEffective = true;
            if((oAccessGrp.LowVersion.Trim().CompareTo(String.Empty) != 0) && (ServerApplication.SysConfig.LowAccessVersion.Trim().CompareTo(String.Empty) == 0) && (oAccessGrp.LowVersion.CompareTo(sCurrentCoreVersion) > 0))
            {
                bEffective = false;
            }
            return bEffective;
        }
    }
}
