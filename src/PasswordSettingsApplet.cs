/*
 * Shows and edits the system password policy. InitialLoad copies the SysConfig values into the
 * page's checkboxes and edit boxes, finding each control by the ID constants. OnSave reads the
 * same controls back and passes them, with the current user's name, to
 * SysConfig.SetPasswordSettings.
 */
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ServerApplication;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Welririx.Core.AccessControl
{
	public class PasswordSettingsApplet : Welririx.UI.Web.VisualApplet
    {
        /// <summary>
        /// These IDs must match the control names declared on the PasswordSettings page, because
        /// FindControl and GetControlValue look the controls up by them.
        /// </summary>
        const string ID_MixedCase = "cbMixedCase";
        const string ID_Numeric = "cbNumeric";
        const string ID_Special = "cbSpecial";
        const string ID_MinimumLength = "ebLength";
        const string ID_History = "ebHistory";
        const string ID_Expire = "ebDays";
        const string ID_Logins = "ebLogins";
        public PasswordSettingsApplet()
        {
        }

        protected override string PageUrl
        {
            get
            {
                return this.PagePath + "/PasswordSettings.aspx";
            }
        }
        public override Result InitView()
        {
            return this.SetViewPage(PageUrl);
        }
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            CheckBox control = (CheckBox)FindControl(ID_MixedCase);
            control.Checked = SysConfig.PasswordRequireMixedCase;
            control = (CheckBox)FindControl(ID_Numeric);
            control.Checked = SysConfig.PasswordRequireNumericCharacter;
            control = (CheckBox)FindControl(ID_Special);
            control.Checked = SysConfig.PasswordRequireSpecialCharacter;
            EditBox ebControl = (EditBox)FindControl(ID_MinimumLength);
            // Numeric settings are shown as text, so OnSave has to parse them back into integers.
            ebControl.Text = SysConfig.PasswordMinimumLength.ToString();
            ebControl = (EditBox)FindControl(ID_History);
            ebControl.Text = SysConfig.PasswordUniqueHistoryLength.ToString();
            ebControl = (EditBox)FindControl(ID_Expire);
            ebControl.Text = SysConfig.PasswordDaysUntilExpiration.ToString();
            ebControl = (EditBox)FindControl(ID_Logins);
            ebControl.Text = SysConfig.LoginAttemptsBeforeLockout.ToString();

            return result;
        }
        protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();

		}
        public Result OnSave()
        {
            bool mixedCase = (bool)GetControlValue(ID_MixedCase);
            bool numeric = (bool)GetControlValue(ID_Numeric);
            bool special = (bool)GetControlValue(ID_Special);
            // Each edit-box value goes through ToString and int.Parse, so an empty or non-numeric
            // entry throws a FormatException. No range check is made here.
            int minLength = int.Parse((GetControlValue(ID_MinimumLength)).ToString());
            int history = int.Parse((GetControlValue(ID_History)).ToString());
            int expire = int.Parse((GetControlValue(ID_Expire)).ToString());
            int logins = int.Parse((GetControlValue(ID_Logins)).ToString());

            return SaveSettingsToWelririx8Config(mixedCase, numeric, special, minLength, history, expire, logins);
        }
        public Result SaveSettingsToWelririx8Config(bool mixedCase, bool numeric, bool special, int minLength, int history, int expire, int logins)
        {
            Result result = Result.Success;
            // Passes the seven values together with the current user's name. The returned Result
            // is always Success, because the outcome of SetPasswordSettings is not examined here.
            SysConfig.SetPasswordSettings(mixedCase, numeric, special, minLength, history, expire, logins, this.CurrentUser.UserName);
            return result;
        }
	}	
}
