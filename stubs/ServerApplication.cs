// Stand-in for the application framework's server application: settings from Web.config (the
// password policy saved in the database wins), the version filter, dates, and the localized
// texts of the module's resource file Strings.xml.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.Data;

namespace Welririx.Core.ServerApplication
{
	public static class Strings
	{
		static Dictionary<string, string> texts;

		static Dictionary<string, string> Texts
		{
			get
			{
				if (texts == null)
				{
					var t = new Dictionary<string, string>();
					var doc = new XmlDocument();
					doc.Load(Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "Strings.xml"));
					foreach (XmlElement s in doc.SelectNodes("//s"))
						t[((XmlElement)s.ParentNode).GetAttribute("name") + "/" + s.GetAttribute("key")] = s.InnerText;
					texts = t;
				}
				return texts;
			}
		}

		/// <summary>The text of the key in the owner's section (an applet's type name; shared texts have none), formatted with the arguments.</summary>
		internal static Result Find(ref string text, string owner, string key, object[] args)
		{
			string s;
			if (!Texts.TryGetValue(owner + "/" + key, out s) && !Texts.TryGetValue("/" + key, out s))
				return Result.Fail("No text for " + key);
			text = args != null && args.Length > 0 ? string.Format(s, args) : s;
			return Result.Success;
		}

		internal static string Owner(object owner)
		{
			return owner == null ? "" : owner is Type ? ((Type)owner).Name : owner.GetType().Name;
		}

		public static void LoadLocalString(ref string text, object owner, string key, params object[] args)
		{
			Find(ref text, Owner(owner), key, args);
		}

		public static string LoadLocalString(string key, object owner, params object[] args)
		{
			string text = key;
			Find(ref text, Owner(owner), key, args);
			return text;
		}
	}

	public static class SysConfig
	{
		internal static string Setting(string name, string fallback)
		{
			return ConfigurationManager.AppSettings[name] ?? fallback;
		}

		/// <summary>A password policy value: saved in the database, else the Web.config default.</summary>
		internal static string Policy(string name, string fallback)
		{
			object v = Provider.Get(null).Scalar("SELECT Value FROM Settings WHERE Name = @p0", name);
			return v != null && v != DBNull.Value ? v.ToString() : Setting(name, fallback);
		}

		static string Version(string name)
		{
			var session = HttpContext.Current != null ? HttpContext.Current.Session : null;
			return (session != null ? session[name] as string : null) ?? Setting(name, "");
		}

		internal static void SetVersion(string name, string value)
		{
			var session = HttpContext.Current != null ? HttpContext.Current.Session : null;
			if (session != null) session[name] = value;
		}

		public static string LowAccessVersion { get { return Version("LowAccessVersion"); } }
		public static string HighAccessVersion { get { return Version("HighAccessVersion"); } }
		public static bool IsFiltersEnabled { get { return bool.Parse(Setting("FiltersEnabled", "false")); } }
		public static Welririx8Config.RuntimeModes RuntimeMode
		{
			get { return (Welririx8Config.RuntimeModes)Enum.Parse(typeof(Welririx8Config.RuntimeModes), Setting("RuntimeMode", "Online")); }
		}
		public static bool PasswordRequireMixedCase { get { return bool.Parse(Policy("PasswordRequireMixedCase", "false")); } }
		public static bool PasswordRequireNumericCharacter { get { return bool.Parse(Policy("PasswordRequireNumericCharacter", "false")); } }
		public static bool PasswordRequireSpecialCharacter { get { return bool.Parse(Policy("PasswordRequireSpecialCharacter", "false")); } }
		public static int PasswordMinimumLength { get { return int.Parse(Policy("PasswordMinimumLength", "0")); } }
		public static int PasswordUniqueHistoryLength { get { return int.Parse(Policy("PasswordUniqueHistoryLength", "0")); } }
		public static int PasswordDaysUntilExpiration { get { return int.Parse(Policy("PasswordDaysUntilExpiration", "0")); } }
		public static int LoginAttemptsBeforeLockout { get { return int.Parse(Policy("LoginAttemptsBeforeLockout", "0")); } }

		/// <summary>Keeps the seven policy values in the database, stamped with the user who saved them.</summary>
		public static void SetPasswordSettings(bool mixedCase, bool numeric, bool special, int minLength, int history, int daysUntilExpiration, int loginAttempts, string userName)
		{
			var values = new Dictionary<string, object> {
				{ "PasswordRequireMixedCase", mixedCase }, { "PasswordRequireNumericCharacter", numeric },
				{ "PasswordRequireSpecialCharacter", special }, { "PasswordMinimumLength", minLength },
				{ "PasswordUniqueHistoryLength", history }, { "PasswordDaysUntilExpiration", daysUntilExpiration },
				{ "LoginAttemptsBeforeLockout", loginAttempts } };
			var p = Provider.Get(null);
			foreach (var v in values)
				p.Execute("INSERT OR REPLACE INTO Settings (Name, Value, ChangedBy) VALUES (@p0, @p1, @p2)", v.Key, v.Value.ToString(), userName);
		}
	}
}

namespace Welririx.UI.Web
{
	using Welririx.Core;
	using Welririx.Core.ServerApplication;

	/// <summary>The server application as an applet sees it (VisualApplet.ServerApplication).</summary>
	public class ServerApp
	{
		readonly ServerStrings strings = new ServerStrings();
		readonly ServerConfig config = new ServerConfig();
		public ServerStrings Strings { get { return strings; } }
		public ServerConfig SysConfig { get { return config; } }
		public DateTime GetDateNow() { return DateTime.Now; }
		public DateTime GetDateToday() { return DateTime.Today; }

		/// <summary>True for a group or permission key the agency added; the shipped ones lie below AgencyKeyStart.</summary>
		public bool IsAgencyEnancement(int key)
		{
			return key >= int.Parse(Welririx.Core.ServerApplication.SysConfig.Setting("AgencyKeyStart", "100000"));
		}
	}

	public class ServerStrings
	{
		public Result LoadLocalString(ref string text, object owner, string key, params object[] args)
		{
			return Welririx.Core.ServerApplication.Strings.Find(ref text, Welririx.Core.ServerApplication.Strings.Owner(owner), key, args);
		}

		public string LoadLocalString(string key, object owner, params object[] args)
		{
			return Welririx.Core.ServerApplication.Strings.LoadLocalString(key, owner, args);
		}
	}

	public class ServerConfig
	{
		public string LowAccessVersion
		{
			get { return Welririx.Core.ServerApplication.SysConfig.LowAccessVersion; }
			set { Welririx.Core.ServerApplication.SysConfig.SetVersion("LowAccessVersion", value); }
		}
		public string HighAccessVersion
		{
			get { return Welririx.Core.ServerApplication.SysConfig.HighAccessVersion; }
			set { Welririx.Core.ServerApplication.SysConfig.SetVersion("HighAccessVersion", value); }
		}
		public void ResetProductVersion()
		{
			LowAccessVersion = null;
			HighAccessVersion = null;
		}
		public Welririx.Core.ConfigurationNew.Derived.Welririx8.Welririx8Config.RuntimeModes RuntimeMode { get { return Welririx.Core.ServerApplication.SysConfig.RuntimeMode; } }
		public int PasswordDaysUntilExpiration { get { return Welririx.Core.ServerApplication.SysConfig.PasswordDaysUntilExpiration; } }
		public int PasswordMinimumLength { get { return Welririx.Core.ServerApplication.SysConfig.PasswordMinimumLength; } }
	}
}
