using System;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
	/// <summary>The link of a role to its parent role (table SubRole).</summary>
	public class SubRole : Component, ISubRole
	{
		public SubRole()
		{
			Role = new AccessRole();
			RoleParent = new AccessRole();
		}
		protected override string KeyName { get { return "SubRoleKey"; } }
		public int SubRoleKey { get; set; }
		public IAccessRole Role { get; set; }
		public IAccessRole RoleParent { get; set; }
	}

	/// <summary>The child roles of RoleParent.</summary>
	public class SubRoleCollection : ComponentCollection<SubRole>, ISubRoleCollection
	{
		public int RoleParent { get; set; }

		public Result Load()
		{
			var criteria = new DBOperativeCollection();
			criteria.Add(new IDOperativeByCommonID("Core.AccessControl", "SubRole.RoleParent.RoleKey", ComparisonOperator.Equals, RoleParent));
			return Load(criteria);
		}

		/// <summary>Sets hasChildren to whether the role has child roles.</summary>
		public Result HasChiled(Provider provider, int roleKey, ref bool hasChildren)
		{
			hasChildren = Convert.ToInt32(provider.Scalar("SELECT COUNT(*) FROM SubRole WHERE ParentRoleKey = @p0", roleKey)) > 0;
			return Result.Success;
		}
	}
}
