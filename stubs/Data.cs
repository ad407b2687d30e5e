// Stand-in for the application framework's data layer: the per-user provider on SQLite with its
// transaction, and criteria (common ids) turned into a parameterised WHERE clause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
	/// <summary>The current user's connection to the database, shared by the user's components in a request.</summary>
	public class Provider
	{
		[ThreadStatic] static Dictionary<string, Provider> threadProviders;
		SqliteConnection connection;
		SqliteTransaction transaction;
		int depth;

		/// <summary>The provider of the named user for the current request.</summary>
		public static Provider Get(string userName)
		{
			IDictionary items = HttpContext.Current != null ? HttpContext.Current.Items : null;
			string key = "Provider:" + (userName ?? "");
			if (items != null)
			{
				var p = items[key] as Provider;
				if (p == null) items[key] = p = new Provider();
				return p;
			}
			if (threadProviders == null) threadProviders = new Dictionary<string, Provider>();
			Provider q;
			if (!threadProviders.TryGetValue(key, out q)) threadProviders[key] = q = new Provider();
			return q;
		}

		/// <summary>Closes every provider of the current request or thread, rolling back what is left open.</summary>
		public static void CloseAll()
		{
			IEnumerable<Provider> all = HttpContext.Current != null
				? HttpContext.Current.Items.Values.OfType<Provider>().ToList()
				: (IEnumerable<Provider>)(threadProviders != null ? threadProviders.Values.ToList() : new List<Provider>());
			foreach (var p in all) p.Close();
			if (threadProviders != null) threadProviders.Clear();
		}

		public static string DatabasePath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["Database"] ?? "~/App_Data/AccessControl.db";
				if (path.StartsWith("~/"))
					path = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, path.Substring(2));
				return path;
			}
		}

		SqliteConnection Connection
		{
			get
			{
				if (connection == null)
				{
					string path = DatabasePath;
					bool create = !File.Exists(path);
					connection = new SqliteConnection("Data Source=" + path);
					connection.Open();
					if (create) CreateDatabase(connection, Path.GetDirectoryName(path));
					using (var c = connection.CreateCommand()) { c.CommandText = "PRAGMA foreign_keys = ON"; c.ExecuteNonQuery(); }
				}
				return connection;
			}
		}

		/// <summary>Creates the schema and first rows: the framework's tables, the *.sql files beside the database in name order, then the replaced modules' tables.</summary>
		static void CreateDatabase(SqliteConnection conn, string folder)
		{
			var asm = typeof(Provider).Assembly;
			var scripts = new List<string> { Resource(asm, "Framework.sql") };
			scripts.AddRange(Directory.GetFiles(folder, "*.sql").OrderBy(f => f, StringComparer.Ordinal).Select(File.ReadAllText));
			scripts.AddRange(asm.GetManifestResourceNames().Where(n => n.EndsWith(".sql") && n != "Framework.sql").OrderBy(n => n).Select(n => Resource(asm, n)));
			foreach (var sql in scripts)
				using (var c = conn.CreateCommand()) { c.CommandText = sql; c.ExecuteNonQuery(); }
		}

		static string Resource(System.Reflection.Assembly asm, string name)
		{
			using (var r = new StreamReader(asm.GetManifestResourceStream(name))) return r.ReadToEnd();
		}

		void Close()
		{
			if (transaction != null) { transaction.Rollback(); transaction = null; depth = 0; }
			if (connection != null) { connection.Dispose(); connection = null; }
		}

		public Result BeginTransaction()
		{
			if (depth++ == 0) transaction = Connection.BeginTransaction();
			return Result.Success;
		}

		public Result Commit()
		{
			if (depth > 0 && --depth == 0) { transaction.Commit(); transaction = null; }
			return Result.Success;
		}

		public Result Rollback()
		{
			if (transaction != null) transaction.Rollback();
			transaction = null;
			depth = 0;
			return Result.Success;
		}

		SqliteCommand Command(string sql, IList<object> args)
		{
			var c = Connection.CreateCommand();
			c.Transaction = transaction;
			c.CommandText = sql;
			for (int i = 0; i < args.Count; i++)
				c.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
			return c;
		}

		internal static object ToDb(object v)
		{
			if (v == null) return DBNull.Value;
			if (v is bool) return (bool)v ? "Y" : "N";
			if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss");
			return v;
		}

		/// <summary>Rows of a query whose values are the parameters @p0, @p1...</summary>
		public DataTable Query(string sql, params object[] args)
		{
			using (var c = Command(sql, args))
			using (var r = c.ExecuteReader())
			{
				var t = new DataTable();
				t.Load(r);
				return t;
			}
		}

		public int Execute(string sql, params object[] args)
		{
			using (var c = Command(sql, args)) return c.ExecuteNonQuery();
		}

		public object Scalar(string sql, params object[] args)
		{
			using (var c = Command(sql, args)) return c.ExecuteScalar();
		}

		public long LastInsertId { get { return Convert.ToInt64(Scalar("SELECT last_insert_rowid()")); } }

		/// <summary>A reference property of an entity: its column, and the entity and column it points at.</summary>
		internal DataRow Reference(string entity, string property)
		{
			var t = Query("SELECT * FROM DataReferences WHERE Entity = @p0 AND Property = @p1", entity, property);
			return t.Rows.Count > 0 ? t.Rows[0] : null;
		}

		internal DataRow ReferenceTo(string entity, string target)
		{
			var t = Query("SELECT * FROM DataReferences WHERE Entity = @p0 AND Target = @p1", entity, target);
			return t.Rows.Count > 0 ? t.Rows[0] : null;
		}
	}

	public enum ComparisonOperator { Equals, Equal, NotContainedIn, EIN, NCN, LE, GE, Greater, IsNull }

	public enum Concatinator { OR, AND, And, None }

	/// <summary>Anything a DBOperativeCollection holds.</summary>
	public abstract class DBOperative
	{
		internal abstract string ToSql(Provider p, string entity, List<object> args);
		internal virtual Concatinator Joiner { get { return Concatinator.AND; } }
	}

	public class DBOperativeCollection : IEnumerable
	{
		readonly List<DBOperative> items = new List<DBOperative>();
		public void Add(DBOperative op) { items.Add(op); }
		public int Count { get { return items.Count; } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }

		/// <summary>The criteria as one SQL condition on the entity's table ("1=1" when empty).</summary>
		public string ToSql(Provider p, string entity, List<object> args) { return ToSql(p, entity, args, Concatinator.AND); }

		internal string ToSql(Provider p, string entity, List<object> args, Concatinator inner)
		{
			var sb = new StringBuilder();
			foreach (var op in items)
			{
				string sql = op.ToSql(p, entity, args);
				if (sb.Length > 0)
					sb.Append(IsOr(op is IDOpNestCollection ? op.Joiner : inner) ? " OR " : " AND ");
				sb.Append(sql);
			}
			return sb.Length == 0 ? "1=1" : "(" + sb + ")";
		}

		internal static bool IsOr(Concatinator c) { return c == Concatinator.OR; }
	}

	/// <summary>A criterion (or a column, in a sub-query's select) named by module and common id "Entity.Ref.Field".</summary>
	public class IDOperativeByCommonID : DBOperative
	{
		readonly string commonId;
		readonly ComparisonOperator op;
		readonly object value;

		public IDOperativeByCommonID(string module, string commonId) : this(module, commonId, ComparisonOperator.Equals, null) { }
		public IDOperativeByCommonID(string module, string commonId, object value) : this(module, commonId, ComparisonOperator.Equals, value) { }
		public IDOperativeByCommonID(string module, string commonId, ComparisonOperator op, object value)
		{
			this.commonId = commonId;
			this.op = op;
			this.value = value;
		}

		/// <summary>The column the path ends in, where every step but the last is a reference kept as a key in the table.</summary>
		internal string Column(Provider p, out string entity)
		{
			var parts = commonId.Split('.');
			entity = parts[0];
			if (parts.Length == 2) return parts[1];
			var r = p.Reference(entity, parts[1]);
			if (r == null || parts.Length != 3 || (string)r["TargetCol"] != parts[2])
				throw new InvalidOperationException("Unknown column " + commonId);
			return (string)r["Col"];
		}

		internal override string ToSql(Provider p, string entity, List<object> args)
		{
			var parts = commonId.Split('.').ToList();
			if (parts[0] != entity)
			{
				// criterion on a referenced entity: reach it through the reference pointing at it
				var r = p.ReferenceTo(entity, parts[0]);
				if (r == null) throw new InvalidOperationException("No path from " + entity + " to " + commonId);
				parts.Insert(0, entity);
				parts[1] = (string)r["Property"];
			}
			provider = p;
			return Condition(p, parts, 0, args);
		}
		Provider provider;

		string Condition(Provider p, List<string> parts, int at, List<object> args)
		{
			string entity = parts[at];
			if (at + 2 == parts.Count) return Compare(Q(entity) + "." + Q(parts[at + 1]), args);
			var r = p.Reference(entity, parts[at + 1]);
			if (r == null) throw new InvalidOperationException("Unknown reference " + entity + "." + parts[at + 1]);
			string target = (string)r["Target"], targetCol = (string)r["TargetCol"];
			if (at + 3 == parts.Count && parts[at + 2] == targetCol)
				return Compare(Q(entity) + "." + Q((string)r["Col"]), args);
			parts[at + 1] = target;
			return Q(entity) + "." + Q((string)r["Col"]) + " IN (SELECT " + Q(target) + "." + Q(targetCol) + " FROM " + Q(target)
				+ " WHERE " + Condition(p, parts, at + 1, args) + ")";
		}

		string Param(object v, List<object> args)
		{
			args.Add(v);
			return "@p" + (args.Count - 1);
		}

		string Compare(string col, List<object> args)
		{
			switch (op)
			{
				case ComparisonOperator.IsNull: return col + " IS NULL";
				case ComparisonOperator.NCN:
					return "null".Equals(value) ? "(" + col + " IS NULL OR " + col + " = '')" : col + " = " + Param(value, args);
				case ComparisonOperator.LE: return col + " <= " + Param(value, args);
				case ComparisonOperator.GE: return col + " >= " + Param(value, args);
				case ComparisonOperator.Greater: return col + " > " + Param(value, args);
				case ComparisonOperator.EIN:
					var list = ((IEnumerable)value).Cast<object>().Select(v => Param(v, args)).ToList();
					return list.Count == 0 ? "1=0" : col + " IN (" + string.Join(", ", list) + ")";
				case ComparisonOperator.NotContainedIn:
					return col + " NOT IN (" + ((DBSubQuery)value).ToSql(provider, args) + ")";
				default:
					return value == null ? col + " IS NULL" : col + " = " + Param(value, args);
			}
		}

		internal static string Q(string name) { return "\"" + name.Replace("\"", "") + "\""; }
	}

	/// <summary>A bracketed group of criteria: joined inside by one joiner and to the preceding criteria by the other.</summary>
	public class IDOpNestCollection : DBOperative
	{
		readonly DBOperativeCollection group;
		readonly Concatinator inner, outer;
		public IDOpNestCollection(DBOperativeCollection group, Concatinator inner, Concatinator outer)
		{
			this.group = group;
			this.inner = inner;
			this.outer = outer;
		}
		internal override Concatinator Joiner { get { return outer; } }
		internal override string ToSql(Provider p, string entity, List<object> args) { return group.ToSql(p, entity, args, inner); }
	}

	/// <summary>A sub-select: its columns and its criteria.</summary>
	public class DBSubQuery
	{
		readonly List<IDOperativeByCommonID> select = new List<IDOperativeByCommonID>();
		readonly DBOperativeCollection where = new DBOperativeCollection();
		public void AddSelect(IDOperativeByCommonID column) { select.Add(column); }
		public void AddWhere(IDOperativeByCommonID criterion) { where.Add(criterion); }

		internal string ToSql(Provider p, List<object> args)
		{
			string entity = null;
			var cols = select.Select(s => IDOperativeByCommonID.Q(s.Column(p, out entity))).ToList();
			return "SELECT " + string.Join(", ", cols) + " FROM " + IDOperativeByCommonID.Q(entity) + " WHERE " + where.ToSql(p, entity, args);
		}
	}
}

namespace Welririx.Core.Data.Paging
{
	/// <summary>Rows handed to a grid page by page; here the whole table at once.</summary>
	public class DataTablePager
	{
		public DataTablePager(System.Data.DataTable table) { Table = table; }
		public System.Data.DataTable Table { get; private set; }
	}
}
