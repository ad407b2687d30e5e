// Stand-in for the application framework's core types: Result, conversions, stored defaults,
// the URL helper and the runtime modes.
using System;
using System.Collections.Generic;

namespace Welririx.Core
{
	public enum ResultSeverity { Error }

	/// <summary>One entry of a (possibly combined) outcome.</summary>
	public class ResultEntry
	{
		public ResultEntry(int code, string description) { Code = code; Description = description; }
		public int Code { get; private set; }
		public string Description { get; private set; }
	}

	/// <summary>The outcome of every call: success, NoDataFound (a success) or a failure with code and text.</summary>
	public class Result
	{
		const int SuccessCode = 0, NoDataCode = 100;
		readonly List<ResultEntry> entries = new List<ResultEntry>();
		bool failed;

		Result(int code, string description, bool failure)
		{
			entries.Add(new ResultEntry(code, description));
			failed = failure;
		}
		public Result(int code, ResultSeverity severity, Exception e) : this(code, e.Message, true) { }
		public Result(object source, int code, ResultSeverity severity, string description) : this(code, description, true) { }

		public static Result Success { get { return new Result(SuccessCode, "", false); } }
		public static Result NoDataFound { get { return new Result(NoDataCode, "No data found.", false); } }
		internal static Result Fail(string description) { return new Result(-1, description, true); }
		internal static Result Info(int code, string description) { return new Result(code, description, false); }

		public bool IsSuccess { get { return !failed; } }
		public bool HasFailed { get { return failed; } }
		public bool IsNoDataFound { get { return Code == NoDataCode; } }
		public int Code { get { return entries[0].Code; } }
		public string Description { get { return entries[0].Description; } }
		public ResultEntry this[int index] { get { return entries[index]; } }

		public void Assert()
		{
			if (failed) throw new InvalidOperationException(Description);
		}

		public static Result operator +(Result a, Result b)
		{
			if (a == null) return b;
			if (b == null) return a;
			Result first = a.failed || !b.failed ? a : b, second = first == a ? b : a;
			var r = new Result(first.Code, first.Description, a.failed || b.failed);
			r.entries.Clear();
			r.entries.AddRange(first.entries);
			r.entries.AddRange(second.entries);
			return r;
		}
		public static bool operator ==(Result a, Result b)
		{
			if (ReferenceEquals(a, b)) return true;
			if ((object)a == null || (object)b == null) return false;
			return a.Code == b.Code && a.failed == b.failed;
		}
		public static bool operator !=(Result a, Result b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj as Result; }
		public override int GetHashCode() { return Code; }
		public override string ToString() { return (failed ? "Failed " : "") + Code + " " + Description; }
	}

	public static class Converter
	{
		public static int CastToInt(object value)
		{
			int i;
			return value != null && int.TryParse(value.ToString().Trim(), out i) ? i : 0;
		}
	}

	public static class NullDefault
	{
		/// <summary>The date stored where no date applies (a password that never expires).</summary>
		public static DateTime DateTimeDefault { get { return new DateTime(1900, 1, 1); } }
	}
}

namespace Welririx.Core.Web
{
	public static class HttpUtility
	{
		public static string UrlCombine(string basePath, string relative)
		{
			return (basePath ?? "").TrimEnd('/') + "/" + (relative ?? "").TrimStart('/');
		}
	}
}

namespace Welririx.Core.ConfigurationNew.Derived.Welririx8
{
	public class Welririx8Config
	{
		public enum RuntimeModes { Online, Offline }
	}
}
