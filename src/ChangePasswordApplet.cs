/*
 * Lets a user change their own password, or lets a user with the "System/User/Administrate
 * Passwords" right set or clear the password of a named user. InitialLoad shapes the form by that
 * right. It shows the user picker and, only in online runtime mode, the clear-password box.
 * ClearPasswordChanged switches the password fields to match that box. SaveNewPassword reads the
 * fields and picks the target user. It checks the signed-in user's current password and the new
 * password's complexity, then saves and returns home, or puts a validation message on the relevant
 * field.
 */
using System;
using Welririx.Core.Business;
using Welririx.Core.ServerApplication;
using Welririx.Core.AccessControl;

namespace Welririx.Core.AccessControl
{
	public class ChangePasswordApplet : UI.Web.VisualApplet
	{
		/// <summary>
		/// Only passed through state under "PARENT_KEY" by the state methods.
		/// </summary>
		private string m_ParentKey;

		#region Public Methods
		public override Result InitView()
		{
			return SetViewPage(PagePath + "/ChangePassword.aspx");
		}

		protected override Result InitialLoad()
		{
			// Without the right, the user-name box is locked to the signed-in user and is not
			// required, so a save then targets only that user.
			bool bHaveRight = CurrentUser.HaveAccRight("System/User/Administrate Passwords");

			UI.Web.Controls.EditBox oCurrentUserView = (UI.Web.Controls.EditBox) FindControl("ebCurrentUserId");
			oCurrentUserView.Text = CurrentUser.UserName;
			oCurrentUserView.Enabled = false;

			if (bHaveRight)
			{
				UI.Web.Controls.EditBox oUserView = (UI.Web.Controls.EditBox) FindControl("ebUserName");
				oUserView.Enabled = true;
				oUserView.HasPopupButton = true;
				// Moniker and Bind let the popup pick an AccessUser and write its UserName into
				// the box.
				oUserView.Moniker = "Welririx.Core.AccessControl.AccessUser";
				oUserView.Bind = "AccessUser.UserName";
			}
			else
			{
				UI.Web.Controls.EditBox oUserView = (UI.Web.Controls.EditBox) FindControl("ebUserName");
				oUserView.Enabled = false;
				oUserView.Text = CurrentUser.UserName;
				oUserView.Required = false;
			}

			// The clear-password box shows only when the user has the right and the runtime mode
			// is Online. SaveNewPassword also ignores the box when the right is missing.
			if (bHaveRight && (ServerApplication.SysConfig.RuntimeMode == Welririx.Core.ConfigurationNew.Derived.Welririx8.Welririx8Config.RuntimeModes.Online))
			{
				UI.Web.Controls.CheckBox oView = (UI.Web.Controls.CheckBox) FindControl("cbClearPassword");
				oView.Visible = true;
			}
			else
			{
				UI.Web.Controls.CheckBox oView = (UI.Web.Controls.CheckBox) FindControl("cbClearPassword");
				oView.Visible = false;
			}
		
			return base.InitialLoad ();
		}
		#endregion Public Methods

		#region Main BusObjPageCollection
		public override Result GetMainBusObjPageCollection(out UI.Web.BusObjPageCollection BusObjColl)
		{
			BusObjColl = new UI.Web.BusObjPageCollection();
			BusObjColl.Add(new UI.Web.BusObjPageItem("ChangePassword.aspx","Welririx.Core.AccessControl.ChangePasswordApplet","aUser"));
			return Result.Success;
		}
		#endregion Main BusObjPageCollection

		#region Page Properties
		protected override string PageUrl
		{
			get	{	return PagePath + "/ChangePassword.aspx";   }
		}
		#endregion

		#region State Methods
		protected override Result SetDefaultValues()
		{
			Result iResult = base.SetDefaultValues();
			CompList.Add("Welririx.Core.AccessControl.AccessUser", "aUser");
			return iResult;
		}

		protected override Result RetrieveStateSettings()
		{
			Result iResult = base.RetrieveStateSettings ();
			m_ParentKey = (string) GetStateValue("PARENT_KEY");

			return iResult;
		}

		protected override void SaveStateSettings (bool final)
		{
			base.SaveStateSettings (final);
			SaveStateValue("PARENT_KEY", m_ParentKey);
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue("PARENT_KEY");
		}
		#endregion State Methods

		#region Clear Password Control Changed
		public Result ClearPasswordChanged()
		{
			// Ticking the box empties both fields and drops their Required and enabled flags, so
			// the form saves with no new password, and it shows a localized warning. Unticking
			// empties the fields again and makes them required and enabled.
			bool bClearPassword = (bool) this.GetControlValue("cbClearPassword");

			if (bClearPassword)
			{
				SetControlValue("ebPassword","");
				SetControlValue("ebConfirm","");
				SetControlAttribute("ebPassword","Required","false");
				SetControlAttribute("ebConfirm","Required","false");
				SetControlAttribute("ebPassword","enabled","false");
				SetControlAttribute("ebConfirm","enabled","false");
				string sMessage = "";
                ServerApplication.Strings.LoadLocalString(ref sMessage, this, "BlankPasswordWarning");
                OpenMessageBox(sMessage);
			}
			else
			{
				SetControlValue("ebPassword", "");
				SetControlValue("ebConfirm", "");
				SetControlAttribute("ebPassword","Required","true");
				SetControlAttribute("ebConfirm","Required","true");
				SetControlAttribute("ebPassword","enabled","true");
				SetControlAttribute("ebConfirm","enabled","true");
			}


			return Result.Success;
		} 
		#endregion

		#region SaveNewPassword Command
		public Result SaveNewPassword()
		{

			bool bHaveRight = CurrentUser.HaveAccRight("System/User/Administrate Passwords");

			Result iResult = Result.Success; 
			string strError = "";

			// Stays null without the right. It is read only on branches guarded by bHaveRight.
			string strUsername = null;
			if (bHaveRight)
				strUsername = (string) GetControlValue("ebUserName");

			string strCurrentPassword = (string) this.GetControlValue("ebCurrentUserPassword");
			string strPassword = (string) this.GetControlValue("ebPassword");
			string strConfirm = (string) this.GetControlValue("ebConfirm");
            bool bRequireChange = (bool)GetControlValue("cbRequireChange");
			
			object objClearPW = this.GetControlValue("cbClearPassword");
			bool bClearPassword = false;
			// Lacking the right forces false, even if the box posts a value.
			if (objClearPW != null && bHaveRight)
				bClearPassword = (bool) objClearPW;

			IAccessUser user;
			bool userValid = false;
			if (bClearPassword)
			{
				if (bHaveRight)
				{
					// Names compare case-insensitively. On a match the signed-in user object is
					// updated directly, instead of loading the record into the "aUser" component.
					if (strUsername.ToLower() == CurrentUser.UserName.ToLower())
					{
						user = CurrentUser;
					}
					else
					{
						user = (IAccessUser)this.CompList.GetByID("aUser");
						user.Clear();
						user.UserName = strUsername;
						iResult = user.LoadByID();
					}
				}
				else
				{
					user = CurrentUser;
				}
				// iResult stays Success when the target is CurrentUser. After LoadByID, a
				// NoDataFound code counts as an unknown user even though it is not a failure.
				if (iResult.IsSuccess && iResult.Code != Result.NoDataFound.Code) 
				{
					// Clearing removes the authorization code. For expiry, a required change sets
					// the date to yesterday, so it is already expired. Otherwise, with
					// PasswordDaysUntilExpiration at 90, the date is set 90 days from now, and at
					// 0 or less it takes the null default date.
					user.AuthorizationCode = null;
                    if (bRequireChange)
                    {
                        user.PasswordExpireDate = ServerApplication.GetDateNow().AddDays(-1);
                    }
                    else if (ServerApplication.SysConfig.PasswordDaysUntilExpiration > 0)
                    {
                        user.PasswordExpireDate = ServerApplication.GetDateNow().AddDays(ServerApplication.SysConfig.PasswordDaysUntilExpiration);
                    }
                    else
                    {
                        user.PasswordExpireDate = NullDefault.DateTimeDefault;
                    }

					// The failed-login counter is reset together with the cleared password.
					user.LoginAttempts = 0;

					iResult = user.UpdateAccessUser();

					if (iResult.IsSuccess)
					{
						ServerApplication.Strings.LoadLocalString(ref strError, this, "ChangePassword");
                        OpenMessageBox(string.Format(strError, user.UserName));
						ReturnToHomePage();
					}

				}
				else
				{
					ServerApplication.Strings.LoadLocalString(ref strError, this, "InvalidUser");
					Page.AddCommand(new CmdSetValidationMsg("ebUserName", strError));
				}
			}
			else if (strPassword.Equals(strConfirm))
			{
			
				// Reached only when the password and confirmation are exactly equal. A mismatch
				// gets the ConfirmPassword message on ebConfirm instead.
				if (bHaveRight)
				{
					if (strUsername.ToLower() == CurrentUser.UserName.ToLower())
					{
						user = CurrentUser;
					}
					else
					{
						user = (IAccessUser)this.CompList.GetByID("aUser");
						user.Clear();
						user.UserName = strUsername;
						iResult = user.LoadByID();
					}
				}
				else
				{
					user = CurrentUser;
				}
				if (iResult.IsSuccess && iResult.Code != Result.NoDataFound.Code) 
				{
					userValid = false;
					// The current password is always checked against the signed-in user, even when
					// an administrator changes another user's password.
					iResult = CurrentUser.ComparePassword(strCurrentPassword, ref userValid);
					// A failure with any code other than 1177004 counts as an invalid password.
					// With that code, userValid keeps whatever ComparePassword set.
					if (iResult.HasFailed && iResult.Code != 1177004)
					{
						userValid = false;
					}

					if (userValid)
					{
						// Complexity is checked for the target user before SetPassword runs.
						iResult = user.ValidatePasswordComplexity(strPassword);

						if (iResult.IsSuccess)
						{
							iResult = user.SetPassword(strPassword);
                            if (bRequireChange && iResult.IsSuccess)
                            {
                                // A required change moves the expiry to yesterday after the
                                // password is set, and then saves the user again with Update.
                                user.PasswordExpireDate = ServerApplication.GetDateNow().AddDays(-1);
                                iResult = user.Update();
                            }

							if (iResult.IsSuccess)
							{
								ServerApplication.Strings.LoadLocalString(ref strError, this, "ChangePassword");
                                OpenMessageBox(string.Format(strError, user.UserName));
							}
                        
							// Reached whenever the complexity check passed, so it runs even if
							// SetPassword or Update failed. That result is still returned.
							ReturnToHomePage();
						}
						else
						{
							string localeStringId = null;
							// Maps each known complexity result code to a local string ID. Any
							// other code leaves it null, so no message is set and the failure
							// result is returned.
							switch (iResult.Code)
							{
								case 1177005:
									localeStringId = "PasswordNotMixedCase";
									break;
								case 1177006:
									localeStringId = "PasswordTooShort";
									break;
								case 1177007:
									localeStringId = "PasswordNoSpecialCharacter";
									break;
								case 1177008:
									localeStringId = "PasswordNoNumeric";
									break;
								case 1177009:
									localeStringId = "PasswordNotUnique";
									break;
								default:
									break;
							}
							
							if (localeStringId != null)
							{
                                if (localeStringId == "PasswordTooShort")
                                {
                                    // The too-short message takes the configured minimum length as
                                    // its argument, for example "8" when PasswordMinimumLength is
                                    // 8.
                                    strError = ServerApplication.Strings.LoadLocalString(localeStringId, this, ServerApplication.SysConfig.PasswordMinimumLength.ToString());
                                }
                                else
                                {
                                    ServerApplication.Strings.LoadLocalString(ref strError, this, localeStringId);
                                }
								SetValidationMessage("ebPassword", strError);
								// Once the message is on ebPassword, Success is returned, so the
								// validation message alone reports the problem.
								iResult = Result.Success;

							}


						}
					}
					else
					{
						ServerApplication.Strings.LoadLocalString(ref strError, this, "InvalidPassword");
						Page.AddCommand(new CmdSetValidationMsg("ebCurrentUserPassword", strError));
					}
				}
				else
				{
					ServerApplication.Strings.LoadLocalString(ref strError, this, "InvalidUser");
					Page.AddCommand(new CmdSetValidationMsg("ebUserName", strError));
				}
			}
			else
			{
				ServerApplication.Strings.LoadLocalString(ref strError, this, "ConfirmPassword");
				Page.AddCommand(new CmdSetValidationMsg("ebConfirm", strError));
			}

			return iResult; 
		}
		#endregion

	}

}
