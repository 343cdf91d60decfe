// Stand-in for the PHP server's tables: the game's own src/Resources/Data files (tab-separated, a header row),
// copied next to the binary.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public static class Data
{
	static readonly Dictionary<string, List<Dictionary<string, string>>> tables = new Dictionary<string, List<Dictionary<string, string>>>();

	public static List<Dictionary<string, string>> Rows(string name)
	{
		lock (tables) {
			if (!tables.TryGetValue(name, out var rows)) {
				string[][] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", name + ".txt"))
					.Where(l => l.Trim().Length > 0).Select(l => l.Split('\t')).ToArray();
				tables[name] = rows = lines.Skip(1).Select(l => lines[0].Zip(l).ToDictionary(x => x.First, x => x.Second)).ToList();
			}
			return rows;
		}
	}

	public static int Int(Dictionary<string, string> row, string column) => row == null ? 0 : (int)double.Parse(row[column], CultureInfo.InvariantCulture);

	// a column of the building table at a model and level (0 where the table has no such row)
	public static int Building(int model, int level, string column) =>
		Int(Rows("building").Find(r => r["model"] == model.ToString() && r["level"] == level.ToString()), column);

	// a column of the bomber table at a model and level
	public static int Bomber(int model, int level, string column) =>
		Int(Rows("bomber").Find(r => r["model"] == model.ToString() && r["level"] == level.ToString()), column);

	// what a new player starts with (start_user)
	public static int Start(string key) => Int(Rows("start_user").Find(r => r["key"] == key), "value");
}
