/*
 * Runs the role-administration screen. It shows a tree of roles keyed by role key and one shared
 * grid, RoleList, which is rebuilt to show subroles, role members, a permissions link or filters
 * depending on the node picked. Expanding a node (InitialLoad, InitMenu) calls GetChildrenNodes,
 * which loads the subroles of a parent key and queues CmdAddTreeNode commands to the page. A role
 * without subroles gets Users_, Rights_ and optionally Filters_ child nodes. Clicking a node goes
 * through GetRoleInfo, which parses the node id and picks a grid builder. The id of the last node
 * acted on is kept in m_ParentKey and saved in page state, so callbacks from child applets and
 * DeleteARow can tell which role they belong to.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Text;
using Welririx;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.ServerApplication;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Works with two components registered in SetDefaultValues: aRole and RoleUsers. RoleUsers is
	/// the bind group behind the member view of RoleList. Tree ids are either a role key as text,
	/// the literal "Root" for the key held in root, or a section and key joined by an underscore,
	/// such as "Users_12".
	/// </summary>
	public class AccessApplet : VisualApplet
	{
        //Used to specify the control Id of the role tree on AccessRole.aspx
        private const string AccessControlTreeId = "Tree2";
        //Used to specify the information in a tree node
        private string m_ParentKey;
        //Variable for fetching group name
        private Hashtable groupNameList;     


        #region "Init Page"
        //Overrides the need to navigate before using the applet
        public override Result InitView()
        {
            // Points at the same page that PageUrl returns, so the applet can open without a prior
            // navigation.
            return SetViewPage(PagePath + "/AccessRole.aspx");
        }
        //Called by the applet framework and used to initialise the screen.
        protected override Result InitialLoad()
        {
            // Builds the top-level tree nodes under root without touching the grid, then fills
            // RoleList through GetRoleGrid with initial 0. The results of both calls are combined
            // with +=.
            Result result = Result.Success;
            //Get the top nodes
            result = GetChildrenNodes(root, false);
            //Check if the current user is the administrator
            if (!CurrentUser.RoleAdministrator) {					//if not the administrator, the grid's read only
                // On first load the server-side Grid control is configured directly. Later
                // postbacks work through the GridState from GetControlValue instead. These flags
                // make the role list read-only for anyone who is not a role administrator.
                Grid RoleList = (Grid)FindControl("RoleList");
                RoleList.CanAdd = false;
                RoleList.CanDelete = false;
                RoleList.CanEdit = false;
            }
            
            //Get the roles in the root group
            result += GetRoleGrid(root, 0);		
                        
            return result;
        }
        //This is the method that is called when used in the VisualComposition mechanism
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();
            // The "aRole" id here matches the AccessRole component that SetDefaultValues adds
            // under the same id.
            BusObjColl.Add(new BusObjPageItem("AccessRole.aspx", "Welririx.Core.AccessControl.AccessApplet", "aRole"));
            return Result.Success;
        }
        #endregion
        #region "Define Visual Page Url"
        //Used to specify the page url
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/AccessRole.aspx";
            }
        }
        #endregion
        #region "Set default value in Page state"
        //The applet framework calls this to initialise all objects
        protected override Result SetDefaultValues()
        {
            // The base defaults are set first, then the two components are added. "RoleUsers" is
            // the id that SetupUserGrid binds to and that AddUsersToRole, BackFromUser, DeleteARow
            // and GetUsersGrid look up with CompList.GetById.
            Result result = base.SetDefaultValues();

            //Add Access Role Object
            CompList.Add("Welririx.Core.AccessControl.AccessRole","aRole");
            //Add Role User Collection Object
            CompList.Add("Welririx.Core.AccessControl.RoleUserCollection","RoleUsers");

            return result;			
        }
        #endregion
        #region "Save and Retrieve State Settings"
        //Override this method to load state settings from the page being loaded.
        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();

            // m_ParentKey stays null until a tree handler has stored a node id. DeleteARow checks
            // for null before using it in its role branch.
            m_ParentKey = (string)GetStateValue("PARENT_KEY");
            return result;
        }

        //Save state settings
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
            // Saving the node id of the last tree action lets it survive the round trip to child
            // applets such as AddUserToRoleApplet. Their callbacks read the role key back from
            // m_ParentKey.
            SaveStateValue("PARENT_KEY", m_ParentKey);
        }
        //clean up state settings
        protected override void CleanUpStateSettings()
        {

            base.CleanUpStateSettings();

            // Drops PARENT_KEY together with the base state, so a later visit starts with
            // m_ParentKey null.
            ClearStateValue("PARENT_KEY");
        }
        #endregion
        #region "Grid Setup"
        //Define the columns in the RoleList grid state
        //Rkey: Role key (Hidden column)
        //Rkey2: Role Name
        //Rkey3: Role Description
        private void SetupRoleGrid(GridState gridModify,DataTable dataTable) {
            // Builds the subrole layout on a GridState: hidden key, name and description, with ids
            // Rkey, Rkey2 and Rkey3. The caller gets back an empty DataTable with matching column
            // names, to be filled one row per role in that same order.
            string Rkey="";
            string Rkey2="";
            string Rkey3="";
            Strings.LoadLocalString(ref Rkey,this,"RoleKey");
            Strings.LoadLocalString(ref Rkey2,this,"RoleName");
            Strings.LoadLocalString(ref Rkey3,this,"RoleDescription");
            //Clean all columns
            gridModify.ClearColumns();
            // An empty Bind takes the grid off the RoleUsers collection, so it shows table data.
            // SetupUserGrid sets the bind back, and DeleteARow reads Bind to tell which view is
            // showing.
            gridModify.Bind = "";
			GridColumn Rkey_Col=new GridColumn("Rkey",Rkey,null);
			GridColumn Rkey2_Col=new GridColumn("Rkey2",Rkey2,null);
			GridColumn Rkey3_Col=new GridColumn("Rkey3",Rkey3,null);
            // Columns reach the grid only through ApplyGridPrefs, which may reorder them from
            // saved preferences.
            ApplyGridPrefs(gridModify, new GridColumn[] { Rkey_Col, Rkey2_Col, Rkey3_Col });
            Rkey_Col.HideAlways=true;		//Key column is hidden
            gridModify.CanDelete=true;		//Can delete
            gridModify.Sort(Rkey2_Col);	//Sort by Rkey2
            gridModify.SetKeyColumn(Rkey_Col);	//Key column name is "Rkey"

            // Column names must match the GridColumn ids, so each row of key, name and description
            // lands in the right column.
            dataTable.Columns.Add("Rkey");
            dataTable.Columns.Add("Rkey2");
            dataTable.Columns.Add("Rkey3");
        }

        /// <summary>
        /// Adds columns to a grid in the user's saved order. The preference lookup uses page
        /// "NewView.aspx", control "RoleList" and an id built by GetUniqueID from the column ids,
        /// so each column set has its own entry. The role and right layouts pass the same three
        /// ids, Rkey, Rkey2 and Rkey3, and so share one entry.
        /// </summary>
        private void ApplyGridPrefs(GridState grid, IEnumerable<GridColumn> columns)
        {
            // The cast requires PreferenceService to be a ControlPreferenceService; any other type
            // throws InvalidCastException here.
            var prefs = (Core.Prefs.ControlPreferenceService)PreferenceService;
            var columnIds = new List<string>();
            var columnCollection = new GridColumnCollection();
            foreach (var column in columns)
            {
                columnIds.Add(column.ID);
                columnCollection.Add(column);
            }
            var gridPrefs = prefs.GetPreference<GridPreferences>("NewView.aspx", "RoleList", Core.Prefs.ControlPreferenceService.GetUniqueID(columnIds.ToArray()));
            // With no saved preference, the columns keep the order the caller passed.
            if (gridPrefs != null)
            {
                columnCollection.ReorderColumns(gridPrefs.ColumnPreference);
            }
            foreach (GridColumn column in columnCollection)
            {
                grid.AddColumn(column);
            }
        }

        //Define the columns in the RoleList grid
        //Gkey: Role key (Hidden column)
        //Gkey2: Role Name
        //Gkey3: Role Description
        private void SetupRoleGrid(Grid gridModify,DataTable dataTable) {
            // Used only by GetRoleGrid on first load (initial 0), where the page's Grid control is
            // at hand. Unlike the GridState overload, it uses ids Gkey, Gkey2 and Gkey3. It also
            // neither clears existing columns nor applies saved preferences. Sorting and the key
            // column are set by id string.
            string Gkey="";
            string Gkey2="";
            string Gkey3="";
            Strings.LoadLocalString(ref Gkey,this,"RoleKey");
            Strings.LoadLocalString(ref Gkey2,this,"RoleName");
            Strings.LoadLocalString(ref Gkey3,this,"RoleDescription");
			GridColumn Gkey_Col=new GridColumn("Gkey",Gkey,null);
			GridColumn Gkey2_Col=new GridColumn("Gkey2",Gkey2,null);
			GridColumn Gkey3_Col=new GridColumn("Gkey3",Gkey3,null);
            //Attention, this set is different from that the gridstate set
            Gkey_Col.HideAlways=true;		//Key column is hidden
            gridModify.Columns.Add(Gkey_Col);
            gridModify.Columns.Add(Gkey2_Col);
            gridModify.Columns.Add(Gkey3_Col);
            gridModify.SortColumn="Gkey2";		//Sort by Gkey2
            gridModify.KeyColumn="Gkey";		//Key column name is "Gkey"
            gridModify.CanDelete=true;		//Can delete
            //Attention, this set is different from that the gridstate set
            dataTable.Columns.Add("Gkey");
            dataTable.Columns.Add("Gkey2");
            dataTable.Columns.Add("Gkey3");
			
        }

        //Define the columns in the UserList
        //Ukey : User key    (Hidden column) 
        //Ukey2: User name
        //Ukey3: First Name
        //Ukey4: Last Name
        private void SetupUserGrid(GridState grid) {
            string Ukey="";
            string Ukey2="";
            string Ukey3="";	//first name
            string Ukey4="";	//last name
            Strings.LoadLocalString(ref Ukey,this,"UserKey");
            Strings.LoadLocalString(ref Ukey2,this,"UserName");
            Strings.LoadLocalString(ref Ukey3,this,"FirstName");
            Strings.LoadLocalString(ref Ukey4,this,"LastName");

            //Reset bind group
            //Bind group "RoleUsers" is corresponding to the class Welririx.Core.AccessControl.RoleUserCollection, defined in State settings
			if (grid.Bind != "RoleUsers") {
             	grid.Bind = "RoleUsers";
			}
            //Clean the data and columns for expression

            grid.ClearData();
            grid.ClearColumns();
            grid.DataSource = null;	// use bound/expression data
            GridColumn Ukey_Col=new GridColumn("Ukey",Ukey,null);
            GridColumn Ukey2_Col=new GridColumn("Ukey2",Ukey2,null);
            GridColumn Ukey3_Col = new GridColumn("Ukey3", Ukey3, null);
            GridColumn Ukey4_Col = new GridColumn("Ukey4", Ukey4, null);

            Ukey_Col.HideAlways=true;
            // The zoom on the user name opens UserApplet with the value of the hidden Ukey column.
            // On return the framework calls BackFromUser, which reloads the edited member.
            Ukey2_Col.ZoomColumn=Ukey_Col.ID;
            Ukey2_Col.Zoom="Welririx.Core.AccessControl.UserApplet";
            Ukey2_Col.ZoomDelegate="BackFromUser";			//When in edit mode, click on the zoom image button goes to UserApplet and update the info in UserApplet
            //grid enhancement. made default column sort on first visible
            grid.Sort(Ukey2_Col);
            grid.SetKeyColumn(Ukey_Col);
            grid.CanDelete=true;		//Can delete
            grid.SortAscending=true;		//sort by ascending(default)
			
			//user key, user name, firstname, lastname
			
            //Following are bind to RoleUserCollection 
            Ukey_Col.Bind="User.UserKey";
            Ukey2_Col.Bind="User.UserName";
            Ukey3_Col.Bind="User.Employee.Contact.Identity.FirstName";
            Ukey4_Col.Bind="User.Employee.Contact.Identity.LastName";

            // Preferences are applied after every bind path and flag is set, with the key column
            // first in the list passed.
            ApplyGridPrefs(grid, new GridColumn[] { Ukey_Col, Ukey2_Col, Ukey3_Col, Ukey4_Col });
        }

        //Define the columns in the RightGrid
        //Rkey: the rolekey (hidden)
        //Rkey2: Defined the width of blank line in the grid
        //Rkey3: middle of the row, displayed by default
        private void SetupRightGrid(GridState gridModify,DataTable dataTable) {
            // Builds the one-row permissions layout. Rkey holds the role key hidden, Rkey2 is a
            // blank-headed column 150 wide, and Rkey3 holds a link text whose zoom opens
            // RightApplet with the role key. Bind is not touched here; GetRightGrid clears it
            // before calling.
            string Access="";
            Strings.LoadLocalString(ref Access,this,"AccessID");
            //1. clean the column collection
            gridModify.ClearColumns();
            //2. Set new columns
			GridColumn Rkey_Col=new GridColumn("Rkey",Access,null);
			Rkey_Col.HideAlways=true;
			// The headers are a single space and a run of spaces, so both visible columns show
			// blank titles.
			GridColumn Rkey2_Col=new GridColumn("Rkey2"," ",null);												
			Rkey2_Col.Width=150;	
			GridColumn Rkey3_Col=new GridColumn("Rkey3","                    ",null);										
			Rkey3_Col.ZoomColumn=Rkey_Col.ID;											
			Rkey3_Col.Zoom="Welririx.Core.AccessControl.RightApplet";
            gridModify.Sort(Rkey3_Col);														
            gridModify.SetKeyColumn(Rkey_Col);												
            gridModify.CanDelete=false;								
            ApplyGridPrefs(gridModify, new GridColumn[] { Rkey_Col, Rkey2_Col, Rkey3_Col });
            dataTable.Columns.Add("Rkey");
            dataTable.Columns.Add("Rkey2");
            dataTable.Columns.Add("Rkey3");
        }
        #endregion

        #region "used to refresh the node" 
       
        //-----------------------------Generate tree node-------------------------------------
        public Result GetChildrenNodes(int parentNode, bool haveGrid)
        {
            // Callers that pass no showAllNodes get every context menu and the
            // Users/Permissions/Filters nodes.
            return GetChildrenNodes(parentNode, haveGrid, true);
        }
        //Generate tree node after getting the request
        //sibling nodes & child node were all written in subroles table
        public Result GetChildrenNodes(int parentNode,bool haveGrid, bool showAllNodes)
        {
            // Loads the subroles of parentNode and queues tree commands for them. If there are
            // none and the parent is a real role (showAllNodes set), it adds Users_, Rights_ and,
            // when enabled, Filters_ nodes. Otherwise it tells the tree the node has no children.
            // When subroles exist, each becomes a node, and with haveGrid a RoleList row. The
            // returned result is the last one assigned, which may come from a membership or role
            // check, not from the subrole load.
            Result result = Result.Success;
            string _tmpstr ="";
            string _tmpstr2 ="";
            //get the grid in the web page for update. add data is achieved by adding rows into a datatable
            GridState RoleList = (GridState)GetControlValue("RoleList");
            DataTable dataTable1 = new DataTable();
            //Add two columns for Rkey, rolekey; Rkey2, rolename; Rkey3, roledescription to the grid
            if(haveGrid==true) {
                SetupRoleGrid(RoleList, dataTable1);
                RoleList.AddData(dataTable1);
            }
            //sub-role
            IAccessUser _CurUser=CurrentUser;
            // RoleParent acts as the filter: Load brings back the subrole links whose parent is
            // this key.
            ISubRoleCollection SubRoleColl=(ISubRoleCollection)NewComponent("Welririx.Core.AccessControl.SubRoleCollection",_CurUser);
            SubRoleColl.RoleParent=parentNode;
            result = SubRoleColl.Load();
            if(result.IsSuccess)
            {
                // NoDataFound counts as success but carries its own code, which is how an empty
                // parent is told apart from one with children.
                if (result.Code == Result.NoDataFound.Code)									//If no children found for the node
                {
                    // The root key never gets Users/Permissions/Filters nodes. For role 12 the
                    // nodes get ids "Users_12", "Rights_12" and "Filters_12". Their underscore is
                    // what InitMenu, GetRoleInfo, UpdateUserGrp and DeleteARow test with
                    // IndexOf("_") > 0.
                    if (parentNode != root &&  showAllNodes )					 //If is not the root node, add "users" directly
                    {
                        TreeNodeWeb UserTreeNode = new TreeNodeWeb("Users_" + parentNode, "Users");   //add the node for children
                        UserTreeNode.IconUrl = "none";            
                        UserTreeNode.MightHaveChildren = false;
                        // A non-administrator gets the Select users command only if a RoleUser row
                        // links the current user to this role. That requires the role, the user
                        // and the mapping to load, with data found. Any failure or empty result
                        // leaves the menu off, and that result becomes the method's return value.
                        if (!_CurUser.RoleAdministrator)	//Only Role Administrator can modify the people of each group. otherwise, he/she can add the people of his/her belonged group                        
                        {
                            //if the current role is under the current user, show it 
                            IRoleUser _CurUserRole = (IRoleUser)NewComponent("Welririx.Core.AccessControl.RoleUser", _CurUser);
                            _CurUserRole.Role.RoleKey = parentNode;
                            result = _CurUserRole.Role.LoadByKey();
                            if (result.IsSuccess)
                            {
                                _CurUserRole.User.UserKey = _CurUser.UserKey;
                                result = _CurUserRole.User.LoadByKey();
                                if (result.IsSuccess)
                                {
                                    result = _CurUserRole.Load(); //returns the rows matching the criteria set. 
                                }
                            }
                            if (result.IsSuccess && result.Code != Result.NoDataFound.Code)
                            {
                                //Display the structured localized string in strings.
                                Strings.LoadLocalString(ref _tmpstr, this, "SelectUsers");
                                UserTreeNode.ContextMenu.Add(new MenuCommand(_tmpstr, "UpdateUserGrp"));
                            }
                        }
                        else
                        {
                            //Display the structured localized string in strings.
                            Strings.LoadLocalString(ref _tmpstr, this, "SelectUsers");
                            UserTreeNode.ContextMenu.Add(new MenuCommand(_tmpstr, "UpdateUserGrp"));
                        }
                        // The pseudo node is attached under the parent's own id, the role key as
                        // text.
                        Page.AddCommand(new CmdAddTreeNode(AccessControlTreeId, parentNode.ToString(), UserTreeNode));

						TreeNodeWeb AccessTreeNode = new TreeNodeWeb("Rights_" + parentNode, "Permissions");   //add the node for Permission
                        AccessTreeNode.IconUrl = "none";
                        // Only role administrators get permission commands. The two clone captions
                        // are fixed English text, while the others come from local strings.
                        if (_CurUser.RoleAdministrator)
                        {
							Strings.LoadLocalString(ref _tmpstr, this, "SpecifyPermission");
							AccessTreeNode.ContextMenu.Add(new MenuCommand(_tmpstr, "UpdateRight"));
                            AccessTreeNode.ContextMenu.Add(new MenuCommand("Clone Permissions to Existing Role", "CloneToExisting"));
                            AccessTreeNode.ContextMenu.Add(new MenuCommand("Clone Permissions to New Role", "CloneToNew"));
                        }
                        AccessTreeNode.MightHaveChildren = false;
                        Page.AddCommand(new CmdAddTreeNode(AccessControlTreeId, parentNode.ToString(), AccessTreeNode));

                        // The Filters node carries no context menu. It is added only while
                        // SysConfig.IsFiltersEnabled is true.
                        if (Welririx.Core.ServerApplication.SysConfig.IsFiltersEnabled)
                        {
                            // add Filter pseudo-node here
                            TreeNodeWeb FilterTreeNode = new TreeNodeWeb("Filters_" + parentNode, "Filters");
                            FilterTreeNode.MightHaveChildren = false;
                            FilterTreeNode.IconUrl = "none";
                            Page.AddCommand(new CmdAddTreeNode(AccessControlTreeId, parentNode.ToString(), FilterTreeNode));
                        }

                    }
                    else 
                    {
                        // Reached for the root with no subroles, or for any childless role when
                        // showAllNodes is false. The tree then shows the node as having no
                        // children.
                        Page.AddCommand(new CmdNoMoreTreeNodes(AccessControlTreeId, parentNode.ToString()));	
                    }
                }
                else
                {
                    // Each subrole loads its own role. A role that fails to load is left out of
                    // both the tree and the grid, and the loop goes on to the next.
                    foreach(ISubRole subrole in SubRoleColl)
                    {
                        IAccessRole _Role=subrole.Role;
                        result = _Role.Load();
                        if(result.IsSuccess)
                        {
                            string _roleName=_Role.RoleName;
                            int _roleKey=_Role.RoleKey;
                            string _roleDescription=_Role.RoleDescription;
                            // The node id is the role key as text, which later handlers turn back
                            // with int.Parse. IsSortedByText orders sibling nodes by role name.
                            TreeNodeWeb newNode = new TreeNodeWeb(_roleKey.ToString(),_roleName);
                            newNode.IsSortedByText=true;
                            // Non-administrators get a plain node with no context menu and no icon
                            // set here.
                            if(_CurUser.RoleAdministrator)
                            {
                                IRoleUserCollection _RoleUserColl = (IRoleUserCollection)(NewComponent("Welririx.Core.AccessControl.RoleUserCollection", _CurUser));
								
                                bool IsEndRole=false;
                                // The flag set here picks the menu. When true, the node offers
                                // Select users and Open role. When false, it offers Create role
                                // and Open role, and Select users is added only if HasChiled then
                                // sets the same flag to false. If the check fails, the node gets
                                // no menu and no icon.
                                result =_RoleUserColl .IsEndRole(_CurUser.GetProvider(),_roleKey,ref IsEndRole);
								
                                if(result.IsSuccess)
                                {
                                    //To check whether the role has children
                                    if (IsEndRole)		//If no children, open menu
                                    {  
                                        if(showAllNodes)
                                        {
                                            Strings.LoadLocalString(ref _tmpstr, this, "SelectUsers");
                                            Strings.LoadLocalString(ref _tmpstr2, this, "OpenRole");
                                            newNode.ContextMenu.Add(new MenuCommand(_tmpstr, "UpdateUserGrp"));
                                            newNode.ContextMenu.Add(new MenuCommand(_tmpstr2, "GetOneRole"));
                                        }
									newNode.IconUrl="page";	
                                    } 
                                    else 
                                    {
                                        if(showAllNodes)
                                        {
                                            Strings.LoadLocalString(ref _tmpstr, this, "CreateRole");								
                                            newNode.ContextMenu.Add(new MenuCommand(_tmpstr, "AddNewRole"));
                                            Strings.LoadLocalString(ref _tmpstr, this, "OpenRole");
                                            newNode.ContextMenu.Add(new MenuCommand(_tmpstr, "GetOneRole"));								
                                        }
									newNode.IconUrl="page";	
                                        // IsEndRole is reused as the out flag of HasChiled, so its
                                        // earlier value is overwritten before the test below.
                                        result = SubRoleColl.HasChiled(_CurUser.GetProvider(),_roleKey,ref IsEndRole);
                                        if(result.IsSuccess && IsEndRole==false) {
                                            if(showAllNodes)
                                            {
                                                Strings.LoadLocalString(ref _tmpstr, this, "SelectUsers");
                                                newNode.ContextMenu.Add(new MenuCommand(_tmpstr, "UpdateUserGrp"));
                                            }
                                        }
                                    }
                                }
                            }
                            // Top-level nodes hang under the tree id "Root", not under the text of
                            // the root key.
                            if(parentNode!=root)
                            {
                                Page.AddCommand(new CmdAddTreeNode(AccessControlTreeId,parentNode.ToString(),newNode));
                            }
                            else
                            {
                                Page.AddCommand(new CmdAddTreeNode(AccessControlTreeId,"Root",newNode));
                            }
                            // Row values follow the SetupRoleGrid column order: key, name,
                            // description.
                            if(haveGrid==true) {
                                dataTable1.Rows.Add(new object[] {_roleKey.ToString(), _roleName, _roleDescription});
                            }
                        }
                    }
                }
            } else {
                // Only the first message of a failed load is shown. The failed result is still
                // returned.
                OpenMessageBox(result[0].Description);
            }
            return result;
        }
        #endregion
        #region "Handler for UI Commands"

        #region "When first time entering the page" 
        //Initiate menu when first time entering the page
        public Result InitMenu()
        {
            // Tree expansion with no argument fills both the tree and the grid.
            return InitMenu(true);
        }
        public Result InitMenu(bool showAllNodes)
        {
            // Handles expansion of a tree node. The node id goes into m_ParentKey. Pseudo nodes
            // (with an underscore) are marked childless, "Root" maps to root, and any other id is
            // parsed as a role key. showAllNodes is passed as both haveGrid and showAllNodes, so a
            // full expansion also rebuilds RoleList.
            Result result = Result.Success;
            string _tmpstr = "";
            try
            {
                TreeSelectionState treeState = GetControlValue(AccessControlTreeId) as TreeSelectionState;
                string _nodeId = treeState.ActionNodeId;
                m_ParentKey = _nodeId;
                //Analyse the structure according to $Section_$NodeId.
                //The section can be Users, Rights or Filters.
                if (_nodeId.IndexOf("_") > 0)
                {
                    Page.AddCommand(new CmdNoMoreTreeNodes(AccessControlTreeId, _nodeId));
                    return result;
                }
                int myKey = root;
                if (_nodeId != "Root")
                {
                    // A non-numeric id makes int.Parse throw. The catch below shows the CheckDB
                    // message with the exception text and returns Success.
                    myKey = int.Parse(_nodeId);
                }
                //Get the children nodes according to myKey
                return GetChildrenNodes(myKey,showAllNodes, showAllNodes);
            }
            catch (Exception e)
            {
                string[] _myParams = { e.Message };
                Strings.LoadLocalString(ref _tmpstr, this, "CheckDB", _myParams);
                OpenMessageBox(_tmpstr);
            }
            return result;
        }
        #endregion

        #region "Method triggerred when the node is clicked on (selected)"
        /// <summary>
        /// Handles a node click. For a pseudo node it hides GroupBox2 and splits the id, so
        /// "Rights_12" gives section "Rights" and key 12, then shows that section's grid; an
        /// unknown section leaves the grid as it is. For a role it shows GroupBox2 and lists its
        /// subroles. For "Root" it hides the box and lists top-level roles.
        /// </summary>
        public void GetRoleInfo()
        {
            string _tmpstr = "";
            try
            {
                //find the selected node
                TreeSelectionState treeState = GetControlValue(AccessControlTreeId) as TreeSelectionState;
                string _nodeId = treeState.ActionNodeId;
                m_ParentKey = _nodeId;
                //If _nodeId is Users_$NodeId, Rights_$NodeId or Filters_$NodeId
                if (_nodeId.IndexOf("_") > 0)
                {
                    //hide the role info window
                    Page.AddCommand(new CmdCollapseGroupBox("GroupBox2",false));
                    string[] _nodeIds = _nodeId.Split('_'); //get the string(s) after
                    int _accessKey = int.Parse(_nodeIds[1]);

                    switch(_nodeIds[0])
                    {
                        case "Users":
                            // Only the Users branch checks its result, through Assert.
                            // GetFiltersGrid returns nothing, and the result of GetRightGrid is
                            // not used.
                            GetUsersGrid(_accessKey).Assert();
                            break;
                        case "Filters":
                            GetFiltersGrid(_accessKey);
                            break;
                        case "Rights":
                            GetRightGrid(_accessKey);
                            break;
                    }
                    return;
                }
                int myKey = root;
                //When clicked on the root node, don't show the role info window ,
                if (_nodeId != "Root")
                {
                    myKey = int.Parse(_nodeId);
                    Page.AddCommand(new CmdCollapseGroupBox("GroupBox2",true));//Show role info window
                }
                else
                {
                    Page.AddCommand(new CmdCollapseGroupBox("GroupBox2",false));//But hidden when click on root node
                }
                // initial 1 makes GetRoleGrid rebuild RoleList through its GridState.
                GetRoleGrid(myKey,1);
            }
            catch (Exception e)
            {
                string[] _myParams = { e.Message };
                Strings.LoadLocalString(ref _tmpstr, this, "CheckDB", _myParams);
                OpenMessageBox(_tmpstr);
            }
        }
        /// <summary>
        /// Opens AddUserToRoleApplet for the role behind either "Users_12" or "12", with
        /// AddUsersToRole as callback. This happens only when the role has no subroles; otherwise
        /// the HasChildren message is shown. The callback reads the role key from m_ParentKey,
        /// which is set here.
        /// </summary>
        public Result UpdateUserGrp()
        {
            Result result=Result.Success;
            TreeSelectionState treeState = GetControlValue(AccessControlTreeId) as TreeSelectionState;
            string _nodeId = treeState.ActionNodeId;
            m_ParentKey = _nodeId;
            string[] _nodeIds = _nodeId.Split('_');
            // Split on a non-null string always yields at least one element, so one of the
            // branches below always replaces this value.
            int myKey = 1;
            if (_nodeIds.Length > 1) //When the nodeId contains children rule "_"
            {
                myKey = int.Parse(_nodeIds[1]);
            }
            else if (_nodeIds.Length == 1) //If only one node is selected
            {             
                myKey = int.Parse(_nodeIds[0]);
            }
            //get the roles of current node
            IAccessUser _CurUser=CurrentUser;
            ISubRoleCollection SubRoleColl=(ISubRoleCollection)NewComponent("Welririx.Core.AccessControl.SubRoleCollection",_CurUser);
            SubRoleColl.RoleParent=myKey;
            result += SubRoleColl.Load();
            if(SubRoleColl.Count==0) 
            {
                //if no child node (No Subrole), add users
                EventDelegate _eventDelegate = new EventDelegate(AddUsersToRole);
                object[] _objects = new object[] { myKey };
                result=CallChildApplet("Welririx.Core.AccessControl.AddUserToRoleApplet",_eventDelegate,_objects);
            }
            else
            {
                // The variable holds the resource key first. LoadLocalString replaces it with the
                // text it names.
                string _tmpstr="HasChildren";
                LoadLocalString(ref _tmpstr, _tmpstr);
                OpenMessageBox(_tmpstr);//The node has children node
            }
            return result;
        }
        #region "--add user to role--"
        /// <summary>
        /// Callback from AddUserToRoleApplet. It first restores the member layout on RoleList,
        /// since the child applet worked on that grid. obj[0] must be the child's GridState. The
        /// first cell of each selected row holds a user key. The role key comes from m_ParentKey,
        /// so "Users_12" and "12" both give 12. Users are added one at a time; at the first failure
        /// the loop stops, and users already added stay added.
        /// </summary>
        public Result AddUsersToRole(params object[] obj)
        {
            Result result = Result.Success;
            IRoleUserCollection RoleUserColl = CompList.GetById<IRoleUserCollection>("RoleUsers");
            GridState RoleList = GetControlValueContaining<GridState>("RoleList");
            //restore the columns in the grid, because the grid will be operated in the add user applet
            SetupUserGrid(RoleList);
            if (obj.Length > 0 && RoleUserColl != null && RoleList != null) {
                GridState UserGrid=(GridState)(obj[0]);
                string _nodeId;
                if (m_ParentKey.IndexOf("_")>0) {
				    _nodeId=m_ParentKey.Split('_')[1];
				}
				else {
					_nodeId=m_ParentKey;
				} 
                int myKey=int.Parse(_nodeId);	//convert string to int
				foreach(GridState.GridRow row in UserGrid.SelectedRows) {
					IRoleUser _NewRoleUser=NewComponent<IRoleUser>();
					// The cast expects the first cell's value to be a string holding the user key;
					// int.Parse throws on anything else.
					int userKey=int.Parse((string)(row.Cells[0].Value));	//get user from Ukey column
					IAccessUser _AccessUser=NewComponent<IAccessUser>();
					_AccessUser.UserKey=userKey;
					_NewRoleUser.User=_AccessUser;
					IAccessRole _AccessRole=NewComponent<IAccessRole>();
					_AccessRole.RoleKey=myKey;
					_NewRoleUser.Role=_AccessRole;
					result = _NewRoleUser.Add();	//then add role and user into the rolemappings table.
					if(! result.IsSuccess) {
						break;
					}
				}
                if (result.IsSuccess) {
                    // Reloading RoleUsers for this role and refreshing the bound grid makes the
                    // new members show.
                    RoleUserColl.Role = myKey;
					result += RoleUserColl.Load();
					if (result.IsSuccess) {
                        result += RoleList.Refresh(true);
					}
				}
			}
			return result;
		}
        #endregion
		/// <summary>
		/// Return point of the UserApplet zoom set in SetupUserGrid. It finds the member whose user
		/// key equals the grid's SelectedKey and reloads it, so edited names show, then refreshes
		/// the grid. If no member matches, the grid is only refreshed.
		/// </summary>
		public Result BackFromUser(params object[] obj) 
		{
			Result result=Result.Success;
            GridState UserGrid=GetControlValueContaining<GridState>("RoleList");
			IRoleUserCollection UserColl = CompList.GetById<IRoleUserCollection>("RoleUsers");
			if(UserGrid!=null && UserColl!=null && UserGrid.SelectedKey!=null) {
				foreach(IRoleUser singleUser in UserColl) {
					if(singleUser.User.UserKey==int.Parse(UserGrid.SelectedKey.ToString())) {
						result = singleUser.LoadByKey();
						break;
					}
				}
                UserGrid.Refresh(true);
            }
            return result;
        }
        #endregion
		#region "A row in Role, Menu or Right and Filter grid is selected for delete"
        /// <summary>
        /// Handles a delete in RoleList, using only the first deleted key. In the member view (Bind
        /// "RoleUsers") the key is a user key, and that member is removed from the collection.
        /// Otherwise the key's form decides: "34_U" removes user 34 from the role in m_ParentKey,
        /// "34_R" removes right 34 from it, and a plain key removes that role from under
        /// m_ParentKey.
        /// </summary>
        public void DeleteARow() {
            Result result=Result.Success;
            GridState RoleList=(GridState)(GetControlValue("RoleList"));	//the bind group is RoleUsers
            string myKey=(string)(RoleList.DeletedKeys[0]);
            if (RoleList.Bind == "RoleUsers") {
                IRoleUserCollection RoleUsers = CompList.GetById<IRoleUserCollection>("RoleUsers");
				IRoleUser deleteRoleUser = null;
                if (RoleUsers != null) {
					foreach (IRoleUser singleRoleUser in RoleUsers) {
						if (singleRoleUser.User.UserKey == int.Parse(myKey)) {
							deleteRoleUser = singleRoleUser;
							break;
						}
					}
                    if (deleteRoleUser != null) {
                        result = deleteRoleUser.Delete();
                        // Whether or not the delete succeeded, the method ends once a matching
                        // member was found. Without a match it falls through to the end.
                        if (result.HasFailed)
                            OpenMessageBox(result.Description);
                        return;
                    }
                }
            }
            else
			{		// bind is the accessControl
				string _tmpstr="";
                //if the selected key contains the rule '_'
                if (myKey.IndexOf("_")>0) 
				{					
					//Get the node
					string[] keys=myKey.Split('_');
                    // For "34_U", keys is ["34", "U"], so the user key is 34. With m_ParentKey
                    // "Users_12", the role key is 12.
                    if (keys[1].Equals("U"))
                    {              
                        myKey=keys[0];	//get the user key
                        //when the selected tree node contains '_'
                        if (m_ParentKey.IndexOf("_")>0) 
                        {
                            string[] _nodeIds=m_ParentKey.Split('_');								// get the string(s) after '_'
                            IAccessUser _user=CurrentUser;
                            IRoleUser _deleteUserRole=(IRoleUser)(NewComponent("Welririx.Core.AccessControl.RoleUser",_user));
                            IAccessUser _AccessUser=(IAccessUser)NewComponent("Welririx.Core.AccessControl.AccessUser",_user);
                            _AccessUser.UserKey=int.Parse(myKey);	
                            _deleteUserRole.User=_AccessUser;
                            IAccessRole _AccessRole=(IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole",_user);
                            _AccessRole.RoleKey=int.Parse(_nodeIds[1]);		
                            _deleteUserRole.Role=_AccessRole;
                            result = _deleteUserRole.Load();
                            // The delete runs only when Load reports an existing mapping, not
                            // NoDataFound.
                            if(result.IsSuccess && result!=Result.NoDataFound) 
                            {
                                // A single delete is wrapped in a transaction. On failure the
                                // rollback result is appended with +=, so the shown description
                                // comes from the combined result.
                                result=_deleteUserRole.BeginTransaction();
                                if (result.IsSuccess)
                                {
                                    result=_deleteUserRole.Delete();
                                    if (result.IsSuccess) 
                                    {
                                        result=_deleteUserRole.CommitTransaction();
                                    }
                                    else
                                    {
                                        result += _deleteUserRole.RollBackTransaction();
                                    }
                                }
                                if (!result.IsSuccess)
                                {
                                    // Before the message, GetRoleInfo redraws the grid for the
                                    // node in the tree state.
                                    GetRoleInfo();							//reset the info, make the grid refresh
                                    OpenMessageBox(result.Description);	
                                    return;
                                }
                            }
                            
                        }
                    }
                    else if(keys[1].Equals("R")) //remove the right for the role
                    {
                        // For "7_R" the right key is 7, and the role again comes from the Rights_
                        // node id held in m_ParentKey.
                        myKey=keys[0];	//get the right key
                        //when the selected tree node contains '_'
                        if (m_ParentKey.IndexOf("_")>0) 
                        {
                            string[] _nodeIds=m_ParentKey.Split('_');								// get the string(s) after '_'
                            IAccessUser _user=CurrentUser;
                            IRoleRight _DelRoleRight=(IRoleRight)(NewComponent("Welririx.Core.AccessControl.RoleRight",_user));
                            IAccessItem _AccessItem=(IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem",_user);
                            _AccessItem.AccessId=int.Parse(myKey);	
                            _DelRoleRight.AccessId=_AccessItem;
                            IAccessRole _AccessRole=(IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole",_user);
                            _AccessRole.RoleKey=int.Parse(_nodeIds[1]);		
                            _DelRoleRight.Role=_AccessRole;
                            result = _DelRoleRight.Load();
                            if(result.IsSuccess && result!=Result.NoDataFound) 
                            {
                                result=_DelRoleRight.BeginTransaction();
                                if (result.IsSuccess)
                                {
                                    result=_DelRoleRight.Delete();
                                    if (result.IsSuccess) 
                                    {
                                        result=_DelRoleRight.CommitTransaction();
                                    }
                                    else
                                    {
                                        result += _DelRoleRight.RollBackTransaction();
                                    }
                                }
                                if (!result.IsSuccess)
                                {
                                    GetRoleInfo();							//reset the info, make the grid refresh
                                    OpenMessageBox(result.Description);	
                                    return;
                                }
                            }
                        }
                    }
                }
                else //remove the role
                {
                    // Removing a role from the grid is refused while the grid shows a pseudo
                    // node's contents, with the CheckNodeID message.
                    if (m_ParentKey != null && m_ParentKey.IndexOf("_") >0) 
				    {
                        string _nodemessage = "";
                        Strings.LoadLocalString(ref _nodemessage, this, "CheckNodeID");
                        OpenMessageBox(_nodemessage);
                        return;
                    }
                    IAccessUser _user=CurrentUser;
                    ISubRoleCollection _SubRoleColl=(ISubRoleCollection)NewComponent("Welririx.Core.AccessControl.SubRoleCollection",_user);
                    // A role that still has subroles cannot be removed. Any Load result other than
                    // NoDataFound leads to the CheckRule message.
                    _SubRoleColl.RoleParent=int.Parse(myKey);
                    result = _SubRoleColl.Load();
                    if(result.HasFailed) 
                    {
                        OpenMessageBox(result.Description);
                        return;
                    }
                    if(result!=Result.NoDataFound) 
                    {
                        Strings.LoadLocalString(ref _tmpstr, this, "CheckRule");
                        OpenMessageBox(_tmpstr);
                        return;
                    }
                    ISubRole _DeleteSubRole=(ISubRole)NewComponent("Welririx.Core.AccessControl.SubRole",_user);
                    IAccessRole _Role=(IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole",_user);
                    _Role.RoleKey=int.Parse(myKey);
                    _DeleteSubRole.Role=_Role;
                    IAccessRole _ParentRole=(IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole",_user);
                    // The parent key is root when m_ParentKey is null or "Root", and otherwise the
                    // parsed role key. Role and parent together locate the subrole link to delete.
                    int currkey=root;
                    if (m_ParentKey != null && !m_ParentKey.Equals("Root")) {
                        currkey=int.Parse(m_ParentKey);							//return int, convert string to int
                    }
                    _ParentRole.RoleKey=currkey;
                    _DeleteSubRole.RoleParent=_ParentRole;
                    result = _DeleteSubRole.Load();
                    if(result.IsSuccess && result!=Result.NoDataFound) 
                    {
                        // One transaction, opened on the subrole link, covers the whole cascade in
                        // order. The link is deleted, then the role's members, then its rights,
                        // then the role row, and only then is the transaction committed. Each
                        // failing step rolls back and shows its description.
                        result=_DeleteSubRole.BeginTransaction();
                        if (result.IsSuccess) 
                        {
                            result = _DeleteSubRole.Delete();	// delete the Role
                            if (result.IsSuccess) 
                            {
                                IRoleUserCollection _roleusers=(IRoleUserCollection)NewComponent("Welririx.Core.AccessControl.RoleUserCollection",_user);
                                _roleusers.Role=int.Parse(myKey);
                                result = _roleusers.Load();
                                if(result.IsSuccess) 
                                {
                                    // The loop runs from the last index down to 0. With an empty
                                    // collection, _count is -1 and no delete runs.
                                    int _count=_roleusers.Count-1;                                    
                                    for(int i=_count;i>=0;i--) 
                                    {
                                        IRoleUser _roleuser=(IRoleUser)_roleusers[i];
                                        result = _roleuser.Delete();	// delete the users in the role
                                        if(result.HasFailed) {
                                            result += _DeleteSubRole.RollBackTransaction();
                                            OpenMessageBox(result.Description);
                                            break;                                        
                                        }
                                    }
                                    if(result.IsSuccess) {
                                        IRoleRightCollection _roleRights=(IRoleRightCollection)NewComponent("Welririx.Core.AccessControl.RoleRightCollection",_user);
                                        // Set before Load, as in DeleteARole.
                                        _roleRights.MaxCollectionRecords = 0;
                                        _roleRights.Role=int.Parse(myKey);
                                        result = _roleRights.Load();
                                        if(result.IsSuccess) 
                                        {
                                            int _count2=_roleRights.Count-1;                                            
                                            for (int i=_count2;i>=0;i--) 
                                            {
                                                IRoleRight _roleRight=(IRoleRight)_roleRights[i];                                            
                                                result = _roleRight.Delete();	// delete the rights in the role
                                                if(result.HasFailed) {
                                                    result += _DeleteSubRole.RollBackTransaction();
                                                    OpenMessageBox(result.Description);
                                                    break; 
                                                }
                                            }
                                        }
                                    }
                                }
                                
                                if(result.IsSuccess) {
                                    // The role row is loaded first so Delete acts on a loaded
                                    // component.
                                    if((result = _Role.Load()).IsSuccess) {
                                        result = _Role.Delete();	// delete the Role
                                        if (result.IsSuccess) {
                                            result = _DeleteSubRole.CommitTransaction();
                                            // Resetting the node whose subroles were listed makes
                                            // the tree drop the deleted role; with no stored node
                                            // the whole root is reset.
                                            if (m_ParentKey != null) 
                                            {
                                                Page.AddCommand(new CmdResetNode(AccessControlTreeId, m_ParentKey));
                                            } 
                                            else 
                                            {
                                                Page.AddCommand(new CmdResetNode(AccessControlTreeId, "Root"));
                                            }
                                        } 
                                        else 
                                        {
                                            result += _DeleteSubRole.RollBackTransaction();
                                            OpenMessageBox(result.Description);
                                        }
                                    } else {
                                        result += _DeleteSubRole.RollBackTransaction();
                                        OpenMessageBox(result.Description);
                                    }
                                } else {
                                    result += _DeleteSubRole.RollBackTransaction();
                                    OpenMessageBox(result.Description);
                                }
                            } else {
                                result += _DeleteSubRole.RollBackTransaction();
                                OpenMessageBox(result.Description);
                            }
                        } else {
                            OpenMessageBox(result.Description);
                        }
                    } else {
                        OpenMessageBox(result.Description);
                    }
                }
            }
        }
        #endregion
        #region "Method Triggered when clicked on a right group or right"
        /// <summary>
        /// Opens RightApplet for the role behind a "Rights_12" node, passing "12". BackFromRight
        /// expects obj[0] back as that key in string form. The id must contain an underscore, or
        /// _nodeIds[1] is out of range.
        /// </summary>
        public void UpdateRight()
        {
            TreeSelectionState treeState = GetControlValue(AccessControlTreeId) as TreeSelectionState;
            string _nodeId = treeState.ActionNodeId;
            string[] _nodeIds = _nodeId.Split('_');
            m_ParentKey = _nodeId;			
            EventDelegate _eventDelegate=new EventDelegate(BackFromRight);
            object[] _objects = new object[] {_nodeIds[1]};
            CallChildApplet("Welririx.Core.AccessControl.RightApplet",_eventDelegate,_objects);
        }

        /// <summary>
        /// Opens RoleApplet in "Add" mode under the root key. Its return arrives in OnCloneToRole
        /// with three values.
        /// </summary>
        public Result CloneToNew()
        {
            return CallChildApplet("Welririx.Core.AccessControl.RoleApplet", new EventDelegate(OnCloneToRole), root.ToString(), "Add");
        }

        public Result CloneToExisting()
        {
            // Opens the role selector. Its return arrives in OnCloneToRole with a single role key.
            return CallChildApplet("Welririx.Core.AccessControl.SelectAccessRoleApplet", new EventDelegate(OnCloneToRole), null);
        }

        /// <summary>
        /// With one value, obj[0] is the target role key. With three values, obj[2] is the key of
        /// the role just created, and BackFromRole first refreshes the tree using obj[0] and
        /// obj[1]. Any other count, or key 0, does nothing. The source role comes from the Rights_
        /// node that opened the menu, and its permissions go to the target through CloneToExisting.
        /// </summary>
        public Result OnCloneToRole(params object[] obj)
        {
            Result result = Result.Success;
            int clonedRoleKey = 0;
            if (obj.Length == 1)
            {
                // cloning to an existing role uses this branch of the if
                clonedRoleKey = (int)obj[0];
            }
            else if (obj.Length == 3)
            {
                // cloning to a new role selected from the screen uses this branch of the if
                clonedRoleKey = (int)obj[2];
                result = BackFromRole(obj);
            }
            if (clonedRoleKey != 0)
            {
                IAccessRole clonedRole = NewComponent("Welririx.Core.AccessControl.AccessRole") as IAccessRole;
                clonedRole.RoleKey = clonedRoleKey;
                result = clonedRole.Load();
                if (result.IsSuccess)
                {
                    TreeSelectionState treeState = GetControlValue(AccessControlTreeId) as TreeSelectionState;
                    string currentNode = treeState.ActionNodeId;
                    string[] nodeIds = currentNode.Split('_');
                    var currentRole = (IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole", CurrentUser);
                    // Requires the acting node id to contain an underscore, as "Rights_12" does; a
                    // plain role id leaves no element at index 1.
                    currentRole.RoleKey = int.Parse(nodeIds[1]);
                    result = currentRole.Load();
                    if (result.IsSuccess)
                    {
                        result = currentRole.CloneToExisting(clonedRole);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the comparison applet for the first selected node's role key, or 0 if nothing is
        /// selected.
        /// </summary>
        public Result Rule_CompareAccessRoles() {
            
            int roleKey = GetSelectdRoleKey();                                         
            Result result = OpenApplet("Welririx.Core.AccessControl.CompareAccessRolesApplet", roleKey);                                                                                                                                          
            return result; 
        }

        /// <summary>
        /// Takes the text after the last underscore when there is one, so "Users_12" gives 12.
        /// Otherwise it converts the whole id, so "12" gives 12. With no node selected, the result
        /// stays 0.
        /// </summary>
        private int GetSelectdRoleKey()
        {
            int roleKey = 0;
            var treeState = GetControlValue(AccessControlTreeId) as TreeSelectionState;
            if (treeState.SelectedNodeIds.Count > 0) {
                string selectdNode = treeState.SelectedNodeIds[0];// Get one node selected
                if (selectdNode.IndexOf("_") > -1)
                {
                    roleKey = Converter.CastToInt(selectdNode.Substring(selectdNode.LastIndexOf("_") + 1));
                }
                else 
                {
                    roleKey = Converter.CastToInt(selectdNode);
                }
            }
            return roleKey;
        }

        //Use for updating the role-right grid when adding/deleting a right
        public Result BackFromRight(params object[] obj)
        {
            // Rebuilds the permissions grid for the key that RightApplet sends back. With no value
            // nothing is redrawn, and the result is Success either way.
            if(obj.Length>0) 
            {
                string nodeId=(string)(obj[0]);
                GetRightGrid(int.Parse(nodeId));								
            }
            return Result.Success;
        }
        #endregion
        #region "This method is triggerred when clicked on Create button"
        //only the people who is the administrator can create a role on the root node.
        public void AddNewRoleOnRoot()
        {
            // Non-administrators get the RoleAdministrator message instead of the role form.
            string _tmpstr="";
            if(CurrentUser.RoleAdministrator) 
            {
                AddNewRole();
            } 
            else 
            {
                Strings.LoadLocalString(ref _tmpstr,this,"RoleAdministrator");
                OpenMessageBox(_tmpstr);
            }

        }

        public void AddNewRole()
        {
            // Opens RoleApplet in "Add" mode under the acting node, with "Root" turned into the
            // text of the root key. A role that already has members cannot get subroles, so then
            // the HasUsers message is shown. The Load result is not checked; only Count decides.
            TreeSelectionState treeState=GetControlValue(AccessControlTreeId) as TreeSelectionState;
            string _nodeId=treeState.ActionNodeId;	//selected tree node's Id
            if(_nodeId== "Root")
            {
                _nodeId=root.ToString();
            }
            IAccessUser _user=CurrentUser;
            //RoleUserCollection must be checked because new role shouldn't have role users.(children)
            IRoleUserCollection _check=(IRoleUserCollection)(NewComponent("Welririx.Core.AccessControl.RoleUserCollection",_user));
            _check.Role=int.Parse(_nodeId);
            _check.Load();
            if(_check.Count==0)
            {
                CallChildApplet("Welririx.Core.AccessControl.RoleApplet",new EventDelegate(BackFromRole),_nodeId,"Add");	//Add a one row new role when click on menu command
            }
            else
            {
                string _tmpstr="HasUsers";
                LoadLocalString(ref _tmpstr, _tmpstr);
                OpenMessageBox(_tmpstr);
            }
        }
        public void GetOneRole()
        {
            TreeSelectionState treeState=GetControlValue(AccessControlTreeId) as TreeSelectionState;
            string _nodeId=treeState.ActionNodeId;
            // Only plain ids reach the form: IndexOf returns -1 when there is no underscore, which
            // passes the <= 0 test, while "Users_12" does not. "Root" also passes.
            if(_nodeId!=null && _nodeId.IndexOf("_")<=0)
            {
				//function is BackFromRole, _nodeId is the selected tree node, "Update" is used in the BackFromRole.
                CallChildApplet("Welririx.Core.AccessControl.RoleApplet",new EventDelegate(BackFromRole),_nodeId,"Update");
            }
        }
        /// <summary>
        /// Callback from RoleApplet, with obj[0] the parent or role id and obj[1] the action. When
        /// obj is not empty it must hold both, or obj[1] is out of range.
        /// </summary>
        public Result BackFromRole(params object[] obj)
        {
			//CreateRole-'Create' button when clicked on the root node will go to this method.
			//'Modify button' when clicked on the role node(from role grid, right-click to get the context menu)
            Result result=Result.Success;
            if(obj.Length>0) 
            {
                string _nodeId=(string)(obj[0]);
                string _action=(string)(obj[1]);
                // For the root key the "Root" node is reset and the top level is rebuilt with the
                // grid, whatever the action.
                if(_nodeId==root.ToString()) {
                    string _root="Root";
                    m_ParentKey=_root;
                    Page.AddCommand(new CmdResetNode(AccessControlTreeId,_root));	//update the tree view
                    result = GetChildrenNodes(int.Parse(_nodeId),true);	//update the data bind grid on right
                }
                else
                {
                    //Reset the add item command for the _nodeId..
                    if (_action.Equals("Update")) {
                        // After an update, the node and its siblings are reset so the changed name
                        // shows in its parent's list.
                        Page.AddCommand(new CmdResetNodeAndSiblings(AccessControlTreeId,_nodeId));
                    }
                    else {
                        // After an add, the parent node is reset and its children and grid are
                        // rebuilt so the new role appears.
                        m_ParentKey=_nodeId;
                        Page.AddCommand(new CmdResetNode(AccessControlTreeId,_nodeId));
                        result = GetChildrenNodes(int.Parse(_nodeId),true);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes the role at the acting tree node. Pseudo nodes and "Root" are refused with
        /// DeleteRule, and roles with subroles with DeleteNodeRule. The rest is the same
        /// transactional cascade as the role branch of DeleteARow: subrole link, members, rights,
        /// role, then commit. It ends by resetting the node and its siblings, so the tree drops the
        /// role.
        /// </summary>
        public Result DeleteARole()
        {
            Result result=Result.Success;
            TreeSelectionState treeState=GetControlValue(AccessControlTreeId) as TreeSelectionState;
            string _TheNodeId=treeState.ActionNodeId;	//get the selected tree node id string
            m_ParentKey=_TheNodeId;
            string _tmpstr="";
            if (_TheNodeId.IndexOf("_")>0 || _TheNodeId == "Root") 
            {
                Strings.LoadLocalString(ref _tmpstr,this,"DeleteRule");
                OpenMessageBox(_tmpstr);
                return result;
            }
            else
            {
                IAccessUser _user=CurrentUser;
                ISubRoleCollection _SubRoleColl=(ISubRoleCollection)NewComponent("Welririx.Core.AccessControl.SubRoleCollection",_user);
                _SubRoleColl.RoleParent=int.Parse(_TheNodeId);
                result = _SubRoleColl.Load();
                if(result.HasFailed)
                {
                    OpenMessageBox(result.Description);
                    return result;
                }
                
                if(result!=Result.NoDataFound) 
                {
                    Strings.LoadLocalString(ref _tmpstr,this,"DeleteNodeRule");
                    OpenMessageBox(_tmpstr);
                    return result;
                }
                ISubRole _DeleteSubRole=(ISubRole)NewComponent("Welririx.Core.AccessControl.SubRole",_user);
                IAccessRole _Role=(IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole",_user);				
                _Role.RoleKey=int.Parse(_TheNodeId);
                _DeleteSubRole.Role=_Role;
                IAccessRole _ParentRole=(IAccessRole)NewComponent("Welririx.Core.AccessControl.AccessRole",_user);			
                _DeleteSubRole.RoleParent=_ParentRole;
                //Loads the state of the Component Parameters
                result = _DeleteSubRole.Load();
                if(result.IsSuccess && result!=Result.NoDataFound) 
                {
                    result=_DeleteSubRole.BeginTransaction();
                    if (result.IsSuccess) 
                    {
                        result = _DeleteSubRole.Delete();	// delete the Role
                        if (result.IsSuccess) 
                        {
                            IRoleUserCollection _roleusers=(IRoleUserCollection)NewComponent("Welririx.Core.AccessControl.RoleUserCollection",_user);
                            _roleusers.Role=int.Parse(_TheNodeId);
                            result = _roleusers.Load();
                            if(result.IsSuccess) 
                            {
                                // The loop runs from the last member down to index 0; with no
                                // members it does not run.
                                int _count=_roleusers.Count-1;                                
                                for(int i=_count;i>=0;i--) 
                                {
                                    IRoleUser _roleuser=(IRoleUser)_roleusers[i];
                                    result = _roleuser.Delete();	// delete the users in the role
                                    if(result.HasFailed) 
                                    {
                                        result += _DeleteSubRole.RollBackTransaction();
                                        OpenMessageBox(result.Description);
                                        break;                                        
                                    }
                                }
                                if(result.IsSuccess) 
                                {
                                    IRoleRightCollection _roleRights=(IRoleRightCollection)NewComponent("Welririx.Core.AccessControl.RoleRightCollection",_user);
                                    _roleRights.MaxCollectionRecords=0;
                                    _roleRights.Role=int.Parse(_TheNodeId);
                                    result = _roleRights.Load();
                                    if(result.IsSuccess) 
                                    {
                                        int _count2=_roleRights.Count-1;                                        
                                        for (int i=_count2;i>=0;i--) 
                                        {
                                            IRoleRight _roleRight=(IRoleRight)_roleRights[i];                                            
                                            result = _roleRight.Delete();	// delete the rights in the role
                                            if(result.HasFailed) 
                                            {
                                                result += _DeleteSubRole.RollBackTransaction();
                                                OpenMessageBox(result.Description);
                                                break; 
                                            }
                                        }
                                    }
                                }
                            }

                            if(result.IsSuccess) 
                            {
                                if((result = _Role.Load()).IsSuccess) 
                                {
                                    result = _Role.Delete();	// delete the Role
                                    if (result.IsSuccess) 
                                    {
                                        result = _DeleteSubRole.CommitTransaction();
										Page.AddCommand(new CmdResetNodeAndSiblings(AccessControlTreeId, _TheNodeId));
                                    } 
                                    else 
                                    {
                                        result += _DeleteSubRole.RollBackTransaction();
                                        OpenMessageBox(result.Description);
                                    }
                                }
                                else 
                                {
                                    result += _DeleteSubRole.RollBackTransaction();
                                    OpenMessageBox(result.Description);
                                }
                            } 
                            else 
                            {
                                result += _DeleteSubRole.RollBackTransaction();
                                OpenMessageBox(result.Description);
                            }
                        } 
                        else 
                        {
                            result += _DeleteSubRole.RollBackTransaction();
                            OpenMessageBox(result.Description);
                        }
                    } 
                    else 
                    {
                        OpenMessageBox(result.Description);
                    }
                } 
            }
            return result;
        }
        #region  "Retrieve Children Nodes" 
        //------------Retrive the child node(s)-------------
        public Result GetRoleGrid(int myKey,int initial)
        {
            // Lists the subroles of myKey in RoleList. initial 0 takes the Grid control overload
            // (Gkey ids), and any other value takes the GridState overload (Rkey ids). When the
            // key has no subroles, the grid keeps its fresh empty layout. A load failure leaves
            // the grid untouched, and that failure is returned.
            Result result=Result.Success;
            IAccessUser _CurUser=CurrentUser;
            DataTable dataTable1;
            ISubRoleCollection SubRoleColl=(ISubRoleCollection)NewComponent("Welririx.Core.AccessControl.SubRoleCollection",_CurUser);
            SubRoleColl.RoleParent=myKey;
            result = SubRoleColl.Load();
            if(result.IsSuccess)
            {
                if(initial==0)
                {
                    Grid RoleList=(Grid)FindControl("RoleList");
                    dataTable1 = new DataTable();
                    SetupRoleGrid(RoleList,dataTable1);
                    RoleList.AddData(dataTable1);
                }
                else
                {
                    //Get RoleList Grid and set it up
                    GridState RoleList=(GridState)(GetControlValue("RoleList"));
                    dataTable1 = new DataTable();
                    SetupRoleGrid(RoleList,dataTable1);
                    RoleList.AddData(dataTable1);
                }
                // A role that fails to load is skipped. The returned result is the last load's, so
                // a late failure can mask earlier successes.
                if(result.Code!=Result.NoDataFound.Code) {
                    foreach(ISubRole subrole in SubRoleColl) {
                        IAccessRole _Role=subrole.Role;
                        result = _Role.Load();
                        if(result.IsSuccess) {
                            string _roleDescription=_Role.RoleDescription;
                            string _roleName=_Role.RoleName;
                            int _roleKey=_Role.RoleKey;    
                            //Add Rows to Role Grid 
                            dataTable1.Rows.Add(new object[] {_roleKey.ToString(),_roleName,_roleDescription});
                        }
                    }
                }
            }
            return result;
        }
		
		/// <summary>
		/// Switches RoleList to the member layout and loads RoleUsers with a filter where
		/// RoleUser.Role.RoleKey equals roleKey. It then refreshes the bound grid. If the grid or
		/// component cannot be found, nothing changes and Success is returned. Any exception
		/// becomes an error Result with code -1.
		/// </summary>
		public Result GetUsersGrid(int roleKey)
		{
            Result result = Result.Success;
			try{	// Try to catch all unhandled exceptions
                GridState UserGrid=GetControlValueContaining<GridState>("RoleList");
                IRoleUserCollection RoleUserColl=CompList.GetById<IRoleUserCollection>("RoleUsers");
                if (UserGrid != null && RoleUserColl != null) {
					SetupUserGrid(UserGrid);
					//Use a specific DBData.FilterCriteria
					DBOperativeCollection _DBOperativeColl = new DBOperativeCollection();
                    _DBOperativeColl.Add(new IDOperativeByCommonID("Core.AccessControl", "RoleUser.Role.RoleKey", ComparisonOperator.Equals, roleKey));
                    result = RoleUserColl.Load(_DBOperativeColl);
					if(result.IsSuccess) {
                        UserGrid.Refresh(true);
					}					
				}
			} catch(Exception e) {                
                result = new Result(-1, ResultSeverity.Error, e);
			}

            return result;
		}
        /// <summary>
        /// Shows the permissions entry for a role: one row holding the role key, a blank cell and a
        /// fixed English link text. The zoom set in SetupRightGrid opens RightApplet from that
        /// text.
        /// </summary>
        public Result GetRightGrid(int roleKey)
        {
            Result result=Result.Success;
            GridState RightList=(GridState)(GetControlValue("RoleList"));	//But in the grid has no user's info
            // Bind is cleared so the grid shows this table and no longer shows the RoleUsers
            // collection.
            RightList.Bind = "";
            DataTable dataTable1;
            dataTable1=new DataTable();
            SetupRightGrid(RightList,dataTable1);										//right management, build the grid
            dataTable1.Rows.Add(new object[] {roleKey.ToString(),"","Specify permissions for this role"});
            RightList.AddData(dataTable1);
            return result;
        }
        #endregion

        /// <summary>
        /// Lists the table filters linked to roleKey in a read-only grid. If the load fails, the
        /// grid is left as it was and no message is shown.
        /// </summary>
        private void GetFiltersGrid(int roleKey)
        {
            Result result = Result.Success;

            IAccessUser _CurUser = CurrentUser;
            Welririx.Core.RoleBasedFilters.IRoleBasedTableFilterRoleCollection filterRoles =
                (Welririx.Core.RoleBasedFilters.IRoleBasedTableFilterRoleCollection)NewComponent("Welririx.Core.RoleBasedFilters.RoleBasedTableFilterRoleCollection", _CurUser);
            filterRoles.AccessRole = roleKey;
            result = filterRoles.Load();
            if (result.IsSuccess)
            {
                GridState FilterList = (GridState)(GetControlValue("RoleList"));	//But in the grid has no user's info
                DataTable dataTable = new DataTable();

                FilterList.Bind = "";
                #region "Set up the filter columns"
                FilterList.ClearColumns();
                GridColumn key_Col = new GridColumn("key", LoadLocalString("FiltersGridKeyTitle"), null);
                GridColumn name_Col = new GridColumn("name", LoadLocalString("FiltersGridNameTitle"), null);
                GridColumn table_Col = new GridColumn("table", LoadLocalString("FiltersGridTableTitle"), null);
                GridColumn desc_Col = new GridColumn("desc", LoadLocalString("FiltersGridDescriptionTitle"), null);
                key_Col.HideAlways = true;
                FilterList.CanDelete = false;
                FilterList.CanAdd = false;
                FilterList.CanEdit = false;
                ApplyGridPrefs(FilterList, new GridColumn[] { key_Col, name_Col, table_Col, desc_Col });
                FilterList.Sort(desc_Col);
                FilterList.SetKeyColumn(key_Col);
                dataTable.Columns.Add("key");
                dataTable.Columns.Add("name");
                dataTable.Columns.Add("table");
                dataTable.Columns.Add("desc");
                #endregion

                foreach (Welririx.Core.RoleBasedFilters.IRoleBasedTableFilterRole rolefilter in filterRoles)
                {
                    var filter = rolefilter.RoleBasedTableFilter;
                    // Disabled filters are left out of the grid.
                    if (filter.Enabled)
                    {
                        string description = filter.Description;
                        string name = filter.Name;
                        int filterKey = filter.RoleBasedTableFilterKey;
                        // The table column shows the filter table's CommonID.
                        string filterTable = filter.Table.CommonID;

                        // put up rows here with the values from above
                        dataTable.Rows.Add(new object[] { filterKey.ToString(), name, filterTable, description });
                    }
                }
                // dataTable is now a filled in resultset
                FilterList.AddData(dataTable);
                // This sort by the hidden key column replaces the description sort set during
                // layout.
                FilterList.Sort(key_Col);
            }
        }
        #region "Some usefull methods"
        //Used to get the whole name of the group, containing the parent group names
        private Result GetAccessGroupName(int myGrpKey ,ref System.Text.StringBuilder grpName)
        {
            // Builds the path of a group and its ancestors, prefixing "->" and the name at each
            // step. If group 5 "B" has parent 3 "A", whose parent is root, the result is "->A->B".
            // The walk stops early at a key missing from the table. The lookup table is fetched on
            // the first call and kept in groupNameList for this applet instance; it is not part of
            // the saved page state.
            Result result = Result.Success;
            if(groupNameList==null)
            {
                IAccessGroupCollection AccessGroupColl=(IAccessGroupCollection)NewComponent("Welririx.Core.AccessControl.AccessGroupCollection",CurrentUser);
                result = AccessGroupColl.GetallAccessGroups(CurrentUser.GetProvider(), ref groupNameList);
                if(result.HasFailed) 
                {
                    return result;
                }
            }
            while(myGrpKey!=root)
            {
                if(groupNameList.ContainsKey(myGrpKey))
                {
                    IPermissionName _AccessGroup=(IPermissionName)groupNameList[myGrpKey];
                    grpName.Insert(0,_AccessGroup.GroupName);
                    grpName.Insert(0,"->");
                    myGrpKey=_AccessGroup.GroupParent;
                }
                else
                {
                    break;
                }
            }
            return result;
        }
        #endregion

        public void BackHome()
        {
            // Leaves the screen through the framework's home-page return.
            ReturnToHomePage();
        }
        #endregion
        #endregion

        #region "Member variables"
        /// <summary>
        /// Key of the top of the role tree. Its tree node id is "Root", and InitMenu, GetRoleInfo,
        /// AddNewRole, BackFromRole, DeleteARow and GetAccessGroupName convert between the two.
        /// </summary>
        static private readonly int root=999;
        #endregion
	}
}
