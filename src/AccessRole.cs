using System;
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.AccessControl
{
	/// <summary>A role of the role tree (table AccessRole); 999 is the root.</summary>
	public class AccessRole : Component, IAccessRole
	{
		protected override string KeyName { get { return "RoleKey"; } }
		public int RoleKey { get; set; }
		public string RoleName { get; set; }
		public string RoleDescription { get; set; }

		/// <summary>Gives the target role every permission this role holds that it lacks.</summary>
		public Result CloneToExisting(IAccessRole target)
		{
			GetProvider().Execute("INSERT INTO RoleRight (RoleKey, AccessId) SELECT @p1, AccessId FROM RoleRight WHERE RoleKey = @p0"
				+ " AND AccessId NOT IN (SELECT AccessId FROM RoleRight WHERE RoleKey = @p1)", RoleKey, target.RoleKey);
			return Result.Success;
		}

		/// <summary>The permissions one of the two roles holds and the other not: access id, group path, permission, in role 1, in role 2.</summary>
		public Result GetRoleDifferences(IAccessRole other, out DataTablePager differences)
		{
			var rows = GetProvider().Query("SELECT i.AccessId, i.AccessName, i.AccessGroupKey, r1.AccessId IS NOT NULL AS In1, r2.AccessId IS NOT NULL AS In2 FROM AccessItem i"
				+ " LEFT JOIN RoleRight r1 ON r1.AccessId = i.AccessId AND r1.RoleKey = @p0 LEFT JOIN RoleRight r2 ON r2.AccessId = i.AccessId AND r2.RoleKey = @p1"
				+ " WHERE (r1.AccessId IS NULL) <> (r2.AccessId IS NULL) ORDER BY i.AccessId", RoleKey, other.RoleKey);
			var paths = AccessGroupCollection.GroupPaths(GetProvider(), "->");
			var table = new DataTable();
			foreach (var c in new[] { "AccessId", "ParentGroupPath", "Permission", "InRole1", "InRole2" }) table.Columns.Add(c);
			foreach (DataRow r in rows.Rows)
			{
				string path;
				paths.TryGetValue(Convert.ToInt32(r["AccessGroupKey"]), out path);
				table.Rows.Add(r["AccessId"].ToString(), path ?? "", r["AccessName"], Convert.ToInt32(r["In1"]) == 1 ? "Yes" : "No", Convert.ToInt32(r["In2"]) == 1 ? "Yes" : "No");
			}
			differences = new DataTablePager(table);
			return Result.Success;
		}
	}

	public class AccessRoleCollection : ComponentCollection<AccessRole>, IAccessRoleCollection
	{
		/// <summary>Every role matching the filter, ordered by the key selector.</summary>
		public Result Load<T>(Func<T, bool> filter, Func<T, object> order)
		{
			Result result = Load(null);
			var items = this.Cast<T>().Where(filter).OrderBy(order).ToList();
			Clear();
			foreach (var item in items) Add(item);
			return result;
		}
	}
}
