// Stand-in for the application framework's request cycle: first display (InitialLoad, then the
// components written into the bound controls) and posts (the posted values into the models and
// the components, then the handler the raising control names), and the home page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	internal static class AppletCycle
	{
		/// <summary>The value at a property path ("User.Employee.Contact.Identity.FirstName"), or null.</summary>
		internal static object Read(object item, string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			foreach (var seg in path.Split('.'))
			{
				if (item == null) return null;
				var p = item.GetType().GetProperty(seg);
				if (p == null) return null;
				item = p.GetValue(item, null);
			}
			return item;
		}

		/// <summary>The component and property a control's Bind path names: "Id.Property" of a CompList entry, else relative to the view's main component.</summary>
		static object Resolve(VisualApplet applet, string file, string path, out PropertyInfo prop)
		{
			prop = null;
			var segs = path.Split('.').ToList();
			object target = applet.CompList.GetByID(segs[0]);
			if (target != null && segs.Count > 1) segs.RemoveAt(0);
			else
			{
				BusObjPageCollection items;
				applet.GetMainBusObjPageCollection(out items);
				var item = items.FirstOrDefault(i => string.Equals(i.Page, file, StringComparison.OrdinalIgnoreCase)) ?? items.FirstOrDefault();
				target = item != null ? applet.CompList.GetByID(item.ComponentId) : null;
			}
			for (int i = 0; target != null && i < segs.Count; i++)
			{
				prop = target.GetType().GetProperty(segs[i]);
				if (prop == null) return null;
				if (i < segs.Count - 1) target = prop.GetValue(target, null);
			}
			return target;
		}

		static string FileOf(FrameworkControl c)
		{
			var tc = c.TemplateControl;
			return System.IO.Path.GetFileName(tc != null ? tc.AppRelativeVirtualPath : c.Page.AppRelativeVirtualPath);
		}

		static void WriteBoundControls(VisualApplet applet, Controls.Page page)
		{
			foreach (var c in Controls.Page.All<FrameworkControl>(page).Where(c => !string.IsNullOrEmpty(c.Bind)))
			{
				PropertyInfo prop;
				var target = Resolve(applet, FileOf(c), c.Bind, out prop);
				if (target != null && prop != null) c.Value = c.BindValue(prop.GetValue(target, null));
			}
		}

		static void ReadBoundControls(VisualApplet applet, Controls.Page page)
		{
			foreach (var c in Controls.Page.All<FrameworkControl>(page).Where(c => !string.IsNullOrEmpty(c.Bind) && c.Value != null && c.Enabled))
			{
				PropertyInfo prop;
				var target = Resolve(applet, FileOf(c), c.Bind, out prop);
				if (target == null || prop == null || !prop.CanWrite) continue;
				var t = prop.PropertyType;
				object v = c.Value;
				if (t == typeof(int)) v = Converter.CastToInt(v);
				else if (t == typeof(bool)) v = v is bool ? v : "true".Equals(Convert.ToString(v), StringComparison.OrdinalIgnoreCase);
				else if (t == typeof(string)) v = Convert.ToString(v);
				else if (!t.IsInstanceOfType(v)) continue;
				prop.SetValue(target, v, null);
			}
		}

		internal static void Process(Controls.Page page)
		{
			var inst = page.Instance;
			page.LoadSwaps();
			if (page.Request.HttpMethod == "POST")
			{
				try { Post(page, inst); }
				catch (Exception e) { inst.Messages.Add(e.Message); }
			}
			else
			{
				if (inst.LoadedView != inst.View)
				{
					inst.LoadedView = inst.View;
					var applet = AppletHost.Create(inst, page);
					AppletHost.Run(applet, () => { var r = applet.CallInitialLoad(); WriteBoundControls(applet, page); return r; });
				}
				foreach (var swap in inst.Swaps.Keys.Where(k => !inst.LoadedSwaps.Contains(k)).ToList())
				{
					inst.LoadedSwaps.Add(swap);
					page.LoadSwaps();
					var applet = AppletHost.Create(inst, page);
					AppletHost.Run(applet, () => { var r = applet.CallInitialLoad(swap); WriteBoundControls(applet, page); return r; });
				}
				ReloadNodes(page);
			}
			string nav = AppletHost.Navigation;
			if (nav != null && (page.Request.HttpMethod == "POST" || nav != AppletHost.UrlOf(inst)))
				page.Redirect(nav);
			else if (page.Request.HttpMethod == "POST")
				page.Redirect(page.Request.RawUrl);
		}

		static void Post(Controls.Page page, AppletInstance inst)
		{
			var form = page.Request.Form;
			foreach (var c in Controls.Page.All<FrameworkControl>(page)) c.ReadPost(form);
			var parts = (form["__ev"] ?? "").Split('|');
			var source = parts[0] != "" ? Controls.Page.Find(page, parts[0]) as FrameworkControl : null;
			var applet = AppletHost.Create(inst, page);
			applet.VContext.ControlValues = new Hashtable(inst.Values);
			applet.VContext.SourceID = inst.LastSource = source != null ? source.Key : null;
			string handler = null;
			object[] args = null;
			Action before = null;
			if (source is Tree)
			{
				var t = (Tree)source;
				var s = t.State;
				string id = parts.Length > 2 ? parts[2] : null;
				if (id == null || !s.Nodes.ContainsKey(id)) return;
				s.ActionNodeId = id;
				if (parts[1] == "expand")
				{
					if (!s.Loaded.Contains(id)) { s.Expanded.Add(id); handler = t.ExpandHandler; }
					else if (!s.Expanded.Remove(id)) s.Expanded.Add(id);
				}
				else
				{
					s.SelectedNodeIds.Clear();
					s.SelectedNodeIds.Add(id);
					handler = parts[1] == "select" ? t.SelectHandler : s.Nodes[id].ContextMenu[int.Parse(parts[3])].Method;
				}
			}
			else if (source is Grid)
			{
				var s = ((Grid)source).State;
				string key = parts[2];
				if (parts[1] == "delete")
				{
					s.DeletedKeys = new ArrayList { key };
					handler = ((Grid)source).DeleteHandler;
				}
				else if (parts[1] == "zoom")
				{
					var col = s.Columns[parts[3]];
					var row = s.Rows.FirstOrDefault(r => r.Key == key);
					s.SelectedKey = key;
					if (col != null && row != null)
						before = () => applet.CallChildApplet(col.Zoom, col.ZoomDelegate, new object[] { Convert.ToString(s.Cell(row, col.ZoomColumn ?? s.KeyId)) });
				}
			}
			else if (source is EditBox && parts[1] == "popup") handler = ((EditBox)source).PopupHandler;
			else if (parts[0] == "__info" && applet is InfoViewerApplet)
			{
				var viewer = (InfoViewerApplet)applet;
				before = () =>
				{
					object key = viewer.Neighbour(parts[1] == "next");
					if (key == null) return;
					if (parts[1] == "next") viewer.InfoNextButtonClicked(key, false);
					else viewer.InfoPreviousButtonClicked(key, false);
				};
			}
			else if (source != null) handler = source.Handler;

			int messages = inst.Messages.Count;
			Result outcome = AppletHost.Run(applet, () =>
			{
				ReadBoundControls(applet, page);
				if (before != null) before();
				Result r = handler != null ? AppletHost.Invoke(applet, handler, args) : Result.Success;
				if (applet is InfoViewerApplet) WriteBoundControls(applet, page);
				return r;
			});
			if (source is Grid && parts[1] == "delete" && (outcome != null ? outcome.IsSuccess : inst.Messages.Count == messages))
				((Grid)source).State.Removed.Add(parts[2]);
			if (outcome != null && outcome.HasFailed && inst.Messages.Count == messages && inst.Validation.Count == 0 && AppletHost.Instances.ContainsKey(inst.Id))
				inst.Messages.Add(outcome.Description);
			ReloadNodes(page);
		}

		/// <summary>Open nodes whose children were reset load them again through the tree's expand handler.</summary>
		static void ReloadNodes(Controls.Page page)
		{
			for (int round = 0; round < 20; round++)
			{
				var inst = AppletHost.Instances.Values.FirstOrDefault(i => i.ReloadNodes.Count > 0);
				if (inst == null) return;
				var parts = inst.ReloadNodes[0].Split(new[] { '|' }, 2);
				inst.ReloadNodes.RemoveAt(0);
				var s = inst.Values[parts[0]] as TreeSelectionState;
				if (s == null || s.ExpandHandler == null || !s.Nodes.ContainsKey(parts[1])) continue;
				s.ActionNodeId = parts[1];
				var applet = AppletHost.Create(inst, page);
				AppletHost.Run(applet, () => AppletHost.Invoke(applet, s.ExpandHandler, null));
			}
		}
	}

	/// <summary>The home page: opens the module's top-level applets (?open=type name) and switches the signed-in user (stand-in).</summary>
	public class HomePage : Controls.Page
	{
		public HomePage() { HeaderTitle = "Access Control Module"; }

		/// <summary>The signed-in user's name, as found in the database.</summary>
		public string CurrentUserName
		{
			get
			{
				var user = AppletHost.CurrentUser;
				return user.UserKey != 0 ? user.UserName : (user.UserName + " (unknown user)");
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Request.HttpMethod == "POST" && Request.Form["UserName"] != null)
			{
				Session["UserName"] = Request.Form["UserName"].Trim();
				AppletHost.Instances.Clear();
				Redirect(Request.RawUrl);
			}
			else if (Request.QueryString["open"] != null)
			{
				AppletHost.Open(Request.QueryString["open"], null, null, new object[0], this);
				Redirect(AppletHost.Navigation ?? Request.Path);
			}
		}
	}
}
