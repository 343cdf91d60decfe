/*
 * Loads one language column of a tab-separated string table into a key lookup. Empty cells fall
 * back to the column with the same prefix ending in "_0", and the literal text \n becomes a
 * newline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Etc.Classes.Lang
{
	public class Lang
	{
		Dictionary<string, string> strings = new Dictionary<string, string>();

		public Lang(string resourcePath, string column)
		{
			TextAsset asset = Resources.Load<TextAsset>(resourcePath);
			// Without the asset the table stays empty, so every lookup returns its key.
			if (asset == null)
				return;

			string[] lines = asset.text.Split('\n');
			string[] header = lines[0].TrimEnd('\r').Split('\t');
			int col = Array.IndexOf(header, column);
			// For "string_3", this finds the column "string_0".
			int english = Array.IndexOf(header, column.Substring(0, column.LastIndexOf('_') + 1) + "0");

			for (int i = 1; i < lines.Length; i++) {
				string[] cells = lines[i].TrimEnd('\r').Split('\t');
				string value = Cell(cells, col);
				if (string.IsNullOrEmpty(value))
					value = Cell(cells, english);
				if (cells[0].Length > 0)
					strings[cells[0]] = (value ?? string.Empty).Replace("\\n", "\n");
			}
		}

		static string Cell(string[] cells, int idx)
		{
			// Only an index above 0 counts, so a missing column (-1) or the key column gives null.
			return idx > 0 && idx < cells.Length ? cells[idx] : null;
		}

		public string getString(string key)
		{
			string value;
			// An unknown key returns the key itself, so missing text shows up as its key.
			return strings.TryGetValue(key, out value) ? value : key;
		}
	}
}
