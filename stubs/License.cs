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

	/// <summary>A bought licence.</summary>
	public class License
	{
		public int LicenseKey { get; set; }
		public Result LoadByKey() { return Result.NoDataFound; }
	}
}
