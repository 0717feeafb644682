using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dazzle.Model;

namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
	public enum LaunchResult
	{
		GeneralError,
		FailToConnect,
		Success,
		NeedsElevation,
		NeedsLogOn
	}
}

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
	/// <summary>
	/// What a connection lease launch reports back for a resource: the ICA launch must resume,
	/// or a telemetry launch succeeded or failed. One handler a resource, used by the launch's answer.
	/// </summary>
	public class LaunchHandler
	{
		static readonly Dictionary<string, LaunchHandler> handlers = new Dictionary<string, LaunchHandler>();

		public event EventHandler OnSuccessfulTelemetryLaunch;
		public event EventHandler OnFailedTelemetryLaunch;
		public event EventHandler OnRaiseResumeIcaLaunch;

		public static void Add(string resourceId, LaunchHandler handler)
		{
			lock (handlers)
				handlers[resourceId] = handler;
		}

		public static bool IsPending(string resourceId)
		{
			lock (handlers)
				return handlers.ContainsKey(resourceId);
		}

		// The lease launch answered with nothing to raise.
		public static void Remove(string resourceId)
		{
			Take(resourceId);
		}

		static LaunchHandler Take(string resourceId)
		{
			LaunchHandler handler;
			lock (handlers)
			{
				if (handlers.TryGetValue(resourceId, out handler))
					handlers.Remove(resourceId);
			}
			return handler;
		}

		public static void RaiseResumeIcaLaunch(string resourceId)
		{
			var handler = Take(resourceId);
			handler?.OnRaiseResumeIcaLaunch?.Invoke(handler, EventArgs.Empty);
		}

		public static void RaiseTelemetryLaunch(string resourceId, bool succeeded)
		{
			var handler = Take(resourceId);
			if (handler != null)
				(succeeded ? handler.OnSuccessfulTelemetryLaunch : handler.OnFailedTelemetryLaunch)?.Invoke(handler, EventArgs.Empty);
		}
	}
}

namespace Dazzle.Model
{
	public enum CredentialsFailure
	{
		None,
		AuthenticationService
	}

	/// <summary>
	/// A store request failed; ErrorId is the store's error (e.g. "ResourceUnavailable").
	/// </summary>
	public class CommsError : Exception
	{
		public CommsError(IICAProvider store, string errorId, CredentialsFailure credentialsFailure = CredentialsFailure.None)
			: base(errorId)
		{
			Store = store;
			ErrorId = errorId;
			CredentialsFailure = credentialsFailure;
		}

		public IICAProvider Store { get; }
		public string ErrorId { get; }
		public CredentialsFailure CredentialsFailure { get; }
	}

	/// <summary>
	/// The store asks to retry after retrySpan, quoting retryKey.
	/// </summary>
	public class RetryException : Exception
	{
		public string retryKey;
		public TimeSpan retrySpan;
	}
}

namespace Dazzle.LaunchUtils
{
	public static class ICALaunchUtils
	{
		// Stamps the time the ICA file download ended (EndIFDCD, ms since the epoch) after its StartIFDCD line.
		public static string GetChangedIcaFileWithEndIFDCD(string contents)
		{
			if (contents == null)
				return contents;
			contents = Regex.Replace(contents, @"^EndIFDCD=.*\r?\n?", "", RegexOptions.Multiline);
			var match = Regex.Match(contents, @"^StartIFDCD=.*$", RegexOptions.Multiline);
			if (!match.Success)
				return contents;
			string end = "\nEndIFDCD=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			return contents.Insert(match.Index + match.Length, end);
		}
	}
}
