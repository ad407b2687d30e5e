// Stand-in for the application framework's business component: a row of the table named after
// the class, its columns mapped to the properties of the same name, and references (a property
// holding another component) to the key columns named in the table DataReferences.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
	public abstract class Component
	{
		static readonly Dictionary<Type, List<ColumnMap>> maps = new Dictionary<Type, List<ColumnMap>>();

		class ColumnMap
		{
			public string Column;
			public PropertyInfo Property;       // on this component
			public PropertyInfo TargetProperty; // on the referenced component, when Property holds one
		}

		/// <summary>The name of the key property (also its column); an integer the database assigns.</summary>
		protected abstract string KeyName { get; }
		protected virtual string Entity { get { return GetType().Name; } }

		public Provider GetProvider() { return Provider.Get(null); }
		public Result BeginTransaction() { return GetProvider().BeginTransaction(); }
		public Result BeginTransaction(string name) { return GetProvider().BeginTransaction(); }
		public Result CommitTransaction() { return GetProvider().Commit(); }
		public Result CommitTransaction(string name) { return GetProvider().Commit(); }
		public Result RollBackTransaction() { return GetProvider().Rollback(); }
		public Result RollBackTransaction(string name) { return GetProvider().Rollback(); }

		internal int KeyValue { get { return Key; } set { Key = value; } }

		/// <summary>The next greater (or previous smaller) key of the table, or null.</summary>
		internal object Neighbour(int key, bool next)
		{
			string k = IDOperativeByCommonID.Q(KeyName);
			object v = GetProvider().Scalar("SELECT " + k + " FROM " + IDOperativeByCommonID.Q(Entity) + " WHERE " + k + (next ? " > " : " < ") + "@p0 ORDER BY " + k + (next ? "" : " DESC") + " LIMIT 1", key);
			return v == null ? null : (object)Convert.ToInt32(v);
		}

		int Key
		{
			get { return (int)GetType().GetProperty(KeyName).GetValue(this, null); }
			set { GetType().GetProperty(KeyName).SetValue(this, value, null); }
		}

		List<ColumnMap> Map
		{
			get
			{
				lock (maps)
				{
					List<ColumnMap> map;
					if (maps.TryGetValue(GetType(), out map)) return map;
					map = new List<ColumnMap>();
					var p = GetProvider();
					foreach (DataRow c in p.Query("PRAGMA table_info(" + IDOperativeByCommonID.Q(Entity) + ")").Rows)
					{
						string col = (string)c["name"];
						var refs = p.Query("SELECT Property, TargetCol FROM DataReferences WHERE Entity = @p0 AND Col = @p1", Entity, col);
						if (refs.Rows.Count > 0)
						{
							var prop = GetType().GetProperty((string)refs.Rows[0][0]);
							if (prop != null)
								map.Add(new ColumnMap { Column = col, Property = prop, TargetProperty = prop.PropertyType.GetProperty((string)refs.Rows[0][1]) });
						}
						else
						{
							var prop = GetType().GetProperty(col);
							if (prop != null && prop.CanWrite) map.Add(new ColumnMap { Column = col, Property = prop });
						}
					}
					return maps[GetType()] = map;
				}
			}
		}

		object Get(ColumnMap m)
		{
			object v = m.Property.GetValue(this, null);
			if (m.TargetProperty == null || v == null) return v;
			return (m.TargetProperty.DeclaringType.IsInstanceOfType(v) ? m.TargetProperty : v.GetType().GetProperty(m.TargetProperty.Name)).GetValue(v, null);
		}

		/// <summary>Copies a row into the properties (references get the key they point at).</summary>
		protected internal void Fill(DataRow row)
		{
			foreach (var m in Map)
			{
				object v = row.Table.Columns.Contains(m.Column) ? row[m.Column] : DBNull.Value;
				if (m.TargetProperty != null)
				{
					object target = m.Property.GetValue(this, null);
					if (target != null) target.GetType().GetProperty(m.TargetProperty.Name).SetValue(target, FromDb(v, m.TargetProperty.PropertyType), null);
				}
				else m.Property.SetValue(this, FromDb(v, m.Property.PropertyType), null);
			}
		}

		static object FromDb(object v, Type t)
		{
			if (v == DBNull.Value || v == null)
				return t == typeof(string) ? null : t == typeof(DateTime) ? NullDefault.DateTimeDefault : (t.IsValueType ? Activator.CreateInstance(t) : null);
			if (t == typeof(bool)) return "Y".Equals(v) || "1".Equals(v.ToString());
			if (t == typeof(DateTime)) return Convert.ToDateTime(v);
			if (t == typeof(string)) return Convert.ToString(v);
			return Convert.ChangeType(v, t);
		}

		static bool IsSet(object v)
		{
			return v is int ? (int)v != 0 : v is string && (string)v != "";
		}

		Result LoadWhere(string where, List<object> args)
		{
			var t = GetProvider().Query("SELECT * FROM " + IDOperativeByCommonID.Q(Entity) + " WHERE " + where, args.ToArray());
			if (t.Rows.Count == 0) return Result.NoDataFound;
			Fill(t.Rows[0]);
			return Result.Success;
		}

		/// <summary>The components of a class whose rows match the criteria (at most max, when above 0).</summary>
		internal static List<Component> Find(Type type, DBOperativeCollection criteria, int max)
		{
			var p = Provider.Get(null);
			var args = new List<object>();
			string entity = type.Name;
			string sql = "SELECT * FROM " + IDOperativeByCommonID.Q(entity) + " WHERE " + (criteria ?? new DBOperativeCollection()).ToSql(p, entity, args);
			if (max > 0) sql += " LIMIT " + max;
			var found = new List<Component>();
			foreach (DataRow row in p.Query(sql, args.ToArray()).Rows)
			{
				var item = (Component)Activator.CreateInstance(type);
				item.Fill(row);
				found.Add(item);
			}
			return found;
		}

		/// <summary>Finds the row by the key, or where the key is not set, by the values set on the component.</summary>
		public virtual Result Load()
		{
			if (Key != 0) return LoadByKey();
			var args = new List<object>();
			var conds = new List<string>();
			foreach (var m in Map)
			{
				object v = Get(m);
				if (IsSet(v) && m.Column != KeyName)
				{
					args.Add(v);
					conds.Add(IDOperativeByCommonID.Q(m.Column) + " = @p" + (args.Count - 1));
				}
			}
			return conds.Count == 0 ? Result.NoDataFound : LoadWhere(string.Join(" AND ", conds), args);
		}

		public virtual Result LoadByKey()
		{
			return LoadWhere(IDOperativeByCommonID.Q(KeyName) + " = @p0", new List<object> { Key });
		}

		/// <summary>Inserts the row and sets the new key.</summary>
		public virtual Result Add()
		{
			var cols = Map.Where(m => m.Column != KeyName || Key != 0).ToList();
			GetProvider().Execute("INSERT INTO " + IDOperativeByCommonID.Q(Entity) + " (" + string.Join(", ", cols.Select(m => IDOperativeByCommonID.Q(m.Column)))
				+ ") VALUES (" + string.Join(", ", cols.Select((m, i) => "@p" + i)) + ")", cols.Select(Get).ToArray());
			if (Key == 0) Key = (int)GetProvider().LastInsertId;
			return Result.Success;
		}

		public virtual Result Update()
		{
			var cols = Map.Where(m => m.Column != KeyName).ToList();
			var args = cols.Select(Get).ToList();
			args.Add(Key);
			GetProvider().Execute("UPDATE " + IDOperativeByCommonID.Q(Entity) + " SET " + string.Join(", ", cols.Select((m, i) => IDOperativeByCommonID.Q(m.Column) + " = @p" + i))
				+ " WHERE " + IDOperativeByCommonID.Q(KeyName) + " = @p" + cols.Count, args.ToArray());
			return Result.Success;
		}

		public virtual Result Delete()
		{
			GetProvider().Execute("DELETE FROM " + IDOperativeByCommonID.Q(Entity) + " WHERE " + IDOperativeByCommonID.Q(KeyName) + " = @p0", Key);
			return Result.Success;
		}
	}

	/// <summary>A list of components of one class, loaded by criteria.</summary>
	public abstract class ComponentCollection<T> : IEnumerable where T : Component, new()
	{
		readonly List<object> items = new List<object>();
		public int MaxCollectionRecords { get; set; }

		public Provider GetProvider() { return Provider.Get(null); }
		public int Count { get { return items.Count; } }
		public object this[int index] { get { return items[index]; } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
		public void Add(object item) { items.Add(item); }
		public void Clear() { items.Clear(); }
		public Result BeginTransaction() { return GetProvider().BeginTransaction(); }
		public Result CommitTransaction() { return GetProvider().Commit(); }
		public Result RollBackTransaction() { return GetProvider().Rollback(); }

		/// <summary>Replaces the items with the rows matching the criteria; NoDataFound when none.</summary>
		public Result Load(DBOperativeCollection criteria)
		{
			items.Clear();
			items.AddRange(Component.Find(typeof(T), criteria, MaxCollectionRecords));
			return items.Count == 0 ? Result.NoDataFound : Result.Success;
		}
	}
}

namespace Welririx.Core.Business
{
	/// <summary>Client command: shows a validation message beside a control.</summary>
	public class CmdSetValidationMsg : Welririx.UI.Web.Controls.PageCommand
	{
		readonly string control, message;
		public CmdSetValidationMsg(string control, string message) { this.control = control; this.message = message; }
		internal override void Apply(Welririx.UI.Web.AppletInstance inst) { inst.Validation[control] = message; }
	}
}
