using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
	/// <summary>A group of the permission tree (table AccessGroup); 999 is the root.</summary>
	public class AccessGroup : Component, IAccessGroup
	{
		public AccessGroup() { Display = true; }
		protected override string KeyName { get { return "AccessGroupKey"; } }
		public int AccessGroupKey { get; set; }
		public string AccessGroupName { get; set; }
		AccessGroup parent;
		int parentLoadedFor;

		/// <summary>The parent group, loaded when first read after its key is known.</summary>
		public IAccessGroup AccessGroupParent
		{
			get
			{
				if (parent == null) parent = new AccessGroup();
				if (parent.AccessGroupKey != 0 && parent.AccessGroupKey != parentLoadedFor)
				{
					parentLoadedFor = parent.AccessGroupKey;
					parent.LoadByKey();
				}
				return parent;
			}
		}
		public bool IsVirtual { get; set; }
		public int SourceGroupKey { get; set; }
		public bool Display { get; set; }
		public string LowVersion { get; set; }
		public string HighVersion { get; set; }

		/// <summary>Deletes the group with its access items and their grants.</summary>
		public override Result Delete()
		{
			GetProvider().Execute("DELETE FROM RoleRight WHERE AccessId IN (SELECT AccessId FROM AccessItem WHERE AccessGroupKey = @p0)", AccessGroupKey);
			GetProvider().Execute("DELETE FROM AccessItem WHERE AccessGroupKey = @p0", AccessGroupKey);
			return base.Delete();
		}

		/// <summary>Inserts the group and its own displayed access item (GroupPermission), whose id it answers in accessId.
		/// A virtual group also gets a clone of each item of its source group.</summary>
		public Result addAccessGrp(ref int accessId)
		{
			var p = GetProvider();
			Result result = p.BeginTransaction();
			try
			{
				result = Add();
				var item = new AccessItem { AccessName = AccessGroupName, GroupPermission = true, LowVersion = LowVersion, HighVersion = HighVersion };
				item.AccessGroup.AccessGroupKey = AccessGroupKey;
				result += item.Add();
				accessId = item.AccessId;
				if (IsVirtual)
					p.Execute("INSERT INTO AccessItem (AccessName, AccessGroupKey, GroupPermission, LowVersion, HighVersion)"
						+ " SELECT AccessName, @p0, 'N', LowVersion, HighVersion FROM AccessItem WHERE AccessGroupKey = @p1 AND GroupPermission = 'N'", AccessGroupKey, SourceGroupKey);
				return result + p.Commit();
			}
			catch
			{
				p.Rollback();
				throw;
			}
		}
	}

	public class AccessGroupCollection : ComponentCollection<AccessGroup>, IAccessGroupCollection
	{
		public int AccessGroupParent { get; set; }

		/// <summary>The child groups of AccessGroupParent.</summary>
		public Result Load()
		{
			var criteria = new DBOperativeCollection();
			criteria.Add(new IDOperativeByCommonID("Core.AccessControl", "AccessGroup.AccessGroupParent.AccessGroupKey", ComparisonOperator.Equal, AccessGroupParent));
			return Load(criteria);
		}

		/// <summary>Each group's path of names from the top of the tree, joined by the separator ("" for the root 999).</summary>
		internal static Dictionary<int, string> GroupPaths(Provider provider, string separator)
		{
			var groups = provider.Query("SELECT AccessGroupKey, AccessGroupName, ParentKey FROM AccessGroup").Rows.Cast<DataRow>().ToDictionary(g => Convert.ToInt32(g["AccessGroupKey"]));
			var paths = new Dictionary<int, string>();
			foreach (int start in groups.Keys)
			{
				string path = "";
				DataRow g;
				for (int key = start; key != 999 && groups.TryGetValue(key, out g); key = Convert.ToInt32(g["ParentKey"]))
					path = g["AccessGroupName"] + (path == "" ? "" : separator + path);
				paths[start] = path;
			}
			return paths;
		}

		static ArrayList All(Provider provider)
		{
			var list = new ArrayList();
			foreach (DataRow r in provider.Query("SELECT AccessGroupKey, AccessGroupName, ParentKey, Display FROM AccessGroup WHERE AccessGroupKey <> 999 ORDER BY AccessGroupKey").Rows)
				list.Add(new PermissionName(Convert.ToInt32(r[0]), (string)r[1], Convert.ToInt32(r[2]), "Y".Equals(r[3])));
			return list;
		}

		/// <summary>Fills groups with key -> IPermissionName for every group.</summary>
		public Result GetallAccessGroups(Provider provider, ref Hashtable groups)
		{
			groups = new Hashtable();
			foreach (PermissionName g in All(provider)) groups[g.GroupKey] = g;
			return Result.Success;
		}

		public Result GetallAccessGroups(Provider provider, out ArrayList groups)
		{
			groups = All(provider);
			return Result.Success;
		}
	}

	/// <summary>A node of the flat permission tree: a group (key, name, parent, shown) or an item (id, name, group, the group's own item).</summary>
	public class PermissionName : IPermissionName
	{
		public PermissionName(int key, string name, int parent, bool display)
		{
			GroupKey = key;
			GroupName = name;
			GroupParent = parent;
			Display = display;
		}
		public int GroupKey { get; private set; }
		public string GroupName { get; private set; }
		public int GroupParent { get; private set; }
		public bool Display { get; private set; }
	}
}
