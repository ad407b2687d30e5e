// Stand-in for the application framework's applet lifecycle: opening an applet by type name,
// its state per instance in the ASP.NET session, the first-load and post cycle, binding,
// handlers named in the markup, child applets and their results, and the sign-in stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Prefs;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] obj);
}

namespace Welririx.UI.Web
{
	public class BusObjPageItem
	{
		public BusObjPageItem(string page, string applet, string componentId) { Page = page; Applet = applet; ComponentId = componentId; }
		internal string Page, Applet, ComponentId;
	}

	public class BusObjPageCollection : List<BusObjPageItem> { }

	/// <summary>An applet's components by id, kept across the requests of one applet instance.</summary>
	public class ComponentList
	{
		readonly Dictionary<string, object> items = new Dictionary<string, object>();
		public void Add(string typeName, string id) { items[id] = AppletHost.CreateObject(typeName); }
		public void Add(object component, string id) { items[id] = component; }
		public object GetByID(string id) { object o; return id != null && items.TryGetValue(id, out o) ? o : null; }
		public T GetById<T>(string id) { return GetByID(id) is T ? (T)GetByID(id) : default(T); }
	}

	/// <summary>The posted values of the current request and the control that raised it.</summary>
	public class ViewContext
	{
		public IDictionary ControlValues { get; internal set; }
		public string SourceID { get; internal set; }
	}

	/// <summary>One open applet: its state, components, view, control values and parent.</summary>
	internal class AppletInstance
	{
		public string Id = Guid.NewGuid().ToString("N").Substring(0, 12);
		public string TypeName, View, Title, ParentId, Delegate, LastSource;
		public string LoadedView;
		public Hashtable State = new Hashtable();
		public ComponentList Comps = new ComponentList();
		public Dictionary<string, object> Values = new Dictionary<string, object>();
		public Dictionary<string, Dictionary<string, object>> Props = new Dictionary<string, Dictionary<string, object>>();
		public Dictionary<string, string> Swaps = new Dictionary<string, string>();
		public HashSet<string> LoadedSwaps = new HashSet<string>();
		public List<string> Messages = new List<string>();
		public Dictionary<string, string> Validation = new Dictionary<string, string>();
		public List<string> ReloadNodes = new List<string>();
		public object Viewer;

		public Dictionary<string, object> PropsOf(string key)
		{
			Dictionary<string, object> p;
			if (!Props.TryGetValue(key, out p)) Props[key] = p = new Dictionary<string, object>();
			return p;
		}
	}

	/// <summary>What an applet runs in: its instance, the page, the user and the request's navigation.</summary>
	public class AppletContext
	{
		internal AppletInstance Instance;
		internal Controls.Page Page;
		internal ViewContext VContext = new ViewContext { ControlValues = new Hashtable() };
	}

	/// <summary>Creates applets and components, and runs the request cycle for the framework's pages.</summary>
	internal static class AppletHost
	{
		const string SessionKey = "Welririx.Applets";
		internal const string HomeMessages = "Welririx.HomeMessages";
		static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static Dictionary<string, AppletInstance> Instances
		{
			get
			{
				var s = HttpContext.Current.Session;
				var d = s[SessionKey] as Dictionary<string, AppletInstance>;
				if (d == null) s[SessionKey] = d = new Dictionary<string, AppletInstance>();
				return d;
			}
		}

		internal static Type FindType(string name)
		{
			Type t;
			lock (types)
				if (!types.TryGetValue(name, out t))
				{
					t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
					if (t == null) throw new TypeLoadException("No class " + name);
					types[name] = t;
				}
			return t;
		}

		internal static object CreateObject(string typeName) { return Activator.CreateInstance(FindType(typeName)); }

		/// <summary>The class of the module that implements an interface.</summary>
		internal static object CreateImplementation(Type iface)
		{
			Type t;
			lock (implementations)
				if (!implementations.TryGetValue(iface, out t))
				{
					t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
						.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
						.First(x => x.IsClass && !x.IsAbstract && iface.IsAssignableFrom(x) && x.Namespace == iface.Namespace);
					implementations[iface] = t;
				}
			return Activator.CreateInstance(t);
		}

		/// <summary>The signed-in user (stand-in): the AccessUser named in the session, else by the CurrentUser setting.</summary>
		internal static IAccessUser CurrentUser
		{
			get
			{
				var items = HttpContext.Current.Items;
				var u = items["Welririx.CurrentUser"] as IAccessUser;
				if (u == null)
				{
					u = (IAccessUser)CreateObject("Welririx.Core.AccessControl.AccessUser");
					u.UserName = HttpContext.Current.Session["UserName"] as string ?? ConfigurationManager.AppSettings["CurrentUser"];
					u.LoadByID();
					items["Welririx.CurrentUser"] = u;
				}
				return u;
			}
		}

		internal static string Navigation
		{
			get { return HttpContext.Current.Items["Welririx.Nav"] as string; }
			set { HttpContext.Current.Items["Welririx.Nav"] = value; }
		}

		internal static string UrlOf(AppletInstance inst)
		{
			return inst.View + (inst.View.Contains("?") ? "&" : "?") + "applet=" + inst.Id;
		}

		internal static void Show(AppletInstance inst) { Navigation = UrlOf(inst); }

		internal static VisualApplet Create(AppletInstance inst, Controls.Page page)
		{
			var applet = (VisualApplet)CreateObject(inst.TypeName);
			applet.Context = new AppletContext { Instance = inst, Page = page };
			return applet;
		}

		/// <summary>Opens an applet: its defaults, then the InitView whose parameters fit the arguments.</summary>
		internal static Result Open(string typeName, AppletInstance parent, string delegateName, object[] args, Controls.Page page)
		{
			var inst = new AppletInstance { TypeName = typeName, ParentId = parent != null ? parent.Id : null, Delegate = delegateName };
			Instances[inst.Id] = inst;
			var applet = Create(inst, page);
			Result r = Run(applet, false, () =>
			{
				Result res = applet.CallSetDefaultValues();
				args = args ?? new object[0];
				var init = applet.GetType().GetMethods().Where(m => m.Name == "InitView" && m.GetParameters().Length == args.Length
					&& m.GetParameters().Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(b => b))
					.OrderBy(m => m.DeclaringType == applet.GetType() ? 0 : 1).First();
				return res + (Result)init.Invoke(applet, args);
			});
			return r;
		}

		/// <summary>Runs an applet's code between RetrieveStateSettings and SaveStateSettings, with its page commands going to its own instance;
		/// answers the code's result (null for a handler without one).</summary>
		internal static Result Run(VisualApplet applet, Func<Result> body) { return Run(applet, true, body); }

		/// <summary>The opening request has no state to retrieve yet.</summary>
		internal static Result Run(VisualApplet applet, bool retrieve, Func<Result> body)
		{
			var page = applet.Context.Page;
			var previous = page.Executing;
			page.Executing = applet.Context;
			try
			{
				if (retrieve) applet.CallRetrieveStateSettings();
				Result r = body();
				if (Instances.ContainsKey(applet.Context.Instance.Id)) applet.CallSaveStateSettings(false);
				return r;
			}
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				applet.Context.Instance.Messages.Add(e.Message);
				return new Result(-1, ResultSeverity.Error, e);
			}
			finally { page.Executing = previous; }
		}

		/// <summary>Closes an instance; with a parent, the parent gets its delegate called with the results and is shown again.</summary>
		internal static void Close(VisualApplet applet, object[] results, bool callDelegate)
		{
			var inst = applet.Context.Instance;
			applet.CallCleanUpStateSettings();
			Instances.Remove(inst.Id);
			AppletInstance parent;
			if (inst.ParentId == null || !Instances.TryGetValue(inst.ParentId, out parent))
			{
				Navigation = "~/Default.aspx";
				return;
			}
			Show(parent);
			if (callDelegate && inst.Delegate != null)
			{
				var p = Create(parent, applet.Context.Page);
				p.VContext.ControlValues = new Hashtable(parent.Values);
				p.VContext.SourceID = parent.LastSource;
				Run(p, () => Invoke(p, inst.Delegate, results));
			}
		}

		internal static Result Invoke(VisualApplet applet, string method, object[] args)
		{
			var m = applet.GetType().GetMethods().Where(x => x.Name == method)
				.OrderBy(x => x.GetParameters().Length).First();
			object r = m.Invoke(applet, m.GetParameters().Length == 0 ? null : new object[] { args ?? new object[0] });
			return m.ReturnType == typeof(void) ? null : r as Result ?? Result.Success;
		}

		/// <summary>Closes every applet of the session and goes home.</summary>
		internal static void Home(VisualApplet applet)
		{
			applet.CallCleanUpStateSettings();
			HttpContext.Current.Session[HomeMessages] = applet.Context.Instance.Messages.ToList();
			Instances.Clear();
			Navigation = "~/Default.aspx";
		}
	}

	public class VisualApplet
	{
		static readonly ServerApp server = new ServerApp();

		public AppletContext Context { get; set; }
		internal AppletInstance Instance { get { return Context.Instance; } }

		public ServerApp ServerApplication { get { return server; } }
		public IAccessUser CurrentUser { get { return AppletHost.CurrentUser; } }
		public ComponentList CompList { get { return Instance.Comps; } }
		public ViewContext VContext { get { return Context.VContext; } }
		public Controls.Page Page { get { return Context.Page; } }
		public string PagePath { get { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'); } }
		public ControlPreferenceService PreferenceService { get { return new ControlPreferenceService(); } }
		protected virtual string PageUrl { get { return null; } }

		public virtual Result InitView() { return SetViewPage(PageUrl); }
		protected virtual Result InitialLoad() { return Result.Success; }
		protected virtual Result InitialLoad(string id) { return Result.Success; }
		public virtual Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			return Result.Success;
		}
		protected virtual Result SetDefaultValues() { return Result.Success; }
		protected virtual Result RetrieveStateSettings() { return Result.Success; }
		protected virtual void SaveStateSettings(bool final) { }
		protected virtual void CleanUpStateSettings() { }

		internal Result CallSetDefaultValues() { return SetDefaultValues(); }
		internal Result CallRetrieveStateSettings() { return RetrieveStateSettings(); }
		internal void CallSaveStateSettings(bool final) { SaveStateSettings(final); }
		internal void CallCleanUpStateSettings() { CleanUpStateSettings(); }
		internal Result CallInitialLoad() { return InitialLoad(); }
		internal Result CallInitialLoad(string id) { return InitialLoad(id); }

		public Result SetViewPage(string url)
		{
			Instance.View = url;
			AppletHost.Show(Instance);
			return Result.Success;
		}

		public Result OpenWindow(string url, int width, int height) { return SetViewPage(url); }

		public void CloseView() { AppletHost.Close(this, new object[0], true); }
		public void ReturnToHomePage() { AppletHost.Home(this); }

		public void CallChildApplet(string name) { CallChildApplet(name, null); }
		public Result CallChildApplet(string name, EventDelegate callback, params object[] args)
		{
			return CallChildApplet(name, callback != null ? callback.Method.Name : null, args);
		}
		internal Result CallChildApplet(string name, string callback, object[] args)
		{
			return AppletHost.Open(name, Instance, callback, args, Page);
		}
		public Result OpenApplet(string name, params object[] args) { return AppletHost.Open(name, null, null, args, Page); }

		public object GetStateValue(string key) { return Instance.State[key]; }
		public T GetStateValue<T>(string key) { object v = Instance.State[key]; return v is T ? (T)v : default(T); }
		public void SaveStateValue(string key, object value) { Instance.State[key] = value; }
		public void ClearStateValue(string key) { Instance.State.Remove(key); }

		/// <summary>A control of this applet's page, when that page is the one being processed.</summary>
		public System.Web.UI.Control FindControl(string id)
		{
			return Page != null && Page.Instance == Instance ? Controls.Page.Find(Page, id) : null;
		}
		public T FindControl<T>(string id) where T : System.Web.UI.Control { return FindControl(id) as T; }

		public object GetControlValue(string key)
		{
			object v;
			return key != null && Instance.Values.TryGetValue(key, out v) ? v : null;
		}
		public T GetControlValueContaining<T>(string id)
		{
			foreach (var kv in Instance.Values)
				if (kv.Key.Contains(id) && kv.Value is T) return (T)kv.Value;
			return default(T);
		}
		public T GetControlValContaining<T>(string id) { return GetControlValueContaining<T>(id); }

		public Result SetControlValue(string key, object value)
		{
			Instance.Values[key] = value;
			return Result.Success;
		}
		public void SetControlAttribute(string key, string attribute, string value)
		{
			Instance.PropsOf(key)[attribute.ToLowerInvariant() == "enabled" ? "Enabled" : attribute] = bool.Parse(value);
		}
		public Result EnableControl(string key, bool enable)
		{
			Instance.PropsOf(key)["Enabled"] = enable;
			return Result.Success;
		}
		public Result SetValidationMessage(string key, string message)
		{
			Instance.Validation[key] = message;
			return Result.Success;
		}
		/// <summary>Checks the controls marked Required: each empty one gets a message.</summary>
		public bool ValidatePageControls()
		{
			bool ok = true;
			foreach (var c in Controls.Page.All<EditBox>(Page))
				if (c.Required && c.Visible && c.Enabled && string.IsNullOrEmpty(GetControlValue(c.Key) as string ?? Convert.ToString(GetControlValue(c.Key))))
				{
					Instance.Validation[c.Key] = "A value is required.";
					ok = false;
				}
			return ok;
		}

		public object NewComponent(string typeName) { return AppletHost.CreateObject(typeName); }
		public object NewComponent(string typeName, IAccessUser user) { return AppletHost.CreateObject(typeName); }
		public T NewComponent<T>() { return (T)AppletHost.CreateImplementation(typeof(T)); }

		public void OpenMessageBox(string text) { Instance.Messages.Add(text); }
		public void OpenErrorBox(Result result) { Instance.Messages.Add("Error: " + result.Description); }

		/// <summary>The key of a control, with the prefix of the swapped-in user control that holds it.</summary>
		public string GetDecoratedName(string id)
		{
			if (Instance.Values.ContainsKey(id) || Instance.Swaps.ContainsKey(id)) return id;
			foreach (var swap in Instance.Swaps.Keys)
				if (Instance.Values.ContainsKey(swap + "_" + id)) return swap + "_" + id;
			var c = FindControl(id);
			return c != null ? c.ClientID : id;
		}

		/// <summary>Loads a user control into a container; it gets InitialLoad(string) on its first display.</summary>
		public Result SwapView(string containerId, string url)
		{
			Instance.Swaps[containerId] = url;
			Instance.LoadedSwaps.Remove(containerId);
			if (Page != null && Page.Instance == Instance) Page.LoadSwaps();
			return Result.Success;
		}

		public string LoadLocalString(string key) { return Welririx.Core.ServerApplication.Strings.LoadLocalString(key, this); }
		public string LoadLocalString(string key, Type owner) { return Welririx.Core.ServerApplication.Strings.LoadLocalString(key, owner); }
		public void LoadLocalString(ref string text, string key) { Welririx.Core.ServerApplication.Strings.LoadLocalString(ref text, this, key); }
	}

	public class ChildVisualApplet : VisualApplet
	{
		public Result OpenModalWindow(string url, Unit width, Unit height, string title)
		{
			Instance.Title = title;
			return SetViewPage(url);
		}
		public Result CloseModalView(params object[] results)
		{
			AppletHost.Close(this, results, results != null && results.Length > 0);
			return Result.Success;
		}
		/// <summary>Closes and calls the parent's delegate with the results (the flag is not one of them), even with none.</summary>
		public void CloseModalView(bool final, params object[] results) { AppletHost.Close(this, results ?? new object[0], true); }
		public virtual Result DefaultSelectRule() { return CloseModalView(); }
	}

	/// <summary>A record viewer: one component shown by key; Next and Previous move to the neighbouring keys of its table.</summary>
	public class InfoViewerApplet : VisualApplet
	{
		public Result InitInfoViewer(string key, string componentId)
		{
			SaveStateValue("InfoViewer.Id", componentId);
			SaveStateValue("InfoViewer.Key", key);
			return Result.Success;
		}

		/// <summary>The viewed component is the view's main component.</summary>
		public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			BusObjColl.Add(new BusObjPageItem(null, GetType().FullName, (string)GetStateValue("InfoViewer.Id")));
			return Result.Success;
		}

		/// <summary>The neighbouring key after (or before) the one shown, or null at the end.</summary>
		internal object Neighbour(bool next)
		{
			var c = (Welririx.Core.Business.Component)CompList.GetByID((string)GetStateValue("InfoViewer.Id"));
			return c.Neighbour(Converter.CastToInt(GetStateValue("InfoViewer.Key")), next);
		}

		Result Move(object value)
		{
			var c = (Welririx.Core.Business.Component)CompList.GetByID((string)GetStateValue("InfoViewer.Id"));
			c.KeyValue = Converter.CastToInt(value);
			SaveStateValue("InfoViewer.Key", value.ToString());
			return c.LoadByKey();
		}
		public virtual Result InfoNextButtonClicked(object value, bool windowClosed) { return Move(value); }
		public virtual Result InfoPreviousButtonClicked(object value, bool windowClosed) { return Move(value); }
	}
}
