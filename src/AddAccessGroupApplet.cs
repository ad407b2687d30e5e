using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.HITS;


namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// This Class allows for the ability to add an Access Group
	/// </summary>
	public class AddAccessGroupApplet : ChildVisualApplet
	{
		/// <summary>
		/// Holds the clicked tree node, either "Root" or a numeric group key. It is saved to and
		/// restored from state under PARENT_KEY.
		/// </summary>
		private string m_ParentKey;
		/// <summary>
		/// The action ("Add" or "Update") that InitView set, kept in state under actionType.
		/// </summary>
		private string actionType;
		/// <summary>
		/// Key used as the parent when a group is added at "Root".
		/// </summary>
		private static readonly int root = 999;
		
		/// <summary>
		/// Records the clicked node and the action ("Add" or "Update"), then opens the 500x256
		/// modal group page.
		/// </summary>
		public Result InitView (string clickedNode, string action)
		{
			m_ParentKey = clickedNode;
			actionType = action;
			
			string modalWinName = ""; 
			string appletUrl = PagePath + "/AccessGroupInfo.aspx";
			
			ServerApplication.Strings.LoadLocalString(ref modalWinName, this, "AccessGroup");
			
			OpenModalWindow(appletUrl, 500, 256, modalWinName);		
			return Result.Success;
		}

		/// <summary>
		/// On "Update", loads the group named by m_ParentKey. On "Add", defaults the source group
		/// key to at least 1 and marks the group as displayed. With the HITS license it also shows
		/// the extra fields and loads the low and high project codes.
		/// </summary>
		protected override Result InitialLoad() 
		{
			Result res = Result.Success;

			// This throws if actionType is null, so InitView must have run first.
			if(actionType.Equals("Update"))
			{
				IAccessGroup group = (IAccessGroup)CompList.GetByID("aGroup");
				// Throws FormatException if the key is not numeric. Update is only valid on a real
				// group node, not on "Root".
				group.AccessGroupKey = Int32.Parse(m_ParentKey);
				res = group.Load();
				if(res.IsSuccess)
				{
					if(group.IsVirtual)					
						SetControlValue("ebSource", group.SourceGroupKey.ToString());
					// No changes to administrator or security system administrator,SQ/Edge developer access group name
					if(!ServerApplication.IsAgencyEnancement(group.AccessGroupKey))
						EnableControl("groupName", false);
				}
			}
			else if(actionType.Equals("Add"))
			{
				IAccessGroup group = (IAccessGroup)CompList.GetByID("aGroup");		
				
				if(group != null)
				{
					// A source key of 1 or less counts as "not cloned" in AddAccessGroup, so 1
					// serves as the neutral default.
					if(group.SourceGroupKey < 1)
						group.SourceGroupKey = 1;
					group.Display = true;
				}
			}

			if(CurrentUser.HasLicense("HITS"))
			{
				//Show source group
				EditBox ebSource = (EditBox)FindControl("ebSource");
				if(ebSource != null)
					ebSource.Visible = true;

				//Display group access key
				EditBox ebGroupKey = (EditBox)FindControl("ebGroupKey");
				if(ebGroupKey != null)
					ebGroupKey.Visible = true;
				
				EditBox ebLicenses = (EditBox)FindControl("ebLicenses");
				if(ebLicenses != null)
					ebLicenses.ShowPopupWhenDisabled = false;

				//Show Access group Display Box
				CheckBox ckDisplay = (CheckBox)FindControl("CkDisplay");
				if(ckDisplay != null)
					ckDisplay.Visible = true;

				EditBox ebLoVer = (EditBox)FindControl("ebLoVer");
				EditBox ebHiVer = (EditBox)FindControl("ebHiVer");
				if(ebLoVer != null && ebHiVer != null)
				{
					ebLoVer.Visible = true;
					ebHiVer.Visible = true;

					//Display version number and set the bindings
					ebLoVer.Bind = "LowVersion.Code";
					ebHiVer.Bind = "HighVersion.Code";
					
					//Display version popup button
					ebLoVer.Moniker = "Welririx.HITS.HITSProjectCode";
					ebHiVer.Moniker = "Welririx.HITS.HITSProjectCode";
					ebLoVer.HasPopupButton = true;
					ebHiVer.HasPopupButton = true;
				
					//REF: CREATE NEW COMPONENTS BEFORE LOADING HITSPROJECTCODE TABLE VALUES
					IHITSProjectCode lo = (IHITSProjectCode)NewComponent("Welririx.HITS.HITSProjectCode");
					IHITSProjectCode hi = (IHITSProjectCode)NewComponent("Welririx.HITS.HITSProjectCode");

					IAccessGroup group = (IAccessGroup)CompList.GetByID("aGroup");

					if(lo != null && hi != null && group != null)
					{
						// A version is loaded only when the group stores a code. The hi load is
						// skipped if the lo load failed, and that failure becomes the method's
						// result.
						if(group.LowVersion != "")
						{
							lo.Code = group.LowVersion;
							res = lo.Load();
						}
						
						if(res.IsSuccess && group.HighVersion != "")
						{
							hi.Code = group.HighVersion;
							res = hi.Load();
						}

						CompList.Add(lo,"LowVersion");
						CompList.Add(hi,"HighVersion");
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Maps AccessGroupInfo.aspx to this applet, with "aGroup" as its main business object.
		/// </summary>
		public override Result GetMainBusObjPageCollection (out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			BusObjColl.Add(new BusObjPageItem("AccessGroupInfo.aspx","Welririx.Core.AccessControl.AddAccessGroupApplet","aGroup"));
			return Result.Success;
		}

		protected override string PageUrl 
		{
			get 
			{
				return PagePath + "/AccessGroupInfo.aspx";
			}
		}

		/// <summary>
		/// Method used to Set default components
		/// </summary>
		/// <returns></returns>
		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues ();
			CompList.Add ("Welririx.Core.AccessControl.AccessGroup","aGroup");
			CompList.Add ("Welririx.MetaData.SystemLicenseCollection", "lics");
			return res;
		}

		protected override Result RetrieveStateSettings()
		{
			Result res=base.RetrieveStateSettings ();
			m_ParentKey = (string) GetStateValue("PARENT_KEY");			
			actionType = (string) GetStateValue("actionType");
			return res;
		}
		
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings (final);
			SaveStateValue("PARENT_KEY",m_ParentKey);
			SaveStateValue("actionType",actionType);
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();
			ClearStateValue("PARENT_KEY");
			ClearStateValue("actionType");
		}
		
		/// <summary>
		/// Summary:
		///	Validates the Source Group and ensures that components underneath it can be added. 
		/// 
		/// Parameters:
		///		dSource - int
		///		
		/// Notes:
		/// None
		/// </summary>
		private Result ValidateSourceGroup(int dSource)
		{
			//Validate that the source group is valid.
			Result res = Result.Success;
		
			IAccessGroup m = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup");
						
			if(m != null)
			{
				m.AccessGroupKey = dSource;
				res = m.LoadByKey();

				if(res.IsSuccess && res.IsNoDataFound)
					res = new Result(m, AccessGroupAppletError.INVALIDSOURCEGROUP, ResultSeverity.Error, AccessGroupAppletErrorMsg.INVALIDSOURCEGROUP);
			}

			return res;
		}

		/// <summary>
		///   Summary:
		///	Called from outside when the user has requested license list:
		///   Parameters:
		///	None
		///   Notes:
		///** Called from view PopupLink **
		///Moniker = PopupLink
		///Control = "imgSys"
		///Navigate = Event
		///Applet = "Welririx.AccessControl.AddAccessGroupApplet
		/// </summary>
		public Result OnSystemLicensePopup()
		{
			Result res = Result.Success;
			
			string currLicenses = (string)VContext.ControlValues["ebLicenses"];

			res = CallChildApplet(
				"Welririx.Metadata.MultiLicensePopupApplet",
				new EventDelegate(OnSystemLicensePopupClosed),
				currLicenses);

			return res;
		}

		/// <summary>
		///   Summary:
		///	Called from outside when selection close:
		///   Parameters:
		///	None
		///   Notes:
		///** Called from view PopupLink **
		///Moniker = PopupLink
		///Control = "ebLicenses"
		///Navigate = Event
		///Applet = "Welririx.AccessControl.AddAccessGroupApplet
		/// </summary>
		public Result OnSystemLicensePopupClosed(params object[] args)
		{
			Result res = Result.Success;
			if (args.Length > 0 && args[0] is string)
			{
				string license = (string)args[0];
				res = SetControlValue(VContext.SourceID, license);
			}
			if(res.IsSuccess)
				res = Page.AddCommand(new CmdSetFocus(VContext.SourceID));
			return res;
		}

		/// <summary>
		///   Summary:
		///	Called to add a new group to the database when the OK button on the window is clicked.
		///   Parameters:
		///	None
		///   Notes:
		///** Called from view Add Access Group **
		///Moniker = Add Access Group
		///Control = "btnOK"
		///Navigate = Event
		///Applet = "Welririx.AccessControl.AddAccessGroupApplet
		/// </summary>
		public Result AddAccessGroup()
		{
			Result res = Result.Success;
			string msg = "";
			int rid = 0;

			IAccessGroup m = (IAccessGroup)CompList.GetByID("aGroup");

			string versionMsg = "";
			bool valid = true;

			if (ValidatePageControls())
			{
				//REF: SET LOW/HIGH VERSIONS
				if(CurrentUser.HasLicense("HITS"))
				{
					string dLo = (string)GetControlValue("ebLoVer");
					string dHi = (string)GetControlValue("ebHiVer");
					
					if(dLo != null && dHi != null)
					{
						m.LowVersion = dLo;
						m.HighVersion = dHi;

						IHITSProjectCode lo = (IHITSProjectCode)CompList.GetByID("LowVersion");
						IHITSProjectCode hi = (IHITSProjectCode)CompList.GetByID("HighVersion");

						if(lo != null && hi != null)
						{
							if (dLo.Length > 0)
							{
								res = lo.CheckInDatabase();
								// Code 2005 from CheckInDatabase means the typed code is not in
								// the project code table. It becomes a validation message and
								// blocks the save.
								if(res.Code == 2005)
								{
									versionMsg = string.Format("Invalid value for {0}.",lo.PrettyName);
									if (ServerApplication.Strings != null)
										res = ServerApplication.Strings.LoadLocalString(ref versionMsg, null, "InvalidValue", lo.PrettyName, dLo);
										
									if (res.IsSuccess)
									{
										SetValidationMessage("ebLoVer",versionMsg);
										valid = false;
									}
                                    
								}
							}

							// The high version is checked only if the low check passed, so at most
							// one version message shows at a time.
							if (dHi.Length > 0 && res.IsSuccess && res.Code != 2005)
							{
								res = hi.CheckInDatabase();
								if(res.Code == 2005)
								{
									versionMsg = string.Format("Invalid value for {0}.",hi.PrettyName);
									if (ServerApplication.Strings != null)
										res = ServerApplication.Strings.LoadLocalString(ref versionMsg, null, "InvalidValue", hi.PrettyName, dHi);
										
									if (res.IsSuccess)
									{
										SetValidationMessage("ebHiVer",versionMsg);
										valid = false;
									}
                                    
								}
							}
						}
					}
				}


				if(res.IsSuccess)
				{
					if (valid)
					{ 
						bool create = true;

						//Check for duplicate group
						int m_ParentKeyVal;

						// "Root" maps to key 999. Any other node must parse as an integer or this
						// throws. On "Update" the node is the group itself, so its parent is used.
						if (m_ParentKey.Equals("Root"))
							m_ParentKeyVal = root;
						else
							m_ParentKeyVal = actionType.Equals("Update") ? m.AccessGroupParent.AccessGroupKey : Int32.Parse(m_ParentKey);

						IAccessGroupCollection Groups = (IAccessGroupCollection)NewComponent("Welririx.Core.AccessControl.AccessGroupCollection");
			
						DBOperativeCollection conds = new DBOperativeCollection();
							
						conds.Add(
							new IDOperativeByCommonID(
							"Core.AccessControl",
							"AccessGroup.AccessGroupParent.AccessGroupKey",
							ComparisonOperator.Equal,
							m_ParentKeyVal
							)
							);
						
						conds.Add(
							new IDOperativeByCommonID(
							"Core.AccessControl",
							"AccessGroup.AccessGroupName",
							ComparisonOperator.Equal,
							m.AccessGroupName
							)
							);
							
							// Any other group with the same parent and name blocks the save; on an
							// update the group itself is no duplicate.
							res=Groups.Load(conds);
							//If found same group, give out error
							if (res.IsSuccess  && !res.IsNoDataFound && ((IAccessGroup)Groups[0]).AccessGroupKey != m.AccessGroupKey)
								create=false;
							
							if (create)
							{
								//Selected group will be parent to the new group
								if (actionType.Equals("Add"))
								{
									m.AccessGroupParent.AccessGroupKey = m_ParentKeyVal;

									// The cast throws unless ebSource returns a boxed int. A value
									// above 1 makes the new group a clone of that source.
									int source = (int)GetControlValue("ebSource");
									
									if(source > 1)
									{
										res = ValidateSourceGroup(source);

										//Automatically clones
										m.IsVirtual = true;

										if(res.IsSuccess)
										{
											m.SourceGroupKey = source;
											res = m.addAccessGrp(ref rid);
										}
									}
									else
									{
										//Clear out this GROUP as a virtual
										m.IsVirtual = false;
										res = m.addAccessGrp(ref rid);
									}
								}
								else //ACTION == UPDATE
								{
									//Get REQUEST_SOURCE from UI and add to management object.
									int source = (int)GetControlValue("ebSource");

									if(source > 1)
									{
										res = ValidateSourceGroup(source);
										m.IsVirtual = true;

										if(res.IsSuccess)
											m.SourceGroupKey = source;
									}
									else
									{
										//Clear out this GROUP as a virtual
										m.IsVirtual = false;
									}

									//Update the parent keys
									if(res.IsSuccess)
									{
										// The group update and the rename of its group-permission
										// access item share one transaction, so they commit or
										// roll back together.
										res = m.BeginTransaction();
										if(res.IsSuccess)
										{
											res = m.Update();
											if(res.IsSuccess)
											{
												//Update any associated access items/rights
												IAccessItem ai = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem", CurrentUser);
												DBOperativeCollection colls = new DBOperativeCollection();

												colls.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessItem.AccessGroup.AccessGroupKey", m.AccessGroupKey));
												colls.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessItem.GroupPermission", "Y"));
												// Finds the access item that mirrors this group
												// (GroupPermission "Y"), so its name and version
												// range follow the group.
												res = ai.GetGroupAccessItem(m.GetProvider(), colls);
									
												if(res.IsSuccess && res.Code != Result.NoDataFound.Code)
												{
													ai.AccessName = m.AccessGroupName;
													ai.LowVersion = m.LowVersion;
													ai.HighVersion = m.HighVersion;
													res = ai.Update();
												}
											}
										}
									
										if(res.IsSuccess)
											res = m.CommitTransaction();
										else
											res += m.RollBackTransaction();
									}
								}

								if (res.IsSuccess)
								{ 
									if (actionType.Equals("Add"))
										CloseModalView(true, m_ParentKey, m.AccessGroupKey.ToString(), rid);
									else
										CloseModalView(true, m.AccessGroupParent.AccessGroupKey.ToString(), m_ParentKey);
								}
							}
							else
							{
								// error message: Cannot duplicate access group name under the same parent
								ServerApplication.Strings.LoadLocalString(ref msg, this, "AccessGroupExists");							
								res += SetValidationMessage("groupName", msg);
							}
						}
					}
				}
			return res;
		}

		/// <summary>
		///   Summary:
		///	Called to close the window when the Cancel button on the window is clicked.
		///   Parameters:
		///	None
		///   Notes:
		///** Called from view Cancel Access Group **
		///Moniker = Cancel Access Group
		///Control = "btnCancel"
		///Navigate = Event
		///Applet = "Welririx.AccessControl.AddAccessGroupApplet
		/// </summary>
		public void CloseAddWin()
		{
			CloseModalView();
		}
	}
}
