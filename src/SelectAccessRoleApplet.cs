using System;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// Summary description for SelectAccessRoleApplet.
	/// </summary>
	public class SelectAccessRoleApplet : ChildVisualApplet
	{

		/// <summary>
		/// This constant is required for populating the tree control.
		/// </summary>
		static readonly int root = 999;

		/// <summary>
		/// Names the page that holds Tree2, which DefaultSelectRule reads.
		/// </summary>
		protected override String PageUrl { get { return this.PagePath + "/SelectAccessRole.aspx"; } }
		
		protected override Result RetrieveStateSettings()
		{
			Result res = base.RetrieveStateSettings();

			return res; 
		}
		
		/// <summary>
		/// Builds the tree from the node keyed 999 down, using AccessApplet's node loading.
		/// </summary>
		protected override Result InitialLoad()
		{
			AccessApplet accessApplet = new AccessApplet();
			accessApplet.Context = this.Context;
			return accessApplet.GetChildrenNodes(SelectAccessRoleApplet.root, false, false);
		}

		public Result InitView()
		{
			// Width 300 and height 636, giving a tall, narrow window for the tree.
			return OpenModalWindow(PageUrl, 300, 636, "Select Access Role");
		}

		public Result InitMenu()
		{
			AccessApplet accessApplet = new AccessApplet();
			accessApplet.Context = this.Context;
			return accessApplet.InitMenu(false);
		}

		/// <summary>
		/// This method is called by default when a select is done and no specific
		/// select rule is defined.  Return whatever parameters you want to the calling
		/// application
		/// </summary>
		/// <returns></returns>
		public override Result DefaultSelectRule()
		{
			// The tree's action node ID is the role key; int.Parse throws if no node was chosen or
			// the ID is not numeric.
			TreeSelectionState tss = (TreeSelectionState) GetControlValue("Tree2");
			string RoleKey = tss.ActionNodeId;
			return CloseModalView(int.Parse(RoleKey));
		}

		public Result OnClick()
		{
			// The select button stays disabled until a node has been clicked.
			return EnableControl("btnSelect", true);
		}	
	
		public Result OnClose()
		{
			return CloseModalView();
		}
	}
}
