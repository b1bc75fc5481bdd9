// Stand-in for the ternary-search-tree dictionary library "Tst", which no package registry
// serves: a dictionary keyed by string with only the members that DeleteWindow uses. Adding a
// key that is already there keeps one entry.
using System;
using System.Collections;

namespace Tst
{
	public class TstDictionary
	{
		private Hashtable entries = new Hashtable();

		public void Add(string key, object value)
		{
			entries[key] = value;
		}

		public bool Contains(string key)
		{
			return entries.ContainsKey(key);
		}

		public TstDictionaryEnumerator GetEnumerator()
		{
			return new TstDictionaryEnumerator(entries.GetEnumerator());
		}
	}

	public class TstDictionaryEnumerator
	{
		private IDictionaryEnumerator entries;

		public TstDictionaryEnumerator(IDictionaryEnumerator entries)
		{
			this.entries = entries;
		}

		public bool MoveNext()
		{
			return entries.MoveNext();
		}

		public DictionaryEntry Current
		{
			get { return entries.Entry; }
		}
	}

	public class TstDictionaryEntryEventArgs : EventArgs
	{
		public readonly string Key;
		public readonly object Value;

		public TstDictionaryEntryEventArgs(string key, object value)
		{
			Key = key;
			Value = value;
		}
	}
}
