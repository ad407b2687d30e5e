using System;
using System.Collections;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// An application user: the signed-in user of every applet (CurrentUser), and a user the
	/// module maintains. Built into the framework's assembly, whose sign-in creates it.
	/// </summary>
	public interface IAccessUser
	{
		int UserKey { get; set; }
		string UserName { get; set; }
		bool RoleAdministrator { get; }
		IEmployee Employee { get; }
		string AuthorizationCode { set; }
		DateTime PasswordExpireDate { set; }
		int LoginAttempts { set; }
		bool HasLicense(string license);
		bool HaveAccRight(string rightPath);
		bool HasAccess(int accessId);
		Provider GetProvider();
		Hashtable GetUserLicList();
		object GetAgencyKey();
		void LoadLocalString(out string text, string key);
		Result ComparePassword(string password, ref bool valid);
		Result ValidatePasswordComplexity(string password);
		Result SetPassword(string password);
		void Clear();
		Result LoadByID();
		Result LoadByKey();
		Result Add();
		Result Update();
		Result UpdateAccessUser();
		Result Delete();
		Result BeginTransaction(string name);
		Result CommitTransaction();
		Result CommitTransaction(string name);
		Result RollBackTransaction();
		Result RollBackTransaction(string name);
	}
}
