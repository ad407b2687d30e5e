// Stand-in for the application framework's web controls and pages: plain HTML with no script.
// Every control keeps its value and the properties the applets set in the applet instance, so
// they last across requests; page commands change those models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>Base of the framework's controls: the model key, the kept properties, posting and binding.</summary>
	public abstract class FrameworkControl : Control
	{
		readonly Dictionary<string, object> local = new Dictionary<string, object>();

		internal string Key { get { return ClientID; } }
		internal AppletInstance Inst { get { var p = Page as Page; return p != null ? p.Instance : null; } }

		protected T Prop<T>(string name, T fallback)
		{
			object v;
			var inst = Inst;
			if (inst != null && inst.Props.ContainsKey(Key) && inst.Props[Key].TryGetValue(name, out v)) return (T)v;
			return local.TryGetValue(name, out v) ? (T)v : fallback;
		}

		protected void SetProp(string name, object value)
		{
			var p = Page as Page;
			if (p != null && p.Started && p.Instance != null) p.Instance.PropsOf(Key)[name] = value;
			else local[name] = value;
		}

		public override bool Visible { get { return Prop("Visible", base.Visible); } set { SetProp("Visible", value); } }
		public bool Enabled { get { return Prop("Enabled", true); } set { SetProp("Enabled", value); } }
		public string Bind { get { return Prop<string>("Bind", null); } set { SetProp("Bind", value); } }
		/// <summary>The applet method a post from this control runs (markup attribute).</summary>
		public string Handler { get; set; }
		public string Text
		{
			get { return Prop<string>("Text", null) ?? (TextKey != null ? Welririx.Core.ServerApplication.Strings.LoadLocalString(TextKey, null) : null); }
			set { SetProp("Text", value); }
		}
		/// <summary>The key of the control's text in the module's resource, shared section (markup).</summary>
		public string TextKey { get; set; }

		internal object Value
		{
			get { object v; return Inst != null && Inst.Values.TryGetValue(Key, out v) ? v : null; }
			set { if (Inst != null) Inst.Values[Key] = value; }
		}

		/// <summary>Takes the posted value into the model.</summary>
		internal virtual void ReadPost(NameValueCollection form) { }
		internal virtual object BindValue(object fromComponent) { return fromComponent == null ? "" : fromComponent.ToString(); }

		protected static string H(object s) { return HttpUtility.HtmlEncode(Convert.ToString(s)); }
		protected string Disabled { get { return Enabled ? "" : " disabled"; } }

		protected void RenderValidation(HtmlTextWriter w)
		{
			string msg;
			if (Inst != null && Inst.Validation.TryGetValue(Key, out msg))
				w.Write("<span class=\"validation\" role=\"alert\">" + H(msg) + "</span>");
		}

		protected void RenderHandlerButton(HtmlTextWriter w, string label)
		{
			if (!string.IsNullOrEmpty(Handler))
				w.Write("<button type=\"submit\" name=\"__ev\" value=\"" + H(Key + "|click") + "\"" + Disabled + ">" + H(label) + "</button>");
		}
	}

	/// <summary>A container rendered around its children.</summary>
	public class ContainerControl : FrameworkControl
	{
		protected virtual string Tag { get { return "div"; } }
		protected override void Render(HtmlTextWriter w)
		{
			w.Write("<" + Tag + " id=\"" + Key + "\" class=\"" + GetType().Name + "\">");
			if (Tag == "fieldset" && Text != null) w.Write("<legend>" + H(Text) + "</legend>");
			RenderChildren(w);
			w.Write("</" + Tag + ">");
		}
	}

	public class GroupBox : ContainerControl
	{
		protected override string Tag { get { return "fieldset"; } }
		public override bool Visible { get { return base.Visible && !Collapsed; } set { base.Visible = value; } }
		/// <summary>Hidden until CmdCollapseGroupBox shows it (markup, and the command).</summary>
		public bool Collapsed { get { return Prop("Collapsed", false); } set { SetProp("Collapsed", value); } }
	}
	public class GroupArea : ContainerControl { protected override string Tag { get { return "fieldset"; } } }
	public class NavigationBar : ContainerControl { }
	public class SearchGridLayout : ContainerControl { }
	public class Splitter : ContainerControl { }
	/// <summary>Holds the controls of the user control swapped into it; its id prefixes their keys.</summary>
	public class UserControlContainer : ContainerControl, INamingContainer
	{
		internal string LoadedPath;
	}

	public class Label : FrameworkControl
	{
		protected override void Render(HtmlTextWriter w) { w.Write("<span id=\"" + Key + "\">" + H(Text) + "</span>"); }
	}

	public class Button : FrameworkControl
	{
		protected override void Render(HtmlTextWriter w) { RenderHandlerButton(w, Text ?? ID); }
	}

	public class EditBox : FrameworkControl
	{
		public bool Required { get { return Prop("Required", false); } set { SetProp("Required", value); } }
		public string Moniker { get { return Prop<string>("Moniker", null); } set { SetProp("Moniker", value); } }
		public bool HasPopupButton { get { return Prop("HasPopupButton", false); } set { SetProp("HasPopupButton", value); } }
		public bool ShowPopupWhenDisabled { get { return Prop("ShowPopupWhenDisabled", true); } set { SetProp("ShowPopupWhenDisabled", value); } }
		/// <summary>Caption shown before the box (markup).</summary>
		public string Caption { get; set; }
		/// <summary>"int" posts the value as a number (markup).</summary>
		public string ValueType { get; set; }
		/// <summary>A password box (markup).</summary>
		public bool Password { get; set; }
		/// <summary>The applet method the popup button beside the box runs (markup).</summary>
		public string PopupHandler { get; set; }
		public event EventHandler TextChanged;

		public new string Text { set { Value = value; } }
		internal override object BindValue(object fromComponent) { return ValueType == "int" ? (object)Converter.CastToInt(fromComponent) : base.BindValue(fromComponent); }

		internal override void ReadPost(NameValueCollection form)
		{
			string s = form[Key];
			if (s == null) return;
			if (ValueType == "int") Value = Converter.CastToInt(s);
			else Value = s;
		}

		protected override void Render(HtmlTextWriter w)
		{
			w.Write("<label class=\"field\">" + H(Caption ?? ID) + (Required ? " *" : "") + " <input type=\"" + (Password ? "password" : "text") + "\" name=\"" + Key + "\" id=\"" + Key
				+ "\" value=\"" + (Password ? "" : H(Value)) + "\"" + Disabled + " /></label>");
			RenderHandlerButton(w, "Apply");
			if (HasPopupButton && PopupHandler != null && (Enabled || ShowPopupWhenDisabled))
				w.Write("<button type=\"submit\" name=\"__ev\" value=\"" + H(Key + "|popup") + "\">...</button>");
			RenderValidation(w);
		}
	}

	public class CheckBox : FrameworkControl
	{
		public bool Checked { set { Value = value; } }
		public bool DisabledCanEdit { set { Enabled = value; } }

		internal override void ReadPost(NameValueCollection form)
		{
			if (form["__shown"] != null && form["__shown"].Split(',').Contains(Key)) Value = form[Key] == "on";
		}
		internal override object BindValue(object fromComponent) { return fromComponent is bool ? fromComponent : false; }

		protected override void Render(HtmlTextWriter w)
		{
			if (Enabled) w.Write("<input type=\"hidden\" name=\"__shown\" value=\"" + Key + "\" />");
			w.Write("<label class=\"field\"><input type=\"checkbox\" name=\"" + Key + "\" id=\"" + Key + "\""
				+ (Value is bool && (bool)Value ? " checked" : "") + Disabled + " /> " + H(Text ?? ID) + "</label>");
			RenderHandlerButton(w, "Apply");
			RenderValidation(w);
		}
	}

	public class DropDownItem
	{
		public DropDownItem(string text, string value, string group) { Text = text; Value = value; }
		internal string Text, Value;
	}

	public class DropDownItems : List<DropDownItem> { }

	public class DropDownBox : FrameworkControl
	{
		public DropDownItems Items
		{
			get
			{
				var items = Prop<DropDownItems>("Items", null);
				if (items == null) SetProp("Items", items = new DropDownItems());
				return items;
			}
		}
		public string SelectedValue { set { Value = value; } }
		public string Caption { get; set; }

		internal override void ReadPost(NameValueCollection form) { if (form[Key] != null) Value = form[Key]; }

		protected override void Render(HtmlTextWriter w)
		{
			w.Write("<label class=\"field\">" + H(Caption ?? ID) + " <select name=\"" + Key + "\" id=\"" + Key + "\"" + Disabled + ">");
			foreach (var i in Items)
				w.Write("<option value=\"" + H(i.Value) + "\"" + (i.Value == Value as string ? " selected" : "") + ">" + H(i.Text) + "</option>");
			w.Write("</select></label>");
			RenderValidation(w);
		}
	}

	/// <summary>A client command queued with Page.AddCommand; it changes the models of the applet that runs.</summary>
	public abstract class PageCommand
	{
		internal abstract void Apply(AppletInstance inst);

		internal static TreeSelectionState Tree(AppletInstance inst, string key)
		{
			object v;
			var t = inst.Values.TryGetValue(key, out v) ? v as TreeSelectionState : null;
			if (t == null) inst.Values[key] = t = new TreeSelectionState();
			return t;
		}
	}

	public class CmdAddTreeNode : PageCommand
	{
		readonly string tree, parent;
		readonly TreeNodeWeb node;
		public CmdAddTreeNode(string tree, string parent, TreeNodeWeb node) { this.tree = tree; this.parent = parent; this.node = node; }
		public CmdAddTreeNode(string tree, string parent, TreeNodeWeb node, bool checkable) : this(tree, parent, node) { }
		internal override void Apply(AppletInstance inst) { Tree(inst, tree).AddNode(parent, node); }
	}

	public class CmdNoMoreTreeNodes : PageCommand
	{
		readonly string tree, node;
		public CmdNoMoreTreeNodes(string tree, string node) { this.tree = tree; this.node = node; }
		internal override void Apply(AppletInstance inst) { Tree(inst, tree).Loaded.Add(node); }
	}

	public class CmdResetNode : PageCommand
	{
		readonly string tree, node;
		public CmdResetNode(string tree, string node) { this.tree = tree; this.node = node; }
		internal override void Apply(AppletInstance inst)
		{
			var t = Tree(inst, tree);
			if (t.Reset(node)) inst.ReloadNodes.Add(tree + "|" + node);
		}
	}

	public class CmdResetNodeAndSiblings : PageCommand
	{
		readonly string tree, node;
		public CmdResetNodeAndSiblings(string tree, string node) { this.tree = tree; this.node = node; }
		internal override void Apply(AppletInstance inst)
		{
			new CmdResetNode(tree, Tree(inst, tree).ParentOf(node) ?? TreeSelectionState.RootId).Apply(inst);
		}
	}

	public class CmdTreeDeleteNode : PageCommand
	{
		readonly string tree, node;
		public CmdTreeDeleteNode(string tree, string node) { this.tree = tree; this.node = node; }
		internal override void Apply(AppletInstance inst) { Tree(inst, tree).Remove(node); }
	}

	public class CmdTreeResetStateChangeList : PageCommand
	{
		readonly string tree;
		public CmdTreeResetStateChangeList(string tree) { this.tree = tree; }
		internal override void Apply(AppletInstance inst)
		{
			var t = Tree(inst, tree);
			t.CheckedNodeIds.Clear();
			t.UncheckedNodeIds.Clear();
			t.UserThirdStateNodeIds.Clear();
		}
	}

	public class CmdCollapseGroupBox : PageCommand
	{
		readonly string box;
		readonly bool show;
		public CmdCollapseGroupBox(string box, bool show) { this.box = box; this.show = show; }
		internal override void Apply(AppletInstance inst) { inst.PropsOf(box)["Collapsed"] = !show; }
	}

	public class CmdSetFocus : PageCommand
	{
		readonly string control;
		public CmdSetFocus(string control) { this.control = control; }
		internal override void Apply(AppletInstance inst) { inst.PropsOf(control)["Focus"] = true; }
	}

	public class CmdSetGridColumnTitle : PageCommand
	{
		readonly string grid, column, title;
		public CmdSetGridColumnTitle(string grid, string column, string title) { this.grid = grid; this.column = column; this.title = title; }
		internal override void Apply(AppletInstance inst)
		{
			var g = GridState.Of(inst, grid);
			if (g != null) foreach (GridColumn c in g.Columns) if (c.ID == column) c.DisplayName = title;
		}
	}

	public class CmdChangeGridColumnVisibility : PageCommand
	{
		readonly string grid, column;
		readonly bool hide;
		public CmdChangeGridColumnVisibility(string grid, string column, bool hide) { this.grid = grid; this.column = column; this.hide = hide; }
		internal override void Apply(AppletInstance inst)
		{
			var g = GridState.Of(inst, grid);
			if (g != null) foreach (GridColumn c in g.Columns) if (c.ID == column) c.HideAlways = hide;
		}
	}

	public class CmdUpdateRecordSuccess : PageCommand
	{
		internal override void Apply(AppletInstance inst) { inst.Messages.Add("The record was saved."); }
	}

	/// <summary>The framework's page: resolves the applet instance, runs the request cycle and renders plain HTML.</summary>
	public class Page : System.Web.UI.Page
	{
		AppletInstance instance;
		bool resolved;
		internal bool Started;
		internal AppletContext Executing;
		bool redirected;

		internal void Redirect(string url)
		{
			redirected = true;
			Response.Redirect(url, false);
			Context.ApplicationInstance.CompleteRequest();
		}

		public string HeaderTitle { get; set; }
		public bool HasMenu { get; set; }

		public Result AddCommand(PageCommand command)
		{
			command.Apply(Executing != null ? Executing.Instance : Instance);
			return Result.Success;
		}

		/// <summary>The applet instance named by the query string "applet".</summary>
		internal AppletInstance Instance
		{
			get
			{
				if (!resolved && Session != null)
				{
					resolved = true;
					AppletHost.Instances.TryGetValue(Request.QueryString["applet"] ?? "", out instance);
				}
				return instance;
			}
		}

		internal static Control Find(Control root, string id)
		{
			if (root.ID == id || (root is FrameworkControl && ((FrameworkControl)root).Key == id)) return root;
			foreach (Control c in root.Controls)
			{
				var f = Find(c, id);
				if (f != null) return f;
			}
			return null;
		}

		internal static IEnumerable<T> All<T>(Control root) where T : Control
		{
			if (root == null) yield break;
			if (root is T) yield return (T)root;
			foreach (Control c in root.Controls)
				foreach (var x in All<T>(c)) yield return x;
		}

		/// <summary>Puts the controls of the user controls swapped into containers back into the page.</summary>
		internal void LoadSwaps()
		{
			foreach (var swap in Instance.Swaps)
			{
				var container = Find(this, swap.Key) as UserControlContainer;
				string path = "~/" + swap.Value.Substring(swap.Value.LastIndexOf('/') + 1);
				if (container == null || container.LoadedPath == path) continue;
				container.Controls.Clear();
				var uc = LoadControl(path);
				foreach (var c in uc.Controls.Cast<Control>().ToList()) container.Controls.Add(c);
				container.LoadedPath = path;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Started = true;
			if (Instance != null) AppletCycle.Process(this);
			else if (!(this is HomePage)) Redirect("~/Default.aspx");
		}

		protected override void OnUnload(EventArgs e)
		{
			Welririx.Core.Data.Provider.CloseAll();
			base.OnUnload(e);
		}

		protected override void Render(HtmlTextWriter w)
		{
			if (redirected) return;
			string title = Instance != null && Instance.Title != null ? Instance.Title : HeaderTitle;
			w.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>" + HttpUtility.HtmlEncode(title) + "</title><style>"
				+ "body{font-family:sans-serif} .validation{color:#b00;margin-left:.5em} .messages{border:1px solid #b80;padding:.5em;background:#ffd}"
				+ " ul.tree{list-style:none;padding-left:1.2em} .menu button{font-size:smaller} button.link{border:none;background:none;color:#00e;text-decoration:underline;cursor:pointer}"
				+ " .field{display:block;margin:.3em 0} table.grid{border-collapse:collapse} table.grid td,table.grid th{border:1px solid #999;padding:2px 6px}"
				+ "</style></head><body><p><a href=\"" + ResolveUrl("~/Default.aspx") + "\">Home</a></p><h1>" + HttpUtility.HtmlEncode(title) + "</h1>");
			var messages = Instance != null ? Instance.Messages : Session[AppletHost.HomeMessages] as List<string>;
			if (messages != null && messages.Count > 0)
			{
				w.Write("<div class=\"messages\" role=\"alert\">");
				foreach (var m in messages) w.Write("<p>" + HttpUtility.HtmlEncode(m) + "</p>");
				w.Write("</div>");
				messages.Clear();
			}
			w.Write("<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(Request.RawUrl) + "\">");
			RenderChildren(w);
			w.Write("</form></body></html>");
			if (Instance != null)
			{
				Instance.Messages.Clear();
				Instance.Validation.Clear();
			}
		}
	}

	/// <summary>The page of a record viewer: Previous and Next move over the records.</summary>
	public class InfoViewerPage : Page
	{
		protected override void RenderChildren(HtmlTextWriter w)
		{
			w.Write("<p class=\"viewer\"><button type=\"submit\" name=\"__ev\" value=\"__info|previous\">Previous</button> <button type=\"submit\" name=\"__ev\" value=\"__info|next\">Next</button></p>");
			base.RenderChildren(w);
		}
	}
}
