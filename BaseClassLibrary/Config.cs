/*
 * Reads product settings from the registry. Config looks up each named value under the product
 * key, in the current-user hive first and then the local-machine hive, and turns it into a string
 * or a bool with a default. ConfigUtils does the same over an array of CachedRegistryKey that the
 * caller supplies: the earliest key holding an acceptable value wins, and its position is reported
 * back. On an open key, CachedRegistryKey reads a given name from the registry once and remembers
 * the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Dazzle
{
	/// <summary>
	/// Product-wide settings, read from Software\Obrotro\Dazzle (user first, then machine).
	/// </summary>
	public static class Config
	{
		const string DazzleKey = @"Software\Obrotro\Dazzle";

		public const string SupportabilityPrefix = "[Supportability] ";
		public const string SupportabilityLaunch = "Launch:";

		// The key is left open: under Mono, closing a key also closes the other open handles of its path.
		static object Read(string name)
		{
			foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
			{
				// A missing subkey makes OpenSubKey return null, and the ?. then moves on to the
				// next hive, so a value that exists only under the machine hive is still found.
				object value = root.OpenSubKey(DazzleKey, false)?.GetValue(name);
				if (value != null)
					return value;
			}
			return null;
		}

		public static string PrimaryStoreConfigRegistryKey { get { return Read("PrimaryStoreConfigRegistryKey") as string; } }
		/// <summary>
		/// Unlike the other switches, SelfServiceMode is on when the value is absent or cannot be
		/// read as a bool. For example, the string "yes" gives null from ToBool, so the result is
		/// true.
		/// </summary>
		public static bool SelfServiceMode { get { return ConfigUtils.ToBool(Read("SelfServiceMode")) ?? true; } }
		public static bool DemoMode { get { return ConfigUtils.ToBool(Read("DemoMode")) ?? false; } }
		public static string ObrotroRadeProg { get { return Read("ObrotroRadeProg") as string; } }
		public static bool TreatOfflineAppsAsOnline { get { return ConfigUtils.ToBool(Read("TreatOfflineAppsAsOnline")) ?? false; } }

		public static bool ConnectionLeasingEnabled
		{
			get
			{
				var helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();
				// Init runs on every read of this property, before the flag is asked for.
				helper.Init();
				return helper.isConnectionLeaseEnabled();
			}
		}
	}

	/// <summary>
	/// Reads a value from layered registry keys: the first key that holds it wins, else the default.
	/// </summary>
	public static class ConfigUtils
	{
		/// <summary>
		/// Accepts a DWORD, where any non-zero value is true. Also accepts a string that
		/// bool.TryParse reads ("True", " false ", any case) or exactly "1" or "0". Null, any other
		/// text and any other type give null, so callers fall back to their default.
		/// </summary>
		internal static bool? ToBool(object value)
		{
			if (value is int)
				return (int)value != 0;
			bool result;
			string text = value as string;
			if (text == null)
				return null;
			if (bool.TryParse(text, out result))
				return result;
			if (text == "1" || text == "0")
				return text == "1";
			return null;
		}

		/// <summary>
		/// Walks the keys in order, skipping null entries, and returns the first value the filter
		/// accepts. It leaves index at the key that held that value, or at keys.Length when no key
		/// did.
		/// </summary>
		static object Find(CachedRegistryKey[] keys, string name, Func<object, bool> accept, out int index)
		{
			for (index = 0; index < keys.Length; index++)
			{
				object value = keys[index]?.GetValue(name);
				if (value != null && accept(value))
					return value;
			}
			return null;
		}

		public static bool? GetOptionalBoolValue(CachedRegistryKey[] keys, string name)
		{
			int index;
			// The filter lets an unreadable value in an earlier key fall through to a later key.
			// For example, "maybe" in keys[0] and 1 in keys[1] gives true.
			return ToBool(Find(keys, name, v => ToBool(v).HasValue, out index));
		}

		public static bool GetBoolValue(CachedRegistryKey[] keys, string name, bool defaultValue)
		{
			return GetOptionalBoolValue(keys, name) ?? defaultValue;
		}

		// storebrowsing: the value came from the first (store) key.
		public static string GetStringValue(CachedRegistryKey[] keys, string name, string defaultValue, out bool storebrowsing, bool ignoreEmpty, bool expandEnvironment)
		{
			int index;
			// With ignoreEmpty set, an empty string in an earlier key does not hide a value in a
			// later key.
			object value = Find(keys, name, v => !ignoreEmpty || v.ToString().Length > 0, out index);
			// This is true only when keys[0] supplied the value; a returned default never counts.
			storebrowsing = value != null && index == 0;
			if (value == null)
				return defaultValue;
			return expandEnvironment ? Environment.ExpandEnvironmentVariables(value.ToString()) : value.ToString();
		}

		public static TimeSpan GetTimeSpanValueAsMs(CachedRegistryKey[] keys, string name, TimeSpan defaultValue)
		{
			int index;
			long ms = 0;
			// The filter parses into ms as a side effect, so ms holds the accepted value's number
			// when Find returns. For example, "45000" gives 45 seconds. Non-numeric text falls
			// through to later keys.
			object value = Find(keys, name, v => long.TryParse(v.ToString(), out ms), out index);
			return value == null ? defaultValue : TimeSpan.FromMilliseconds(ms);
		}

		public static string GetConnectionLeaseRootFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Dazzle", "ConnectionLeases");
		}
	}

	/// <summary>
	/// A registry key (possibly null) whose values are read once.
	/// </summary>
	public sealed class CachedRegistryKey : IDisposable
	{
		readonly RegistryKey key;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public CachedRegistryKey(RegistryKey key)
		{
			this.key = key;
		}

		public object GetValue(string name)
		{
			object value = null;
			// A null key gives null and nothing is cached. Otherwise the first read of a name is
			// stored, null included, so this instance never sees a value written to the registry
			// after that read.
			if (key != null && !values.TryGetValue(name, out value))
				values[name] = value = key.GetValue(name);
			return value;
		}

		public void Dispose()
		{
			key?.Dispose();
		}
	}
}
