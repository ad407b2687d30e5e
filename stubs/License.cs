// Replacement of the License module's user licences: the licence server stand-in always refuses,
// so no licence is ever bought and none can be given.
using System;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.License
{
	public interface IUserLicense
	{
		IAccessUser AccessUser { set; }
		License License { get; }
		Result LoadByKey();
		string EncryptedContent { set; }
		string getEncryptStr(int userKey, string licenseName, object agencyKey);
		Result Add();
	}

	public interface IUserLicenseCollection
	{
		int AccessUser { set; }
		int License { set; }
		Result Load();
		Result Clear();
		Result GetLicensesforUser(Provider provider, int userKey, out System.Collections.ArrayList licenses);
		Result NumberOfaUserLicense(Provider provider, int licenseKey, ref int used);
		Provider GetProvider();
	}

	/// <summary>A bought licence; the licence server stand-in knows none.</summary>
	public class License
	{
		public int LicenseKey { get; set; }
		public Result LoadByKey() { return Result.NoDataFound; }
	}

	/// <summary>A licence seat given to a user (table UserLicense).</summary>
	public class UserLicense : Welririx.Core.Business.Component, IUserLicense
	{
		readonly License license = new License();
		protected override string KeyName { get { return "UserLicenseKey"; } }
		public int UserLicenseKey { get; set; }
		public int UserKey { get; set; }
		public int LicenseKey { get { return license.LicenseKey; } set { license.LicenseKey = value; } }
		public string EncryptedContent { get; set; }
		public IAccessUser AccessUser { set { UserKey = value.UserKey; } }
		public License License { get { return license; } }

		/// <summary>The user's seat of the licence; NoDataFound when it is not given yet.</summary>
		public override Result LoadByKey()
		{
			var rows = GetProvider().Query("SELECT * FROM UserLicense WHERE UserKey = @p0 AND LicenseKey = @p1", UserKey, LicenseKey);
			if (rows.Rows.Count == 0) return Result.NoDataFound;
			Fill(rows.Rows[0]);
			return Result.Success;
		}

		/// <summary>The licence server stand-in issues no tokens.</summary>
		public string getEncryptStr(int userKey, string licenseName, object agencyKey) { return null; }

		/// <summary>The licence server stand-in refuses every seat.</summary>
		public override Result Add() { return new Result(this, -1, ResultSeverity.Error, "The licence server refused the licence."); }
	}

	/// <summary>The seats given to a user.</summary>
	public class UserLicenseCollection : Welririx.Core.Business.ComponentCollection<UserLicense>, IUserLicenseCollection
	{
		public int AccessUser { get; set; }
		public int License { get; set; }

		public Result Load()
		{
			var criteria = new DBOperativeCollection();
			criteria.Add(new IDOperativeByCommonID("License", "UserLicense.UserKey", AccessUser));
			return Load(criteria);
		}

		public new Result Clear()
		{
			base.Clear();
			return Result.Success;
		}

		public Result GetLicensesforUser(Provider provider, int userKey, out System.Collections.ArrayList licenses)
		{
			licenses = new System.Collections.ArrayList();
			foreach (System.Data.DataRow r in provider.Query("SELECT LicenseKey FROM UserLicense WHERE UserKey = @p0", userKey).Rows)
				licenses.Add(Convert.ToInt32(r[0]));
			return Result.Success;
		}

		public Result NumberOfaUserLicense(Provider provider, int licenseKey, ref int used)
		{
			used = Convert.ToInt32(provider.Scalar("SELECT COUNT(*) FROM UserLicense WHERE LicenseKey = @p0", licenseKey));
			return Result.Success;
		}
	}

	/// <summary>The License module's own screen: with the licence server refusing, it has nothing to manage.</summary>
	public class UserLicenseApplet : Welririx.UI.Web.ChildVisualApplet
	{
		public override Result InitView() { return OpenModalWindow(PagePath + "/LicenseModule.aspx", 400, 200, "Licences"); }
		public Result OnClose() { return CloseModalView(); }
	}
}
