using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
	/// <summary>A permission of an access group (table AccessItem); GroupPermission marks the group's own displayed item.</summary>
	public class AccessItem : Component, IAccessItem
	{
		public AccessItem() { AccessGroup = new AccessGroup(); }
		protected override string KeyName { get { return "AccessId"; } }
		public int AccessId { get; set; }
		public string AccessName { get; set; }
		public string LowVersion { get; set; }
		public string HighVersion { get; set; }
		public bool GroupPermission { get; set; }
		public IAccessGroup AccessGroup { get; set; }

		/// <summary>Loads the item and its group.</summary>
		public override Result LoadByKey()
		{
			Result result = base.LoadByKey();
			if (result.IsSuccess && result != Result.NoDataFound) AccessGroup.LoadByKey();
			return result;
		}

		/// <summary>Deletes the item with its grants.</summary>
		public override Result Delete()
		{
			GetProvider().Execute("DELETE FROM RoleRight WHERE AccessId = @p0", AccessId);
			return base.Delete();
		}

		/// <summary>Loads into this item the first item matching the criteria.</summary>
		public Result GetGroupAccessItem(Provider provider, DBOperativeCollection criteria)
		{
			var args = new List<object>();
			var rows = provider.Query("SELECT * FROM AccessItem WHERE " + criteria.ToSql(provider, "AccessItem", args), args.ToArray());
			if (rows.Rows.Count == 0) return Result.NoDataFound;
			Fill(rows.Rows[0]);
			return Result.Success;
		}

		/// <summary>This item as a node of the permission tree.</summary>
		public Result GetPermissionNode(out IPermissionName node)
		{
			node = new PermissionName(AccessId, AccessName, AccessGroup.AccessGroupKey, GroupPermission);
			return Result.Success;
		}
	}

	public class AccessItemCollection : ComponentCollection<AccessItem>, IAccessItemCollection
	{
		/// <summary>Every item as an IPermissionName: its id, name, group and whether it is the group's own item.</summary>
		public Result GetallAccessItems(Provider provider, out ArrayList items)
		{
			items = new ArrayList();
			foreach (DataRow r in provider.Query("SELECT AccessId, AccessName, AccessGroupKey, GroupPermission FROM AccessItem ORDER BY AccessId").Rows)
				items.Add(new PermissionName(Convert.ToInt32(r[0]), (string)r[1], Convert.ToInt32(r[2]), "Y".Equals(r[3])));
			return Result.Success;
		}

		/// <summary>The access ids of the items matching the criteria.</summary>
		public Result GetAccessItemsByParentKey(Provider provider, DBOperativeCollection criteria, ref ArrayList accessIds)
		{
			var args = new List<object>();
			accessIds = new ArrayList();
			foreach (DataRow r in provider.Query("SELECT AccessId FROM AccessItem WHERE " + criteria.ToSql(provider, "AccessItem", args), args.ToArray()).Rows)
				accessIds.Add(Convert.ToInt32(r[0]));
			return Result.Success;
		}
	}
}
