using System;
using System.Collections;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
	/// <summary>A permission granted to a role (table RoleRight).</summary>
	public class RoleRight : Component, IRoleRight
	{
		public RoleRight()
		{
			Role = new AccessRole();
			AccessId = new AccessItem();
		}
		protected override string KeyName { get { return "RoleRightKey"; } }
		public int RoleRightKey { get; set; }
		public IAccessRole Role { get; set; }
		public IAccessItem AccessId { get; set; }

		/// <summary>Grants the role each access id of the list.</summary>
		public Result AddRoleRights(Provider provider, int roleKey, ArrayList accessIds)
		{
			foreach (object id in accessIds)
				provider.Execute("INSERT INTO RoleRight (RoleKey, AccessId) VALUES (@p0, @p1)", roleKey, Convert.ToInt32(id));
			return Result.Success;
		}
	}

	/// <summary>The grants of a role (Role 0: of every role).</summary>
	public class RoleRightCollection : ComponentCollection<RoleRight>, IRoleRightCollection
	{
		public int Role { get; set; }

		public Result Load()
		{
			var criteria = new DBOperativeCollection();
			if (Role != 0) criteria.Add(new IDOperativeByCommonID("Core.AccessControl", "RoleRight.Role.RoleKey", ComparisonOperator.Equals, Role));
			return Load(criteria);
		}

		/// <summary>Fills rights with accessId -> accessId for every grant of the role.</summary>
		public Result GetRoleRights(Provider provider, int roleKey, ref Hashtable rights)
		{
			rights = new Hashtable();
			foreach (DataRow r in provider.Query("SELECT AccessId FROM RoleRight WHERE RoleKey = @p0", roleKey).Rows)
				rights[Convert.ToInt32(r[0])] = Convert.ToInt32(r[0]);
			return Result.Success;
		}

		public Result DeleteRoleRights(Provider provider, DBOperativeCollection criteria)
		{
			var args = new System.Collections.Generic.List<object>();
			provider.Execute("DELETE FROM RoleRight WHERE " + criteria.ToSql(provider, "RoleRight", args), args.ToArray());
			return Result.Success;
		}
	}
}
