/*
 * Lets an administrator choose licenses to assign to one user from a modal page. InitView records
 * the user key and opens UserToLicenses.aspx. The key survives later requests as the PARENT_KEY
 * state value: it is saved in SaveStateSettings, restored in RetrieveStateSettings and cleared in
 * CleanUpStateSettings. InitialLoad fills the LicensesList grid with licenses the user lacks, and
 * SaveUserLics adds the selected ones in one provider transaction.
 */
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.License;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.Core.AccessControl
{
	public class LicensesToUserApplet : Welririx.UI.Web.ChildVisualApplet
	{
		/// <summary>
		/// Key of the user receiving licenses, held as a string. InitialLoad and SaveUserLics both
		/// parse it with int.Parse, so it must hold an integer before either runs.
		/// </summary>
		private string m_ParentKey;

		public LicensesToUserApplet()
		{
		}

		protected override string PageUrl
		{
			get { return this.PagePath + "/UserToLicenses.aspx"; }
		}

		protected override Welririx.Core.Result SetDefaultValues()
		{
			Welririx.Core.Result result = base.SetDefaultValues();
			this.CompList.Add("Welririx.Core.AccessControl.RoleUserCollection", "RoleUser");
			this.CompList.Add("Welririx.Core.License.UserLicenseCollection", "UserLicense");
			return result;
		}


		protected override Welririx.Core.Result RetrieveStateSettings()
		{
			Welririx.Core.Result result = base.RetrieveStateSettings();

		    // Restores the user key saved on the previous request; without it InitialLoad and
		    // SaveUserLics would have no user to work on.
		    m_ParentKey = (string)this.GetStateValue("PARENT_KEY");
			return result;
		}

		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
			this.SaveStateValue("PARENT_KEY", m_ParentKey);
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			this.ClearStateValue("PARENT_KEY");
		}
		

		public override Welririx.Core.Result GetMainBusObjPageCollection(out Welririx.UI.Web.BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			BusObjColl.Add(new Welririx.UI.Web.BusObjPageItem("UserToLicenses.aspx", "Welririx.Core.AccessControl.LicensesToUserApplet", "UserLicense"));
			return Welririx.Core.Result.Success;
		}

		public Welririx.Core.Result InitView(String usrKey)
		{
			Welririx.Core.Result result = Welririx.Core.Result.Success;			
			String title = "";

			m_ParentKey = usrKey;
			Welririx.Core.ServerApplication.Strings.LoadLocalString(ref title, this, "AddLicense");

			result = this.OpenModalWindow(this.PagePath + "/UserToLicenses.aspx", new Unit(800), new Unit(436), title);
			return result;
		}

		protected override Result InitialLoad()
		{
			Welririx.Core.Result result = Welririx.Core.Result.Success;
			UserToLicenses page = this.Page as UserToLicenses;
			Welririx.UI.Web.Controls.Grid grid = (Welririx.UI.Web.Controls.Grid)this.FindControl("LicensesList");

			// Column order matters because SaveUserLics reads selected rows by position: the name
			// is cell 0, the free count is cell 3 and the license key is cell 4.
			DataTable licensesTable = new DataTable();
			licensesTable.Columns.Add("licName");
			licensesTable.Columns.Add("licNumber");
			licensesTable.Columns.Add("licUsed");
			licensesTable.Columns.Add("licFree");
			licensesTable.Columns.Add("licKey", typeof(int));

			Hashtable licences = CurrentUser.GetUserLicList();

			/*Select not selected licenses*/
			Welririx.Core.License.IUserLicenseCollection userLicenses = (Welririx.Core.License.IUserLicenseCollection)this.NewComponent("Welririx.Core.License.UserLicenseCollection", this.CurrentUser);
			ArrayList licIds; 
			// licIds receives the keys of licenses the user already holds, and those licenses are
			// left out of the grid below.
			result = userLicenses.GetLicensesforUser(userLicenses.GetProvider(),int.Parse(m_ParentKey),out licIds);

			foreach (System.Collections.DictionaryEntry currentEntry in licences)
			{
				int licKey_ = (int)currentEntry.Key;

				if(licIds.Contains(licKey_) == false)
				{
					ILicenseStructure lic = (ILicenseStructure)currentEntry.Value;

					int licBought = lic.NumberLicense;
					String licName = lic.LicenseName;
					userLicenses.License = licKey_;
					
					int licUsed =0;
					int licFree=0;


					// A license whose used count cannot be read is skipped, so it never appears in
					// the grid.
					Welririx.Core.Result usedResult=userLicenses.NumberOfaUserLicense(CurrentUser.GetProvider(),licKey_,ref licUsed);
					
					if(usedResult.IsSuccess)
					{	
						// For example, 10 bought and 7 used gives 3 free. The counts are stored in
						// the row as strings.
						licFree = licBought - licUsed;
						licensesTable.Rows.Add(new object[] { licName, licBought.ToString(), licUsed.ToString(),licFree.ToString(),licKey_ });
						grid.AddData(licensesTable);
					}
				}
 
			}
			
			Welririx.UI.Web.Controls.Button back = page.TheNavBar.FindControl("BackRoleUser") as Welririx.UI.Web.Controls.Button;
			back.Visible = false;
	

			return result;
		}

		public Welririx.Core.Result SaveUserLics()
		{
			Welririx.Core.Result result = Welririx.Core.Result.Success;
			Welririx.UI.Web.Controls.GridState grid = (GridState)this.GetControlValue("LicensesList");
			IAccessUser usr = (IAccessUser)this.NewComponent("Welririx.Core.AccessControl.AccessUser", this.CurrentUser);
	
			usr.UserKey = int.Parse(m_ParentKey);

			result = usr.LoadByKey();
			// Goes on only when the user loads and is actually found; otherwise the load result is
			// returned and no transaction is started.
			if (result.IsSuccess && result.Code != Welririx.Core.Result.NoDataFound.Code)
			{
				bool bAlreadyExistLic =false;
				result = this.CurrentUser.GetProvider().BeginTransaction();
				if (result.IsSuccess)
				{
					String valueLic = null;
					int licKey =0;

					foreach (GridState.GridRow sel in grid.SelectedRows)
					{
						valueLic = (String)sel.Cells[0].Value;
						licKey=(int)sel.Cells[4].Value;

						// A row is added only if it shows at least one free license. A free count
						// of 3 gives 2 and passes, while 0 gives -1 and the row is skipped with no
						// message.
						if (int.Parse((String)sel.Cells[3].Value)-1 >= 0)
						{
							Welririx.Core.License.IUserLicense newUserLic = (IUserLicense)this.NewComponent("Welririx.Core.License.UserLicense", this.CurrentUser);
							int usrKeyToAdd = usr.UserKey;
							newUserLic.AccessUser = usr;
							
							newUserLic.License.LicenseKey = licKey;
							result =newUserLic.License.LoadByKey();
							if(result.IsSuccess)
							{
								// Loading the new user license detects an existing assignment of
								// this license to the user. Only NoDataFound leads to the
								// encrypted content being built and the row added.
								result =newUserLic.LoadByKey();
								if(result.IsNoDataFound)
								{
									newUserLic.EncryptedContent = newUserLic.getEncryptStr(usrKeyToAdd, valueLic,CurrentUser.GetAgencyKey());
									result = newUserLic.Add();
								}
								else
								{
									String msgt = String.Empty;
									CurrentUser.LoadLocalString(out msgt,"DuplicateLicenseFound");
									this.OpenMessageBox(msgt);
									// A duplicate stops the loop and forces the rollback below, so
									// none of the selected licenses are kept.
									bAlreadyExistLic = true;
									break;
								}
							}


							if (result.HasFailed)
								break;
						}
					}
				}
				// The commit happens only when no add failed and no duplicate was found, and the
				// window closes only after a successful commit. Any other outcome rolls back every
				// add made during this save.
				if (result.IsSuccess && bAlreadyExistLic==false)
				{
					result = this.CurrentUser.GetProvider().Commit();
					if (result.IsSuccess)
						CloseUserWin();
				}
				else
					this.CurrentUser.GetProvider().Rollback();


			}

			return result;
		}


		public void CloseUserWin()
		{
			this.CloseModalView(true);

		}



	}

	
}
