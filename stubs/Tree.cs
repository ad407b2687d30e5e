// Stand-in for the application framework's tree: nodes loaded on demand, context menus,
// check boxes (Part shows checked, Full unchecked, both mixed) and the user's changes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	[Flags]
	public enum TreeCheckedState { None = 0, Part = 1, Full = 2 }

	public class MenuCommand
	{
		public MenuCommand(string text, string method) { Text = text; Method = method; }
		internal string Text, Method;
	}

	public class MenuCommands : List<MenuCommand> { }

	public class TreeNodeWeb
	{
		public TreeNodeWeb(string id, string text) { Id = id; Text = text; MightHaveChildren = true; ContextMenu = new MenuCommands(); }
		internal string Id, Text;
		public string IconUrl { get; set; }
		public bool MightHaveChildren { get; set; }
		public MenuCommands ContextMenu { get; private set; }
		public bool IsSortedByText { get; set; }
		public bool HasCheckBox { get; set; }
		public TreeCheckedState CheckedState { get; set; }
		public bool IsThreeStateParent { get; set; }
		public bool IsThreeStateSpecialChild { get; set; }
	}

	/// <summary>The model of one tree: its nodes, which are loaded and open, the action node and the user's check changes.</summary>
	public class TreeSelectionState
	{
		internal const string RootId = "Root";
		internal readonly Dictionary<string, TreeNodeWeb> Nodes = new Dictionary<string, TreeNodeWeb>();
		internal readonly Dictionary<string, List<string>> Children = new Dictionary<string, List<string>>();
		internal readonly HashSet<string> Loaded = new HashSet<string>();
		internal readonly HashSet<string> Expanded = new HashSet<string>();
		internal string ExpandHandler;

		public TreeSelectionState()
		{
			Nodes[RootId] = new TreeNodeWeb(RootId, RootId);
			Expanded.Add(RootId);
			ActionNodeId = RootId;
			SelectedNodeIds = new List<string>();
			CheckedNodeIds = new List<string>();
			UncheckedNodeIds = new List<string>();
			UserThirdStateNodeIds = new List<string>();
		}

		public string ActionNodeId { get; internal set; }
		public List<string> SelectedNodeIds { get; private set; }
		public List<string> CheckedNodeIds { get; private set; }
		public List<string> UncheckedNodeIds { get; private set; }
		public List<string> UserThirdStateNodeIds { get; private set; }

		internal List<string> ChildrenOf(string id)
		{
			List<string> c;
			if (!Children.TryGetValue(id, out c)) Children[id] = c = new List<string>();
			return c;
		}

		internal string ParentOf(string id) { return Children.Where(kv => kv.Value.Contains(id)).Select(kv => kv.Key).FirstOrDefault(); }

		internal void AddNode(string parent, TreeNodeWeb node)
		{
			if (!Nodes.ContainsKey(parent)) return;
			if (Nodes.ContainsKey(node.Id)) Remove(node.Id);
			Nodes[node.Id] = node;
			ChildrenOf(parent).Add(node.Id);
			// a closed node acted on that never loaded its children stays to load them all when opened
			if (parent == ActionNodeId && !Expanded.Contains(parent) && !Loaded.Contains(parent)) return;
			Loaded.Add(parent);
			Expanded.Add(parent);
		}

		internal void Remove(string id)
		{
			foreach (var c in ChildrenOf(id).ToList()) Remove(c);
			Children.Remove(id);
			var p = ParentOf(id);
			if (p != null) Children[p].Remove(id);
			if (id != RootId) Nodes.Remove(id);
			Loaded.Remove(id);
		}

		/// <summary>Forgets a node's children, to be loaded again; true when the node was open.</summary>
		internal bool Reset(string id)
		{
			if (!Nodes.ContainsKey(id)) return false;
			foreach (var c in ChildrenOf(id).ToList()) Remove(c);
			Loaded.Remove(id);
			return Expanded.Contains(id);
		}

		internal bool IsOn(TreeNodeWeb n)
		{
			if (CheckedNodeIds.Contains(n.Id)) return true;
			if (UncheckedNodeIds.Contains(n.Id) || UserThirdStateNodeIds.Contains(n.Id)) return false;
			return n.CheckedState == TreeCheckedState.Part;
		}

		internal bool IsMixed(TreeNodeWeb n)
		{
			if (UserThirdStateNodeIds.Contains(n.Id)) return true;
			if (CheckedNodeIds.Contains(n.Id) || UncheckedNodeIds.Contains(n.Id)) return false;
			return n.CheckedState == (TreeCheckedState.Part | TreeCheckedState.Full);
		}

		/// <summary>Records the user's change of a node's check box: "on", "off" or "mixed".</summary>
		internal void SetCheck(string id, string state)
		{
			var n = Nodes[id];
			string now = IsMixed(n) ? "mixed" : IsOn(n) ? "on" : "off";
			if (now == state) return;
			CheckedNodeIds.Remove(id);
			UncheckedNodeIds.Remove(id);
			UserThirdStateNodeIds.Remove(id);
			(state == "on" ? CheckedNodeIds : state == "off" ? UncheckedNodeIds : UserThirdStateNodeIds).Add(id);
		}
	}

	/// <summary>The tree control of the markup; its root node is "Root".</summary>
	public class Tree : FrameworkControl
	{
		public string RootText { get; set; }
		/// <summary>The applet methods run when a node is expanded and when one is selected (markup).</summary>
		public string ExpandHandler { get; set; }
		public string SelectHandler { get; set; }
		/// <summary>The root node's menu, "Text=Method" entries separated by ";" (markup).</summary>
		public string RootMenu { get; set; }

		internal TreeSelectionState State
		{
			get
			{
				var s = Value as TreeSelectionState;
				if (s == null && Inst != null) Value = s = new TreeSelectionState();
				if (s != null)
				{
					s.ExpandHandler = ExpandHandler;
					var root = s.Nodes[TreeSelectionState.RootId];
					root.Text = RootText ?? "Root";
					if (RootMenu != null && root.ContextMenu.Count == 0)
						foreach (var entry in RootMenu.Split(';').Select(e => e.Split('=')))
							root.ContextMenu.Add(new MenuCommand(entry[0], entry[1]));
				}
				return s;
			}
		}

		protected override void OnInit(EventArgs e) { base.OnInit(e); var s = State; }

		internal override void ReadPost(NameValueCollection form)
		{
			var s = State;
			string shown = form[Key + "$shown"];
			if (string.IsNullOrEmpty(shown)) return;
			var on = form.GetValues(Key + "$chk") ?? new string[0];
			foreach (var id in shown.Split(',').Where(s.Nodes.ContainsKey))
				s.SetCheck(id, form[Key + "$tri$" + id] ?? (on.Contains(id) ? "on" : "off"));
		}

		string Ev(string action, string id, int? index = null)
		{
			return H(Key + "|" + action + "|" + id + (index != null ? "|" + index : ""));
		}

		protected override void Render(HtmlTextWriter w)
		{
			var s = State;
			var shown = new List<string>();
			w.Write("<div class=\"treebox\" id=\"" + Key + "\"><ul class=\"tree\">");
			RenderNode(w, s, TreeSelectionState.RootId, shown);
			w.Write("</ul><input type=\"hidden\" name=\"" + Key + "$shown\" value=\"" + H(string.Join(",", shown)) + "\" /></div>");
			RenderValidation(w);
		}

		void RenderNode(HtmlTextWriter w, TreeSelectionState s, string id, List<string> shown)
		{
			var n = s.Nodes[id];
			bool open = s.Expanded.Contains(id) && s.Loaded.Contains(id);
			var kids = s.ChildrenOf(id).Select(k => s.Nodes[k]).ToList();
			if (kids.Any(k => k.IsSortedByText)) kids = kids.OrderBy(k => k.Text, StringComparer.CurrentCultureIgnoreCase).ToList();
			w.Write("<li class=\"node" + (s.SelectedNodeIds.Contains(id) ? " selected" : "") + "\" data-id=\"" + H(id) + "\">");
			if (n.MightHaveChildren && (!s.Loaded.Contains(id) || kids.Count > 0))
				w.Write("<button type=\"submit\" name=\"__ev\" value=\"" + Ev("expand", id) + "\" title=\"" + (open ? "Collapse" : "Expand") + "\">" + (open ? "-" : "+") + "</button> ");
			if (n.HasCheckBox)
			{
				shown.Add(id);
				if (n.IsThreeStateParent || s.IsMixed(n))
				{
					string st = s.IsMixed(n) ? "mixed" : s.IsOn(n) ? "on" : "off";
					w.Write("<select name=\"" + Key + "$tri$" + H(id) + "\" aria-label=\"" + H(n.Text) + "\">" + string.Concat(new[] { "on", "off", "mixed" }.Select(o =>
						"<option value=\"" + o + "\"" + (o == st ? " selected" : "") + ">" + (o == "on" ? "&#9745;" : o == "off" ? "&#9744;" : "&#9635;") + "</option>")) + "</select> ");
				}
				else
					w.Write("<input type=\"checkbox\" name=\"" + Key + "$chk\" value=\"" + H(id) + "\"" + (s.IsOn(n) ? " checked" : "") + " aria-label=\"" + H(n.Text) + "\" /> ");
			}
			w.Write("<button type=\"submit\" class=\"link\" name=\"__ev\" value=\"" + Ev("select", id) + "\">" + H(n.Text) + "</button>");
			if (n.ContextMenu.Count > 0)
			{
				w.Write(" <span class=\"menu\">");
				for (int i = 0; i < n.ContextMenu.Count; i++)
					w.Write("<button type=\"submit\" name=\"__ev\" value=\"" + Ev("menu", id, i) + "\">" + H(n.ContextMenu[i].Text) + "</button>");
				w.Write("</span>");
			}
			if (open && kids.Count > 0)
			{
				w.Write("<ul class=\"tree\">");
				foreach (var k in kids) RenderNode(w, s, k.Id, shown);
				w.Write("</ul>");
			}
			w.Write("</li>");
		}
	}
}
