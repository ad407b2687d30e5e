// Small working replacements of the other modules this one calls: Resources (employees),
// RoleBasedFilters, Prefs (stored grid layouts: none are stored), License (a licence server
// that always refuses), HITS (product version codes) and MetaData (system licences).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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

	/// <summary>The Resources module's employee viewer: shows one employee.</summary>
	public class EmployeeViewerApplet : Welririx.UI.Web.ChildVisualApplet
	{
		public Result InitView(string employeeId)
		{
			var e = new Employee { EmployeeID = employeeId };
			CompList.Add(e, "Employee");
			Result r = e.Load();
			return r + OpenModalWindow(PagePath + "/EmployeeViewer.aspx", 500, 400, "Employee");
		}

		public override Result GetMainBusObjPageCollection(out Welririx.UI.Web.BusObjPageCollection items)
		{
			items = new Welririx.UI.Web.BusObjPageCollection();
			items.Add(new Welririx.UI.Web.BusObjPageItem("EmployeeViewer.aspx", "Welririx.Resources.EmployeeViewerApplet", "Employee"));
			return Result.Success;
		}

		public Result OnClose() { return CloseModalView(); }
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

	/// <summary>A product version (project) code of the HITS module (table HITSProjectCode).</summary>
	public class HITSProjectCode : IHITSProjectCode
	{
		public string Code { get; set; }
		public string PrettyName { get; private set; }

		public Result Load()
		{
			object name = Welririx.Core.Data.Provider.Get(null).Scalar("SELECT Name FROM HITSProjectCode WHERE Code = @p0", Code ?? "");
			if (name == null) return Result.NoDataFound;
			PrettyName = (string)name;
			return Result.Success;
		}

		/// <summary>Success with code 2005 when the code is not in the table.</summary>
		public Result CheckInDatabase()
		{
			return Load() == Result.NoDataFound ? Result.Info(2005, "Unknown project code " + Code) : Result.Success;
		}
	}
}

namespace Welririx.MetaData
{
	/// <summary>The system licences of the metadata module; the licence server stand-in lists none.</summary>
	public class SystemLicenseCollection : ArrayList { }
}

namespace Welririx.Metadata
{
	using Welririx.UI.Web;

	/// <summary>The metadata module's licence picker: lists the system licences (none: the licence server stand-in refuses)
	/// and returns the chosen ones, or the licences it was given.</summary>
	public class MultiLicensePopupApplet : ChildVisualApplet
	{
		public Result InitView(string current)
		{
			SaveStateValue("current", current ?? "");
			return OpenModalWindow(PagePath + "/LicensePopup.aspx", 400, 300, "Licences");
		}

		protected override Result InitialLoad()
		{
			var table = new System.Data.DataTable();
			table.Columns.Add("License");
			foreach (object license in new Welririx.MetaData.SystemLicenseCollection()) table.Rows.Add(license);
			((Welririx.UI.Web.Controls.GridState)GetControlValue("lics")).AddData(table);
			return Result.Success;
		}

		public Result OnOK()
		{
			var chosen = ((Welririx.UI.Web.Controls.GridState)GetControlValue("lics")).SelectedRows.Select(r => (string)r.Cells[0].Value).ToList();
			return CloseModalView(chosen.Count > 0 ? string.Join(",", chosen) : (string)GetStateValue("current"));
		}

		public Result OnCancel() { return CloseModalView(); }
	}
}

namespace Welririx.Search
{
	using System.Data;
	using System.Linq;
	using Welririx.Core.Data;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>A search view: a user control shown in the page Search.aspx, whose bound edit boxes are the criteria
	/// on the view's main component and whose grid lists the matches; Select hands that grid back to the caller.</summary>
	public class SearchApplet : VisualApplet
	{
		const string View = "view";

		public Result InitView(bool allowSelect, string url) { return InitView(allowSelect, false, url, null); }

		public Result InitView(bool allowSelect, bool multiSelect, string url, DBOperativeCollection ops)
		{
			SaveStateValue("Search.Ops", ops);
			Instance.Title = "Search";
			SwapView(View, url);
			return SetViewPage(PagePath + "/Search.aspx");
		}

		public virtual Result PerformSearch() { return PerformSearch(GetStateValue("Search.Ops") as DBOperativeCollection, true); }

		public Result PerformSearchAddingWhereOps(DBOperativeCollection ops) { return PerformSearch(ops, true); }

		/// <summary>Lists in the view's grid the components matching the filled-in criteria boxes and the given criteria.</summary>
		public Result PerformSearch(DBOperativeCollection ops, bool add)
		{
			BusObjPageCollection items;
			GetMainBusObjPageCollection(out items);
			var main = CompList.GetByID(items[0].ComponentId);
			string entity = main.GetType().Name;
			// the criteria boxes and the result grid as last shown
			var view = Page != null && Page.Instance == Instance ? FindControl(View) : null;
			if (view != null)
			{
				SaveStateValue("Search.Boxes", Welririx.UI.Web.Controls.Page.All<EditBox>(view).Where(c => !string.IsNullOrEmpty(c.Bind)).Select(c => new[] { c.Key, c.Bind }).ToList());
				SaveStateValue("Search.Grid", Welririx.UI.Web.Controls.Page.All<Grid>(view).First().Key);
			}
			var criteria = new DBOperativeCollection();
			if (add && ops != null) foreach (DBOperative op in ops) criteria.Add(op);
			foreach (var box in (System.Collections.Generic.List<string[]>)GetStateValue("Search.Boxes"))
			{
				string value = GetControlValue(box[0]) as string;
				if (!string.IsNullOrEmpty(value)) criteria.Add(new IDOperativeByCommonID("", entity + "." + box[1], value.Trim()));
			}
			var grid = (GridState)GetControlValue((string)GetStateValue("Search.Grid"));
			var table = new DataTable();
			var columns = grid.Columns.Cast<GridColumn>().ToList();
			foreach (var c in columns) table.Columns.Add(c.ID);
			foreach (var found in Component.Find(main.GetType(), criteria, 0))
				table.Rows.Add(columns.Select(c => (object)Convert.ToString(AppletCycle.Read(found, c.Bind))).ToArray());
			grid.AddData(table);
			return Result.Success;
		}

		/// <summary>Select: closes the search, handing the result grid (its chosen rows) to the caller.</summary>
		public Result DefaultSelectRule()
		{
			AppletHost.Close(this, new object[] { GetControlValue((string)GetStateValue("Search.Grid")) }, true);
			return Result.Success;
		}

		/// <summary>Close: returns to the caller, or home, with nothing chosen.</summary>
		public Result CloseSearch()
		{
			AppletHost.Close(this, new object[0], false);
			return Result.Success;
		}
	}
}
