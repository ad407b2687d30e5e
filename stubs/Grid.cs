// Stand-in for the application framework's grid: the Grid control of the markup and its
// GridState (columns, rows from a DataTable or a bound collection, selection, delete, zoom).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	[ParseChildren(false)]
	public class GridColumn : Control
	{
		public GridColumn() { }
		public GridColumn(string id, string title, string format) { ID = id; DisplayName = title; }
		public string DisplayName { get; set; }
		public bool HideAlways { get; set; }
		public int Width { get; set; }
		public string Bind { get; set; }
		public string Zoom { get; set; }
		public string ZoomColumn { get; set; }
		public string ZoomDelegate { get; set; }
		protected override void Render(HtmlTextWriter w) { }
	}

	/// <summary>A stored column order (no preferences are stored here).</summary>
	public class ColumnPrefs { }

	public class GridPreferences
	{
		public ColumnPrefs ColumnPreference { get; set; }
	}

	public class GridColumnCollection : IEnumerable
	{
		readonly List<GridColumn> columns = new List<GridColumn>();
		public void Add(GridColumn column) { columns.RemoveAll(c => c.ID == column.ID); columns.Add(column); }
		public void ReorderColumns(ColumnPrefs prefs) { }
		public IEnumerator GetEnumerator() { return columns.GetEnumerator(); }
		internal void Clear() { columns.Clear(); }
		internal GridColumn this[string id] { get { return columns.FirstOrDefault(c => c.ID == id); } }
		internal int Count { get { return columns.Count; } }
	}

	/// <summary>The model of one grid: what the Grid control shows at first load and what a post hands the applet.</summary>
	public class GridState
	{
		public class GridCell { public object Value { get; internal set; } }
		public class GridRow
		{
			internal string Key;
			public List<GridCell> Cells { get; internal set; }
		}

		internal AppletInstance Owner;
		internal DataTable Data;
		internal bool Bound;
		internal string SortId, KeyId;
		internal List<string> Selected = new List<string>();
		/// <summary>Rows whose delete went through; hidden until new data comes.</summary>
		internal HashSet<string> Removed = new HashSet<string>();
		readonly GridColumnCollection columns = new GridColumnCollection();

		internal static GridState Of(AppletInstance inst, string key)
		{
			object v;
			if (inst.Values.TryGetValue(key, out v)) return v as GridState;
			return inst.Values.Where(kv => kv.Key.EndsWith(key)).Select(kv => kv.Value).OfType<GridState>().FirstOrDefault();
		}

		public string Bind { get; set; }
		public object DataSource { get; set; }
		public GridColumnCollection Columns { get { return columns; } }
		public bool SortAscending { get; set; }
		public bool CanAdd { get; set; }
		public bool CanDelete { get; set; }
		public bool CanEdit { get; set; }
		public object SelectedKey { get; internal set; }
		public IList DeletedKeys { get; internal set; }

		public GridState() { Bind = ""; SortAscending = true; CanEdit = true; CanAdd = true; }

		public void ClearData() { Data = null; Bound = false; Removed.Clear(); }
		public void ClearColumns() { columns.Clear(); }
		public void AddColumn(GridColumn column) { columns.Add(column); }
		public void Sort(GridColumn column) { SortId = column.ID; }
		public void SetKeyColumn(GridColumn column) { KeyId = column.ID; }
		public void AddData(DataTable table) { Data = table; Bound = false; Selected.Clear(); Removed.Clear(); }
		public Result AddData(DataTablePager pager) { AddData(pager.Table); return Result.Success; }
		public Result Refresh(bool reload) { Bound = true; Data = null; return Result.Success; }

		public IEnumerable<GridRow> SelectedRows { get { return Rows.Where(r => Selected.Contains(r.Key)); } }

		/// <summary>The rows: the DataTable's (cells in its column order), or the bound collection's through the columns' Bind paths.</summary>
		internal List<GridRow> Rows
		{
			get
			{
				var rows = new List<GridRow>();
				if (Data != null)
				{
					int key = KeyId != null && Data.Columns.Contains(KeyId) ? Data.Columns.IndexOf(KeyId) : 0;
					foreach (DataRow r in Data.Rows)
						rows.Add(new GridRow { Key = Convert.ToString(r[key]), Cells = r.ItemArray.Select(v => new GridCell { Value = v == DBNull.Value ? null : v }).ToList() });
				}
				else if (Bound && !string.IsNullOrEmpty(Bind) && Owner != null && Owner.Comps.GetByID(Bind) is IEnumerable)
				{
					var cols = columns.Cast<GridColumn>().ToList();
					int key = Math.Max(0, cols.FindIndex(c => c.ID == KeyId));
					foreach (object item in (IEnumerable)Owner.Comps.GetByID(Bind))
					{
						var cells = cols.Select(c => new GridCell { Value = AppletCycle.Read(item, c.Bind) }).ToList();
						rows.Add(new GridRow { Key = Convert.ToString(cells.Count > key ? cells[key].Value : null), Cells = cells });
					}
				}
				rows.RemoveAll(r => Removed.Contains(r.Key));
				return rows;
			}
		}

		internal object Cell(GridRow row, string columnId)
		{
			if (Data != null) return Data.Columns.Contains(columnId) ? row.Cells[Data.Columns.IndexOf(columnId)].Value : null;
			var cols = columns.Cast<GridColumn>().ToList();
			int i = cols.FindIndex(c => c.ID == columnId);
			return i >= 0 ? row.Cells[i].Value : null;
		}
	}

	/// <summary>The grid control of the markup; its columns may be written in the markup too.</summary>
	[ParseChildren(false)]
	public class Grid : FrameworkControl
	{
		/// <summary>The applet method the row delete button runs (markup).</summary>
		public string DeleteHandler { get; set; }
		/// <summary>Rows carry a check box for choosing them (markup).</summary>
		public bool Selectable { get; set; }

		internal GridState State
		{
			get
			{
				var s = Value as GridState;
				if (s == null && Inst != null)
				{
					Value = s = new GridState { Owner = Inst, Bind = Bind ?? "", Bound = !string.IsNullOrEmpty(Bind), CanDelete = DeleteHandler != null };
					foreach (var c in Controls.OfType<GridColumn>())
						s.AddColumn(new GridColumn(c.ID, c.DisplayName, null) { HideAlways = c.HideAlways, Bind = c.Bind, Zoom = c.Zoom, ZoomColumn = c.ZoomColumn, ZoomDelegate = c.ZoomDelegate });
				}
				if (s != null) s.Owner = Inst;
				return s;
			}
		}

		protected override void OnInit(EventArgs e) { base.OnInit(e); var s = State; }

		public bool CanAdd { set { State.CanAdd = value; } }
		public bool CanDelete { set { State.CanDelete = value; } }
		public bool CanEdit { set { State.CanEdit = value; } }
		public GridColumnCollection Columns { get { return State.Columns; } }
		public string SortColumn { set { State.SortId = value; } }
		public string KeyColumn { set { State.KeyId = value; } }
		public void AddData(DataTable table) { State.AddData(table); }

		internal override void ReadPost(NameValueCollection form)
		{
			var s = State;
			s.DeletedKeys = null;
			if (form[Key + "$shown"] != null) s.Selected = (form.GetValues(Key + "$sel") ?? new string[0]).ToList();
		}

		protected override void Render(HtmlTextWriter w)
		{
			var s = State;
			var cols = s.Columns.Cast<GridColumn>().Where(c => !c.HideAlways).ToList();
			var rows = s.Rows;
			if (s.SortId != null)
				rows = (s.SortAscending ? rows.OrderBy(r => Convert.ToString(s.Cell(r, s.SortId))) : rows.OrderByDescending(r => Convert.ToString(s.Cell(r, s.SortId)))).ToList();
			bool delete = s.CanDelete && DeleteHandler != null && s.CanEdit;
			w.Write("<table class=\"grid\" id=\"" + Key + "\"><thead><tr>" + (Selectable ? "<th></th>" : ""));
			foreach (var c in cols) w.Write("<th>" + H(c.DisplayName) + "</th>");
			w.Write((delete ? "<th></th>" : "") + "</tr></thead><tbody>");
			foreach (var r in rows)
			{
				w.Write("<tr>");
				if (Selectable)
					w.Write("<td><input type=\"checkbox\" name=\"" + Key + "$sel\" value=\"" + H(r.Key) + "\"" + (s.Selected.Contains(r.Key) ? " checked" : "") + " /></td>");
				foreach (var c in cols)
				{
					object v = s.Cell(r, c.ID);
					if (c.Zoom != null)
						w.Write("<td><button type=\"submit\" class=\"link\" name=\"__ev\" value=\"" + H(Key + "|zoom|" + r.Key + "|" + c.ID) + "\">" + H(v) + "</button></td>");
					else w.Write("<td>" + H(v) + "</td>");
				}
				if (delete)
					w.Write("<td><button type=\"submit\" name=\"__ev\" value=\"" + H(Key + "|delete|" + r.Key) + "\">Delete</button></td>");
				w.Write("</tr>");
			}
			w.Write("</tbody></table>" + (Selectable ? "<input type=\"hidden\" name=\"" + Key + "$shown\" value=\"1\" />" : ""));
			RenderValidation(w);
		}
	}
}
