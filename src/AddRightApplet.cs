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
	/// This Class allows for the ability to add an Access Right
	/// </summary>
	public class AddRightApplet : ChildVisualApplet
	{
		private string m_ParentKey;
		private string actionType;

		/// <summary>
		/// Records the node and action, then opens RightInfo.aspx as a 500x236 modal. As in the
		/// group applet, actionType is kept in state.
		/// </summary>
		public Result InitView (string clickedNode, string action)
		{
			m_ParentKey = clickedNode;
			actionType = action;
			string modalWinName = "";
			string appletUrl = PagePath + "/RightInfo.aspx";
			ServerApplication.Strings.LoadLocalString(ref modalWinName, this, "UpdateInfo");
			this.OpenModalWindow(appletUrl, 500, 236, modalWinName);		
			return Result.Success;
		}

		protected override Result InitialLoad() 
		{
			Result res = Result.Success;
			
			if(actionType.Equals("Update"))//Update? show the Key and do not allow editing the AccessName
			{
				IAccessItem aRight = (IAccessItem)CompList.GetByID("aRight");
				// On "Update", m_ParentKey holds the right's own AccessId, not a group key. It
				// must be numeric.
				aRight.AccessId = Int32.Parse(m_ParentKey);
				res = aRight.Load();
				// No changes to administrator or security system administrator access right name
				if(!ServerApplication.IsAgencyEnancement(aRight.AccessId))
					EnableControl("AccessName", false);
			}
			if(CurrentUser.HasLicense("HITS"))
			{
				// Get the CheckBox 
				CheckBox cb = (CheckBox)FindControl("CheckBox1");
				// If the cb is not null make sure its visable
				if (cb != null)
					cb.Visible = true;


				// Get the controls
				EditBox ebLoVer = (EditBox)FindControl("ebLoVer");
				EditBox ebHiVer = (EditBox)FindControl("ebHiVer");

				// Make sure other wise make them visible
				if(ebLoVer != null && ebHiVer != null)
				{
					// Set the visible property
					ebLoVer.Visible = true;
					ebHiVer.Visible = true;

					// Set the bindings for the Version codes
					ebLoVer.Bind = "LowVersion.Code";
					ebHiVer.Bind = "HighVersion.Code";
					
					// Set the Moniker to the UD
					ebLoVer.Moniker = "Welririx.HITS.HITSProjectCode";
					ebHiVer.Moniker = "Welririx.HITS.HITSProjectCode";

					// Enable the popup buttons for the Version Controls
					ebLoVer.HasPopupButton = true;
					ebHiVer.HasPopupButton = true;
				
					//REF: CREATE NEW COMPONENTS BEFORE LOADING HITSPROJECTCODE TABLE VALUES
					IHITSProjectCode lo = (IHITSProjectCode)NewComponent("Welririx.HITS.HITSProjectCode");
					IHITSProjectCode hi = (IHITSProjectCode)NewComponent("Welririx.HITS.HITSProjectCode");

					IAccessItem aRight = (IAccessItem)CompList.GetByID("aRight");

					if(lo != null && hi != null && aRight != null)
					{
						if(aRight.LowVersion != "")
						{
							lo.Code = aRight.LowVersion;
							res = lo.Load();
						}
						
						if(res.IsSuccess && aRight.HighVersion != "")
						{
							hi.Code = aRight.HighVersion;
							res = hi.Load();
						}

						CompList.Add(lo,"LowVersion");
						CompList.Add(hi,"HighVersion");
					}
				}
			}
			return res;
		}

		public override Result GetMainBusObjPageCollection (out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			BusObjColl.Add(new BusObjPageItem("RightInfo.aspx","Welririx.Core.AccessControl.AddRightApplet","aRight"));
			return Result.Success;
		}

		protected override string PageUrl 
		{
			get 
			{
				return PagePath + "/RightInfo.aspx";
			}
		}

		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues ();
			CompList.Add ("Welririx.Core.AccessControl.AccessItem","aRight");
			return res;
		}

		/// <summary>
		/// PARENT_KEY and actionType are restored together, so handlers after a postback see the
		/// same action that InitView set.
		/// </summary>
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
        /// Updates or adds an access Right.
        /// </summary>
		public void AddARight()
		{
			IAccessItem m = (IAccessItem)CompList.GetByID("aRight");

			string msg = "";
			Result res = Result.Success;
			string versionMsg = "";
			
			// If we are in HITS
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
							// Code 2005 means the version code is unknown. When the message text
							// is found, res keeps code 2005 and the save below is skipped.
							if(res.Code == 2005)
							{
								Result fres = Result.Success;
								versionMsg = string.Format("Invalid value for {0}.",lo.PrettyName);
								if (ServerApplication.Strings != null)
									fres = ServerApplication.Strings.LoadLocalString(ref versionMsg, null, "InvalidValue", lo.PrettyName, dLo);
										
								if (fres.IsSuccess)
								{
									SetValidationMessage("ebLoVer",versionMsg);
								}
								else
								{
									OpenErrorBox(fres);
									res = fres;	
								}
                                    
							}
						}

						if (dHi.Length > 0 && res.IsSuccess && res.Code != 2005)
						{
							Result fres = Result.Success;
							res = hi.CheckInDatabase();
							if(res.Code == 2005)
							{
								versionMsg = string.Format("Invalid value for {0}.",hi.PrettyName);
								if (ServerApplication.Strings != null)
									fres = ServerApplication.Strings.LoadLocalString(ref versionMsg, null, "InvalidValue", hi.PrettyName, dHi);
										
								if (fres.IsSuccess)
								{
									SetValidationMessage("ebHiVer",versionMsg);
								}
								else
								{
									OpenErrorBox(fres);
									res = fres;	
								}
                                    
							}
						}
					}
				}
			}
			
			// The code test is needed because res can report success while carrying code 2005.
			if(res.IsSuccess && res.Code != 2005)
			{
				bool create = true;

				IAccessItemCollection accessRight = (IAccessItemCollection)NewComponent("Welririx.Core.AccessControl.AccessItemCollection");
			
				DBOperativeCollection conds = new DBOperativeCollection();
							
				// On "Update", m_ParentKey is the right's own ID, so the duplicate check matches
				// against the right's owning group instead.
				conds.Add(
					new IDOperativeByCommonID(
							"Core.AccessControl",
							"AccessItem.AccessGroup.AccessGroupKey",
							ComparisonOperator.Equal,
							actionType.Equals("Update") ? m.AccessGroup.AccessGroupKey : Int32.Parse(m_ParentKey)
							)
						);
						
				conds.Add(
					new IDOperativeByCommonID(
							"Core.AccessControl",
							"AccessItem.AccessName",
							ComparisonOperator.Equal,
							m.AccessName
							)
						);
							
				res=accessRight.Load(conds);
				if (res.HasFailed) { OpenErrorBox(res); return; }
				//If found same Right other than this one, give out error
				if (res.IsSuccess  && !res.IsNoDataFound && ((IAccessItem)accessRight[0]).AccessId != m.AccessId)
					create=false;
							
				if (create)
				{
					if (actionType.Equals("Add"))
					{
						m.AccessGroup.AccessGroupKey = Int32.Parse(m_ParentKey);
					}

					// Begins and ends the transaction on the user's provider. A failed Begin still
					// rolls back.
					res = CurrentUser.GetProvider().BeginTransaction();
					if(res.IsSuccess)
					{
						if (actionType.Equals("Update"))
						{
							res = m.Update();
						}
						else
						{
							res = m.Add();
						}
					}
					if(res.IsSuccess)
						res = CurrentUser.GetProvider().Commit();
					else
						CurrentUser.GetProvider().Rollback();

					if (res.IsSuccess)
					{ 
						if (actionType.Equals("Add"))
							CloseModalView(true, m_ParentKey, m.AccessId.ToString());
						else
							CloseModalView(true, m.AccessGroup.AccessGroupKey.ToString(), m_ParentKey);
					}
					else
					{
						OpenMessageBox(res.Description);
					}
				}
				else
				{
					// error message: Cannot duplicate access right name under the same parent
					ServerApplication.Strings.LoadLocalString(ref msg, this, "Permission");							
					res += this.SetValidationMessage("AccessName", msg);
				}
			}
		}


		public void CloseAddWin()
		{
			CloseModalView();
		}
	}
}
