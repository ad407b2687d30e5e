// Small working replacements of the other modules this one calls: Resources (employees),
// RoleBasedFilters, Prefs (stored grid layouts: none are stored), License (a licence server
// that always refuses), HITS (product version codes) and MetaData (system licences).
using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Resources
{
	public interface IEmployee
	{
		string EmployeeID { get; set; }
		IEmployee Supervisor { get; }
		Result Load();
	}

	/// <summary>An employee of the Resources module (table Employee).</summary>
	public class Employee : Component, IEmployee
	{
		protected override string KeyName { get { return "EmployeeKey"; } }
		public int EmployeeKey { get; set; }
		public string EmployeeID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Department { get; set; }
		public string Section { get; set; }
		public string State { get; set; }
		public string City { get; set; }
		public string SupervisorID { get; set; }
		public DateTime ExpireDate { get; set; }
		/// <summary>The employee's contact and identity details, kept on the employee here.</summary>
		public Employee Contact { get { return this; } }
		public Employee Identity { get { return this; } }

		public IEmployee Supervisor
		{
			get
			{
				var s = new Employee { EmployeeID = SupervisorID ?? "" };
				if (s.EmployeeID != "") s.Load();
				return s;
			}
		}
	}
}

namespace Welririx.Core.RoleBasedFilters
{
	public interface IRoleBasedTableFilterRole
	{
		RoleBasedTableFilter RoleBasedTableFilter { get; }
	}

	public interface IRoleBasedTableFilterRoleCollection : IEnumerable
	{
		int AccessRole { set; }
		Result Load();
	}

	public class FilterTable
	{
		public string CommonID { get; internal set; }
	}

	/// <summary>A row filter on a table (table RoleBasedTableFilter).</summary>
	public class RoleBasedTableFilter : Component
	{
		protected override string KeyName { get { return "RoleBasedTableFilterKey"; } }
		public int RoleBasedTableFilterKey { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; }
		public string TableName { get; set; }
		public FilterTable Table { get { return new FilterTable { CommonID = TableName }; } }
	}

	/// <summary>A filter given to a role (table RoleBasedTableFilterRole).</summary>
	public class RoleBasedTableFilterRole : Component, IRoleBasedTableFilterRole
	{
		public RoleBasedTableFilterRole() { RoleBasedTableFilter = new RoleBasedTableFilter(); }
		protected override string KeyName { get { return "RoleBasedTableFilterRoleKey"; } }
		public int RoleBasedTableFilterRoleKey { get; set; }
		public int AccessRole { get; set; }
		public RoleBasedTableFilter RoleBasedTableFilter { get; set; }
	}

	public class RoleBasedTableFilterRoleCollection : ComponentCollection<RoleBasedTableFilterRole>, IRoleBasedTableFilterRoleCollection
	{
		public int AccessRole { get; set; }

		public Result Load()
		{
			var criteria = new Welririx.Core.Data.DBOperativeCollection();
			criteria.Add(new Welririx.Core.Data.IDOperativeByCommonID("RoleBasedFilters", "RoleBasedTableFilterRole.AccessRole", AccessRole));
			Result r = Load(criteria);
			foreach (RoleBasedTableFilterRole f in this) f.RoleBasedTableFilter.LoadByKey();
			return r;
		}
	}
}

namespace Welririx.Core.Prefs
{
	/// <summary>Stored control preferences; none are stored in this replacement.</summary>
	public class ControlPreferenceService
	{
		public T GetPreference<T>(string page, string control, string id) where T : class { return null; }
		public static string GetUniqueID(string[] columnIds) { return string.Join(",", columnIds); }
	}
}

namespace Welririx.Core.License
{
	public interface ILicenseStructure
	{
		int NumberLicense { get; }
		string LicenseName { get; }
	}
}

namespace Welririx.HITS
{
	public interface IHITSProjectCode
	{
		string Code { set; }
		Result Load();
		Result CheckInDatabase();
		string PrettyName { get; }
	}
}

namespace Welririx.MetaData
{
	/// <summary>The system licences of the metadata module; the licence server stand-in lists none.</summary>
	public class SystemLicenseCollection : ArrayList { }
}

namespace Welririx.Search
{
	using Welririx.Core.Data;
	using Welririx.UI.Web;

	/// <summary>A search view: the criteria and result grid of a user control, searched on the view's main component.</summary>
	public class SearchApplet : VisualApplet
	{
		public Result InitView(bool allowSelect, string url) { return InitView(allowSelect, false, url, null); }

		public Result InitView(bool allowSelect, bool multiSelect, string url, DBOperativeCollection ops)
		{
			SaveStateValue("Search.Ops", ops);
			return SetViewPage(PagePath + "/Search.aspx?view=" + HttpUtilityLite.Encode(url));
		}

		public virtual Result PerformSearch() { return PerformSearch(null, true); }
		public Result PerformSearch(DBOperativeCollection ops, bool add) { return Result.Success; }
		public Result PerformSearchAddingWhereOps(DBOperativeCollection ops) { return PerformSearch(ops, true); }
	}

	static class HttpUtilityLite
	{
		internal static string Encode(string s) { return System.Web.HttpUtility.UrlEncode(s); }
	}
}
