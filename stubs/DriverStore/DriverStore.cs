// Stands in for the vendor's DriverStore helper: finds an installed driver's INF file (the Windows INF folder,
// then the driver store's file repository) and reads one section of it as "key = value1,value2" entries.
using System;
using System.Collections.Generic;
using System.IO;

public static class DriverStore
{
    public static FileInfo GetOemInfFullPath(string infName)
    {
        string windows = Environment.GetEnvironmentVariable("windir") ?? string.Empty;
        string name = Path.GetFileName(infName);
        FileInfo inf = new FileInfo(Path.Combine(Path.Combine(windows, "INF"), name));
        if (inf.Exists)
            return inf;
        string repository = Path.Combine(Path.Combine(Path.Combine(windows, "System32"), "DriverStore"), "FileRepository");
        if (Directory.Exists(repository))
        {
            foreach (string file in Directory.GetFiles(repository, name, SearchOption.AllDirectories))
                return new FileInfo(file);
        }
        throw new FileNotFoundException("The driver file " + infName + " is not in the driver store.", infName);
    }

    public static void GetInfSection(string infPath, string section, out Dictionary<string, List<string>> entries)
    {
        entries = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        bool inSection = false;
        foreach (string raw in File.ReadAllLines(infPath))
        {
            string line = raw;
            int comment = line.IndexOf(';');
            if (comment >= 0)
                line = line.Substring(0, comment);
            line = line.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            int equals = line.IndexOf('=');
            if (!inSection || equals <= 0)
                continue;
            List<string> values = new List<string>();
            foreach (string value in line.Substring(equals + 1).Split(','))
                values.Add(value.Trim().Trim('"'));
            entries[line.Substring(0, equals).Trim()] = values;
        }
    }
}
