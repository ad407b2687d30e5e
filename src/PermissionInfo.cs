using System;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// This class defines and contains permission information
	/// </summary>
	[Serializable()]
	public class PermissionInfo
	{	
	
		/// <summary>
		/// Name shown for this permission; the class is serializable, so every field type must stay
		/// serializable too.
		/// </summary>
		private string permissionName;
		private int parentLink;
		private int key;
		private bool displayItem;
		private TreeCheckedState status;

		/// <summary>
		/// Identifies the permission; ParentLink of a child holds this value.
		/// </summary>
		public int Key
		{

			get 
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		public string PermissionName
		{

			get 
			{
				return permissionName;
			}
			set
			{
				permissionName = value;
			}
		}

		/// <summary>
		/// Key of the parent permission, which is how the permissions form a tree.
		/// </summary>
		public int ParentLink
		{
			get
			{
				return parentLink;
			}
			set
			{
				parentLink = value;
			}
		}

		/// <summary>
		/// Whether the item is shown in the tree.
		/// </summary>
		public bool DisplayItem
		{
			get
			{
			return displayItem;
			}
			set
			{
                displayItem = value;
			}
		}

		/// <summary>
		/// Get and set the status of the current node
		/// </summary>
		public TreeCheckedState Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}
	}

}
