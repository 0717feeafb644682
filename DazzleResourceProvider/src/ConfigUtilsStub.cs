/*
 * Looks up a setting first in shared keys, then in the caller's layered keys, then falls back to
 * the default. Each shared path is opened read-only under the machine hive and then the user hive.
 * The optional-bool lookup is the base of the plain bool lookup. The string lookup also reports
 * whether the default was used and passes back the layered lookup's storebrowsing flag.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Dazzle.ResourceProvider
{
	public interface IConfigUtilsStub
	{
		bool GetBoolValueWithSharedConfig(CachedRegistryKey[] keys, string[] sharedKeys, string name, bool defaultValue);
		bool? GetOptionalBoolValueWithSharedConfig(CachedRegistryKey[] keys, string[] sharedKeys, string name, bool? defaultValue);
		string GetStringValueWithSharedConfig(CachedRegistryKey[] keys, string[] sharedKeys, string name, string defaultValue,
			out bool defaultUsed, out bool storebrowsing, bool ignoreEmpty, bool expandEnvironment);
	}

	/// <summary>
	/// ConfigUtils lookups where the shared policy keys (machine, then user) come before the layered keys.
	/// </summary>
	public class ConfigUtilsStub : IConfigUtilsStub
	{
		// The keys are left open: under Mono, closing a key also closes the caller's open handles of its path.
		static T WithShared<T>(string[] sharedKeys, Func<CachedRegistryKey[], T> read)
		{
			// For sharedKeys ["A","B"] the order is machine A, user A, machine B, user B. A
			// missing subkey is wrapped as the null that OpenSubKey returns.
			return read(sharedKeys.SelectMany(k => new[] { Registry.LocalMachine, Registry.CurrentUser }
				.Select(root => new CachedRegistryKey(root.OpenSubKey(k, false)))).ToArray());
		}

		public bool? GetOptionalBoolValueWithSharedConfig(CachedRegistryKey[] keys, string[] sharedKeys, string name, bool? defaultValue)
		{
			// A null from the shared keys falls through to the layered keys and then to the
			// default.
			return WithShared(sharedKeys, shared => ConfigUtils.GetOptionalBoolValue(shared, name)) ?? ConfigUtils.GetOptionalBoolValue(keys, name) ?? defaultValue;
		}

		public bool GetBoolValueWithSharedConfig(CachedRegistryKey[] keys, string[] sharedKeys, string name, bool defaultValue)
		{
			// The default is a non-null bool, so Value cannot be null here.
			return GetOptionalBoolValueWithSharedConfig(keys, sharedKeys, name, defaultValue).Value;
		}

		public string GetStringValueWithSharedConfig(CachedRegistryKey[] keys, string[] sharedKeys, string name, string defaultValue,
			out bool defaultUsed, out bool storebrowsing, bool ignoreEmpty, bool expandEnvironment)
		{
			bool fromShared;
			// fromShared is discarded; storebrowsing comes only from the layered lookup.
			string value = WithShared(sharedKeys, shared => ConfigUtils.GetStringValue(shared, name, null, out fromShared, ignoreEmpty, expandEnvironment));
			storebrowsing = false;
			if (value == null)
				value = ConfigUtils.GetStringValue(keys, name, null, out storebrowsing, ignoreEmpty, expandEnvironment);
			// True only when neither the shared nor the layered keys gave a value.
			defaultUsed = value == null;
			return value ?? defaultValue;
		}
	}
}
