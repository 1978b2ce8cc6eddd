/*
 * Holds one named table of keyed UI strings and looks texts up by key, returning the key itself
 * when it has no entry.
 */
using System.Collections.Generic;

namespace MonoInterface
{
	public class Localization
	{
		public string Name { get; set; }
		readonly Dictionary<string, string> _strings = new();

		public Localization(string name, Dictionary<string, string> strings)
		{
			Name = name;
			// The caller's dictionary replaces the initializer's empty one, so AddString later
			// writes into that same dictionary object.
			_strings = strings;
		}

		public void AddString(string key, string text)
		{
			// Dictionary.Add throws if the key already exists.
			_strings.Add(key, text);
		}

		public string GetString(string key)
		{
			if (key == null)
			{
				return "Ошибка";
			}

			if (_strings.ContainsKey(key))
			{
				return _strings[key];
			}
			else
			{
				return key;
			}
		}
		public string GetString(string key, params object[] args)
		{
			if (key == null)
			{
				return "Ошибка";
			}

			if (_strings.ContainsKey(key))
			{
				return string.Format(_strings[key], args);
			}
			else
			{
				return key;
			}
		}
	}
}
