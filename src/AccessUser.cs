using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.ServerApplication;
using Welririx.Resources;

namespace Welririx.Core.AccessControl
{
	/// <summary>An application user (table AccessUser): user name, employee, role administrator flag, password and its expiry.</summary>
	public class AccessUser : Component, IAccessUser
	{
		Employee employee = new Employee();
		string employeeLoadedFor;

		protected override string KeyName { get { return "UserKey"; } }
		public int UserKey { get; set; }
		public string UserName { get; set; }
		public string WindowsName { get; set; }
		public bool RoleAdministrator { get; set; }
		public string AuthorizationCode { get; set; }
		public DateTime PasswordExpireDate { get; set; }
		public int LoginAttempts { get; set; }

		/// <summary>The user's employee, loaded when its id is first read.</summary>
		public IEmployee Employee
		{
			get
			{
				string id = employee.EmployeeID;
				if (!string.IsNullOrEmpty(id) && id != employeeLoadedFor)
				{
					employee = new Employee { EmployeeID = id };
					employee.Load();
					employeeLoadedFor = id;
				}
				return employee;
			}
		}

		/// <summary>Loads the user by UserName.</summary>
		public Result LoadByID()
		{
			var rows = GetProvider().Query("SELECT * FROM AccessUser WHERE UserName = @p0", UserName ?? "");
			if (rows.Rows.Count == 0) return Result.NoDataFound;
			Fill(rows.Rows[0]);
			return Result.Success;
		}

		public Result UpdateAccessUser() { return Update(); }

		/// <summary>Deletes the user with its memberships and licence seats.</summary>
		public override Result Delete()
		{
			GetProvider().Execute("DELETE FROM RoleUser WHERE UserKey = @p0", UserKey);
			GetProvider().Execute("DELETE FROM UserLicense WHERE UserKey = @p0", UserKey);
			return base.Delete();
		}

		/// <summary>Forgets every value, as on a new user.</summary>
		public void Clear()
		{
			UserKey = 0;
			UserName = WindowsName = AuthorizationCode = null;
			RoleAdministrator = false;
			PasswordExpireDate = NullDefault.DateTimeDefault;
			LoginAttempts = 0;
			employee = new Employee();
			employeeLoadedFor = null;
		}

		/// <summary>True when the user holds the licence; the licence server stand-in grants none.</summary>
		public bool HasLicense(string license)
		{
			return GetUserLicList().Values.Cast<Welririx.Core.License.ILicenseStructure>().Any(l => l.LicenseName == license);
		}

		/// <summary>The licences bought for the user: the licence server stand-in always refuses, so none.</summary>
		public Hashtable GetUserLicList() { return new Hashtable(); }

		public object GetAgencyKey() { return System.Configuration.ConfigurationManager.AppSettings["AgencyKey"]; }

		public void LoadLocalString(out string text, string key) { text = Strings.LoadLocalString(key, null); }

		/// <summary>True when one of the user's roles holds the access item.</summary>
		public bool HasAccess(int accessId)
		{
			return Convert.ToInt32(GetProvider().Scalar("SELECT COUNT(*) FROM RoleRight rr JOIN RoleUser ru ON ru.RoleKey = rr.RoleKey WHERE ru.UserKey = @p0 AND rr.AccessId = @p1", UserKey, accessId)) > 0;
		}

		/// <summary>True when one of the user's roles holds the right named by its path of group names and item name ("System/User/Administrate Passwords").</summary>
		public bool HaveAccRight(string rightPath)
		{
			var p = GetProvider();
			var paths = AccessGroupCollection.GroupPaths(p, "/");
			foreach (DataRow item in p.Query("SELECT i.AccessName, i.AccessGroupKey FROM RoleRight rr JOIN RoleUser ru ON ru.RoleKey = rr.RoleKey JOIN AccessItem i ON i.AccessId = rr.AccessId WHERE ru.UserKey = @p0", UserKey).Rows)
			{
				string group;
				paths.TryGetValue(Convert.ToInt32(item["AccessGroupKey"]), out group);
				string path = string.IsNullOrEmpty(group) ? (string)item["AccessName"] : group + "/" + item["AccessName"];
				if (string.Equals(path, rightPath, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		static string Hash(string salt, string password)
		{
			using (var sha = SHA256.Create())
				return salt + ":" + Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
		}

		static bool Matches(string stored, string password)
		{
			if (string.IsNullOrEmpty(stored)) return string.IsNullOrEmpty(password);
			int colon = stored.IndexOf(':');
			return colon > 0 && Hash(stored.Substring(0, colon), password ?? "") == stored;
		}

		/// <summary>Sets valid to whether the password is the user's.</summary>
		public Result ComparePassword(string password, ref bool valid)
		{
			valid = Matches(AuthorizationCode, password);
			return valid ? Result.Success : new Result(this, 1177004, ResultSeverity.Error, "The password does not match.");
		}

		/// <summary>Checks the password against the policy in SysConfig.</summary>
		public Result ValidatePasswordComplexity(string password)
		{
			password = password ?? "";
			if (password.Length < SysConfig.PasswordMinimumLength)
				return new Result(this, 1177006, ResultSeverity.Error, "The password is too short.");
			if (SysConfig.PasswordRequireMixedCase && (!password.Any(char.IsUpper) || !password.Any(char.IsLower)))
				return new Result(this, 1177005, ResultSeverity.Error, "The password needs upper and lower case letters.");
			if (SysConfig.PasswordRequireSpecialCharacter && password.All(char.IsLetterOrDigit))
				return new Result(this, 1177007, ResultSeverity.Error, "The password needs a special character.");
			if (SysConfig.PasswordRequireNumericCharacter && !password.Any(char.IsDigit))
				return new Result(this, 1177008, ResultSeverity.Error, "The password needs a number.");
			int history = SysConfig.PasswordUniqueHistoryLength;
			if (history > 0 && UserKey != 0 && (Matches(AuthorizationCode, password)
				|| GetProvider().Query("SELECT AuthorizationCode FROM PasswordHistory WHERE UserKey = @p0 ORDER BY PasswordHistoryKey DESC LIMIT @p1", UserKey, history - 1)
					.Rows.Cast<DataRow>().Any(r => Matches(r[0] as string, password))))
				return new Result(this, 1177009, ResultSeverity.Error, "The password was used recently.");
			return Result.Success;
		}

		/// <summary>Stores a salted hash of the password, keeps the old one in the history and sets the expiry from the policy.</summary>
		public Result SetPassword(string password)
		{
			if (UserKey != 0 && !string.IsNullOrEmpty(AuthorizationCode))
				GetProvider().Execute("INSERT INTO PasswordHistory (UserKey, AuthorizationCode) VALUES (@p0, @p1)", UserKey, AuthorizationCode);
			AuthorizationCode = Hash(Guid.NewGuid().ToString("N").Substring(0, 16), password ?? "");
			int days = SysConfig.PasswordDaysUntilExpiration;
			PasswordExpireDate = days > 0 ? DateTime.Now.AddDays(days) : NullDefault.DateTimeDefault;
			return UserKey != 0 ? Update() : Result.Success;
		}
	}
}
