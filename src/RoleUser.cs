using System;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
	/// <summary>A user's membership of a role (table RoleUser).</summary>
	public class RoleUser : Component, IRoleUser
	{
		public RoleUser()
		{
			Role = new AccessRole();
			User = new AccessUser();
		}
		protected override string KeyName { get { return "RoleUserKey"; } }
		public int RoleUserKey { get; set; }
		public IAccessRole Role { get; set; }
		public IAccessUser User { get; set; }

		/// <summary>Loads the membership, then its role and user.</summary>
		public override Result LoadByKey()
		{
			Result result = base.LoadByKey();
			if (result.IsSuccess && result != Result.NoDataFound)
				result = Role.LoadByKey() + User.LoadByKey();
			return result;
		}
	}

	/// <summary>Memberships, filtered by Role and User keys where set; each with its role and user loaded.</summary>
	public class RoleUserCollection : ComponentCollection<RoleUser>, IRoleUserCollection
	{
		public int Role { get; set; }
		public int User { get; set; }

		public Result Load()
		{
			var criteria = new DBOperativeCollection();
			if (Role != 0) criteria.Add(new IDOperativeByCommonID("Core.AccessControl", "RoleUser.Role.RoleKey", ComparisonOperator.Equals, Role));
			if (User != 0) criteria.Add(new IDOperativeByCommonID("Core.AccessControl", "RoleUser.User.UserKey", ComparisonOperator.Equals, User));
			return Load(criteria);
		}

		public new Result Load(DBOperativeCollection criteria)
		{
			Result result = base.Load(criteria);
			foreach (RoleUser item in this)
			{
				item.Role.LoadByKey();
				item.User.LoadByKey();
			}
			return result;
		}

		/// <summary>Sets isEndRole to whether the role has no child roles.</summary>
		public Result IsEndRole(Provider provider, int roleKey, ref bool isEndRole)
		{
			bool hasChildren = false;
			Result result = new SubRoleCollection().HasChiled(provider, roleKey, ref hasChildren);
			isEndRole = !hasChildren;
			return result;
		}
	}
}
