/*
 * Keeps a static, process-wide set of named string tables parsed from JSON. Each table maps a key
 * to an entry of named items, such as a language code, "font" or "fontsize". Loading by name adds,
 * replaces or drops one table, and by default first clears all the others. Every lookup goes
 * through itemValueFromKey, which searches all loaded tables, so a key may be served from any of
 * them.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

public class PMStrings {

	public class PMEntry : Dictionary<string, object> {
	}

	public class PMTable : Dictionary<string, PMEntry> {
	}

	public static Dictionary<string, PMTable> stringTables = new Dictionary<string, PMTable>();

	/// <summary>
	/// Scans tables in the dictionary's enumeration order and returns the first entry for key that
	/// has itemName. A table whose entry lacks the item is passed over, and null means no table had
	/// both.
	/// </summary>
	public static string itemValueFromKey(string key, string itemName) {
		foreach (KeyValuePair<string, PMTable> tablePair in stringTables) {
			PMTable table = tablePair.Value;
			if (!table.ContainsKey(key)) {
				continue;
			}
			PMEntry entry = table[key];
			if (entry.ContainsKey(itemName)) {
				return entry[itemName].ToString();
			}
		}
		return null;
	}

	public static string stringFromKey(string key) {
		return itemValueFromKey(key, "en");
	}

	public static string stringFromKey(string key, string language) {
		return itemValueFromKey(key, language);
	}

	public static string fontFromKey(string key) {
		return itemValueFromKey(key, "font");
	}

	/// <summary>
	/// Returns 0 when no size is stored; a stored value that is not an integer makes int.Parse
	/// throw.
	/// </summary>
	public static int fontSizeFromKey(string key) {
		string size = itemValueFromKey(key, "fontsize");
		if (size == null) {
			return 0;
		}
		return int.Parse(size);
	}

	public static bool loadStringData(string name, string jsonText, bool reset = true) {
		if (reset) {
			stringTables.Clear();
		}

		PMTable table = JsonReader.Deserialize<PMTable>(jsonText);

		// With reset true the dictionary is already empty, so only the add branch can run, and a
		// null parse result just returns false.
		if (stringTables.ContainsKey(name)) {
			if (table != null) {
				stringTables[name] = table;
			} else {
				stringTables.Remove(name);
			}
		} else if (table != null) {
			stringTables.Add(name, table);
		}

		return table != null;
	}

	public static void listStringData(string name) {
		if (!stringTables.ContainsKey(name)) {
			return;
		}

		int index = 0;
		PMTable table = stringTables[name];
		foreach (KeyValuePair<string, PMEntry> entryPair in table) {
			index++;
			Debug.Log(index + ". " + entryPair.Key);
			foreach (KeyValuePair<string, object> item in entryPair.Value) {
				Debug.Log("    " + item.Key + ": " + item.Value);
			}
		}
	}

	public static void releaseStringData(string name) {
		if (name == null) {
			stringTables.Clear();
			return;
		}
		if (stringTables.ContainsKey(name)) {
			stringTables.Remove(name);
		}
	}

	/// <summary>
	/// Compares each item by its ToString text; a key found in several tables is listed once per
	/// table.
	/// </summary>
	public static List<string> KeysWithItemValue(string itemName, string itemValue) {
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, PMTable> tablePair in stringTables) {
			foreach (KeyValuePair<string, PMEntry> entryPair in tablePair.Value) {
				if (entryPair.Value.ContainsKey(itemName) && entryPair.Value[itemName].ToString() == itemValue) {
					keys.Add(entryPair.Key);
				}
			}
		}
		return keys;
	}
}
