/*
 * Supports property-change notification with dependent properties. A change first gathers, in a
 * PropertyChangeBlock passed by reference, the name itself and each name that derived classes
 * report as depending on it. It then raises PropertyChanged once for each gathered name. The file
 * also holds helpers for XML dumps, list syncing and lookup of XML child elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace Dazzle.Model
{
	/// <summary>
	/// The names of the properties changed by one change, its dependent properties included.
	/// </summary>
	public struct PropertyChangeBlock
	{
		List<string> names;

		public IEnumerable<string> Names { get { return names ?? Enumerable.Empty<string>(); } }

		/// <summary>
		/// Returns false for a name that is already in the block, which ends OnPropertyChanges
		/// recursion on dependency cycles. The list is created on first use because a default
		/// struct has none.
		/// </summary>
		internal bool Add(string name)
		{
			if (names == null)
				names = new List<string>();
			if (names.Contains(name))
				return false;
			names.Add(name);
			return true;
		}
	}

	public abstract class ObservableBase : INotifyPropertyChanged, IDbDump
	{
		public event PropertyChangedEventHandler PropertyChanged;

		// Raises PropertyChanged once for the name and once for each dependent name OnPropertyChanges adds.
		protected void NotifyPropertyChanged(string name)
		{
			var block = new PropertyChangeBlock();
			// The block is passed by ref because it is a struct; a copy would lose the names that
			// overrides add.
			NotifyPropertyChanged(ref block, name);
			// Events fire only after every name has been gathered, in the order the names were
			// first added. For example, A with dependent B raises A and then B.
			foreach (string changed in block.Names)
				NotifyPropertyChanged_NoCheck(changed);
		}

		protected void NotifyPropertyChanged(ref PropertyChangeBlock block, string name)
		{
			if (block.Add(name))
				OnPropertyChanges(ref block, name);
		}

		protected void NotifyPropertyChanged_NoCheck(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		protected virtual void OnPropertyChanges(ref PropertyChangeBlock block, string name)
		{
		}

		protected static bool Eq(string a, string b)
		{
			return string.Equals(a, b, StringComparison.Ordinal);
		}

		public virtual void DbDumpChild(XmlElement parent, string options)
		{
			DbDumpSelf(Utils.AppendChild(parent, GetType().Name), options);
		}

		public virtual void DbDumpSelf(XmlElement e, string options)
		{
			e.SetAttribute("type", GetType().FullName);
		}
	}

	public class OwnedObservableCollection<TOwner, T> : ObservableCollection<T>
	{
		public OwnedObservableCollection(TOwner owner)
		{
			Owner = owner;
		}

		public TOwner Owner { get; }
	}

	public static class ListUtils
	{
		// Makes target hold source's items, touching it only when they differ.
		public static void ReplaceContents<T>(IList<T> target, IEnumerable<T> source)
		{
			var items = source.ToList();
			// SequenceEqual uses default equality. When the contents already match, the target is
			// left untouched, so an ObservableCollection target raises no change events. The
			// source was copied to a list first so that it is enumerated only once.
			if (target.SequenceEqual(items))
				return;
			target.Clear();
			foreach (T item in items)
				target.Add(item);
		}
	}

	public static class Utils
	{
		public static XmlElement AppendChild(XmlElement parent, string name)
		{
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
		}

		public static XmlElement GetChildByTagName(XmlElement parent, string name)
		{
			return parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.Name == name);
		}

		public static IEnumerable<string> GetChildListByTagName(XmlElement parent, string name)
		{
			return parent.ChildNodes.OfType<XmlElement>().Where(c => c.Name == name).Select(c => c.InnerText).ToList();
		}

		public static bool IsDemoResource(string rid)
		{
			// The "Demo." prefix is matched ignoring case; null is not a demo resource.
			return rid != null && rid.StartsWith("Demo.", StringComparison.OrdinalIgnoreCase);
		}
	}
}
