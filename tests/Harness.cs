/*
 * Drives the web application end to end without a real server. Site copies the src folder to a
 * temporary directory, sets FiltersEnabled in its Web.config and starts an ASP.NET application
 * host there, keeping one host per setting for the whole run. Host lives inside that application's
 * domain and is reached by remoting: it deletes the database between tests, runs SQL and pushes
 * requests through HttpRuntime with a SimpleWorkerRequest subclass. Browser stays on the test side
 * and keeps the cookie, the current URL and HTML, and the field changes pending for the next post,
 * which a page load discards. Its readers pull trees, grids, messages and validation texts out of
 * the HTML with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccessControl.Tests
{
	/// <summary>A copy of the web root (src/) hosted in-process through ASP.NET's hosting API, on a fresh database per test.</summary>
	public sealed class Site
	{
		/// <summary>
		/// Shared by every Site and keyed by the FiltersEnabled value, so each configuration is
		/// copied and started at most once per run. Test parallelization is disabled for the
		/// assembly, so this plain Dictionary is not written from two tests at once.
		/// </summary>
		static readonly Dictionary<bool, Host> hosts = new Dictionary<bool, Host>();
		readonly Host host;

		public Site(bool filtersEnabled = false)
		{
			if (!hosts.TryGetValue(filtersEnabled, out host))
				hosts[filtersEnabled] = host = Start(filtersEnabled);
			// Runs on reused hosts as well as new ones, so every test begins without the previous
			// test's database.
			host.Reset();
		}

		static Host Start(bool filtersEnabled)
		{
			// The src folder is found four directories above the test output folder; moving the
			// build output changes where this points.
			string src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src"));
			// A new GUID-named folder for each start, so the two hosts never share copied files.
			string dir = Path.Combine(Path.GetTempPath(), "accesscontrol-tests-" + Guid.NewGuid().ToString("N"));
			foreach (var f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
			{
				string rel = f.Substring(src.Length + 1);
				// Skips relative paths starting with obj, files ending in .db and C# sources.
				if (rel.StartsWith("obj") || rel.EndsWith(".db") || rel.EndsWith(".cs")) continue;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, rel)));
				File.Copy(f, Path.Combine(dir, rel));
			}
			// Overwrites any copied test assembly in the site's bin folder; CreateApplicationHost
			// loads the Host type inside the new domain, which resolves assemblies from the
			// application's bin.
			File.Copy(typeof(Host).Assembly.Location, Path.Combine(dir, "bin", Path.GetFileName(typeof(Host).Assembly.Location)), true);
			string config = Path.Combine(dir, "Web.config");
			// A plain text replace: it only changes anything if Web.config holds the
			// FiltersEnabled key written exactly with value "false"; otherwise the file keeps its
			// own value.
			File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"FiltersEnabled\" value=\"false\"", "key=\"FiltersEnabled\" value=\"" + filtersEnabled.ToString().ToLower() + "\""));
			// Returns a remoting proxy to a Host created in the new application domain, rooted at
			// the copy with virtual path /.
			return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
		}

		/// <summary>Runs SQL on the site's database (made from the schema on first use).</summary>
		public void Sql(string sql) { host.Exec(sql); }
		/// <summary>
		/// Host.Scalar already converts the result to a string, so the cast only unwraps the object
		/// returned across the domain boundary.
		/// </summary>
		public string Scalar(string sql) { return (string)host.Scalar(sql); }
		/// <summary>
		/// Each Browser keeps its own cookie, so two browsers on one Site act as separate sessions.
		/// </summary>
		public Browser Browser() { return new Browser(host); }

		/// <summary>A browser on the home page's applet (its class name), signed in as the user when one is given.</summary>
		public Browser Open(string applet, string user = null)
		{
			var b = Browser();
			// Signs in through the home page's UserName box and Switch button; with no user the
			// session stays whoever the site gives by default, which these tests see as admin.
			if (user != null) b.Open("/Default.aspx").Set("UserName", user).Click("Switch");
			// The applet name is appended to a fixed namespace, e.g. "ChangePasswordApplet"
			// requests /Default.aspx?open=Welririx.Core.AccessControl.ChangePasswordApplet.
			return b.Open("/Default.aspx?open=Welririx.Core.AccessControl." + applet);
		}
	}

	/// <summary>Runs inside the hosted application's domain.</summary>
	public class Host : MarshalByRefObject
	{
		/// <summary>
		/// Null gives the remoted object an unlimited lease, so the proxy cached in the static
		/// dictionary does not expire between tests.
		/// </summary>
		public override object InitializeLifetimeService() { return null; }

		public void Reset()
		{
			// Connections are closed first so none holds the database file while it is deleted.
			Welririx.Core.Data.Provider.CloseAll();
			File.Delete(Welririx.Core.Data.Provider.DatabasePath);
		}

		public void Exec(string sql)
		{
			// Opens a provider, runs the SQL and closes everything even when the SQL fails, so no
			// connection stays open into the next request or Reset.
			try { Welririx.Core.Data.Provider.Get(null).Execute(sql); }
			finally { Welririx.Core.Data.Provider.CloseAll(); }
		}

		public object Scalar(string sql)
		{
			// Convert.ToString turns a null or DBNull result into an empty string, which is why
			// tests compare NULL columns with "".
			try { return Convert.ToString(Welririx.Core.Data.Provider.Get(null).Scalar(sql)); }
			finally { Welririx.Core.Data.Provider.CloseAll(); }
		}

		public string[] Request(string method, string path, string query, string body, string cookie)
		{
			var output = new StringWriter();
			var wr = new Worker(method, path.TrimStart('/'), query, body, cookie, output);
			HttpRuntime.ProcessRequest(wr);
			// The request may end asynchronously, so this waits for EndOfRequest to signal Done;
			// after 60 seconds it goes on with whatever was captured, without failing.
			wr.Done.WaitOne(TimeSpan.FromSeconds(60));
			// In order: status, Location, the first name=value of Set-Cookie and the body;
			// Browser.Go reads them by these indexes. Plain strings cross the domain boundary by
			// value.
			return new[] { wr.Status.ToString(), wr.Location, wr.Cookie, output.ToString() };
		}

		/// <summary>
		/// Fakes the HTTP request and records only the response parts the Browser needs; Status
		/// stays 200 unless the runtime sends one.
		/// </summary>
		class Worker : SimpleWorkerRequest
		{
			readonly string method, body, cookie;
			public int Status = 200;
			public string Location, Cookie;
			public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

			public Worker(string method, string page, string query, string body, string cookie, TextWriter output) : base(page, query, output)
			{
				this.method = method;
				this.body = body;
				this.cookie = cookie;
			}
			public override string GetHttpVerbName() { return method; }
			public override string GetKnownRequestHeader(int index)
			{
				// A posted body is always declared URL-encoded form data, as Browser.Press builds
				// it; the length counts UTF-8 bytes, so "é" counts 2.
				if (index == HeaderContentType && body != null) return "application/x-www-form-urlencoded";
				if (index == HeaderContentLength && body != null) return Encoding.UTF8.GetByteCount(body).ToString();
				if (index == HeaderCookie) return cookie;
				return base.GetKnownRequestHeader(index);
			}
			/// <summary>
			/// The whole body is handed over at once and declared complete, so ASP.NET does not ask
			/// to read more.
			/// </summary>
			public override byte[] GetPreloadedEntityBody() { return body != null ? Encoding.UTF8.GetBytes(body) : null; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
			public override void SendKnownResponseHeader(int index, string value)
			{
				if (index == HeaderLocation) Location = value;
				// Keeps only the part before the first semicolon, e.g. "ASP.NET_SessionId=abc;
				// path=/; HttpOnly" gives "ASP.NET_SessionId=abc"; if several cookies are sent the
				// last one is kept.
				if (index == HeaderSetCookie) Cookie = value.Split(';')[0];
			}
			public override void SendUnknownResponseHeader(string name, string value)
			{
				// The same headers may arrive by name instead of by index, so both routes are
				// recorded.
				if (name == "Set-Cookie") Cookie = value.Split(';')[0];
				if (name == "Location") Location = value;
			}
			/// <summary>
			/// Done is set after the base cleanup, which ends the wait in Request.
			/// </summary>
			public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
		}
	}

	/// <summary>A browser without script: follows redirects, keeps the session cookie, fills in and posts the page's form.</summary>
	public class Browser
	{
		readonly Host host;
		string cookie;
		public string Url { get; private set; }
		public string Html { get; private set; }
		/// <summary>
		/// Fields the test has set or ticked since the last page load; every value in a list is
		/// posted, so one name can carry several values, as a tree's check boxes do.
		/// </summary>
		readonly Dictionary<string, List<string>> changed = new Dictionary<string, List<string>>();

		internal Browser(Host host) { this.host = host; }

		public Browser Open(string url) { return Go("GET", url, null); }

		Browser Go(string method, string url, string body)
		{
			// Follows at most ten responses; a 302 or 303 makes the next request a GET without
			// body, and a longer chain throws below.
			for (int i = 0; i < 10; i++)
			{
				int q = url.IndexOf('?');
				var r = host.Request(method, q < 0 ? url : url.Substring(0, q), q < 0 ? "" : url.Substring(q + 1), body, cookie);
				// A response without Set-Cookie keeps the previous cookie, so the session survives
				// redirects.
				if (r[2] != null) cookie = r[2];
				if (r[0] == "302" || r[0] == "303")
				{
					url = r[1];
					method = "GET";
					body = null;
					continue;
				}
				// Any final status other than 200 fails the test, showing the body.
				Assert.True(r[0] == "200", "HTTP " + r[0] + " for " + url + ": " + r[3]);
				// Url keeps the query string, so a later Press posts back to the same address.
				Url = url;
				Html = r[3];
				// Pending changes belong to the old page and are dropped when a new page loads.
				changed.Clear();
				return this;
			}
			throw new InvalidOperationException("too many redirects");
		}

		/// <summary>Types into a text box or chooses an option (by the field's name).</summary>
		public Browser Set(string name, string value) { changed[name] = new List<string> { value }; return this; }
		/// <summary>Ticks or unticks a check box (or a tree's node check box: name$chk with the node id).</summary>
		public Browser Tick(string name, bool on, string value = "on")
		{
			// The first Tick of a name starts from the values the page already posts for it, so
			// other checked nodes stay checked. E.g. with 10_accid checked, Tick(chk, true,
			// "11_accid") gives [10_accid, 11_accid], then Tick(chk, false, "10_accid") leaves
			// [11_accid].
			var current = changed.ContainsKey(name) ? changed[name] : Fields().Where(f => f.Key == name).Select(f => f.Value).ToList();
			// Removing before adding keeps a value from appearing twice when an already ticked box
			// is ticked again.
			current.Remove(value);
			if (on) current.Add(value);
			changed[name] = current;
			return this;
		}

		static string Attr(string tag, string name)
		{
			// Requires whitespace before the name and a double-quoted value, so data-name does not
			// match name; the value is HTML-decoded.
			var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		/// <summary>The values the form would post as it stands.</summary>
		List<KeyValuePair<string, string>> Fields()
		{
			var list = new List<KeyValuePair<string, string>>();
			foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
			{
				string tag = m.Value, name = Attr(tag, "name"), type = Attr(tag, "type") ?? "text";
				// As a browser would, disabled inputs and unchecked check boxes post nothing; both
				// are plain substring tests on the tag.
				if (name == null || tag.Contains(" disabled")) continue;
				if (type == "checkbox" && !tag.Contains(" checked")) continue;
				// A checked box without a value posts "on"; any other input without one posts an
				// empty string.
				list.Add(new KeyValuePair<string, string>(name, Attr(tag, "value") ?? (type == "checkbox" ? "on" : "")));
			}
			foreach (Match m in Regex.Matches(Html, "<select[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				var sel = Regex.Match(m.Groups[1].Value, "<option[^>]*selected[^>]*>");
				// A select posts its first option marked selected, or else its first option, and
				// nothing when it has no options; its name comes from the opening select tag only.
				var opt = sel.Success ? sel : Regex.Match(m.Groups[1].Value, "<option[^>]*>");
				if (opt.Success) list.Add(new KeyValuePair<string, string>(Attr(m.Value.Substring(0, m.Value.IndexOf('>') + 1), "name"), Attr(opt.Value, "value")));
			}
			return list;
		}

		/// <summary>Clicks the submit button whose text is given (the first, or the one whose value contains valuePart).</summary>
		public Browser Click(string text, string valuePart = null)
		{
			// Compares the decoded inner text exactly and takes the first match; valuePart tells
			// apart buttons sharing a text, such as tree menu entries.
			var button = Regex.Matches(Html, "<button[^>]*>(.*?)</button>").Cast<Match>()
				.FirstOrDefault(m => HttpUtility.HtmlDecode(m.Groups[1].Value) == text && (valuePart == null || (Attr(m.Value, "value") ?? "").Contains(valuePart)));
			Assert.True(button != null, "No button " + text + " " + valuePart + " on " + Url + ": " + Html);
			// A disabled button fails the test instead of being posted.
			Assert.DoesNotContain(" disabled", button.Value);
			// Posting the button's own name and value is how the page learns which button was
			// pressed.
			return Press(Attr(button.Value, "name"), Attr(button.Value, "value"));
		}

		/// <summary>Posts the form as a press of the named button with the value.</summary>
		public Browser Press(string name, string value)
		{
			// Starts from the form as loaded, drops every field the test changed, adds all its
			// pending values, and appends the pressed button last. E.g. a page posting
			// ebPassword="" after Set("ebPassword", "x") sends ebPassword=x.
			var fields = Fields().Where(f => !changed.ContainsKey(f.Key)).ToList();
			foreach (var c in changed) fields.AddRange(c.Value.Select(v => new KeyValuePair<string, string>(c.Key, v)));
			if (name != null) fields.Add(new KeyValuePair<string, string>(name, value));
			// Keys and values are URL-encoded, so spaces become +.
			string body = string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
			return Go("POST", Url, body);
		}

		/// <summary>A tree's node action: expand, select or the node's menu entry with the given text.</summary>
		public Browser Node(string tree, string id, string action = "select") { return Press("__ev", tree + "|" + action + "|" + id); }
		/// <summary>
		/// Node posts the hidden field __ev as tree|action|id, e.g. Node("Tree2", "1002", "expand")
		/// posts __ev=Tree2|expand|1002. Menu entries are buttons whose value starts with
		/// tree|menu|id|, and the trailing bar keeps id 1 from also matching 11 or 100000.
		/// </summary>
		public Browser Menu(string tree, string id, string text) { return Click(text, tree + "|menu|" + id + "|"); }

		/// <summary>The texts of the node's children as shown.</summary>
		public List<string> Children(string id)
		{
			// The closing quote makes data-id="1" match node 1 only, not 11.
			int at = Html.IndexOf("data-id=\"" + id + "\"");
			Assert.True(at >= 0, "No node " + id);
			int depth = 0, i = Html.IndexOf("<ul", at);
			int end = Html.IndexOf("</li>", at);
			// If the node's own </li> comes before the next <ul>, that list belongs to a later
			// node, so the node shows no children.
			if (i < 0 || (end >= 0 && end < i && Html.Substring(at, end - at).IndexOf("<ul") < 0)) return new List<string>();
			var texts = new List<string>();
			// Counts nesting from that list and takes only items at depth 1, so children of an
			// expanded child are skipped; the text is the inner text of the item's button with
			// class link.
			for (int p = i; p < Html.Length;)
			{
				var m = new Regex("<ul|</ul>|<li[^>]*data-id=\"([^\"]*)\"[^>]*>.*?class=\"link\"[^>]*>([^<]*)</button>").Match(Html, p);
				if (!m.Success) break;
				if (m.Value == "<ul") depth++;
				else if (m.Value == "</ul>") { if (--depth == 0) break; }
				else if (depth == 1) texts.Add(HttpUtility.HtmlDecode(m.Groups[2].Value));
				p = m.Index + m.Length;
			}
			return texts;
		}

		/// <summary>The rows of a grid as shown, each a list of its cells' texts.</summary>
		public List<List<string>> Rows(string grid)
		{
			// The grid is found by an id ending in the given name; the first row is skipped as the
			// header row, and each cell's tags are stripped before decoding.
			var table = Regex.Match(Html, "<table class=\"grid\" id=\"[^\"]*" + grid + "\">(.*?)</table>", RegexOptions.Singleline);
			Assert.True(table.Success, "No grid " + grid);
			return Regex.Matches(table.Groups[1].Value, "<tr>(.*?)</tr>").Cast<Match>().Skip(1)
				.Select(r => Regex.Matches(r.Groups[1].Value, "<td>(.*?)</td>").Cast<Match>()
					.Select(c => HttpUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", ""))).ToList()).ToList();
		}

		public List<string> Headers(string grid)
		{
			// Unlike Rows, a missing grid gives an empty list, because a failed match has an empty
			// group.
			var table = Regex.Match(Html, "<table class=\"grid\" id=\"[^\"]*" + grid + "\"><thead><tr>(.*?)</tr>", RegexOptions.Singleline);
			return Regex.Matches(table.Groups[1].Value, "<th>(.*?)</th>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
		}

		public List<string> Messages
		{
			// Every <p> in every messages div, in page order; an empty list means no message is
			// shown.
			get { return Regex.Matches(Html, "<div class=\"messages\"[^>]*>(.*?)</div>").Cast<Match>().SelectMany(m => Regex.Matches(m.Groups[1].Value, "<p>(.*?)</p>").Cast<Match>().Select(p => HttpUtility.HtmlDecode(p.Groups[1].Value))).ToList(); }
		}

		public string Validation(string control)
		{
			// Returns the first validation span starting within 400 characters after the control's
			// id attribute, after at most one closing tag; null when none is found there.
			var m = Regex.Match(Html, "id=\"" + control + "\"[^<]*(?:</[^>]*>)?(?:(?!<span class=\"validation\")[\\s\\S]){0,400}?<span class=\"validation\"[^>]*>(.*?)</span>");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}
}
