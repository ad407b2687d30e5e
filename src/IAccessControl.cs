/*
 * Declares the contracts for roles, the role tree, user memberships, role grants, access items and
 * the group tree. The implementing classes in this document build on the shared Component base,
 * which maps each class to the table of the same name. Most calls report through Result values,
 * and the data they gather comes back in out or ref parameters.
 */
using System;
using System.Collections;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.AccessControl
{
	/// <summary>A role in the role tree; the root is 999.</summary>
	public interface IAccessRole
	{
		int RoleKey { get; set; }
		string RoleName { get; }
		string RoleDescription { get; }
		/// <summary>
		/// With RoleKey set, this loads by key; otherwise it matches the non-empty values, and
		/// NoDataFound is returned when none are set.
		/// </summary>
		Result Load();
		Result LoadByKey();
		Result Add();
		Result Update();
		Result Delete();
		/// <summary>
		/// Adds only the access ids the target lacks and never removes the target's own extra
		/// grants.
		/// </summary>
		Result CloneToExisting(IAccessRole target);
		/// <summary>
		/// Each row is an item held by exactly one of the two roles, with its group path joined by
		/// "-&gt;" and the flags "Yes" or "No".
		/// </summary>
		Result GetRoleDifferences(IAccessRole other, out DataTablePager differences);
	}

	public interface IAccessRoleCollection : IEnumerable
	{
		/// <summary>
		/// Loads every role, then filters and orders them in memory, so T must be a type the loaded
		/// AccessRole items cast to.
		/// </summary>
		Result Load<T>(Func<T, bool> filter, Func<T, object> order);
	}

	/// <summary>The link of a role to its parent role.</summary>
	public interface ISubRole
	{
		IAccessRole Role { get; set; }
		IAccessRole RoleParent { get; set; }
		Result Load();
		Result Add();
		Result Delete();
		Result BeginTransaction();
		Result CommitTransaction();
		Result RollBackTransaction();
	}

	public interface ISubRoleCollectionBase
	{
		int RoleParent { set; }
	}

	public interface ISubRoleCollection : ISubRoleCollectionBase, IEnumerable
	{
		Result Load();
		int Count { get; }
		/// <summary>
		/// True when at least one SubRole row has roleKey as its ParentRoleKey.
		/// </summary>
		Result HasChiled(Provider provider, int roleKey, ref bool hasChildren);
	}

	/// <summary>A user's membership of a role.</summary>
	public interface IRoleUser
	{
		IAccessRole Role { get; set; }
		IAccessUser User { get; set; }
		Result Load();
		Result LoadByKey();
		Result Add();
		Result Delete();
		Result BeginTransaction();
		Result CommitTransaction();
		Result RollBackTransaction();
	}

	public interface IRoleUserCollection : IEnumerable
	{
		int Role { set; }
		int User { set; }
		Result Load();
		Result Load(DBOperativeCollection criteria);
		int Count { get; }
		object this[int index] { get; }
		void Add(object roleUser);
		void Clear();
		/// <summary>
		/// Sets isEndRole to the negation of HasChiled for the same role key.
		/// </summary>
		Result IsEndRole(Provider provider, int roleKey, ref bool isEndRole);
	}

	/// <summary>A permission (access item) granted to a role.</summary>
	public interface IRoleRight
	{
		IAccessItem AccessId { get; set; }
		IAccessRole Role { set; }
		Result Load();
		Result Delete();
		/// <summary>
		/// Each list entry goes through Convert.ToInt32 and becomes one inserted grant row.
		/// </summary>
		Result AddRoleRights(Provider provider, int roleKey, ArrayList accessIds);
		Result BeginTransaction();
		Result CommitTransaction();
		Result RollBackTransaction();
	}

	public interface IRoleRightCollection : IEnumerable
	{
		int Role { set; }
		/// <summary>
		/// A value of 0 or below loads without a row limit.
		/// </summary>
		int MaxCollectionRecords { set; }
		Result Load();
		int Count { get; }
		object this[int index] { get; }
		/// <summary>
		/// The Hashtable maps each access id to itself, so callers can use it as a set.
		/// </summary>
		Result GetRoleRights(Provider provider, int roleKey, ref Hashtable rights);
		Result DeleteRoleRights(Provider provider, DBOperativeCollection criteria);
		Provider GetProvider();
		Result BeginTransaction();
		Result CommitTransaction();
		Result RollBackTransaction();
	}

	/// <summary>A permission inside an access group.</summary>
	public interface IAccessItem
	{
		int AccessId { get; set; }
		string AccessName { get; set; }
		string LowVersion { get; set; }
		string HighVersion { get; set; }
		/// <summary>
		/// Read as true from a stored "Y" or "1"; clones made for virtual groups are stored as 'N'.
		/// </summary>
		bool GroupPermission { get; }
		IAccessGroup AccessGroup { get; }
		Result Load();
		Result Add();
		Result Update();
		Result Delete();
		Result GetGroupAccessItem(Provider provider, DBOperativeCollection criteria);
		Result GetPermissionNode(out IPermissionName node);
	}

	public interface IAccessItemCollection
	{
		Result Load(DBOperativeCollection criteria);
		object this[int index] { get; }
		Result GetallAccessItems(Provider provider, out ArrayList items);
		Result GetAccessItemsByParentKey(Provider provider, DBOperativeCollection criteria, ref ArrayList accessIds);
	}

	/// <summary>A group of the permission tree; the root is 999.</summary>
	public interface IAccessGroup
	{
		int AccessGroupKey { get; set; }
		string AccessGroupName { get; }
		/// <summary>
		/// Reloaded only when the parent's key is non-zero and differs from the key it was last
		/// loaded for.
		/// </summary>
		IAccessGroup AccessGroupParent { get; }
		bool IsVirtual { get; set; }
		int SourceGroupKey { get; set; }
		bool Display { get; set; }
		string LowVersion { get; set; }
		string HighVersion { get; set; }
		Result Load();
		Result LoadByKey();
		Result Update();
		Result Delete();
		/// <summary>
		/// Runs in one transaction; on an exception it rolls back and rethrows, and accessId
		/// receives the new group's own item id.
		/// </summary>
		Result addAccessGrp(ref int accessId);
		Provider GetProvider();
		Result BeginTransaction();
		Result CommitTransaction();
		Result RollBackTransaction();
	}

	public interface IAccessGroupCollection
	{
		int AccessGroupParent { set; }
		Result Load();
		Result Load(DBOperativeCollection criteria);
		object this[int index] { get; }
		/// <summary>
		/// Both overloads leave out the root group 999; this one is keyed by group key, and the
		/// ArrayList overload is ordered by key.
		/// </summary>
		Result GetallAccessGroups(Provider provider, ref Hashtable groups);
		Result GetallAccessGroups(Provider provider, out ArrayList groups);
		Provider GetProvider();
	}

	/// <summary>A node of the flat permission tree: a group or an item.</summary>
	public interface IPermissionName
	{
		/// <summary>
		/// For a node made from an access item, this holds the AccessId, GroupParent holds its
		/// group key and Display holds GroupPermission.
		/// </summary>
		int GroupKey { get; }
		string GroupName { get; }
		int GroupParent { get; }
		bool Display { get; }
	}
}
