using System;
using System.Collections.Generic;
using System.IO;

namespace ContentReader
{
    public static class CsvReader
    {
        // Rows of a comma-separated file with a header row, each row a map from column name to its
        // trimmed cell. Blank lines are skipped; cells hold no commas (no quoting).
        public static List<Dictionary<string, string>> Read(string path)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            string[] lines = File.ReadAllLines(path);
            string[] header = lines[0].Split(',', StringSplitOptions.TrimEntries);
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0)
                    continue;
                string[] cells = lines[i].Split(',', StringSplitOptions.TrimEntries);
                Dictionary<string, string> row = new Dictionary<string, string>();
                for (int j = 0; j < header.Length && j < cells.Length; j++)
                    row[header[j]] = cells[j];
                rows.Add(row);
            }
            return rows;
        }
    }
}
