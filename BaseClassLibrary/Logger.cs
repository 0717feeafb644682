/*
 * Writes timestamped trace lines through System.Diagnostics.Trace, with one fixed Tracer for each
 * category. Log formats event-log-style entries the same way but also sends them to Trace. Each
 * line carries the local time in round-trip format, the category in brackets, a kind word and then
 * the message.
 */
using System;
using System.Diagnostics;

namespace Dazzle.Logger
{
	public enum TraceKind
	{
		verbose,
		api
	}

	/// <summary>
	/// Trace lines of one category, written through System.Diagnostics.Trace.
	/// </summary>
	public class Tracer
	{
		public static readonly Tracer ConnectionLeasing = new Tracer("ConnectionLeasing");
		public static readonly Tracer Launch = new Tracer("Launch");
		public static readonly Tracer Misc = new Tracer("Misc");
		public static readonly Tracer DServices = new Tracer("DServices");

		readonly string category;

		Tracer(string category)
		{
			this.category = category;
		}

		internal static string Format(string fmt, object[] args)
		{
			// Without arguments the text is used as it is, so braces in a plain message do not
			// reach string.Format, where they could throw.
			return args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
		}

		void Write(string kind, string message)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0:O} [{1}] {2}: {3}", DateTime.Now, category, kind, message));
		}

		public void Trace(string fmt, params object[] args)
		{
			Write("info", Format(fmt, args));
		}

		public void Trace(TraceKind kind, string fmt, params object[] args)
		{
			Write(kind.ToString(), Format(fmt, args));
		}

		public void Error(string message)
		{
			Write("error", message);
		}

		public void Error(Exception e, string message)
		{
			// The exception's full ToString, including the stack trace, follows the message.
			Write("error", message + ": " + e);
		}

		public void AOLogUserActivityInfo(string message)
		{
			Write("activity", message);
		}
	}

	public static class Log
	{
		public static void Write(EventLogEntryType type, string fmt, params object[] args)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0:O} [EventLog] {1}: {2}", DateTime.Now, type, Tracer.Format(fmt, args)));
		}
	}
}
